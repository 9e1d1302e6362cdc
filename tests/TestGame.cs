using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The game keeps its state in statics, as Unity games do: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does: a new player, the garage scene or the race scene.
/// </summary>
public static class TestGame
{
    /// <summary>
    /// A fresh install: no objects, no saved prefs, LocalDB not yet loaded, the store unpaid.
    /// </summary>
    public static void NewPlayer()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        typeof(LocalDB).GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        RiseSdk.Instance.PayForTest(false);
        XGlobal.curBigLv = 0;
        XGlobal.curSubLv = 0;
        GuideItem.forceGuiding = false;
        Host.RegisterScene("Garage", () => Object.Instantiate(Resources.Load<GameObject>("Garage")));
        Host.RegisterScene("Race", RaceTrack.Build);
    }

    public static GarageUI Garage()
    {
        SceneManager.LoadScene("Garage");
        Host.Frame();
        return Object.FindObjectOfType<GarageUI>();
    }

    /// <summary>
    /// Enters match (bigLv, subLv) from the garage's race button and runs until the cars go.
    /// </summary>
    public static RaceScene Race(int bigLv, int subLv)
    {
        Garage();
        LocalDB.updateLastPlayBigLv(bigLv);
        LocalDB.updateLastPlaySubLv(bigLv, subLv);
        Click("Btn-Race");
        Host.RunUntil(() => GameUI.instance != null && GameUI.instance.countDownTxt.text == "GO", 20f);
        return RaceScene.instance;
    }

    /// <summary>
    /// The active button of that name; a frame runs after the click.
    /// </summary>
    public static bool Click(string name)
    {
        foreach (Button b in Object.FindObjectsOfType<Button>())
        {
            if (b.name == name && Host.Click(b))
            {
                Host.Frame();
                return true;
            }
        }
        return false;
    }

    public static int Gold()
    {
        return (int)(LocalDB.gold - LocalDB.SALT);
    }

    public static int Diamonds()
    {
        return (int)(LocalDB.diamond - LocalDB.SALT);
    }
}
