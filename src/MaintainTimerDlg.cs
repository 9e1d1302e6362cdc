/*
 * A countdown-only popup for a car whose maintenance is already under way. show works out the
 * remaining seconds from the stored start time and the car's wear, using the same formula as
 * MaintainDlg, and Update counts down. Paying two diamonds, or reaching zero, calls
 * repairComplete. That method reports mission progress while the popup is shown. For a car that
 * still has wear, it shows a tip, hides the popup after 0.15 s and requests a current-car refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XUtils;

public class MaintainTimerDlg : BasePopupUI
{
    public Transform finishBtn;
    public UIProgressBar maintainProgress;
    public Text maintainTime;
    public Text diamondNum;

    public GameObject freeRepairBtn;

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
        // The displayed price is fixed at 2, matching the check in onDiamondRepair.
        diamondNum.text = "2";
        long now = (DateTime.Now.Ticks - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000;
        float spentTime = now - LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx);
        float time = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx) * (LocalDB.curCarIdx + 1) * 3;
        // Example: wear 10 on car 1 gives 10 × 2 × 3 = 60 seconds. If 45 seconds have passed since
        // the start, 15 remain.
        repairTime = time - spentTime;

        maintainProgress.MaxValue = 100;
        maintainProgress.setValueNoTween(100 - LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx));
        maintainProgress.transform.Find("light 1").gameObject.SetActive(true);

        // Counting starts on every show; the stored start time is not checked here.
        repairing = true;
        if (LocalDB.freeRepairCount >= 99999)
        {
            freeRepairBtn.gameObject.SetActive(false);
        }
        else
        {
            freeRepairBtn.gameObject.SetActive(XGlobal.canFreeRepair);
        }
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
            // Unlike MaintainDlg, the shop is requested whether or not GameUI.instance exists.
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
        }
    }

    public void onVedioRepair()
    {
        XGlobal.getFreeRepair(LocalDB.curCarIdx);
    }

    public void repairComplete(int carIdx = -1)
    {
        // Mission credit is given for any completion while the popup is shown, without the wear
        // check that MaintainDlg applies.
        if (isShow)
        {
            repairing = false;
            XGlobal.instance.updateTask(XGameConfigs.MissionType.MaintenanceCar, 1);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.MaintenanceCar, 1);
        }

        int curCarIdx = carIdx;
        if (curCarIdx < 0)
            curCarIdx = LocalDB.curCarIdx;
        if (LocalDB.getCarReducedMaintainNum(curCarIdx) > 0)
        {
            TipManager.showTip(TipManager.TipMode.Normal, "{tmp} Maintenance Complete!".Replace("{tmp}", XGameConfigs.instance.cars[curCarIdx].name));
            // The hide and the UpdateCurCar message are delayed by 0.15 seconds. With no wear
            // left, the dialog stays open.
            StartCoroutine(DelayInvoke.start(() =>
            {
                hide();
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateCurCar);
            }, 0.15f));
        }
        // Wear is read above before this adjustment, so putting this first would skip both the tip
        // and the delayed hide.
        LocalDB.updateCarReducedMaintainNum(curCarIdx, -100);
    }
}
