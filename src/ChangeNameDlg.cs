/*
 * Reads a driver name from an input field, submits it when it is not blank, then clears the field
 * and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeNameDlg : BasePopupUI
{

    public InputField inputTxt;

    public void commonClick(GameObject btn)
    {
        switch (btn.name)
        {
            case "Submit":
                // The name is trimmed, so input made only of spaces counts as empty and does
                // nothing.
                string txt = inputTxt.text.Trim();
                if (string.IsNullOrEmpty(txt))
                {
                    return;
                }
                XGlobal.submitDriverName(txt);
                inputTxt.text = string.Empty;

                hide();
                break;
        }
    }

}
