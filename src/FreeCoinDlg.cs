/*
 * Shows a popup with a free-gold button and a free-diamond button, each locked by a countdown.
 * onDiamondTab works out the remaining wait from a saved start time, and Update counts it down
 * each frame until the button unlocks. Clicking disables the button and asks for the reward;
 * getFreeMoneySuccess then runs onDiamondTab again to restart the countdown. The countdown Text
 * fields are looked up in show, so show must run before onDiamondTab or Update uses them.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
/**
 * free coin diaolg
 */
public class FreeCoinDlg : BasePopupUI
{
    public enum ShopTabState
    {
        None,
        Diamond,
        Vip,
        CarGift
    }

    public Transform diamondContent;

    public Button freeCoinBtn;

    public Button freeDiamondBtn;

    /// <summary>
    /// Seconds left before free gold can be claimed; Update lowers it only while goldCounting is
    /// true.
    /// </summary>
    float goldRemainTime = 0;
    bool goldCounting = false;
    Text goldCountDownTxt = null;

    float diamondRemainTime = 0;
    bool diamondCounting = false;
    Text diamondCountDownTxt = null;

    void Update()
    {
        if (goldCounting)
        {
            goldRemainTime -= Time.deltaTime;

            goldCountDownTxt.text = XUtils.Tools.convertToHourTime((int)(goldRemainTime * 1000));
            // Under 0.01 seconds counts as done, so the button unlocks without waiting for an
            // exact zero.
            if (goldRemainTime < 0.01f)
            {
                updateFreeCoinState(true);
            }
        }

        if (diamondCounting)
        {
            diamondRemainTime -= Time.deltaTime;

            diamondCountDownTxt.text = XUtils.Tools.convertToHourTime((int)(diamondRemainTime * 1000));
            if (diamondRemainTime < 0.01f)
            {
                updateFreeDiamondState(true);
            }
        }
    }

    public override void show(Action showCompleteEvent = null)
    {
        base.show(showCompleteEvent);

        // The Time labels are looked up once, on the first show, and reused afterwards.
        if (goldCountDownTxt == null)
        {
            goldCountDownTxt = freeCoinBtn.transform.Find("Time").GetComponent<Text>();
            diamondCountDownTxt = freeDiamondBtn.transform.Find("Time").GetComponent<Text>();
        }

    }

    public override void ShowAnimationEnd()
    {
        base.ShowAnimationEnd();
    }

    public override void hide(Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);
    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();
    }

    public void setShopTab(ShopTabState state)
    {
    }

    public void commonClick(GameObject btn)
    {
        switch (btn.name)
        {
            case "WatchGold":
                // The button is disabled right away; it is enabled again only through a later
                // state update.
                freeCoinBtn.interactable = false;

                XGlobal.getFreeGold();

                break;
            case "WatchDia":
                freeDiamondBtn.interactable = false;

                XGlobal.getFreeDiamond();

                break;
        }
    }

    public void onDiamondTab(bool state)
    {
        diamondContent.gameObject.SetActive(state);

        // free coin
        if (LocalDB.freeCoinCount >= 99999)
        {
            goldCounting = false;
            goldCountDownTxt.gameObject.SetActive(false);
            freeCoinBtn.transform.Find("Text").gameObject.SetActive(true);
            freeCoinBtn.interactable = false;
        }
        else
        {
            // The tick difference divided by 10,000,000 gives whole seconds since 1970 in local
            // time; the saved start time is then subtracted from it.
            float diffT = (System.DateTime.Now.Ticks - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000 - LocalDB.getFreeCoinStartTime();

            // Gold waits 120 seconds. Example: with a start 100 seconds ago, 20 seconds remain and
            // the countdown runs; with a start 130 seconds ago, the value is -10 and the button
            // unlocks.
            goldRemainTime = 120f - diffT;

            if (goldRemainTime > 0)
            {
                updateFreeCoinState(false);
            }
            else
            {
                updateFreeCoinState(true);
            }

        }
        // diamond
        if (LocalDB.freeCoinCount >= 99999)
        {
            diamondCounting = false;
            diamondCountDownTxt.gameObject.SetActive(false);
            freeDiamondBtn.transform.Find("Text").gameObject.SetActive(true);
            freeDiamondBtn.interactable = false;
        }
        else
        {
            float diffT = (System.DateTime.Now.Ticks - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000 - LocalDB.getFreeDiamondStartTime();

            diamondRemainTime = 240f - diffT;

            if (diamondRemainTime > 0)
            {
                updateFreeDiamondState(false);
            }
            else
            {
                updateFreeDiamondState(true);
            }

        }
    }

    public void onVipTab(bool state)
    {
    }

    public void onCarGiftTab(bool state)
    {
    }


    private void updateVipPage(int page)
    {
    }

    public void buyVipSuccess()
    {
        updateVipPage(LocalDB.vipLv);
    }

    public void checkCarGiftState()
    {
    }

    /// <summary>
    /// true means claimable: counting stops, the button is enabled, and the label replaces the
    /// countdown. false does the reverse.
    /// </summary>
    private void updateFreeCoinState(bool state)
    {
        goldCounting = !state;
        freeCoinBtn.interactable = state;
        goldCountDownTxt.gameObject.SetActive(!state);
        freeCoinBtn.transform.Find("Text").gameObject.SetActive(state);
    }

    private void updateFreeDiamondState(bool state)
    {
        diamondCounting = !state;
        freeDiamondBtn.interactable = state;
        diamondCountDownTxt.gameObject.SetActive(!state);
        freeDiamondBtn.transform.Find("Text").gameObject.SetActive(state);
    }

    public void getFreeMoneySuccess()
    {
        // Running onDiamondTab again reloads both saved start times, so the countdown for the
        // reward just claimed restarts.
        onDiamondTab(true);
    }
}
