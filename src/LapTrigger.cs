using UnityEngine;

/// <summary>
/// Trigger box across the start line: a car entering it completes a lap.
/// </summary>
public class LapTrigger : MonoBehaviour
{
    void OnTriggerEnter(Collider col)
    {
        XCarController car = col.transform.root.GetComponent<XCarController>();
        if (car != null)
        {
            car.updateLap(1);
        }
    }
}
