/*
 * Makes a light-ray mesh face the camera and fades it by viewing angle.
 */
using UnityEngine;

public class CarLightRay : MonoBehaviour
{
    public AnimationCurve curve;
    public float maxAngle = 75f;
    public MeshRenderer meshRenderer;

    private Camera mainCam;

    // Use this for initialization
    void Start()
    {
        mainCam = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        // Zeroing the local y of the direction to the camera turns the object only about its own
        // up axis, so the ray stays on its plane and swings toward the viewer.
        Vector3 camLocalSubObjDir = mainCam.transform.position - transform.position;
        Vector3 localCamLocalSubObjDir = transform.InverseTransformDirection(camLocalSubObjDir);
        localCamLocalSubObjDir.y = 0;
        camLocalSubObjDir = transform.TransformDirection(localCamLocalSubObjDir);
        transform.rotation = Quaternion.FromToRotation(transform.forward, camLocalSubObjDir) * transform.rotation;
    }

    void FixedUpdate()
    {
        // The angle is scaled by maxAngle before the curve lookup; with the default 75, a 37.5°
        // angle reads the curve at 0.5 and sets the alpha from it.
        float camAngle = Vector3.Angle(transform.up, mainCam.transform.forward);
        float coe = curve.Evaluate(camAngle / maxAngle);
        Color color = meshRenderer.material.color;
        color.a = coe;
        meshRenderer.material.color = color;
    }
}
