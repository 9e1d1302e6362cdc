/*
 * A seven-day login reward popup. show switches between the claim and continue buttons from
 * LocalDB.hasLoginReward, caches the seven day slots on first show, and refreshes their marks. The
 * claim button grants the reward for LocalDB.loginDay, records whether a car was given, clears the
 * pending flag and requests that the dialog be hidden. updateRewardState depends on show having
 * filled rewardItems first.
 */
using System;
using UnityEngine;
using XUtils;

public class LoginRewardDlg : BasePopupUI
{
    public enum LoginRewardType
    {
        Gold,
        Diamond,
        Car,
    }
    /// <summary>
    /// Each day holds a primary reward and a fallback. The fallback applies only when the primary
    /// is a car that is already unlocked; for a car reward the number is the car index.
    /// </summary>
    [Serializable]
    public class LoginRewardSet
    {
        public LoginRewardType reward1Type;
        public int reward1Num;
        public LoginRewardType reward2Type;
        public int reward2Num;
    }

    /// <summary>
    /// Indexed by loginDay - 1. Seven entries are needed because updateRewardState reads indices 0
    /// to 6 without checking the array length.
    /// </summary>
    public LoginRewardSet[] rewardSet = new LoginRewardSet[7];

    Transform[] rewardItems;

    public override void show(System.Action showCompleteEvent = null)
    {
        trans.Find("Btn-Reward").gameObject.SetActive(LocalDB.hasLoginReward);
        trans.Find("Btn-Continue").gameObject.SetActive(!LocalDB.hasLoginReward);
        base.show(showCompleteEvent);
        // Day transforms are looked up once, by the names "Day 1" to "Day 7" under "Day", and
        // reused on later shows.
        if (rewardItems == null)
        {
            rewardItems = new Transform[7];
            var days = trans.Find("Day");
            for (int i = 0; i < 7; i++)
            {
                rewardItems[i] = days.Find("Day " + (i + 1));
            }
        }
        updateRewardState();
    }

    public override void ShowAnimationEnd()
    {
        base.ShowAnimationEnd();
    }
    public override void hide(System.Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);
    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();
    }

    public void commonClick(GameObject btn)
    {
        switch (btn.name)
        {
            case "Btn-Close":
                MsgFacade.sendMsg(MsgFacade.MsgType.HideLoginRewardDlg);
                break;
            case "Btn-Reward":
                {
                    // loginDay is 1-based, so day 3 reads rewardSet[2]. Past the last entry no
                    // reward is granted, but the pending flag is still cleared below.
                    if (LocalDB.loginDay - 1 < rewardSet.Length)
                    {
                        var set = rewardSet[LocalDB.loginDay - 1];
                        var type = set.reward1Type;
                        int num = set.reward1Num;
                        // Example: day 2 offers car 4 with 500 gold as reward2. If car 4 is
                        // already unlocked, the player gets the 500 gold instead.
                        if (type == LoginRewardType.Car && LocalDB.isCarUnlocked(num))
                        {
                            type = set.reward2Type;
                            num = set.reward2Num;
                        }
                        switch (type)
                        {
                            case LoginRewardType.Car:
                                LocalDB.updateCarUnlocked(num, true);
                                // The per-day car flag records which of the two rewards was
                                // actually given, so past days later show the right one.
                                LocalDB.updateLoginRewardCar(LocalDB.loginDay - 1, true);
                                break;
                            case LoginRewardType.Diamond:
                                LocalDB.updateDiamond(num);
                                LocalDB.updateLoginRewardCar(LocalDB.loginDay - 1, false);
                                break;
                            case LoginRewardType.Gold:
                                LocalDB.updateGold(num);
                                LocalDB.updateLoginRewardCar(LocalDB.loginDay - 1, false);
                                break;
                        }
                    }
                    // These steps run even when no reward was granted, so the claim cannot be
                    // repeated for that day.
                    LocalDB.updateLoginReward(false);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                    trans.Find("Btn-Reward").gameObject.SetActive(false);
                    trans.Find("Btn-Continue").gameObject.SetActive(true);
                    updateRewardState();
                    MsgFacade.sendMsg(MsgFacade.MsgType.HideLoginRewardDlg);
                }
                break;
            case "Btn-Continue":
                MsgFacade.sendMsg(MsgFacade.MsgType.HideLoginRewardDlg);
                break;
        }

    }

    void updateRewardState()
    {
        // Days before the current one are marked as claimed and show whichever reward was
        // recorded. The current and later days show Reward1 unless its car is already unlocked,
        // the same fallback rule used when claiming.
        int curDay = LocalDB.loginDay - 1;
        for (int i = 0; i < 7; i++)
        {
            var set = rewardSet[i];
            if (i < curDay)
            {
                rewardItems[i].Find("Get").gameObject.SetActive(true);
                if (rewardSet[i].reward1Type == LoginRewardType.Car)
                {
                    rewardItems[i].Find("Reward1").gameObject.SetActive(LocalDB.loginRewardCar(i));
                    rewardItems[i].Find("Reward2").gameObject.SetActive(!LocalDB.loginRewardCar(i));
                }
            }
            else
            {
                if (set.reward1Type == LoginRewardType.Car)
                {
                    rewardItems[i].Find("Reward1").gameObject.SetActive(!LocalDB.isCarUnlocked(set.reward1Num));
                    rewardItems[i].Find("Reward2").gameObject.SetActive(LocalDB.isCarUnlocked(set.reward1Num));
                }
                rewardItems[i].Find("Get").gameObject.SetActive(false);
            }
        }
    }
}
