// Small working replacement of the GoKit tween library: a tween and its config.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoLookAtType
{
    None,
    TargetTransform
}

[Flags]
public enum GoShakeType
{
    Position = 1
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
        private PropertyInfo info;
        private float start;

        public override void prepare(object target)
        {
            info = target.GetType().GetProperty(name);
            start = (float)info.GetValue(target);
        }

        public override void tick(object target, float t)
        {
            info.SetValue(target, Mathf.Lerp(start, end, t));
        }
    }

    private class PathProperty : Property
    {
        public GoSpline path;
        public GoLookAtType lookAtType;
        public Transform lookTarget;

        public override void prepare(object target) { }

        public override void tick(object target, float t)
        {
            Transform trans = (Transform)target;
            trans.position = path.getPointOnPath(t);
            if (lookAtType == GoLookAtType.TargetTransform && lookTarget != null)
            {
                trans.LookAt(lookTarget.position);
            }
        }
    }

    private class ShakeProperty : Property
    {
        public Vector3 magnitude;
        private Vector3 origin;

        public override void prepare(object target)
        {
            origin = ((Transform)target).position;
        }

        public override void tick(object target, float t)
        {
            Transform trans = (Transform)target;
            Vector3 pos = origin;
            // The shake fades out over the tween and ends where it began.
            if (t < 1f)
            {
                float fade = 1f - t;
                pos += new Vector3(UnityEngine.Random.Range(-magnitude.x, magnitude.x), UnityEngine.Random.Range(-magnitude.y, magnitude.y),
                    UnityEngine.Random.Range(-magnitude.z, magnitude.z)) * fade;
            }
            trans.position = pos;
        }
    }

    public List<Property> properties = new List<Property>();

    public GoTweenConfig floatProp(string propertyName, float endValue)
    {
        properties.Add(new FloatProperty { name = propertyName, end = endValue });
        return this;
    }

    /// <summary>
    /// isRelative is ignored and the path is followed in world positions as given, whereas GoKit
    /// offsets a relative path by the target's start position.
    /// </summary>
    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false, GoLookAtType lookAtType = GoLookAtType.None, Transform lookTarget = null)
    {
        properties.Add(new PathProperty { path = path, lookAtType = lookAtType, lookTarget = lookTarget });
        return this;
    }

    /// <summary>
    /// shakeType is ignored and only position is shaken, whereas GoKit can also shake scale or
    /// rotation by the flags set.
    /// </summary>
    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position)
    {
        properties.Add(new ShakeProperty { magnitude = shakeMagnitude });
        return this;
    }
}
