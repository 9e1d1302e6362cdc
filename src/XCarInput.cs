using System;
using UnityEngine;

/// <summary>
/// One car control (steer, brake, nitro...): pressed state and an analog value.
/// </summary>
public class XCarInput : MonoBehaviour
{
    public bool pressed;
    public float inputValue;
    public float maxValue = 1f;

    public event Action<XCarInput> OnPressDown;
    public event Action<XCarInput> OnPressUp;

    public void FirePressDown()
    {
        if (OnPressDown != null)
        {
            OnPressDown(this);
        }
    }

    public void FirePressUp()
    {
        if (OnPressUp != null)
        {
            OnPressUp(this);
        }
    }
}
