/*
 * A maintenance popup for the car at LocalDB.curCarIdx. The car's remaining wear from
 * getCarReducedMaintainNum sets the gold price, the countdown length and the progress bar. Paying
 * gold stores a start time in LocalDB and starts a countdown in Update. Paying diamonds, or the
 * countdown reaching zero, calls repairComplete, which resets the UI while the dialog is shown,
 * reports mission progress, shows a tip and passes -100 to updateCarReducedMaintainNum.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XUtils;

public class MaintainDlg : BasePopupUI
{
    public Transform repairBtn;
    public Transform finishBtn;
    public UIProgressBar maintainProgress;
    public Text maintainTime;
    public Transform gold;
    public Transform diamond;

    public GameObject freeRepairBtn;

    /// <summary>
    /// repairing is true while a paid repair is counting down; repairTime holds the remaining
    /// seconds.
    /// </summary>
    bool repairing;
    float repairTime;

    void Awake()
    {
        maintainProgress.MaxValue = 100;
    }
	
    void Update()
    {
        if (repairing)
        {
            // The text converter takes milliseconds. Any remaining time under 0.01 s counts as
            // finished.
            repairTime -= Time.deltaTime;
            maintainTime.text = XUtils.Tools.convertToHourTime((int)(repairTime * 1000));
            if (repairTime < 0.01f)
            {
                repairComplete();
            }
        }
    }

    public override void show(System.Action showCompleteEvent = null)
    {
        base.show(showCompleteEvent);
        maintainProgress.MaxValue = 100;
        // num is the car's remaining wear; 0 or less means there is nothing to repair. The bar is
        // set to 100 - num in both branches.
        int num = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx);
        if (num > 0)
        {
            // Example: num 20 on car 2 shows 20 × 2 × 3 = 120 gold, while the duration below is 20
            // × 3 × 3 = 180 seconds.
            gold.Find("Num").GetComponent<Text>().text = (num * LocalDB.curCarIdx * 3).ToString();
            diamond.Find("Num").GetComponent<Text>().text = "2";
            // A positive stored start time means a gold repair is already under way, so the
            // diamond finish option replaces the gold repair option.
            bool hasStart = LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx) > 0;
            gold.gameObject.SetActive(!hasStart);
            diamond.gameObject.SetActive(hasStart);
            repairBtn.gameObject.SetActive(!hasStart);
            finishBtn.gameObject.SetActive(hasStart);
            repairing = hasStart;
            if (hasStart)
            {
                // Current time in whole seconds since 1970 in local time, the same unit as the
                // stored start time. If the remaining time is already negative, the first Update
                // completes the repair.
                long now = (DateTime.Now.Ticks - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000;
                float spentTime = now - LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx);
                float time = num * (LocalDB.curCarIdx + 1) * 3;
                repairTime = time - spentTime;
                maintainProgress.transform.Find("light").gameObject.SetActive(true);
            }
            else
            {
                repairTime = num * (LocalDB.curCarIdx + 1) * 3;
                repairBtn.GetComponent<Button>().interactable = true;
                maintainProgress.transform.Find("light").gameObject.SetActive(false);
            }
            maintainTime.text = XUtils.Tools.convertToHourTime((int)(repairTime * 1000));
            // A free-repair count of 99999 or more hides the video repair option outright;
            // otherwise XGlobal.canFreeRepair decides.
            if (LocalDB.freeRepairCount >= 99999)
            {
                freeRepairBtn.gameObject.SetActive(false);
            }
            else
            {
                freeRepairBtn.gameObject.SetActive(XGlobal.canFreeRepair);
            }
        }
        else
        {
            repairComplete();
        }
        // With num 30 the bar shows 70 out of 100.
        maintainProgress.setValueNoTween(100 - num, true);
    }
    public override void hide(System.Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);
    }

    public override void ShowAnimationEnd()
    {
        base.ShowAnimationEnd();
    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();
    }

    public void onNext()
    {
        hide();
        MsgFacade.sendMsg(MsgFacade.MsgType.ShowUpgradeCar);
    }

    public void onGoldRepair()
    {
        // This is the same price formula shown in show. The gold is deducted before the start time
        // is stored, and Update picks up the countdown from repairTime set in show.
        int needNum = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx) * (LocalDB.curCarIdx) * 3;
        if (LocalDB.gold + 928746f > needNum)
        {
            LocalDB.updateGold(-needNum);
            LocalDB.startMaintainCar(LocalDB.curCarIdx);
            repairBtn.gameObject.SetActive(false);
            finishBtn.gameObject.SetActive(true);
            gold.gameObject.SetActive(false);
            diamond.gameObject.SetActive(true);
            maintainProgress.transform.Find("light").gameObject.SetActive(true);
            repairing = true;
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        }
        else
        {
            // The shop dialog is requested only when GameUI.instance is null; otherwise a payment
            // that fails has no visible effect.
            if (GameUI.instance == null)
            {
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
            }
        }
    }

    public void onDiamondRepair()
    {
        if (LocalDB.diamond + 928746f >= 2)
        {
            LocalDB.updateDiamond(-2);
            repairComplete();
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        }
        else
        {
            if (GameUI.instance == null)
            {
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
            }
        }
    }

    public void onVedioRepair()
    {
        // Only the car index is passed on; nothing here completes the repair.
        XGlobal.getFreeRepair(LocalDB.curCarIdx);
    }

    /// <summary>
    /// carIdx defaults to the current car; UI resets and mission credit happen only while the
    /// dialog is shown, and the credit only when the car needed repair.
    /// </summary>
    public void repairComplete(int carIdx = -1)
    {
        int curCarIdx = carIdx;
        if (curCarIdx < 0)
            curCarIdx = LocalDB.curCarIdx;
        // The reset leaves the gold repair button visible but not clickable, with a price of 0.
        if (isShow)
        {
            repairing = false;
            maintainTime.text = "00:00:00";
            gold.gameObject.SetActive(true);
            gold.Find("Num").GetComponent<Text>().text = "0";
            diamond.gameObject.SetActive(false);
            repairBtn.gameObject.SetActive(true);
            repairBtn.GetComponent<Button>().interactable = false;
            finishBtn.gameObject.SetActive(false);
            maintainProgress.setValueNoTween(100);
            maintainProgress.transform.Find("light").gameObject.SetActive(false);

            freeRepairBtn.gameObject.SetActive(false);
            // Only a car that still needed repair earns the credit, not an opening on a sound car.
            if (LocalDB.getCarReducedMaintainNum(curCarIdx) > 0)
            {
                XGlobal.instance.updateTask(XGameConfigs.MissionType.MaintenanceCar, 1);
                XGlobal.instance.updateAchieve(XGameConfigs.MissionType.MaintenanceCar, 1);
            }
        }

        // The wear is read here before the adjustment below. Moving that update above this check
        // would suppress the tip.
        if (LocalDB.getCarReducedMaintainNum(curCarIdx) > 0)
        {
            TipManager.showTip(TipManager.TipMode.Normal, "{tmp} Maintenance Complete!".Replace("{tmp}", XGameConfigs.instance.cars[curCarIdx].name));
        }
        LocalDB.updateCarReducedMaintainNum(curCarIdx, -100);
    }
}
