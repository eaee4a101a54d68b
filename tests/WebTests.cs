/*
 * Drives the game through scripted steps with Do, against a local stats server counted with
 * Server.Count and an on-screen dump read with Show. Checks that play logs each level's statuses,
 * that a success rate label appears, and that the build button loads a served level. PlayerPrefs
 * and static fields persist from step to step, so each test sets them in a deliberate order.
 */
using System;
using System.Collections.Generic;
using Firebase.RemoteConfig;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StatsTests : GameTest
{
    [Fact]
    public void PlaySendsReachedFailAndSuccess()
    {
        StartServer();
        Do("wait 4");
        Assert.Equal(1, Server.Count("700", "reached"));
        Do("drag 0 100", "finish");
        Assert.Equal(1, Server.Count("700", "success"));
        // Level 701 has no entry yet, so a reached report only comes once that level starts.
        Assert.Equal(0, Server.Count("701", "reached"));
        Do("wait 2", "release", "drag 0 100", "hit Enemy");
        Assert.Equal(1, Server.Count("701", "reached"));
        Assert.Equal(1, Server.Count("701", "fail"));
    }

    [Fact]
    public void NothingSentInLaterCycleOrBuildMode()
    {
        // The cycle is set before start, so nothing is logged from the first frame.
        PlayerPrefs.SetInt("levelCycle", 1);
        StartServer();
        Do("wait 4", "drag 0 100", "finish", "wait 2");
        Assert.Equal(0, Server.Count("700", "success") + Server.Count("701", "reached"));
        PlayerPrefs.SetInt("levelCycle", 0);
        // The cycle is back to 0 here, so build mode alone must block the fail report even though
        // the hit still stops the game.
        BuildManager.isBuildModeActive = true;
        Do("release", "drag 0 100", "hit Enemy");
        Assert.False(GameManager.isRunning);
        Assert.Equal(0, Server.Count("701", "fail"));
    }
}

public class SuccessRateTests : GameTest
{
    [Fact]
    public void CompletedLevelShowsFullRateOnNextBuild()
    {
        StartServer();
        Do("wait 4");
        // There is no completed play yet, so no label is shown.
        Assert.DoesNotContain("successRate", Show());
        Do("drag 0 100", "finish", "wait 2");
        PlayerPrefs.SetInt("lvl", 1);
        // The restart keeps the stored prefs, so the game reads the logged 700 data: 1 reached and
        // 1 success give 100%.
        Start(keepPrefs: true);
        Do("wait 4");
        Assert.Contains("successRate=100%", Show());
    }

    [Fact]
    public void FlagOffAsksNothing()
    {
        StartServer();
        Do("wait 0.1");
        // The flag changes after a short wait but before the rate lookup, so reached is still
        // logged while no data request runs.
        FirebaseRemoteConfig.SetDefaults(new Dictionary<string, object> { ["success_rate_info_shown"] = "off" });
        Do("wait 4");
        Assert.Equal(1, Server.Count("700", "reached"));
        Assert.DoesNotContain("status=data", Output.ToString());
    }

    // "a|b" → whole percent capped at 100; "|" or a failed request (no proxy) hides a shown label.
    [Fact]
    public void RateTruncatedCappedOrHidden()
    {
        StartServer();
        Do("wait 4");
        void Send(string statuses)
        {
            foreach (var s in statuses.Split(' ')) new WWW("http://stats.example/log3d.php?level=800&status=" + s);
        }
        string Rate(string level)
        {
            Level.levelNumber = level;
            UI.setSuccessRateText();
            Do("wait 0.1");
            return Show();
        }
        Send("reached reached reached success success");
        // Two successes out of three reached is 66.67%, which shows as 66.
        Assert.Contains("successRate=66%", Rate("800"));
        Assert.DoesNotContain("successRate", Rate("801"));
        Send("success success");
        // Four successes out of three reached is 133%, which is capped at 100.
        Assert.Contains("successRate=100%", Rate("800"));
        Environment.SetEnvironmentVariable("http_proxy", null);
        Assert.DoesNotContain("successRate", Rate("800"));
    }
}

public class BuildDownloadTests : GameTest
{
    [Fact]
    public void BuildButtonLoadsServedLevelOrTurnsRed()
    {
        PlayerPrefs.SetInt("admRights", 55);
        StartServer();
        Do("wait 4", "click btn_build", "wait 0.1");
        var img = Find("btn_build").GetComponent<Image>();
        Assert.Equal("RGBA(0.330, 0.200, 0.210, 1.000)", img.color.ToString());
        Assert.Contains("obstacles: Enemy 8, Friend 10", Show());
        // Typing 703 reloads from the server, changing the obstacle counts and the button color.
        Do("type inp_levelNo 703", "wait 0.1");
        Assert.Equal("RGBA(0.326, 0.326, 0.326, 1.000)", img.color.ToString());
        Assert.Contains("obstacles: Enemy 4, Friend 9", Show());
        Assert.Equal("RGBA(1.000, 1.000, 1.000, 1.000) RGBA(0.902, 0.824, 0.047, 1.000) RGBA(0.137, 0.137, 0.137, 1.000)",
            $"{Level.materials[0].color} {Level.materials[1].color} {Camera.main.backgroundColor}");
    }
}
