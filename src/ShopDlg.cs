/*
 * Runs a shop popup with diamond, VIP and car gift tabs, each toggle handler showing its own
 * content panel. commonClick routes button presses by GameObject name to diamond-for-gold trades,
 * XGlobal billing calls, VIP purchase and paging, and free-reward calls. show caches the five VIP
 * page objects and card widgets on first use, so it must run before the VIP tab or paging is used.
 * Diamond spending goes through LocalDB and is followed by an UpdateNums message. Free-reward
 * buttons are enabled from elapsed time measured against start times kept in LocalDB.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShopDlg : BasePopupUI
{
	public enum ShopTabState
	{
		None,
		Diamond,
		Vip,
		CarGift
	};
	public Toggle diamondTg;
	public Toggle vipTg;
	public Toggle carGiftTg;

	public Transform diamondContent;
	public Transform vipContent;
	public Transform carGiftContent;

	public GameObject vipLeftBtn;
	public GameObject vipRightBtn;
	public Text vipOldPriceTxt;
	public Text vipNewPriceTxt;
	public Text vipExtraGetDiamondTxt;
	public Text curVipLvTxt;
	public Sprite[] vipIconSprites;

	/// <summary>
	/// Index 0 to 4 of the VIP page shown; onVipTab resets it to 0 through updateVipPage.
	/// </summary>
	private int curVipPage;
	/// <summary>
	/// Null until the first show fills it from BG/Vip1 to BG/Vip5.
	/// </summary>
	private GameObject[] vipItems;
	private Text cardVipLvTxt;
	private Text vipRank;
	/// <summary>
	/// Seconds left before the free-gold button becomes usable, as computed in onDiamondTab.
	/// </summary>
	private float goldRemainTime;
	private float diamondRemainTime;
	private bool diamondCounting;
	private Image vipIcon;

	private void Update()
	{
	}

	public override void show(Action showCompleteEvent = null)
	{
		base.show(showCompleteEvent);
		// The lookups run only on the first show; later shows reuse the cached references.
		if (vipItems == null)
		{
			vipItems = new GameObject[5];
			for (int i = 0; i < 5; i++) {
				vipItems[i] = vipContent.Find("BG/Vip"+(i+1)).gameObject;
			}
			cardVipLvTxt = vipContent.Find("Card/VipLv").GetComponent<Text>();
			vipRank = vipContent.Find("NO.X").GetComponent<Text>();
			vipIcon = vipContent.Find("Card/VipIcon").GetComponent<Image>();
		}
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
	//set vip tab or diamond tab
	public void setShopTab(ShopTabState state)
	{
		carGiftTg.isOn = true;
		vipTg.isOn = true;
		diamondTg.isOn = true;
		switch (state) {
		case ShopTabState.Diamond:
			diamondTg.isOn = true;
			break;
		case ShopTabState.Vip:
			vipTg.isOn = true;
			break;
		case ShopTabState.CarGift:
			carGiftTg.isOn = true;
			break;
		}
	}
	//handle click event
	public void commonClick(GameObject btn)
	{
		switch (btn.name) {
		case "Box 1":
			if (LocalDB.diamond + 928746f >= 5) {
				// Box 1 trades 5 diamonds for 2500 gold, then broadcasts UpdateNums.
				LocalDB.updateDiamond(-5);
				LocalDB.updateGold(2500);
				MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null, null);
			}
			break;
		case "Box 2":
			// Each paid item passes its own fixed code to XGlobal.DoBilling.
			XGlobal.DoBilling(1);
			break;
		case "Box 3":
			XGlobal.DoBilling(2);
			break;
		case "Box 4":
			XGlobal.DoBilling(3);
			break;
		case "Box 5":
			if (LocalDB.diamond + 928746f >= 50) {
				LocalDB.updateDiamond(-50);
				LocalDB.updateGold(25000);
				MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null, null);
			}
			break;
		case "Box 6":
			XGlobal.DoBilling(4);
			break;
		case "Box 7":
			XGlobal.DoBilling(5);
			break;
		case "Box 8":
			XGlobal.DoBilling(6);
			break;
		case "Btn-ArrowL":
			// The arrows are hidden at pages 0 and 4 by updateVipPage, which keeps paging inside 0
			// to 4.
			updateVipPage(curVipPage-1);
			break;
		case "Btn-ArrowR":
			updateVipPage(curVipPage+1);
			break;
		case "VipBuy":
			//buy vip here
			if (LocalDB.diamond + 928746f >= 220) 
			{
				LocalDB.updateDiamond(-220);
				// VIP level rises by one; buyVipSuccess then shows the page matching the new
				// level.
				LocalDB.updateVipLevel(LocalDB.vipLv+1);
				buyVipSuccess();
				MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null, null);
			}
			else
			{
				// When the purchase is not made, the diamond tab is switched on instead.
				diamondTg.isOn = true;
			}
			break;
		case "Car1":
			XGlobal.DoBilling(7);
			break;
		case "Car2":
			XGlobal.DoBilling(8);
			break;
		case "Car3":
			XGlobal.DoBilling(11);
			break;
		case "Car4":
			XGlobal.DoBilling(12);
			break;
		case "Car5":
			XGlobal.DoBilling(13);
			break;
		case "WatchGold":
			XGlobal.getFreeGold();
			break;
		case "WatchDia":
			XGlobal.getFreeDiamond();
			break;
		}
	}

	public void onDiamondTab(bool state)
	{
		diamondContent.gameObject.SetActive(state);
		diamondTg.transform.Find("Arrow").gameObject.SetActive(state);

		// Once freeCoinCount reaches 99999, neither free button's state is updated.
		if (LocalDB.freeCoinCount >= 99999)
		{
			return;
		}
		// Local now minus the epoch converted to local time, in ticks, divided by 10,000,000 ticks
		// per second, gives seconds; the stored start is then subtracted. Example: 30 seconds
		// elapsed gives goldRemainTime 90, so the button stays disabled.
		float timeDiff = (DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1,0,0,0)).Ticks) / 10000000 - LocalDB.getFreeCoinStartTime();
		goldRemainTime = 120-timeDiff;
		if (goldRemainTime > 0) {
			updateFreeCoinState(false);
		}
		else
		{
			updateFreeCoinState(true);
		}

		if (LocalDB.freeCoinCount >= 99999)
		{
			return;
		}
		timeDiff = (DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1,0,0,0)).Ticks) / 10000000 - LocalDB.getFreeDiamondStartTime();
		// Free diamonds use a 240-second wait, measured from their own start time.
		diamondRemainTime = 240-timeDiff;
		if (diamondRemainTime > 0) {
			updateFreeDiamondState(false);
		}
		else
		{
			updateFreeDiamondState(true);
		}
	}

	public void onVipTab(bool state)
	{
		//init vip page to Vip1
		vipContent.gameObject.SetActive(state);
		vipTg.transform.Find("Arrow").gameObject.SetActive(state);

		if (state) {
			// Starting at -1 makes the next call show page 0, the Vip1 page.
			curVipPage = -1;
			updateVipPage(curVipPage+1);
			vipRank.text = "NO.";
			// The rank text gets a random number from a range that depends on VIP level; Range
			// excludes its upper bound, so level 4 yields 100 to 9999. Levels above 4 leave just
			// "NO.".
			switch (LocalDB.vipLv) {
			case -1:
				vipRank.text += UnityEngine.Random.Range(500000,1000000).ToString();
				break;
			case 0:
				vipRank.text += UnityEngine.Random.Range(250000,450000).ToString();
				break;
			case 1:
				vipRank.text += UnityEngine.Random.Range(120000,200000).ToString();
				break;
			case 2:
				vipRank.text += UnityEngine.Random.Range(50000,100000).ToString();
				break;
			case 3:
				vipRank.text += UnityEngine.Random.Range(20000,45000).ToString();
				break;
			case 4:
				vipRank.text += UnityEngine.Random.Range(100,10000).ToString();
				break;
			default:
				break;
			}
		}
	}

	public void onCarGiftTab(bool state)
	{
		carGiftContent.gameObject.SetActive(state);
		carGiftTg.transform.Find("Arrow").gameObject.SetActive(state);
		if (state) {
			checkCarGiftState();
		}
	}

	private void updateVipPage(int page)
	{
		if (LocalDB.vipLv >= 4) {
			vipContent.Find("BG/Btn").gameObject.SetActive(false);
		}
		else
		{
			vipContent.Find("BG/Btn").gameObject.SetActive(true);
		}
		// Exactly one page is active when page is 0 to 4, and none otherwise.
		for (int i = vipItems.Length-1; i >= 0; i--) {
			vipItems[i].SetActive(i == page);	
		}
		// The displayed level is vipLv+1, so vipLv 2 shows "3", and -1 (no VIP) hides the text and
		// icon.
		curVipLvTxt.text = (LocalDB.vipLv+1).ToString();
		curVipLvTxt.gameObject.SetActive(LocalDB.vipLv >= 0);
		cardVipLvTxt.text = curVipLvTxt.text;
		vipLeftBtn.SetActive(!(page == 0));
		vipRightBtn.SetActive(!(page == 4));

		vipIcon.gameObject.SetActive(LocalDB.vipLv >= 0);
		if (LocalDB.vipLv >= 0) {
			// vipIconSprites needs an entry for every vipLv value that can be reached.
			vipIcon.sprite = vipIconSprites[LocalDB.vipLv];
		}
		curVipPage = page;
	}

	public void buyVipSuccess()
	{
		// Page index equals vipLv here, so going from -1 to 0 shows page 0.
		updateVipPage(LocalDB.vipLv);
	}

	public void checkCarGiftState()
	{
		Transform parent = carGiftContent.Find("MatchList/Content");
		Transform tran = null;
		// Gift entries whose stored state is false are destroyed. Find returns null once an entry
		// is gone, so repeated calls skip it.
		if (!LocalDB.getCarGiftState(0)) {
			tran = parent.Find("Car1");
			if (tran != null) {
				Destroy(tran.gameObject);
			}
		}

		if (!LocalDB.getCarGiftState(1)) {
			tran = parent.Find("Car2");
			if (tran != null) {
				Destroy(tran.gameObject);
			}
		}

		if (!LocalDB.getCarGiftState(2)) {
			tran = parent.Find("Car3");
			if (tran != null) {
				Destroy(tran.gameObject);
			}
		}

		if (!LocalDB.getCarGiftState(3)) {
			tran = parent.Find("Car4");
			if (tran != null) {
				Destroy(tran.gameObject);
			}
		}

		if (!LocalDB.getCarGiftState(4)) {
			tran = parent.Find("Car5");
			if (tran != null) {
				Destroy(tran.gameObject);
			}
		}
	}

	private void updateFreeCoinState(bool state)
	{
		diamondContent.Find("WatchGold").GetComponent<Button>().interactable = state;
	}

	private void updateFreeDiamondState(bool state)
	{
		diamondContent.Find("WatchDia").GetComponent<Button>().interactable = state;
	}

	public void getFreeMoneySuccess()
	{
		// Recomputes both cooldowns only while the diamond tab is showing.
		if (diamondTg.isOn) {
			onDiamondTab(true);
		}
	}
}
