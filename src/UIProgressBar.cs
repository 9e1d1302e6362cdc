using UnityEngine;
using UnityEngine.UI;

public class UIProgressBar : MonoBehaviour
{
    public Image fill;

    public float MaxValue { get; set; }

    /// <summary>
    /// Shows value at once (there is no tween, so force changes nothing).
    /// </summary>
    public void setValueNoTween(float value, bool force = false)
    {
        if (fill != null && MaxValue > 0)
        {
            fill.fillAmount = value / MaxValue;
        }
    }
}
