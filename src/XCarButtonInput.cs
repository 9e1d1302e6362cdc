/*
 * Turns pointer presses on a UI button into values on an XCarInput, which is this component unless
 * mainInput names another. Press and release set pressed and fire the input's events. In digital
 * mode they jump the value to maxValue or zero; in analog mode Update ramps it instead.
 */
using UnityEngine;
using XUtils;
using UnityEngine.EventSystems;


public class XCarButtonInput : XCarInput, IPointerDownHandler, IPointerUpHandler
{
    public XCarInput mainInput;
    public float deltaPerSecond = 2f;
    public bool simulate = true;          //whether to simulate analog input or direct digital

    void Start()
    {
        if (mainInput == null)
        {
            mainInput = this;
        }
    }

    #region IPointerDown implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        // During a forced guide, presses on non-interactable buttons are ignored. The drift guide
        // hides only in control mode 0 with the player's brake and a steering input both held;
        // other guides hide on any press.
        if (GuideItem.forceGuiding)
        {
            if (!transform.GetComponent<UnityEngine.UI.Button>().interactable)              
            {
                return;
            }

            mainInput.pressed = true;

            if (GuideItem.curGuideType == GuideItem.GuideType.Drift)
            {
                if (LocalDB.controlMode == 0 && RaceScene.instance.playerCar.inputBrake.pressed)
                {
                    if (RaceScene.instance.playerCar.inputSteerL.pressed || 
                        RaceScene.instance.playerCar.inputSteerR.pressed)
                    {
                        GameUI.instance.hideGuide();
                    }
                }
            }
            else
            {
                GameUI.instance.hideGuide();
            }
        }

        mainInput.pressed = true;

        //direct digital input jumps straight to the max value
        if (!simulate)
        {
            mainInput.inputValue = mainInput.maxValue;
        }

        // Fired after pressed and inputValue are set, so handlers see the new state.
        mainInput.FirePressDown();
    }
    #endregion

    #region IPointerUp implementation
    public void OnPointerUp(PointerEventData eventData)
    {
        mainInput.pressed = false;

        if (!simulate)
        {
            mainInput.inputValue = 0;
        }

        mainInput.FirePressUp();
    }
    #endregion

    void Update()
    {
        if (mainInput.pressed)
        {
            // Values ramp by deltaPerSecond per second toward maxValue, whatever its sign; the
            // default of 2 reaches a max of 1 in half a second.
            mainInput.inputValue += Mathf.Sign(mainInput.maxValue) * deltaPerSecond * Time.deltaTime;

            //clamp input value
            if ((mainInput.maxValue > 0 && mainInput.inputValue > mainInput.maxValue) ||
                (mainInput.maxValue < 0 && mainInput.inputValue < mainInput.maxValue))
                mainInput.inputValue = mainInput.maxValue;
        }
        else
        {
            // A released input falls back at the same rate and stops at zero instead of crossing
            // it.
            mainInput.inputValue -= Mathf.Sign(mainInput.maxValue) * deltaPerSecond * Time.deltaTime;

            //clamp input value
            if ((mainInput.maxValue > 0 && mainInput.inputValue < 0) ||
                (mainInput.maxValue < 0 && mainInput.inputValue > 0))
                mainInput.inputValue = 0;
        }
    }
}
