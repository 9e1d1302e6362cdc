/*
 * Plays the game through the host as a fresh player: it registers the two scenes, clicks garage
 * buttons by name, sets the music volume through the settings dialog and drives two races by
 * pressing the car's touch inputs. Each step hands the host some frames so the game's own updates
 * and coroutines run in between. The errors the host gathered decide the exit code: 0 with none, 1
 * otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: registers the scenes, runs the frames and plays as a new player would.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // Wipes saved PlayerPrefs before any scene loads, so nothing from an earlier run is read
        // back.
        PlayerPrefs.DeleteAll();
        Host.RegisterScene("Garage", () => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Garage")));
        Host.RegisterScene("Race", RaceTrack.Build);
        SceneManager.LoadScene("Garage");
        Host.Run(0.5f);

        Console.WriteLine("== Garage");
        Click("Btn-Reward");
        PrintBalance();
        Click("Btn-Shop");
        Click("WatchDia");
        Click("Box 1");
        PrintBalance();
        Click("Btn-Setting");
        // Setting the value raises the slider's onValueChanged as a drag would; the printed
        // LocalDB.musicVolume shows whether the dialog stored it.
        UnityEngine.Object.FindObjectOfType<SettingDlg>().musicSlider.value = 0.5f;
        Click("Btn-Close");
        Console.WriteLine("music volume " + LocalDB.musicVolume);

        Race("normal match");
        SceneManager.LoadScene("Garage");
        Host.Run(0.5f);
        LocalDB.updateLastPlaySubLv(0, 1);
        Race("elimination match");

        foreach (Exception e in Host.Errors)
        {
            Console.WriteLine("error: " + e);
        }
        return Host.Errors.Count == 0 ? 0 : 1;
    }

    /// <summary>
    /// Takes the first button with this GameObject name that Host.Click accepts and gives it 0.3 s
    /// of frames; if none is found or accepted it throws, which ends the run.
    /// </summary>
    static void Click(string name)
    {
        foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (b.name == name && Host.Click(b))
            {
                Host.Run(0.3f);
                return;
            }
        }
        throw new InvalidOperationException("no button " + name);
    }

    static void PrintBalance()
    {
        Console.WriteLine("gold " + (LocalDB.gold - LocalDB.SALT) + ", diamonds " + (LocalDB.diamond - LocalDB.SALT));
    }

    static void Race(string what)
    {
        Click("Btn-Race");
        XGameConfigs.Match match = XGlobal.instance.curCfgMatch;
        Console.WriteLine("== Race: " + what + " (" + match.type + ", " + match.lap + " laps, " + match.racers.Length + " AI racers)");
        float time = 0f;
        // Steps at 30 frames per second, calling Drive before each frame, until the race ends or
        // 600 simulated seconds (18000 frames) have passed.
        while (!GameUI.levelComplete && time < 600f)
        {
            Drive();
            Host.Frame(1f / 30f);
            time += 1f / 30f;
        }
        Host.Run(2f);
        XCarController car = RaceScene.instance.playerCar;
        Console.WriteLine("finished: " + GameUI.levelComplete + ", rank " + RaceScene.instance.getPlayerRankIdx() + "/" +
            (match.racers.Length + 1) + ", laps " + car.getCurLap() + ", time " + car.totalRunTime.ToString("0.00") +
            " s, stars " + LocalDB.getSubLevelStar(XGlobal.curBigLv, XGlobal.curSubLv));
        PrintBalance();
    }

    /// <summary>
    /// Presses the touch buttons as a player would: steer toward the next path node, and use
    /// nitro when the tank has some.
    /// </summary>
    static void Drive()
    {
        if (!GameUI.isReady || GameUI.levelComplete)
        {
            return;
        }
        XCarController car = RaceScene.instance.playerCar;
        Vector3 target = XRoadSystem.instance.pathNodes[car.curTargetIdx].position;
        Vector3 local = car.trans.InverseTransformPoint(target);
        // The sine of the angle between the car's forward axis and the target: a target 10 m ahead
        // and 1 m right gives local (1, 0, 10) and side of about 0.0995, so only right is held;
        // within ±0.05 both are released.
        float side = local.x / local.magnitude;
        Press(RaceScene.instance.uiSteerL, side < -0.05f);
        Press(RaceScene.instance.uiSteerR, side > 0.05f);
        bool nitroHint = GameUI.instance.guideTxt.gameObject.activeSelf && GuideItem.curGuideType == GuideItem.GuideType.Nitro1;
        // Nitro is held while the Nitro1 hint shows, and otherwise on every 150th frame.
        Press(RaceScene.instance.uiNitroL, nitroHint || Time.frameCount % 150 == 0);
    }

    /// <summary>
    /// Sends PointerUp only to an input that is pressed, so a released input gets no extra up
    /// events.
    /// </summary>
    static void Press(XCarInput input, bool down)
    {
        if (down)
        {
            Host.PointerDown(input.gameObject);
        }
        else if (input.pressed)
        {
            Host.PointerUp(input.gameObject);
        }
    }
}
