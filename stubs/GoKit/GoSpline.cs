// Small working replacement of the GoKit tween library: a path through nodes.
using UnityEngine;

public class GoSpline
{
    private Vector3[] nodes;

    public GoSpline(Vector3[] nodes, bool useStraightLines = false)
    {
        this.nodes = nodes;
    }

    /// <summary>
    /// The point at t (0..1) along the path: a Catmull-Rom curve through every node, each segment
    /// taking an equal share of t.
    /// </summary>
    public Vector3 getPointOnPath(float t)
    {
        if (nodes.Length == 1)
        {
            return nodes[0];
        }
        int segments = nodes.Length - 1;
        float f = Mathf.Clamp01(t) * segments;
        int i = Mathf.Min((int)f, segments - 1);
        float u = f - i;
        Vector3 p1 = nodes[i];
        Vector3 p2 = nodes[i + 1];
        Vector3 p0 = i > 0 ? nodes[i - 1] : p1;
        Vector3 p3 = i + 2 < nodes.Length ? nodes[i + 2] : p2;
        float u2 = u * u;
        float u3 = u2 * u;
        return (p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * u2 + (p1 * 3f - p0 - p2 * 3f + p3) * u3) * 0.5f;
    }
}
