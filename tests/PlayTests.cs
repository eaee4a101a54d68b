/*
 * Shared helpers for scene tests, plus groups for start-up, level building and running. Remote
 * seeds Firebase remote config defaults, and those values hold because the fetch fails in these
 * tests. Has and On read the host's text dump and object activity. Taps and Continue replay the
 * admin tap sequence and the game-over-and-continue loop. Tests that call StartServer read back
 * from StatsServer how often the game reported each level status.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.RemoteConfig;
using UnityEngine;
using Xunit;

public abstract class PlayTest : GameTest
{
    protected static void Remote(params string[] kv)
    {
        var d = new Dictionary<string, object>();
        // Arguments alternate key and value; a later duplicate key wins, and an odd count throws
        // on the missing value.
        for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
        FirebaseRemoteConfig.SetDefaults(d);
    }

    protected static void Has(params string[] parts)
    {
        var s = Show();
        // One Show snapshot serves all parts, so they must all hold at the same moment.
        foreach (var p in parts) Assert.Contains(p, s);
    }

    /// <summary>
    /// Uses activeInHierarchy, so an object under an inactive parent counts as off.
    /// </summary>
    protected static bool On(string name) => Find(name).activeInHierarchy;

    protected static void Taps(int n)
    {
        // n three-taps, then one one-tap: Taps(3) twice leaves admin off, and Taps(4) turns it on.
        for (; n > 0; n--) Do("click btn_threeTap");
        Do("click btn_oneTap");
    }

    // Game over and continue n times, the pointer held.
    protected static void Continue(int n)
    {
        // Each round starts a run, dies on an Enemy, waits 1.2 s for the continue panel and takes
        // the continue.
        for (; n > 0; n--) Do("drag 0 100", "wait 1", "hit Enemy", "wait 1.2", "click btn_continue");
    }
}

public class StartTests : PlayTest
{
    [Fact]
    public void SplashLoadsGameAfterThreeAndAHalfSecondsKeepingOneOfEachManager()
    {
        PlayerPrefs.SetInt("admRights", 55);
        // The splash is still up at 3.4 s and the game has loaded by 3.6 s. The admin restart then
        // reloads Game, and each of the three managers must still exist exactly once.
        Do("wait 3.4");
        Assert.Equal("Splash", Engine.Scene);
        Assert.Equal(0, SaveLoadManager.getRateStatus());
        Do("wait 0.2", "click btn_adminRestart", "wait 0.1");
        Assert.Equal("Game", Engine.Scene);
        Assert.Single(Engine.Live<AdManager>());
        Assert.Single(Engine.Live<FacebookSDK>());
        Assert.Single(Engine.Live<QualityController>());
    }

    [Fact]
    public void FourTapsThenOneTapTogglesAdminAndGameShowsAdminTools()
    {
        Taps(3);
        Taps(3);
        Assert.False(SaveLoadManager.isAdmin());
        Assert.False(On("adminIndicator"));
        // Four three-taps and a one-tap give admin with a white indicator. The next one-tap sets
        // rights to 12 and turns the indicator red, and one more one-tap brings the admin tools
        // into the game.
        Taps(4);
        Assert.True(SaveLoadManager.isAdmin());
        var indicator = Find("adminIndicator").GetComponent<SpriteRenderer>();
        Assert.Equal(Color.white, indicator.color);
        Do("click btn_oneTap");
        Assert.Equal(12, SaveLoadManager.getAdminRights());
        Assert.Equal(Color.red, indicator.color);
        Do("click btn_oneTap", "wait 4");
        Assert.True(On("fpsIndicator") && On("btn_build") && On("btn_adminRestart"));
        Assert.Matches(@"labels: \d+\.\d ms \(\d+ fps\)", Show());
    }

    [Fact]
    public void RemoteDefaultsApplyAtStart()
    {
        Do("wait 4");
        // The fetch fails, so the game runs on defaults: these speeds, a 30 s ad interval,
        // remoteInitialNoAd and adIntervalChange 0, info, flat trail and spray on, and build
        // button and arrows off.
        Assert.Equal(LastFetchStatus.Failure, FirebaseRemoteConfig.Info.LastFetchStatus);
        Assert.Equal(new[] { 100, 150, 160, 170, 180 }, Game.speedList);
        Assert.Equal((30f, 0, 0f), (AdManager.defaultAdInterval, AdManager.remoteInitialNoAd, AdManager.adIntervalChange));
        Assert.True(UI.isSuccessRateInfoShown && On("flatTrail") && On("sprayParticle1"));
        Assert.False(On("btn_build") || On("arrowLeft") || On("arrowRight"));
        Has("txt_swipe=< swipe to start >");
    }

    [Fact]
    public void FirstLaunchSetsCycleAndMeasuresThreeRunsWithoutUpgradeAtFiftyFps()
    {
        StartServer();
        Do("wait 4");
        // First launch starts at cycle 0 and quality 2 and reports level 700 as reached once.
        Assert.Equal((0, 2, 0), (SaveLoadManager.getLevelCycle(), QualitySettings.GetQualityLevel(), SaveLoadManager.getHighEndDevice()));
        Assert.Equal(1, Server.Count("700", "reached"));
        Continue(3);
        Assert.Equal(3, Output.ToString().Split("logging fps").Length - 1);
        // Every frame here is 50 fps, so the minimum is 50 but the average of 50 is not above 55,
        // and quality is not raised.
        Assert.Contains("Minimum FPS: 50 |", Output.ToString());
        Assert.Equal((2, 0), (QualitySettings.GetQualityLevel(), SaveLoadManager.getHighEndDevice()));
    }

    [Fact]
    public void SecondStartResumesSavedLevelAndAdminRights()
    {
        Taps(4);
        // Admin comes from the taps, then level 1 is finished and saved as 2; a restart that keeps
        // prefs resumes at level 2 (701) with the build button.
        Do("wait 4", "drag 0 100", "finish", "wait 2");
        Start(keepPrefs: true);
        Do("wait 4");
        Has("saved level 2", "txt_csvCode=701", "STAGE 2");
        Assert.True(On("btn_build"));
    }
}

public class LevelTests : PlayTest
{
    [Fact]
    public void GameBuildsSavedLevelWithMarkersThemeAndTexts()
    {
        Remote("theme_set_01", "05");
        // Theme 05 gives these colours. The finish line is at 19.24 and max_Y one lower at 18.24,
        // and no best line shows before any best score.
        Do("wait 4");
        Has("finish line 19.24", "obstacles: Enemy 8, Friend 10",
            "txt_lvlStart=1, txt_lvlEnd=2, txt_csvCode=700, txt_welcome=STAGE 1, line25=25%, line50=50%, line75=75%");
        Assert.Equal(18.24f, UIManager.max_Y, 2);
        Assert.False(On("bestLine"));
        Assert.Equal("#2618F2".ToColor(), Level.materials[1].color);
        Assert.Equal("#F49000".ToColor(), Camera.main.backgroundColor);
        Assert.Equal("#FFD833".ToColor(), Level.floorMaterial.GetColor("_Color2"));
        Assert.Equal(Color.white, UI.imgs.img_bar.color);
    }

    [Fact]
    public void LevelNPlaysOrderEntryNMinusOne()
    {
        // Levels 1 and 2 play 700 and 701 in other tests, yet level 4 plays 705, so the level
        // number picks a position in the order list rather than being added to 700.
        PlayerPrefs.SetInt("lvl", 4);
        Do("wait 4");
        Has("txt_csvCode=705", "STAGE 4");
    }

    [Fact]
    public void CameraFitsPortraitScreenAndNoAdsRaisesIt()
    {
        Do("wait 4");
        var cam = Game.cameraController;
        // Checked to three decimals. The welcome text sits 2 below the orthographic size, and the
        // camera starts at 1.2 in the default no-ads state, which also hides the purchase buttons.
        Assert.Equal(6.667f, Camera.main.orthographicSize, 3);
        Assert.Equal(4.667f, UI.txts.txt_welcome.transform.position.y, 3);
        Assert.Equal(1.2f, cam.rigid.transform.position.y, 3);
        Assert.Equal(-0.5f, cam.bottomDestroyer.position.y, 3);
        Assert.Equal(18.733f / Mathf.Cos(1f / 6f), cam.motionTrigger.position.y, 2);
        Assert.False(On("btn_noAds") || On("btn_restorePurchase"));
    }
}

public class RunTests : PlayTest
{
    [Fact]
    public void SwipeOverThirtyPixelsStartsRun()
    {
        // A press on a frame without a physics step still sets the start of the swipe.
        Do("wait 4");
        // At half time scale the drag lands on a frame without a physics step. 20 pixels does not
        // start the run, nor does a fresh 20-pixel drag after a release, but 100 pixels does.
        Time.timeScale = 0.5f;
        Do("drag 0 20");
        Assert.False(GameManager.isRunning);
        Time.timeScale = 1;
        Do("release", "drag 0 20");
        Assert.False(GameManager.isRunning);
        Do("drag 0 100");
        Assert.True(GameManager.isRunning);
        // 1.275 * 2.16 = 2.754, the same start speed as level 3, cycle 2 in GameRuleTests.
        Assert.Equal(150 * 0.0085f * 108 * 0.02f, Game.cameraController.rigid.velocity.y, 4);
        Assert.False(On("handAnimation"));
        Do("wait 0.5");
        Has("panels: \n");
    }

    [Fact]
    public void DragPushesBallClampedAndBarFollowsHeight()
    {
        Do("wait 4", "drag 0 100", "drag 500 0");
        var rb = Level.playerController.touchController.rb;
        // The 500-pixel sideways drag is clamped to an x velocity of 42 * 0.16 = 6.72.
        Assert.Equal(42 * 0.16f, rb.velocity.x, 3);
        Do("release", "wait 1");
        Assert.True(rb.velocity.y > 0);
        // The progress bar fill equals the ball's height divided by max_Y.
        Assert.Equal(rb.transform.position.y / UIManager.max_Y, UI.imgs.img_bar.fillAmount, 3);
    }

    [Fact]
    public void EnemyHitEndsRunAndOpensContinuePanel()
    {
        StartServer();
        // A Friend hit keeps the run going. The Enemy hit stops it, records best height 2, slows
        // time to 0.2, flashes and starts one camera shake.
        Do("wait 4", "drag 0 100", "wait 1", "hit Friend");
        Assert.True(GameManager.isRunning);
        Do("hit Enemy");
        Assert.False(GameManager.isRunning);
        Assert.Equal(2, Level.bestHeight);
        Assert.Equal(0.2f, Time.timeScale);
        Assert.True(UI.imgs.img_flash.enabled);
        Assert.Single(EZCameraShake.CameraShaker.Instance.cameraShakeInstances);
        Do("wait 0.1");
        // After 0.1 s the ball has been replaced by a fractured one with four pieces, and one fail
        // for level 700 has reached the server.
        Assert.False(On("Player"));
        Assert.Equal(4, Find("fracturedBall(Clone)").transform.childCount);
        Assert.Equal(1, Server.Count("700", "fail"));
        Do("wait 1");
        Has("panels: pnl_continue", "txt_timer=10");
    }

    [Fact]
    public void ContinueCountdownDrainsAndClosesAtZero()
    {
        // 4.1 s after the hit the timer shows 7 of 10 and its bar is between 0.6 and 0.8; 7.5 s
        // later the timer has run out and the menu shows with an empty bar.
        Do("wait 4", "drag 0 100", "wait 1", "hit Enemy", "wait 4.1");
        Has("txt_timer=7");
        Assert.InRange(UI.imgs.img_continueCountDownBar.fillAmount, 0.6f, 0.8f);
        Do("wait 7.5");
        Has("running False, bar 0.00", "panels: pnl_menu\n");
    }

    [Fact]
    public void ContinueRebuildsAboveGameOverLineKeepingBar()
    {
        Do("wait 4", "drag 0 100", "wait 1", "hit Enemy", "wait 1.2");
        float fill = UI.imgs.img_bar.fillAmount;
        // The bar keeps its fill through alreadyFilled, three Friend obstacles are rebuilt under
        // CONTINUE_ parents, and no obstacle with j of 6 or 7 remains.
        Do("click btn_continue", "wait 0.1");
        Assert.Equal(1, GameManager.rewardedUsage);
        Assert.Equal(fill, UI.alreadyFilled);
        Assert.Equal(fill, UI.imgs.img_bar.fillAmount);
        Assert.Equal(3, Obstacles.Count(o => o.transform.parent.name.StartsWith("CONTINUE_") && o.CompareTag("Friend")));
        Assert.DoesNotContain(Obstacles, o => o.j > 5 && o.j < 8);
        Has("panels: pnl_menu\n");
    }

    [Fact]
    public void RestartResetsLevel()
    {
        Do("wait 4", "drag 0 100", "wait 1");
        // Five rewarded uses leave no continue, so game over opens the restart panel; restarting
        // rebuilds level 1 and resets the count to 0.
        GameManager.rewardedUsage = 5;
        Do("hit Enemy", "wait 1.2");
        Has("panels: pnl_restart");
        Do("click btn_restart", "wait 0.5");
        Has("running False, bar 0.00", "player 0.00", "panels: pnl_menu\n", "obstacles: Enemy 8, Friend 10");
        Assert.Equal(0, GameManager.rewardedUsage);
    }

    [Fact]
    public void FinishSendsSuccessThenLoadsNextLevel()
    {
        StartServer();
        // On finishing, the particle plays, the ball takes its second material and no Adjust event
        // is logged. Level 1 is still saved at 1.4 s and level 2 is loaded by 1.6 s, with success
        // for 700 and reached for 701 sent once each.
        Do("wait 4", "drag 0 100", "wait 1", "finish");
        Assert.True(Game.endLevelParticle.isPlaying);
        Assert.Same(Level.playerController.playerMaterials[1], Level.playerController.GetComponent<MeshRenderer>().material);
        Assert.DoesNotContain("Adjust", Output.ToString());
        Do("wait 1.4");
        Has("saved level 1");
        Do("wait 0.2");
        Has("saved level 2", "txt_csvCode=701", "STAGE 2", "panels: pnl_menu\n");
        Assert.Equal((1, 1), (Server.Count("700", "success"), Server.Count("701", "reached")));
    }
}
