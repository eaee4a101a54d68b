/*
 * Runs the level loop: Awake reads remote config into speedList and into ad and UI settings,
 * startGame picks a camera speed and sets isRunning, and gameOver or nextLevel end a run. A
 * finished level plays a 1.5 second effect and advances the saved level. It then either opens the
 * end-game panel when a new cycle starts or resets the level for the next try. Progress reports go
 * out through submitStatus, and other scripts reach this object through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using EZCameraShake;
using UnityEngine.EventSystems;
using Firebase.RemoteConfig;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Reassigned by every Awake, so after a scene reload it points at the newest GameManager.
    /// </summary>
    public static GameManager instance = null;
    public LevelGenerator levelGenerator;
    public UIManager uiManager;
    public CameraController cameraController;
    public RateManager rateManager;

    public ParticleSystem endLevelParticle;

    /// <summary>
    /// Index 0 is used as a level count per cycle in nextLevelInit; the later entries are camera
    /// speeds divided by 100 in startGame.
    /// </summary>
    public  List<int> speedList = new List<int>();
    public float buildModeCamSpeed = 1f;

    /// <summary>
    /// These static flags outlive scene loads, so RestartButtonOnClick and gameOver clear isRunning
    /// themselves.
    /// </summary>
    public static bool isRunning;
    public static bool isContinueUsed;
    public static bool isAnimatingNextLevel;
    public static int rewardedUsage;

    int askRateUs = 1;
    float timer;

    void Awake()
    {
        instance = this;
        uiManager.speedUpTimer();
        System.GC.Collect();
        // Must run before startGame, which indexes speedList from position 1 up.
        ParseSpeeds();
        ApplySomeFirebaseValues();
    }

    void ApplySomeFirebaseValues()
    {
        // Each value sits in its own try, so one failed read leaves only that setting at its prior
        // value.
        try {
            AdManager.defaultAdInterval    = (float)FirebaseRemoteConfig.GetValue("interstitial_cooldown").DoubleValue;
        } catch {}

        try {
            AdManager.remoteInitialNoAd    = (int)FirebaseRemoteConfig.GetValue("initial_noad").DoubleValue;
        } catch {}

        try {
            AdManager.adIntervalChange    = (float)FirebaseRemoteConfig.GetValue("ad_interval_change").DoubleValue;
        } catch {}

        try {
            // Case-insensitive: "true" or "on" enables the info, and any other text disables it.
            uiManager.isSuccessRateInfoShown    = (FirebaseRemoteConfig.GetValue("success_rate_info_shown").StringValue.ToLower() == "true" || FirebaseRemoteConfig.GetValue("success_rate_info_shown").StringValue.ToLower() == "on");
        } catch {}

        // Falls back to trail 0 when the read throws.
        int trailType = 0;
        try {
            trailType = (int)FirebaseRemoteConfig.GetValue("trail_type").DoubleValue;
        } catch {}
        levelGenerator.playerController.SetTrail(trailType);
    }

    public void FirstLaunchProcess()
    {
        // A cycle of -1 marks a first launch; setting it to 0 makes this run only once and sends
        // one reached report.
        if (SaveLoadManager.getLevelCycle() == -1) {
            SaveLoadManager.setLevelCycle(0);
            StartCoroutine(submitStatus('r'));
        }
    }

    public void startGame()
    {
        if (BuildManager.isBuildModeActive) {
            cameraController.setSpeed(buildModeCamSpeed > 0.1f ? buildModeCamSpeed : 1f);
        } else {
            // With the defaults 100,150,160,170,180: a level below 4 gives 150*0.0085=1.275, cycle
            // 0 gives 150/100=1.5, and cycle 3 or later gives 180/100=1.8.
            if (SaveLoadManager.getLevel() < 4) {
                cameraController.setSpeed(speedList[1] * 0.0085f);
            } else if (SaveLoadManager.getLevelCycle() < speedList.Count - 1) {
                cameraController.setSpeed(speedList[SaveLoadManager.getLevelCycle() + 1] / 100f);
            } else {
                cameraController.setSpeed(speedList[speedList.Count - 1] / 100f);
            }
        }

        uiManager.startGameAnim();

        isRunning = true;
    }

    void ParseSpeeds()
    {
        string sliced;
        try {
            sliced = FirebaseRemoteConfig.GetValue("speed").StringValue;
        } catch {
            sliced = "100,150,160,170,180"; // get default
        }

        // An empty or non-numeric entry makes int.Parse throw out of Awake.
        string[] speeds = sliced.Trim().Split(',');
        foreach(string numstr in speeds) {
            int num = int.Parse(numstr);
            speedList.Add(num);
        }
    }

    public void gameOver()
    {
        isRunning = false;

        StartCoroutine(submitStatus('f'));
        // onGameOverAnimCompleted runs when the animation ends and picks the continue or restart
        // panel.
        uiManager.gamOverAnimation(onGameOverAnimCompleted);
        levelGenerator.playerController.gameOverAnimation();
    }

    public void RestartButtonOnClick()
    {
        isRunning = false;
        levelGenerator.playerController.setActive(false);
        cameraController.resetCamera();
        SceneManager.LoadScene("Game");
    }

    public void resetGame(bool isContinue = false)
    {
        // A continue counts one more rewarded use and keeps the bar filled up to the current fill
        // rate; a fresh start clears both.
        if (isContinue) {
            rewardedUsage = rewardedUsage + 1;
            uiManager.alreadyFilled = uiManager.fillRate;
        } else {
            rewardedUsage = 0;
            uiManager.alreadyFilled = 0f;
        }

        isContinueUsed = isContinue;

        uiManager.txts.successRate.gameObject.SetActive(false);

        uiManager.speedUpTimer();
        uiManager.closePercentageTexts();

        // Drops running shakes so they do not carry over onto the reset camera.
        CameraShaker.Instance.cameraShakeInstances.Clear();
        cameraController.resetCamera();
        levelGenerator.destroyLevel();
        levelGenerator.playerController.setActive(true);
        uiManager.handAnimation.SetActive(true);

        uiManager.setActivePanel(uiManager.panels.pnl_menu, true, 1f);

        uiManager.resetFillAmount();
    }

    void onGameOverAnimCompleted()
    {
        if (AdManager.isRewardedReady()) {
            uiManager.openContinuePanel();
        } else {
            uiManager.openRestartPanel();
        }
    }

    public void nextLevel()
    {
        StartCoroutine(submitStatus('s'));
        endLevelParticle.Play();
        // Material 1 shows during the 1.5 second wait; nextLevelInit restores material 0.
        levelGenerator.playerController.GetComponent<MeshRenderer>().material = levelGenerator.playerController.playerMaterials[1];
        AdManager.interstitialCooldown = AdManager.defaultAdInterval;
        // Logged before increaseLevel, so the event names the level just finished.
        AdjustManager.LogEvent("lvl" + SaveLoadManager.getLevel());
        isAnimatingNextLevel = true;
        levelGenerator.bestHeight = 0;
        uiManager.imgs.img_bar.fillAmount = 1f;
        // Started by method name, so renaming nextLevelInit means changing this string too.
        StartCoroutine("nextLevelInit");
    }

    public void OnContinueButtonClick()
    {
        AdManager.instance.showRewardedForColor();
    }

    IEnumerator nextLevelInit()
    {
        isRunning = false;
        levelGenerator.playerController.setActive(false);

        yield return new WaitForSeconds(1.5f);

        endLevelParticle.Stop();
        endLevelParticle.Clear();
        levelGenerator.playerController.GetComponent<MeshRenderer>().material = levelGenerator.playerController.playerMaterials[0];

        SaveLoadManager.increaseLevel();
        // With speedList[0]=100, finishing level 100 gives level 101, and (101-1)/100=1 exceeds
        // cycle 0. The cycle then becomes 1 and the end-game panel opens instead of a reset.
        if ((SaveLoadManager.getLevel()-1)/speedList[0] > SaveLoadManager.getLevelCycle()) {
            SaveLoadManager.setLevelCycle((SaveLoadManager.getLevel()-1)/speedList[0]);
            uiManager.openEndGamePanel();
        } else {
            resetGame(false);
            StartCoroutine(submitStatus('r'));
        }
    }

    public void SubmitAfterEndGame()
    {
        StartCoroutine(submitStatus('r'));
    }

    IEnumerator submitStatus(char c)
    {
        // Reports stop once the first cycle is over and are never sent in build mode.
        if (SaveLoadManager.getLevelCycle() > 0) {
            yield break;
        }

        if (BuildManager.isBuildModeActive) {
            yield break;
        }

        string link = "http://stats.example/log3d.php?level=" + levelGenerator.levelNumber + "&status=";

        // Both 'p' and 's' send success, and any character other than p, s, f or r sends nothing.
        // Each branch waits until its request finishes.
        if (c =='p' || c == 's') {
            WWW www = new WWW(link + "success");
            yield return www;
        }

        else if (c == 'f') {
            WWW www = new WWW(link + "fail");
            yield return www;
        }

        else if (c == 'r') {
            WWW www = new WWW(link + "reached");
            yield return www;
        }
    }
}
