/*
 * Places a chase camera behind the car in LateUpdate, easing its yaw, height and distance toward
 * targets from the current mode's CameraSet. Update widens the field of view with speed. The car's
 * nitro state sets the follow distance and, through OnNosStateChanged, starts or stops a radial
 * blur tween. Start picks the mode set from LocalDB, and changeCamMode cycles it and saves the
 * choice back. The car defaults to the scene's player car.
 */
using UnityEngine;
using XUtils;
using System;

/// <summary>
/// Chase cam: follows the car, widening the FOV with speed and pulling back under nitro
/// </summary>
public class XCarCamera : MonoBehaviour
{
    public enum CameraMode
    {
        Mode1 = 0,
        Mode2 = 1,
        Mode3 = 2,
    }

    [Serializable()]
    public class CameraSet
    {
        public float distance = 6f;
        public float height = 2.5f;
        public float heightOffset = 1.5f;
        public float heightFollowSpeed = 10f;       //高度跟随速度
        public float rotationFollowSpeed = 2.5f;     //轨迹转向速度
        public float minimumFOV = 50f;
        public float maximumFOV = 55f;
        public float nitro1Distance = 6.5f;              //nitro1 distance
        public float nitro1DisSpeed = 4;             //nitro1 distance change speed
        public float nitro2Distance = 7;            //nitro2 distance
        public float nitro2DisSpeed = 5f;            //nitro2 distance change speed
    }

    /// <summary>
    /// Indexed by the int value of CameraMode, so it needs three entries.
    /// </summary>
    public CameraSet[] cameraModeSet = new CameraSet[3];

    private float curMaxFOV;
    private float curFovVelocity;

    public XCarController car;         // Optional target.
    public Transform[] completeFx;

    private Transform trans;
    private Rigidbody carRigid;
    private CC_RadialBlur radialBlur;
    private float curDis;
    private Camera sceneCam;

    private CameraMode curMode;
    private CameraSet curSet;

    public static XCarCamera instance = null;

    private void Awake()
    {
        trans = transform;
        instance = this;

        GameObject audioSource = Resources.Load<GameObject>("GameAudio");
        Tools.Instantiate(audioSource, trans, Vector3.zero);
    }

    private void Start()
    {
        if (null == car)
        {
            car = RaceScene.instance.playerCar;
        }

        carRigid = car.GetComponent<Rigidbody>();

        sceneCam = trans.Find("SceneCamera").GetComponent<Camera>();
        radialBlur = sceneCam.transform.GetComponent<CC_RadialBlur>();

        if (radialBlur != null)
        {
            radialBlur.enabled = false;
        }

        // Removing before adding keeps the handler registered only once.
        car.OnNosStateChanged -= OnNosStateChanged;
        car.OnNosStateChanged += OnNosStateChanged;

        // An empty or missing array is replaced with three default sets.
        if (cameraModeSet == null || cameraModeSet.Length < 1)
        {
            cameraModeSet = new CameraSet[3];
            for (int i = 0; i < 3; ++i)
            {
                cameraModeSet[i] = new CameraSet();
            }
        }
        
        updateModeSet(intToMode(LocalDB.camMode));
    }

    void Update()
    {
        if(null==car || !GameUI.isReady)
        {
            return;
        }

        curMaxFOV = curSet.maximumFOV;

        // The lerp factor is speed / 50, clamped to 0..1. With defaults, 25 units per second gives
        // 52.5, and 50 or more gives the maximum of 55.
        float fov = Mathf.Lerp(curSet.minimumFOV, curMaxFOV, carRigid.velocity.magnitude * 3f / 150);	//speed: 150 /3600 * 1000 * 3 
        // The FOV eases over about 0.3 seconds instead of jumping.
        fov = Mathf.SmoothDamp(sceneCam.fieldOfView, fov, ref curFovVelocity, 0.3f);
        sceneCam.fieldOfView = fov;
    }

    private void LateUpdate()
    {
        if (null == car || carRigid == null || !GameUI.isReady)
        {
            return;
        }
      
        Quaternion velocityRotation = car.trans.rotation;

        Vector3 carVelocity = carRigid.velocity;
        carVelocity.y = 0f;
        // Velocity heading is used only above 2 units per second horizontally; below that the
        // car's own rotation is kept.
        if (carVelocity.sqrMagnitude > 4f)
        {
            velocityRotation = Quaternion.LookRotation(carRigid.velocity);
        }

        float wantedRotationAngle;        
        // While drifting, the camera turns 30% of the way from the car's facing toward its
        // velocity.
        if (car.state == XCarController.CarState.Drift || car.state == XCarController.CarState.DriftOver)
        {
            wantedRotationAngle = Quaternion.Slerp(car.trans.rotation, velocityRotation, 0.3f).eulerAngles.y;
        }
        else
        {
            wantedRotationAngle = velocityRotation.eulerAngles.y;
        }

        // In reverse, the camera follows the car's facing instead of its velocity.
        if (car.state == XCarController.CarState.Reverse)
        {
            wantedRotationAngle = car.trans.eulerAngles.y;
        }

        float currentRotationAngle = trans.eulerAngles.y;
        float currentHeight = trans.position.y;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, curSet.rotationFollowSpeed * Time.deltaTime);
        // Damp the height
        currentHeight = Mathf.Lerp(currentHeight, car.trans.position.y + curSet.height, curSet.heightFollowSpeed * Time.deltaTime);

        // Distance eases toward the normal, nitro1 or nitro2 value; easing back to normal uses
        // nitro1DisSpeed as its rate.
        if (car.nitroState == XCarController.NosState.None)
        {
            curDis = Mathf.Lerp(curDis, curSet.distance, curSet.nitro1DisSpeed * Time.deltaTime);
        }
        else if(car.nitroState == XCarController.NosState.Step1)
        {
            curDis = Mathf.Lerp(curDis, curSet.nitro1Distance, curSet.nitro1DisSpeed * Time.deltaTime);
        }
        else
        {
            curDis = Mathf.Lerp(curDis, curSet.nitro2Distance, curSet.nitro2DisSpeed * Time.deltaTime);
        }

        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        Vector3 pos = car.trans.position - currentRotation * Vector3.forward * curDis;
        // Set the height of the camera
        pos.y = currentHeight;
        trans.position = pos;

        // Always look at the target
        if (curMode == CameraMode.Mode3)
        {
            // Mode3 copies the smoothed yaw and fixes pitch at 9.5 degrees instead of aiming at
            // the car.
            trans.rotation = currentRotation;

            Vector3 eluer = trans.eulerAngles;
            eluer.x = 9.5f;
            trans.eulerAngles = eluer;
        }
        else
        {
            // Other modes look at a point heightOffset above the car, then drop any roll.
            trans.LookAt(new Vector3(car.trans.position.x, car.trans.position.y + curSet.heightOffset, car.trans.position.z));
            trans.eulerAngles = new Vector3(trans.eulerAngles.x, trans.eulerAngles.y, 0);
        }
    }

    /// <summary>
    /// Triggered when car.OnNosStateChanged().
    /// </summary>
    private void OnNosStateChanged(XCarController.NosState st)
    {
        switch (st)
        {
            case XCarController.NosState.None:
                {
                    // Killing earlier tweens first stops an unfinished fade-in from running
                    // against this fade to zero, which disables the blur when it ends.
                    if (radialBlur != null && radialBlur.enabled)
                    {
                        Go.killAllTweensWithTarget(radialBlur);
                        Go.to(radialBlur, radialBlur.time, new GoTweenConfig().floatProp("amountNum", 0f)).setOnCompleteHandler((c) =>
                        {
                            radialBlur.enabled = false;
                        });
                    }
                }
                break;
            case XCarController.NosState.Step1:
            case XCarController.NosState.Step2:
                {                    
                    // A tween starts only when blur is off and turned on in settings, so going
                    // from Step1 to Step2 keeps the running tween.
                    if (radialBlur != null && !radialBlur.enabled && LocalDB.blurState)
                    {
                        Go.killAllTweensWithTarget(radialBlur);
                        radialBlur.amount = 0.0f;
                        radialBlur.enabled = true;
                        Go.to(radialBlur, radialBlur.time, new GoTweenConfig().floatProp("amountNum", radialBlur.maxAmount));
                    }
                }
                break;
            default:
                break;
        }       
    }

    public void shakeCam(Vector3 shakePos, float shakeTime = 0.2f)
    {
        Go.killAllTweensWithTarget(sceneCam.transform);
        Go.to(sceneCam.transform, shakeTime, new GoTweenConfig().shake(shakePos, GoShakeType.Position)).setOnCompleteHandler((c) =>
        {
            // After each shake, the scene camera is put back at its parent's origin.
            sceneCam.transform.localPosition = Vector3.zero;
        });
    }

    public void showCompleteFx()
    {
        GameUI.instance.showCompleteFx(completeFx);
    }

    public void changeCamMode()
    {
        // Cycles through the modes; intToMode maps 3 back to Mode1.
        int mode = (int)curMode;
        mode++;
        updateModeSet(intToMode(mode));
        LocalDB.updateCamMode((int)curMode);
    }

    private CameraMode intToMode(int mode)
    {
        switch (mode)
        {
            case 0:
                return CameraMode.Mode1;
            case 1:
                return CameraMode.Mode2;
            case 2:
                return CameraMode.Mode3;
        }

        return CameraMode.Mode1;
    }

    private void updateModeSet(CameraMode mode)
    {
        curMode = mode;
        curSet = cameraModeSet[(int)mode];

        curMaxFOV = curSet.maximumFOV;
        // Distance snaps to the new set rather than easing.
        curDis = curSet.distance;
    }
}
