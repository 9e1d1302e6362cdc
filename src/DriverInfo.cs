/*
 * Shows a driver-profile popup with progress counters and a name field. Match and star totals are
 * counted once in Awake, while car and achievement counts are worked out again on each show. The
 * open and close animations run on an Animator, and the actual hide waits for a 0.5-second tween.
 * Renaming is blocked for players with no VIP level, who are sent to the shop's VIP tab instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DriverInfo : BasePopupUI {

	public InputField inputTxt;
	public Text careerTxt;
	public Text starTxt;
	public Text carTxt;
	public Text achieveTxt;
	public Text driverTxt;

	int curMatch = 0;
	int totalMatch = 0;
	int curStar = 0;
	int totalStar = 0;
	int curCar = 0;
	int totalCar = 0;
	int curAchieve = 0;
	int totalAchieve = 0;

	/// <summary>
	/// Every match in every level is visited. Example: two levels with four matches each give
	/// totalMatch 8 and totalStar 24.
	/// </summary>
	void Awake() {
        
		XGameConfigs.Match[] matches = null;
		int starNum;
		for (int i = XGameConfigs.instance.matchLevels.Length - 1; i >= 0; --i) {
			matches = XGameConfigs.instance.matchLevels[i].matches;
			for (int j = matches.Length - 1; j >= 0; --j) {
				++totalMatch;
				// Each match counts as worth three stars toward the total.
				totalStar += 3;

				starNum = LocalDB.getSubLevelStar(i, j);
				curStar += starNum;
				// A match counts as played once it has at least one star.
				if (starNum > 0)
					++curMatch;
			}
		}
	}

	public override void show (Action showCompleteEvent = null) {
		if (isShow) {
			return;
		}
		base.show (showCompleteEvent);

		// Running tweens on the panel are stopped first, so a close still in progress cannot call
		// base.hide after the panel reopens.
		Go.killAllTweensWithTarget (trans);
		trans.GetComponent<Animator> ().Play ("DriverInfoOpen");

		// refresh carnum 
		curCar = 0;
		// Unlocked cars are counted again on each show, so a purchase made since the last show is
		// included.
		totalCar = XGameConfigs.instance.cars.Count;
		for (int i = 0; i < totalCar; ++i) {
			if (LocalDB.isCarUnlocked(i)) {
				++curCar;
			}
		}

		// check achievement 
		XGlobal.instance.checkMissionProgress();
		// The mission progress check runs before the completed-achievement count is read.
		curAchieve = XGlobal.curCompleteAchieveCount;

		totalAchieve = XGameConfigs.instance.achievements.Length;
		careerTxt.text = curMatch + "/" + totalMatch;
		starTxt.text = curStar + "/" + totalStar;
		carTxt.text = curCar + "/" + totalCar;
		achieveTxt.text = curAchieve + "/" + totalAchieve;
		driverTxt.text = LocalDB.getDriverName();
	}

	public override void ShowAnimationEnd ()
	{
		base.ShowAnimationEnd ();
	}

	public override void hide (Action hideCompleteEvent = null) {
		if (!isShow) {
			return;
		}

		Go.killAllTweensWithTarget (trans);
		trans.GetComponent<Animator> ().Play ("DriverInfoClose");

		// The empty tween serves only as a 0.5-second timer, giving the close animation time to
		// play before the base hide runs.
		Go.to (trans, 0.5f, new GoTweenConfig()).setOnCompleteHandler((c) => {
			base.hide(hideCompleteEvent);
		});
	}

	public override void HideAnimationEnd ()
	{
		base.HideAnimationEnd ();
	}

	public void commonClick(GameObject btn) {
		switch (btn.name) {
		case "Btn-ChangeName":
            // A negative VIP level sends the player to the shop's VIP tab, and the typed name is
            // kept.
            if (LocalDB.vipLv < 0)
            {
				MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg, ShopDlg.ShopTabState.Vip);
            }
            else
            {
                string txt = inputTxt.text.Trim();
                if (txt.Length > 0) {
                    driverTxt.text = txt;

                    XGlobal.submitDriverName(txt);
                }
                // The field is cleared even when the trimmed name was empty and nothing was sent.
                inputTxt.text = string.Empty;
            }
			break;
		case "Btn-Rank":
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowRankDlg);
			break;
		}
	}
}
