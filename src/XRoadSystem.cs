using UnityEngine;

/// <summary>
/// The track: path nodes in racing order (index +1, or -1 when antiClockwise), starting points,
/// and the closed polyline through the nodes in index order.
/// </summary>
public class XRoadSystem : MonoBehaviour
{
    public static XRoadSystem instance;

    public Transform[] pathNodes;
    public Transform[] startingPoints;
    public bool antiClockwise;
    public Bounds lowestBounds;

    private Vector3[] points;
    // lengths[i]: arc length from node 0 to node i; lengths[n] is the whole loop.
    private float[] lengths;

    void Awake()
    {
        instance = this;
        int count = pathNodes.Length;
        points = new Vector3[count];
        lengths = new float[count + 1];
        lowestBounds = new Bounds(pathNodes[0].position, Vector3.zero);
        for (int i = 0; i < count; i++)
        {
            points[i] = pathNodes[i].position;
            lowestBounds.Encapsulate(points[i]);
        }
        for (int i = 0; i < count; i++)
        {
            lengths[i + 1] = lengths[i] + Vector3.Distance(points[i], points[(i + 1) % count]);
        }
    }

    public int GetNextIndex(int idx)
    {
        return antiClockwise ? wrap(idx - 1) : wrap(idx + 1);
    }

    public int GetPrevIndex(int idx)
    {
        return antiClockwise ? wrap(idx + 1) : wrap(idx - 1);
    }

    int wrap(int idx)
    {
        int count = pathNodes.Length;
        return (idx % count + count) % count;
    }

    /// <summary>
    /// The nearest node whose height differs from pos by at most range, or -1.
    /// </summary>
    public int GetNearestPathNode(Vector3 pos, float range)
    {
        int nearest = -1;
        float minSqrDis = float.MaxValue;
        for (int i = 0; i < pathNodes.Length; i++)
        {
            Vector3 nodePos = pathNodes[i].position;
            if (Mathf.Abs(nodePos.y - pos.y) > range)
            {
                continue;
            }
            float sqrDis = (nodePos - pos).sqrMagnitude;
            if (sqrDis < minSqrDis)
            {
                minSqrDis = sqrDis;
                nearest = i;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Direction of travel at node idx: toward the next node.
    /// </summary>
    public Vector3 GetPathNodeDirection(int idx)
    {
        return (pathNodes[GetNextIndex(idx)].position - pathNodes[idx].position).normalized;
    }

    public float getSplineLength()
    {
        return lengths[points.Length];
    }

    /// <summary>
    /// Arc-length fraction (0..1) of the polyline point nearest to pos.
    /// </summary>
    public float getPassedTimeOnSpline(Vector3 pos)
    {
        int count = points.Length;
        float minSqrDis = float.MaxValue;
        float passed = 0;
        for (int i = 0; i < count; i++)
        {
            Vector3 a = points[i];
            Vector3 ab = points[(i + 1) % count] - a;
            float sqrLen = ab.sqrMagnitude;
            float t = sqrLen > 0 ? Mathf.Clamp01(Vector3.Dot(pos - a, ab) / sqrLen) : 0;
            float sqrDis = (a + ab * t - pos).sqrMagnitude;
            if (sqrDis < minSqrDis)
            {
                minSqrDis = sqrDis;
                passed = lengths[i] + (lengths[i + 1] - lengths[i]) * t;
            }
        }
        return passed / getSplineLength();
    }

    public Vector3 getPositionOnSpline(float t)
    {
        float dis = Mathf.Repeat(t, 1f) * getSplineLength();
        int i = segmentAt(dis);
        float segLen = lengths[i + 1] - lengths[i];
        float k = segLen > 0 ? (dis - lengths[i]) / segLen : 0;
        return Vector3.Lerp(points[i], points[(i + 1) % points.Length], k);
    }

    /// <summary>
    /// Faces along the segment at t, toward increasing index.
    /// </summary>
    public Quaternion getRotationOnSpline(float t)
    {
        int i = segmentAt(Mathf.Repeat(t, 1f) * getSplineLength());
        return Quaternion.LookRotation(points[(i + 1) % points.Length] - points[i]);
    }

    // The segment (from node i to i+1) holding arc length dis.
    int segmentAt(float dis)
    {
        int i = 0;
        while (i < points.Length - 1 && lengths[i + 1] < dis)
        {
            i++;
        }
        return i;
    }
}
