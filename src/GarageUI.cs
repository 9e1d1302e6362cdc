/*
 * Runs the garage screen. Awake makes sure the global and audio objects exist and subscribes eight
 * handlers to MsgFacade messages, and OnDestroy removes the same eight so a destroyed garage is
 * not called. commonClick switches on a button's GameObject name; popups come from getDlg, which
 * instantiates a Resources prefab named like the popup class on first use and caches it, while
 * message handlers use getOpenDlg so they only touch popups that exist and are showing. Start
 * refreshes the balances and car colour and may open the login reward and naming popups, and
 * Btn-Race turns the last played level into XGlobal's match before loading the Race scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The garage screen: one button per popup, the race button, gold and diamond labels and the
/// current car. Popups are made from their views on first use.
/// </summary>
public class GarageUI : MonoBehaviour
{
    public Text goldTxt;
    public Text diamondTxt;
    public CarInGarage car;

    /// <summary>
    /// Keyed by popup class name; an entry whose popup was destroyed compares equal to null and
    /// counts as absent in getDlg and getOpenDlg.
    /// </summary>
    private Dictionary<string, BaseUI> dlgs = new Dictionary<string, BaseUI>();

    void Awake()
    {
        // Made only when none exists, so coming back to the garage does not add a second one.
        if (XGlobal.instance == null)
        {
            Instantiate(Resources.Load<GameObject>("XGlobal"));
        }
        // SettingDlg changes volumes through AudioPlayer.
        if (AudioPlayer.instance == null)
        {
            GameObject audio = Instantiate(Resources.Load<GameObject>("GameAudio"));
            audio.transform.SetParent(transform, false);
        }

        MsgFacade.addListener(MsgFacade.MsgType.ShowShopDlg, onShowShopDlg);
        MsgFacade.addListener(MsgFacade.MsgType.HideCDKeyDlg, onHideCDKeyDlg);
        MsgFacade.addListener(MsgFacade.MsgType.HideLoginRewardDlg, onHideLoginRewardDlg);
        MsgFacade.addListener(MsgFacade.MsgType.ShowGarage, onShowGarage);
        MsgFacade.addListener(MsgFacade.MsgType.UpdateNums, onUpdateNums);
        MsgFacade.addListener(MsgFacade.MsgType.UpdateCurCar, onUpdateCurCar);
        MsgFacade.addListener(MsgFacade.MsgType.FreeMoneySuccess, onFreeMoneySuccess);
        MsgFacade.addListener(MsgFacade.MsgType.FreeRepairSuccess, onFreeRepairSuccess);
    }

    void OnDestroy()
    {
        MsgFacade.removeListener(MsgFacade.MsgType.ShowShopDlg, onShowShopDlg);
        MsgFacade.removeListener(MsgFacade.MsgType.HideCDKeyDlg, onHideCDKeyDlg);
        MsgFacade.removeListener(MsgFacade.MsgType.HideLoginRewardDlg, onHideLoginRewardDlg);
        MsgFacade.removeListener(MsgFacade.MsgType.ShowGarage, onShowGarage);
        MsgFacade.removeListener(MsgFacade.MsgType.UpdateNums, onUpdateNums);
        MsgFacade.removeListener(MsgFacade.MsgType.UpdateCurCar, onUpdateCurCar);
        MsgFacade.removeListener(MsgFacade.MsgType.FreeMoneySuccess, onFreeMoneySuccess);
        MsgFacade.removeListener(MsgFacade.MsgType.FreeRepairSuccess, onFreeRepairSuccess);
    }

    void Start()
    {
        // The handlers ignore their parameters, so nulls are passed.
        onUpdateNums(null, null);
        onUpdateCurCar(null, null);
        if (LocalDB.hasLoginReward)
        {
            getDlg<LoginRewardDlg>().show();
        }
        // The first naming, while the driver still has the default name.
        if (LocalDB.getDriverName() == "NoneYsk")
        {
            getDlg<ChangeNameDlg>().show();
        }
    }

    public void commonClick(GameObject btn)
    {
        // Names not listed here do nothing.
        switch (btn.name)
        {
            case "Btn-Shop":
                openShop(ShopDlg.ShopTabState.Diamond);
                break;
            case "Btn-Vip":
                openShop(ShopDlg.ShopTabState.Vip);
                break;
            case "Btn-FreeCoin":
                {
                    FreeCoinDlg dlg = getDlg<FreeCoinDlg>();
                    dlg.show();
                    // Shows the free-reward cooldowns as they are now.
                    dlg.onDiamondTab(true);
                }
                break;
            case "Btn-InnerShop":
                getDlg<InnerShop>().show();
                break;
            case "Btn-LoginReward":
                getDlg<LoginRewardDlg>().show();
                break;
            case "Btn-Maintain":
                // A repair already started shows its countdown instead.
                if (LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx) > 0)
                {
                    getDlg<MaintainTimerDlg>().show();
                }
                else
                {
                    getDlg<MaintainDlg>().show();
                }
                break;
            case "Btn-Setting":
                getDlg<SettingDlg>().show();
                break;
            case "Btn-DriverInfo":
                getDlg<DriverInfo>().show();
                break;
            case "Btn-CDKey":
                getDlg<CDKeyDlg>().show();
                break;
            case "Btn-CarSale":
                // The sale of the big level's car opens only while the player does not own it.
                if (!LocalDB.isCarUnlocked(XGameConfigs.instance.matchLevels[XGlobal.curBigLv].saleCarIdx))
                {
                    CarSaleDlg dlg = getDlg<CarSaleDlg>();
                    dlg.updateContent(CarSaleDlg.CarSaleFrom.SelectMatch);
                    dlg.show();
                }
                break;
            case "Btn-Race":
                // lastPlaySubLv holds the big level's digits followed by the sub level's.
                XGlobal.curBigLv = LocalDB.lastPlayBigLv;
                // For example, with lastPlayBigLv 12 and lastPlaySubLv "125", the first two
                // characters are skipped and the sub level is 5; if nothing remains, int.Parse
                // throws.
                XGlobal.curSubLv = int.Parse(LocalDB.lastPlaySubLv.Substring(LocalDB.lastPlayBigLv.ToString().Length));
                // Set before the load so the race scene's GameUI reads the chosen match in its
                // Start.
                XGlobal.instance.curCfgMatch = XGameConfigs.instance.matchLevels[XGlobal.curBigLv].matches[XGlobal.curSubLv];
                SceneManager.LoadScene("Race");
                break;
        }
    }

    /// <summary>
    /// The popup made from the view named like its class, instantiated under the garage on first
    /// use.
    /// </summary>
    T getDlg<T>() where T : BaseUI
    {
        string viewName = typeof(T).Name;
        BaseUI dlg;
        if (!dlgs.TryGetValue(viewName, out dlg) || dlg == null)
        {
            // The Resources prefab must carry the class's name and have a T on its root.
            GameObject go = Instantiate(Resources.Load<GameObject>(viewName));
            // false keeps the prefab's own local layout under the garage.
            go.transform.SetParent(transform, false);
            dlg = go.GetComponent<T>();
            dlgs[viewName] = dlg;
        }
        return (T)dlg;
    }

    /// <summary>
    /// The popup if it was made and is showing, else null.
    /// </summary>
    T getOpenDlg<T>() where T : BaseUI
    {
        BaseUI dlg;
        // A popup that exists but is hidden gives null, so handlers leave it alone.
        if (dlgs.TryGetValue(typeof(T).Name, out dlg) && dlg != null && dlg.isShow)
        {
            return (T)dlg;
        }
        return null;
    }

    void openShop(ShopDlg.ShopTabState tab)
    {
        ShopDlg shop = getDlg<ShopDlg>();
        shop.show();
        shop.setShopTab(tab);
    }

    void onShowShopDlg(object param1, object param2)
    {
        // param1 must be a boxed ShopTabState; anything else, null included, opens the Diamond
        // tab.
        openShop(param1 is ShopDlg.ShopTabState ? (ShopDlg.ShopTabState)param1 : ShopDlg.ShopTabState.Diamond);
    }

    void onHideCDKeyDlg(object param1, object param2)
    {
        CDKeyDlg dlg = getOpenDlg<CDKeyDlg>();
        if (dlg != null)
        {
            dlg.hide();
        }
    }

    void onHideLoginRewardDlg(object param1, object param2)
    {
        LoginRewardDlg dlg = getOpenDlg<LoginRewardDlg>();
        if (dlg != null)
        {
            dlg.hide();
        }
    }

    void onShowGarage(object param1, object param2)
    {
        // Loops over a copy, so a hide that leads to another getDlg call cannot change the
        // dictionary during the loop.
        foreach (BaseUI dlg in new List<BaseUI>(dlgs.Values))
        {
            if (dlg != null && dlg.isShow)
            {
                dlg.hide();
            }
        }
        onUpdateNums(null, null);
    }

    void onUpdateNums(object param1, object param2)
    {
        // The stored values carry LocalDB.SALT, which is taken off before showing.
        goldTxt.text = ((int)(LocalDB.gold - LocalDB.SALT)).ToString();
        diamondTxt.text = ((int)(LocalDB.diamond - LocalDB.SALT)).ToString();
    }

    void onUpdateCurCar(object param1, object param2)
    {
        // The garage model's body takes the colour XUser holds for the current car.
        car.bodyRenderer.material.color = XUser.instance.GetCarData(LocalDB.curCarIdx).color;
    }

    void onFreeMoneySuccess(object param1, object param2)
    {
        // Each of the two popups is told only if it is showing; closed ones are skipped.
        FreeCoinDlg freeCoin = getOpenDlg<FreeCoinDlg>();
        if (freeCoin != null)
        {
            freeCoin.getFreeMoneySuccess();
        }
        ShopDlg shop = getOpenDlg<ShopDlg>();
        if (shop != null)
        {
            shop.getFreeMoneySuccess();
        }
    }

    void onFreeRepairSuccess(object param1, object param2)
    {
        // param1 must be the boxed int index of the repaired car; anything else throws here.
        int carIdx = (int)param1;
        MaintainDlg maintain = getOpenDlg<MaintainDlg>();
        if (maintain != null)
        {
            maintain.repairComplete(carIdx);
        }
        MaintainTimerDlg timer = getOpenDlg<MaintainTimerDlg>();
        if (timer != null)
        {
            timer.repairComplete(carIdx);
        }
    }
}
