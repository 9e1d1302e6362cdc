/*
 * Drives a car controlled by XCarController along the road system's ordered path nodes. It runs
 * either as a racing AI that is active from Awake or as an obstacle car that waits until the lead
 * racer comes within activeDis. Each active frame, UpdateTargetNode moves the target index on once
 * the car is close to the current node. autoSteering then turns the target's sideways offset into
 * full left, full right or no steering on steerInput. resetPos picks a starting target from the
 * car's position; Start calls it, and so does resetObstacleCar, which also puts the car back at
 * its recorded origin.
 */
using UnityEngine;
using XUtils;

[RequireComponent(typeof(XCarController))]
public class XAICar : MonoBehaviour
{
    /// <summary>
    /// Seconds the car may keep facing away from its target before autoSteering resets it.
    /// </summary>
    private const float WAIT_TIME = 2.0f;

    /// <summary>
    /// Placed in the controller's right-steer slot; autoSteering writes -1, 0 or 1 to it, so it
    /// carries steering in both directions.
    /// </summary>
    public XCarInput steerInput;
    public XCarInput brakeInput;
    public XCarInput nosInput;

    /// <summary>
    /// Radius around the current target node; once the car is inside it, UpdateTargetNode moves to
    /// the next node. It is compared in squared form, so 35 gives 1225.
    /// </summary>
    public float pathNodeDetectDistance = 35f;
    /// <summary>
    /// Read only for obstacle cars: compared with the road's antiClockwise flag to set facing and
    /// whether targets step forward or back through the node list.
    /// </summary>
    public bool clockwise = true;
    public bool detectable = true;
    /// <summary>
    /// Obstacle cars start inactive and are switched on by their distance to the leading racer; all
    /// other cars are active from Awake.
    /// </summary>
    public bool obstacleAI = false;

    public float topSpeedKPH = 200f;
    public float maxAcc = 5f;
    public float maxSteerAngle = 30f;
    public float activeDis = 100f;

    private float sqrActiveDis = 10000f;

    private XRoadSystem roadSystem;
    private XCarController carCtrl;

    /// <summary>
    /// Last frame's lateral ratio, checked against the current one while drifting.
    /// </summary>
    private float lastCosA;
    private Transform trans;
    /// <summary>
    /// Sideways shift of the aim point in local units; Random.Range with ints gives -10 to 9.
    /// </summary>
    private int curOffsetLocalX;
    private int regionLayer;
    private Vector3 originPos;

    private bool actived;
    private bool passbySndPlayed;

    private float sqrPathNodeDetectDis;
    private float reverseTime;	// records the reverse time for backward off-road navigation

    /** Intialization */
    private void Awake()
    {
        trans = transform;

        carCtrl = GetComponent<XCarController>();
        // Both steering directions go through one input, with negative meaning left, so the left
        // slot is cleared.
        carCtrl.inputSteerL = null;
        carCtrl.inputSteerR = steerInput;
        carCtrl.inputBrake = brakeInput;      
        carCtrl.isAI = true;

        if (obstacleAI)
        {
            actived = false;
        }
        else
        {
            actived = true;
        }

        regionLayer = LayerMask.NameToLayer("Region");
    }

    /** Initiate the provided road data if any; store the original position for resetting */
    private void Start()
    {          
        if (roadSystem == null)
        {
            roadSystem = XRoadSystem.instance;
        }

        originPos = trans.position;       
        // Squared here so the per-frame checks use sqrMagnitude without a square root. It must run
        // before resetPos, whose UpdateTargetNode call reads it.
        sqrPathNodeDetectDis = pathNodeDetectDistance * pathNodeDetectDistance;
        sqrActiveDis = activeDis * activeDis;
        resetPos();
    }

    /** Route auto-steering in a per-frame manner */
    private void Update()
    {
        if (GameUI.gamePause || !GameUI.isReady)
            return;

        if (!actived)
        {
            checkActived();
            return;
        }

        // The target is advanced before steering, so autoSteering aims at the node chosen this
        // frame.
        UpdateTargetNode();
        autoSteering();

        if (obstacleAI && !passbySndPlayed)
        {
            checkPassbySnd();
        }
    }

    /** Auto-steering methods is implemented here */
    private void autoSteering()
    {
        Transform nextPathNode = roadSystem.pathNodes[carCtrl.curTargetIdx];

        // Transfrom the position of target path node to the local frame
        Vector3 localP = trans.InverseTransformPoint(nextPathNode.position);    
        localP.x += curOffsetLocalX;

        // The angle between (0, 0, 1) and [node.position - car.position]
        float magnitude = localP.magnitude;
        // Ratio of lateral offset to distance, positive when the target is to the right. For
        // example, a target at local (3, 0, 40) gives 3 / 40.11 ≈ 0.075.
        float cosA = localP.x / magnitude;
       
        float input = 0f;


        // Outside a 0.03 dead zone, steering is full lock toward the target, so the example 0.075
        // gives input 1.
        if (Mathf.Abs(cosA) > 0.03f)
        {
            input = cosA > 0f ? 1 : -1;
            steerInput.pressed = true;
        }         
      
        // While drifting, steering is released when the target is nearly straight ahead or when
        // Tools.FloatFlagEqual reports a mismatch with last frame's ratio.
        if (carCtrl.state == XCarController.CarState.Drift)
        {
            // The target has been out of car's head range
            if (Mathf.Abs(cosA) < 0.1f || !Tools.FloatFlagEqual(cosA, lastCosA))
            {
                input = 0f;
                steerInput.pressed = false; 
            }
        }

        // After a drift, steering stays on if the target lies beyond 0.1 on the drift side or
        // beyond 0.2 on the other side. A left drift with a ratio between -0.1 and 0.2 drops the
        // input to zero.
        if (carCtrl.state == XCarController.CarState.DriftOver)
        {          
            if ((carCtrl.driftDirection == XCarController.SteerDirection.Left && cosA < -0.1f) ||
                (carCtrl.driftDirection == XCarController.SteerDirection.Right && cosA > 0.1f))
            {
                //continue
            }
            else if ((carCtrl.driftDirection == XCarController.SteerDirection.Left && cosA > 0.2f) ||
                (carCtrl.driftDirection == XCarController.SteerDirection.Right && cosA < -0.2f))
            {
                //continue
            }
            else
            {
                input = 0f;
                steerInput.pressed = false;
            }          
        }

        steerInput.inputValue = input;

        // Stored after the drift checks, so the next frame compares against this frame's ratio.
        lastCosA = cosA;
     
        // Current position cannot connect to any node, so reposition the car
        float angle = Vector3.Angle(trans.forward, nextPathNode.position - trans.position);      

        // Past 130 degrees the car faces away from its target; after more than WAIT_TIME seconds
        // in that state without a break, the car is reset.
        if (angle <= 130f)
        {
            reverseTime = 0;
        }
        if (angle > 130f)
        {
            // backward off-road navigation
            reverseTime += Time.deltaTime;
            if (reverseTime > WAIT_TIME)
            {                 
                reverseTime = 0;
                carCtrl.resetCar();
            }

            // Drift states are turned back to Run on every frame the car faces away, whether or
            // not it was reset.
            if (carCtrl.state == XCarController.CarState.Drift || carCtrl.state == XCarController.CarState.DriftOver)
            {
                carCtrl.SetState(XCarController.CarState.Run);
            }
        }
        else if (angle > 40f)
        {
            // forward off-road navigation
        }
    }

    /** Reset position */
    public void resetPos()
    {
        // The spline rotation at the car's position on the spline gives the road's heading at this
        // spot.
        Vector3 eluer = roadSystem.getRotationOnSpline(roadSystem.getPassedTimeOnSpline(trans.position)).eulerAngles;

        // Obstacle cars are turned to the road heading, plus 180 degrees when their direction
        // disagrees with the road's, such as a clockwise car on an antiClockwise road.
        if (obstacleAI)
        {
            if (roadSystem.antiClockwise)
            {
                if (clockwise) eluer.y += 180f;
            }
            else
            {
                if (!clockwise) eluer.y += 180f;
            }

            trans.eulerAngles = eluer;
        }

        carCtrl.curTargetIdx = roadSystem.GetNearestPathNode(trans.position, 3f);      
        // This can already advance the target if the nearest node lies within the detect radius.
        UpdateTargetNode();

        Vector3 dirLocal = trans.InverseTransformPoint(roadSystem.pathNodes[carCtrl.curTargetIdx].position);
        // A target behind the car (negative local z) is replaced. Obstacle cars step one node in
        // their travel direction: next when car and road directions agree, previous when they
        // differ.
        if (obstacleAI)
        {
            if (clockwise)
            {
                if (dirLocal.z < 0f)
                {
                    if (roadSystem.antiClockwise)
                    {
                        carCtrl.curTargetIdx = roadSystem.GetPrevIndex(carCtrl.curTargetIdx);
                    }
                    else
                    {
                        carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);
                    }
                }
            }
            else
            {
                if (dirLocal.z < 0f)
                {
                    if (roadSystem.antiClockwise)
                    {
                        carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);
                    }
                    else
                    {
                        carCtrl.curTargetIdx = roadSystem.GetPrevIndex(carCtrl.curTargetIdx);
                    }
                }
            }
        }
        else
        {
            // Racing AI steps forward at most four times, stopping as soon as the node after the
            // current target is in front of the car.
            if (dirLocal.z < 0f)
            {
                carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);

                Vector3 tempDirLocal = trans.InverseTransformPoint(roadSystem.pathNodes[roadSystem.GetNextIndex(carCtrl.curTargetIdx)].position);
                if (tempDirLocal.z < 0f)
                {
                    carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);

                    tempDirLocal = trans.InverseTransformPoint(roadSystem.pathNodes[roadSystem.GetNextIndex(carCtrl.curTargetIdx)].position);
                    if (tempDirLocal.z < 0f)
                    {
                        carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);

                        tempDirLocal = trans.InverseTransformPoint(roadSystem.pathNodes[roadSystem.GetNextIndex(carCtrl.curTargetIdx)].position);
                        if (tempDirLocal.z < 0f)
                        {
                            carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);
                        }
                    }
                }                
            }
        }

        curOffsetLocalX = Random.Range(-10, 10);
    }

    /** Approach the next path node, being within the detect distance, change the target path node for driving */
    private void UpdateTargetNode()
    {
        Transform nextPathNode = roadSystem.pathNodes[carCtrl.curTargetIdx];
        // Conditions for refreshing the next path node
        if ((nextPathNode.position - trans.position).sqrMagnitude < sqrPathNodeDetectDis)
        {
            // The node is recorded as reached before the index moves on.
            carCtrl.addDetectedPoint(carCtrl.curTargetIdx);
            int idx = carCtrl.curTargetIdx;
            carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);
            curOffsetLocalX = Random.Range(-10, 10);
            // For obstacle cars, the next index is recomputed from idx when the step is not a
            // single step up for clockwise cars, or down for the others. With 10 nodes, going from
            // 9 to 0 differs by 9, so the recomputation runs. Clockwise cars take previous on
            // antiClockwise roads and next otherwise; the others take the reverse.
            if (obstacleAI)
            {
                if (clockwise)
                {
                    if (Mathf.Abs(idx - carCtrl.curTargetIdx) > 1 || 
                        (carCtrl.curTargetIdx < idx && (carCtrl.curTargetIdx != 0 || idx != roadSystem.pathNodes.Length - 1)))
                    {
                        if (roadSystem.antiClockwise)
                        {
                            carCtrl.curTargetIdx = roadSystem.GetPrevIndex(idx);    
                        }
                        else
                        {
                            carCtrl.curTargetIdx = roadSystem.GetNextIndex(idx);
                        }
                    }
                }
                else
                {
                    if (Mathf.Abs(idx - carCtrl.curTargetIdx) > 1 ||
                        (carCtrl.curTargetIdx > idx && (carCtrl.curTargetIdx != roadSystem.pathNodes.Length - 1 || idx != 0)))
                    {
                        if (roadSystem.antiClockwise)
                        {
                            carCtrl.curTargetIdx = roadSystem.GetNextIndex(idx);
                        }
                        else
                        {
                            carCtrl.curTargetIdx = roadSystem.GetPrevIndex(idx);
                        }
                    }
                }
            }          
        }
    }

    private void OnTriggerStay(Collider co)
    {
        if (!enabled) return;
    }

    private void OnTriggerExit(Collider co)
    {
        if (!enabled) return;
    }

    public XCarController getCarCtrl()
    {
        return carCtrl;
    }

    /// <summary>
    /// Shows or hides an obstacle car. While hidden the component is disabled, so Update, and with
    /// it the distance activation, does not run.
    /// </summary>
    public void resetObstacleCar(bool show)
    {
        gameObject.SetActive(show);
        actived = show;
        carCtrl.resetFLFlashState(show);
        passbySndPlayed = false;

        enabled = show;       
        if (show)
        {
            trans.position = originPos;
            // Start sets the squared radius first; a reset picks up a changed activeDis.
            sqrActiveDis = activeDis * activeDis;

            carCtrl.resetProperty(topSpeedKPH, maxAcc, maxSteerAngle);
            // Runs after the move back to originPos, so the target node is chosen from the start
            // point.
            resetPos();
            carCtrl.readyGo();

            Rigidbody carRigid = GetComponent<Rigidbody>();
            // Only yaw is kept and both velocities are cleared, so the car restarts level and at
            // rest.
            Vector3 eluer = trans.eulerAngles;
            eluer.x = 0f;
            eluer.z = 0f;
            trans.eulerAngles = eluer;
            carRigid.velocity = Vector3.zero;
            carRigid.angularVelocity = Vector3.zero;          
        }
    }

    /// <summary>
    /// Repeats Awake's input wiring, advances the target by one node and puts the controller in
    /// Run.
    /// </summary>
    public void activeAI()
    {
        if (roadSystem == null)
        {
            roadSystem = XRoadSystem.instance;
        }

        carCtrl.curTargetIdx = roadSystem.GetNextIndex(carCtrl.curTargetIdx);
        carCtrl.inputSteerL = null;
        carCtrl.inputSteerR = steerInput;
        carCtrl.inputBrake = brakeInput;
        carCtrl.isAI = true;
        carCtrl.SetState(XCarController.CarState.Run);
        enabled = true;
    }

    private void checkActived()
    {
        // Distance is measured to the first ranked racer; activeDis 100 compares against 10000.
        if ((trans.position - RaceScene.instance.getAllRankedRacers()[0].trans.position).sqrMagnitude < sqrActiveDis)
        {
            resetObstacleCar(true);
        }
    }

    private void checkPassbySnd()
    {
        // 1200 is a squared distance, about 34.6 units. The horn plays once, until
        // resetObstacleCar clears the flag.
        if ((trans.position - RaceScene.instance.playerCar.trans.position).sqrMagnitude < 1200)
        {
            passbySndPlayed = true;
            AudioPlayer.instance.playSound(XGlobal.GameSound.Passby_car_horn.ToString());
        }
    }
}
