/*
 * A shop popup whose click handler dispatches on the clicked object's name. Two boxes trade
 * diamonds for gold locally, six pass a numeric product index to XGlobal.DoBilling, and "Button"
 * closes the popup. The show, hide and animation-end overrides only forward to BasePopupUI.
 */
using UnityEngine;
using UnityEngine.UI;
using XUtils;

public class InnerShop : BasePopupUI
{
    public enum ShopTabState
    {
        None,
        Diamond,
        Vip,
        CarGift,
    }

    public override void show(System.Action showCompleteEvent = null)
    {
        base.show(showCompleteEvent);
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
        // Case labels must match the scene object names exactly; any other name does nothing.
        switch (btn.name)
        {
            case "Box 1":
                if (LocalDB.diamond + 928746f >= 5)
                {
                    // Box 1 converts 5 diamonds into 2500 gold and Box 5 converts 50 into 25000,
                    // the same 1:500 rate. UpdateNums is sent afterwards so views of the balances
                    // refresh.
                    LocalDB.updateDiamond(-5);
                    LocalDB.updateGold(2500);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                }
                break;
            case "Box 2":
                // Boxes 2–4 and 6–8 map to billing indices 1–6 in order; any result is handled
                // inside DoBilling, not here.
                XGlobal.DoBilling(1);
                break;
            case "Box 3":
                XGlobal.DoBilling(2);
                break;
            case "Box 4":
                XGlobal.DoBilling(3);
                break;
            case "Box 5":
                if (LocalDB.diamond + 928746f >= 50)
                {
                    LocalDB.updateDiamond(-50);
                    LocalDB.updateGold(25000);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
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
            case "Button":
                hide();
                break;
        }
    }
}
