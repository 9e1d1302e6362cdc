/*
 * A static message bus: callers register Action<object, object> listeners per MsgType, and sendMsg
 * invokes that type's listeners in registration order with two untyped parameters. The listener
 * table is static state shared by every caller, and a delegate is kept at most once per type.
 */
using System;
using System.Collections.Generic;

public static class MsgFacade
{
    public enum MsgType
    {
        HideCDKeyDlg,
        UpdateNums,
        ShowShopDlg,
        ShowGarage,
        ShowRankDlg,
        HideLoginRewardDlg,
        ShowUpgradeCar,
        UpdateCurCar,
        FreeMoneySuccess,
        FreeRepairSuccess
    }

    /// <summary>
    /// A type's list is created on its first addListener and stays, possibly empty, after removals.
    /// </summary>
    private static Dictionary<MsgType, List<Action<object, object>>> listeners = new Dictionary<MsgType, List<Action<object, object>>>();

    public static void addListener(MsgType type, Action<object, object> listener)
    {
        List<Action<object, object>> list;
        if (!listeners.TryGetValue(type, out list))
        {
            list = new List<Action<object, object>>();
            listeners[type] = list;
        }
        // Without this check a listener added twice would be called twice per message.
        if (!list.Contains(listener))
        {
            list.Add(listener);
        }
    }

    public static void removeListener(MsgType type, Action<object, object> listener)
    {
        List<Action<object, object>> list;
        if (listeners.TryGetValue(type, out list))
        {
            list.Remove(listener);
        }
    }

    /// <summary>
    /// Calls the listeners of type with (param1, param2); a copy is walked so listeners may
    /// add or remove themselves.
    /// </summary>
    public static void sendMsg(MsgType type, object param1 = null, object param2 = null)
    {
        List<Action<object, object>> list;
        if (!listeners.TryGetValue(type, out list))
        {
            // A type that never had a listener is silently ignored.
            return;
        }
        Action<object, object>[] copy = list.ToArray();
        for (int i = 0; i < copy.Length; i++)
        {
            copy[i](param1, param2);
        }
    }
}
