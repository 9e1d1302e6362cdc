/*
 * Builds the Race scene in code around an ellipse 150 by 110 on the ground plane, where track
 * position t runs from 0 to 1 once around. Walls, trigger gates and the marker transforms are
 * placed from Point, Tangent and Outward at some t. The road system, camera rig, guide gates and
 * RaceScene are made inactive and activated only once their fields are filled, so their Awake and
 * OnEnable see finished data. The GameUI prefab is instantiated before RaceScene so its buttons
 * can be found by child name.
 */
using UnityEngine;

/// <summary>
/// The host's "Race" scene (engine scenes are not written): a plain oval track with walls, path
/// nodes, starting points, traffic points, a lap trigger, tutorial triggers, the camera rig, the
/// GameUI view and RaceScene wired to its buttons.
/// </summary>
public static class RaceTrack
{
    public const int NodeCount = 20;
    const float RadiusX = 150f;
    const float RadiusZ = 110f;
    const float HalfWidth = 15f;
    const int WallSegments = 60;

    /// <summary>
    /// t = 0 gives (150, 0, 0) and t = 0.25 gives (0, 0, 110).
    /// </summary>
    static Vector3 Point(float t)
    {
        float a = t * 2f * Mathf.PI;
        return new Vector3(RadiusX * Mathf.Cos(a), 0f, RadiusZ * Mathf.Sin(a));
    }

    /// <summary>
    /// The derivative of Point, normalized; at t = 0 it is +Z, the direction in which t grows.
    /// </summary>
    static Vector3 Tangent(float t)
    {
        float a = t * 2f * Mathf.PI;
        return new Vector3(-RadiusX * Mathf.Sin(a), 0f, RadiusZ * Mathf.Cos(a)).normalized;
    }

    /// <summary>
    /// The ellipse's normal, at right angles to Tangent and pointing away from the centre; at t = 0
    /// it is +X.
    /// </summary>
    static Vector3 Outward(float t)
    {
        float a = t * 2f * Mathf.PI;
        return new Vector3(RadiusZ * Mathf.Cos(a), 0f, RadiusX * Mathf.Sin(a)).normalized;
    }

    static Transform Child(Transform parent, string name, Vector3 position, Quaternion rotation)
    {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        t.position = position;
        t.rotation = rotation;
        return t;
    }

    static BoxCollider Box(string name, Vector3 center, Vector3 size, Quaternion rotation, bool trigger)
    {
        GameObject go = new GameObject(name);
        go.transform.position = center;
        go.transform.rotation = rotation;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// Lines the road with 60 boxes, each spanning the chord between two offset points; the extra 2
    /// m of length overlaps the neighbours so the joints leave no gap, and the 2 m high box raised
    /// 1 m sits on the ground.
    /// </summary>
    static void Wall(float offset)
    {
        for (int i = 0; i < WallSegments; i++)
        {
            float t0 = (float)i / WallSegments;
            float t1 = (float)(i + 1) / WallSegments;
            Vector3 a = Point(t0) + Outward(t0) * offset;
            Vector3 b = Point(t1) + Outward(t1) * offset;
            BoxCollider wall = Box("Wall", (a + b) * 0.5f + Vector3.up, new Vector3(4f, 2f, Vector3.Distance(a, b) + 2f),
                Quaternion.LookRotation(b - a), false);
            wall.gameObject.tag = "RoadSide";
        }
    }

    /// <summary>A trigger box across the road at track position t.</summary>
    static GameObject Gate(string name, float t)
    {
        // 30 m wide across the road and 2 m deep along it, since LookRotation turns its depth onto
        // the tangent.
        return Box(name, Point(t) + Vector3.up * 2f, new Vector3(HalfWidth * 2f, 4f, 2f),
            Quaternion.LookRotation(Tangent(t)), true).gameObject;
    }

    /// <summary>
    /// Built inactive so guideType is set before GuideItem's Awake and OnEnable run.
    /// </summary>
    static void Guide(GuideItem.GuideType type, float t)
    {
        GameObject gate = Gate("Guide" + type, t);
        gate.SetActive(false);
        gate.AddComponent<GuideItem>().guideType = type;
        gate.SetActive(true);
    }

    public static void Build()
    {
        Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(600f, 1f, 400f), Quaternion.identity, false);
        // Negative offsets go inward: each wall stands 2 m past a road edge 15 m from the centre
        // line.
        Wall(-HalfWidth - 2f);
        Wall(HalfWidth + 2f);

        GameObject roadGo = new GameObject("RoadSystem");
        roadGo.SetActive(false);
        XRoadSystem road = roadGo.AddComponent<XRoadSystem>();
        road.pathNodes = new Transform[NodeCount];
        for (int i = 0; i < NodeCount; i++)
        {
            float t = (float)i / NodeCount;
            road.pathNodes[i] = Child(roadGo.transform, "Node " + i, Point(t), Quaternion.LookRotation(Tangent(t)));
        }
        // Two columns of three, behind the start line at node 0.
        road.startingPoints = new Transform[6];
        Quaternion startRot = Quaternion.LookRotation(Tangent(0f));
        for (int i = 0; i < 6; i++)
        {
            // i / 2 picks the row and i % 2 the side: i = 0 is 10 m behind and 4 m inward, i = 1
            // the same distance 4 m outward, and i = 4 and 5 are 26 m behind.
            Vector3 pos = Point(0f) - Tangent(0f) * (10f + 8f * (i / 2)) + Outward(0f) * (i % 2 == 0 ? -4f : 4f);
            road.startingPoints[i] = Child(roadGo.transform, "Start " + i, pos, startRot);
        }
        roadGo.SetActive(true);

        // At t = 0, the position of node 0, so every starting point lies behind it.
        Gate("LapTrigger", 0f).AddComponent<LapTrigger>();
        Guide(GuideItem.GuideType.Direction, 0.02f);
        Guide(GuideItem.GuideType.Nitro1, 0.15f);
        Guide(GuideItem.GuideType.GuideEnd, 0.3f);

        Transform traffic = new GameObject("TrafficPoints").transform;
        for (int i = 1; i <= 3; i++)
        {
            // Points at t = 0.27, 0.54 and 0.81, 5 m outward of the centre line.
            float t = i * 0.27f;
            Child(traffic, "Traffic " + i, Point(t) + Outward(t) * 5f, Quaternion.identity);
        }

        GameObject rig = new GameObject("CameraRig");
        rig.SetActive(false);
        XCarCamera cam = rig.AddComponent<XCarCamera>();
        // Three camera modes; only the second's distance and the third's height differ from the
        // defaults.
        cam.cameraModeSet = new XCarCamera.CameraSet[] { new XCarCamera.CameraSet(), new XCarCamera.CameraSet(), new XCarCamera.CameraSet() };
        cam.cameraModeSet[1].distance = 8f;
        cam.cameraModeSet[2].height = 4f;
        Transform fx = Child(rig.transform, "CompleteFx", Vector3.zero, Quaternion.identity);
        fx.gameObject.SetActive(false);
        cam.completeFx = new Transform[] { fx };
        GameObject sceneCam = Child(rig.transform, "SceneCamera", Vector3.zero, Quaternion.identity).gameObject;
        // Tagged so Camera.main returns it.
        sceneCam.tag = "MainCamera";
        sceneCam.AddComponent<Camera>();
        sceneCam.AddComponent<CC_RadialBlur>();
        rig.SetActive(true);

        Transform ui = Object.Instantiate(Resources.Load<GameObject>("GameUI")).transform;

        GameObject sceneGo = new GameObject("RaceScene");
        sceneGo.SetActive(false);
        RaceScene scene = sceneGo.AddComponent<RaceScene>();
        // Find looks only by child name, so these must match the GameUI prefab or GetComponent is
        // called on null and throws.
        scene.uiSteerL = ui.Find("SteerL").GetComponent<XCarButtonInput>();
        scene.uiSteerR = ui.Find("SteerR").GetComponent<XCarButtonInput>();
        scene.uiBrakeL = ui.Find("Brake").GetComponent<XCarButtonInput>();
        scene.uiNitroL = ui.Find("Nitro").GetComponent<XCarButtonInput>();
        scene.cubemaps = new Cubemap[] { Resources.Load<Cubemap>("Sky") };
        scene.obstacleAiCarPoints = traffic;
        scene.startCamPath = new RaceScene.CameraPath();
        RaceScene.CameraPathSet path = new RaceScene.CameraPathSet();
        // One start camera path of three points dropping toward the grid, all looking at the first
        // starting point; GameUI shows each path set for startCamTime.
        path.pathNode = new Transform[]
        {
            Child(sceneGo.transform, "Cam 0", Point(0.05f) + Vector3.up * 20f, Quaternion.identity),
            Child(sceneGo.transform, "Cam 1", Point(0.02f) + Vector3.up * 8f, Quaternion.identity),
            Child(sceneGo.transform, "Cam 2", Point(0f) - Tangent(0f) * 40f + Vector3.up * 4f, Quaternion.identity)
        };
        scene.startCamPath.pathSet = new RaceScene.CameraPathSet[] { path };
        scene.startCamPath.lookAtType = new GoLookAtType[] { GoLookAtType.TargetTransform };
        scene.startCamPath.lookAtTarget = new Transform[] { road.startingPoints[0] };
        sceneGo.SetActive(true);
    }
}
