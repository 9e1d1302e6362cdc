/*
 * Sets up and runs one race: Awake spawns the player car at the match's configured start point,
 * places the AI racers on random free start points with distinct random palette colours, and
 * spawns obstacle cars on random child points of obstacleAiCarPoints. While the game is unpaused,
 * ready and not complete, Update advances the player's target path node and wrong-way state every
 * frame. About five times a second it re-sorts rankedCars and pushes rank numbers and front-car
 * info to GameUI. StartRacing must follow setup, since its countdown is what releases every car
 * and enables AI driving. Elimination, racer counts and the gap estimates all read the shared
 * rankedCars and eliminatedCars state.
 */
using System.Collections.Generic;
using UnityEngine;
using XUtils;

public class RaceScene : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Awake throws if it is already set when another RaceScene wakes.
    /// </summary>
    public static RaceScene instance;
    public XCarInput uiSteerL;  //左往左打的按钮
    public XCarInput uiSteerR;  //左往右打的按钮
    public XCarInput uiBrakeL;  //漂移刹车按钮
    public XCarInput uiNitroL;  //空格使用氮气操作

    /// <summary>
    /// Clip name passed to AudioPlayer.playMusic when the countdown in StartRacing finishes.
    /// </summary>
    public string bgMusicName = "BGM_Racing";

    /// <summary>
    /// Copied into nightLightOn of the player car, each AI racer and each obstacle car when they
    /// are spawned.
    /// </summary>
    public bool isNight;
    public Cubemap[] cubemaps;

    /// <summary>
    /// Waypoint transforms for one intro camera flight; initPath snapshots their world positions
    /// into path, which showStartCam turns into a GoSpline.
    /// </summary>
    [System.Serializable]
    public class CameraPathSet
    {
        public Transform[] pathNode;
        [HideInInspector]
        public Vector3[] path;
        /// <summary>
        /// Called once per set from Awake, so transforms moved later are not reflected in path; a
        /// null pathNode leaves path unset.
        /// </summary>
        public void initPath()
        {
            if (pathNode != null)
            {
                path = new Vector3[pathNode.Length];
                for (int i = 0; i < pathNode.Length; i++)
                {
                    path[i] = pathNode[i].position;
                }
            }
        }
    }
    /// <summary>
    /// Arrays read by camera number: showStartCam uses pathSet[i] and lookAtType[i], and
    /// lookAtTarget[i] only when the type is TargetTransform and lookAtTarget is long enough.
    /// </summary>
    [System.Serializable]
    public class CameraPath
    {
        public CameraPathSet[] pathSet;
        public GoLookAtType[] lookAtType;
        public Transform[] lookAtTarget;
    }
    public CameraPath startCamPath;
    /// <summary>
    /// Optional: Start activates it when assigned and hideMapCam deactivates it.
    /// </summary>
    public Transform mapCamera;

    /// <summary>
    /// Created in generatePlayerCar and placed in rankedCars[0] before the first sort.
    /// </summary>
    [HideInInspector]
    public XCarController playerCar;
    /// <summary>
    /// Indexed like curCfgMatch.racers; slots stay null when start points run out, and StartRacing
    /// skips those.
    /// </summary>
    private XCarController[] aiCtrlList;
    private XAICar[] aiCarList;

    /// <summary>
    /// Each child is a candidate spawn position for an obstacle car, used at most once per race.
    /// </summary>
    public Transform obstacleAiCarPoints;
    /// <summary>
    /// Obstacle cars with no duplicates, reset together by resetAllObstacleCar; they take no part
    /// in ranking.
    /// </summary>
    private List<XAICar> obstacleAiCars = new List<XAICar>();

    /// <summary>
    /// Set in Awake as pathNodeDetectDistance squared and compared with sqrMagnitude to avoid a
    /// square root, e.g. 35 gives 1225.
    /// </summary>
    private float sqrDetectDis;
    /// <summary>
    /// Radius around the player's target node inside which the node counts as reached and the next
    /// one becomes the target.
    /// </summary>
    public float pathNodeDetectDistance = 35;
    [HideInInspector]
    public bool reverseDir;

    /// <summary>
    /// Cars in the order they were eliminated, lowest ranked first; getRacerCount subtracts them
    /// and eliminateCar skips them.
    /// </summary>
    private List<XCarController> eliminatedCars = new List<XCarController>();
    /// <summary>
    /// Player plus the placed AI racers; sortCar reorders it in place so index 0 is the leader.
    /// </summary>
    private XCarController[] rankedCars;
    /// <summary>
    /// Squared distance from each rankedCars entry to its target node, truncated to int and swapped
    /// together with the cars so the indices stay aligned.
    /// </summary>
    private int[] rankedCarsTargetDis;
    private XCarController frontCar;
    [HideInInspector]
    public float frontDis;
    /// <summary>
    /// Seconds before a front car may be chosen; checkRankIdx picks one only once this falls below
    /// 0.05.
    /// </summary>
    private float showFrontCarDelay = 5;
    /// <summary>
    /// Time accumulator that paces updateFrontCarDis once the front-car delay has run out.
    /// </summary>
    private float frontCarDisInterval = 0.1f;

    private XRoadSystem roadSystem;
    /// <summary>
    /// Needs XGlobal from an earlier scene. It builds all cars before Start runs, because Start
    /// reads playerCar.
    /// </summary>
    private void Awake()
    {
        if (XGlobal.instance == null)
        {
            throw new System.InvalidProgramException("XGlobal not initialize, please start game from scene: Garage");
        }

        if (instance != null)
        {
            throw new System.InvalidProgramException();
        }

        instance = this;

        if (roadSystem == null)
        {
            roadSystem = XRoadSystem.instance;
        }

        // One slot for the player plus one per configured racer, e.g. 3 racers give 4 slots.
        rankedCars = new XCarController[XGlobal.instance.curCfgMatch.racers.Length + 1];
        rankedCarsTargetDis = new int[XGlobal.instance.curCfgMatch.racers.Length + 1];

        aiCtrlList = new XCarController[XGlobal.instance.curCfgMatch.racers.Length];
        aiCarList = new XAICar[XGlobal.instance.curCfgMatch.racers.Length];

        // All cars must exist before rankedCars is filled below; obstacle cars are spawned but
        // never ranked.
        generatePlayerCar();
        generateAiRacers();
        generateObstacleAi();

        rankedCars[0] = playerCar;
        int arrLen = aiCtrlList.Length;
        for (int i = 0; i < arrLen; i++)
        {
            rankedCars[i + 1] = aiCtrlList[i];
        }
        // Racers left without a start point stay null and are not ranked.
        rankedCars = System.Array.FindAll(rankedCars, c => c != null);

        // Snapshots every intro camera path now, so showStartCam tweens along fixed points.
        for (int i = startCamPath.pathSet.Length - 1; i >= 0; i--)
        {
            startCamPath.pathSet[i].initPath();
        }
        sqrDetectDis = pathNodeDetectDistance * pathNodeDetectDistance;
    }

    /// <summary>
    /// Applies the saved audio settings, then aims the player at the nearest path node in front of
    /// the car.
    /// </summary>
    void Start()
    {
        Application.runInBackground = false;
        Time.timeScale = 1;

        AudioPlayer.instance.updateMusicState(LocalDB.musicOn);
        AudioPlayer.instance.updateSoundState(LocalDB.soundOn);
        AudioPlayer.instance.setMusicVolume(LocalDB.musicVolume);
        AudioPlayer.instance.setSoundVolume(LocalDB.soundVolume);
        // checkPlayerTargetNode may already count this node as reached. If the resulting target is
        // still behind the car (negative local z), the next node is taken, so the player never
        // starts out aiming backwards.
        playerCar.curTargetIdx = roadSystem.GetNearestPathNode(playerCar.trans.position, 3);
        checkPlayerTargetNode();
        Transform targetNode = roadSystem.pathNodes[playerCar.curTargetIdx];
        if (playerCar.trans.InverseTransformPoint(targetNode.position).z < 0)
        {
            playerCar.curTargetIdx = roadSystem.GetNextIndex(playerCar.curTargetIdx);
        }

        if (mapCamera!=null)
        {
            mapCamera.gameObject.SetActive(true);
        }

        frontCar = null;
        showFrontCarDelay = 0.3f;
        frontCarDisInterval = 0.1f;
        showFrontCarDelay = 5;
        GuideItem.forceGuiding = false;
        if(LocalDB.hasForceGuide)//强制引导
        {
            GuideItem.forceGuiding = true;
            GameUI.instance.resetGuideBtn(false);
        }
    }
    
    float sortInterval = 0;
    float checkReverInterval = 0;
    /// <summary>
    /// Does nothing while paused, before the race is ready, or after the level completes. Otherwise
    /// it tracks the player's node every frame and ranks on a timer.
    /// </summary>
    void Update()
    {
        if (GameUI.gamePause || !GameUI.isReady||GameUI.levelComplete)
        {
            //不显示，直接退出
            return;
        }

        checkPlayerTargetNode();
        // Frame time is summed, and the first frame after it passes 0.2 s re-ranks and resets it,
        // so ranking runs roughly five times a second instead of every frame.
        if (sortInterval > 0.2f)
        {
            sortInterval = 0;
            checkRankIdx();
        }
        else
        {
            sortInterval += Time.deltaTime;
        }

        // Once the delay is over, the front-car distance refreshes whenever the accumulator passes
        // 0.01 s. At 60 fps (0.0167 s frames) that is every other frame.
        if (showFrontCarDelay > 0)
        {
            showFrontCarDelay -= Time.deltaTime;
        }
        else if (frontCarDisInterval > 0.01f)
        {
            frontCarDisInterval = 0;
            if (frontCar != null)
            {
                updateFrontCarDis();
            }
        }
        else
        {
            frontCarDisInterval += Time.deltaTime;
        }
    }


    /// <summary>
    /// Plays the start sound after 0.5 s and starts the UI countdown. When the countdown ends, the
    /// music starts, readyGo is called on the player and every placed AI car, AI driving is
    /// enabled, and one second later the detected nodes are shared.
    /// </summary>
    public void StartRacing()
    {
        StartCoroutine(DelayInvoke.start(()=> {
            AudioPlayer.instance.playSound(XGlobal.GameSound.RaceStart.ToString());
        },0.5f));

        GameUI.instance.startCountDown(() => {
            AudioPlayer.instance.playMusic(bgMusicName);
            playerCar.readyGo();
            for (int i = 0; i < aiCtrlList.Length; i++)
            {
                if (aiCtrlList[i] != null)
                {
                    aiCtrlList[i].readyGo();
                    aiCtrlList[i].GetComponent<XAICar>().enabled = true;
                }
            }
            // The delay lets this run after the cars are released; it gives every ranked car the
            // player's current-lap detected nodes, which sortCar later compares by count.
            StartCoroutine(DelayInvoke.start(() => {
                synchAllCarsDetectList();
            }, 1));
        });
    }

    /// <summary>
    /// rankedCars includes the player, so the player's own nodes are also passed back to it.
    /// </summary>
    void synchAllCarsDetectList()
    {
        for (int i = playerCar.curLapDetectList.Count - 1; i >= 0; i--)
        {
            for (int j = rankedCars.Length - 1; j >= 0; j--)
            {
                rankedCars[j].addDetectedPoint(playerCar.curLapDetectList[i]);
            }
        }
    }

    /// <summary>
    /// Direct children in sibling order; a transform with no children gives an empty array.
    /// </summary>
    Transform[] GetChildren(Transform root)
    {
        Transform[] trans = new Transform[root.childCount];
        for (int i = 0; i < root.childCount; i++)
        {
            trans[i] = root.GetChild(i);
        }

        return trans;
    }

    /// <summary>
    /// Copies tuning from CarData. maxAcceleration is inversely proportional to Acc, e.g. Acc 5
    /// gives 27.78 / 5 ≈ 5.56.
    /// </summary>
    void AssignCarArguments(XCarController car, XUser.CarData data)
    {
        car.carIdx = data.index;
        car.carName = data.carName;
        car.carRange = data.carRange;
        car.topSpeedKPH = data.TopSpeed;
        car.maxAcceleration = 27.78f / data.Acc;
        car.maxSteerAngle = data.Handle;
        car.nitroAddMaxSpeed = data.NosSpeed;
    }

    /// <summary>
    /// Spawns the selected car at the match's player start point in its saved colour. It disables
    /// any XAICar on it and wires the four UI inputs.
    /// </summary>
    void generatePlayerCar()
    {
        int index = LocalDB.curCarIdx;
        XUser.CarData data = XUser.instance.GetCarData(index);

        GameObject prefab = XGameConfigs.instance.cars[index].lowpoly;
        Transform point = roadSystem.startingPoints[XGlobal.instance.curCfgMatch.playerStartIdx];
        GameObject obj = Tools.Instantiate(prefab, null, point.position);
        playerCar = obj.GetComponent<XCarController>();
        playerCar.transform.rotation = point.rotation;
        playerCar.bodyRenderer.material.color = data.color;
        playerCar.enabled = true;
        playerCar.autoGas = false;
        playerCar.nightLightOn = isNight;
        playerCar.isAI = false;
        // The prefab may carry an XAICar; disabling it leaves the car driven only by the UI
        // inputs.
        XAICar aiCar = playerCar.GetComponent<XAICar>();
        if (aiCar != null)
        {
            aiCar.enabled = false;
        }
        AssignCarArguments(playerCar, data);
        playerCar.inputSteerL = uiSteerL;
        playerCar.inputSteerR = uiSteerR;
        playerCar.inputBrake = uiBrakeL;
        playerCar.inputNitro = uiNitroL;
        playerCar.resetInputNitro();
    }

    /// <summary>
    /// Gives each configured racer a distinct random start point other than the player's. While
    /// unused palette colours remain, each racer also gets a distinct random palette colour; after
    /// that it keeps its own data colour.
    /// </summary>
    void generateAiRacers()
    {
        Transform point = null;
        XGameConfigs.Racer[] racers = XGlobal.instance.curCfgMatch.racers;
        List<int> freeStartIdxList = new List<int>();

        int length = roadSystem.startingPoints.Length;
        for (int i = 0; i < length; i++)
        {
            freeStartIdxList.Add(i);
        }

        length = XGlobal.instance.carColors.Length;
        List<int> colorlist = new List<int>();
        for (int i = 0; i < length; i++)
        {
            colorlist.Add(i);
        }

        // Removes the player's index by value, so no AI racer can spawn on the player's point.
        freeStartIdxList.Remove(XGlobal.instance.curCfgMatch.playerStartIdx);
        XCarController ctrl = null;
        length = racers.Length;
        XAICar aiCar = null;
        int j = 0;
        for (int i = 0; i < length; i++)
        {
            // Stops once start points run out, leaving the later aiCtrlList slots null; Awake
            // filters those out of rankedCars.
            if (freeStartIdxList.Count < 1)
            {
                Debug.LogError("AI数量多于开始点的个数");
                break;
            }
            j = Random.Range(0, freeStartIdxList.Count);
            // With exactly one racer the last free point is taken instead of a random one, e.g. 4
            // start points with the player on 0 leave [1,2,3], and the racer gets 3.
            if (length == 1) j = freeStartIdxList.Count - 1;
            point = roadSystem.startingPoints[freeStartIdxList[j]];
            freeStartIdxList.RemoveAt(j);

            GameObject obj = Tools.Instantiate(XGameConfigs.instance.cars[racers[i].carIndex].lowpoly, null, point.position);
            XUser.CarData data = new XUser.CarData(racers[i]);
            obj.transform.rotation = point.rotation;
            ctrl = obj.GetComponent<XCarController>();
            if (colorlist.Count > 0)
            {
                int k = Random.Range(0, colorlist.Count);
                ctrl.bodyRenderer.material.color = XGlobal.instance.carColors[colorlist[k]];
                colorlist.RemoveAt(k);
            }
            else
            {
                ctrl.bodyRenderer.material.color = data.color;
            }
            ctrl.nightLightOn = isNight;
            ctrl.isAI = true;
            ctrl.autoGas = false;
            ctrl.enabled = true;
            ctrl.playerName = racers[i].name;
            aiCar = ctrl.GetComponent<XAICar>();
            // Stays disabled until the countdown in StartRacing re-enables it.
            aiCar.enabled = false;

            AssignCarArguments(ctrl, data);
            aiCtrlList[i] = ctrl;
            aiCarList[i] = aiCar;
        }
    }

    /// <summary>
    /// For each configured obstacle set, while spawn points remain, spawns a random obstacle prefab
    /// at an unused random child of obstacleAiCarPoints with zero rotation. Its AI is enabled at
    /// once, with the clockwise flag taken from the set; sets beyond the number of points are
    /// skipped.
    /// </summary>
    void generateObstacleAi()
    {
        XGameConfigs.Match matchCfg = XGlobal.instance.curCfgMatch;
        int len = matchCfg.obstacleAiCars.Length;
        List<int> indexList = new List<int>();
        // The indices go in reverse order, but that has no effect because picks are random.
        for (int i = obstacleAiCarPoints.childCount - 1; i >= 0; i--)
        {
            indexList.Add(i);
        }
        int index = 0;
        XCarController ctrl = null;
        XAICar aiCar = null;
        int obstacleAiPrefabSize = XGamePrefabs.instance.obstacleAiCar.Length;
        XGameConfigs.ObstacleAiCarSet oSet = null;
        for (int i = 0; i < len; i++)
        {
            if (indexList.Count > 0)
            {
                oSet = matchCfg.obstacleAiCars[i];
                index = indexList[Random.Range(0, indexList.Count)];
                GameObject obj = Tools.Instantiate(XGamePrefabs.instance.obstacleAiCar[Random.Range(0, obstacleAiPrefabSize)], null, obstacleAiCarPoints.GetChild(index).position);
                obj.transform.eulerAngles = Vector3.zero;
                ctrl = obj.GetComponent<XCarController>();
                ctrl.nightLightOn = isNight;
                ctrl.isAI = true;
                ctrl.autoGas = false;
                ctrl.enabled = true;
                aiCar = ctrl.GetComponent<XAICar>();
                aiCar.enabled = true;
                aiCar.clockwise = oSet.clockwise;
                // Removed by value, since after earlier removals a child index no longer equals
                // its list position.
                indexList.Remove(index);
                addObstacleCar(aiCar);
            }
        }
    }

    /// <summary>
    /// Kills any tween on XCarCamera and flies it for 2 s along the chosen intro path. It looks at
    /// lookAtTarget only for TargetTransform; indices past the last path do nothing.
    /// </summary>
    public void showStartCam(int camIndex)
    {
        if (camIndex >= startCamPath.pathSet.Length) return;
        Transform trans = XCarCamera.instance.transform;
        Go.killAllTweensWithTarget(trans);
        Transform lookTarget = null;
        if (startCamPath.lookAtType[camIndex] == GoLookAtType.TargetTransform && camIndex < startCamPath.lookAtTarget.Length)
        {
            lookTarget = startCamPath.lookAtTarget[camIndex];
        }
        Go.to(trans, 2, new GoTweenConfig().positionPath(new GoSpline(startCamPath.pathSet[camIndex].path, false), false, startCamPath.lookAtType[camIndex], lookTarget));
    }

    /// <summary>
    /// Runs every unpaused frame. Normally it marks the target node as detected and advances to the
    /// next node once the car is within pathNodeDetectDistance. In wrong-way mode it retargets to a
    /// nearby node behind the car, and every 0.2 s it compares the heading with the path direction
    /// to enter or leave that mode.
    /// </summary>
    void checkPlayerTargetNode()
    {
        checkReverInterval += Time.deltaTime;
        Transform nextTargetNode = roadSystem.pathNodes[playerCar.curTargetIdx];
        if (reverseDir)
        {
            int toIdx = -1;
            // A floating car searches with a second argument of 20 instead of 3.
            if (playerCar.floating)
            {
                toIdx = roadSystem.GetNearestPathNode(playerCar.trans.position, 20);
            }
            else
            {
                toIdx = roadSystem.GetNearestPathNode(playerCar.trans.position, 3);
            }

            if (toIdx >= 0)
            {
                // A node behind the car while driving the wrong way is one being driven back over,
                // so it is removed from the detected nodes and becomes the target again.
                if (playerCar.trans.InverseTransformPoint(roadSystem.pathNodes[toIdx].position).z < 0)
                {
                    playerCar.removeDetectedPoint(toIdx);
                    playerCar.curTargetIdx = toIdx;
                }

                if (checkReverInterval > 0.2f)
                {
                    checkReverInterval = 0;
                    // Leaves wrong-way mode when the heading is within 100 degrees of that node's
                    // path direction; it re-marks the node as detected and stops the warning loop.
                    if (Vector3.Angle(playerCar.trans.forward, roadSystem.GetPathNodeDirection(toIdx)) < 100)
                    {
                        reverseDir = false;
                        GameUI.instance.updateReverseState(false);
                        playerCar.addDetectedPoint(toIdx);
                        AudioPlayer.instance.stopSound(XGlobal.GameSound.sfx_countdown_warning_loop.ToString());
                    }
                }
            }
        }
        else
        {
            //检测是否需要赋值下一个目标点
            if ((nextTargetNode.position- playerCar.trans.position).sqrMagnitude < sqrDetectDis)
            {
                playerCar.addDetectedPoint(playerCar.curTargetIdx);
                playerCar.curTargetIdx = roadSystem.GetNextIndex(playerCar.curTargetIdx);
                nextTargetNode = roadSystem.pathNodes[playerCar.curTargetIdx];
            }
            if (checkReverInterval > 0.2f)
            {
                checkReverInterval = 0;
                // More than 99 degrees between the heading and the target node's path direction
                // counts as wrong way, e.g. a U-turn gives about 180.
                if (Vector3.Angle(playerCar.trans.forward, roadSystem.GetPathNodeDirection(playerCar.curTargetIdx)) > 99)
                {
                    reverseDir = true;
                    GameUI.instance.updateReverseState(true);
                }
            }
        }
    }

    public int getPlayerRankIdx()
    {
        return playerCar.rankIdx;
    }

    /// <summary>
    /// Sorts, then writes 1-based ranks. When the player is not first, the car one place ahead
    /// becomes the front car and the UI tip is reset; when the player leads, any tip is hidden.
    /// </summary>
    void checkRankIdx()
    {
        sortCar(rankedCars);
        for (int i = rankedCars.Length - 1; i >= 0; i--)
        {
            rankedCars[i].updateRankIdx(i + 1);
        }
        if (playerCar.rankIdx > 1)
        {
            // The tip resets only when the car ahead changes, e.g. rank 3 means rankedCars[1] is
            // the car ahead.
            if (showFrontCarDelay < 0.05f && frontCar != rankedCars[playerCar.rankIdx - 1 - 1])
            {
                frontCar = rankedCars[playerCar.rankIdx - 1 - 1];
                GameUI.instance.resetFrontCar(true, frontCar.playerName, frontCar.trans.position, (int)calcFrontCarDis());
            }
        }
        else if (frontCar != null)
        {
            frontCar = null;
            GameUI.instance.resetFrontCar(false, null, Vector3.zero, 0);
        }
    }
    /// <summary>
    /// Exchange sort over all pairs: for each i, every later j that ranks ahead is swapped into
    /// slot i, so slot i ends up holding the best car left. Non-eliminated cars go before
    /// eliminated ones. Ties fall through laps, total detected nodes, current-lap detected nodes
    /// and target index by track direction, then to the smaller squared distance when both cars
    /// share a target.
    /// </summary>
    void sortCar(XCarController[] carList)
    {
        XCarController ctrl = null;
        int length = carList.Length;

        for (int i = 0; i < length; i++)
        {
            ctrl = carList[i];
            // Computed once before sorting. The int truncation makes close values equal, e.g. 3.9
            // and 3.2 both become 3 and cause no swap.
            rankedCarsTargetDis[i] = (int)Vector3.SqrMagnitude(ctrl.trans.position - roadSystem.pathNodes[ctrl.curTargetIdx].position);
        }

        int j = 0;
        int temp = 0;
        XCarController otherCtrl = null;
        bool needSwap = false;

        int ctrlTotalNodeCount = 0;
        int otherTotalNodeCount = 0;
        int ctrlLapNodeCount = 0;
        int otherLapNodeCount = 0;

        int ctrlLap = 0;
        int otherLap = 0;
        for (int i = 0; i < length; i++)
        {
            j = i + 1;
            for (; j < length; j++)
            {
                needSwap = false;
                ctrl = carList[i];
                otherCtrl = carList[j];
                if (ctrl.eliminated && !otherCtrl.eliminated)
                {
                    needSwap = true;
                }
                else if (!otherCtrl.eliminated || (otherCtrl.eliminated && ctrl.eliminated))
                {
                    ctrlLap = ctrl.getCurLap();
                    otherLap = otherCtrl.getCurLap();
                    if (ctrlLap < otherLap)
                    {
                        needSwap = true;
                    }
                    else if (ctrlLap == otherLap)
                    {
                        ctrlTotalNodeCount = ctrl.totalLapDetectList.Count;
                        otherTotalNodeCount = otherCtrl.totalLapDetectList.Count;
                        if (ctrlTotalNodeCount < otherTotalNodeCount)
                        {
                            needSwap = true;
                        }
                        else if (ctrlTotalNodeCount == otherTotalNodeCount)
                        {
                            ctrlLapNodeCount = ctrl.curLapDetectList.Count;
                            otherLapNodeCount = otherCtrl.curLapDetectList.Count;
                            if (ctrlLapNodeCount < otherLapNodeCount)
                            {
                                needSwap = true;
                            }
                            else if (ctrlLapNodeCount == otherLapNodeCount)//如果前面的条件都一样，还要判断靠近下一个路点的距离
                            {
                                if (ctrl.curTargetIdx == otherCtrl.curTargetIdx)
                                {
                                    if (rankedCarsTargetDis[i] > rankedCarsTargetDis[j])
                                    {
                                        needSwap = true;
                                    }
                                }
                                else if (roadSystem.antiClockwise)
                                {
                                    if (ctrl.curTargetIdx > otherCtrl.curTargetIdx)
                                    {
                                        needSwap = true;
                                    }
                                }
                                else if (ctrl.curTargetIdx < otherCtrl.curTargetIdx)
                                {
                                    needSwap = true;
                                }
                            }
                        }
                    }
                }

                // The distance cache is swapped along with the cars so rankedCarsTargetDis[i]
                // keeps matching carList[i].
                if (needSwap)
                {
                    carList[i] = otherCtrl;
                    carList[j] = ctrl;
                    temp = rankedCarsTargetDis[i];
                    rankedCarsTargetDis[i] = rankedCarsTargetDis[j];
                    rankedCarsTargetDis[j] = temp;
                }
            }
        }
    }
    /// <summary>
    /// Counts the player plus the placed AI racers. In elimination matches, cars already knocked
    /// out are subtracted.
    /// </summary>
    public int getRacerCount()
    {
        int len = rankedCars.Length;
        if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination)
        {
            // e.g. 6 ranked cars with 2 eliminated give 4; in other match types eliminations are
            // not subtracted.
            len -= eliminatedCars.Count;
        }
        return len;
    }
    /// <summary>
    /// Returns the live array, whose order changes each time checkRankIdx sorts it.
    /// </summary>
    public XCarController[] getAllRankedRacers()
    {
        return rankedCars;
    }

    public void hideMapCam()
    {
        if (mapCamera != null)
        {
            mapCamera.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Needs frontCar set; Update calls this only when it is.
    /// </summary>
    public void updateFrontCarDis()
    {
        GameUI.instance.updateFrontCarTip(frontCar.trans.position, (int)calcFrontCarDis());
    }

    /// <summary>
    /// Estimates the track gap from the player to frontCar. Each car's reference node is its last
    /// detected node this lap, else its last node overall, else 0. If the reference nodes are
    /// closer than 30% of the node count, the straight line between the cars is used; otherwise
    /// node-to-node segments are summed from player to front. The lap difference times the spline
    /// length is added and stored in frontDis.
    /// </summary>
    float calcFrontCarDis()
    {
        float dis = 0;
        // Positive when frontCar has completed more laps than the player.
        int lapOff = frontCar.getCurLap() - playerCar.getCurLap();
        int playerCount = playerCar.curLapDetectList.Count;
        int frontCount = frontCar.curLapDetectList.Count;

        int nodeCount = roadSystem.pathNodes.Length;
        // The two branches mirror each other in index direction. Each walk wraps at the ends of
        // pathNodes, e.g. with 10 nodes an upward walk from 8 to 1 sums segments 8-9, 9-0 and 0-1.
        if (roadSystem.antiClockwise)
        {
            int playerIdx = playerCount;
            if (playerIdx > 0)
            {
                playerIdx = playerCar.curLapDetectList[playerIdx - 1];
            }
            else if (playerCar.totalLapDetectList.Count > 0)
            {
                playerIdx = playerCar.totalLapDetectList[playerCar.totalLapDetectList.Count - 1];
            }

            int frontIdx = frontCount;
            if (frontIdx > 0)
            {
                frontIdx = frontCar.curLapDetectList[frontIdx - 1];
            }
            else if (frontCar.totalLapDetectList.Count > 0)
            {
                frontIdx = frontCar.totalLapDetectList[frontCar.totalLapDetectList.Count - 1];
            }

            // Taken when frontCar is ahead on laps but the player has more detected nodes this
            // lap; the partial sum is negated before the lap term is added.
            if (lapOff > 0 && playerCount > frontCount)
            {
                // e.g. lapOff 1 with equal reference nodes gives dis = -(L + a - b), and the final
                // value is L - L - a + b = b - a, where a and b are the player's and the front
                // car's distances to their nodes.
                if (playerIdx == frontIdx)
                {
                    dis = roadSystem.getSplineLength();
                }
                else if (playerIdx < frontIdx)
                {
                    for (int i = playerIdx; i != frontIdx; i++)
                    {
                        if (i >= nodeCount)
                        {
                            i = 0;
                        }
                        if (i + 1 >= nodeCount)
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[0].position);
                        }
                        else
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i + 1].position);
                        }
                    }
                }
                dis += Vector3.Magnitude(playerCar.trans.position - roadSystem.pathNodes[playerIdx].position);
                dis -= Vector3.Magnitude(frontCar.trans.position - roadSystem.pathNodes[frontIdx].position);
                dis = -dis;
            }
            else if (playerIdx - frontIdx < nodeCount * 0.3f)
            {
                dis = Vector3.Magnitude(playerCar.trans.position - frontCar.trans.position);
            }
            else if (playerIdx > frontIdx)
            {
                // Walks downward from the player's node to the front car's, wrapping from 0 to the
                // last node.
                for (int i = playerIdx; i != frontIdx; i--)
                {
                    if (i < 0)
                    {
                        i = nodeCount - 1;
                    }
                    if (i - 1 < 0)
                    {
                        dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[nodeCount - 1].position);
                    }
                    else
                    {
                        dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i - 1].position);
                    }
                }
                // Adds only the front car's offset from its reference node, not the player's.
                dis += Vector3.Magnitude(frontCar.trans.position - roadSystem.pathNodes[frontIdx].position);
            }
        }
        else
        {
            // Same steps as the antiClockwise branch, with the walk directions swapped.
            int playerIdx = playerCount;
            if (playerIdx > 0)
            {
                playerIdx = playerCar.curLapDetectList[playerIdx - 1];
            }
            else if (playerCar.totalLapDetectList.Count > 0)
            {
                playerIdx = playerCar.totalLapDetectList[playerCar.totalLapDetectList.Count - 1];
            }

            int frontIdx = frontCount;
            if (frontIdx > 0)
            {
                frontIdx = frontCar.curLapDetectList[frontIdx - 1];
            }
            else if (frontCar.totalLapDetectList.Count > 0)
            {
                frontIdx = frontCar.totalLapDetectList[frontCar.totalLapDetectList.Count - 1];
            }

            if (lapOff > 0 && playerCount > frontCount)
            {
                if (playerIdx == frontIdx)
                {
                    dis = roadSystem.getSplineLength();
                }
                else if (playerIdx > frontIdx)
                {
                    for (int i = playerIdx; i != frontIdx; i--)
                    {
                        if (i < 0)
                        {
                            i = nodeCount - 1;
                        }
                        if (i - 1 < 0)
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[nodeCount - 1].position);
                        }
                        else
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i - 1].position);
                        }
                    }
                }
                dis += Vector3.Magnitude(playerCar.trans.position - roadSystem.pathNodes[playerIdx].position);
                dis -= Vector3.Magnitude(frontCar.trans.position - roadSystem.pathNodes[frontIdx].position);
                dis = -dis;
            }
            else if (frontIdx - playerIdx < nodeCount * 0.3f)
            {
                dis = Vector3.Magnitude(playerCar.trans.position - frontCar.trans.position);
            }
            else if (playerIdx < frontIdx)
            {
                for (int i = playerIdx; i != frontIdx; i++)
                {
                    if (i >= nodeCount)
                    {
                        i = 0;
                    }
                    if (i + 1 >= nodeCount)
                    {
                        dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[0].position);
                    }
                    else
                    {
                        dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i + 1].position);
                    }
                }
                dis += Vector3.Magnitude(frontCar.trans.position - roadSystem.pathNodes[frontIdx].position);
            }
        }
        // e.g. a spline length of 2500, one lap ahead and a partial 120 give 2620; callers
        // truncate this to int for the UI.
        frontDis = dis + lapOff * roadSystem.getSplineLength();
        return frontDis;
    }

    /// <summary>
    /// Adds a car only once; a repeat call with the same car does nothing.
    /// </summary>
    void addObstacleCar(XAICar car)
    {
        if (!obstacleAiCars.Contains(car))
        {
            obstacleAiCars.Add(car);
        }
    }
    /// <summary>
    /// Calls resetObstacleCar(true) on every spawned obstacle car.
    /// </summary>
    public void resetAllObstacleCar()
    {
        for (int i = obstacleAiCars.Count - 1; i >= 0; i--)
        {
            obstacleAiCars[i].resetObstacleCar(true);
        }
    }

    /// <summary>
    /// While more than one car remains, eliminates the lowest-placed car not yet out, going by
    /// rankedCars as last sorted. When only one is left, after 0.5 s rankedCars[0] is also
    /// eliminated and the game ends. For example, with 4 cars the third call triggers this.
    /// </summary>
    public void eliminateCar()
    {
        if (rankedCars.Length - eliminatedCars.Count > 1)
        {
            XCarController target = null;
            for (int i = rankedCars.Length - 1; i >= 0; i--)
            {
                if (!eliminatedCars.Contains(rankedCars[i]))
                {
                    target = rankedCars[i];
                    eliminatedCars.Add(target);
                    break;
                }
            }
            if (target != null)
                target.elimination();

            if (eliminatedCars.Count + 1 == rankedCars.Length)//最后两名的情况
            {
                StartCoroutine(DelayInvoke.start(() =>
                {
                    rankedCars[0].elimination();
                    GameUI.instance.gameOver();
                }, 0.5f));
            }
        }
    }

    /// <summary>
    /// When a front car is tracked it returns the negated cached frontDis and does not use its
    /// arguments. Otherwise it runs the calcFrontCarDis estimate between back and front.
    /// </summary>
    float calcVsCarDis(XCarController front, XCarController back)
    {
        if (frontCar != null)
        {
            return -frontDis;
        }
        else
        {
            float dis = 0;
            int lapOff = front.getCurLap() - back.getCurLap();
            int playerCount = back.curLapDetectList.Count;
            int frontCount = front.curLapDetectList.Count;

            int nodeCount = roadSystem.pathNodes.Length;
            if (roadSystem.antiClockwise)
            {
                int playerIdx = playerCount;
                if (playerIdx > 0)
                {
                    playerIdx = back.curLapDetectList[playerIdx - 1];
                }
                else if (back.totalLapDetectList.Count > 0)
                {
                    playerIdx = back.totalLapDetectList[back.totalLapDetectList.Count - 1];
                }

                int frontIdx = frontCount;
                if (frontIdx > 0)
                {
                    frontIdx = front.curLapDetectList[frontIdx - 1];
                }
                else if (front.totalLapDetectList.Count > 0)
                {
                    frontIdx = front.totalLapDetectList[front.totalLapDetectList.Count - 1];
                }

                if (lapOff > 0 && playerCount > frontCount)
                {
                    if (playerIdx == frontIdx)
                    {
                        dis = roadSystem.getSplineLength();
                    }
                    else if (playerIdx < frontIdx)
                    {
                        for (int i = playerIdx; i != frontIdx; i++)
                        {
                            if (i >= nodeCount)
                            {
                                i = 0;
                            }
                            if (i + 1 >= nodeCount)
                            {
                                dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[0].position);
                            }
                            else
                            {
                                dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i + 1].position);
                            }
                        }
                    }
                    dis += Vector3.Magnitude(back.trans.position - roadSystem.pathNodes[playerIdx].position);
                    dis -= Vector3.Magnitude(front.trans.position - roadSystem.pathNodes[frontIdx].position);
                    dis = -dis;
                }
                else if (playerIdx - frontIdx < nodeCount * 0.3f)
                {
                    dis = Vector3.Magnitude(back.trans.position - front.trans.position);
                }
                else if (playerIdx > frontIdx)
                {
                    for (int i = playerIdx; i != frontIdx; i--)
                    {
                        if (i < 0)
                        {
                            i = nodeCount - 1;
                        }
                        if (i - 1 < 0)
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[nodeCount - 1].position);
                        }
                        else
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i - 1].position);
                        }
                    }
                    dis += Vector3.Magnitude(front.trans.position - roadSystem.pathNodes[frontIdx].position);
                }
            }
            else
            {
                int playerIdx = playerCount;
                if (playerIdx > 0)
                {
                    playerIdx = back.curLapDetectList[playerIdx - 1];
                }
                else if (back.totalLapDetectList.Count > 0)
                {
                    playerIdx = back.totalLapDetectList[back.totalLapDetectList.Count - 1];
                }

                int frontIdx = frontCount;
                if (frontIdx > 0)
                {
                    frontIdx = front.curLapDetectList[frontIdx - 1];
                }
                else if (front.totalLapDetectList.Count > 0)
                {
                    frontIdx = front.totalLapDetectList[front.totalLapDetectList.Count - 1];
                }

                if (lapOff > 0 && playerCount > frontCount)
                {
                    if (playerIdx == frontIdx)
                    {
                        dis = roadSystem.getSplineLength();
                    }
                    else if (playerIdx > frontIdx)
                    {
                        for (int i = playerIdx; i != frontIdx; i--)
                        {
                            if (i < 0)
                            {
                                i = nodeCount - 1;
                            }
                            if (i - 1 < 0)
                            {
                                dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[nodeCount - 1].position);
                            }
                            else
                            {
                                dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i - 1].position);
                            }
                        }
                    }
                    dis += Vector3.Magnitude(back.trans.position - roadSystem.pathNodes[playerIdx].position);
                    dis -= Vector3.Magnitude(front.trans.position - roadSystem.pathNodes[frontIdx].position);
                    dis = -dis;
                }
                else if (frontIdx - playerIdx < nodeCount * 0.3f)
                {
                    dis = Vector3.Magnitude(back.trans.position - front.trans.position);
                }
                else if (playerIdx < frontIdx)
                {
                    for (int i = playerIdx; i != frontIdx; i++)
                    {
                        if (i >= nodeCount)
                        {
                            i = 0;
                        }
                        if (i + 1 >= nodeCount)
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[0].position);
                        }
                        else
                        {
                            dis += Vector3.Magnitude(roadSystem.pathNodes[i].position - roadSystem.pathNodes[i + 1].position);
                        }
                    }
                    dis += Vector3.Magnitude(front.trans.position - roadSystem.pathNodes[frontIdx].position);
                }
            }


            // Unlike calcFrontCarDis, this result is returned without being stored in frontDis.
            return dis + lapOff * roadSystem.getSplineLength();
        }
    }
}
