// Stand-in for the ad, billing and game-server SDK (RiseSdk): no ads, store or server here.
// Rewarded videos complete as shown, billing answers unpaid and the gift-code server refuses
// every code; only a test's own call (PayForTest, GrantCodeForTest) changes those answers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RiseSdk
{
    private static RiseSdk instance;
    private bool paid;
    private Dictionary<string, int[]> grantedCodes = new Dictionary<string, int[]>();

    public static RiseSdk Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RiseSdk();
            }
            return instance;
        }
    }

    public void CloseBanner()
    {
        Debug.Log("RiseSdk: banner closed");
    }

    public void ShowRewardAd(Action<bool> onResult)
    {
        Debug.Log("RiseSdk: rewarded video shown");
        onResult(true);
    }

    public void Pay(int billingId, Action<bool> onResult)
    {
        Debug.Log("RiseSdk: pay " + billingId + (paid ? ": paid" : ": unpaid"));
        onResult(paid);
    }

    /// <summary>
    /// Answers (granted, gold, diamonds). A granted code is used up by its first redeem.
    /// </summary>
    public void RedeemCode(string code, Action<bool, int, int> onResult)
    {
        int[] reward;
        if (grantedCodes.TryGetValue(code, out reward))
        {
            grantedCodes.Remove(code);
            onResult(true, reward[0], reward[1]);
        }
        else
        {
            onResult(false, 0, 0);
        }
    }

    public void PayForTest(bool paid)
    {
        this.paid = paid;
    }

    public void GrantCodeForTest(string code, int gold, int diamonds)
    {
        grantedCodes[code] = new int[] { gold, diamonds };
    }
}
