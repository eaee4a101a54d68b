/*
 * Drives game components directly. It sends messages such as OnTriggerEnter and OnCollisionEnter
 * to scene objects through Engine.Send, steps single frames with Engine.Frame, and calls MoPub,
 * Facebook and Adjust entry points by hand. It then checks positions, velocities and counts of
 * lines in the captured console output. Each test starts fresh from GameTest, so PlayerPrefs set
 * before the first "wait 4" decide what that wait loads, and N counts output from every restart
 * within one test.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EngineDrivenTests : GameTest
{
    /// <summary>
    /// Inter[..^5] drops the trailing "TOKEN", so the click test builds the interstitial click
    /// token line from it.
    /// </summary>
    const string Inter = "Adjust trackEvent ADJUST_INTERSTITIAL_TOKEN";
    static Obstacle[] Moving => Obstacles.Where(o => o.isMovingObject).ToArray();
    /// <summary>
    /// Trigger messages carry the collider of the obstacle's first child, not the obstacle's own;
    /// the destroyer test also reads that child's tag.
    /// </summary>
    static Collider Trig(Obstacle o) => o.transform.GetChild(0).GetComponent<Collider>();
    static void Trigger(Obstacle o) => Engine.Send(Find("motionTrigger"), "OnTriggerEnter", Trig(o));
    static void Hit(Obstacle o, string other) => Engine.Send(o.gameObject, "OnCollisionEnter", new Collision(Find(other)));
    /// <summary>
    /// Counts occurrences by splitting: "a x b x" split on "x" gives three parts, so N gives 2.
    /// </summary>
    int N(string s) => Output.ToString().Split(s).Length - 1;

    /// <summary>
    /// Runs before the first wait, so the game that the wait loads starts at this level.
    /// </summary>
    static void Play(int level)
    {
        PlayerPrefs.SetInt("lvl", level);
        Do("wait 4");
    }

    // Lowest and highest height change of o over the next seconds.
    static (float, float) Heights(Obstacle o, float seconds)
    {
        float y = o.transform.position.y, lo = 0, hi = 0;
        for (int n = 0; n < seconds * 50; n++)
        {
            Engine.Frame();
            lo = Math.Min(lo, o.transform.position.y - y);
            hi = Math.Max(hi, o.transform.position.y - y);
        }
        return (lo, hi);
    }

    [Fact]
    public void MotionTriggerStartsLinearPathAfterDelay()
    {
        Do("wait 4");
        var o = Moving.Single();
        var x = o.transform.position.x;
        Trigger(o);
        // The obstacle holds still for 0.4 s after the trigger; over the next 2 s its height does
        // not change at all while x grows by more than 0.1.
        Do("wait 0.4");
        Assert.Equal(x, o.transform.position.x);
        Assert.Equal((0f, 0f), Heights(o, 2));
        Assert.True(o.transform.position.x > x + 0.1f);
    }

    [Fact]
    public void ObstacleWithoutBoomerangGetsVelocityAfterDelay()
    {
        Play(8);
        var o = Moving.Single();
        Trigger(o);
        // In level 8 the velocity is still zero 0.9 s after the trigger and set by 1.1 s, with x
        // between 0.6 and 0.664 and no vertical part.
        Do("wait 0.9");
        Assert.Equal(Vector3.zero, o.rigid.velocity);
        Do("wait 0.2");
        Assert.InRange(o.rigid.velocity.x, 0.6f, 0.664f);
        Assert.Equal(0, o.rigid.velocity.y);
        // A depth angle takes the same 0.083 scale: speed 10 at 90 degrees is 0.83 towards the camera.
        BuildManager.isBuildModeActive = true;
        // The test expects the rebuild that follows destroyLevel to use this edited csvText, in
        // which one value of the moving cell goes from 0 to 90.
        BuildManager.csvText = ((TextAsset)Resources.Load("Levels/_717", typeof(TextAsset))).text.Replace("@2|0|0|10|8", "@2|0|90|10|8");
        Game.levelGenerator.destroyLevel();
        Do("wait 0.1");
        var d = Moving.Single();
        Trigger(d);
        Do("wait 0.3");
        Assert.InRange(d.rigid.velocity.z, -0.83f, -0.6f);
    }

    [Fact]
    public void BoomerangPathsSwingOneOrBothSides()
    {
        Play(2);
        var reverse = Moving.Single(o => o.j == 2);
        Trigger(reverse);
        // The two Heights calls run one after the other, so the second obstacle is triggered after
        // the first has run for 200 frames; hi below 0.001 allows float noise on a path that only
        // swings down.
        var (lo, hi) = Heights(reverse, 4);
        Assert.True(lo < -0.5f && hi < 0.001f);
        var boomerang = Moving.First(o => o.j == 3);
        Trigger(boomerang);
        (lo, hi) = Heights(boomerang, 7);
        Assert.True(lo < -0.1f && hi > 0.1f);
    }

    // m[0] is hit before its delay and never starts, m[1] hits the floor and goes on, m[2] stops.
    [Fact]
    public void CollisionStopsMotionExceptWithFloor()
    {
        Play(2);
        var m = Moving;
        foreach (var o in m) Trigger(o);
        Hit(m[0], "Player");
        Do("wait 1");
        Hit(m[1], "floor");
        Hit(m[2], "Player");
        // This frame lets the collisions take effect before positions are recorded, so the
        // comparisons cover only the following 0.5 s.
        Engine.Frame();
        var p = m.Select(o => o.transform.position).ToArray();
        Do("wait 0.5");
        Assert.Equal(Vector3.zero, m[0].rigid.angularVelocity);
        Assert.NotEqual(p[1], m[1].transform.position);
        Assert.Equal(p[2], m[2].transform.position);
        // The floor collision leaves the first physics material and the player collision gives the
        // second; only the player collision clears isMovingObject.
        Assert.Same(Level.physMats[0], m[1].GetComponent<Collider>().material);
        Assert.Same(Level.physMats[1], m[2].GetComponent<Collider>().material);
        Assert.True(m[1].isMovingObject && !m[2].isMovingObject);
    }

    [Fact]
    public void DestroyerRemovesStartedObstacleAtFrameEnd()
    {
        Do("wait 4");
        var o = Moving.Single();
        var root = o.transform.parent.gameObject;
        var d = Find("bottomDestroyer");
        // n is taken before any destroyer message, so the first check shows that neither a static
        // obstacle nor an untriggered moving one is removed.
        int n = Obstacles.Length;
        Engine.Send(d, "OnTriggerEnter", Trig(Obstacles.First(s => !s.isMovingObject)));
        Engine.Send(d, "OnTriggerEnter", Trig(o));
        Trigger(o);
        Assert.Equal("ObsDestroyer", Trig(o).tag);
        Engine.Frame();
        Assert.Equal(n, Obstacles.Length);
        Engine.Send(d, "OnTriggerEnter", Trig(o));
        // Removal is deferred: the object still exists right after the message and is gone only
        // after the next frame.
        Assert.True(root != null);
        Engine.Frame();
        Assert.True(root == null);
        Assert.Equal(n - 1, Obstacles.Length);
    }

    [Fact]
    public void LineSpawnerRecreatesCreatorLine()
    {
        Do("wait 4");
        var o = Obstacles.First(x => x.j == 2 && !x.isMovingObject);
        var c = o.gameObject.AddComponent<Collider2D>();
        var spawner = Find("lineSpawner");
        Engine.Send(spawner, "OnTriggerEnter2D", c);
        // With the obstacle's own tag, the spawner message leaves the count at 3.
        Assert.Equal(3, Obstacles.Count(x => x.j == 2));
        o.tag = "Creator";
        Engine.Send(spawner, "OnTriggerEnter2D", c);
        Engine.Frame();
        // Tagged "Creator", the same message adds a second line of three after one frame and
        // removes the Collider2D while the obstacle stays.
        Assert.Equal(6, Obstacles.Count(x => x.j == 2));
        Assert.True(c == null && o != null);
    }

    [Fact]
    public void AdsRequestedOnlyWithoutNoAdsAndAdmin()
    {
        PlayerPrefs.SetInt("noAds", 0);
        Do("wait 4");
        Assert.Equal(MoPubBase.Consent.Status.Consented, MoPubAndroid.CurrentConsentStatus);
        Assert.True(AdManager.isRewardedReady());
        GameManager.rewardedUsage = 5;
        Assert.False(AdManager.isRewardedReady());
        // Start keeps the same Output, so the counts below cover all three starts: the second
        // leaves noAds unset and the third adds admRights 55. Only the first start loads the
        // interstitial and the other ad.
        Start(false);
        Do("wait 4");
        Start(false);
        PlayerPrefs.SetInt("noAds", 0);
        PlayerPrefs.SetInt("admRights", 55);
        Do("wait 4");
        Assert.Equal(3, N("OnSdkInitializedEvent"));
        Assert.Equal(3, N("REWARDED VIDEO READY"));
        Assert.Equal(1, N("OnInterstitialLoadedEvent"));
        Assert.Equal(1, N("OnAdLoadedEvent"));
    }

    [Fact]
    public void ShowInterstitialRules()
    {
        PlayerPrefs.SetInt("noAds", 0);
        Do("wait 4");
        var ad = AdManager.instance;
        // Call by call: admRights 55 at level 3 shows nothing, noAds 1 shows nothing, and level 2
        // with remoteInitialNoAd 2 shows nothing. At level 3 the first call shows an interstitial
        // and the second is blocked, the cooldown now being 35, the default 30 plus
        // adIntervalChange 5.
        AdManager.remoteInitialNoAd = 2;
        AdManager.adIntervalChange = 5;
        PlayerPrefs.SetInt("lvl", 3);
        PlayerPrefs.SetInt("admRights", 55);
        ad.showInterstitial();
        PlayerPrefs.SetInt("admRights", 12);
        PlayerPrefs.SetInt("noAds", 1);
        ad.showInterstitial();
        PlayerPrefs.SetInt("noAds", 0);
        PlayerPrefs.SetInt("lvl", 2);
        ad.showInterstitial();
        Assert.Equal(0, N(Inter));
        PlayerPrefs.SetInt("lvl", 3);
        ad.showInterstitial();
        ad.showInterstitial();
        Assert.Equal(1, N(Inter));
        Assert.Equal(35, AdManager.interstitialCooldown);
        Do("wait 36");
        // After the cooldown, a failed interstitial makes the next call log "INTERSTITIAL NOT
        // READY" instead of showing; the call after that shows again.
        MoPubManager.OnInterstitialFailedEvent("", "");
        ad.showInterstitial();
        Assert.Equal(1, N(Inter));
        Assert.Equal(1, N("INTERSTITIAL NOT READY"));
        ad.showInterstitial();
        Assert.Equal(2, N(Inter));
    }

    [Fact]
    public void RewardedVideoContinuesTheGame()
    {
        PlayerPrefs.SetInt("noAds", 0);
        // Reaches game over with the pointer held, then takes the continue offered by the rewarded
        // video.
        Do("wait 4", "drag 0 100", "hit Enemy", "wait 3", "click btn_continue");
        Assert.True(GameManager.isContinueUsed);
        Assert.Equal(1, GameManager.rewardedUsage);
        Assert.Equal(1, N("Adjust trackEvent ADJUST_REWARDED_TOKEN"));
        // A loaded video that fails to play is not shown again: a fresh one is requested.
        MoPubManager.OnRewardedVideoFailedToPlayEvent("", "");
        Assert.Equal(1, N("SHOWING REWARDED"));
        Assert.False(AdManager.rewardedOpened);
    }

    [Fact]
    public void FacebookInitThenActivateApp()
    {
        var s = Output.ToString();
        // IndexOf returns -1 for a missing "FB Init", so this check fails when Init never ran as
        // well as when it comes after ActivateApp.
        Assert.InRange(s.IndexOf("FB Init"), 0, s.IndexOf("FB ActivateApp"));
    }

    [Fact]
    public void FacebookHidePausesAndResumesTime()
    {
        // OnHideUnity is private, so it is reached through reflection; false pauses time and true
        // resumes it.
        var hide = typeof(FacebookSDK).GetMethod("OnHideUnity", BindingFlags.NonPublic | BindingFlags.Instance);
        var fb = Find("FacebookSDK").GetComponent<FacebookSDK>();
        hide.Invoke(fb, new object[] { false });
        Assert.Equal(0, Time.timeScale);
        hide.Invoke(fb, new object[] { true });
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void AdClicksSendTokensLevelEventsDoNot()
    {
        // Finishing level 1 saves level 2 without logging any Adjust event; only the two click
        // callbacks log tokens.
        Do("wait 4", "finish", "wait 2");
        Assert.Equal(2, SaveLoadManager.getLevel());
        Assert.Equal(0, N("Adjust"));
        MoPubManager.OnInterstitialClickedEvent("");
        MoPubManager.OnRewardedVideoClickedEvent("");
        Assert.Equal(1, N(Inter[..^5] + "CLICK_TOKEN"));
        Assert.Equal(1, N("Adjust trackEvent ADJUST_REWARDED_CLICK_TOKEN"));
        Assert.Throws<FormatException>(() => AdjustManager.LogEvent("lvlx"));
    }
}
