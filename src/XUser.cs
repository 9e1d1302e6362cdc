/*
 * Builds CarData snapshots of cars for racing. GetCarData combines a car's config in XGameConfigs
 * with the player's upgrade levels and paint stored in LocalDB, while the Racer constructor builds
 * AI cars from match data instead. Each call returns a new object, so later upgrades need a fresh
 * call.
 */
using UnityEngine;

/// <summary>
/// The player's cars as driven: configured stats plus the bought upgrade levels.
/// </summary>
public class XUser : MonoBehaviour
{
    public static XUser instance;

    public class CarData
    {
        public int index;
        public string carName;
        public XGameConfigs.CarRange carRange;
        public float TopSpeed;
        public float Acc;
        public float Handle;
        public float NosSpeed;
        public Color color;

        public CarData()
        {
        }

        /// <summary>
        /// An AI racer: the car's identity from its config, the stats from the racer.
        /// </summary>
        public CarData(XGameConfigs.Racer racer)
        {
            XGameConfigs.CarConfig cfg = XGameConfigs.instance.cars[racer.carIndex];
            index = racer.carIndex;
            carName = cfg.name;
            carRange = cfg.carRangeId;
            // The racer always shows the config colour, not any paint the player picked.
            color = cfg.color;
            TopSpeed = racer.topSpeed;
            Acc = racer.acc;
            Handle = racer.handle;
            NosSpeed = racer.nosSpeed;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public CarData GetCarData(int carIdx)
    {
        XGameConfigs.CarConfig cfg = XGameConfigs.instance.cars[carIdx];
        CarData data = new CarData();
        data.index = carIdx;
        data.carName = cfg.name;
        data.carRange = cfg.carRangeId;
        // Each stat is base plus step times level, e.g. topSpeed 200, step 5 and level 3 give 215.
        data.TopSpeed = cfg.topSpeed + cfg.topSpeedStep * LocalDB.getCarTopSpeedLevel(carIdx);
        data.Acc = cfg.acc + cfg.accStep * LocalDB.getCarAccLevel(carIdx);
        data.Handle = cfg.handle + cfg.handleStep * LocalDB.getCarHandleLevel(carIdx);
        data.NosSpeed = cfg.nosSpeed + cfg.nosSpeedStep * LocalDB.getCarNosSpeedLevel(carIdx);
        int colorIdx = LocalDB.getCarCurColor(carIdx);
        // A negative index means no chosen paint, so the config colour is used; otherwise it
        // indexes XGlobal.carColors.
        if (colorIdx < 0)
        {
            data.color = cfg.color;
        }
        else
        {
            data.color = XGlobal.instance.carColors[colorIdx];
        }
        return data;
    }
}
