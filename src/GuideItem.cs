/*
 * A trigger volume that, the first time any collider belonging to the player car's hierarchy
 * enters it, stores its guide step in the shared static curGuideType and asks the game UI to show
 * that guide.
 */
using UnityEngine;

public class GuideItem : MonoBehaviour
{
    public enum GuideType
    {
        None,
        GuideEnd,
        SelectControl,
        Direction,
        Nitro1,
        Nitro2,
        Brake,
        Drift,
        Null,
    }

    static public bool forceGuiding = false;

    public GuideType guideType;

    static public GuideType curGuideType;
    private bool hittedCar;

    void Awake()
    {
        // Each instance's Awake resets the shared statics, so whatever guide step was current is
        // cleared when a GuideItem wakes.
        hittedCar = false;
        forceGuiding = false;
        curGuideType = GuideType.None;
        enabled = false;
    }

    void OnTriggerEnter(Collider col)
    {
        // hittedCar makes each item fire at most once, since nothing clears it after Awake.
        if (hittedCar)
            return;
        // Comparing root transforms lets a hit on any child collider of the car count as the car.
        Transform carRoot = col.transform.root;
        if (carRoot == RaceScene.instance.playerCar.trans)
        {
            hittedCar = true;
            curGuideType = guideType;
            GameUI.instance.showGuide(guideType);
        }
    }
}
