/*
 * Drives a racing car by writing its Rigidbody velocity directly on each physics step, along a
 * separate travel direction (runningForward) that can split from the body's heading while
 * drifting. FixedUpdate reads the speed back from the Rigidbody, steers, moves through the
 * CarState machine, picks an acceleration for the current state, and then handles sound, lights,
 * effects and recovery from falls, long flights or tipping over. The collision callbacks bend the
 * heading and velocity against road sides and other vehicles. A nitro pool from 0 to 100 fills
 * from drift distance, airtime, safe driving and pickups, and two boost steps spend it. The setup
 * order is Awake, Start, then init, which freezes the car after 2 s until readyGo is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static XGameConfigs;
using XUtils;

[RequireComponent(typeof(Rigidbody))]
public class XCarController : MonoBehaviour {
	
	/// <summary>
	/// Empty coasts with no drive and is forced while airborne. Run drives forward and Reverse
	/// applies while speed is negative. In Drift the body yaws away from runningForward, and
	/// DriftOver winds that angle back down.
	/// </summary>
	public enum CarState {
		Empty,
		Run,
		Reverse,
		Drift,
		DriftOver
	}
	
	/// <summary>
	/// Set from the sign of steerValue: positive means Right and negative means Left.
	/// </summary>
	public enum SteerDirection {
		None,
		Left,
		Right
	}
	
	/// <summary>
	/// Starts at 6. updateRankIdx plays a voice line only when a new index is smaller than this
	/// one.
	/// </summary>
	public int rankIdx = 6;
	/// <summary>
	/// Point indices gathered since the last counted lap. updateLap clears this list, but
	/// totalLapDetectList keeps growing, so an index can appear in the total list more than once.
	/// </summary>
	public List<int> curLapDetectList = new List<int> ();
	public List<int> totalLapDetectList = new List<int> ();
	public delegate void StateChangeDelegate (CarState st);
	public event StateChangeDelegate OnStateChanged;

	/// <summary>
	/// Each step raises the cap on nitroAcc and the nitro burned per second. Step1 uses
	/// nitro1Acceleration and nitro1Consume, Step2 the nitro2 values.
	/// </summary>
	public enum NosState {
		None,
		Step1,
		Step2
	}
	public delegate void NosStateChangeDelegate (NosState st);
	public event NosStateChangeDelegate OnNosStateChanged;
	
	/// <summary>
	/// While true, Driving ignores inputGas and always drives. The delayed freeze in init turns it
	/// off and readyGo turns it back on.
	/// </summary>
	public bool autoGas = true;
	public bool autoReset = true;
	
	public MeshRenderer bodyRenderer;
	public MeshRenderer glassRenderer;
	public Transform frontRotateCenter;
	public Transform backRotateCenter;
	public Transform COM;
	public Transform wheelFL;
	public Transform wheelFR;
	public Transform wheelRL;
	public Transform wheelRR;
	public XWheelSuspension suspensionFL;
	public XWheelSuspension suspensionFR;
	public XWheelSuspension suspensionRL;
	public XWheelSuspension suspensionRR;
	public XCarInput inputSteerL;
	public XCarInput inputSteerR;
	public XCarInput inputGas;
	public XCarInput inputBrake;
	public XCarInput inputNitro;
	public AnimationCurve torqueCurve;
	public AnimationCurve steerLimitCurve;
	public AnimationCurve driftAngularCurve;
	public AnimationCurve driftAngularSpeedCurve;
	public AudioClip engineClip;
	public AudioClip skidClip;
	public AudioClip impactClip;
	public AudioClip jet1Clip;
	public AudioClip jet2Clip;
	public AudioClip touchGroundClip;
	public AudioClip jetStopClip;
	public LensFlare nightLightL;
	public LensFlare nightLightR;
	public LensFlare brakeLightL;
	public LensFlare brakeLightR;
	public Light frontLightL;
	public Light frontLightR;
	/// <summary>
	/// Accelerations are in m/s per second because speeds are kept in m/s. Top speed and the nitro
	/// speed bonus are given in km/h and multiplied by 0.2777778 when loaded, so 300 km/h becomes
	/// 83.33 m/s.
	/// </summary>
	public float maxAcceleration = 15f;
	public float emptyAcceleration = -3f;	
	public float topSpeedKPH = 300f;
	public float maxSteerAngle = 17f;
	public float brakeAcceleration = -18f;
	public float driftAcceleration = -7f;
	public float driftCarAngleMax = 30f;
	/// <summary>
	/// Compared against currentSpeedKPH, so this value is in km/h, not m/s.
	/// </summary>
	public float driftMinSpeed = 35f;
	public float driftAngularSpeed = 120f;
	public float driftOverAngularSpeed = 40f;
	/// <summary>
	/// Fraction of driftCarAngleMax that the car angle must exceed for a counter-steer during
	/// DriftOver to start a new Drift. With the defaults that is 15 degrees.
	/// </summary>
	public float redriftAnglePercent = 0.5f;
	public float nitroAddMaxSpeed = 20f;
	/// <summary>
	/// Nitro gained per metre driven while drifting or unwinding a drift.
	/// </summary>
	public float driftDistanceToNitro = 0.1f;
	public float nitro1Consume = 10f;
	public float nitro2Consume = 20f;
	public float nitro1Acceleration = 5f;
	public float nitro2Acceleration = 10f;
	/// <summary>
	/// Its ratio to driftOverAngularSpeed sets how fast runningForward turns opposite to the body
	/// during DriftOver. Equal values give a ratio of 1.
	/// </summary>
	public float driftOverAntiSpeed = 40f;
	public Transform[] fxRunNitro;
	public Transform[] fxAccNitro1;
	public Transform[] fxAccNitro2;
	public GameObject fastSpeedFx;
	public bool isAI = false;
	public NosState nitroState = NosState.None;
	public bool nightLightOn = false;

	private Rigidbody rigid;
	private Vector3 steerRotCenter;
	/// <summary>
	/// The direction the velocity is written along. In Run and Empty it follows trans.forward each
	/// step. In Drift and DriftOver it is turned on its own, and the signed gap between it and the
	/// body is carAngle.
	/// </summary>
	private Vector3 runningForward = Vector3.forward;
	/// <summary>
	/// Base top speed in m/s. The topSpeed property adds the current nitro bonus to it.
	/// </summary>
	private float originTopSpeed_;	
	private float floatStartTime;
	private float floatingEulerX;
	/// <summary>
	/// Seconds without any wheel on the ground before CheckException calls resetCar.
	/// </summary>
	private float maxFloatTime = 15f;
	/// <summary>
	/// Distance between the front and rear rotate centres, used by CalcSteerRadius.
	/// </summary>
	private float wheelBase;
	private float steerAngleMaxLimit;
	private float steerValue;
	private float steerAngle;
	private float steerAngleSpeed;
	private float brakeValue;
	private float nosValue;
	private float currentSpeed;
	private float currentAcceleration;
	/// <summary>
	/// Extra acceleration for the current step. FixedUpdate zeroes it, Steering subtracts a
	/// cornering drag from it, and Driving adds it in.
	/// </summary>
	private float accExtend = 0f;
	/// <summary>
	/// Tilt from world up, in degrees, beyond which the car is reset.
	/// </summary>
	private float maxUpAngle = 80f;
	/// <summary>
	/// While true, Driving returns at once and leaves velocity to physics. Only CoGear sets it.
	/// </summary>
	private bool gearing;
	private bool steering;
	private bool braking;
	/// <summary>
	/// Signed target car angle for the current drift: +driftCarAngleMax for a right drift, negative
	/// for a left one.
	/// </summary>
	private float driftCarAngleEnd;
	private bool driftInMaxAngle;
	private float wheelRadius;
	private float wheelPerimeter;
	private AudioSource engineSound;
	private AudioSource skidSound;
	private AudioSource impactSound;
	private AudioSource jet1Sound;
	private AudioSource jet2Sound;
	private AudioSource touchGroundSound;
	private AudioSource nitroStopSound;
	private XAICar aiCar;
	/// <summary>
	/// Last pitch seen while coasting or airborne with the body within 15 degrees of upright. It is
	/// restored whenever the tilt goes past that.
	/// </summary>
	private float lastFloatingEulerX;
	/// <summary>
	/// Position at the previous drift step, so updateDriftDis adds only the distance moved since
	/// then.
	/// </summary>
	private Vector3 lastDriftPos = Vector3.one;

	private ParticleSystem fxDriftFL;
	private ParticleSystem fxDriftFR;
	private ParticleSystem fxDriftRL;
	private ParticleSystem fxDriftRR;
    private XRoadSystem roadSystem;
	/// <summary>
	/// Nitro pool, clamped to 0..100. It starts at 30 in init.
	/// </summary>
	private float totalNitro;
	private bool nitroAccelerating;
	/// <summary>
	/// Boost acceleration. It ramps up by 10 per second while boosting, up to the cap of the
	/// current step, and is also added directly to Drift acceleration.
	/// </summary>
	private float nitroAcc;
	/// <summary>
	/// Bonus added to top speed. It is capped at originNitroAddMaxSpeed and falls by 2 m/s per
	/// second once boosting stops.
	/// </summary>
	private float currentNitroSpeed;
	/// <summary>
	/// maxAcceleration plus the nitro ramp. setNitroState(None) resets it to maxAcceleration.
	/// </summary>
	private float curMaxAcceleration;
	public bool floating;
	/// <summary>
	/// Drift distance of the current chain. InitialDrift keeps it when a drift starts straight out
	/// of DriftOver.
	/// </summary>
	private float curDriftDis;
	private bool flashing;
	private float flashTime;
	private float flashInterval;
	/// <summary>
	/// carAngle recorded on entering DriftOver. CheckDrift compares the live angle with it to
	/// decide whether to drop back to Run.
	/// </summary>
	private float driftOverAngle;
	private float curFlyTime;
	/// <summary>
	/// Index of the "Vehicle" layer. Collisions with objects on it are treated as car-to-car, and
	/// flashCar puts the meshes back on it.
	/// </summary>
	private int carNormalLayer;
	private int curLap = 0;
	private List<Renderer> carAllRenders = new List<Renderer> ();
	/// <summary>
	/// Blocks updateLap from running again until the short tween it starts has completed.
	/// </summary>
	public bool lapUpdating = false;
    private bool flFlashing;
    private float flashFLInterval;
    private GameObject blueNitroEf;
    private GameObject yellowNitroEf;
    /// <summary>
    /// readyGo sets it to 0 after its own 3 s value has passed. Until then updateRankIdx ignores
    /// every change.
    /// </summary>
    private float showRankDelay = 3f;
    /// <summary>
    /// Seconds of player driving with no wall or car contact. Every 20 s grants 20 nitro and a
    /// safe-drive count.
    /// </summary>
    private float safeDriveTime;
    /// <summary>
    /// Limits the player's crash voice line to one per 5 seconds.
    /// </summary>
    private bool collisionSoundPlaying;
	public CarRange carRange = CarRange.A;
	public string playerName = "You";
	/// <summary>
	/// -1 means no start smoke. readyGo sets it to 2 s, and while it is positive Fx does not stop
	/// the smoke that showStartSmoke keeps playing.
	/// </summary>
	private float firstStartSmokeTime = -1f;

	public Transform trans;
	public CarState state;
	/// <summary>
	/// Signed degrees from runningForward to trans.forward. For example, a body yawed 20 degrees
	/// clockwise from the travel direction, seen from above, gives +20.
	/// </summary>
	public float carAngle;
	public float carAngleABS;
    public SteerDirection steerDirection;
    public float currentSpeedKPH;
    public SteerDirection driftDirection;
    public int curTargetIdx = 0;
    public float totalRunTime = 0f;
    public string carName = "Car";
    public int carIdx = 0;
    public bool eliminated;
    /// <summary>
    /// Counts consecutive road-side contact steps with a small relative velocity. 30 in a row
    /// resets the car.
    /// </summary>
    private int stayHitRoadSideCount = 0;
    /// <summary>
    /// Counts Driving steps whose next speed is under 0.5 m/s. More than 100 in a row resets the
    /// car.
    /// </summary>
    private int stayHitObstacleCount = 0;	

	float topSpeed {
		get {
			return originTopSpeed_ + currentNitroSpeed;
		}
	}

    /// <summary>
    /// Counts a lap only when at least pathNodes.Length - 1 distinct points have been collected
    /// since the last count. With 10 path nodes, 9 points are needed. addLap may be negative, but
    /// curLap never goes below 0. Only the player car resets the obstacle cars, and outside
    /// Elimination matches it updates the lap display and ends the game once curLap reaches the
    /// match lap count. Calls made before the tween's completion handler clears lapUpdating are
    /// ignored.
    /// </summary>
    public void updateLap (int addLap)
    {
        if (lapUpdating)
			return;
        lapUpdating = true;
		Go.to (curLapDetectList, 0.1f, new GoTweenConfig ())
			.setOnCompleteHandler ((c) => {
				lapUpdating = false;
			});
        // Only a full set of points counts as a lap. A short list leaves both the list and curLap
        // unchanged.
        if (curLapDetectList.Count >= roadSystem.pathNodes.Length - 1)
        {
            curLap += addLap;
            if (curLap < 0)
            {
                curLap = 0;
            }
            curLapDetectList.Clear ();
            if (!isAI)
            {
                RaceScene.instance.resetAllObstacleCar ();
				if (XGlobal.instance.curCfgMatch.type != MatchType.Elimination) {
					GameUI.instance.updateLap (curLap);
					if (curLap >= XGlobal.instance.curCfgMatch.lap) {
						GameUI.instance.gameOver ();
					}
				}
            }
        }
    }
    /// <summary>
    /// Undoes the freeze that init schedules: physics on, automatic gas on and the component
    /// enabled. It then clears flashing and distances, starts in Run, and enables rank updates
    /// after the start delay. AI cars fire Step1 nitro after a random 0.5 to 3 s. aiCar is read
    /// without a null check here, so player cars are expected to carry an XAICar too.
    /// </summary>
    public void readyGo ()
    {
        rigid.isKinematic = false;
        autoGas = true;
        enabled = true;
        initState ();
		SetState (XCarController.CarState.Run);
        StartCoroutine (DelayInvoke.start (() => {
            showRankDelay = 0f;
        }, showRankDelay));
		if (isAI) {
            StartCoroutine (DelayInvoke.start (() => {
                setNitroState (XCarController.NosState.Step1);
            }, Random.Range (0.5f, 3f)));
		}
		if (!aiCar.obstacleAI) {
			firstStartSmokeTime = 2f;
			StartCoroutine (showStartSmoke ());
		}
    }
	/// <summary>
	/// Keeps the wheel smoke playing for the 2 s set by readyGo, one fixed step per iteration. At a
	/// 0.02 s step that is 100 iterations.
	/// </summary>
	private IEnumerator showStartSmoke() {
		while (firstStartSmokeTime > 0f) {
			firstStartSmokeTime -= Time.fixedDeltaTime;
			showSmokeFx ();
			yield return new WaitForFixedUpdate ();
		}
    }
    /// <summary>
    /// Applies only to the player car, and only when it is not eliminated, the start delay is over,
    /// and the index has changed. The UI always gets the new index, but a voice line plays only
    /// when the index drops. A roll from 0 to 99 picks one of four clips, one for each band of 25.
    /// </summary>
    public void updateRankIdx (int idx)
    {
        if (!eliminated && !isAI && showRankDelay < 0.05f && rankIdx != idx)
        {
            GameUI.instance.updateRankIdx (idx);
            if (idx < rankIdx)
            {
                string s = string.Empty;
                int r = Random.Range (0, 100);
                if (r < 25)
                {
                    s = XGlobal.GameSound.voice_bite_me.ToString ();
                }
                else if (r < 50)
                {
                    s = XGlobal.GameSound.voice_get_away_from_me.ToString ();
                }
                else if (r < 75)
                {
                    s = XGlobal.GameSound.voice_no_way.ToString ();
                }
                else
                {
                    s = XGlobal.GameSound.voice_wipe_out.ToString ();
                }
                AudioPlayer.instance.playSound (s);
            }

            rankIdx = idx;
        }
    }

    /// <summary>
    /// Duplicates within the current lap are ignored, so each index counts once toward the lap
    /// threshold in updateLap.
    /// </summary>
    public void addDetectedPoint (int idx)
    {
        if (!curLapDetectList.Contains (idx))
        {
            curLapDetectList.Add (idx);
            totalLapDetectList.Add (idx);
        }
    }
    /// <summary>
    /// Removes the index from the total list only if it was in the current lap's list. List.Remove
    /// takes out only the first match.
    /// </summary>
    public void removeDetectedPoint (int idx)
    {
        if (curLapDetectList.Remove (idx))
        {
            totalLapDetectList.Remove (idx);
        }
    }

	/// <summary>
	/// Handles the first contact with two kinds of object, road sides (by tag) and vehicles (by
	/// layer), and then applies a shared response: spin damping, an impact effect and a
	/// rate-limited voice line. rigid is assigned in Start, so contacts that happen before Start
	/// has run are skipped.
	/// </summary>
	void OnCollisionEnter (Collision colInfo) {
		if (rigid == null) {
			return;
		}
		bool hit = false;

        if (colInfo.gameObject.CompareTag ("RoadSide"))
        {
            // Negating the contact normal gives a vector pointing into the wall. Its angle to the
            // heading is 0 for a head-on hit and 90 when the car runs along the wall.
            Vector3 normal = -colInfo.contacts [0].normal;
            float angle = Vector3.Angle (normal, trans.forward);
            // Only glancing hits are deflected: more than 25 degrees from head-on at up to 200
            // km/h, or more than 35 degrees at 200 km/h and above. Near head-on hits skip this
            // block.
            if ((currentSpeedKPH <= 200f && angle > 25f) || (currentSpeedKPH >= 200f  && angle > 35f))
            {
                // The wall tangent. The car yaws 5% of the way toward whichever tangent direction,
                // forward or back, is closer to its heading.
                Vector3 tangent = Vector3.Cross (normal, Vector3.up);
                float angle1 = Vector3.Angle (tangent, trans.forward);
                float angle2 = Vector3.Angle (-tangent, trans.forward);
                if (angle1 < angle2)
                {
                    trans.Rotate (Vector3.up, -angle1 * 0.05f, Space.World);
                }
                else
                {
                    trans.Rotate (Vector3.up, angle2 * 0.05f, Space.World);
                }
                runningForward = trans.forward;
                // The speed kept scales with the sine of the hit angle. At 60 degrees and 50 m/s
                // that is 43.3 m/s, and the player then drops to 39 m/s.
                Vector3 fv = runningForward * currentSpeed * Mathf.Sin (angle * Mathf.Deg2Rad);
                if (!isAI) {
                    fv *= 0.9f;
                    // 限制碰撞竖直角度，否则会容易翻车。
                    Vector3 limit = trans.eulerAngles;
                    // Mathf.DeltaAngle(x, -2) is negative when the pitch is above -2 degrees. For
                    // example, x = 5 gives -7, so the pitch is set to -2, while x = -10 gives 8
                    // and is left alone.
                    var check = Mathf.DeltaAngle (limit.x, -2f);
                    if (check < 0f) {
                        limit.x = -2f;
                        trans.eulerAngles = limit;
                    }
                }
                // Upward motion after the hit is swapped for a small downward speed so the car
                // stays pressed to the road.
                if (fv.y >= 0f) {
                    fv.y = -0.5f;
                }
                rigid.velocity = fv;
            }
            if (!isAI) {
                safeDriveTime = 0f;
				if (impactSound != null) {
					impactSound.Play ();
				}
                if (!GameUI.levelComplete)
                {
                    GameUI.instance.reduceMaintainNum += 0.1f;
                }
            }
            if (state == CarState.Drift) {
                SetState (CarState.DriftOver);
                driftOverAngle = carAngle;
            }
            hit = true;
        }
        else if (colInfo.gameObject.layer == carNormalLayer)
        {
            // Adds the relative velocity of the contact to this car's velocity, then pushes any
            // upward component down by 0.5.
            Vector3 fv = rigid.velocity + colInfo.relativeVelocity;
            if (fv.y >= 0f) {
                fv.y -= 0.5f;
            }
            rigid.velocity = fv;
            XCarController car = colInfo.transform.GetComponent<XCarController> ();
            if (car == null && colInfo.transform.parent != null) {
                car = colInfo.transform.parent.GetComponent<XCarController> ();
            }
            if (car != null)
            {
                // At least 10 is taken off or added. In this car's local space, another car more
                // than 1 m ahead slows this car and one more than 1 m behind speeds it up. Cars
                // side by side within 1 m leave currentSpeed unchanged.
                float rlv = colInfo.relativeVelocity.magnitude;
                if (rlv < 10f)
                    rlv = 10f;
                Vector3 pos = trans.InverseTransformPoint (car.trans.position);
                if (pos.z > 1)
                {
                    currentSpeed -= rlv;
                }
                else if (pos.z < -1)
                {
                    currentSpeed += rlv;
                }

                // Hitting an obstacle car keeps 70% of the speed for an AI car and only 10% for
                // the player.
                if (car.aiCar.obstacleAI) {
                    if (isAI) {
                        currentSpeed *= 0.7f;
                        rigid.velocity *= 0.7f;
                    } else {
                        currentSpeed *= 0.1f;
                        rigid.velocity *= 0.1f;
                    }
                }
            }

            if (state == CarState.Drift) {
                SetState (CarState.DriftOver);
                driftOverAngle = carAngle;
            }
            if (isAI) {
				// On obstacle
				if (aiCar.obstacleAI) {
					flashCar (true);
                    if (car != null)
                    {
                        if (car.isAI)
                        {
                            car.currentSpeed *= 0.7f;
                            car.rigid.velocity *= 0.7f;
                        }
                        else
                        {
                            car.currentSpeed *= 0.1f;
                            car.rigid.velocity *= 0.1f;
                        }
                    }
                    StartCoroutine(DelayInvoke.start(() =>
                    {
						aiCar.resetObstacleCar(false);
                    }, 1.5f));
				}
			} else {
                safeDriveTime = 0f;
				if (impactSound != null) {
					impactSound.Play ();
				}
                // The maintenance penalty grows by 0.1 per player impact until the level is
                // complete.
                if (!GameUI.levelComplete)
                {
                    GameUI.instance.reduceMaintainNum += 0.1f;
                }

                XCarCamera.instance.shakeCam (new Vector3 (0.1f, 0.1f, 0), 0.2f);
			}
            hit = true;
        }
        if (hit) {
            // Every handled hit cuts spin to 10% and spawns an impact effect at the first contact
            // point, facing along the relative velocity.
            rigid.angularVelocity *= 0.1f;
            GameObject f = Instantiate (XGamePrefabs.instance.fxImpact);
            f.transform.position = colInfo.contacts [0].point;
			f.transform.forward = colInfo.relativeVelocity.normalized;
            if (!isAI && !collisionSoundPlaying)
            {
                collisionSoundPlaying = true;
                StartCoroutine(DelayInvoke.start(() =>
                {
                    collisionSoundPlaying = false;
                }, 5f));
                string s = string.Empty;
                int r = Random.Range(0, 100);
                if (r < 25)
                {
                    s = XGlobal.GameSound.voice_no_good.ToString();
                }
                else if (r < 50)
                {
                    s = XGlobal.GameSound.voice_uoh.ToString();
                }
                else if (r < 75)
                {
                    s = XGlobal.GameSound.voice_oh_man.ToString();
                }
                else
                {
                    s = XGlobal.GameSound.voice_wipe_out.ToString();
                }
                AudioPlayer.instance.playSound(s);
            }
        }
    }
	 
	/// <summary>
	/// Runs on every physics step while a contact lasts. Against road sides it keeps steering the
	/// car along the wall and detects being stuck. Against vehicles it only presses the car down
	/// and damps spin.
	/// </summary>
	void OnCollisionStay (Collision colInfo) {
		if (rigid == null) {
			return;
		}
        if (colInfo.gameObject.CompareTag ("RoadSide")) {
			if (!isAI) {
				safeDriveTime = 0f;
			}
            // A contact point on the car's right (local x > 0) scales down the right steering
            // input, so steering into the wall fades to 10% on each step of contact.
            Vector3 touchPoint = trans.InverseTransformPoint (colInfo.contacts[0].point);
            if (touchPoint.x > 0f)
            {
                if (inputSteerR != null)
                    inputSteerR.inputValue *= 0.1f;
            }
            else
            {
                if (inputSteerL != null)
                    inputSteerL.inputValue *= 0.1f;
            }

            // The same 5% yaw toward the nearer wall tangent as on entry. The whole velocity is
            // then turned along the new heading with its magnitude kept.
            Vector3 tangent = Vector3.Cross (-colInfo.contacts[0].normal, Vector3.up);
            float angle1 = Vector3.Angle (tangent, trans.forward);
            float angle2 = Vector3.Angle (-tangent, trans.forward);
            if (angle1 < angle2)
            {
                trans.Rotate (Vector3.up, -angle1 * 0.05f, Space.World);
            }
            else
            {
                trans.Rotate (Vector3.up, angle2 * 0.05f, Space.World);
            }
            runningForward = trans.forward;
            rigid.velocity = runningForward * rigid.velocity.magnitude;
			if (!isAI) {
				// 限制碰撞竖直角度，否则会容易翻车。
				Vector3 limit = trans.eulerAngles;
				var check = Mathf.DeltaAngle (limit.x, -2f);
				if (check < 0f) {
					limit.x = -2f;
					trans.eulerAngles = limit;
				}
			}
            // Upward velocity is replaced with -1 and all spin is removed, so scraping a wall
            // cannot lift or flip the car.
            resetRigidVelocityY ();
            rigid.angularVelocity = Vector3.zero;
            // A squared relative speed under 50 (about 7.07 m/s) counts as stuck and cancels any
            // boost. One faster step resets the count, and 30 stuck steps in a row call resetCar.
            if (colInfo.relativeVelocity.sqrMagnitude < 50f)
            {
                stayHitRoadSideCount += 1;
                if (nitroAccelerating)
                {
                    setNitroState(NosState.None);
                    if (nitroStopSound != null && !isAI)
                    {
                        nitroStopSound.Play();
                    }
                }
            }
            else
            {
                stayHitRoadSideCount = 0;
            }
            if (stayHitRoadSideCount >= 30)
            {
                stayHitRoadSideCount = 0;
                resetCar();
                if (!isAI)
                {
                    Debug.Log("blockCount > 30, ResetCar");
                }
            }
        } else if (colInfo.gameObject.layer == carNormalLayer) {
			if (!isAI) {
				safeDriveTime = 0f;
			}
			resetRigidVelocityY ();
            rigid.angularVelocity *= 0.1f;
		}
    }

    /// <summary>
    /// Ending any contact outside a drift returns the car to Run and stops all spin. This also
    /// takes Empty or Reverse to Run, although Driving may set Empty again on the next step when
    /// gas is manual and zero.
    /// </summary>
    void OnCollisionExit (Collision colInfo) {
        if (state != CarState.Drift && state != CarState.DriftOver)
        {
            SetState (CarState.Run);
            rigid.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Removes yaw spin. When the yaw rate is above 1.2 rad/s, the car also coasts in Empty for 0.5
    /// s before Run.
    /// </summary>
    private IEnumerator CoAfterCollision (Collision co) {
        Debug.Log ("CoAfterCollision");
        if (Mathf.Abs (rigid.angularVelocity.y) > 1.2f) {
            rigid.angularVelocity = new Vector3 (rigid.angularVelocity.x, 0f, rigid.angularVelocity.z);
            SetState (CarState.Empty);
            yield return new WaitForSeconds (0.5f);
            SetState (CarState.Run);
        }
        rigid.angularVelocity = new Vector3 (rigid.angularVelocity.x, 0f, rigid.angularVelocity.z);
    }

    /// <summary>
    /// Renderers are collected before the car effect is instantiated, so the nitro pickup effects
    /// are not among the renderers that flashing hides. Every child of the effect starts inactive,
    /// and addNitro shows the blue and yellow ones briefly.
    /// </summary>
    void Awake () {
		trans = transform;
        checkRenders (trans);
        carNormalLayer = LayerMask.NameToLayer ("Vehicle");

        Transform effTrans = XUtils.Tools.Instantiate (Resources.Load<GameObject> ("CarEffect"), frontRotateCenter, Vector3.zero).transform;
        blueNitroEf = effTrans.Find ("NitroBlue").gameObject;
        yellowNitroEf = effTrans.Find ("NitroYellow").gameObject;
        for (int i = effTrans.childCount - 1; i >= 0; i--) {
            effTrans.GetChild(i).gameObject.SetActive (false);
        }
    }
    /// <summary>
    /// rigid is first assigned here, which is why the collision handlers check it for null.
    /// CalcWheelData must run before the smoke emitters are placed because they sit one wheel
    /// radius below each suspension. init runs last because it uses rigid, aiCar and the
    /// suspensions.
    /// </summary>
    void Start () {
        if (roadSystem == null)
        {
            roadSystem = XRoadSystem.instance;
        }

        // Only the player car gets the scene's first cubemap on body and glass. AI cars have it
        // cleared.
        if (isAI) {
            bodyRenderer.material.SetTexture ("_Cube", null);
            glassRenderer.material.SetTexture ("_Cube", null);
        } else {
            bodyRenderer.material.SetTexture ("_Cube", RaceScene.instance.cubemaps [0]);
            glassRenderer.material.SetTexture ("_Cube", RaceScene.instance.cubemaps [0]);
        }

        GameObject bottomProjector = Instantiate (XGamePrefabs.instance.projector);
		bottomProjector.transform.parent = trans;
        // A ground projector is placed above the centre of mass, looking straight down.
        bottomProjector.transform.localPosition = COM.localPosition + new Vector3 (0, 3.5f, -0.2f);
        bottomProjector.transform.localRotation = Quaternion.Euler (90, 0, 0);

		rigid = GetComponent<Rigidbody>();
        rigid.centerOfMass = COM.localPosition;
        wheelBase = Vector3.Distance (frontRotateCenter.position, backRotateCenter.position);

        steerAngleMaxLimit = maxSteerAngle;
        originTopSpeed_ = topSpeedKPH * 0.2777778f;
        runningForward = trans.forward;

        CalcWheelData ();

        engineSound = AudioPlayer.instance.createSoundSource (trans, 5f, 0f, engineClip, true);
        skidSound = AudioPlayer.instance.createSoundSource (trans, 5f, 0f, skidClip, true, false);
        impactSound = AudioPlayer.instance.createSoundSource (trans, 5f, 1f, impactClip, false, false);
        jet1Sound = AudioPlayer.instance.createSoundSource (trans, 5f, 1f, jet1Clip, false, false);
        jet2Sound = AudioPlayer.instance.createSoundSource (trans, 5f, 1f, jet2Clip, false, false);
        touchGroundSound = AudioPlayer.instance.createSoundSource (trans, 5f, 1f, touchGroundClip, false, false);
        nitroStopSound = AudioPlayer.instance.createSoundSource (trans, 5f, 1f, jetStopClip, false, false);
		aiCar = GetComponent<XAICar> ();

        GameObject fxGo = Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionFL.transform, Vector3.up * -wheelRadius);
        fxDriftFL = fxGo.GetComponent<ParticleSystem> ();
        fxGo = Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionFR.transform, Vector3.up * -wheelRadius);
        fxDriftFR = fxGo.GetComponent<ParticleSystem> ();
        fxGo = Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionRL.transform, Vector3.up * -wheelRadius);
        fxDriftRL = fxGo.GetComponent<ParticleSystem> ();
        fxGo = Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionRR.transform, Vector3.up * -wheelRadius);
        fxDriftRR = fxGo.GetComponent<ParticleSystem> ();
   
		init ();
    }

    /// <summary>
    /// Visuals and timers run each frame and are skipped while paused. The wheels spin by 360 times
    /// distance over perimeter. At 30 m/s with a 0.016 s frame and a 2.2 m perimeter, that is 0.48
    /// m, about 78.5 degrees. Wheel spin uses the speed of the last physics step.
    /// </summary>
    void Update () {
		if (GameUI.gamePause) {
			return;
		}
		// Rotation visual
		float moveSpeed = 360 * (currentSpeed * Time.deltaTime / wheelPerimeter);
        wheelFL.Rotate (moveSpeed, 0, 0, Space.Self);
        wheelFR.Rotate (moveSpeed, 0, 0, Space.Self);
        wheelRL.Rotate (moveSpeed, 0, 0, Space.Self);
        wheelRR.Rotate (moveSpeed, 0, 0, Space.Self);

		// Left Right visual
		float thisY = trans.eulerAngles.y;
		// During a drift the front wheels are yawed by the negative gap between heading and travel
		// direction, so they point along the path rather than at the steering angle.
		float runningY = Quaternion.LookRotation (runningForward).eulerAngles.y;
		float deltaAngle = Mathf.DeltaAngle (runningY, thisY);
        float steerA = steerAngle;
        if (state == CarState.Drift || state == CarState.DriftOver) {
            steerA = -deltaAngle;
        }
        wheelFL.localEulerAngles = new Vector3 (wheelFL.localEulerAngles.x, steerA - wheelFL.localEulerAngles.z, wheelFL.localEulerAngles.z);
        wheelFR.localEulerAngles = new Vector3 (wheelFR.localEulerAngles.x, steerA - wheelFR.localEulerAngles.z, wheelFR.localEulerAngles.z);

		// Race time runs until elimination in Elimination matches, until level completion in
		// guided play, and otherwise until the lap count is reached.
		if (XGlobal.instance.curCfgMatch.type == MatchType.Elimination) {
			if (!eliminated) {
                totalRunTime += Time.deltaTime;
			}
		} else {
			if (LocalDB.hasForceGuide) {
				if (!GameUI.levelComplete) {
					totalRunTime += Time.deltaTime;
				}
			} else {
				if (curLap < XGlobal.instance.curCfgMatch.lap) {
					totalRunTime += Time.deltaTime;
				}
			}
		}

        if (flFlashing)
        {
            flashFrontLight ();
        }
        if (!isAI) {
            // The speed-lines effect for the player is on only above 200 km/h.
            if (currentSpeedKPH > 200f) {
                if (!fastSpeedFx.activeSelf) {
                    fastSpeedFx.SetActive (true);
                }
            } else {
                if (fastSpeedFx.activeSelf) {
                    fastSpeedFx.SetActive (false);
                }
            }
        }
    }

    /// <summary>
    /// The order of steps matters. Speed comes from the velocity magnitude and is negated in
    /// Reverse. The pivot and car angle are refreshed before Steering and CheckDrift read them.
    /// CheckDrift runs before braking is read for this step, so it sees the previous step's value
    /// and starts a drift only on the first step the brake is held while steering. Driving then
    /// uses the accExtend that Steering produced.
    /// </summary>
    void FixedUpdate () {
		if (GameUI.gamePause || !GameUI.isReady) {
			return;
		}
        accExtend = 0f;
        currentSpeed = rigid.velocity.magnitude;
        if (state == XCarController.CarState.Reverse)
        {
            // Reverse speed is capped at -20 m/s (72 km/h) here. Driving also applies its own cap
            // of a fifth of top speed.
            currentSpeed = -currentSpeed;
            if (currentSpeed < -20f)
            {
                currentSpeed = -20f;
            }
        }

        currentSpeedKPH = currentSpeed * 3.6f;
        if (state == CarState.Run || state == CarState.Empty) {
            runningForward = trans.forward;
        }
        UpdateRotCenter ();
        carAngle = CalcCarAngle ();
        carAngleABS = Mathf.Abs (carAngle);

        Steering ();
        CheckDrift ();

        if (inputBrake != null) {
            brakeValue = inputBrake.inputValue;
        }
        braking = inputBrake && inputBrake.pressed;
        // Braking always cancels an active boost.
        if (braking)
        {
            setNitroState(NosState.None);
        }

        Driving ();
        Sound ();
        Lighting ();
        Fx ();
        CheckException ();
		
    }

    /// <summary>
    /// Unsubscribing before subscribing keeps exactly one handler attached, however many times this
    /// is called.
    /// </summary>
    public void resetInputNitro()
    {
        if (inputNitro != null)
        {
            inputNitro.OnPressDown -= inputNitroPressed;
            inputNitro.OnPressDown += inputNitroPressed;
        }
    }

	/// <summary>
	/// Sets the car up for its idle period before the start. The nitro speed cap is converted from
	/// km/h, so 20 km/h becomes 5.56 m/s. Nitro starts at 30, and 2 s later the car is frozen:
	/// velocity zeroed, kinematic, gas off and the component disabled until readyGo. The marker in
	/// the MapCarPoint child is hidden for obstacle cars and otherwise colored, with its local
	/// height set to 100 for AI cars and 150 for the player. AI cars get a tenth of the mass.
	/// </summary>
	private void init () {
        originNitroAddMaxSpeed = nitroAddMaxSpeed * 0.2777778f;
        // force = true makes the None branch flash the exhaust and hide both acceleration effects
        // even though no boost was running.
        setNitroState(NosState.None, true);
		totalNitro = 100f * 0.3f;
		GameUI.instance.updateNitroBar (totalNitro);

        initState ();

        StartCoroutine(DelayInvoke.start(() => {
			rigid.velocity = Vector3.zero;
			rigid.angularVelocity = Vector3.zero;
			rigid.isKinematic = true;
			autoGas = false;
			enabled = false;
        }, 2f));
		nightLightL.gameObject.SetActive (nightLightOn);
		nightLightR.gameObject.SetActive (nightLightOn);
		frontLightL.gameObject.SetActive (false);
		frontLightR.gameObject.SetActive (false);
		// MapCarPoint
		Transform mapCarPos = trans.Find ("MapCarPoint");
		if (mapCarPos != null) {
			Vector3 pos = mapCarPos.localPosition;
			Material mat = mapCarPos.GetComponent<MeshRenderer> ().material;
			if (isAI) {
				if (aiCar.obstacleAI) {
					mapCarPos.gameObject.SetActive (false);
				} else {
					mapCarPos.gameObject.SetActive (true);
					mat.color = XGlobal.XReadOnly.RACER_MAP_COLOR;
				}
				pos.y = 100f;
			} else {
				mapCarPos.gameObject.SetActive (true);
				mat.color = XGlobal.XReadOnly.PLAYER_MAP_COLOR;
				pos.y = 150f;
			}
			mapCarPos.localPosition = pos;
		}

        if (isAI) {
            rigid.mass *= 0.1f;
        }
        suspensionFL.init (isAI);
        suspensionFR.init (isAI);
        suspensionRL.init (isAI);
        suspensionRR.init (isAI);

        if (fastSpeedFx != null) {
            fastSpeedFx.SetActive (false);
        }
    }

	/// <summary>
	/// Drifts pivot around the midpoint of the wheelbase so the car spins about its middle.
	/// Otherwise the car pivots on the rear axle, so steering swings the nose.
	/// </summary>
	private void UpdateRotCenter () {
        if (state == CarState.Drift) {
            steerRotCenter = Vector3.Lerp (backRotateCenter.position, frontRotateCenter.position, 0.5f);
        } else if (state == CarState.DriftOver) {
            steerRotCenter = Vector3.Lerp (backRotateCenter.position, frontRotateCenter.position, 0.5f);
        } else {
            steerRotCenter = backRotateCenter.position;
        }
    }
	
	/// <summary>
	/// FromToRotation gives an angle from 0 to 180 degrees. The sign comes from the y of the
	/// rotation axis, so clockwise yaw from above is positive.
	/// </summary>
	private float CalcCarAngle () {
		Quaternion q = Quaternion.FromToRotation (runningForward, trans.forward);
		float angle;
		Vector3 axis;
		q.ToAngleAxis (out angle, out axis);
		return axis.y > 0 ? angle : -angle;
	}

    /// <summary>
    /// Takes the radius from the half-height of the rear-left wheel mesh bounds. A 0.35 m radius
    /// gives a 2.2 m perimeter.
    /// </summary>
    private void CalcWheelData () {
        wheelRadius = wheelRL.GetComponent<MeshRenderer> ().bounds.extents.y;
        wheelPerimeter = wheelRadius * 2 * Mathf.PI;
    }
	
	/// <summary>
	/// steerValue is right input minus left input. Inside the dead zone it returns early and leaves
	/// steerAngle, steerAngleSpeed and accExtend as they were. Otherwise the allowed angle shrinks
	/// with the speed ratio through steerLimitCurve. The turn rate in degrees per second is 360·v /
	/// (2πr), with r = wheelBase / sin(angle). For a 2.5 m wheelbase at 10 degrees, r is 14.4 m,
	/// and at 20 m/s the rate is 79.6 degrees per second, or 1.59 degrees per 0.02 s step.
	/// </summary>
	private void Steering () {
		if (inputSteerR != null) {
			steerValue = inputSteerR.inputValue;
		}
		if (inputSteerL != null) {
			steerValue -= inputSteerL.inputValue;
		}
		if (steerValue < 0.00001f && steerValue > -0.00001f) {
			steerDirection = SteerDirection.None;
			steering = false;
			return;
		}
		steerDirection = (steerValue > 0) ? SteerDirection.Right : SteerDirection.Left;
		steering = true;
        steerAngleMaxLimit = maxSteerAngle * steerLimitCurve.Evaluate (currentSpeed / topSpeed);
		steerAngle = steerAngleMaxLimit * steerValue;
		float radius = CalcSteerRadius ();
		steerAngleSpeed = 360 * currentSpeed / (2 * Mathf.PI * radius);
		
		float angle = steerAngleSpeed * Time.fixedDeltaTime;
		// Running and reversing rotate the body about the pivot, and the travel direction follows.
		// A negative reverse speed flips the turn the way a real car's does.
		if (state == CarState.Run || state == CarState.Empty) {
            trans.RotateAround (steerRotCenter, trans.up, angle);
            runningForward = trans.forward;
		} else if (state == CarState.Reverse) {
			trans.RotateAround (steerRotCenter, trans.up, angle);
			runningForward = trans.forward;
        } else if (state == CarState.Drift) {
            Quaternion q = Quaternion.AngleAxis (angle * 1.1f, trans.up);
            runningForward = q * runningForward;
        } else if (state == CarState.DriftOver) {
            Quaternion q = Quaternion.AngleAxis (angle * 1.1f, trans.up);
            runningForward = q * runningForward;
        }

        // Cornering drag. With an acceleration of 10, a steering angle of 10 degrees and
        // curMaxAcceleration of 15, it subtracts 4.92 + 1.5 = 6.42 from accExtend.
        accExtend -= currentAcceleration * 0.5f * Mathf.Cos (steerAngle * Mathf.Deg2Rad) + curMaxAcceleration * 0.1f;
	}
	
	/// <summary>
	/// Chooses currentAcceleration for the state, applies nitro, integrates one step into vel,
	/// switches between Run and Reverse on the sign of vel, and writes the velocity along
	/// runningForward. Physics keeps control of the vertical speed.
	/// </summary>
	private void Driving () {
        if (gearing) {
			return;
		}
		// While flashing, renderers toggle every 0.15 s until the 2 s timer runs out.
		if (flashing) {
			flashTime -= Time.fixedDeltaTime;
			if (flashTime < 0) {
				flashCar (false);
			} else {
				flashInterval -= Time.fixedDeltaTime;
				if (flashInterval < 0) {
					flashInterval = 0.15f;
					updateRenderState (!carAllRenders [0].enabled);
				}
			}
		}
		
		// With manual gas, zero gas coasts in Empty, and any gas takes Empty back to Run.
		if (!autoGas) {
			if (inputGas == null || inputGas.inputValue == 0) {
				SetState (CarState.Empty);
			} else if (inputGas != null && inputGas.inputValue > 0.0001f && state == CarState.Empty) {
				SetState (CarState.Run);
			}
		}
        
        if (state == CarState.Empty || floating) {
            if (braking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                currentAcceleration = emptyAcceleration;
                // Coasting speeds within ±1 m/s snap to 0 so the car does not creep.
                if (currentSpeed < 1 && currentSpeed > -1) {
                    currentAcceleration = 0;
                    currentSpeed = 0;
                }
            }
			Vector3 euler = trans.localEulerAngles;
			// Beyond 15 degrees of tilt the last good pitch is restored. Roll is always flattened.
			if (Vector3.Angle (trans.up, Vector3.up) > 15f) {
				euler.x = lastFloatingEulerX;
			} else {
				lastFloatingEulerX = euler.x;
			}
			euler.z = 0;
			trans.localEulerAngles = euler;
        } else if (state == CarState.Run) {
            if (braking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                if (currentSpeed >= topSpeed) {
                    currentSpeed = topSpeed;
                    currentAcceleration = 0;
                } else {
                    // Torque falls off along torqueCurve with speed ratio. At 41.7 of 83.3 m/s the
                    // curve is sampled at 0.5. With manual gas the result is scaled by the gas
                    // input.
                    currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                }
                currentAcceleration += accExtend;
                if (!autoGas) {
                    currentAcceleration *= (inputGas == null) ? 0f : inputGas.inputValue;
                }
            }
        } else if (state == CarState.DriftOver) {
            if (braking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                currentAcceleration += accExtend;
                if (currentAcceleration > 0) {
                    // Positive drive is scaled by the cosine of the drift angle while unwinding.
                    // At 30 degrees that is 0.866.
                    currentAcceleration *= Mathf.Cos (carAngleABS * Mathf.Deg2Rad);
                }
            }
        } else if (state == CarState.Drift) {
            if (braking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                // Until the angle passes 90% of its maximum the drift keeps driving. Beyond that
                // it uses nitroAcc plus driftAcceleration, -7 by default, so a held drift slows
                // down unless boosted.
                if (!driftInMaxAngle) {
                    if (currentSpeed < topSpeed) {
                        currentAcceleration = nitroAcc + curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                    }
                    currentAcceleration += accExtend;
                    if (!autoGas) {
                        currentAcceleration *= (inputGas == null) ? 0f : inputGas.inputValue;
                    }
                } else {
                    currentAcceleration = nitroAcc + driftAcceleration;
                }
            }
            if (currentSpeed >= topSpeed) {
                currentSpeed = topSpeed;
                currentAcceleration = 0;
            }
        } else if (state == CarState.Reverse) {
            // Reverse is capped at a fifth of top speed: 16.7 m/s at 83.3 m/s. Braking drives the
            // car further backwards, while no brake gives positive acceleration that brings it
            // back toward forward motion.
            float reverseSpeed = topSpeed / 5f;
            if (currentSpeed <= -reverseSpeed) {
                currentSpeed = -reverseSpeed;
                currentAcceleration = 0;
            } else if (braking) {
                currentAcceleration = -curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
            } else {
                currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
            }
			currentAcceleration += accExtend;
            if (!autoGas) {
                currentAcceleration *= (inputGas == null) ? 0f : inputGas.inputValue;
            }
        }               
        // Nitro is updated after the state's acceleration is chosen, so changes to
        // curMaxAcceleration take effect on the next step.
        checkNitroAcc ();

        var vel = currentSpeed + currentAcceleration * Time.fixedDeltaTime;
        if (vel < 0) {
            SetState (CarState.Reverse);
            stayHitObstacleCount = 0;
        } else {
            
            // More than 100 steps in a row with a next speed under 0.5 m/s, about 2 s at a 0.02 s
            // step, calls resetCar.
            if (vel < 0.5f)
            {
                stayHitObstacleCount += 1;
                if (stayHitObstacleCount > 100)
                {
                    stayHitObstacleCount = 0;
                    resetCar();
                }
            }
            else
            {
                stayHitObstacleCount = 0;
            }

            if (vel >= 0 && state == CarState.Reverse) {
                SetState (CarState.Run);
            }
        }
        
        Vector3 fv = runningForward;
        // When coasting, the flattened direction and the horizontal speed are used. Airborne
        // coasting triples the slowdown, so -3 becomes -9.
        if (state == CarState.Empty) {
            fv.y = 0f;
            fv.Normalize ();
            Vector3 velocityTemp = rigid.velocity;
            velocityTemp.y = 0f;
			if (floating) {
				currentAcceleration *= 3f;
			}
			vel = velocityTemp.magnitude + currentAcceleration * Time.fixedDeltaTime;
        }
        Vector3 finalVel = fv * vel;
		float finalVelY = rigid.velocity.y;
		// Falls are capped at 15 m/s downward.
		if (finalVelY < -15f) {
			finalVelY = -15f;
		}
        rigid.velocity = new Vector3 (finalVel.x, finalVelY, finalVel.z);

        // Every 20 s of contact-free player driving adds 20 nitro.
        if (!isAI) {
            safeDriveTime += Time.fixedDeltaTime;
            if (safeDriveTime > 20f) {
                safeDriveTime = 0f;
                GameUI.instance.safeDriveCount += 1;
				GameUI.instance.resetTip(GameUI.TipType.SafeDrive);
				addNitro (20f, Item.ItemType.None);
            }
        }
    }
    
	/// <summary>
	/// Rotates the body to an absolute car angle, but only in the drift's direction. In a right
	/// drift at 32 degrees with a target of 30, the -2 degree correction is skipped.
	/// </summary>
	private void SetCarAngular (float angular) {
        float deltaAngle = angular - carAngle;
        if ((driftDirection == SteerDirection.Left && deltaAngle > 0) || (driftDirection == SteerDirection.Right && deltaAngle < 0)) {
            return;
        }
        
        trans.RotateAround(steerRotCenter, trans.up, deltaAngle);
    }

    /// <summary>
    /// Applies a yaw step only if its sign matches the drift direction: negative for Left, positive
    /// for Right.
    /// </summary>
    private void OffsetCarAngular (float deltaAngle) {
        if ((driftDirection == SteerDirection.Left && deltaAngle > 0) || (driftDirection == SteerDirection.Right && deltaAngle < 0)) {
            return;
        }
        
        trans.RotateAround(steerRotCenter, trans.up, deltaAngle);
    }
	
	/// <summary>
	/// Picks the target angle and direction from the steering sign. It records the start position
	/// so drift distance begins at zero movement. The skid sound's volume follows the current
	/// angle, which is close to 0 on entry. curDriftDis carries over only when the drift comes
	/// straight from DriftOver.
	/// </summary>
	private void InitialDrift (CarState lastSt) {
		driftCarAngleEnd = driftCarAngleMax;
		if (steerValue < 0) {
			driftCarAngleEnd = -driftCarAngleEnd;
		}
        driftDirection = (steerValue < 0) ? SteerDirection.Left : SteerDirection.Right;
		driftInMaxAngle = false;
        lastDriftPos = trans.position;
		if (skidSound != null && !isAI) {
			skidSound.Play ();
			float volPercent = Mathf.Lerp (0f, 1f, carAngleABS / driftCarAngleMax);
			float vol = volPercent * LocalDB.soundVolume;
			skidSound.volume = vol;
		}
		if (!isAI) {
			GameUI.instance.resetTip (GameUI.TipType.DriftDis);
		}
        if (lastSt != CarState.DriftOver)
        {
            curDriftDis = 0f;
        }
    }
	
	/// <summary>
	/// Drives the drift states. From Run, a drift begins when steering meets a fresh brake press.
	/// In Drift the body yaws toward its target, nitro builds from distance, and the drift ends in
	/// DriftOver when steering releases or reverses or speed falls below driftMinSpeed. In
	/// DriftOver the angle winds down, or a counter-steer past the redrift threshold starts a new
	/// drift the other way.
	/// </summary>
	private void CheckDrift () {
		if (state == CarState.Run) {
			if (steering && !braking && inputBrake && inputBrake.pressed) {
				SetState (CarState.Drift);
			}
		} else if (state == CarState.Drift) {
            updateDriftDis ();
			if (!isAI) {
				GameUI.instance.updateDriftDis (curDriftDis);
				GameUI.instance.updateNitroBar (totalNitro);
			}
            if (totalNitro > 100f)
            {
                totalNitro = 100f;
            }
            // The yaw rate depends on how far into the drift the car is. At 15 of 30 degrees, the
            // curve at 0.5 times 120 degrees per second gives 2.4 times the curve value per 0.02 s
            // step.
            float percent = Mathf.Abs (carAngle) / driftCarAngleMax;
            float curAngularSpeed = driftAngularSpeedCurve.Evaluate (percent) * driftAngularSpeed;
            float addAngleVal = curAngularSpeed * Time.fixedDeltaTime;
            if (driftDirection == SteerDirection.Left)
            {
                addAngleVal = -addAngleVal;
            }

            if ((driftDirection == SteerDirection.Right && carAngle < driftCarAngleEnd)
                || (driftDirection == SteerDirection.Left && carAngle > driftCarAngleEnd))
            {
                OffsetCarAngular(addAngleVal);
            }
            else
            {
                SetCarAngular(driftCarAngleEnd);
            }
			
			// Past 90% of the maximum (27 degrees of 30), Driving switches to the drift
			// deceleration.
			driftInMaxAngle = (percent > 0.9f);
			if (steerDirection != driftDirection || currentSpeedKPH < driftMinSpeed) {
				SetState (CarState.DriftOver);
				driftOverAngle = carAngle;
			}

            lastDriftPos = trans.position;
			if (skidSound != null) {
				float volPercent = Mathf.Lerp (0f, 1f, carAngleABS / driftCarAngleMax);
				var vol = volPercent * LocalDB.soundVolume;
				skidSound.volume = vol;
			}
		} else if (state == CarState.DriftOver) {
			if (!Tools.FloatFlagEqual (carAngle, driftOverAngle)) {
				SetState (CarState.Run);
				return;
			}
            updateDriftDis();
			// A counter-steer, such as steering right during a left drift, starts a new Drift if
			// the angle is still above the redrift threshold. InitialDrift then takes its
			// direction from the new steering sign.
			if (driftDirection == SteerDirection.Left && steerValue > 0.0001f
				|| driftDirection == SteerDirection.Right && steerValue < -0.0001f) {
				if (carAngleABS > driftCarAngleMax * redriftAnglePercent) {
					SetState (CarState.Drift);
					return;
				}
			}
			
			// The body rotates toward the travel direction while runningForward turns the opposite
			// way by the ratio. With the defaults (40 and 40) the gap closes at twice addedAngle
			// per step.
			float addedAngle = driftOverAngularSpeed * Time.fixedDeltaTime * driftAngularSpeedCurve.Evaluate (carAngleABS / driftCarAngleMax);
			if (carAngle > 0) {
				addedAngle = -addedAngle;
			}
			trans.RotateAround (steerRotCenter, trans.up, addedAngle);
            runningForward = Quaternion.AngleAxis(-addedAngle * (driftOverAntiSpeed / driftOverAngularSpeed), trans.up) * runningForward;
			if (skidSound != null) {
				float volPercent = Mathf.Lerp (0f, 1f, carAngleABS / driftCarAngleMax);
				var vol = volPercent * LocalDB.soundVolume;
				skidSound.volume = vol;
			}

            lastDriftPos = trans.position;
		}
			
	}

    /// <summary>
    /// Distance moved since the last drift step feeds the chain total, the player's overall total
    /// and nitro. At 0.1 per metre, 100 m of drifting gives 10 nitro.
    /// </summary>
    private void updateDriftDis ()
    {
        var curDis = Vector3.Distance(lastDriftPos, trans.position);
        if (!isAI) {
            GameUI.instance.totalDriftDis += curDis;
        }
        curDriftDis += curDis;
        totalNitro += curDis * driftDistanceToNitro;
    }
	
	/// <summary>
	/// Volume eases toward the clamped constant, 0.85, and is capped by LocalDB.soundVolume. Pitch
	/// eases toward 1 to 2 by speed ratio, so half of top speed aims at 1.5. It is called from
	/// FixedUpdate, where Time.deltaTime returns the fixed step.
	/// </summary>
	private void Sound () {
		if (engineSound != null) {
			float vol = 0f;
            if (state != CarState.Reverse) {
				vol = Mathf.Lerp (engineSound.volume, Mathf.Clamp (1, 0.35f, 0.85f), Time.deltaTime * 5);
			} else {
                vol = Mathf.Lerp (engineSound.volume, Mathf.Clamp (Mathf.Abs (1), 0.35f, 0.85f), Time.deltaTime * 5);
			}
			engineSound.pitch = Mathf.Lerp (engineSound.pitch, Mathf.Lerp (1f, 2f, currentSpeed / topSpeed), Time.deltaTime * 5f);
			if (vol > LocalDB.soundVolume) {
				vol = LocalDB.soundVolume;
			}
            engineSound.volume = vol;
		}
    }
	
	/// <summary>
	/// Smoke plays while the drift angle is above 10% of its maximum, 3 degrees by default.
	/// Otherwise all four emitters stop, except while the start smoke timer is running outside a
	/// drift.
	/// </summary>
	private void Fx () {
        if (state == CarState.Drift || state == CarState.DriftOver) {
            float percent = carAngleABS / driftCarAngleMax;
            if (percent > 0.1f) {
                showSmokeFx ();
                return;
            }
        } else if (firstStartSmokeTime > 0f) {
			return;
		}
        if (fxDriftFL.isPlaying)
        {
            fxDriftFL.Stop();
        }
        if (fxDriftFR.isPlaying)
        {
            fxDriftFR.Stop();
        }
        if (fxDriftRL.isPlaying)
        {
            fxDriftRL.Stop();
        }
        if (fxDriftRR.isPlaying)
        {
            fxDriftRR.Stop();
        }        
	}

    /// <summary>
    /// Points all four wheel emitters against the direction of travel and starts any that are not
    /// already playing.
    /// </summary>
    private void showSmokeFx ()
    {
        Vector3 f = -rigid.velocity.normalized;
        fxDriftFL.transform.forward = f;
        fxDriftFR.transform.forward = f;
        fxDriftRL.transform.forward = f;
        fxDriftRR.transform.forward = f;
        if (!fxDriftFL.isPlaying)
        {
            fxDriftFL.Play();
        }
        if (!fxDriftFR.isPlaying)
        {
            fxDriftFR.Play();
        }
        if (!fxDriftRL.isPlaying)
        {
            fxDriftRL.Play();
        }
        if (!fxDriftRR.isPlaying)
        {
            fxDriftRR.Play();
        }
    }
	
	/// <summary>
	/// The radius is signed, and a left steer gives a negative radius and a negative turn. Steering
	/// calls this only outside its dead zone.
	/// </summary>
	private float CalcSteerRadius () {
		return wheelBase / Mathf.Sin (steerAngle * Mathf.Deg2Rad);
	}
	
	/// <summary>
	/// Pauses Driving for 0.5 s with zero acceleration.
	/// </summary>
	private IEnumerator CoGear (int i) {
		gearing = true;
		currentAcceleration = 0f;
        yield return new WaitForSeconds (0.5f);
		gearing = false;
	}

	/// <summary>
	/// Setting the current state again does nothing. OnStateChanged fires before the state field
	/// changes, so handlers still read the old value there. Run flashes the exhaust for 0.5 s,
	/// Reverse cancels nitro, and Drift calls InitialDrift with the previous state.
	/// </summary>
	public void SetState (CarState st) {
		if (state == st) {
			return;
		}
		if (OnStateChanged != null) {
			OnStateChanged (st);
		}
		CarState lastSt = state;
		state = st;
		switch (state) {
			case CarState.Empty:
				if (skidSound != null) {
					skidSound.Stop ();
				}
				break;
			case CarState.Run:
				if (skidSound != null) {
					skidSound.Stop ();
				}
				if (!isAI) {
					GameUI.instance.resetTip (GameUI.TipType.DriftDis, false);
				}
				drawRunFire (true);
				break;
			case CarState.Reverse:
				if (skidSound != null) {
					skidSound.Stop ();
				}
				setNitroState (NosState.None);
				break;
			case CarState.Drift:
				InitialDrift (lastSt);
				break;
			case CarState.DriftOver:
				break;
		}
	}

	/// <summary>
	/// Any upward or zero vertical speed becomes -1 m/s, so a downward speed is kept.
	/// </summary>
	private void resetRigidVelocityY () {
		var velocityTmp = rigid.velocity;
		if (velocityTmp.y >= 0) {
			velocityTmp.y = -1;
		}
		rigid.velocity = velocityTmp;
	}

	public int getCurLap () {
		return curLap;
	}

	/// <summary>
	/// Clears per-race counters, refreshes the effects and brake lights, and stops flashing.
	/// </summary>
	private void initState () {
		curDriftDis = 0f;
		flashing = false;
		flashTime = 0f;
        safeDriveTime = 0f;
        eliminated = false;
		Fx ();
		Lighting ();
		flashCar (false);
    }

    /// <summary>
    /// Converts top speed from km/h. The new maxAcceleration reaches Driving only when
    /// setNitroState(None) next copies it into curMaxAcceleration.
    /// </summary>
    public void resetProperty (float maxSpeedKPH, float maxAcc, float maxSteerAngle) {
        originTopSpeed_ = maxSpeedKPH * 0.2777778f;
        maxAcceleration = maxAcc;
        steerAngleMaxLimit = maxSteerAngle;
    }

    /// <summary>
    /// Sets the headlight blinking on or off and starts both lights in the given state.
    /// </summary>
    public void resetFLFlashState (bool flash)
    {
        flFlashing = flash;
        frontLightL.gameObject.SetActive (flash);
        frontLightR.gameObject.SetActive (flash);
        flashFLInterval = 0f;
    }

    /// <summary>
    /// Toggles both headlights together every 0.2 s of frame time.
    /// </summary>
    private void flashFrontLight ()
    {
        flashFLInterval += Time.deltaTime;
        if (flashFLInterval > 0.2f)
        {
            flashFLInterval = 0f;
            bool active = !frontLightL.gameObject.activeSelf;
            frontLightL.gameObject.SetActive (active);
            frontLightR.gameObject.SetActive (active);
        }
    }

	private void Lighting () {
		brakeLightL.gameObject.SetActive (braking);
		brakeLightR.gameObject.SetActive (braking);
	}

	/// <summary>
	/// Recovers from falling off the world, counts and steers airtime, handles landing, and resets
	/// the car on a large tilt. The checks that reset return early, so only one reset happens per
	/// step.
	/// </summary>
	private void CheckException () {
		if (trans.position.y < XRoadSystem.instance.lowestBounds.min.y - 1f) {
            if (!isAI) {
                Debug.Log ("Drop into the Earth");
            }
			resetCar ();
			return;
		}

		// Check floating
		if (!(suspensionFL.isTouchGround || suspensionFR.isTouchGround || suspensionRL.isTouchGround || suspensionRR.isTouchGround)) {
			if (floating) {
                curFlyTime = Time.time - floatStartTime;
                addNitro (Time.fixedDeltaTime * 10f, Item.ItemType.None);
				if (curFlyTime > maxFloatTime) {
                    if (!isAI) {
                        Debug.Log ("Float overtime " + maxFloatTime);
                    }
					resetCar ();
					return;
				}
				if (!isAI) {
					GameUI.instance.updateFlyTime (curFlyTime);
				}
				// Eases the pitch toward -7 degrees by ten times the difference per second. At
				// pitch 10 the difference is -17, so the car rotates -3.4 degrees in a 0.02 s
				// step.
				float rx = Mathf.DeltaAngle (trans.eulerAngles.x, -7f);
				trans.Rotate (Vector3.right, rx * Time.fixedDeltaTime * 10f, Space.World);
				rigid.angularVelocity = Vector3.zero;
			} else {
                floating = true;
                floatStartTime = Time.time;
				if (!isAI) {
					GameUI.instance.resetTip (GameUI.TipType.FlyTime);
				}
			}
		} else {
            // On landing the car returns to Run, the flight time is added to the player's total,
            // pitch is limited to -2 degrees, roll is flattened and spin removed.
            if (floating) {
				if (touchGroundSound != null && !isAI) {
                    touchGroundSound.Play ();
				}
				floating = false;
				SetState (CarState.Run);
				if (!isAI) {
					GameUI.instance.totalFlyTime += curFlyTime;
					GameUI.instance.resetTip (GameUI.TipType.FlyTime, false);
				}
                curFlyTime = 0f;
				Vector3 angle = trans.eulerAngles;
				var check = Mathf.DeltaAngle (angle.x, -2f);
				if (check < 0f) {
					angle.x = -2f;
				}
                angle.z = 0;
                trans.eulerAngles = angle;
                rigid.angularVelocity = Vector3.zero;
			}
		}

        // Airborne cars always coast. A drifting car first snaps its body to the travel direction
        // so it does not land sideways.
        if (floating && state != CarState.Empty) {
            if (state == CarState.Drift || state == CarState.DriftOver) {
                trans.forward = runningForward;
            }
            SetState (CarState.Empty);
        }

		var carUpAngle = Vector3.Angle (trans.up, Vector3.up);
		if (carUpAngle > maxUpAngle) {
            if (!isAI) {
                Debug.Log ("Up angle is too large, Reset Now");
            }
			resetCar ();
			return;
		}	
	}

	/// <summary>
	/// AI cars are deactivated, while the player's elimination ends the game.
	/// </summary>
	public void elimination () {
		eliminated = true;
		if (isAI) {
			gameObject.SetActive (false);
		} else {
			GameUI.instance.gameOver ();
		}
	}

	/// <summary>
	/// Snaps the car onto the road spline at the nearest point, 0.1 m up, level and facing along
	/// the track (turned 180 degrees on anticlockwise tracks). It cancels nitro and flashes for 2
	/// s. The velocity is half of top speed plus or minus a whole number of km/h from -15 to 14, so
	/// 41.67 m/s ± about 4.2 m/s at 300 km/h. The brake is released so a held brake does not carry
	/// over.
	/// </summary>
	public void resetCar () {
        floating = false;
		flashCar (true);

		float time = roadSystem.getPassedTimeOnSpline (trans.position);
		Vector3 roadPos = roadSystem.getPositionOnSpline (time);
		roadPos.y += 0.1f;
		trans.position = roadPos;
        Vector3 rot = roadSystem.getRotationOnSpline (time).eulerAngles;
        if (roadSystem.antiClockwise)
        {
            rot.y += 180f;
        }
        rot.x = 0f;
        rot.z = 0f;
		trans.eulerAngles = rot;

        setNitroState(NosState.None, true);
        if (aiCar != null && aiCar.isActiveAndEnabled) {
            aiCar.resetPos ();
        }
        rigid.velocity = runningForward * (originTopSpeed_ * 0.5f + Random.Range (-15, 15) * 0.2777778f);
        rigid.angularVelocity = Vector3.zero;
		if (inputBrake != null) {
			inputBrake.inputValue = 0f;
			inputBrake.pressed = false;
			braking = false;
		}
	}

    /// <summary>
    /// Showing exits early if the first exhaust object is already active. A shown exhaust hides
    /// itself 0.5 s later, and hiding always runs.
    /// </summary>
    void drawRunFire (bool show = true) {
        if (fxRunNitro.Length < 1 || (show && fxRunNitro [0].gameObject.activeSelf)) {
            return;
        }
        for (int i = fxRunNitro.Length - 1; i >= 0; i--) {
            if (fxRunNitro [i] != null) {
                fxRunNitro [i].gameObject.SetActive (show);
            }
        }
        if (show) {
            StartCoroutine (DelayInvoke.start (() => {
                drawRunFire (false);
            }, 0.5f));
        }
    }



    /// <summary>
    /// init replaces this default with nitroAddMaxSpeed converted to m/s.
    /// </summary>
    float originNitroAddMaxSpeed = 10f;
    /// <summary>
    /// Ignored when nitro is empty. A press goes from None to Step1, pulling a drifting car back to
    /// Run, and from Step1 to Step2. Presses in Step2 do nothing.
    /// </summary>
    void inputNitroPressed (XCarInput input) {
        if (totalNitro < 0.001f) {
            return;
        }
        if (nitroState == NosState.None) {
            setNitroState (NosState.Step1);
			if (state == CarState.Drift || state == CarState.DriftOver) {
				SetState (CarState.Run);
			}
		} else if (nitroState == NosState.Step1) {
            setNitroState (NosState.Step2);
        }
    }

    /// <summary>
    /// The event fires only on an actual change, but the branch effects run on every call, so a
    /// repeated Step2 counts another perfect nitro. None resets the ramp and acceleration. It
    /// flashes the exhaust and hides the boost effects if a boost was running or force is set, and
    /// otherwise only hides the exhaust.
    /// </summary>
    void setNitroState (NosState st, bool force = false) {
        if (OnNosStateChanged != null && nitroState != st)
            OnNosStateChanged (st);
        nitroState = st;
        

        switch (st) {
            case NosState.None: {
                    nitroAcc = 0f;
                    curMaxAcceleration = maxAcceleration;
					if (nitroAccelerating || force) {
						drawRunFire (true);
                        setAccNitro1Active (false);
                        setAccNitro2Active (false);
					} else {
						drawRunFire (false);
					}
                    nitroAccelerating = false;
                    if (jet1Sound != null) {
                        jet1Sound.Stop ();
                    }
                    if (jet2Sound != null) {
                        jet2Sound.Stop ();
                    }
                }
                break;
            case NosState.Step1: {
                    nitroAccelerating = true;
                    setAccNitro2Active (false);
                    setAccNitro1Active (true);
                    if (jet1Sound != null && !isAI) {
                        jet1Sound.Play ();
                    }
                }
                break;
            case NosState.Step2: {
                    nitroAccelerating = true;
                    setAccNitro1Active (false);
                    setAccNitro2Active (true);
                    if (jet1Sound != null) {
                        jet1Sound.Stop ();
                    }
                    if (jet2Sound != null && !isAI) {
                        jet2Sound.Play ();
                    }
                    GameUI.instance.perfectNitroCount++;
			        GameUI.instance.resetTip(GameUI.TipType.PerfectNitro);
                }
                break;
            default:
                break;
        }
    }

    void setAccNitro1Active (bool show) {
        for (int i = fxAccNitro1.Length - 1; i >= 0; i--) {
            fxAccNitro1 [i].gameObject.SetActive (show);
        }
        if (!isAI) {
            GameUI.instance.showNitro1Bg (show);
        }
    }

    void setAccNitro2Active (bool show) {
        for (int i = fxAccNitro2.Length - 1; i >= 0; i--) {
            fxAccNitro2 [i].gameObject.SetActive (show);
        }
        if (!isAI) {
            GameUI.instance.showNitro2Bg (show);
        }
    }

    /// <summary>
    /// While boosting, nitroAcc ramps by 10 per second up to the step's cap and burns the step's
    /// rate per second. Running dry reverts to None. currentNitroSpeed gains the whole nitroAcc
    /// each step: at 0.02 s steps it adds 0.2, 0.4 and so on up to 1.4, reaching the 5.56 m/s cap
    /// on the seventh step. curMaxAcceleration grows only by increases in nitroAcc.
    /// </summary>
    void checkNitroAcc () {
        float oldAcc = nitroAcc;

        if (nitroAccelerating) {
            nitroAcc += Time.fixedDeltaTime * 10f;
            if (nitroState == NosState.Step1) {
                totalNitro -= nitro1Consume * Time.fixedDeltaTime;
                if (nitroAcc > nitro1Acceleration) {
                    nitroAcc = nitro1Acceleration;
                }
            } else if (nitroState == NosState.Step2) {
                totalNitro -= nitro2Consume * Time.fixedDeltaTime;
                if (nitroAcc > nitro2Acceleration) {
                    nitroAcc = nitro2Acceleration;
                }
            }

            if (totalNitro < 0) {
                totalNitro = 0f;
                setNitroState (NosState.None);
                if (nitroStopSound != null && !isAI) {
                    nitroStopSound.Play ();
                }
            }

            currentNitroSpeed += nitroAcc;
            if (currentNitroSpeed > originNitroAddMaxSpeed) {
                currentNitroSpeed = originNitroAddMaxSpeed;
            }
            if (nitroAcc > oldAcc) {
                curMaxAcceleration += nitroAcc - oldAcc;
            }
            if (!isAI) {
                GameUI.instance.updateNitroBar (totalNitro);
            }
        } else {
            // After a boost the speed bonus drains at 2 m/s per second, so 5.56 m/s takes about
            // 2.8 s.
            currentNitroSpeed -= Time.fixedDeltaTime * 2f;
            if (currentNitroSpeed < 0f) {
                currentNitroSpeed = 0f;
            }
        }
    }

    public float getSteerValue () {
        return steerValue;
    }

    public float getSteerAngle () {
        return steerAngle;
    }

    public float getSteerAngleSpeed () {
        return steerAngleSpeed;
    }

    public SteerDirection getsSteerDirection () {
        return steerDirection;
    }

    public float getSteerAngleMaxLimit () {
        return steerAngleMaxLimit;
    }

    /// <summary>
    /// Walks the whole hierarchy depth-first and records every Renderer so flashing can toggle them
    /// all.
    /// </summary>
    void checkRenders (Transform obj) {
        if (obj.GetComponent<Renderer> () != null) {
            carAllRenders.Add (obj.GetComponent<Renderer> ());
        }
        for (int i = obj.childCount - 1; i >= 0; i--) {
            checkRenders (obj.GetChild (i));
        }
    }

    /// <summary>
    /// Starting a flash hides all renderers and moves the "Meshes" child to the Flash layer for a 2
    /// s timer that Driving counts down. Stopping shows them again and restores the Vehicle layer.
    /// </summary>
    void flashCar (bool flashState) {
        flashing = flashState;
        flashTime = 2f;
        flashInterval = 0.15f;
        updateRenderState (!flashState);
        if (flashState) {
            trans.Find ("Meshes").gameObject.layer = LayerMask.NameToLayer ("Flash");
        } else {
            trans.Find ("Meshes").gameObject.layer = carNormalLayer;
        }
    }

    void updateRenderState (bool st) {
        for (int i = carAllRenders.Count - 1; i >= 0; i--) {
            carAllRenders [i].enabled = st;
        }
    }

    public bool isFlashing () {
        return flashing;
    }

    /// <summary>
    /// Adds to the pool, capped at 100. An AI car that is neither boosting nor airborne schedules
    /// Step1 after 0.5 to 2.9 s through a tween on the blue effect. Killing earlier tweens restarts
    /// that wait on each pickup. The player's bar is updated instead. Blue and yellow pickups flash
    /// their effect for 0.3 s.
    /// </summary>
    public void addNitro (float num, Item.ItemType nitroType) {
        totalNitro += num;
        if (totalNitro > 100f) {
            totalNitro = 100f;
        }
        if (isAI) {
            if (!nitroAccelerating && !floating) {
                Go.killAllTweensWithTarget (blueNitroEf);
                Go.to (blueNitroEf, UnityEngine.Random.Range (5, 30) * 0.1f, new GoTweenConfig ())
                    .setOnCompleteHandler ((c) => {
                    if (!nitroAccelerating) {
                        setNitroState (NosState.Step1);
                    }
                });
            }
        } else {
            GameUI.instance.updateNitroBar (totalNitro, true);
        }
        if (nitroType == Item.ItemType.NitroBlue) {
            blueNitroEf.SetActive (true);
            StartCoroutine (DelayInvoke.start (() => {
                blueNitroEf.SetActive (false);
            }, 0.3f));
        } else if (nitroType == Item.ItemType.NitroYellow) {
            yellowNitroEf.SetActive (true);
            StartCoroutine (DelayInvoke.start (() => {
                yellowNitroEf.SetActive (false);
            }, 0.3f));
        }
    }

    /// <summary>
    /// Fills nitro. Unless the body is kinematic, it sets the horizontal velocity to top speed
    /// along the flattened travel direction and keeps the vertical speed.
    /// </summary>
    public void goDie ()
    {
        totalNitro = 100f;
        if (!rigid.isKinematic)
        {
            Vector3 velocityTemp = new Vector3 (runningForward.x, 0f, runningForward.z) * topSpeed;
            velocityTemp.y = rigid.velocity.y;
            rigid.velocity = velocityTemp;
        }
    }
}
