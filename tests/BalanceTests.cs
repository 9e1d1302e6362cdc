/*
 * Checks prices and balance checks through the game's own dialogs. Each test starts a fresh player
 * with TestGame.NewPlayer and opens the garage or a race. It sets balances straight in LocalDB,
 * opens a dialog by clicking a named button, and presses controls by hierarchy path with the Tap
 * and Shown helpers from GarageTests. It then asserts on the diamonds, gold, unlocks and
 * maintenance state read back from LocalDB, and that Host recorded no errors.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static GarageTests;

public class BalanceTests
{
    [Fact] // CarSaleDlg offers and charges the configured price times (1 + VIP factor).
    public void CarSale_PriceIsConfiguredTimesVipFactor()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateVipLevel(0);
        XGlobal.curBigLv = 2;
        LocalDB.updateDiamond(190);
        // With 190 diamonds, the price label reading "190" means the offered price is exactly the
        // whole balance. Buying must then leave 0 diamonds and unlock car 8.
        Assert.True(TestGame.Click("Btn-CarSale"));
        CarSaleDlg dlg = Object.FindObjectOfType<CarSaleDlg>();
        Assert.Equal("190", dlg.onlyCarPanel.Find("PriceAfter").GetComponent<Text>().text);
        Assert.True(Shown(dlg, "OnlyCar/IconDiamond"));
        Assert.True(Tap(dlg, "OnlyCar/OnlyCar"));
        Assert.True(LocalDB.isCarUnlocked(8));
        Assert.Equal(0, TestGame.Diamonds());
        Assert.Empty(Host.Errors);
    }

    [Fact] // ShopDlg (Box 1, Box 5, VipBuy) and InnerShop (Box 1, Box 5) spend the diamonds held above SALT.
    public void Shops_CompareDiamondsAboveSalt()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateDiamond(4);
        Assert.True(TestGame.Click("Btn-Shop"));
        ShopDlg shop = Object.FindObjectOfType<ShopDlg>();
        // 4 diamonds is refused: both diamonds and gold stay where they were.
        Assert.True(Tap(shop, "DiamondContent/Box 1"));
        Assert.Equal(4, TestGame.Diamonds());
        Assert.Equal(0, TestGame.Gold());

        LocalDB.updateDiamond(6);
        // From 6 diamonds the Box 1 tap leaves 5. From 45, Box 5 leaves 0 and brings gold to
        // 27500.
        Assert.True(Tap(shop, "DiamondContent/Box 1"));
        Assert.Equal(5, TestGame.Diamonds());
        LocalDB.updateDiamond(45);
        Assert.True(Tap(shop, "DiamondContent/Box 5"));
        Assert.Equal(0, TestGame.Diamonds());
        Assert.Equal(27500, TestGame.Gold());

        LocalDB.updateDiamond(225);
        shop.setShopTab(ShopDlg.ShopTabState.Vip);
        // At 225 diamonds the VIP purchase leaves vipLv at 0 and 5 diamonds.
        Assert.True(Tap(shop, "VipContent/BG/Btn/VipBuy"));
        Assert.Equal(0, LocalDB.vipLv);
        Assert.Equal(5, TestGame.Diamonds());

        Assert.True(TestGame.Click("Btn-InnerShop"));
        InnerShop inner = Object.FindObjectOfType<InnerShop>();
        Assert.True(Tap(inner, "Box 1"));
        LocalDB.updateDiamond(50);
        // Box 1 here runs on whatever balance the shop left, and its result is not asserted. The
        // Box 5 purchase from 50 is the one checked.
        Assert.True(Tap(inner, "Box 5"));
        Assert.Equal(0, TestGame.Diamonds());
        Assert.Equal(55000, TestGame.Gold());
        Assert.Empty(Host.Errors);
    }

    [Fact] // MaintainDlg (gold repair, diamond finish) and MaintainTimerDlg (diamond finish) compare the balance above SALT.
    public void Maintain_ComparesBalanceAboveSalt()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        LocalDB.updateCurCarIdx(1);
        LocalDB.updateCarReducedMaintainNum(1, 10);
        LocalDB.updateGold(20);
        LocalDB.updateDiamond(1);
        Assert.True(TestGame.Click("Btn-Maintain"));
        MaintainDlg dlg = Object.FindObjectOfType<MaintainDlg>();
        // 20 gold is not enough to repair: no maintenance start time is stored and the shop dialog
        // opens instead.
        Assert.True(Tap(dlg, "RepairBtn"));
        Assert.Equal(0, LocalDB.getCarStartMaintainTime(1));
        Assert.NotNull(Object.FindObjectOfType<ShopDlg>());

        LocalDB.updateGold(80);
        // From 80 gold the repair leaves 70.
        Assert.True(Tap(dlg, "RepairBtn"));
        Assert.Equal(70, TestGame.Gold());
        // This first finish attempt must leave the remaining count at 10. The second one, after
        // the balance is set to 1 again, clears it to 0 and spends the diamond.
        Assert.True(Tap(dlg, "FinishBtn"));
        Assert.Equal(10, LocalDB.getCarReducedMaintainNum(1));
        LocalDB.updateDiamond(1);
        Assert.True(Tap(dlg, "FinishBtn"));
        Assert.Equal(0, LocalDB.getCarReducedMaintainNum(1));
        Assert.Equal(0, TestGame.Diamonds());

        LocalDB.updateCarReducedMaintainNum(1, 10);
        // Next, reopen, repair and Next again, so that the following Btn-Maintain click shows the
        // timer dialog rather than MaintainDlg.
        Assert.True(Tap(dlg, "Btn-Next"));
        Assert.True(TestGame.Click("Btn-Maintain"));
        Assert.True(Tap(dlg, "RepairBtn"));
        Assert.True(Tap(dlg, "Btn-Next"));
        Assert.True(TestGame.Click("Btn-Maintain"));
        MaintainTimerDlg timer = Object.FindObjectOfType<MaintainTimerDlg>();
        LocalDB.updateDiamond(1);
        Assert.True(Tap(timer, "FinishBtn"));
        Assert.Equal(10, LocalDB.getCarReducedMaintainNum(1));
        LocalDB.updateDiamond(1);
        Assert.True(Tap(timer, "FinishBtn"));
        Assert.Equal(0, LocalDB.getCarReducedMaintainNum(1));
        Assert.Equal(0, TestGame.Diamonds());
        Assert.Empty(Host.Errors);
    }

    [Fact] // LocalDB.init keeps 3599000 as the default best score, so the first finished race stores one.
    public void BestScore_FirstFinishedRaceStoresIt()
    {
        TestGame.NewPlayer();
        TestGame.Race(0, 1);
        Assert.Equal(3599000, LocalDB.totalBestScore);
        // The race is stepped until the level completes, for at most 120 seconds.
        Assert.True(Host.RunUntil(() => GameUI.levelComplete, 120f));
        // The run time is in seconds and is truncated to whole milliseconds. It must beat the
        // 3599000 default to be stored in both LocalDB and PlayerPrefs.
        int score = (int)(RaceScene.instance.playerCar.totalRunTime * 1000);
        Assert.InRange(score, 1, 3598999);
        Assert.Equal(score, LocalDB.totalBestScore);
        Assert.Equal(score, PlayerPrefs.GetInt("TotlBstSc"));
        Assert.Empty(Host.Errors);
    }
}
