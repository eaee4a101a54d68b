/*
 * Drives the settings, rating and admin build panels through host commands (click, type, wait) and
 * checks the resulting UI objects, saved values and Output. Each test begins from the loaded game
 * scene, reached by "wait 4". Admin first sets admRights to 55, which gives the admin tools that
 * AdminToolsHiddenFromPlayers shows are missing otherwise.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    static RateManager R => Game.rateManager;
    static BuildManager B => Engine.Live<BuildManager>().First();
    static int Custom => SaveLoadManager.getCustomLevel();

    /// <summary>
    /// Maps each of the five star images to '*' or '-', and any other sprite to '?', so a wrong
    /// sprite shows in the string.
    /// </summary>
    static string Stars() => string.Concat(Enumerable.Range(0, 5).Select(i =>
    {
        var s = R.starHolder.GetChild(i).GetComponent<Image>().sprite;
        return s == R.filledStar ? '*' : s == R.emptyStar ? '-' : '?';
    }));

    static void OpenRate() => Do("wait 4", "click btn_settings", "wait 1", "click btn_rateUs", "wait 1");

    static void Admin()
    {
        PlayerPrefs.SetInt("admRights", 55);
        Do("wait 4");
    }

    [Fact]
    public void SettingsOpenAndClose()
    {
        Do("wait 4", "click btn_settings", "wait 1");
        Assert.Contains("pnl_settings", Show());
        Do("click btn_closeSettings", "wait 1");
        Assert.DoesNotContain("pnl_settings", Show());
    }

    [Fact]
    public void FourStarsOpenStore()
    {
        OpenRate();
        Assert.Equal("-----", Stars());
        SaveLoadManager.setRateStatus(0);
        // btn_star3 is the fourth star, which is enough for the store: rate opens the market link,
        // sets rate status 1 and closes the panel.
        Do("click btn_star3", "click btn_rate", "wait 1");
        Assert.Contains("OpenURL market://details?id=" + Application.identifier, Output.ToString());
        Assert.Equal(1, SaveLoadManager.getRateStatus());
        Assert.DoesNotContain("pnl_rate", Show());
    }

    [Fact]
    public void StarFillsUpToItselfAndEnablesRate()
    {
        OpenRate();
        // Disabled first, so the check below shows the star click turning it on; a lower or higher
        // star refills from the first star up to that one.
        UI.btns.btn_rate.interactable = false;
        Do("click btn_star2");
        Assert.Equal("***--", Stars());
        Assert.True(UI.btns.btn_rate.interactable);
        Do("click btn_star0");
        Assert.Equal("*----", Stars());
        Do("click btn_star4");
        Assert.Equal("*****", Stars());
    }

    [Fact]
    public void FewStarsSwitchToReviewThatMailsOrCloses()
    {
        OpenRate();
        // Three stars switch the panel to a review: status stays 0, the submit button and review
        // field replace rate, and submit is enabled only while the field has text.
        Do("click btn_star2", "click btn_rate");
        Assert.Equal(0, SaveLoadManager.getRateStatus());
        Assert.True(UI.btns.btn_submit.gameObject.activeSelf && UI.inps.inp_review.gameObject.activeSelf);
        Assert.False(UI.btns.btn_rate.gameObject.activeSelf);
        Do("type inp_review hello");
        Assert.True(UI.btns.btn_submit.interactable);
        Do("type inp_review");
        Assert.False(UI.btns.btn_submit.interactable);
        // Closing the review still sets status 1. A second review with one star then sends a
        // mailto link whose body is URL-encoded, with %0A for line breaks and %20 for spaces.
        Do("click btn_closeRate");
        Assert.Equal(1, SaveLoadManager.getRateStatus());
        Assert.False(UI.btns.btn_submit.gameObject.activeSelf);
        Do("wait 1", "click btn_rateUs", "wait 1", "click btn_star0", "click btn_rate", "type inp_review hello", "click btn_submit");
        var s = Output.ToString();
        Assert.Contains("OpenURL mailto:", s);
        Assert.Contains("&body=hello%0A%0A%0Astand-in%20device%0A", s);
        Assert.Contains("%0AEnglish%0Av1.0.3%0A", s);
    }

    [Fact]
    public void AdminSeesFpsLabel()
    {
        Admin();
        Do("wait 1");
        Assert.Contains("labels: 20.0 ms (50 fps)", Show());
    }

    [Fact]
    public void AdminToolsHiddenFromPlayers()
    {
        // Without admin rights the clicks only log that no such button is shown.
        Do("wait 5", "click btn_build", "click btn_adminRestart");
        Assert.DoesNotContain("labels:", Show());
        Assert.Contains("no shown button btn_build", Output.ToString());
        Assert.Contains("no shown button btn_adminRestart", Output.ToString());
    }

    [Fact]
    public void BuildButtonTogglesPanelAndBorders()
    {
        Admin();
        Do("click btn_build", "wait 0.1");
        Assert.True(B.buildPanel.activeSelf);
        Assert.False(B.borders.activeSelf);
        // The button tint while the panel is open; the borders hide while the panel shows and
        // return when it closes.
        Assert.Equal(new Color(0.33f, 0.2f, 0.21f), B.buildButtonImg.color);
        Do("click btn_build");
        Assert.False(B.buildPanel.activeSelf);
        Assert.True(B.borders.activeSelf);
    }

    [Fact]
    public void ArrowsAndLevelInputSetCustomLevel()
    {
        Admin();
        // At level 1 the back arrow is disabled and its click only logged, so the next arrow alone
        // moves to 2.
        Do("click btn_build", "wait 0.1", "click btn_prevLevel", "click btn_nextArrow", "wait 0.1");
        Assert.Contains("btn_prevLevel is not interactable", Output.ToString());
        Assert.Equal((2, "2"), (Custom, B.levelNoInput.text));
        Do("click btn_prevLevel", "wait 0.1");
        Assert.Equal((1, "1"), (Custom, B.levelNoInput.text));
        Assert.False(B.prevLevelButton.interactable);
        // Typing 7 and then clearing the field keeps 7; typing 0 is raised to 1 and the field is
        // rewritten.
        Do("type inp_levelNo 7", "type inp_levelNo");
        Assert.Equal(7, Custom);
        Do("type inp_levelNo 0");
        Assert.Equal((1, "1"), (Custom, B.levelNoInput.text));
    }

    [Fact]
    public void CameraSpeedInputSetsBuildStartSpeed()
    {
        Admin();
        Do("click btn_build", "type inp_cameraSpeed -5");
        // -5 is raised to 0.01. With 250 the drag gives a vertical velocity of 5.4, which is 2.5 *
        // 2.16, while sensitivity 5 only turns its field to "error".
        Assert.Equal(0.01f, Game.buildModeCamSpeed);
        Do("type inp_cameraSpeed 250", "type inp_sensitivity 5", "drag 0 100");
        Assert.Equal("error", Find("inp_sensitivity").GetComponent<InputField>().text);
        Assert.Equal(5.4f, Game.cameraController.rigid.velocity.y, 3);
    }

    [Fact]
    public void NextLevelAndLevelUpRaiseSavedLevel()
    {
        Admin();
        BuildManager.csvText = ((TextAsset)Resources.Load("Levels/_700", typeof(TextAsset))).text;
        // levelUp and nextLevel save level 2 within a second and level 3 one second later.
        Do("click btn_build", "click btn_levelUp", "click btn_nextLevel", "wait 1");
        Assert.Equal(2, SaveLoadManager.getLevel());
        Do("wait 1");
        Assert.Equal(3, SaveLoadManager.getLevel());
    }

    [Fact]
    public void AdminRestartReloadsGameScene()
    {
        Admin();
        var old = Game;
        // The reload destroys the old GameManager and creates a new one.
        Do("click btn_adminRestart", "wait 0.1");
        Assert.True(old == null && Game != null);
    }
}
