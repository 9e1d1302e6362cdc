using System;
using System.Collections;
using UnityEngine;

public static class DelayInvoke
{
    private class Runner : MonoBehaviour
    {
    }

    private static Runner runner;

    /// <summary>
    /// Coroutine for the caller's StartCoroutine: waits delay seconds, then runs action.
    /// </summary>
    public static IEnumerator start(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// Runs action after delay seconds on a hidden runner, for callers without a MonoBehaviour.
    /// </summary>
    public static void delayDo(Action action, float delay)
    {
        if (runner == null)
        {
            GameObject obj = new GameObject("DelayInvoke");
            UnityEngine.Object.DontDestroyOnLoad(obj);
            runner = obj.AddComponent<Runner>();
        }
        runner.StartCoroutine(start(action, delay));
    }
}
