using UnityEngine;

/// <summary>
/// A wheel's ground probe: a short ray down from the wheel.
/// </summary>
public class XWheelSuspension : MonoBehaviour
{
    public float rayLength = 0.6f;
    public bool isTouchGround;

    private Transform trans;

    public void init(bool isAI)
    {
    }

    void Awake()
    {
        trans = transform;
    }

    void FixedUpdate()
    {
        RaycastHit hit;
        isTouchGround = Physics.Raycast(trans.position, -trans.up, out hit, rayLength)
            && hit.collider.transform.root != trans.root;
    }
}
