/*
 * Holds a garage car's renderer, axis and light references, and moves the car once at start.
 */
using UnityEngine;

public class CarInGarage : MonoBehaviour
{
    public MeshRenderer bodyRenderer;
    public MeshRenderer frontLightGlass;
    public Transform centerAxis;
    public LensFlare frontLightL;
    public LensFlare frontLightR;
    public LensFlare tailLightL;
    public LensFlare tailLightR;

    void Start()
    {
        // Shifts the car by its axis child's local offset, then turns the component off because
        // the shift is only needed once.
        transform.localPosition -= centerAxis.localPosition;
        enabled = false;
    }
}
