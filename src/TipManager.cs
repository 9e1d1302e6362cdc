using UnityEngine;

public static class TipManager
{
    public enum TipMode
    {
        Normal,
        GetCar
    }

    public static void showTip(TipMode mode, string content)
    {
        Debug.Log("Tip: " + content);
    }

    /// <summary>
    /// Names the car the player just got.
    /// </summary>
    public static void showTip(TipMode mode, int carIdx)
    {
        Debug.Log("Tip: Get " + XGameConfigs.instance.cars[carIdx].name);
    }
}
