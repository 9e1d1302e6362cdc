/*
 * Keeps race state in three static flags that other code reads: isReady from the start of the
 * countdown, gamePause until GO, and levelComplete once gameOver runs; Awake resets them because
 * static fields outlive the scene. Start shows each start camera for startCamTime seconds and then
 * calls RaceScene.StartRacing, and startCountDown runs 3, 2, 1, GO before its callback. While the
 * race runs, Update refreshes the timer and, in elimination matches, removes a car every
 * eliminateInterval seconds. The other public methods update the HUD for lap, rank, nitro, tips,
 * the car ahead, driving backwards and tutorial hints, and gameOver scores and saves the race
 * once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-race HUD: start cameras, countdown, lap/rank/nitro/tip displays, tutorial hints,
/// elimination ticks and the result.
/// </summary>
public class GameUI : MonoBehaviour
{
    /// <summary>
    /// resetTip writes text only for SafeDrive and PerfectNitro; DriftDis and FlyTime text comes
    /// from updateDriftDis and updateFlyTime while that tip is current.
    /// </summary>
    public enum TipType
    {
        SafeDrive,
        DriftDis,
        FlyTime,
        PerfectNitro
    }

    public static GameUI instance;
    public static bool isReady;
    public static bool gamePause;
    public static bool levelComplete;

    public Text lapTxt;
    public Text rankTxt;
    public Text timeTxt;
    public Text countDownTxt;
    public Text tipTxt;
    public Text frontCarTxt;
    public Text guideTxt;
    public GameObject reverseTip;
    public Image nitroBar;
    public GameObject nitro1Bg;
    public GameObject nitro2Bg;
    public Button steerLBtn;
    public Button steerRBtn;
    public Button brakeBtn;
    public Button nitroBtn;
    public GameObject resultPanel;
    public Text resultRankTxt;
    public Text resultTimeTxt;
    public Text resultStarTxt;
    public float startCamTime = 2f;
    public float eliminateInterval = 15f;

    public int perfectNitroCount;
    public int safeDriveCount;
    /// <summary>
    /// Truncated to an int and passed to LocalDB.updateCarReducedMaintainNum in gameOver.
    /// </summary>
    public float reduceMaintainNum;
    public float totalDriftDis;
    public float totalFlyTime;

    private TipType curTip;
    private string frontCarName;
    private float eliminateTime;

    void Awake()
    {
        instance = this;
        isReady = false;
        // Nothing runs, and no race time counts, until the go.
        gamePause = true;
        levelComplete = false;
    }

    void Start()
    {
        // Elimination matches have no lap UI.
        lapTxt.gameObject.SetActive(XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination);
        updateLap(0);
        updateRankIdx(RaceScene.instance.getPlayerRankIdx());
        StartCoroutine(playStartCams());
    }

    IEnumerator playStartCams()
    {
        // With the single path set RaceTrack builds, this waits one startCamTime, 2 s by default,
        // before racing starts.
        for (int i = 0; i < RaceScene.instance.startCamPath.pathSet.Length; i++)
        {
            RaceScene.instance.showStartCam(i);
            yield return new WaitForSeconds(startCamTime);
        }
        RaceScene.instance.StartRacing();
    }

    public void startCountDown(Action onComplete)
    {
        // isReady turns true as the countdown starts, but gamePause stays true until GO, so Update
        // still skips the timer through 3, 2, 1.
        isReady = true;
        StartCoroutine(countDown(onComplete));
    }

    IEnumerator countDown(Action onComplete)
    {
        countDownTxt.gameObject.SetActive(true);
        for (int i = 3; i > 0; i--)
        {
            countDownTxt.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }
        countDownTxt.text = "GO";
        // Unpausing before onComplete lets the callback see a running race; the GO text stays one
        // more second.
        gamePause = false;
        onComplete();
        yield return new WaitForSeconds(1f);
        countDownTxt.gameObject.SetActive(false);
    }

    void Update()
    {
        if (!isReady || gamePause || levelComplete)
        {
            return;
        }
        timeTxt.text = RaceScene.instance.playerCar.totalRunTime.ToString("0.00");
        if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination)
        {
            // Reset to zero rather than reduced by the interval, so the overshoot of the last
            // frame is dropped each time.
            eliminateTime += Time.deltaTime;
            if (eliminateTime >= eliminateInterval)
            {
                eliminateTime = 0;
                RaceScene.instance.eliminateCar();
                // The rank is refreshed only if the elimination left the race running.
                if (!levelComplete)
                {
                    updateRankIdx(RaceScene.instance.getPlayerRankIdx());
                }
            }
        }
    }

    public void updateLap(int lap)
    {
        int total = XGlobal.instance.curCfgMatch.lap;
        // lap counts completed laps, so the shown lap is the next one, capped at the total: with 3
        // laps, 0 shows 1/3 and 3 shows 3/3.
        lapTxt.text = Mathf.Min(lap + 1, total) + "/" + total;
    }

    public void updateRankIdx(int rank)
    {
        rankTxt.text = rank + "/" + RaceScene.instance.getRacerCount();
    }

    public void updateNitroBar(float value, bool effect = false)
    {
        // value is on a 0 to 100 scale: 50 fills half the bar.
        nitroBar.fillAmount = value / 100f;
    }

    public void showNitro1Bg(bool show)
    {
        nitro1Bg.SetActive(show);
    }

    public void showNitro2Bg(bool show)
    {
        nitro2Bg.SetActive(show);
    }

    public void resetTip(TipType type, bool show = true)
    {
        if (show)
        {
            curTip = type;
            tipTxt.gameObject.SetActive(true);
            switch (type)
            {
                case TipType.SafeDrive:
                    tipTxt.text = "Safe Drive x" + safeDriveCount;
                    break;
                case TipType.PerfectNitro:
                    tipTxt.text = "Perfect Nitro x" + perfectNitroCount;
                    break;
                default:
                    tipTxt.text = string.Empty;
                    break;
            }
        }
        else if (curTip == type)
        {
            tipTxt.gameObject.SetActive(false);
        }
    }

    public void updateDriftDis(float dis)
    {
        if (curTip == TipType.DriftDis)
        {
            tipTxt.text = "Drift " + (int)dis + "m";
        }
    }

    public void updateFlyTime(float time)
    {
        if (curTip == TipType.FlyTime)
        {
            tipTxt.text = "Fly " + time.ToString("0.0") + "s";
        }
    }

    public void resetFrontCar(bool show, string name, Vector3 pos, int dis)
    {
        frontCarName = name;
        frontCarTxt.gameObject.SetActive(show);
        updateFrontCarTip(pos, dis);
    }

    public void updateFrontCarTip(Vector3 pos, int dis)
    {
        frontCarTxt.text = frontCarName + " " + dis + "m";
    }

    public void updateReverseState(bool reverse)
    {
        reverseTip.SetActive(reverse);
        if (reverse)
        {
            AudioPlayer.instance.playSound(XGlobal.GameSound.sfx_countdown_warning_loop.ToString());
        }
    }

    public void showCompleteFx(Transform[] fx)
    {
        for (int i = 0; i < fx.Length; i++)
        {
            fx[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the hint; while guiding is forced only the buttons it teaches can be pressed until
    /// it is hidden, and GuideEnd ends the forced guiding.
    /// </summary>
    public void showGuide(GuideItem.GuideType type)
    {
        if (type == GuideItem.GuideType.GuideEnd)
        {
            // Cleared and saved so later races do not force guiding; hideGuide then enables all
            // four buttons.
            GuideItem.forceGuiding = false;
            LocalDB.updateForceGuide(false);
            hideGuide();
            return;
        }
        guideTxt.text = type.ToString();
        guideTxt.gameObject.SetActive(true);
        if (GuideItem.forceGuiding)
        {
            // For example, Direction enables only the steering buttons, Drift steering and brake,
            // Nitro1 only nitro; a type named in none of these disables all four.
            bool steer = type == GuideItem.GuideType.Direction || type == GuideItem.GuideType.Drift;
            steerLBtn.interactable = steer;
            steerRBtn.interactable = steer;
            brakeBtn.interactable = type == GuideItem.GuideType.Brake || type == GuideItem.GuideType.Drift;
            nitroBtn.interactable = type == GuideItem.GuideType.Nitro1 || type == GuideItem.GuideType.Nitro2;
        }
    }

    public void onCamClick()
    {
        XCarCamera.instance.changeCamMode();
    }

    public void hideGuide()
    {
        guideTxt.gameObject.SetActive(false);
        resetGuideBtn(true);
    }

    public void resetGuideBtn(bool state)
    {
        steerLBtn.interactable = state;
        steerRBtn.interactable = state;
        brakeBtn.interactable = state;
        nitroBtn.interactable = state;
    }

    /// <summary>
    /// Stars by rank (3/2/1 for the first three), saves the result and wear, and lets the AI
    /// drive the player's car on.
    /// </summary>
    public void gameOver()
    {
        // Later calls do nothing, so the result is scored and saved once per race.
        if (levelComplete)
        {
            return;
        }
        levelComplete = true;
        XCarController player = RaceScene.instance.playerCar;
        int rank = RaceScene.instance.getPlayerRankIdx();
        // Rank 1 gives 3 stars, 2 gives 2, 3 gives 1 and 4 or worse gives 0.
        int star = rank <= 3 ? 4 - rank : 0;
        LocalDB.updateSubLevelStar(XGlobal.curBigLv, XGlobal.curSubLv, star);
        LocalDB.updateLevelBestTime(XGlobal.curBigLv, XGlobal.curSubLv, player.totalRunTime);
        LocalDB.updateCarReducedMaintainNum(LocalDB.curCarIdx, (int)reduceMaintainNum);
        // Saved after all three updates so they are written together.
        LocalDB.save();
        player.GetComponent<XAICar>().activeAI();
        XCarCamera.instance.showCompleteFx();

        resultPanel.SetActive(true);
        resultRankTxt.text = rank.ToString();
        resultTimeTxt.text = player.totalRunTime.ToString("0.00");
        resultStarTxt.text = star.ToString();
    }
}
