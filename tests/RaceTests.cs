/*
 * Plays races through a simulated host, frame by frame, and checks the racing rules: laps,
 * ranking, eliminations, stars, guide hints, nitro, drift, camera, light beam, reverse and wall
 * wear. StartRace resets the player and seeds randomness, then returns the race once the countdown
 * shows GO. Drive steers the player's car by pressing the on-screen steer buttons, and DriveUntil
 * repeats it with a fixed frame step. Place and Freeze stage exact positions for the ranking
 * checks. The game keeps its state in statics (RaceScene.instance, GameUI, LocalDB, GuideItem), so
 * each test starts from StartRace or TestGame.NewPlayer before touching them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    /// <summary>
    /// A fixed step of 30 frames per simulated second. A 120 s limit in DriveUntil is therefore
    /// about 3600 frames.
    /// </summary>
    const float Dt = 1f / 30f;

    /// <summary>
    /// The order matters. NewPlayer wipes the host and prefs first, so the seed and guide flag set
    /// after it are not lost. The returned race is already at GO, because TestGame.Race runs until
    /// the countdown shows it.
    /// </summary>
    static RaceScene StartRace(int big, int sub, bool guide = false)
    {
        TestGame.NewPlayer();
        // A fixed seed makes AI behaviour and outcomes repeat from run to run.
        UnityEngine.Random.InitState(7);
        LocalDB.updateForceGuide(guide);
        return TestGame.Race(big, sub);
    }

    static void Drive()
    {
        // No input is sent before the HUD is ready or after the race ends, so a finished race gets
        // no more presses.
        if (!GameUI.isReady || GameUI.levelComplete)
        {
            return;
        }
        XCarController car = RaceScene.instance.playerCar;
        // The target node is taken into the car's local space, where +z is ahead and +x is to the
        // right.
        Vector3 local = car.trans.InverseTransformPoint(XRoadSystem.instance.pathNodes[car.curTargetIdx].position);
        // The sine of the bearing to the target. For a node at local (1, 0, 10), side is 1/10.05 ≈
        // 0.0995, so right is pressed and left released. Inside ±0.05 (about 3°) both are
        // released. A node exactly at the car gives NaN, both comparisons are false, and both
        // buttons are released.
        float side = local.x / local.magnitude;
        Press(RaceScene.instance.uiSteerL, side < -0.05f);
        Press(RaceScene.instance.uiSteerR, side > 0.05f);
    }

    /// <summary>
    /// A down is sent on every call while held. An up is sent only if the input reports pressed, so
    /// a release never goes to a button that was not down.
    /// </summary>
    static void Press(XCarInput input, bool down)
    {
        if (down)
        {
            Host.PointerDown(input.gameObject);
        }
        else if (input.pressed)
        {
            Host.PointerUp(input.gameObject);
        }
    }

    /// <summary>
    /// Steering is applied before each frame, and the condition is checked after it. Returns false
    /// if time runs out before the condition holds.
    /// </summary>
    static bool DriveUntil(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += Dt)
        {
            Drive();
            Host.Frame(Dt);
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lifts every button the tests may hold, then lets half a second pass so the car settles
    /// before the next input.
    /// </summary>
    static void Release(RaceScene race)
    {
        Press(race.uiSteerL, false);
        Press(race.uiSteerR, false);
        Press(race.uiBrakeL, false);
        Press(race.uiNitroL, false);
        Host.Run(0.5f);
    }

    // Puts the given cars ahead (nodes 1-12 passed) and makes eliminations come every second.
    static void LeadAndEliminateFast(IEnumerable<XCarController> cars)
    {
        // Only the listed cars get these nodes, so every other racer ranks behind them and becomes
        // the one knocked out.
        foreach (XCarController c in cars)
        {
            for (int i = 1; i <= 12; i++)
            {
                c.addDetectedPoint(i);
            }
        }
        // The short run lets the ranking take up the new node counts before the interval is
        // shortened.
        Host.Run(0.3f);
        GameUI.instance.eliminateInterval = 1f;
    }

    /// <summary>
    /// Result is in the current rank order, with the player left out.
    /// </summary>
    static XCarController[] Ai(RaceScene race)
    {
        return race.getAllRankedRacers().Where(c => c != race.playerCar).ToArray();
    }

    /// <summary>
    /// Every ranked racer, the player's car included, must carry an XAICar, or GetComponent returns
    /// null and this throws. A kinematic body stays where Place puts it.
    /// </summary>
    static void Freeze(XCarController car)
    {
        car.enabled = false;
        car.GetComponent<XAICar>().enabled = false;
        car.GetComponent<Rigidbody>().isKinematic = true;
    }

    /// <summary>
    /// Puts the car at fraction along between node fromNode and the next node, wrapping from the
    /// last node to 0, and faces it along that segment. Its lap lists are reset to nodes
    /// 0..nodes-1. Example: Place(p, 4, 0.1f, 5, 5) puts it 10% from node 4 toward node 5, with
    /// nodes 0–4 passed and node 5 as target.
    /// </summary>
    static void Place(XCarController car, int fromNode, float along, int nodes, int target)
    {
        Transform[] n = XRoadSystem.instance.pathNodes;
        Vector3 a = n[fromNode].position;
        Vector3 b = n[(fromNode + 1) % n.Length].position;
        car.trans.position = Vector3.Lerp(a, b, along) + Vector3.up * 0.1f;
        car.trans.rotation = Quaternion.LookRotation(b - a);
        car.curLapDetectList.Clear();
        car.totalLapDetectList.Clear();
        for (int i = 0; i < nodes; i++)
        {
            car.addDetectedPoint(i);
        }
        car.curTargetIdx = target;
    }

    [Fact] // Racers configured beyond the free start points are not placed, so they are neither ranked nor counted.
    public void RacersBeyondTheStartPointsAreLeftOut()
    {
        TestGame.NewPlayer();
        TestGame.Garage();
        XGameConfigs.Match match = XGameConfigs.instance.matchLevels[0].matches[0];
        XGameConfigs.Racer[] racers = match.racers;
        // matchLevels is shared config that later tests read, so the finally block always puts the
        // original list back.
        try
        {
            // Concatenating the list with itself doubles the configured racers. The checks below
            // expect the racers that are placed, ranked and counted to stop at six.
            match.racers = racers.Concat(racers).ToArray();
            RaceScene race = TestGame.Race(0, 0);
            Host.Run(1f);
            Assert.Equal(6, race.getAllRankedRacers().Length);
            Assert.Equal(6, race.getRacerCount());
            Assert.EndsWith("/6", GameUI.instance.rankTxt.text);
            Assert.Empty(Host.Errors);
        }
        finally
        {
            match.racers = racers;
        }
    }

    // A normal race ends after its laps (through the lap trigger) with stars by rank and the best time saved.
    [Fact]
    public void NormalRaceEndsAfterItsLapsAndSavesStarsAndBestTime()
    {
        RaceScene race = StartRace(0, 0);
        // Lowered after the race has started. The "1/1" check below shows the HUD and the finish
        // read the changed value.
        XGlobal.instance.curCfgMatch.lap = 1;
        XCarController car = race.playerCar;

        // Drive keeps steering the player until the finish flag is set, or fails after 120 s.
        Assert.True(DriveUntil(() => GameUI.levelComplete, 120f));

        Assert.Equal(1, car.getCurLap());
        Assert.Equal("1/1", GameUI.instance.lapTxt.text);
        int rank = race.getPlayerRankIdx();
        Assert.InRange(rank, 1, 6);
        // Rank 1, 2, 3 gives 3, 2, 1 stars; ranks 4–6 give 0.
        int star = rank <= 3 ? 4 - rank : 0;
        Assert.Equal(star, LocalDB.getSubLevelStar(0, 0));
        Assert.Equal(car.totalRunTime, LocalDB.getLevelBestTime(0, 0));
        Assert.True(GameUI.instance.resultPanel.activeSelf);
        Assert.Equal(rank.ToString(), GameUI.instance.resultRankTxt.text);
        Assert.Equal(star.ToString(), GameUI.instance.resultStarTxt.text);
        // The run time must stop at the finish, so a further second leaves it unchanged.
        float time = car.totalRunTime;
        Host.Run(1f);
        Assert.Equal(time, car.totalRunTime);
        // After the finish the player's car is flagged as AI-driven.
        Assert.True(car.isAI);
        Assert.Empty(Host.Errors);
    }

    // Rule: the race clock (run time, elimination interval) starts at the go, not during the start cameras and countdown.
    [Fact]
    public void RaceClockStartsAtTheGo()
    {
        RaceScene race = StartRace(0, 1);
        // At GO the clock has only just started, so start cameras and countdown did not advance
        // it.
        Assert.InRange(race.playerCar.totalRunTime, 0f, 0.1f);
        // Half a second short of the interval, no one is out yet. One second later exactly one
        // racer is.
        Host.Run(GameUI.instance.eliminateInterval - 0.5f);
        Assert.DoesNotContain(race.getAllRankedRacers(), c => c.eliminated);
        Host.Run(1f);
        Assert.Single(race.getAllRankedRacers(), c => c.eliminated);
        Assert.Empty(Host.Errors);
    }

    // Rule: the HUD shows the match's lap count (none in an elimination match) and the player's rank over the racers left, from the start and after eliminations.
    [Fact]
    public void HudShowsLapsAndRankOverTheRacersLeft()
    {
        RaceScene race = StartRace(0, 0);
        // The match shows "1/2", so it has two laps and the player is on the first.
        Host.Run(3.5f);
        Assert.Equal("1/2", GameUI.instance.lapTxt.text);
        Assert.Equal(race.getPlayerRankIdx() + "/6", GameUI.instance.rankTxt.text);

        // A second race in the same test starts from a fresh player through StartRace.
        race = StartRace(0, 1);
        // In the elimination match the lap text is hidden from the start.
        Assert.False(GameUI.instance.lapTxt.gameObject.activeSelf);
        Host.Run(3.5f);
        // With the player leading and one-second knockouts, two cars go within 3 s, leaving 4 and
        // the player at 1/4.
        LeadAndEliminateFast(new[] { race.playerCar });
        Assert.True(Host.RunUntil(() => race.getRacerCount() == 4, 3f));
        Assert.Equal("1/4", GameUI.instance.rankTxt.text);
        Assert.Empty(Host.Errors);
    }

    // Rule: stars are 0/1/2/3 for rank 4+/3/2/1, they only go up, and a normal match keeps the lower time.
    [Fact]
    public void StarsFollowTheRankAndTheBestTimeIsTheLowest()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        // Row by row: rank 5 at 50 s gives 0 stars and best 50. Rank 3 at 60 s gives 1 star, but
        // the best stays 50. Rank 2 at 40 s gives 2 stars and best 40. Rank 1 at 45 s gives 3
        // stars, with best still 40. Rank 4 at 30 s keeps 3 stars and lowers the best to 30.
        int[] ranks = { 5, 3, 2, 1, 4 };
        float[] times = { 50f, 60f, 40f, 45f, 30f };
        int[] stars = { 0, 1, 2, 3, 3 };
        float[] best = { 50f, 50f, 40f, 40f, 30f };
        for (int i = 0; i < ranks.Length; i++)
        {
            // Cleared each pass so gameOver scores the race again.
            GameUI.levelComplete = false;
            car.rankIdx = ranks[i];
            car.totalRunTime = times[i];
            // gameOver is called directly, so rank and time come only from the values set above.
            GameUI.instance.gameOver();
            Assert.Equal(stars[i], LocalDB.getSubLevelStar(0, 0));
            Assert.Equal(best[i], LocalDB.getLevelBestTime(0, 0));
        }
        // The total equals this sub-level's best of 3, not a sum of the five results (9).
        Assert.Equal(3, LocalDB.totalStar);
        Assert.Empty(Host.Errors);
    }

    // AI racers drive along the path nodes, recording each node they pass in order.
    [Fact]
    public void AiRacersAdvanceAlongTheNodes()
    {
        RaceScene race = StartRace(0, 0);
        XCarController[] ai = Ai(race);
        // Six racers in this match: the player and five AI.
        Assert.Equal(5, ai.Length);

        Host.Run(10f);

        foreach (XCarController c in ai)
        {
            List<int> passed = c.curLapDetectList;
            Assert.Subset(new HashSet<int>(passed), new HashSet<int> { 1, 2, 3 });
            // The target is the node after the last one recorded, wrapping at NodeCount. A last
            // node of 3 gives target 4; a last node of NodeCount-1 gives 0.
            Assert.Equal((passed[passed.Count - 1] + 1) % RaceTrack.NodeCount, c.curTargetIdx);
            Vector3 local = c.trans.InverseTransformPoint(XRoadSystem.instance.pathNodes[c.curTargetIdx].position);
            // The target must lie within 45° of straight ahead, which holds when z > |x|.
            Assert.True(local.z > Mathf.Abs(local.x), c.playerName + " heads off its target node");
        }
        Assert.Empty(Host.Errors);
    }

    // Ranking by lap, then nodes passed, then distance to the target node; the car ahead is shown.
    [Fact]
    public void RankingGoesByLapThenNodesThenDistance()
    {
        RaceScene race = StartRace(0, 0);
        // The cars have moved off before the racers are frozen and staged.
        Host.Run(5.5f);
        XCarController p = race.playerCar;
        XCarController[] ai = Ai(race).Reverse().ToArray();
        foreach (XCarController c in race.getAllRankedRacers())
        {
            Freeze(c);
        }
        // Staging: ai[0] has passed 0–18 and is then given lap 1, so it leads on laps. ai[1] has
        // 20 nodes, ai[2] has 6, and ai[4] has 4. ai[3] and the player both have 5, so distance to
        // node 5 decides: 0.5 along is nearer than 0.1.
        Place(ai[0], 0, 0.2f, 19, 19);
        Place(ai[1], 8, 0.5f, 20, 0);
        Place(ai[2], 2, 0.5f, 6, 6);
        Place(ai[3], 4, 0.5f, 5, 5);
        Place(p, 4, 0.1f, 5, 5);
        Place(ai[4], 3, 0.9f, 4, 4);
        Host.Run(0.2f);
        ai[0].updateLap(1);
        Assert.Equal(1, ai[0].getCurLap());

        Host.Run(0.5f);

        Assert.Equal(new[] { ai[0], ai[1], ai[2], ai[3], p, ai[4] }, race.getAllRankedRacers());
        Assert.Equal(5, p.rankIdx);
        Assert.Equal("5/6", GameUI.instance.rankTxt.text);
        Assert.True(GameUI.instance.frontCarTxt.gameObject.activeSelf);
        // The front-car text is the name, a space, the distance cut to whole metres, and "m". For
        // example, 7.8 becomes "7m".
        Assert.Equal(ai[3].playerName + " " + (int)Vector3.Distance(p.trans.position, ai[3].trans.position) + "m", GameUI.instance.frontCarTxt.text);

        // ai[4] now sits at 0.15 on the player's segment, just ahead of the player's 0.1, so it
        // overtakes on distance alone.
        Place(ai[4], 4, 0.15f, 5, 5);
        Host.Run(0.5f);
        Assert.Equal(new[] { ai[0], ai[1], ai[2], ai[3], ai[4], p }, race.getAllRankedRacers());
        Assert.Equal("6/6", GameUI.instance.rankTxt.text);
        Assert.StartsWith(ai[4].playerName + " ", GameUI.instance.frontCarTxt.text);
        Assert.Empty(Host.Errors);
    }

    // Rule: a lap counts at the lap trigger only once all but one node were passed this lap.
    [Fact]
    public void LapCountsOnlyAfterAllButOneNode()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        Transform[] n = XRoadSystem.instance.pathNodes;
        // A point 12 units behind node 0, on the line from node 1 through node 0, so driving ahead
        // crosses the lap trigger at node 0.
        Vector3 back = n[0].position - (n[1].position - n[0].position).normalized * 12f + Vector3.up * 0.1f;
        Quaternion ahead = Quaternion.LookRotation(n[1].position - n[0].position);

        Place(car, 0, 0f, 0, 2);
        car.trans.position = back;
        car.trans.rotation = ahead;
        // Nodes 1 and 3–19 are marked passed, 18 in all. Nodes 0 and 2 are missing.
        car.addDetectedPoint(1);
        for (int i = 3; i < 20; i++)
        {
            car.addDetectedPoint(i);
        }
        Assert.Equal(18, car.curLapDetectList.Count);
        // Runs until node 0 is 5 units behind the car. With two nodes missing, the crossing counts
        // no lap and clears nothing.
        Assert.True(Host.RunUntil(() => car.trans.InverseTransformPoint(n[0].position).z < -5f, 10f));
        Assert.Equal(0, car.getCurLap());
        Assert.Equal(18, car.curLapDetectList.Count);

        car.trans.position = back;
        car.trans.rotation = ahead;
        // With node 0 added, only node 2 is missing, which is all but one. The next crossing
        // counts the lap and clears this lap's list.
        car.addDetectedPoint(0);
        Assert.True(Host.RunUntil(() => car.getCurLap() == 1, 10f));
        Assert.Empty(car.curLapDetectList);
        // "2/2" shows the second of two laps is under way, and the race is not over.
        Assert.Equal("2/2", GameUI.instance.lapTxt.text);
        Assert.False(GameUI.levelComplete);
        Assert.Empty(Host.Errors);
    }

    // The wrong-way warning comes on when the player turns around and goes off when it turns back.
    [Fact]
    public void WrongWayWarningOnAndOff()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        Host.Run(3f);
        Assert.False(race.reverseDir);
        int passed = car.curLapDetectList.Count;

        // Turning the car around makes it head against the node order.
        car.trans.rotation = Quaternion.LookRotation(-car.trans.forward);
        Host.Run(0.5f);
        Assert.True(race.reverseDir);
        Assert.True(GameUI.instance.reverseTip.activeSelf);
        // Going the wrong way drops passed nodes from this lap's list. Turning back must restore
        // the count exactly.
        Assert.True(car.curLapDetectList.Count < passed);

        car.trans.rotation = Quaternion.LookRotation(-car.trans.forward);
        Host.Run(0.5f);
        Assert.False(race.reverseDir);
        Assert.False(GameUI.instance.reverseTip.activeSelf);
        Assert.Equal(passed, car.curLapDetectList.Count);
        Assert.Empty(Host.Errors);
    }

    // An elimination match knocks out the last-ranked car every interval and ends when one is left.
    [Fact]
    public void EliminationRemovesTheLastCarUntilOneIsLeft()
    {
        RaceScene race = StartRace(0, 1);
        XCarController p = race.playerCar;
        Host.Run(3.5f);
        LeadAndEliminateFast(new[] { p });
        List<XCarController> out_ = new List<XCarController>();
        // Stops early once the race ends. The 10 s limit covers five knockouts at one-second
        // intervals.
        for (float t = 0; t < 10f && !GameUI.levelComplete; t += Dt)
        {
            // The last racer still in is taken before the frame, so any AI knocked out in that
            // frame must be this car.
            XCarController last = race.getAllRankedRacers().Last(c => !c.eliminated);
            Host.Frame(Dt);
            foreach (XCarController c in race.getAllRankedRacers())
            {
                if (c.eliminated && c != p && !out_.Contains(c))
                {
                    Assert.Same(last, c);
                    Assert.False(c.gameObject.activeSelf);
                    out_.Add(c);
                    // Racers left equals six minus the AI knocked out so far.
                    Assert.Equal(6 - out_.Count, race.getRacerCount());
                }
            }
        }
        Assert.True(GameUI.levelComplete);
        Assert.Equal(5, out_.Count);
        // At the end the winning player is flagged eliminated too, yet ranked 1 with 3 stars and
        // the time saved.
        Assert.True(p.eliminated);
        Assert.Equal(1, race.getPlayerRankIdx());
        Assert.Equal(3, LocalDB.getSubLevelStar(0, 1));
        Assert.Equal(p.totalRunTime, LocalDB.getLevelBestTime(0, 1));
        Assert.Empty(Host.Errors);
    }

    // Rule: when the player is the one knocked out, the race ends at once with the player's rank.
    [Fact]
    public void EliminatingThePlayerEndsTheRace()
    {
        RaceScene race = StartRace(0, 1);
        XCarController p = race.playerCar;
        Host.Run(3.5f);
        // Every AI is pushed ahead, so the player ranks last and is the next one knocked out.
        LeadAndEliminateFast(Ai(race));
        // The 0.1 s limit expects the knockout within a few frames once the interval drops to one
        // second.
        Assert.True(Host.RunUntil(() => GameUI.levelComplete, 0.1f));
        Assert.True(p.eliminated);
        Assert.Equal(6, race.getPlayerRankIdx());
        Assert.Equal("6/6", GameUI.instance.rankTxt.text);
        Assert.Equal(0, LocalDB.getSubLevelStar(0, 1));
        // No AI is knocked out, either at the end or two seconds later, so eliminations stop once
        // the race is over.
        Assert.All(Ai(race), c => Assert.False(c.eliminated));
        float time = p.totalRunTime;
        Host.Run(2f);
        Assert.Equal(time, p.totalRunTime);
        Assert.All(Ai(race), c => Assert.False(c.eliminated));
        Assert.Empty(Host.Errors);
    }

    // Forced guiding locks the buttons; each hint shows once and unlocks what it teaches; GuideEnd ends and saves it.
    [Fact]
    public void GuideTriggersShowHintsOnceAndGuideEndSavesIt()
    {
        RaceScene race = StartRace(0, 0, true);
        XCarController car = race.playerCar;
        GameUI ui = GameUI.instance;
        Assert.True(GuideItem.forceGuiding);
        // While guiding is forced, all four buttons start locked, and a press on a locked one does
        // not register.
        Assert.False(ui.steerLBtn.interactable || ui.steerRBtn.interactable || ui.brakeBtn.interactable || ui.nitroBtn.interactable);
        Host.PointerDown(race.uiSteerL.gameObject);
        Assert.False(race.uiSteerL.pressed);

        // The car is not steered here, so the first hint must come from the race running on its
        // own.
        Assert.True(Host.RunUntil(() => ui.guideTxt.gameObject.activeSelf, 10f));
        Assert.Equal(GuideItem.GuideType.Direction, GuideItem.curGuideType);
        Assert.Equal("Direction", ui.guideTxt.text);
        Assert.True(ui.steerLBtn.interactable && ui.steerRBtn.interactable);
        Assert.False(ui.brakeBtn.interactable || ui.nitroBtn.interactable);
        // Pressing right both registers and dismisses the hint, and unlocks brake and nitro.
        Host.PointerDown(race.uiSteerR.gameObject);
        Assert.True(race.uiSteerR.pressed);
        Assert.False(ui.guideTxt.gameObject.activeSelf);
        Assert.True(ui.brakeBtn.interactable && ui.nitroBtn.interactable);

        // For the nitro hint, only nitro stays unlocked.
        Assert.True(DriveUntil(() => ui.guideTxt.gameObject.activeSelf, 20f));
        Assert.Equal(GuideItem.GuideType.Nitro1, GuideItem.curGuideType);
        Assert.True(ui.nitroBtn.interactable);
        Assert.False(ui.steerLBtn.interactable || ui.steerRBtn.interactable || ui.brakeBtn.interactable);
        Host.PointerDown(race.uiNitroL.gameObject);
        Assert.Equal(XCarController.NosState.Step1, car.nitroState);
        Assert.False(ui.guideTxt.gameObject.activeSelf);
        // Released so the nitro button is not left held while Drive steers on.
        Host.PointerUp(race.uiNitroL.gameObject);

        Assert.True(DriveUntil(() => GuideItem.curGuideType == GuideItem.GuideType.GuideEnd, 20f));
        Assert.False(GuideItem.forceGuiding);
        Assert.False(LocalDB.hasForceGuide);
        // The default of 1 makes a missing key fail, so GuideEnd must have written 0.
        Assert.Equal(0, PlayerPrefs.GetInt("ForceGd", 1));
        Assert.False(ui.guideTxt.gameObject.activeSelf);

        // Buttons are released first so a held steer does not turn the car on the run below.
        Release(race);
        Transform[] n = XRoadSystem.instance.pathNodes;
        // Replays the stretch from node 0 toward node 1 with no input. No hint may return, and the
        // type stays GuideEnd.
        car.trans.position = n[0].position + Vector3.up * 0.1f;
        car.trans.rotation = Quaternion.LookRotation(n[1].position - n[0].position);
        Assert.True(Host.RunUntil(() => car.trans.InverseTransformPoint(n[1].position).z < 15f, 3f));
        Assert.False(ui.guideTxt.gameObject.activeSelf);
        Assert.Equal(GuideItem.GuideType.GuideEnd, GuideItem.curGuideType);
        Assert.Empty(Host.Errors);
    }

    // Nitro steps None → Step1 → Step2 on presses and back to None when the tank runs dry; brake cancels it.
    [Fact]
    public void NitroStepsAndRunsDry()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        GameUI ui = GameUI.instance;
        GameObject nitro = race.uiNitroL.gameObject;
        Host.Run(2f);

        // A tap moves None to Step1, and holding the brake briefly drops it back to None.
        Host.PointerDown(nitro);
        Host.PointerUp(nitro);
        Assert.Equal(XCarController.NosState.Step1, car.nitroState);
        Assert.True(ui.nitro1Bg.activeSelf);
        Host.PointerDown(race.uiBrakeL.gameObject);
        Host.Run(0.05f);
        Host.PointerUp(race.uiBrakeL.gameObject);
        Assert.Equal(XCarController.NosState.None, car.nitroState);
        Assert.False(ui.nitro1Bg.activeSelf);

        // A second tap 0.05 s after the first moves to Step2 and counts one perfect nitro.
        Host.PointerDown(nitro);
        Host.PointerUp(nitro);
        Host.Run(0.05f);
        float fill = ui.nitroBar.fillAmount;
        Host.PointerDown(nitro);
        Host.PointerUp(nitro);
        Assert.Equal(XCarController.NosState.Step2, car.nitroState);
        Assert.True(ui.nitro2Bg.activeSelf && !ui.nitro1Bg.activeSelf);
        Assert.Equal(1, ui.perfectNitroCount);
        Assert.Equal("Perfect Nitro x1", ui.tipTxt.text);
        Host.Run(0.5f);
        // In Step2 the bar drains over time.
        Assert.True(ui.nitroBar.fillAmount < fill);

        // The tank runs dry within 3 s, returning to None with an empty bar. A tap on an empty
        // tank starts nothing.
        Assert.True(Host.RunUntil(() => car.nitroState == XCarController.NosState.None, 3f));
        Assert.False(ui.nitro2Bg.activeSelf);
        Assert.Equal(0f, ui.nitroBar.fillAmount);
        Host.PointerDown(nitro);
        Host.PointerUp(nitro);
        Assert.Equal(XCarController.NosState.None, car.nitroState);
        Assert.Empty(Host.Errors);
    }

    // Steer + brake at speed starts a drift that fills the tank; release ends it (DriftOver, Run); nitro cancels one.
    [Fact]
    public void DriftStartsWithSteerAndBrakeAndEndsOnRelease()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        List<XCarController.CarState> states = new List<XCarController.CarState>();
        // Records every state change in order, so the first change after releasing steer can be
        // checked.
        car.OnStateChanged += st => states.Add(st);
        Assert.True(DriveUntil(() => car.currentSpeedKPH > 60f, 10f));
        // The steer buttons are released so the drift starts from neutral input.
        Release(race);

        // Steer left held, then brake pressed briefly at over 60 km/h, starts a left drift.
        Host.PointerDown(race.uiSteerL.gameObject);
        Host.Run(0.1f);
        Host.PointerDown(race.uiBrakeL.gameObject);
        Host.Run(0.1f);
        Host.PointerUp(race.uiBrakeL.gameObject);
        Assert.Equal(XCarController.CarState.Drift, car.state);
        Assert.Equal(XCarController.SteerDirection.Left, car.driftDirection);
        float fill = GameUI.instance.nitroBar.fillAmount;
        Host.Run(0.2f);
        Assert.Equal(XCarController.CarState.Drift, car.state);
        // A left drift turns the car angle negative, and drifting raises the nitro bar.
        Assert.True(car.carAngle < -1f);
        Assert.True(GameUI.instance.nitroBar.fillAmount > fill);

        states.Clear();
        Host.PointerUp(race.uiSteerL.gameObject);
        // After steer is released the drift ends within 0.6 s, speed stays above driftMinSpeed,
        // and the state passes DriftOver before Run.
        Assert.True(Host.RunUntil(() => car.state != XCarController.CarState.Drift, 0.6f));
        Assert.True(car.currentSpeedKPH > car.driftMinSpeed);
        Assert.True(Host.RunUntil(() => car.state == XCarController.CarState.Run, 2f));
        Assert.Equal(XCarController.CarState.DriftOver, states[0]);

        Assert.True(DriveUntil(() => car.currentSpeedKPH > 60f, 10f));
        Release(race);
        Host.PointerDown(race.uiSteerL.gameObject);
        Host.Run(0.1f);
        Host.PointerDown(race.uiBrakeL.gameObject);
        Host.Run(0.1f);
        Assert.Equal(XCarController.CarState.Drift, car.state);
        // Pressing nitro mid-drift returns the state to Run and starts Step1.
        Host.PointerDown(race.uiNitroL.gameObject);
        Assert.Equal(XCarController.CarState.Run, car.state);
        Assert.Equal(XCarController.NosState.Step1, car.nitroState);
        Assert.Empty(Host.Errors);
    }

    // The HUD's camera button cycles Mode1 → Mode2 → Mode3 → Mode1, each applied to the view and saved in LocalDB.camMode.
    [Fact]
    public void CameraModeCyclesAndIsSaved()
    {
        RaceScene race = StartRace(0, 0);
        Transform cam = XCarCamera.instance.transform;
        // Horizontal distance only; the height difference is ignored.
        Func<float> dis = () =>
        {
            Vector3 d = cam.position - race.playerCar.trans.position;
            d.y = 0;
            return d.magnitude;
        };
        // Default mode 1 places the camera 8 units behind.
        Assert.Equal(1, LocalDB.camMode);
        Host.Frame();
        Assert.Equal(8f, dis(), 0.05f);

        // Clicks go 1 → 2 → 0 → 1. Mode 1 keeps 8 units, the others 6, and mode 2 also pitches
        // down 9.5°.
        int[] modes = { 2, 0, 1 };
        foreach (int mode in modes)
        {
            Assert.True(TestGame.Click("Cam"));
            Assert.Equal(mode, LocalDB.camMode);
            Assert.Equal(mode, PlayerPrefs.GetInt("CamMode", -1));
            Assert.Equal(mode == 1 ? 8f : 6f, dis(), 0.05f);
            if (mode == 2)
            {
                Assert.Equal(9.5f, cam.eulerAngles.x, 0.05f);
            }
        }

        // Moves from mode 1 to 2. The next race keeps prefs (no NewPlayer), so its pitch of 9.5°
        // shows the saved mode is loaded.
        XCarCamera.instance.changeCamMode();
        TestGame.Race(0, 0);
        Host.Frame();
        Assert.Equal(9.5f, XCarCamera.instance.transform.eulerAngles.x, 0.05f);
        Assert.Empty(Host.Errors);
    }

    // The light beam is seen from the chase camera; its alpha is its curve at (angle between its up and the camera's forward) / maxAngle.
    [Fact]
    public void LightRayAlphaFollowsTheViewAngle()
    {
        RaceScene race = StartRace(0, 0);
        CarLightRay ray = race.playerCar.trans.Find("LightRay").GetComponent<CarLightRay>();
        Host.Run(0.1f);
        Assert.True(ray.meshRenderer.material.color.a > 0.5f);
        // The follow camera is disabled so the loop sets the main camera's rotation itself.
        XCarCamera.instance.enabled = false;
        Transform cam = Camera.main.transform;
        float[] angles = { 0f, 30f, 60f, 90f, 150f };
        // Expected alpha falls from 1 at 0° to 0 by 90° and stays 0 beyond, within 0.03.
        float[] alphas = { 1f, 0.6f, 0.2f, 0f, 0f };
        for (int i = 0; i < angles.Length; i++)
        {
            Vector3 up = ray.transform.up;
            Vector3 side = Vector3.Cross(up, ray.transform.forward).normalized;
            // Tilts the ray's up by the given angle about the side axis and looks along it. The
            // camera's forward then makes exactly that angle with the ray's up.
            cam.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(angles[i], side) * up, side);
            Host.Run(0.1f);
            Assert.Equal(alphas[i], ray.meshRenderer.material.color.a, 0.03f);
        }
        Assert.Empty(Host.Errors);
    }

    // Rule: holding the brake reverses the car at no more than a fifth of its top speed.
    [Fact]
    public void ReverseIsCappedAtAFifthOfTopSpeed()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        // Holding the brake from a standstill reaches Reverse within 3 s.
        Host.PointerDown(race.uiBrakeL.gameObject);
        Assert.True(Host.RunUntil(() => car.state == XCarController.CarState.Reverse, 3f));
        // Starts at 0 and keeps the minimum, so it records the fastest backward speed as a
        // negative number.
        float slowest = 0;
        for (float t = 0; t < 4f; t += Dt)
        {
            Host.Frame(Dt);
            slowest = Mathf.Min(slowest, car.currentSpeedKPH);
        }
        // For a 200 km/h top speed, the slowest speed must lie between -41 and -39.
        Assert.InRange(slowest, -car.topSpeedKPH / 5f - 1f, -car.topSpeedKPH / 5f + 1f);
        Assert.Empty(Host.Errors);
    }

    // Rule: the player's car hitting a wall adds 0.1 maintenance wear for the race.
    [Fact]
    public void WallHitAddsMaintenanceWear()
    {
        RaceScene race = StartRace(0, 0);
        XCarController car = race.playerCar;
        Host.Run(3f);
        // Aims the moving car along world +x so it runs into a wall.
        car.trans.rotation = Quaternion.LookRotation(Vector3.right);
        Assert.True(Host.RunUntil(() => GameUI.instance.reduceMaintainNum > 0f, 5f));
        // The range allows one or two hits of 0.1.
        Assert.InRange(GameUI.instance.reduceMaintainNum, 0.09f, 0.21f);
        Assert.Empty(Host.Errors);
    }
}
