/*
 * LevelRuleTests checks how level files become obstacles and which level is chosen; GameRuleTests
 * checks how remote config, level, cycle and measured frame rate change play. Each test sets
 * PlayerPrefs or remote defaults first, lets "wait 4" load the game, and then reads obstacles, UI
 * fields and the text from Show. Start with keepPrefs false begins another fresh game within the
 * same test.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelRuleTests : PlayTest
{
    /// <summary>
    /// Returns an array because a grouped or split cell yields several obstacles: At(6, 4) has four
    /// and At(5, 5) has three.
    /// </summary>
    static Obstacle[] At(int i, int j) => Obstacles.Where(o => o.i == i && o.j == j).ToArray();

    /// <summary>
    /// The state of a moving obstacle before its trigger; once triggered, the child tag changes
    /// (see EngineDrivenTests).
    /// </summary>
    static void AssertMoving(Obstacle o)
    {
        Assert.True(o.isMovingObject);
        Assert.Equal("Trig", o.transform.GetChild(0).tag);
        Assert.Equal(8, o.gameObject.layer);
    }

    [Fact]
    public void OlderCellsSetTagScaleAngleGroupsAndMotion()
    {
        // In the default level the angle sits on the parent, a group of four is scaled to a third,
        // and every model is a low-poly one.
        Do("wait 4");
        Assert.Equal(("Enemy", "Friend"), (At(1, 1)[0].tag, At(3, 1)[0].tag));
        Assert.Equal(new Vector3(2, 1, 1), At(5, 3)[0].transform.localScale);
        Assert.Equal(30, At(7, 2)[0].transform.parent.rotation.eulerAngles.z);
        Assert.Equal(8, At(5, 2)[0].gameObject.layer);
        var group = At(6, 4);
        Assert.Equal("Friend Friend Friend Enemy", string.Join(" ", group.Select(o => o.tag)));
        Assert.All(group, o => Assert.Equal(Vector3.one / 3, o.transform.localScale));
        AssertMoving(At(1, 2)[0]);
        Assert.All(Obstacles, o => Assert.EndsWith("_lowPoly(Clone)", o.transform.parent.name));
    }

    [Fact]
    public void V1CellsSetTagScaleAngleDisplacementSplitAndMotion()
    {
        // Level 733 puts the angle on the obstacle itself and splits a cell into three obstacles
        // at half scale.
        Remote("active_levels", "733");
        Do("wait 4");
        Assert.Equal(("Enemy", "Friend"), (At(1, 1)[0].tag, At(3, 4)[0].tag));
        Assert.Equal(new Vector3(2, 1, 1), At(6, 6)[0].transform.localScale);
        Assert.Equal(30, At(3, 2)[0].transform.rotation.eulerAngles.z);
        // The x offset between neighbouring cells is -0.2 * 8 = -1.6 gap widths, checked to four
        // decimals.
        Assert.Equal(-0.2f * 8 * Level.gap_width, At(3, 4)[0].transform.position.x - At(3, 3)[0].transform.position.x, 4);
        var split = At(5, 5);
        Assert.Equal("Friend Friend Enemy", string.Join(" ", split.Select(o => o.tag)));
        Assert.All(split, o => Assert.Equal(Vector3.one / 2, o.transform.localScale));
        AssertMoving(At(7, 2)[0]);
    }

    [Fact]
    public void RemoteOrderTakenOnlyForSameAppVersionOrOlderModifyVersion()
    {
        PlayerPrefs.SetString("order", "710");
        Remote("app_version", "1.0.4", "modify_version", "1.0.4", "active_levels", "703");
        Do("wait 4");
        Has("txt_csvCode=710");
        Start(keepPrefs: false);
        Remote("modify_version", "1.0.9", "active_levels", "703,704");
        PlayerPrefs.SetInt("lvl", 4);
        Do("wait 4");
        Has("txt_csvCode=704");
        Start(keepPrefs: false);
        Remote("app_version", "1.0.4", "modify_version", "1.0.3", "active_levels", "720");
        Do("wait 4");
        Has("txt_csvCode=720");
    }

    [Fact]
    public void MissingLevelFileLoadsRandomKnownLevel()
    {
        // No file exists for 999, so the game falls back to a random level from 700 to 738 and
        // still builds obstacles.
        Remote("active_levels", "999");
        Do("wait 4");
        Assert.InRange(int.Parse(Level.levelNumber), 700, 738);
        Assert.NotEmpty(Obstacles);
    }

    [Fact]
    public void MarkerNearBestScoreHiddenAfterRebuild()
    {
        // At 1.1 s after the hit, noThanks cannot be clicked yet; two seconds later it can. A best
        // of 25% then hides the 25% marker while the other markers and the Best line show.
        Do("wait 4", "drag 0 100", "wait 1", "hit Enemy", "wait 1.1", "click btn_noThanks");
        Assert.Contains("btn_noThanks is not interactable", Output.ToString());
        Do("wait 2", "click btn_noThanks", "wait 0.5");
        Assert.Equal(25, UI.percentage);
        Has("panels: pnl_menu\n", "line50=50%, line75=75%, bestLine=Best");
        Assert.False(On("line25"));
    }
}

/// <summary>
/// Each test checks one game rule in a fresh game after it loads.
/// </summary>
public class GameRuleTests : PlayTest
{
    [Fact]
    public void RemoteValuesOverrideDefaults()
    {
        // "off" and "ON" switch the two flags off and on. no_thanks_delay -1 lets noThanks work
        // 1.1 s after the hit, unlike the default run in MarkerNearBestScoreHiddenAfterRebuild.
        Remote("speed", "90,120", "interstitial_cooldown", "12", "initial_noad", "3", "ad_interval_change", "5",
            "success_rate_info_shown", "off", "trail_type", "1", "arrows_shown", "ON", "no_thanks_delay", "-1");
        Do("wait 4");
        Assert.Equal(new[] { 90, 120 }, Game.speedList);
        Assert.Equal((12f, 3, 5f), (AdManager.defaultAdInterval, AdManager.remoteInitialNoAd, AdManager.adIntervalChange));
        Assert.False(UI.isSuccessRateInfoShown || On("flatTrail"));
        Assert.True(On("sprayParticle1") && On("arrowLeft") && On("arrowRight"));
        Has("txt_swipe=swipe to start");
        Do("drag 0 100", "wait 1", "hit Enemy", "wait 1.1", "click btn_noThanks", "wait 0.5");
        Has("panels: pnl_menu\n");
        Start(keepPrefs: false);
        // trail_type 2 shows the flat trail and neither spray, whereas 1 showed spray 1 and no
        // flat trail.
        Remote("trail_type", "2");
        Do("wait 4");
        Assert.True(On("flatTrail"));
        Assert.False(On("sprayParticle1") || On("sprayParticle2"));
    }

    [Fact]
    public void CameraSpeedByLevelCycleAndBuildMode()
    {
        Do("wait 4");
        // Sets level and cycle, starts a game, and compares the camera's vertical velocity with f
        // * 2.16 (108 * 0.02).
        void Speed(int level, int cycle, float f)
        {
            PlayerPrefs.SetInt("lvl", level);
            PlayerPrefs.SetInt("levelCycle", cycle);
            Game.startGame();
            Assert.Equal(f * 108 * 0.02f, Game.cameraController.rigid.velocity.y, 4);
        }
        // Level 3, cycle 2 expects 1.275 * 2.16 = 2.754; level 4 expects 3.24, 3.672 and 3.888 for
        // cycles 0, 2 and 9.
        Speed(3, 2, 150 * 0.0085f);
        Speed(4, 0, 1.5f);
        Speed(4, 2, 1.7f);
        Speed(4, 9, 1.8f);
        BuildManager.isBuildModeActive = true;
        Game.buildModeCamSpeed = 0.1f;
        // In build mode, buildModeCamSpeed 0.1 still gives factor 1, while 3 gives 3.
        Speed(4, 0, 1);
        Game.buildModeCamSpeed = 3;
        Speed(4, 0, 3);
    }

    [Fact]
    public void SixthGameOverOpensRestartPanel()
    {
        Do("wait 4");
        // After five continues, the sixth game over leaves rewardedUsage at 5 and opens the
        // restart panel instead.
        Continue(5);
        Do("drag 0 100", "wait 1", "hit Enemy", "wait 1.2");
        Assert.Equal(5, GameManager.rewardedUsage);
        Has("panels: pnl_restart");
    }

    // Three runs: the discarded first at 5 fps, then two at 100 fps, each ending with one frame at 50 / scale fps.
    static void Runs(float lastFrameScale)
    {
        Do("wait 4");
        for (int n = 0; n < 3; n++)
        {
            Do("drag 0 100");
            // timeScale 10 for the first run and 0.5 for the others, which the comment above gives
            // as 5 and 100 fps.
            Time.timeScale = n == 0 ? 10 : 0.5f;
            Do(n == 0 ? "wait 3" : "wait 1");
            Time.timeScale = lastFrameScale;
            Do("wait 0.02", "hit Enemy", "wait 1.2", "click btn_continue");
        }
    }

    [Fact]
    public void QualityUpgradesAboveFiftyFiveAverageAndFortyFiveMinimumFpsOnlyOnFirstLaunch()
    {
        // A last frame at 50 / 1.2 ≈ 41.7 fps falls below the 45 minimum, so quality stays 2 and
        // the device is not marked high end. With 1 the minimum is 50 and the average is mostly
        // 100, so both upgrade.
        Runs(1.2f);
        Assert.Equal((2, 0), (QualitySettings.GetQualityLevel(), SaveLoadManager.getHighEndDevice()));
        Start(keepPrefs: false);
        Runs(1);
        Assert.Equal((3, 1), (QualitySettings.GetQualityLevel(), SaveLoadManager.getHighEndDevice()));
        // With prefs kept this is not a first launch: quality is 0, no QualityController runs, and
        // no low-poly models are built.
        Start(keepPrefs: true);
        Do("wait 4");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Empty(Engine.Live<QualityController>());
        Assert.DoesNotContain(Obstacles, o => o.transform.parent.name.Contains("lowPoly"));
    }

    [Fact]
    public void WithoutNoAdsCameraStaysAndContinueShowsRewardedAd()
    {
        PlayerPrefs.SetInt("noAds", 0);
        Do("wait 4");
        // Unlike the no-ads default, the camera stays at 0 and the purchase buttons show;
        // continuing shows a rewarded video and rebuilds three CONTINUE_ obstacles.
        Has("camera 0.00");
        Assert.True(On("btn_noAds") && On("btn_restorePurchase"));
        Do("drag 0 100", "wait 1", "hit Enemy", "wait 1.2", "click btn_continue");
        Assert.Contains("SHOWING REWARDED", Output.ToString());
        Assert.Equal(1, GameManager.rewardedUsage);
        Assert.Equal(3, Obstacles.Count(o => o.transform.parent.name.StartsWith("CONTINUE_")));
    }

    [Fact]
    public void CompletingCycleOpensEndGamePanel()
    {
        PlayerPrefs.SetInt("lvl", 100);
        // Finishing level 100 completes a cycle: levelCycle becomes 1, level 101 is saved and the
        // end panel opens, then the menu shows stage 101 with an empty bar.
        Do("wait 4", "drag 0 100", "finish", "wait 1.6");
        Assert.Equal(1, SaveLoadManager.getLevelCycle());
        Has("saved level 101", "panels: pnl_gameEnd");
        Do("click btn_gameEnd", "wait 0.5");
        Has("panels: pnl_menu\n", "bar 0.00", "STAGE 101");
    }

    [Fact]
    public void ConversionsRejectBadText()
    {
        // Empty text gives 0. The second argument appears in parentheses in the exception message,
        // and ToColor accepts hex with or without "#".
        Assert.Equal((0, 12, 0f, 2f), ("".ToInt(), "12".ToInt(), "".ToFloat(), "2".ToFloat()));
        Assert.Contains("(L 3)", Assert.Throws<ArgumentException>(() => "x".ToInt("L 3")).Message);
        Assert.Contains("(C 4)", Assert.Throws<ArgumentException>(() => "1,5x".ToFloat("C 4")).Message);
        Assert.Equal((Color.red, Color.white), ("#FF0000".ToColor(), "FFFFFF".ToColor()));
        Assert.Throws<ArgumentException>(() => "#GG0000".ToColor());
    }
}
