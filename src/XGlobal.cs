/*
 * Holds game-wide state and the reward flows. Awake sets the static instance, keeps the object
 * across scene loads, initialises LocalDB, unlocks car 0 and picks the current match using the
 * static curBigLv and curSubLv, so XGameConfigs.instance must already be set. Purchases, rewarded
 * videos and gift codes go through RiseSdk callbacks, which write gains to LocalDB and then send
 * UpdateNums through MsgFacade so listening UI can refresh. Mission progress is kept per mission
 * index: updateTask and updateAchieve add to every entry of a given type, and checkMissionProgress
 * recounts finished achievements.
 */
using System;
using UnityEngine;

/// <summary>
/// Global game state and services (prefab "XGlobal", kept across scenes): the current match,
/// missions, billing, rewarded videos and gift codes.
/// </summary>
public class XGlobal : MonoBehaviour
{
    public static XGlobal instance;

    // Member names are the audio clip names.
    public enum GameSound
    {
        Passby_car_horn,
        RaceStart,
        sfx_countdown_warning_loop,
        voice_bite_me,
        voice_get_away_from_me,
        voice_no_way,
        voice_wipe_out,
        voice_no_good,
        voice_uoh,
        voice_oh_man
    }

    public static class XReadOnly
    {
        public static readonly Color PLAYER_MAP_COLOR = new Color(0f, 0.8f, 0.2f);
        public static readonly Color RACER_MAP_COLOR = new Color(0.9f, 0.1f, 0.1f);
    }

    [Serializable]
    public class VipSet
    {
        public float carBuyOff;
    }

    [Serializable]
    public class BillingProduct
    {
        /// <summary>
        /// Matched against the billingId given to DoBilling; the first product with that id is
        /// used.
        /// </summary>
        public int id;
        public int gold;
        public int diamond;
        /// <summary>
        /// Car indices unlocked on purchase; may be null for products without cars.
        /// </summary>
        public int[] cars;
    }

    /// <summary>
    /// Static, so they survive scene loads and are read in Awake; curBigLv indexes matchLevels and
    /// curSubLv that level's matches, e.g. 1 and 0 select matchLevels[1].matches[0].
    /// </summary>
    public static int curBigLv = 0;
    public static int curSubLv = 0;
    public static int curFreeTrialCarIdx = 0;
    public static bool canFreeRepair = true;
    /// <summary>
    /// Set only by checkMissionProgress, so it is stale until that runs after progress changes.
    /// </summary>
    public static int curCompleteAchieveCount = 0;
    public static int screenW;
    public static int screenH;

    public VipSet[] vipSet;
    public Color[] carColors;
    public BillingProduct[] products;
    public int freeGoldNum = 500;
    public int freeDiamondNum = 5;

    /// <summary>
    /// Within this class it is assigned only in Awake, so changing curBigLv or curSubLv later does
    /// not update it by itself.
    /// </summary>
    public XGameConfigs.Match curCfgMatch;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        LocalDB.init();
        // Every player owns the first car.
        LocalDB.updateCarUnlocked(0, true);
        // Throws if either index is out of range for the configured levels.
        curCfgMatch = XGameConfigs.instance.matchLevels[curBigLv].matches[curSubLv];
    }

    public void updateTask(XGameConfigs.MissionType type, int addNum)
    {
        // A type can appear in several tasks; each matching index gets addNum, since progress is
        // stored per content type and index.
        XGameConfigs.Mission[] tasks = XGameConfigs.instance.tasks;
        for (int i = 0; i < tasks.Length; i++)
        {
            if (tasks[i].type == type)
            {
                LocalDB.updateMissionProgress(type, MissionDlg.ContentType.Task, i, addNum);
            }
        }
    }

    public void updateAchieve(XGameConfigs.MissionType type, int addNum)
    {
        XGameConfigs.Mission[] achievements = XGameConfigs.instance.achievements;
        for (int i = 0; i < achievements.Length; i++)
        {
            if (achievements[i].type == type)
            {
                LocalDB.updateMissionProgress(type, MissionDlg.ContentType.Achievement, i, addNum);
            }
        }
    }

    /// <summary>
    /// Counts the achievements whose progress has reached their target.
    /// </summary>
    public void checkMissionProgress()
    {
        XGameConfigs.Mission[] achievements = XGameConfigs.instance.achievements;
        int count = 0;
        for (int i = 0; i < achievements.Length; i++)
        {
            // Compared with >=, so going past the target still counts; e.g. target 10 with
            // progress 12 adds one.
            if (LocalDB.getMissionProgress(achievements[i].type, MissionDlg.ContentType.Achievement, i) >= achievements[i].target)
            {
                count++;
            }
        }
        curCompleteAchieveCount = count;
    }

    /// <summary>
    /// Buys product billingId through the store; when paid, grants its gold, diamonds and cars.
    /// </summary>
    public static void DoBilling(int billingId)
    {
        // The grant happens only inside the callback and only when paid is true.
        RiseSdk.Instance.Pay(billingId, (paid) =>
        {
            if (!paid)
            {
                TipManager.showTip(TipManager.TipMode.Normal, "Purchase failed");
                return;
            }
            // Uses the static instance, so XGlobal must have woken; an unknown id grants nothing,
            // yet UpdateNums is still sent.
            BillingProduct product = Array.Find(instance.products, p => p.id == billingId);
            if (product != null)
            {
                if (product.gold > 0)
                {
                    LocalDB.updateGold(product.gold);
                }
                if (product.diamond > 0)
                {
                    LocalDB.updateDiamond(product.diamond);
                }
                if (product.cars != null)
                {
                    for (int i = 0; i < product.cars.Length; i++)
                    {
                        LocalDB.updateCarUnlocked(product.cars[i], true);
                    }
                }
            }
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        });
    }

    public static void getFreeGold()
    {
        RiseSdk.Instance.ShowRewardAd((ok) =>
        {
            if (ok)
            {
                LocalDB.updateGold(instance.freeGoldNum);
                // The free-coin timer starts after the gold is added; the two messages then
                // refresh the counts and announce success.
                LocalDB.startFreeCoinTime();
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                MsgFacade.sendMsg(MsgFacade.MsgType.FreeMoneySuccess);
            }
        });
    }

    /// <summary>
    /// Same flow as getFreeGold, with diamonds and the free-diamond timer.
    /// </summary>
    public static void getFreeDiamond()
    {
        RiseSdk.Instance.ShowRewardAd((ok) =>
        {
            if (ok)
            {
                LocalDB.updateDiamond(instance.freeDiamondNum);
                LocalDB.startFreeDiamondTime();
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                MsgFacade.sendMsg(MsgFacade.MsgType.FreeMoneySuccess);
            }
        });
    }

    /// <summary>
    /// After the video the open maintenance dialog completes the repair of carIdx.
    /// </summary>
    public static void getFreeRepair(int carIdx)
    {
        RiseSdk.Instance.ShowRewardAd((ok) =>
        {
            if (ok)
            {
                // Only the count is stored here; the repair itself is left to the
                // FreeRepairSuccess listener, which receives carIdx as param1.
                LocalDB.updateFreeRepairCount(1);
                MsgFacade.sendMsg(MsgFacade.MsgType.FreeRepairSuccess, carIdx);
            }
        });
    }

    /// <summary>
    /// After the video the car is lent for the next race: the current car, not saved.
    /// </summary>
    public static void getFreeTrialCar(int carIdx)
    {
        RiseSdk.Instance.ShowRewardAd((ok) =>
        {
            if (ok)
            {
                // The car is not unlocked and LocalDB.save is not called here.
                LocalDB.curCarIdx = carIdx;
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateCurCar);
            }
        });
    }

    public static void getCDKeyReward(string code)
    {
        RiseSdk.Instance.RedeemCode(code, (ok, gold, diamond) =>
        {
            // A refused code shows a tip and sends no UpdateNums.
            if (!ok)
            {
                TipManager.showTip(TipManager.TipMode.Normal, "Invalid gift code");
                return;
            }
            if (gold > 0)
            {
                LocalDB.updateGold(gold);
            }
            if (diamond > 0)
            {
                LocalDB.updateDiamond(diamond);
            }
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        });
    }

    /// <summary>
    /// True for a non-empty string of ASCII letters and digits only.
    /// </summary>
    public static bool IsNumAndEnCh(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return false;
        }
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            // Explicit ranges keep out non-ASCII letters and digits that char.IsLetterOrDigit
            // would accept, e.g. 'é'.
            if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')))
            {
                return false;
            }
        }
        return true;
    }

    public static void submitDriverName(string name)
    {
        // Nothing here checks the name before it is written and saved; IsNumAndEnCh is the check
        // this class offers.
        LocalDB.updateDriverName(name);
        LocalDB.save();
    }
}
