/*
 * Handles the buttons of a redeem-code popup, each chosen by the clicked object's name: one opens
 * an external web page, one sends the typed code off for a reward, and one posts a message asking
 * for the popup to be hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class CDKeyDlg : BasePopupUI
{
    public InputField inputTxt;

    public void commonClick(GameObject btn)
    {
        switch (btn.name)
        {
            case "FaceBook":
                Application.OpenURL("https://www.facebook.com/example-game-page/");
                break;
            case "Confirm":
                // A code that is empty or fails the character check is dropped silently, with no
                // message and no change to the button.
                if (string.IsNullOrEmpty(inputTxt.text))
                {
                    return;
                }
                if (!XGlobal.IsNumAndEnCh(inputTxt.text))
                {
                    return;
                }

                // The button stays disabled for one second, so a fast double press sends only one
                // request.
                btn.GetComponent<Button>().interactable = false;

                DelayInvoke.delayDo(() =>
                {
                    // The button may be destroyed before the delay ends, so the callback checks it
                    // first.
                    if (btn != null)
                    {
                        btn.GetComponent<Button>().interactable = true;
                    }
                }, 1f);

                XGlobal.getCDKeyReward(inputTxt.text);

                break;
            case "Btn-Close":
                MsgFacade.sendMsg(MsgFacade.MsgType.HideCDKeyDlg);
                break;
        }
    }

}
