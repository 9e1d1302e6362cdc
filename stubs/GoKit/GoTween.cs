// Small working replacement of the GoKit tween library: a tween and its config.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoLookAtType
{
    None,
    NextPathNode,
    TargetTransform
}

[Flags]
public enum GoShakeType
{
    Position = 1,
    Scale = 2,
    Eulers = 4
}

public abstract class AbstractGoTween
{
    public object target;
    public float duration;
    protected float elapsed;
    private Action<AbstractGoTween> onComplete;

    public AbstractGoTween setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public void complete()
    {
        if (onComplete != null)
        {
            onComplete(this);
        }
    }
}

public class GoTween : AbstractGoTween
{
    private List<GoTweenConfig.Property> properties;
    private bool started;

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        properties = config.properties;
    }

    /// <summary>
    /// Moves the tween on by dt seconds; true once it has reached its end.
    /// </summary>
    public bool advance(float dt)
    {
        if (!started)
        {
            started = true;
            foreach (GoTweenConfig.Property p in properties)
            {
                p.prepare(target);
            }
        }
        elapsed += dt;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        foreach (GoTweenConfig.Property p in properties)
        {
            p.tick(target, t);
        }
        return t >= 1f;
    }
}

public class GoTweenConfig
{
    public abstract class Property
    {
        public abstract void prepare(object target);
        public abstract void tick(object target, float t);
    }

    private class FloatProperty : Property
    {
        public string name;
        public float end;
        public bool isRelative;
        private PropertyInfo info;
        private float start;

        public override void prepare(object target)
        {
            info = target.GetType().GetProperty(name);
            start = (float)info.GetValue(target);
            if (isRelative)
            {
                end += start;
            }
        }

        public override void tick(object target, float t)
        {
            info.SetValue(target, Mathf.Lerp(start, end, t));
        }
    }

    private class PathProperty : Property
    {
        public GoSpline path;
        public bool isRelative;
        public GoLookAtType lookAtType;
        public Transform lookTarget;
        private Vector3 start;

        public override void prepare(object target)
        {
            start = ((Transform)target).position;
        }

        public override void tick(object target, float t)
        {
            Transform trans = (Transform)target;
            Vector3 pos = path.getPointOnPath(t);
            trans.position = isRelative ? start + pos : pos;
            if (lookAtType == GoLookAtType.TargetTransform && lookTarget != null)
            {
                trans.LookAt(lookTarget.position);
            }
            else if (lookAtType == GoLookAtType.NextPathNode && t < 1f)
            {
                Vector3 ahead = path.getPointOnPath(Mathf.Min(t + 0.01f, 1f));
                trans.LookAt(isRelative ? start + ahead : ahead);
            }
        }
    }

    private class ShakeProperty : Property
    {
        public Vector3 magnitude;
        public int frameMod;
        public bool useLocal;
        private Vector3 origin;
        private int frames;

        public override void prepare(object target)
        {
            Transform trans = (Transform)target;
            origin = useLocal ? trans.localPosition : trans.position;
        }

        public override void tick(object target, float t)
        {
            Transform trans = (Transform)target;
            Vector3 pos = origin;
            // The shake fades out over the tween and ends where it began.
            if (t < 1f && frames++ % frameMod == 0)
            {
                float fade = 1f - t;
                pos += new Vector3(UnityEngine.Random.Range(-magnitude.x, magnitude.x), UnityEngine.Random.Range(-magnitude.y, magnitude.y),
                    UnityEngine.Random.Range(-magnitude.z, magnitude.z)) * fade;
            }
            if (useLocal)
            {
                trans.localPosition = pos;
            }
            else
            {
                trans.position = pos;
            }
        }
    }

    public List<Property> properties = new List<Property>();

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        properties.Add(new FloatProperty { name = propertyName, end = endValue, isRelative = isRelative });
        return this;
    }

    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false, GoLookAtType lookAtType = GoLookAtType.None, Transform lookTarget = null)
    {
        properties.Add(new PathProperty { path = path, isRelative = isRelative, lookAtType = lookAtType, lookTarget = lookTarget });
        return this;
    }

    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        properties.Add(new ShakeProperty { magnitude = shakeMagnitude, frameMod = Mathf.Max(frameMod, 1), useLocal = useLocalProperties });
        return this;
    }
}
