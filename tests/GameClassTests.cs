/*
 * Checks game classes one at a time: LocalDB's mission and achievement counters as cars, VIP and
 * stars change, XRoadSystem's node lookup and spline math on a 10 by 10 square, the millisecond
 * clock format, CircleQueue's overwrite order and a steering button that ramps while held. Tests
 * that touch saved state begin with TestGame.NewPlayer. The road tests build a fresh road through
 * Square. Where Host.Errors is checked at the end, any error logged during the test fails it.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Mission = XGameConfigs.MissionType;
using Content = MissionDlg.ContentType;

public class GameClassTests
{
    [Fact] // Car, VIP and star updates feed XGlobal.updateTask/updateAchieve; DriverInfo shows the completed count.
    public void Missions_ProgressAndAchievementCount()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        // A new player already counts one car toward TotalCar, so the first unlock below brings it
        // to 2.
        Assert.Equal(1, LocalDB.getMissionProgress(Mission.TotalCar, Content.Task, 3));

        LocalDB.updateCarUnlocked(15, true);
        // Unlocking car 15 a second time counts once, so both TotalCar counters read 2, not 3, and
        // car 15 also adds one to SRangeCar.
        LocalDB.updateCarUnlocked(15, true);
        Assert.Equal(2, LocalDB.getMissionProgress(Mission.TotalCar, Content.Task, 3));
        Assert.Equal(2, LocalDB.getMissionProgress(Mission.TotalCar, Content.Achievement, 0));
        Assert.Equal(1, LocalDB.getMissionProgress(Mission.SRangeCar, Content.Achievement, 5));

        LocalDB.updateVipLevel(0);
        Assert.Equal(1, LocalDB.getMissionProgress(Mission.Vip1, Content.Achievement, 4));

        LocalDB.updateSubLevelStar(0, 0, 3);
        // A lower result for the same sub level does not lower the total: 3 stars, then 2, leaves
        // 3.
        LocalDB.updateSubLevelStar(0, 0, 2);
        Assert.Equal(3, LocalDB.totalStar);
        Assert.False(LocalDB.isBigLevelUnlocked(1));
        LocalDB.updateSubLevelStar(0, 1, 3);
        LocalDB.updateSubLevelStar(0, 2, 3);
        // Three sub levels of big level 0 at 3 stars each give 9, which here unlocks big level 1
        // but not 2; both the unlock and the perfect first level show up as achievement progress.
        Assert.Equal(9, LocalDB.totalStar);
        Assert.Equal(9, LocalDB.getMissionProgress(Mission.TotalStar, Content.Task, 0));
        Assert.Equal(9, LocalDB.getMissionProgress(Mission.TotalStar, Content.Achievement, 1));
        Assert.True(LocalDB.isBigLevelUnlocked(1));
        Assert.False(LocalDB.isBigLevelUnlocked(2));
        Assert.Equal(1, LocalDB.getCurMaxBigLv());
        Assert.Equal(1, LocalDB.getMissionProgress(Mission.UnlockLevel2, Content.Achievement, 2));
        Assert.Equal(1, LocalDB.getMissionProgress(Mission.PerfectLevel1, Content.Achievement, 3));

        Assert.True(TestGame.Click("Btn-DriverInfo"));
        DriverInfo info = Object.FindObjectOfType<DriverInfo>();
        // The driver panel shows 4 of 6 achievements, the same count XGlobal holds, then 2 of 17
        // cars and 9 of 39 stars.
        Assert.Equal("4/6", info.achieveTxt.text);
        Assert.Equal(4, XGlobal.curCompleteAchieveCount);
        Assert.Equal("2/17", info.carTxt.text);
        Assert.Equal("9/39", info.starTxt.text);
        Assert.Equal("3/13", info.careerTxt.text);
        Assert.Empty(Host.Errors);
    }

    static XRoadSystem Square(bool antiClockwise)
    {
        TestGame.NewPlayer();
        // The corners run along +x, then +z, then -x, then back to the start, so each side is 10
        // units and the loop is 40.
        Vector3[] corners = { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10) };
        GameObject go = new GameObject("Road");
        // The component is added while the object is inactive, so its Awake and OnEnable wait for
        // SetActive(true) below, after pathNodes and antiClockwise are set.
        go.SetActive(false);
        XRoadSystem road = go.AddComponent<XRoadSystem>();
        road.pathNodes = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            road.pathNodes[i] = new GameObject("Node" + i).transform;
            road.pathNodes[i].position = corners[i];
        }
        road.antiClockwise = antiClockwise;
        go.SetActive(true);
        return road;
    }

    [Fact] // XRoadSystem: nearest node within the height range (else -1); next/prev wrap and follow antiClockwise.
    public void RoadSystem_NodesAndOrder()
    {
        XRoadSystem road = Square(false);
        // (9, 0.5, 2) is nearest to node 1 at (10, 0, 0); its 0.5 height is within a range of 1
        // but not 0.2, so the second lookup gives -1.
        Assert.Equal(1, road.GetNearestPathNode(new Vector3(9, 0.5f, 2), 1f));
        Assert.Equal(-1, road.GetNearestPathNode(new Vector3(9, 0.5f, 2), 0.2f));
        Assert.Equal(0, road.GetNextIndex(3));
        Assert.Equal(3, road.GetPrevIndex(0));
        Assert.Equal(2, road.GetNextIndex(1));

        road = Square(true);
        // With antiClockwise the order reverses: next of 0 is 3 and prev of 0 is 1, and node 1 now
        // faces node 0, along -x.
        Assert.Equal(3, road.GetNextIndex(0));
        Assert.Equal(0, road.GetPrevIndex(3));
        Assert.Equal(1, road.GetPrevIndex(0));
        Assert.True(Vector3.Distance(Vector3.left, road.GetPathNodeDirection(1)) < 1e-4f);
    }

    [Fact] // XRoadSystem spline: length, passed fraction, position and rotation round trip.
    public void RoadSystem_SplineRoundTrip()
    {
        XRoadSystem road = Square(false);
        Assert.Equal(40f, road.getSplineLength(), 4);
        float t = road.getPassedTimeOnSpline(new Vector3(11, 0, 5));
        // (11, 0, 5) projects onto the second side at (10, 0, 5), which is 10 + 5 = 15 units along
        // the 40-unit loop, so t = 15 / 40 = 0.375.
        Assert.Equal(0.375f, t, 4);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 5), road.getPositionOnSpline(t)) < 1e-3f);
        // Adding 1 to t gives the same point, so t wraps around the loop.
        Assert.True(Vector3.Distance(new Vector3(10, 0, 5), road.getPositionOnSpline(t + 1f)) < 1e-3f);
        Assert.True(Vector3.Distance(Vector3.forward, road.getRotationOnSpline(t) * Vector3.forward) < 1e-3f);
        // t = 0.6 is 24 units in, on the third side, heading along -x.
        Assert.True(Vector3.Distance(Vector3.left, road.getRotationOnSpline(0.6f) * Vector3.forward) < 1e-3f);
        Assert.Equal(0.9f, road.getPassedTimeOnSpline(road.getPositionOnSpline(0.9f)), 4);
    }

    [Fact] // XUtils.Tools: milliseconds as HH:MM:SS, hours past a day, negative as zero.
    public void Tools_HourTime()
    {
        // 3723999 ms is 3723 whole seconds, or 1 h 2 min 3 s; the spare 999 ms are dropped, not
        // rounded.
        Assert.Equal("01:02:03", XUtils.Tools.convertToHourTime(3723999));
        Assert.Equal("00:00:00", XUtils.Tools.convertToHourTime(-5000));
        // 100000000 ms is 100000 s: 27 h (97200 s), 46 min (2760 s) and 40 s, so the hours do not
        // wrap at 24.
        Assert.Equal("27:46:40", XUtils.Tools.convertToHourTime(100000000));
    }

    [Fact] // CircleQueue: FIFO ring; a push past capacity overwrites the head.
    public void CircleQueue_FifoOverwritesHead()
    {
        CircleQueue<string> q = new CircleQueue<string>(3);
        q.Push("a");
        q.Push("b");
        q.Push("c");
        // The capacity is 3, so pushing d drops a, the oldest; Count stays 3 and b becomes the
        // head.
        q.Push("d");
        Assert.Equal(3, q.Count);
        Assert.Equal("b", q[0]);
        Assert.Equal("d", q[2]);
        Assert.Equal("b", q.FrontValue);
        Assert.Equal("d", q.TailValue);
        Assert.Equal("b", q.Pop());
        // After b is popped, e goes in at the tail, so the order is c, d, e.
        q.Push("e");
        Assert.Equal(new[] { "c", "d", "e" }, new[] { q[0], q[1], q[2] });
        string v;
        Assert.True(q.Pop(out v) && q.Pop(out v) && q.Pop(out v));
        Assert.Equal("e", v);
        // Once the queue is empty, Pop(out) returns false, plain Pop returns null and TailValue is
        // null.
        Assert.False(q.Pop(out v));
        Assert.Null(q.Pop());
        Assert.Equal(0, q.Count);
        Assert.Null(q.TailValue);
    }

    [Fact] // XCarButtonInput: held, the value ramps to a negative maxValue and stops there; released, back to 0.
    public void ButtonInput_RampsTowardANegativeMax()
    {
        TestGame.NewPlayer();
        XCarButtonInput button = new GameObject("Steer").AddComponent<XCarButtonInput>();
        button.maxValue = -1f;
        Host.Frame();
        Host.PointerDown(button.gameObject);
        // One second of holding takes the value down to the negative maxValue of -1 and no
        // further; one second after release it is back at 0.
        Host.Run(1f);
        Assert.Equal(-1f, button.inputValue);
        Host.PointerUp(button.gameObject);
        Host.Run(1f);
        Assert.Equal(0f, button.inputValue);
        Assert.Empty(Host.Errors);
    }
}
