/*
 * Keeps the player's settings and game progress in Unity PlayerPrefs, and mirrors the values read
 * most often in public static fields so other code can read them directly. init must run before
 * anything reads those fields. It runs once per session unless clear resets its guard. It loads
 * the stored values, works out whether a new day has begun and whether a login reward is due, and
 * schedules delayed follow-up calls. Most setters update both the static field and the stored key.
 * Many also report progress to the task and achievement counters on XGlobal.instance. Per-item
 * keys are built by appending level, car or mission indices to a short prefix.
 */
using UnityEngine;
using System;
using System.Globalization;

public class LocalDB
{
    public enum ControlMode { Touch, Tilt }
    /// <summary>
    /// Gold and diamond start at this value when nothing is stored, and updateGold and
    /// updateDiamond never let them drop below it.
    /// </summary>
    public const int SALT = -928746;

    /// <summary>
    /// Short PlayerPrefs key prefixes. Per-item keys append numbers to them, so CAR_UNLOCKED with
    /// car 3 becomes "CarUnlk3", and BEST_TIME with big level 1 and sub level 2 becomes
    /// "BestTime12".
    /// </summary>
    private const string MUSIC_ON = "MusicOn";
    private const string SOUND_ON = "SoundOn";
    private const string MUSIC_VOL = "MusicVol";
    private const string SOUND_VOL = "SoundVol";
    private const string BEST_TIME = "BestTime";
    private const string SHAKE_SWITH = "ShakeSt";
    private const string BLUR_SWITH = "BlurSt";
    private const string CUR_CAR_IDX = "CurCar";
    private const string CAR_UNLOCKED = "CarUnlk";
    private const string GOLD = "Gold";
    private const string DIAMOND = "Diamond";
    private const string CAR_TOP_SPEED_LEVEL = "TopSpdLv";
    private const string CAR_ACC_LEVEL = "AccLv";
    private const string CAR_NOS_SPEED_LEVEL = "NosSpdLv";
    private const string CAR_HANDLE_LEVEL = "HandleLv";
    private const string LEVEL_UNLOCK = "LvUnlk";
    private const string CAR_CUR_COLOR = "CarColor";
    private const string TOTAL_STAR = "AllStar";
    private const string BIG_LEVEL_STAR = "BigLvStar";
    private const string SUB_LEVEL_STAR = "SubLvStar";
    private const string CONTROL_MODE = "CtrlMode";
    private const string FORCE_GUIDE = "ForceGd";
    private const string CUR_MAX_BIG_LV = "MaxBLv";
    private const string LAST_PLAY_SUB_LV = "LastSubLv";
    private const string CAR_MAINTAIN_START_TIME = "StartT";
    private const string CAR_MAINTAIN_NUM = "FixNum";
    private const string DAY_TASK_DATA = "DayTskIdx";
    private const string LAST_DAY = "LastDay";
    private const string LOGIN_DAY = ".loginDay";
    private const string LOGIN_DATE = ".loginDate";
    private const string DRIVER_NAME = "DrivNme";
    private const string VIP_LEVEL = "VipLv";
    private const string PAINT_COLOR = "PaintClor";
    private const string CAR_FULL_LEVEL = "CarFulLv";
    private const string LOGIN_REWARD_CAR = "RwdCar";
    private const string BIG_LV_FORCE_UNLOCK = "BigLvFOpn";
    private const string HIGH_QUALITY = "HighQua";
    private const string FIRST_START_TIME = "FirstT";
    private const string FREE_AD = "AdFree";
    private const string FACE_BOOK_GETTED = "FaceGet";
    private const string CAMERA_MODE = "CamMode";
    private const string TOTAL_BEST_SCORE = "TotlBstSc";
    private const string CAR_GIFT_STATE = "CarGftSt";
    private const string RANK_DATA = "RankDt";
    private const string FREE_REPAIR_COUNT = "FixFree";
    private const string FREE_COIN_COUNT = "CoinFree";
    private const string FREE_COIN_START_TIME = "CTimeFree";
    private const string FREE_DIAMOND_START_TIME = "DTimeFree";
    private const string LAST_PLAY_BIG_LV = "LastBLv";
    private const string VERSION_CODE = "VerCode";
    private const string PLAYER_RATED = "Rated";

    /// <summary>
    /// These defaults hold only until init overwrites them with stored values. Code that reads them
    /// before init sees these values instead.
    /// </summary>
    public static bool musicOn = true;
    public static bool soundOn = true;
    public static float musicVolume = 1f;
    public static float soundVolume = 1f;
    public static bool shockState = true;
    public static bool blurState = true;
    public static int curCarIdx = 0;
    /// <summary>
    /// A float, so the PlayerPrefs.GetFloat/SetFloat pair in init and updateGold round-trips it
    /// without conversion.
    /// </summary>
    public static float gold = SALT;
    public static float diamond = SALT;
    public static int totalStar = 0;
    public static bool isNewDay = true;
    public static ControlMode controlMode = ControlMode.Touch;
    public static bool hasForceGuide = false;
    /// <summary>
    /// -1 is the value when no level is stored. intToBool treats it as false, and updateVipLevel
    /// only reacts to 0 through 4.
    /// </summary>
    public static int vipLv = -1;
    public static bool hasLoginReward = false;
    public static int loginDay = 0;
    /// <summary>
    /// init() overwrites this with the stored score, or 3599000 when none is stored, so the
    /// first "(int)(time*1000) &lt; totalBestScore" check in updateLevelBestTime can pass.
    /// </summary>
    public static int totalBestScore = 3599000;
    public static bool hasFreeAd = false;
    public static int camMode;
    public static string localRankData = null;
    public static int freeRepairCount = 0;
    public static int freeCoinCount = 0;
    /// <summary>
    /// Two concatenated numbers, big level then sub level, as written by updateLastPlaySubLv; "00"
    /// means big 0, sub 0.
    /// </summary>
    public static string lastPlaySubLv = "00";
    public static int lastPlayBigLv = 0;
    public static bool isNewUpdatedVersion = false;
    /// <summary>
    /// Seconds counted since 1970-01-01 local time, stored as text. getFreeCoinStartTime and
    /// getFreeDiamondStartTime parse these cached copies, not PlayerPrefs, so they depend on init
    /// having loaded them first.
    /// </summary>
    private static string freeCoinStartTime = "0";
    private static string freeDiamondStartTime = "0";
    /// <summary>
    /// Makes repeat init calls return at once. clear sets it back to false to force a full reload.
    /// </summary>
    private static bool hasInit = false;

    public static void init()
    {
        if (hasInit)
        {
            return;
        }
        hasInit = true;
        // Screen size is captured once here, so later resolution changes are not reflected in
        // XGlobal.
        XGlobal.screenW = UnityEngine.Screen.width;
        XGlobal.screenH = UnityEngine.Screen.height;

        //load saved info
        musicVolume = PlayerPrefs.GetFloat(MUSIC_VOL, 1);
        soundVolume = PlayerPrefs.GetFloat(SOUND_VOL, 1);
        musicOn = intToBool(PlayerPrefs.GetInt(MUSIC_ON, 1));
        soundOn = intToBool(PlayerPrefs.GetInt(SOUND_ON, 1));
        shockState = intToBool(PlayerPrefs.GetInt(SHAKE_SWITH, 1));
        // Each bool is stored as an int. Sound, music and shake default to on, blur to off.
        blurState = intToBool(PlayerPrefs.GetInt(BLUR_SWITH, 0));
        curCarIdx = PlayerPrefs.GetInt(CUR_CAR_IDX, 0);
        gold = PlayerPrefs.GetFloat(GOLD, SALT);
        diamond = PlayerPrefs.GetFloat(DIAMOND, SALT);
        totalStar = PlayerPrefs.GetInt(TOTAL_STAR, 0);
        // A stored 0 maps to Touch and any other value maps to Tilt, so an unexpected stored
        // number still gives a valid mode.
        controlMode = PlayerPrefs.GetInt(CONTROL_MODE, (int)ControlMode.Touch) == 0 ? ControlMode.Touch : ControlMode.Tilt;
        hasForceGuide = intToBool(PlayerPrefs.GetInt(FORCE_GUIDE, 1));
        vipLv = PlayerPrefs.GetInt(VIP_LEVEL, -1);
        // The streak counter can be stored as 8 after updateLoginReward increments it on day 7.
        // The check below wraps it back to day 1.
        loginDay = PlayerPrefs.GetInt(LOGIN_DAY, 1);
        if (loginDay > 7)
        {
            loginDay = 1;
        }

        //check login reward
        DateTime today = DateTime.Today;
        // "firstLogin" marks a device that has never had updateLoginReward record a claim. That
        // case always grants the reward and starts the streak at day 1.
        string lastLoginDate = PlayerPrefs.GetString(LOGIN_DATE, "firstLogin");
        hasLoginReward = false;
        if (lastLoginDate.Equals("firstLogin"))
        {
            hasLoginReward = true;
            loginDay = 1;
        }
        else
        {
            // Parses the invariant-culture string written in updateLoginReward, so a change of the
            // device locale does not break it. A date that cannot be read counts as long ago.
            DateTime lastLogin;
            DateTime.TryParse(lastLoginDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastLogin);
            // A later year grants the reward and restarts the streak at 1. A later day in the same
            // year grants it but keeps the streak. If the stored date is later than today, for
            // example after the clock is moved back, no reward is given.
            if (today.Year > lastLogin.Year)
            {
                hasLoginReward = true;
                loginDay = 1;
            }
            else if (today.Year == lastLogin.Year)
            {
                // Example: last claim on day 100 and today day 101 of the same year gives t=101 >
                // l=100, so the reward is due.
                int t = today.DayOfYear;
                int l = lastLogin.DayOfYear;
                if (t > l)
                {
                    hasLoginReward = true;
                }
            }
        }
        // checkNewDay must run before the free-count resets below, because it sets isNewDay and
        // also records today as the last seen day.
        checkNewDay();
        // Big level 0 is unlocked on every start. updateBigLevelUnlocked has no mission case for
        // 0, so this only writes the flag.
        updateBigLevelUnlocked(0, true);
        // getFirstStartTime returns -1 when the key is missing, so the first start time is written
        // once and kept after that.
        if (getFirstStartTime() < 0)
        {
            updateFirstStartTime();
        }

        if (isNewDay)
        {
            updateFreeCoinCount(-199998);
            updateFreeRepairCount(-199998);
        }

        hasFreeAd = intToBool(PlayerPrefs.GetInt(FREE_AD, 0));
        camMode = PlayerPrefs.GetInt(CAMERA_MODE, 1);
        totalBestScore = PlayerPrefs.GetInt(TOTAL_BEST_SCORE, 3599000);
        localRankData = PlayerPrefs.GetString(RANK_DATA, null);

        freeRepairCount = PlayerPrefs.GetInt(FREE_REPAIR_COUNT, 0);
        freeCoinCount = PlayerPrefs.GetInt(FREE_COIN_COUNT, 0);
        freeCoinStartTime = PlayerPrefs.GetString(FREE_COIN_START_TIME, "0");
        freeDiamondStartTime = PlayerPrefs.GetString(FREE_DIAMOND_START_TIME, "0");

        lastPlaySubLv = PlayerPrefs.GetString(LAST_PLAY_SUB_LV, "00");
        lastPlayBigLv = PlayerPrefs.GetInt(LAST_PLAY_BIG_LV, 0);
        // A missing key reads as 0, so a fresh install counts as a new version until
        // updateNewUpdatedVersion(false) writes 1.
        isNewUpdatedVersion = PlayerPrefs.GetInt(VERSION_CODE, 0) == 0;
        // check ivy tasks
        DelayInvoke.delayDo(delegate
        {
            signInIvyCloud();

            DelayInvoke.delayDo(delegate
            {
                checkIvyNotice();
                checkIvyActiveSale();
            }, 2f);

        }, 4f);
    }

    public static void save()
    {
        // The setters in this class change PlayerPrefs in memory. This call writes them to disk,
        // so values set since the last save can be lost if the app is killed first.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Deletes every PlayerPrefs key, including ones not owned by this class, then runs init again
    /// so the static fields take the fresh-install values instead of writing the old ones back.
    /// </summary>
    public static void clear()
    {
        PlayerPrefs.DeleteAll();
        hasInit = false;
        init();
    }

    public static void signInIvyCloud()
    {
    }

    public static void checkIvyNotice()
    {
    }

    public static void checkIvyActiveSale()
    {
    }

    /// <summary>
    /// Only updates the static fields. Nothing is stored or sent to the audio player until
    /// saveAudioSet runs. Volumes below 0.05 count as off, so 0.04 sets musicOn to false and 0.05
    /// sets it to true.
    /// </summary>
    public static void updateMusicVol(float vol)
    {
        musicVolume = vol;
        if (vol < 0.05)
        {
            musicOn = false;
        }
        else
        {
            musicOn = true;
        }
    }

    public static void updateSoundVol(float vol)
    {
        soundVolume = vol;
        if (vol < 0.05)
        {
            soundOn = false;
        }
        else
        {
            soundOn = true;
        }
    }

    /// <summary>
    /// Persists the four audio values and then pushes the on/off states to AudioPlayer.instance,
    /// which must exist by then.
    /// </summary>
    public static void saveAudioSet()
    {
        PlayerPrefs.SetFloat(MUSIC_VOL, musicVolume);
        PlayerPrefs.SetFloat(SOUND_VOL, soundVolume);
        PlayerPrefs.SetInt(MUSIC_ON, boolToInt(musicOn));
        PlayerPrefs.SetInt(SOUND_ON, boolToInt(soundOn));

        AudioPlayer.instance.updateMusicState(musicOn);
        AudioPlayer.instance.updateSoundState(soundOn);
    }

    /// <summary>
    /// A stored time of 0 means no record yet, so any time is accepted. In Elimination matches a
    /// larger time beats the record; in every other match type a smaller one does.
    /// XGlobal.instance.curCfgMatch must be set before this is called.
    /// </summary>
    public static void updateLevelBestTime(int bigLv, int subLv, float time)
    {
        float lastTime = getLevelBestTime(bigLv, subLv);
        if (lastTime == 0f || (time < lastTime && XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination ||
                time > lastTime && XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination))
        {
            // The overall best is kept in whole milliseconds, truncated. For example, time 12.3456
            // gives 12345, which replaces a stored 12400.
            if ((int)(time * 1000) < totalBestScore)
            {
                totalBestScore = (int)(time * 1000);
                updateTotalBestScore(totalBestScore);
            }
            // RewriteRecord progress counts only when an earlier record existed, not for the first
            // time set on a level.
            if (lastTime > 0)
            {
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.RewriteRecord, 1);
                XGlobal.instance.updateTask(XGameConfigs.MissionType.RewriteRecord, 1);
            }
            PlayerPrefs.SetFloat(BEST_TIME + bigLv + subLv, time);
        }
    }

    public static float getLevelBestTime(int bigLv, int subLv)
    {
        // Returns 0 when no record is stored, and updateLevelBestTime treats 0 as no record.
        return PlayerPrefs.GetFloat(BEST_TIME + bigLv + subLv, 0);
    }

    /// <summary>
    /// Only values greater than zero are true, so 0 and negatives such as -1 read as false.
    /// </summary>
    private static bool intToBool(int value)
    {
        if (value > 0)
        {
            return true;
        }
        return false;
    }

    private static int boolToInt(bool state)
    {
        if (state)
        {
            return 1;
        }
        return 0;
    }

    public static void updateShockState(bool state)
    {
        shockState = state;
        PlayerPrefs.SetInt(SHAKE_SWITH, boolToInt(state));
    }

    public static void updateBlurState(bool state)
    {
        blurState = state;
        PlayerPrefs.SetInt(BLUR_SWITH, boolToInt(state));
    }

    public static void updateCurCarIdx(int idx)
    {
        curCarIdx = idx;
        PlayerPrefs.SetInt(CUR_CAR_IDX, idx);
    }

    /// <summary>
    /// Task and achievement counters move only on the change from locked to unlocked. Re-unlocking
    /// an owned car, or calling with unlock false, just rewrites the flag.
    /// </summary>
    public static void updateCarUnlocked(int idx, bool unlock)
    {
        if (unlock && !isCarUnlocked(idx))
        {
            XGlobal.instance.updateTask(XGameConfigs.MissionType.TotalCar, 1);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.TotalCar, 1);
            // The car's range comes from XGameConfigs.instance.cars, so idx must be a valid index
            // into that array or this throws.
            switch (XGameConfigs.instance.cars[idx].carRangeId)
            {
                case XGameConfigs.CarRange.A:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.ARangeCar, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.ARangeCar, 1);
                    break;
                case XGameConfigs.CarRange.B:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.BRangeCar, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.BRangeCar, 1);
                    break;
                case XGameConfigs.CarRange.C:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.CRangeCar, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.CRangeCar, 1);
                    break;
                case XGameConfigs.CarRange.D:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.DRangeCar, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.DRangeCar, 1);
                    break;
                case XGameConfigs.CarRange.S:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.SRangeCar, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.SRangeCar, 1);
                    break;
            }
            // Car 0 is unlocked without a tip.
            if (idx != 0)
            {
                TipManager.showTip(TipManager.TipMode.GetCar, idx);
            }
        }
        PlayerPrefs.SetInt(CAR_UNLOCKED + idx, boolToInt(unlock));
    }

    public static bool isCarUnlocked(int idx)
    {
        return intToBool(PlayerPrefs.GetInt(CAR_UNLOCKED + idx, 0));
    }

    /// <summary>
    /// The tip appears only for gains. The total is then clamped so it never falls below SALT. For
    /// example, gold at SALT+10 with addNum -50 ends at SALT, not SALT-40.
    /// </summary>
    public static void updateGold(float addNum)
    {
        if (addNum > 0)
        {
            TipManager.showTip(TipManager.TipMode.Normal, "Get {tmp} Coins".Replace("{tmp}", addNum.ToString()));
        }
        gold += addNum;
        if (gold < SALT)
        {
            gold = SALT;
        }
        PlayerPrefs.SetFloat(GOLD, gold);
    }

    /// <summary>
    /// Same flow as updateGold: a tip for positive amounts, then a clamp at SALT, then a write to
    /// PlayerPrefs.
    /// </summary>
    public static void updateDiamond(float addNum)
    {
        if (addNum > 0)
        {
        TipManager.showTip(TipManager.TipMode.Normal, "Get {tmp} Diamonds".Replace("{tmp}", addNum.ToString()));
        }
        diamond += addNum;
        if (diamond < SALT)
        {
            diamond = SALT;
        }
        PlayerPrefs.SetFloat(DIAMOND, diamond);
    }

    /// <summary>
    /// The four upgrade levels per car are stored under separate keys. These setters write the
    /// given level as is, with no range check or task update. Each matching getter returns 0 when
    /// nothing is stored.
    /// </summary>
    public static void updateCarTopSpeedLevel(int carIdx, int level)
    {
        PlayerPrefs.SetInt(CAR_TOP_SPEED_LEVEL + carIdx, level);
    }

    public static void updateCarAccLevel(int carIdx, int level)
    {
        PlayerPrefs.SetInt(CAR_ACC_LEVEL + carIdx, level);
    }

    public static void updateCarNosSpeedLevel(int carIdx, int level)
    {
        PlayerPrefs.SetInt(CAR_NOS_SPEED_LEVEL + carIdx, level);
    }

    public static void updateCarHandleLevel(int carIdx, int level)
    {
        PlayerPrefs.SetInt(CAR_HANDLE_LEVEL + carIdx, level);
    }

    public static int getCarTopSpeedLevel(int carIdx)
    {
        return PlayerPrefs.GetInt(CAR_TOP_SPEED_LEVEL + carIdx, 0);
    }

    public static int getCarAccLevel(int carIdx)
    {
        return PlayerPrefs.GetInt(CAR_ACC_LEVEL + carIdx, 0);
    }

    public static int getCarNosSpeedLevel(int carIdx)
    {
        return PlayerPrefs.GetInt(CAR_NOS_SPEED_LEVEL + carIdx, 0);
    }

    public static int getCarHandleLevel(int carIdx)
    {
        return PlayerPrefs.GetInt(CAR_HANDLE_LEVEL + carIdx, 0);
    }

    public static bool isBigLevelUnlocked(int bigLv)
    {
        return intToBool(PlayerPrefs.GetInt(LEVEL_UNLOCK + bigLv, 0));
    }

    /// <summary>
    /// The flag is written whether unlocking or locking. Only an unlock of big levels 1 to 4
    /// reports progress, mapped one step up to UnlockLevel2..UnlockLevel5.
    /// </summary>
    public static void updateBigLevelUnlocked(int bigLv, bool unlock)
    {
        PlayerPrefs.SetInt(LEVEL_UNLOCK + bigLv, boolToInt(unlock));
        if (unlock)
        {
            switch (bigLv)
            {
                case 1:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.UnlockLevel2, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.UnlockLevel2, 1);
                    break;
                case 2:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.UnlockLevel3, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.UnlockLevel3, 1);
                    break;
                case 3:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.UnlockLevel4, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.UnlockLevel4, 1);
                    break;
                case 4:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.UnlockLevel5, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.UnlockLevel5, 1);
                    break;
            }
        }
    }

    public static void updateCarCurColor(int carIdx, int colorIdx)
    {
        PlayerPrefs.SetInt(CAR_CUR_COLOR + carIdx, colorIdx);
    }

    /// <summary>
    /// Returns -1 when no colour has been stored for the car.
    /// </summary>
    public static int getCarCurColor(int carIdx)
    {
        return PlayerPrefs.GetInt(CAR_CUR_COLOR + carIdx, -1);
    }

    /// <summary>
    /// Only an improvement is recorded, and only the gain is added to the totals. For example, a
    /// sub level that had 1 star and now gets 3 adds 2 to totalStar and to the big level's count.
    /// totalStar must already hold the stored value from init.
    /// </summary>
    public static void updateSubLevelStar(int bigLv, int subLv, int starCount)
    {
        int lastStarCount = PlayerPrefs.GetInt(SUB_LEVEL_STAR + bigLv + subLv, 0);
        if (starCount > lastStarCount)
        {
            PlayerPrefs.SetInt(SUB_LEVEL_STAR + bigLv + subLv, starCount);
            totalStar += starCount - lastStarCount;
            var cfgLvs = XGameConfigs.instance.matchLevels;
            int starNum = getBigLevelStar(bigLv);
            // Each match is worth at most 3 stars. A big level with 5 matches tops out at 15. With
            // 13 stored and a gain of 2, the sum reaches 15 while the old count was below it, so
            // the Perfect mission fires once.
            int totalStarNum = cfgLvs[bigLv].matches.Length * 3;
            if (starNum < totalStarNum && starNum + starCount - lastStarCount >= totalStarNum)
            {
                switch (bigLv)
                {
                    case 0:
                        XGlobal.instance.updateTask(XGameConfigs.MissionType.PerfectLevel1, 1);
                        XGlobal.instance.updateAchieve(XGameConfigs.MissionType.PerfectLevel1, 1);
                        break;
                    case 1:
                        XGlobal.instance.updateTask(XGameConfigs.MissionType.PerfectLevel2, 1);
                        XGlobal.instance.updateAchieve(XGameConfigs.MissionType.PerfectLevel2, 1);
                        break;
                    case 2:
                        XGlobal.instance.updateTask(XGameConfigs.MissionType.PerfectLevel3, 1);
                        XGlobal.instance.updateAchieve(XGameConfigs.MissionType.PerfectLevel3, 1);
                        break;
                    case 3:
                        XGlobal.instance.updateTask(XGameConfigs.MissionType.PerfectLevel4, 1);
                        XGlobal.instance.updateAchieve(XGameConfigs.MissionType.PerfectLevel4, 1);
                        break;
                    case 4:
                        XGlobal.instance.updateTask(XGameConfigs.MissionType.PerfectLevel5, 1);
                        XGlobal.instance.updateAchieve(XGameConfigs.MissionType.PerfectLevel5, 1);
                        break;
                }
            }
            PlayerPrefs.SetInt(TOTAL_STAR, totalStar);
            PlayerPrefs.SetInt(BIG_LEVEL_STAR + bigLv, starNum + starCount - lastStarCount);
            
            // Runs from the highest big level down and unlocks every level whose star threshold is
            // now met. The first unlock found is the highest index, so the saved max big level is
            // raised at most to that one.
            int curBigLv = getCurMaxBigLv();
            for (int i = cfgLvs.Length - 1; i >= 0; i--)
            {
                if (!isBigLevelUnlocked(i) && totalStar >= cfgLvs[i].unlockStarNum)
                {
                    updateBigLevelUnlocked(i, true);
                    if (i > curBigLv)
                    {
                        curBigLv = i;
                        updateCurMaxBigLv(i);
                    }
                }
            }

            // Both counters receive the gain in stars, not the new star count.
            XGlobal.instance.updateTask(XGameConfigs.MissionType.TotalStar, starCount - lastStarCount);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.TotalStar, starCount - lastStarCount);
        }
    }

    public static int getSubLevelStar(int bigLv, int subLv)
    {
        return PlayerPrefs.GetInt(SUB_LEVEL_STAR + bigLv + subLv, 0);
    }

    public static int getBigLevelStar(int bigLv)
    {
        return PlayerPrefs.GetInt(BIG_LEVEL_STAR + bigLv, 0);
    }

    public static void updateControlMode(ControlMode mode)
    {
        controlMode = mode;
        PlayerPrefs.SetInt(CONTROL_MODE, (int)mode);
    }

    public static void updateForceGuide(bool has)
    {
        hasForceGuide = has;
        PlayerPrefs.SetInt(FORCE_GUIDE, boolToInt(has));
    }

    public static int getCurMaxBigLv()
    {
        return PlayerPrefs.GetInt(CUR_MAX_BIG_LV, 0);
    }

    public static void updateCurMaxBigLv(int bigLv)
    {
        PlayerPrefs.SetInt(CUR_MAX_BIG_LV, bigLv);
    }

    public static void updateLastPlaySubLv(int bigLv, int subLv)
    {
        // The two numbers are joined with no separator. For example, big 2 and sub 5 give "25".
        lastPlaySubLv = bigLv + string.Empty + subLv;
        PlayerPrefs.SetString(LAST_PLAY_SUB_LV, lastPlaySubLv);
    }

    public static void updateLastPlayBigLv(int bigLv)
    {
        lastPlayBigLv = bigLv;
        PlayerPrefs.SetInt(LAST_PLAY_BIG_LV, bigLv);
    }

    /// <summary>
    /// Seconds since 1970-01-01 local time: the ticks of DateTime.Now minus the ticks of that date
    /// converted to local time, divided by 10,000,000 ticks per second. For example, a gap of
    /// 600,000,000 ticks gives 60. The same formula is used in updateFirstStartTime and the free
    /// timers.
    /// </summary>
    public static void startMaintainCar(int carIdx)
    {
        long carStartMaintainTime = ((DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(
            new DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000);
        PlayerPrefs.SetString(CAR_MAINTAIN_START_TIME + carIdx, carStartMaintainTime.ToString());
    }

    public static long getCarStartMaintainTime(int carIdx)
    {
        // Parses the stored text and returns 0 when the car has no stored start time.
        return long.Parse(PlayerPrefs.GetString(CAR_MAINTAIN_START_TIME + carIdx, "0"));
    }

    /// <summary>
    /// The argument is a change, added to the stored count, and the result is clamped to 0..100.
    /// For example, 95 plus 10 stores 100, and 3 plus -5 stores 0.
    /// </summary>
    public static void updateCarReducedMaintainNum(int carIdx, int reducedMaintainNum)
    {
        reducedMaintainNum += getCarReducedMaintainNum(carIdx);
        if (reducedMaintainNum <= 0)
        {
            reducedMaintainNum = 0;
            PlayerPrefs.SetFloat(CAR_MAINTAIN_START_TIME + carIdx, 0);
        }
        else if (reducedMaintainNum > 100)
        {
            reducedMaintainNum = 100;
        }
        PlayerPrefs.SetInt(CAR_MAINTAIN_NUM + carIdx, reducedMaintainNum);
    }

    public static int getCarReducedMaintainNum(int carIdx)
    {
        return PlayerPrefs.GetInt(CAR_MAINTAIN_NUM + carIdx, 0);
    }

    /// <summary>
    /// The key puts the content type before the mission name and index. Progress is clamped so it
    /// never goes below 0.
    /// </summary>
    public static int getMissionProgress(XGameConfigs.MissionType mission, MissionDlg.ContentType dlgType, int idx)
    {
        return PlayerPrefs.GetInt(dlgType + mission.ToString() + idx, 0);
    }

    public static void updateMissionProgress(XGameConfigs.MissionType mission, MissionDlg.ContentType dlgType, int idx, int addNum)
    {
        int progress = getMissionProgress(mission, dlgType, idx) + addNum;
        if (progress <= 0)
        {
            progress = 0;
        }
        PlayerPrefs.SetInt(dlgType + mission.ToString() + idx, progress);
    }

    /// <summary>
    /// This key puts the mission name before the content type, the reverse of the progress key, so
    /// the claimed flag and the progress are stored under different keys.
    /// </summary>
    public static bool isMissionRewardGetted(XGameConfigs.MissionType mission, MissionDlg.ContentType dlgType, int idx)
    {
        return intToBool(PlayerPrefs.GetInt(mission + dlgType.ToString() + idx, 0));
    }

    public static void updateMissionRewardGetted(XGameConfigs.MissionType mission, MissionDlg.ContentType dlgType, int idx, bool state)
    {
        PlayerPrefs.SetInt(mission + dlgType.ToString() + idx, boolToInt(state));
        // Claiming a reward asks XGlobal to re-check mission progress. Clearing the flag does not.
        if (state)
        {
            XGlobal.instance.checkMissionProgress();
        }
    }

    public static string getDayTaskIdx()
    {
        return PlayerPrefs.GetString(DAY_TASK_DATA, string.Empty);
    }

    public static void setDayTaskIdx(string taskData)
    {
        PlayerPrefs.SetString(DAY_TASK_DATA, taskData);
    }

    /// <summary>
    /// The last seen day is stored as "year,dayOfYear". The default "0,0" means year 0, so the
    /// first run always counts as a new day. A stored date equal to or later than today counts as
    /// the same day and is left unchanged. Example: a stored day 100 with today day 101 of the same
    /// year is a new day, and "year,101" is written.
    /// </summary>
    private static void checkNewDay()
    {
        isNewDay = true;
        string todayInfo = PlayerPrefs.GetString(LAST_DAY, "0,0");
        string[] todays = todayInfo.Split(',');
        int year = int.Parse(todays[0]);
        int day = int.Parse(todays[1]);
        int curYear = DateTime.Now.Year;
        int curDay = DateTime.Now.DayOfYear;

        if (DateTime.Now.Year < year || (DateTime.Now.Year == year && DateTime.Now.DayOfYear <= day))
        {
            isNewDay = false;
        }
        if (isNewDay)
        {
            PlayerPrefs.SetString(LAST_DAY, curYear + "," + curDay);
        }
    }

    /// <summary>
    /// Calling with false marks today's reward as claimed. It advances the streak day and stores
    /// today's date in invariant format, which init reads on the next start. Calling with true only
    /// sets the flag in memory.
    /// </summary>
    public static void updateLoginReward(bool hasReward)
    {
        hasLoginReward = hasReward;
        if (!hasReward)
        {
            loginDay++;
            PlayerPrefs.SetInt(LOGIN_DAY, loginDay);
            PlayerPrefs.SetString(LOGIN_DATE, DateTime.Today.ToString(CultureInfo.InvariantCulture));
        }
    }

    public static void updateDriverName(string name)
    {
        PlayerPrefs.SetString(DRIVER_NAME, name);
    }

    public static string getDriverName()
    {
        return PlayerPrefs.GetString(DRIVER_NAME, "NoneYsk");
    }

    /// <summary>
    /// This read has no explicit default, so a missing key gives 0, which reads as locked.
    /// </summary>
    public static bool isColorUnlocked(int carIdx, int colorIdx)
    {
        return intToBool(PlayerPrefs.GetInt(PAINT_COLOR + carIdx + colorIdx));
    }

    public static void updateColorUnlocked(int carIdx, int colorIdx, bool unlock)
    {
        PlayerPrefs.SetInt(PAINT_COLOR + carIdx + colorIdx, boolToInt(unlock));
    }

    /// <summary>
    /// The level is stored as is. Levels 0 to 4 report the Vip1 to Vip5 missions; for example, lv 2
    /// reports Vip3. Other values report nothing.
    /// </summary>
    public static void updateVipLevel(int lv)
    {
        vipLv = lv;
        PlayerPrefs.SetInt(VIP_LEVEL, lv);
        switch (lv)
        {
            case 0:
                XGlobal.instance.updateTask(XGameConfigs.MissionType.Vip1, 1);
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vip1, 1);
                break;
            case 1:
                XGlobal.instance.updateTask(XGameConfigs.MissionType.Vip2, 1);
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vip2, 1);
                break;
            case 2:
                XGlobal.instance.updateTask(XGameConfigs.MissionType.Vip3, 1);
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vip3, 1);
                break;
            case 3:
                XGlobal.instance.updateTask(XGameConfigs.MissionType.Vip4, 1);
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vip4, 1);
                break;
            case 4:
                XGlobal.instance.updateTask(XGameConfigs.MissionType.Vip5, 1);
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vip5, 1);
                break;
        }
    }

    /// <summary>
    /// Achievement and task are reported every time full is true, even if the car was already
    /// marked full.
    /// </summary>
    public static void updateCarFullLv(int carIdx, bool full)
    {
        PlayerPrefs.SetInt(CAR_FULL_LEVEL + carIdx, boolToInt(full));
        if (full)
        {
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.FullLevelCar, 1);
            XGlobal.instance.updateTask(XGameConfigs.MissionType.FullLevelCar, 1);
        }
    }

    public static bool isCarFullLv(int carIdx)
    {
        return intToBool(PlayerPrefs.GetInt(CAR_FULL_LEVEL + carIdx, 0));
    }

    public static bool loginRewardCar(int loginDay)
    {
        return intToBool(PlayerPrefs.GetInt(LOGIN_REWARD_CAR + loginDay, 0));
    }

    public static void updateLoginRewardCar(int loginDay, bool rewardCar)
    {
        PlayerPrefs.SetInt(LOGIN_REWARD_CAR + loginDay, boolToInt(rewardCar));
    }

    public static void updateBigLevelForceUnlocked(int bigLv, bool forceUnlock)
    {
        PlayerPrefs.SetInt(BIG_LV_FORCE_UNLOCK + bigLv, boolToInt(forceUnlock));
    }

    public static bool isBigLevelForceUnlocked(int bigLv)
    {
        return intToBool(PlayerPrefs.GetInt(BIG_LV_FORCE_UNLOCK + bigLv, 0));
    }

    /// <summary>
    /// With nothing stored, quality reads as high.
    /// </summary>
    public static bool isHightQuality()
    {
        return intToBool(PlayerPrefs.GetInt(HIGH_QUALITY, 1));
    }

    public static void updateHighQuality(bool high)
    {
        PlayerPrefs.SetInt(HIGH_QUALITY, boolToInt(high));
    }

    public static void updateFirstStartTime()
    {
        long firstStartTime = ((DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(
            new DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000);
        PlayerPrefs.SetString(FIRST_START_TIME, firstStartTime.ToString());
    }

    public static long getFirstStartTime()
    {
        return long.Parse(PlayerPrefs.GetString(FIRST_START_TIME, "-1"));
    }

    /// <summary>
    /// When ads are turned off, the SDK singleton is first asked to close its banner. Turning them
    /// back on does not reopen it.
    /// </summary>
    public static void updateFreeAd(bool state)
    {
        if (state)
        {
            RiseSdk.Instance.CloseBanner();
        }
        hasFreeAd = state;
        PlayerPrefs.SetInt(FREE_AD, boolToInt(state));
    }

    /// <summary>
    /// With nothing stored, this reads true.
    /// </summary>
    public static bool hasFaceBookReward()
    {
        return intToBool(PlayerPrefs.GetInt(FACE_BOOK_GETTED, 1));
    }

    public static void updateFaceBookReward(bool state)
    {
        PlayerPrefs.SetInt(FACE_BOOK_GETTED, boolToInt(state));
    }

    public static void updateCamMode(int mode)
    {
        camMode = mode;
        PlayerPrefs.SetInt(CAMERA_MODE, mode);
    }

    public static void updateTotalBestScore(int time)
    {
        totalBestScore = time;
        PlayerPrefs.SetInt(TOTAL_BEST_SCORE, time);
    }

    public static void updateCarGiftState(int giftIdx, bool has)
    {
        PlayerPrefs.SetInt(CAR_GIFT_STATE + giftIdx, boolToInt(has));
    }

    /// <summary>
    /// The stored flag is reconciled with car ownership on every read, and the result is written
    /// back. Gift 0 is on exactly while car 6 is locked. Gift 1 is on while any of cars 14, 15 or
    /// 16 is locked. Other gift indices keep their stored value, which defaults to true.
    /// </summary>
    public static bool getCarGiftState(int giftIdx)
    {
        bool state = intToBool(PlayerPrefs.GetInt(CAR_GIFT_STATE + giftIdx, 1));
        if (state)
        {
            switch (giftIdx)
            {
                case 0:
                    if (isCarUnlocked(6))
                    {
                        state = false;
                    }
                    break;
                case 1:
                    if (isCarUnlocked(14) && isCarUnlocked(15) && isCarUnlocked(16))
                    {
                        state = false;
                    }
                    break;
            }
        }
        else
        {
            switch (giftIdx)
            {
                case 0:
                    if (!isCarUnlocked(6))
                    {
                        state = true;
                    }
                    break;
                case 1:
                    if (!isCarUnlocked(14) || !isCarUnlocked(15) || !isCarUnlocked(16))
                    {
                        state = true;
                    }
                    break;
            }
        }
        updateCarGiftState(giftIdx, state);
        return state;
    }

    public static void updateLocalRankData(string data)
    {
        localRankData = data;
        PlayerPrefs.SetString(RANK_DATA, data);
    }

    /// <summary>
    /// Records the start time in both the cached static and PlayerPrefs, then adds one to the free
    /// coin count.
    /// </summary>
    public static void startFreeCoinTime()
    {
        long freeCoinStartTime = ((DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(
            new DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000);
        LocalDB.freeCoinStartTime = freeCoinStartTime.ToString();
        PlayerPrefs.SetString(FREE_COIN_START_TIME, LocalDB.freeCoinStartTime);
        updateFreeCoinCount(1);
    }

    public static long getFreeCoinStartTime()
    {
        return long.Parse(freeCoinStartTime);
    }

    public static void startFreeDiamondTime()
    {
        long freeDiamondStartTime = ((DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(
            new DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000);
        LocalDB.freeDiamondStartTime = freeDiamondStartTime.ToString();
        PlayerPrefs.SetString(FREE_DIAMOND_START_TIME, LocalDB.freeDiamondStartTime);
        updateFreeCoinCount(1);
    }

    public static long getFreeDiamondStartTime()
    {
        return long.Parse(freeDiamondStartTime);
    }

    /// <summary>
    /// Counts are clamped at 0 and written through at once. The private setter is reached only from
    /// init and the two timer starters.
    /// </summary>
    private static void updateFreeCoinCount(int addNum)
    {
        freeCoinCount += addNum;
        if (freeCoinCount < 0)
        {
            freeCoinCount = 0;
        }
        PlayerPrefs.SetInt(FREE_COIN_COUNT, freeCoinCount);
    }

    public static void updateFreeRepairCount(int addNum)
    {
        freeRepairCount += addNum;
        if (freeRepairCount < 0)
        {
            freeRepairCount = 0;
        }
        PlayerPrefs.SetInt(FREE_REPAIR_COUNT, freeRepairCount);
    }

    /// <summary>
    /// The stored code is inverted: 0 means a new version and 1 means the notice has been handled.
    /// init reads it the same way.
    /// </summary>
    public static void updateNewUpdatedVersion(bool newUpdate)
    {
        isNewUpdatedVersion = newUpdate;
        if (newUpdate)
        {
            PlayerPrefs.SetInt(VERSION_CODE, 0);
        }
        else
        {
            PlayerPrefs.SetInt(VERSION_CODE, 1);
        }
    }

    public static void updatePlayerRated(bool rated)
    {
        PlayerPrefs.SetInt(PLAYER_RATED, boolToInt(rated));
    }

    public static bool getPlayerRated()
    {
        return intToBool(PlayerPrefs.GetInt(PLAYER_RATED, 0));
    }
}
