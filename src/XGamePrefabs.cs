using UnityEngine;

/// <summary>
/// Prefabs the race spawns (set in the XGlobal prefab).
/// </summary>
public class XGamePrefabs : MonoBehaviour
{
    public static XGamePrefabs instance;

    public GameObject[] obstacleAiCar;
    public GameObject fxImpact;
    public GameObject projector;
    public GameObject fxDriftSmoke;

    void Awake()
    {
        instance = this;
    }
}
