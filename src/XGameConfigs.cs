/*
 * Holds the designer-set game data as serializable nested classes, so Unity's inspector can fill
 * them: car configs with base stats and per-level upgrade steps, match levels made of matches with
 * their AI racers, and task and achievement missions of a type and a target. Awake publishes the
 * component as the static instance, which XGlobal, XUser and TipManager read for cars, matches and
 * missions; reading it before Awake runs gives null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game data: cars, match levels, tasks and achievements (filled from the XGlobal prefab).
/// </summary>
public class XGameConfigs : MonoBehaviour
{
    public static XGameConfigs instance;

    public enum PriceType
    {
        Gold,
        Diamond
    }

    public enum CarRange
    {
        A,
        B,
        C,
        D,
        S
    }

    public enum MatchType
    {
        Normal,
        Elimination
    }

    public enum MissionType
    {
        MaintenanceCar,
        RewriteRecord,
        TotalCar,
        ARangeCar,
        BRangeCar,
        CRangeCar,
        DRangeCar,
        SRangeCar,
        UnlockLevel2,
        UnlockLevel3,
        UnlockLevel4,
        UnlockLevel5,
        PerfectLevel1,
        PerfectLevel2,
        PerfectLevel3,
        PerfectLevel4,
        PerfectLevel5,
        TotalStar,
        Vip1,
        Vip2,
        Vip3,
        Vip4,
        Vip5,
        FullLevelCar
    }

    [Serializable]
    public class Price
    {
        /// <summary>
        /// The amount, counted in the currency named by priceType.
        /// </summary>
        public float price;
        public PriceType priceType;
    }

    /// <summary>
    /// topSpeed km/h, acc seconds for 0-100 km/h, handle max steer degrees, nosSpeed extra km/h
    /// with nitro; each step is added per upgrade level.
    /// </summary>
    [Serializable]
    public class CarConfig
    {
        public string name;
        public GameObject lowpoly;
        public Price unlockPrice;
        public CarRange carRangeId;
        public Color color;
        public float topSpeed;
        public float acc;
        public float handle;
        public float nosSpeed;
        public float topSpeedStep;
        public float accStep;
        public float handleStep;
        public float nosSpeedStep;
    }

    /// <summary>
    /// An AI opponent's fixed stats; carIndex indexes cars, and XUser takes the car's name, range
    /// and colour from that config but these stats from the racer.
    /// </summary>
    [Serializable]
    public class Racer
    {
        public string name;
        public int carIndex;
        public float topSpeed;
        public float acc;
        public float handle;
        public float nosSpeed;
    }

    [Serializable]
    public class ObstacleAiCarSet
    {
        public bool clockwise;
    }

    [Serializable]
    public class Match
    {
        public MatchType type;
        public int lap;
        public int playerStartIdx;
        public int needCarIdx;
        public Racer[] racers;
        public ObstacleAiCarSet[] obstacleAiCars;
    }

    [Serializable]
    public class MatchLevel
    {
        public int saleCarIdx;
        public int unlockStarNum;
        public Match[] matches;
    }

    [Serializable]
    public class Mission
    {
        public MissionType type;
        /// <summary>
        /// The progress a mission must reach; checkMissionProgress counts an achievement as done
        /// when its stored progress is at least this.
        /// </summary>
        public int target;
    }

    /// <summary>
    /// Indexed by car index everywhere, so reordering the list changes which car each stored index
    /// means.
    /// </summary>
    public List<CarConfig> cars;
    public MatchLevel[] matchLevels;
    public Mission[] tasks;
    public Mission[] achievements;

    void Awake()
    {
        instance = this;
    }
}
