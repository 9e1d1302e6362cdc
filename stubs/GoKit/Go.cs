// Small working replacement of the GoKit tween library: Go runs the tweens in the frame loop.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    private static Go runner;
    private static List<GoTween> tweens = new List<GoTween>();

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        if (runner == null)
        {
            // A new runner means the old world is gone, and its tweens with it.
            tweens.Clear();
            GameObject go = new GameObject("GoKit");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<Go>();
        }
        GoTween tween = new GoTween(target, duration, config);
        tweens.Add(tween);
        return tween;
    }

    public static void killAllTweensWithTarget(object target)
    {
        tweens.RemoveAll(t => ReferenceEquals(t.target, target));
    }

    void Update()
    {
        foreach (GoTween tween in tweens.ToArray())
        {
            if (!tweens.Contains(tween))
            {
                continue;
            }
            Object unityTarget = tween.target as Object;
            if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
            {
                tweens.Remove(tween);
                continue;
            }
            if (tween.advance(Time.deltaTime))
            {
                tweens.Remove(tween);
                tween.complete();
            }
        }
    }
}
