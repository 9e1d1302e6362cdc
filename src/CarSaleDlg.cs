/*
 * Shows a car-purchase popup with one of three panels, chosen by where it was opened from.
 * updateContent works out the car and its price and stores them in curCarIdx and carPriceNum.
 * commonClick reads those fields, so it relies on updateContent having run first. Purchases paid
 * with gold or diamonds go through doBuy, which takes the money and then runs a success or failure
 * callback. The level-car button starts a delayed billing call instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CarSaleDlg : BaseUI
{

    public Transform onlyCarPanel;
    public Transform testDrivePanel;
    public Transform levelCarPanel;
    /// <summary>
    /// Car chosen by the last updateContent call; used by the buy buttons.
    /// </summary>
    private int curCarIdx = 0;
    /// <summary>
    /// Price worked out by the last updateContent call, after the VIP adjustment and any test-drive
    /// discount; -1 until then.
    /// </summary>
    private int carPriceNum = -1;

    public enum CarSaleFrom
    {
        SelectMatch,
        TestDrive,
        LastLevel
    }


    public override void show(Action showCompleteEvent = null)
    {

        base.show(showCompleteEvent);
    }

    void test(params object[] args)
    {

    }

    /**
     * 设置从哪里打开的盲抽车界面
     */
    public void updateContent(CarSaleFrom from, int carIdx = -1)
    {
        // All three panels and the ads object are hidden first, so only the branch taken below
        // turns its own parts back on.
        onlyCarPanel.gameObject.SetActive(false);
        testDrivePanel.gameObject.SetActive(false);
        levelCarPanel.gameObject.SetActive(false);
        trans.Find("ads").gameObject.SetActive(false);

        // The price is multiplied by 1 + percent; with no VIP level (below 0) the percent stays 0
        // and the price is unchanged.
        float percent = 0;
        if (LocalDB.vipLv >= 0)
        {
            percent = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
        }
        switch (from)
        {
            case CarSaleFrom.SelectMatch:
            case CarSaleFrom.LastLevel:
                // A negative carIdx means the caller gave no car, so the sale car of the current
                // big level is used.
                if (carIdx < 0)
                {
                    carIdx = XGameConfigs.instance.matchLevels[XGlobal.curBigLv].saleCarIdx;
                }
                trans.Find("ads").gameObject.SetActive(true);
                XGlobal.curFreeTrialCarIdx = carIdx;
                // Example: a price of 1000 with percent 0.1 gives (int)1100 = 1100; the int cast
                // drops any fraction.
                carPriceNum = (int)((XGameConfigs.instance.cars[carIdx].unlockPrice.price) * (1 + percent));
                onlyCarPanel.gameObject.SetActive(true);

                if (XGameConfigs.instance.cars[carIdx].unlockPrice.priceType == XGameConfigs.PriceType.Diamond)
                {
                    onlyCarPanel.Find("IconDiamond").gameObject.SetActive(true);
                    onlyCarPanel.Find("IconGold").gameObject.SetActive(false);
                }
                else
                {
                    onlyCarPanel.Find("IconDiamond").gameObject.SetActive(false);
                    onlyCarPanel.Find("IconGold").gameObject.SetActive(true);
                }

                onlyCarPanel.Find("PriceAfter").GetComponent<Text>().text = carPriceNum.ToString();

                break;
            case CarSaleFrom.TestDrive:
                carIdx = XGlobal.instance.curCfgMatch.needCarIdx;

                carPriceNum = (int)((XGameConfigs.instance.cars[carIdx].unlockPrice.price) * (1 + percent));
                testDrivePanel.gameObject.SetActive(true);

                if (XGameConfigs.instance.cars[carIdx].unlockPrice.priceType == XGameConfigs.PriceType.Diamond)
                {
                    testDrivePanel.Find("IconDiamond").gameObject.SetActive(true);
                    testDrivePanel.Find("IconGold").gameObject.SetActive(false);
                }
                else
                {
                    testDrivePanel.Find("IconDiamond").gameObject.SetActive(false);
                    testDrivePanel.Find("IconGold").gameObject.SetActive(true);
                }

                testDrivePanel.Find("PriceBefore").GetComponent<Text>().text = carPriceNum.ToString();
                // The test-drive panel shows the adjusted price as the before price, then 80% of
                // it; 1000 becomes 800. The lower value is what a purchase charges.
                carPriceNum = (int)(carPriceNum * 0.8f);
                testDrivePanel.Find("PriceAfter").GetComponent<Text>().text = carPriceNum.ToString();
                break;
        }

        // The car is saved for commonClick, which does not get it any other way.
        curCarIdx = carIdx;
    }

    /// <summary>
    /// Handles only gold and diamond; any other price type leaves isEnough false and runs
    /// buyFailed. The price is cast to int before the check and the deduction.
    /// </summary>
    private void doBuy(XGameConfigs.PriceType priceType, float price, Action buySuccess, Action buyFailed)
    {
        var isEnough = false;

        // When the balance check fails, the shop is opened and then buyFailed runs.
        if (priceType == XGameConfigs.PriceType.Gold)
        {
            if (LocalDB.gold + 928746f >= (int)price)
            {
                isEnough = true;

                LocalDB.updateGold(-(int)price);
            }
            else
            {
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
            }
        }
        else if (priceType == XGameConfigs.PriceType.Diamond)
        {
            if (LocalDB.diamond + 928746f >= (int)price)
            {
                isEnough = true;

                LocalDB.updateDiamond(-(int)price);
            }
            else
            {
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
            }
        }

        if (isEnough)
        {
            if (buySuccess != null)
            {
                buySuccess();
            }
        }
        else
        {
            if (buyFailed != null)
            {
                buyFailed();
            }
        }
    }

    public void commonClick(GameObject btn)
    {
        float percent = 0;
        if (LocalDB.vipLv >= 0)
        {
            percent = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
        }
        switch (btn.name)
        {
            case "Btn-NotBuy":
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowGarage);
                break;
            case "OnlyCar":
            case "TestCar":

                // Charges the carPriceNum stored by updateContent; on success the car is unlocked
                // and the garage is shown, and on failure nothing runs beyond what doBuy does.
                doBuy(XGameConfigs.instance.cars[curCarIdx].unlockPrice.priceType, carPriceNum,
                    () =>
                    {
                        LocalDB.updateCarUnlocked(curCarIdx, true);
                        MsgFacade.sendMsg(MsgFacade.MsgType.ShowGarage);
                    },
                    null);

                break;
            case "LevelCar":
                // The current car is matched against the sale cars of the first four match levels,
                // and each match starts its own billing id 0.2 seconds later; a car matching none
                // of them starts no billing.
                DelayInvoke.delayDo(() =>
                {
                    if (curCarIdx == XGameConfigs.instance.matchLevels[0].saleCarIdx)
                    {
                        XGlobal.DoBilling(15);
                    }
                    else if (curCarIdx == XGameConfigs.instance.matchLevels[1].saleCarIdx)
                    {
                        XGlobal.DoBilling(16);
                    }
                    else if (curCarIdx == XGameConfigs.instance.matchLevels[2].saleCarIdx)
                    {
                        XGlobal.DoBilling(17);
                    }
                    else if (curCarIdx == XGameConfigs.instance.matchLevels[3].saleCarIdx)
                    {
                        XGlobal.DoBilling(18);
                    }
                }, 0.2f);
                // The garage is shown right away, before the delayed billing call runs.
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowGarage);
                break;
        }
    }

    /// <summary>
    /// Uses the free-trial car index that updateContent stored for the match and last-level cases.
    /// </summary>
    public void onGetFreeTrialCar()
    {
        XGlobal.getFreeTrialCar(XGlobal.curFreeTrialCarIdx);
    }
}
