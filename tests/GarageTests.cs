/*
 * Drives the garage scene the way a player would: it taps buttons by hierarchy path, then checks
 * LocalDB, PlayerPrefs and on-screen text. Tap clicks through Host and then runs a frame, so the
 * dialog reacts before anything is asserted. Shown reads a child's own active flag. Tips gathers
 * the text of tip log lines for the tests that check messages. The save and locale tests act out a
 * fresh launch by resetting Host and LocalDB's init flag through reflection. Payment and gift-code
 * outcomes are set on RiseSdk.Instance before the tap that uses them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class GarageTests
{
    /// <summary>
    /// Finds the child at path under the dialog, clicks its Button through Host, then runs one
    /// frame so handlers and UI refreshes take effect before the caller asserts. It returns what
    /// Host.Click reports, and the tests read false as a refused click, for example on a claimed
    /// reward or during a cooldown.
    /// </summary>
    internal static bool Tap(Component dlg, string path)
    {
        bool clicked = Host.Click(dlg.transform.Find(path).GetComponent<Button>());
        Host.Frame();
        return clicked;
    }

    internal static bool Shown(Component dlg, string path)
    {
        // activeSelf is the object's own flag, so a child under a hidden parent still counts as
        // shown.
        return dlg.transform.Find(path).gameObject.activeSelf;
    }

    /// <summary>
    /// Collects tip messages while it is alive. It must be disposed, as the using blocks do;
    /// otherwise its handler stays on the static log event and runs during later tests.
    /// </summary>
    internal sealed class Tips : IDisposable
    {
        public readonly List<string> All = new List<string>();

        public Tips() { Application.logMessageReceived += OnLog; }

        void OnLog(string msg, string stack, LogType type)
        {
            // Only lines starting with "Tip: " are kept, with the five-character prefix removed,
            // so tests compare the bare text.
            if (msg.StartsWith("Tip: ")) All.Add(msg.Substring(5));
        }

        public void Dispose() { Application.logMessageReceived -= OnLog; }
    }

    [Fact] // LocalDB store: a new start reads back the saved gold, diamonds, current car, unlocked car, star and best time; the garage shows them.
    public void SavedDataReadBackByANewStart()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateGold(1234);
        LocalDB.updateDiamond(56);
        LocalDB.updateCarUnlocked(5, true);
        LocalDB.updateCurCarIdx(5);
        LocalDB.updateSubLevelStar(0, 1, 2);
        LocalDB.updateLevelBestTime(0, 1, 42.5f);
        // save writes the store out, so the restart below has a file to read.
        LocalDB.save();

        // A new start: no objects, no store in memory, LocalDB's statics as at launch; only the file is left.
        Host.Reset();
        // Nulling PlayerPrefs' private value cache drops what is in memory, so the next reads must
        // come from the saved file.
        typeof(PlayerPrefs).GetField("s_Values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Clearing hasInit makes the next garage start run LocalDB's init again.
        typeof(LocalDB).GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // These fields are set to values other than the saved ones, so the assertions below pass
        // only if init reloads them.
        LocalDB.gold = LocalDB.diamond = LocalDB.SALT;
        LocalDB.curCarIdx = LocalDB.totalStar = 0;
        GarageUI garage = TestGame.Garage();

        Assert.Equal("1234", garage.goldTxt.text);
        Assert.Equal("56", garage.diamondTxt.text);
        Assert.Equal(5, LocalDB.curCarIdx);
        // The body has car 5's configured color, which shows the garage loaded the restored
        // current car.
        Assert.Equal(XGameConfigs.instance.cars[5].color, garage.car.bodyRenderer.material.color);
        Assert.True(LocalDB.isCarUnlocked(5));
        Assert.Equal(2, LocalDB.getSubLevelStar(0, 1));
        // totalStar is rebuilt from the one saved result of 2 stars.
        Assert.Equal(2, LocalDB.totalStar);
        Assert.Equal(42.5f, LocalDB.getLevelBestTime(0, 1));
        Assert.Empty(Host.Errors);
    }

    [Fact] // Login reward: shown at start, claimed once, the day moves on, no second claim.
    public void LoginReward_ClaimedOncePerDay()
    {
        TestGame.NewPlayer();
        GarageUI garage = TestGame.Garage();
        LoginRewardDlg dlg = Object.FindObjectOfType<LoginRewardDlg>();
        Assert.True(dlg.isShow);

        // Claiming day 1 pays 500 gold and moves loginDay to 2, both in memory and under the
        // ".loginDay" key.
        Assert.True(Tap(dlg, "Btn-Reward"));
        Assert.False(dlg.isShow);
        Assert.Equal(500, TestGame.Gold());
        Assert.Equal("500", garage.goldTxt.text);
        Assert.Equal(2, LocalDB.loginDay);
        Assert.Equal(2, PlayerPrefs.GetInt(".loginDay"));

        Assert.True(TestGame.Click("Btn-LoginReward"));
        // Reopened on the same day, the reward button is hidden, day 1 has its Get mark and day 2
        // does not; the refused tap below leaves gold at 500.
        Assert.False(Shown(dlg, "Btn-Reward"));
        Assert.True(Shown(dlg, "Day/Day 1/Get"));
        Assert.False(Shown(dlg, "Day/Day 2/Get"));
        Assert.False(Tap(dlg, "Btn-Reward"));
        Assert.True(Tap(dlg, "Btn-Continue"));
        Assert.False(dlg.isShow);
        Assert.Equal(500, TestGame.Gold());
        Assert.Empty(Host.Errors);
    }

    [Fact] // Login day 7 grants car 7, or its second reward (30 diamonds) when the car is owned.
    public void LoginReward_DaySevenCarOrFallback()
    {
        foreach (bool owned in new[] { false, true })
        {
            TestGame.NewPlayer();
            TestGame.Garage();
            // In the owned case the car is unlocked before the claim, so the day 7 reward falls
            // back to diamonds.
            if (owned) LocalDB.updateCarUnlocked(7, true);
            // Setting loginDay after the garage start makes the next claim the day 7 one.
            LocalDB.loginDay = 7;
            Assert.True(Tap(Object.FindObjectOfType<LoginRewardDlg>(), "Btn-Reward"));
            Assert.True(LocalDB.isCarUnlocked(7));
            // The car is unlocked in both cases, and diamonds are paid only when the car was owned
            // already; no gold is paid in either case.
            Assert.Equal(owned ? 30 : 0, TestGame.Diamonds());
            Assert.Equal(0, TestGame.Gold());
            Assert.Equal(8, LocalDB.loginDay);
            // loginRewardCar(6) is true only in the case where the claim granted the car.
            Assert.Equal(!owned, LocalDB.loginRewardCar(6));
        }
    }

    [Fact] // LocalDB.init wraps a stored login day past 7 back to day 1.
    public void LoginDay_WrapsPastSeven()
    {
        TestGame.NewPlayer();
        // Stores a day past 7, with today's date as the last claim.
        PlayerPrefs.SetInt(".loginDay", 8);
        PlayerPrefs.SetString(".loginDate", DateTime.Today.ToString());
        TestGame.Garage();
        // init wraps 8 back to 1, and because the stored date is today, no reward is offered.
        Assert.Equal(1, LocalDB.loginDay);
        Assert.False(LocalDB.hasLoginReward);
        Assert.True(TestGame.Click("Btn-LoginReward"));
        LoginRewardDlg dlg = Object.FindObjectOfType<LoginRewardDlg>();
        // The dialog offers only Continue, with no Get marks on day 1 or day 7.
        Assert.True(Shown(dlg, "Btn-Continue"));
        Assert.False(Shown(dlg, "Day/Day 1/Get"));
        Assert.False(Shown(dlg, "Day/Day 7/Get"));
    }

    [Fact] // The claimed login date is read back by a start under another locale (Thai: another calendar).
    public void LoginDate_ReadAfterALocaleChange()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // The claim below stores its date while en-US is the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            TestGame.NewPlayer();
            TestGame.Garage();
            Assert.True(Tap(Object.FindObjectOfType<LoginRewardDlg>(), "Btn-Reward"));

            // th-TH uses the Thai Buddhist calendar by default, so its year numbers differ from
            // those of the en-US date that was stored.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            // Unlike the save test, PlayerPrefs' in-memory values are kept, so init rereads the
            // stored date and day.
            Host.Reset();
            typeof(LocalDB).GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            TestGame.Garage();
            Assert.Empty(Host.Errors);
            Assert.False(LocalDB.hasLoginReward);
            // No errors and loginDay still at 2 show that the en-US date was read under th-TH as
            // today's claim.
            Assert.Equal(2, LocalDB.loginDay);
        }
        finally
        {
            // CurrentCulture belongs to the running thread, so it is restored even when an
            // assertion fails, which keeps the locale out of later tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact] // VIP tab: arrows page through Vip1..Vip5; VipBuy with too few diamonds switches to the diamond tab.
    public void Vip_PagesAndPurchase()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        // 10 diamonds are too few for the VIP purchase tried below.
        LocalDB.updateDiamond(10);
        Assert.True(TestGame.Click("Btn-Vip"));
        ShopDlg shop = Object.FindObjectOfType<ShopDlg>();
        Assert.True(shop.vipTg.isOn);
        Assert.False(shop.diamondTg.isOn);
        Assert.True(Shown(shop, "VipContent/BG/Vip1"));
        // On the Vip1 page only the right arrow shows, and without VIP the current level label is
        // hidden.
        Assert.False(shop.vipLeftBtn.activeSelf);
        Assert.True(shop.vipRightBtn.activeSelf);
        Assert.False(shop.curVipLvTxt.gameObject.activeSelf);

        Assert.True(Tap(shop, "VipContent/Btn-ArrowR"));
        Assert.True(Shown(shop, "VipContent/BG/Vip2"));
        Assert.False(Shown(shop, "VipContent/BG/Vip1"));
        Assert.True(shop.vipLeftBtn.activeSelf);
        // Three more right taps reach Vip5, the last page, where the right arrow hides.
        for (int i = 0; i < 3; i++) Tap(shop, "VipContent/Btn-ArrowR");
        Assert.True(Shown(shop, "VipContent/BG/Vip5"));
        Assert.False(shop.vipRightBtn.activeSelf);
        Assert.True(Tap(shop, "VipContent/Btn-ArrowL"));
        Assert.True(Shown(shop, "VipContent/BG/Vip4"));

        Assert.True(Tap(shop, "VipContent/BG/Btn/VipBuy"));
        // The purchase is refused: vipLv stays -1, the diamonds stay at 10, and the shop moves to
        // its diamond tab.
        Assert.Equal(-1, LocalDB.vipLv);
        Assert.Equal(10, TestGame.Diamonds());
        Assert.True(shop.diamondTg.isOn);
        Assert.True(shop.diamondContent.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact] // FreeCoinDlg: each video pays (500 gold / 5 diamonds) and locks its button for 120 s / 240 s.
    public void FreeCoin_VideosAndCooldowns()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        Assert.True(TestGame.Click("Btn-FreeCoin"));
        FreeCoinDlg dlg = Object.FindObjectOfType<FreeCoinDlg>();
        Assert.True(dlg.freeCoinBtn.interactable);
        Assert.True(dlg.freeDiamondBtn.interactable);
        // The countdown label is hidden while the gold video can be watched.
        Assert.False(Shown(dlg, "DiamondContent/WatchGold/Time"));

        Assert.True(Tap(dlg, "DiamondContent/WatchGold"));
        Assert.Equal(500, TestGame.Gold());
        Assert.False(dlg.freeCoinBtn.interactable);
        Assert.True(Shown(dlg, "DiamondContent/WatchGold/Time"));
        // Right after the claim the label reads just under the 120 s wait, 00:01:5x, and the
        // diamond video stays available.
        Assert.StartsWith("00:01:5", dlg.freeCoinBtn.transform.Find("Time").GetComponent<Text>().text);
        Assert.True(dlg.freeDiamondBtn.interactable);
        // A second tap during the wait is refused and pays nothing.
        Assert.False(Tap(dlg, "DiamondContent/WatchGold"));
        Assert.Equal(500, TestGame.Gold());

        Assert.True(Tap(dlg, "DiamondContent/WatchDia"));
        Assert.Equal(5, TestGame.Diamonds());
        Assert.False(dlg.freeDiamondBtn.interactable);
        // freeCoinCount has counted both videos, one of each kind.
        Assert.Equal(2, LocalDB.freeCoinCount);

        // 121 s passes the gold video's 120 s wait but not the diamond video's 240 s; the further
        // 120 s takes the total to 241 s.
        Host.Run(121f, 0.5f);
        Assert.True(dlg.freeCoinBtn.interactable);
        Assert.False(dlg.freeDiamondBtn.interactable);
        Host.Run(120f, 0.5f);
        Assert.True(dlg.freeDiamondBtn.interactable);
        Assert.False(Shown(dlg, "DiamondContent/WatchDia/Time"));
        Assert.Empty(Host.Errors);
    }

    [Fact] // Shop videos pay the same rewards, are refused during their wait and start the cooldowns FreeCoinDlg shows.
    public void Shop_VideosStartTheCooldowns()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        Assert.True(TestGame.Click("Btn-Shop"));
        ShopDlg shop = Object.FindObjectOfType<ShopDlg>();
        Assert.True(Tap(shop, "DiamondContent/WatchGold"));
        // The shop refuses the second gold video during its wait, as FreeCoinDlg does.
        Assert.False(Tap(shop, "DiamondContent/WatchGold"));
        Assert.True(Tap(shop, "DiamondContent/WatchDia"));
        Assert.Equal(500, TestGame.Gold());
        Assert.Equal(5, TestGame.Diamonds());

        Assert.True(TestGame.Click("Btn-FreeCoin"));
        FreeCoinDlg dlg = Object.FindObjectOfType<FreeCoinDlg>();
        // Both FreeCoinDlg buttons are locked, so videos watched in the shop start the same
        // cooldowns.
        Assert.False(dlg.freeCoinBtn.interactable);
        Assert.False(dlg.freeDiamondBtn.interactable);
        Assert.Empty(Host.Errors);
    }

    [Fact] // Car sale (OnlyCar): the level's sale car at its price; buying unlocks it and updates the labels; short gold opens the shop; an owned car has no sale.
    public void CarSale_OnlyCarBuysTheSaleCar()
    {
        TestGame.NewPlayer();
        GarageUI garage = TestGame.Garage();
        // updateGold adds to the balance, here 0 + 10000.
        LocalDB.updateGold(10000);
        using (Tips tips = new Tips())
        {
            Assert.True(TestGame.Click("Btn-CarSale"));
            CarSaleDlg dlg = Object.FindObjectOfType<CarSaleDlg>();
            // The sale car, car 3, costs 18000 gold. The gold icon shows and the diamond icon does
            // not, and the test-drive panel is hidden in this mode.
            Assert.Equal("18000", dlg.onlyCarPanel.Find("PriceAfter").GetComponent<Text>().text);
            Assert.True(Shown(dlg, "OnlyCar/IconGold"));
            Assert.False(Shown(dlg, "OnlyCar/IconDiamond"));
            Assert.False(dlg.testDrivePanel.gameObject.activeSelf);
            Assert.True(Shown(dlg, "ads"));

            // With 10000 gold the 18000 price is refused: car 3 stays locked, gold is unchanged
            // and the shop opens.
            Assert.True(Tap(dlg, "OnlyCar/OnlyCar"));
            Assert.False(LocalDB.isCarUnlocked(3));
            Assert.Equal(10000, TestGame.Gold());
            Assert.NotNull(Object.FindObjectOfType<ShopDlg>());

            LocalDB.updateGold(10000);
            // Another 10000 gives 20000, and the purchase leaves 20000 - 18000 = 2000. That amount
            // shows in the garage label, and the dialog closes.
            Assert.True(Tap(dlg, "OnlyCar/OnlyCar"));
            Assert.True(LocalDB.isCarUnlocked(3));
            Assert.Equal(2000, TestGame.Gold());
            Assert.Equal("2000", garage.goldTxt.text);
            Assert.False(dlg.isShow);
            Assert.Contains("Get Hornet", tips.All);
            // With car 3 owned, opening the sale again leaves the dialog hidden.
            Assert.True(TestGame.Click("Btn-CarSale"));
            Assert.False(dlg.isShow);
        }
        Assert.Empty(Host.Errors);
    }

    [Fact] // Car sale (TestDrive): the match's needed car, PriceBefore in full, 80% charged.
    public void CarSale_TestDriveChargesEightyPercent()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateGold(7000);
        Assert.True(TestGame.Click("Btn-CarSale"));
        CarSaleDlg dlg = Object.FindObjectOfType<CarSaleDlg>();
        // Switches the open dialog to test-drive mode, which shows its own panel and hides the
        // video option.
        dlg.updateContent(CarSaleDlg.CarSaleFrom.TestDrive);
        Assert.True(dlg.testDrivePanel.gameObject.activeSelf);
        Assert.False(dlg.onlyCarPanel.gameObject.activeSelf);
        Assert.False(Shown(dlg, "ads"));
        // Car 1's full price of 8000 is shown and 80% of it, 6400, is charged, leaving 7000 - 6400
        // = 600.
        Assert.Equal("8000", dlg.testDrivePanel.Find("PriceBefore").GetComponent<Text>().text);
        Assert.Equal("6400", dlg.testDrivePanel.Find("PriceAfter").GetComponent<Text>().text);

        Assert.True(Tap(dlg, "TestDrive/TestCar"));
        Assert.True(LocalDB.isCarUnlocked(1));
        Assert.Equal(600, TestGame.Gold());
        Assert.Empty(Host.Errors);
    }

    [Fact] // Car sale (LevelCar, on the OnlyCar panel): bills the level's car product 0.2 s later; unpaid grants nothing.
    public void CarSale_LevelCarBills()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        using (Tips tips = new Tips())
        {
            foreach (bool paid in new[] { false, true })
            {
                // The next billing succeeds or fails as set here.
                RiseSdk.Instance.PayForTest(paid);
                Assert.True(TestGame.Click("Btn-CarSale"));
                CarSaleDlg dlg = Object.FindObjectOfType<CarSaleDlg>();
                // The dialog closes at once and the car stays locked until the billing answer
                // arrives; Run(0.3f) waits past that delay before the check.
                Assert.True(Tap(dlg, "OnlyCar/LevelCar"));
                Assert.False(dlg.isShow);
                Assert.False(LocalDB.isCarUnlocked(3));
                Host.Run(0.3f);
                Assert.Equal(paid, LocalDB.isCarUnlocked(3));
            }
            // The failed payment gives its tip first, then the paid one gives the car's tip.
            Assert.Equal(new[] { "Purchase failed", "Get Hornet" }, tips.All);
        }
        Assert.Empty(Host.Errors);
    }

    [Fact] // Free trial: after the video the sale car is the current car, lent but not saved.
    public void CarSale_FreeTrialLendsTheCar()
    {
        TestGame.NewPlayer();
        GarageUI garage = TestGame.Garage();
        Assert.True(TestGame.Click("Btn-CarSale"));
        Assert.True(Tap(Object.FindObjectOfType<CarSaleDlg>(), "ads/Btn-FreeTrial"));
        // The trial makes car 3 current in memory, with its color on the body, while the saved
        // "CurCar" stays at the default 0 and the car stays locked.
        Assert.Equal(3, LocalDB.curCarIdx);
        Assert.Equal(XGameConfigs.instance.cars[3].color, garage.car.bodyRenderer.material.color);
        Assert.Equal(0, PlayerPrefs.GetInt("CurCar", 0));
        Assert.False(LocalDB.isCarUnlocked(3));
        Assert.Empty(Host.Errors);
    }

    [Fact] // Maintenance (gold): price num*idx*3, repair lasting num*(idx+1)*3 s, then complete.
    public void Maintain_GoldRepairRunsItsTime()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateCurCarIdx(2);
        LocalDB.updateCarReducedMaintainNum(2, 10);
        LocalDB.updateGold(100);
        using (Tips tips = new Tips())
        {
            Assert.True(TestGame.Click("Btn-Maintain"));
            MaintainDlg dlg = Object.FindObjectOfType<MaintainDlg>();
            // The price is 10 × 2 × 3 = 60 gold; the time is 10 × (2 + 1) × 3 = 90 s, shown as
            // 00:01:30.
            Assert.Equal("60", dlg.gold.Find("Num").GetComponent<Text>().text);
            Assert.Equal("00:01:30", dlg.maintainTime.text);
            Assert.Equal(0.9f, dlg.maintainProgress.fill.fillAmount, 3);

            Assert.True(Tap(dlg, "RepairBtn"));
            // Paying leaves 100 - 60 = 40 and records a start time, and the repair button gives
            // way to the finish button.
            Assert.Equal(40, TestGame.Gold());
            Assert.True(LocalDB.getCarStartMaintainTime(2) > 0);
            Assert.False(dlg.repairBtn.gameObject.activeSelf);
            Assert.True(dlg.finishBtn.gameObject.activeSelf);

            // At 89 s the repair is still running and the count is 10. By 91 s the count is 0, the
            // timer reads zero, the bar is full and exactly one completion tip has been given.
            Host.Run(89f, 0.5f);
            Assert.Equal(10, LocalDB.getCarReducedMaintainNum(2));
            Host.Run(2f, 0.5f);
            Assert.Equal(0, LocalDB.getCarReducedMaintainNum(2));
            Assert.Equal("00:00:00", dlg.maintainTime.text);
            Assert.Equal(1f, dlg.maintainProgress.fill.fillAmount);
            Assert.Equal(new[] { "Comet Maintenance Complete!" }, tips.All);
        }
        // Opening the dialog again on the repaired car credits no second repair.
        Assert.True(Tap(Object.FindObjectOfType<MaintainDlg>(), "Btn-Next"));
        Assert.True(TestGame.Click("Btn-Maintain"));
        Assert.Equal(1, LocalDB.getMissionProgress(XGameConfigs.MissionType.MaintenanceCar, MissionDlg.ContentType.Task, 1));
        Assert.Empty(Host.Errors);
    }

    [Fact] // Maintenance: a video (FreeRepairSuccess) finishes the repair free.
    public void Maintain_VideoFinishesFree()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateCurCarIdx(2);
        LocalDB.updateCarReducedMaintainNum(2, 20);
        Assert.True(TestGame.Click("Btn-Maintain"));
        MaintainDlg dlg = Object.FindObjectOfType<MaintainDlg>();
        Assert.True(dlg.isShow);
        // Nothing is paid, yet the video resets the count from 20 to 0, counts one free repair and
        // hides its own button.
        Assert.True(Tap(dlg, "FreeRepairBtn"));
        Assert.Equal(0, LocalDB.getCarReducedMaintainNum(2));
        Assert.Equal(1, LocalDB.freeRepairCount);
        Assert.False(dlg.freeRepairBtn.activeSelf);
        Assert.Equal(1, LocalDB.getMissionProgress(XGameConfigs.MissionType.MaintenanceCar, MissionDlg.ContentType.Task, 1));
        Assert.Empty(Host.Errors);
    }

    [Fact] // A started repair opens MaintainTimerDlg, which counts down and closes after a video finish.
    public void MaintainTimer_ShowsStartedRepair()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateCurCarIdx(2);
        LocalDB.updateCarReducedMaintainNum(2, 10);
        LocalDB.updateGold(100);
        Assert.True(TestGame.Click("Btn-Maintain"));
        MaintainDlg maintain = Object.FindObjectOfType<MaintainDlg>();
        Assert.True(Tap(maintain, "RepairBtn"));
        // Btn-Next leaves the dialog while the 90 s repair is still running.
        Assert.True(Tap(maintain, "Btn-Next"));

        Assert.True(TestGame.Click("Btn-Maintain"));
        // With a repair running, the maintain button opens MaintainTimerDlg instead of
        // MaintainDlg, and it shows just under 00:01:30 left.
        Assert.False(maintain.isShow);
        MaintainTimerDlg timer = Object.FindObjectOfType<MaintainTimerDlg>();
        Assert.True(timer.isShow);
        Assert.StartsWith("00:01:", timer.maintainTime.text);
        Assert.True(timer.freeRepairBtn.activeSelf);

        // The video finish resets the count at once, but the timer dialog stays open until 0.2 s
        // have run.
        Assert.True(Tap(timer, "FreeRepairBtn"));
        Assert.Equal(0, LocalDB.getCarReducedMaintainNum(2));
        Assert.True(timer.isShow);
        Host.Run(0.2f);
        Assert.False(timer.isShow);
        Assert.Equal(1, LocalDB.getMissionProgress(XGameConfigs.MissionType.MaintenanceCar, MissionDlg.ContentType.Task, 1));
        Assert.Empty(Host.Errors);
    }

    [Fact] // Settings: slider and toggle changes reach LocalDB and are saved to PlayerPrefs on close.
    public void Settings_SavedOnClose()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        Assert.True(TestGame.Click("Btn-Setting"));
        SettingDlg dlg = Object.FindObjectOfType<SettingDlg>();
        // A new player starts with full music volume, blur off, shake on and high quality.
        Assert.Equal(1f, dlg.musicSlider.value);
        Assert.False(dlg.blurToggle.isOn);
        Assert.True(dlg.shockToggle.isOn);
        Assert.True(dlg.highQualityToggle.isOn);

        dlg.musicSlider.value = 0.5f;
        dlg.soundSlider.value = 0.02f;
        dlg.blurToggle.isOn = true;
        dlg.shockToggle.isOn = false;
        dlg.mediumQualityToggle.isOn = true;
        // A sound volume of 0.02 switches sound off at once, but nothing is written to PlayerPrefs
        // until the dialog closes.
        Assert.False(LocalDB.soundOn);
        Assert.False(PlayerPrefs.HasKey("MusicVol"));

        Assert.True(Tap(dlg, "Btn-Close"));
        Assert.False(dlg.isShow);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVol"));
        Assert.Equal(0.02f, PlayerPrefs.GetFloat("SoundVol"));
        Assert.Equal(1, PlayerPrefs.GetInt("MusicOn"));
        // With a default of 1 in GetInt, a 0 here proves the value was written rather than
        // missing; music stays on at half volume.
        Assert.Equal(0, PlayerPrefs.GetInt("SoundOn", 1));
        Assert.Equal(1, PlayerPrefs.GetInt("BlurSt"));
        Assert.Equal(0, PlayerPrefs.GetInt("ShakeSt", 1));
        // Choosing medium quality clears high quality.
        Assert.False(LocalDB.isHightQuality());

        Assert.True(TestGame.Click("Btn-Setting"));
        // Reopening the dialog reads the saved values back into the controls.
        Assert.Equal(0.5f, dlg.musicSlider.value);
        Assert.True(dlg.mediumQualityToggle.isOn);
        Assert.False(dlg.highQualityToggle.isOn);
        Assert.Empty(Host.Errors);
    }

    [Fact] // ChangeNameDlg: shown at start while the name is the default; a blank name keeps it open; a name is trimmed and saved.
    public void ChangeName_SavesNonBlankName()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        ChangeNameDlg dlg = Object.FindObjectOfType<ChangeNameDlg>();
        Assert.True(dlg.isShow);
        // A name made only of spaces is refused: the dialog stays open and the default name is
        // kept.
        dlg.inputTxt.text = "   ";
        Assert.True(Tap(dlg, "Submit"));
        Assert.True(dlg.isShow);
        Assert.Equal("NoneYsk", LocalDB.getDriverName());

        dlg.inputTxt.text = " Ace ";
        // The spaces around the name are trimmed before it is saved, and the input field is
        // cleared.
        Assert.True(Tap(dlg, "Submit"));
        Assert.False(dlg.isShow);
        Assert.Equal("Ace", LocalDB.getDriverName());
        Assert.Equal(string.Empty, dlg.inputTxt.text);
        TestGame.Garage();
        // == null uses Unity's equality, which also counts a destroyed object as null. A second
        // garage start with a non-default name shows no rename dialog.
        Assert.True(Object.FindObjectOfType<ChangeNameDlg>() == null);
        Assert.Empty(Host.Errors);
    }

    [Fact] // DriverInfo rename: without VIP it opens the shop on the Vip tab; with VIP the name is saved.
    public void DriverInfo_RenameNeedsVip()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        // 220 diamonds are enough for the VIP purchase tapped below.
        LocalDB.updateDiamond(220);
        Assert.True(TestGame.Click("Btn-DriverInfo"));
        DriverInfo info = Object.FindObjectOfType<DriverInfo>();
        Assert.Equal("NoneYsk", info.driverTxt.text);
        info.inputTxt.text = "Bob";
        // Without VIP, renaming opens the shop on its Vip tab and leaves the name unchanged.
        Assert.True(Tap(info, "Btn-ChangeName"));
        ShopDlg shop = Object.FindObjectOfType<ShopDlg>();
        Assert.True(shop.vipTg.isOn);
        Assert.True(shop.vipContent.gameObject.activeSelf);
        Assert.Equal("NoneYsk", LocalDB.getDriverName());

        // The purchase succeeds on the page the shop opened with. After it, the same rename saves
        // "Bob" and clears the input.
        Assert.True(Tap(shop, "VipContent/BG/Btn/VipBuy"));
        Assert.True(Tap(info, "Btn-ChangeName"));
        Assert.Equal("Bob", info.driverTxt.text);
        Assert.Equal("Bob", LocalDB.getDriverName());
        Assert.Equal(string.Empty, info.inputTxt.text);
        Assert.Empty(Host.Errors);
    }

    [Fact] // Gift code: empty or non-alphanumeric codes do nothing; a refused code tips; a granted code pays once.
    public void CDKey_RedeemsGrantedCode()
    {
        TestGame.NewPlayer();
        GarageUI garage = TestGame.Garage();
        Assert.True(TestGame.Click("Btn-CDKey"));
        CDKeyDlg dlg = Object.FindObjectOfType<CDKeyDlg>();
        Button confirm = dlg.transform.Find("Confirm").GetComponent<Button>();
        using (Tips tips = new Tips())
        {
            // An empty code and a code with a hyphen are ignored: no tip appears and the button
            // stays usable.
            Assert.True(Tap(dlg, "Confirm"));
            dlg.inputTxt.text = "AB-12";
            Assert.True(Tap(dlg, "Confirm"));
            Assert.Empty(tips.All);
            Assert.True(confirm.interactable);

            dlg.inputTxt.text = "NOPE42";
            Assert.True(Tap(dlg, "Confirm"));
            // A refused code gives one tip and locks the button, which is usable again 1.1 s
            // later.
            Assert.Equal(new[] { "Invalid gift code" }, tips.All);
            Assert.False(confirm.interactable);
            Host.Run(1.1f);
            Assert.True(confirm.interactable);

            // The code is made valid in RiseSdk before it is entered; it pays 1000 gold and 20
            // diamonds.
            RiseSdk.Instance.GrantCodeForTest("GIFT42", 1000, 20);
            dlg.inputTxt.text = "GIFT42";
            Assert.True(Tap(dlg, "Confirm"));
        }
        Assert.Equal(1000, TestGame.Gold());
        Assert.Equal(20, TestGame.Diamonds());
        Assert.Equal("1000", garage.goldTxt.text);
        Assert.True(Tap(dlg, "Btn-Close"));
        Assert.False(dlg.isShow);
        Assert.Empty(Host.Errors);
    }

    [Fact] // Car gift tab: an entry goes once all its cars are owned (Car1: car 6; Car2: cars 14, 15 and 16).
    public void CarGift_EntriesRemovedWhenOwned()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        // Every purchase tap in this test is set to succeed.
        RiseSdk.Instance.PayForTest(true);
        Assert.True(TestGame.Click("Btn-Shop"));
        ShopDlg shop = Object.FindObjectOfType<ShopDlg>();
        shop.setShopTab(ShopDlg.ShopTabState.CarGift);
        Transform list = shop.carGiftContent.Find("MatchList/Content");
        // The car gift list starts with five entries.
        Assert.Equal(5, list.childCount);

        Assert.True(Tap(shop, "CarGiftContent/MatchList/Content/Car1"));
        Assert.True(LocalDB.isCarUnlocked(6));
        // After Car1 grants car 6, cars 14 and 15 are owned too, but Car2 also needs car 16, so it
        // stays listed.
        LocalDB.updateCarUnlocked(14, true);
        LocalDB.updateCarUnlocked(15, true);
        shop.setShopTab(ShopDlg.ShopTabState.CarGift);
        // A frame runs after the refresh so the rebuilt list is in place before it is searched.
        Host.Frame();
        Assert.Null(list.Find("Car1"));
        Assert.NotNull(list.Find("Car2"));

        Assert.True(Tap(shop, "CarGiftContent/MatchList/Content/Car2"));
        Assert.True(LocalDB.isCarUnlocked(16));
        shop.setShopTab(ShopDlg.ShopTabState.CarGift);
        Host.Frame();
        Assert.Null(list.Find("Car2"));
        // Buying Car2 grants car 16, its last missing car, so two of the five entries are gone.
        Assert.Equal(3, list.childCount);
        Assert.Empty(Host.Errors);
    }
}
