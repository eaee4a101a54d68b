/*
 * Drives a level-editing panel. Toggling build mode shows the panel and hides the borders, and
 * picking a level by arrows or typed number stores it as the custom level and downloads that
 * level's CSV. When the download ends, the text goes into static csvText and the current level is
 * destroyed through levelGenerator. The build button is tinted reddish when the response is empty
 * or starts with '<', and grey otherwise. Both level buttons are disabled while a download runs
 * and re-enabled within the 1 to 999 range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the downloaded level text outlives this component.
    /// </summary>
    public static string csvText;
    public Button nextLevelButton;
    public Button prevLevelButton;
    public InputField levelNoInput;
    public GameObject buildPanel;
    public LevelGenerator levelGenerator;
    public static bool isBuildModeActive;
    public Image buildButtonImg;
    public GameObject borders;
    public Text appVersionText;
    // Start is called before the first frame update
    void Start()
    {
        // isBuildModeActive is static, so build mode carries over when the scene is reloaded.
        buildPanel.SetActive(isBuildModeActive);
        levelNoInput.text = SaveLoadManager.getCustomLevel().ToString();
        borders.SetActive(!isBuildModeActive);
        if (SaveLoadManager.getCustomLevel()>1) prevLevelButton.interactable = true;
        appVersionText.text = Application.version;
    }

    public void BuildButtonOnClick()
    {
        isBuildModeActive = !isBuildModeActive;
        buildPanel.SetActive(isBuildModeActive);
        borders.SetActive(!isBuildModeActive);
        levelNoInput.text = SaveLoadManager.getCustomLevel().ToString();
        SetLevel(SaveLoadManager.getCustomLevel());
    }

    /// <summary>
    /// value is a signed step, such as -1 or 1; SetLevel does not clamp, so the 1 to 999 bounds
    /// rest on the buttons' interactable state.
    /// </summary>
    public void ArrowButtonsOnClick(int value)
    {
        SetLevel(SaveLoadManager.getCustomLevel() + value);
        levelNoInput.text = SaveLoadManager.getCustomLevel().ToString();
        
    }
    
    /// <summary>
    /// Zero or negative numbers become 1, and the box is rewritten to match; non-numeric text makes
    /// int.Parse throw. No upper limit is applied.
    /// </summary>
    public void OnLevelNoInput(InputField input)
    {
        if(string.IsNullOrEmpty(input.text)) return;
        var level = int.Parse(input.text);
        level = level > 0 ? level : 1;
        input.text = level.ToString();
        SetLevel(level);
    }

    public void OnSensitivityInput(InputField input)
    {
        input.text = "error";
    }

    /// <summary>
    /// The typed number is read as hundredths: 150 gives a camera speed of 1.5, and values below 1
    /// become 1 (0.01).
    /// </summary>
    public void OnCameraSpeedInput(InputField input)
    {
        if(string.IsNullOrEmpty(input.text)) return;
        var speed = int.Parse(input.text);
        speed = speed > 0 ? speed : 1;
        input.text = speed.ToString();
        GameManager.instance.buildModeCamSpeed = speed / 100f;
    }

    /// <summary>
    /// Both navigation buttons are disabled until ApplyCSV finishes and re-enables them by range.
    /// </summary>
    public void SetLevel(int level)
    {
        SaveLoadManager.setCustomLevel(level);
        if (SaveLoadManager.getCustomLevel() > 998) prevLevelButton.interactable = false;
        if (SaveLoadManager.getCustomLevel() < 2) prevLevelButton.interactable = false;
        // The level number is zero-padded to three digits, so 7 requests _007.csv.
        var url = "http://203.0.113.10/colortrouble/levels/_" + SaveLoadManager.getCustomLevel().ToString("000") + ".csv";
        StartCoroutine(ApplyCSV(url));

        nextLevelButton.interactable = false;
        prevLevelButton.interactable = false;
    }

    public void OnButtonClickNextLevel()
    {
        GameManager.instance.nextLevel();
    }

    /// <summary>
    /// Buttons come back only inside the range: next below 999, previous above 1. A response
    /// starting with '&lt;' or empty leaves csvText and the level untouched.
    /// </summary>
    private IEnumerator ApplyCSV(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (SaveLoadManager.getCustomLevel() < 999) nextLevelButton.interactable = true;
        if (SaveLoadManager.getCustomLevel() > 1) prevLevelButton.interactable = true;
        if (www.text.StartsWith("<") || string.IsNullOrEmpty(www.text))
        {
            buildButtonImg.color = new Color(0.33f, 0.2f, 0.21f);
        }
        else
        {
            buildButtonImg.color = new Color(0.3255f, 0.3255f, 0.3255f);
            csvText = www.text;
            levelGenerator.destroyLevel();
        }

    }
}
