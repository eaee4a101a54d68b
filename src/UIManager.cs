/*
 * Drives the HUD and popups from world and game state. Each frame LateUpdate maps the player's
 * height onto the level progress bar, starting from a saved floor. Panels open and close through
 * setActivePanel, which fades every child button, image and text using coroutines and DOTween. The
 * continue popup runs a real-time countdown that closes itself unless play resumes or a rewarded
 * ad intervenes. Remote Config values read in Start set the swipe hint and the "no thanks" delay
 * that the fades use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Firebase.RemoteConfig;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Player height at which the bar reaches full; it starts at 0, and being static it can be set
    /// from other code.
    /// </summary>
    public static float max_Y=0;
    public Buttons btns;
    public Images imgs;
    public Texts txts;
    public InputFields inps;
    public Panels panels;
    public GameObject handAnimation;
    public GameObject fpsIndicator;
    public GameObject buildButton;
    public GameObject restartButton;
    public bool isArrowsShown;
    /// <summary>
    /// Best-score percentage, compared in setBestLineHeight against the 25, 50 and 75 markers.
    /// </summary>
    public int percentage;
    public float fillRate;
    /// <summary>
    /// Floor of the bar; the live height only fills the remaining 1 - alreadyFilled.
    /// </summary>
    public float alreadyFilled;
    public bool isSuccessRateInfoShown = true;

    void LateUpdate()
    {
        // Example: alreadyFilled 0.25 and the player at half of max_Y gives 0.75 * 0.5 + 0.25 =
        // 0.625.
        fillRate = ((1 - alreadyFilled) * (GameManager.instance.levelGenerator.playerController.transform.position.y / max_Y)) + alreadyFilled;
        if (fillRate <= 1)
        {
            // Values at or below the floor are ignored, so the bar never drops under alreadyFilled
            // while running, though it can go back down toward it.
            if(GameManager.isRunning && fillRate > alreadyFilled)
            {
                imgs.img_bar.fillAmount = fillRate;
            }
        }
    }
    void Start()
    {
        // Debug objects are shown only to an admin.
        if (SaveLoadManager.isAdmin())
        {
            fpsIndicator.SetActive(true);
            buildButton.SetActive(true);
            restartButton.SetActive(true);
        }
        if (SaveLoadManager.hasNoAds())
        {
            btns.btn_noAds.gameObject.SetActive(false);
            btns.btn_restorePurchase.gameObject.SetActive(false);
        }
        // Case-insensitive "true" or "on" turns arrows on; any Remote Config failure is swallowed
        // and leaves the inspector value.
        try { isArrowsShown = FirebaseRemoteConfig.GetValue("arrows_shown").StringValue.ToLower() == "true" || FirebaseRemoteConfig.GetValue("arrows_shown").StringValue.ToLower() == "on"; } catch { }

        try
        {
            noThanksDelay = (float)FirebaseRemoteConfig.GetValue("no_thanks_delay").DoubleValue;
            // A negative delay is clamped to 0; on failure the field keeps its default of 2.
            if(noThanksDelay < 0)
            {
                noThanksDelay = 0;
            }
        }
        catch { }

        SetHandAnimObjects();
    }

    void SetHandAnimObjects()
    {
        // The indices below pick the last three siblings; the parent needs at least three children.
        int childCount = handAnimation.transform.parent.childCount;
        if (isArrowsShown)
        {
            handAnimation.transform.parent.GetChild(childCount - 1).gameObject.SetActive(true);
            handAnimation.transform.parent.GetChild(childCount - 2).gameObject.SetActive(true);                       
            // With arrows visible the label drops its angle brackets, which stand in for the
            // arrows otherwise.
            handAnimation.transform.parent.GetChild(childCount - 3).GetComponent<TextMesh>().text = "swipe to start";             
        }
        else
        {
            handAnimation.transform.parent.GetChild(childCount - 1).gameObject.SetActive(false);
            handAnimation.transform.parent.GetChild(childCount - 2).gameObject.SetActive(false);            
            handAnimation.transform.parent.GetChild(childCount - 3).GetComponent<TextMesh>().text = "< swipe to start >";
        }
    }

    public void startGameAnim()
    {
        handAnimation.SetActive(false);
        setActivePanel(panels.pnl_menu, false);
    }
    public void resetFillAmount()
    {
        // Resets both the cached rate and the image to the floor so the next LateUpdate starts
        // from there.
        fillRate = alreadyFilled;
        imgs.img_bar.fillAmount = alreadyFilled;
    }
    public void setActivePanel(GameObject pnl, bool isActive, float bg_a = 1)
    {
        if (pnl == panels.pnl_continue)
        {
            // The bar's container moves onto the continue panel while it is open and back to the
            // in-game panel after, keeping it visible over the popup.
            imgs.img_bar.transform.parent.SetParent(isActive ? panels.pnl_continue.transform : panels.pnl_inGame.transform);
        }

        // GetComponentsInChildren includes the panel's own components, so the panel background
        // Image is faded too and is picked out as bg.
        Button[] buttons = pnl.GetComponentsInChildren<Button>();
        if (buttons.Length > 0)
        {
            foreach (Button b in buttons)
            {
                StartCoroutine(ActivateButton(b, isActive));
            }
        }
        Image[] images = pnl.GetComponentsInChildren<Image>();
        Image bg = pnl.GetComponent<Image>();
        if (images.Length > 0)
        {
            foreach (Image i in images)
            {
                StartCoroutine(ActivateImage(i, isActive, bg, bg_a));
            }
        }

        Text[] texts = pnl.GetComponentsInChildren<Text>();
        if (texts.Length > 0)
        {
            foreach (Text t in texts)
            {
                StartCoroutine(ActivateText(t, isActive));
            }
        }
    }

    private IEnumerator ActivateButton(Button b, bool isActive)
    {
        if(b.gameObject.name == "btn_noThanks" && isActive)
        {
            // WaitForSeconds uses scaled time, so multiplying by timeScale keeps the wait in real
            // seconds: at timeScale 0.2 and delay 2 it waits 0.4 scaled seconds, which is 2 real
            // seconds.
            yield return new WaitForSeconds(noThanksDelay * Time.timeScale);
        }
        b.interactable = isActive;
        // Components are enabled before a fade-in but disabled only when a fade-out completes, so
        // the fade stays visible; disabling the button blocks clicks during and after fading out.
        b.enabled = b.enabled || isActive;
        Color color = new Color(b.image.color.r, b.image.color.g, b.image.color.b, isActive ? 1 : 0);
        // The tween duration is scaled the same way, so the fade takes about 0.45 real seconds
        // even in slow motion.
        b.image.DOColor(color, 0.45f * Time.timeScale).OnComplete(() =>
        {
            b.enabled = b.enabled && isActive;
        });
    }

    private IEnumerator ActivateImage(Image i, bool isActive, Image bg, float bg_a)
    {
        if (i.gameObject.name == "btn_noThanks" && isActive)
        {
            yield return new WaitForSeconds(noThanksDelay * Time.timeScale);
        }
        i.enabled = i.enabled || isActive;
        Color color = new Color(i.color.r, i.color.g, i.color.b, isActive ? 1 : 0);
        // Only the panel background uses bg_a, such as 0.9 for a see-through popup backdrop.
        if (i == bg && isActive)
        {
            color.a = bg_a;
        }
        i.DOColor(color, 0.45f * Time.timeScale).OnComplete(() =>
        {
            i.enabled = i.enabled && isActive;
        });
    }

    private IEnumerator ActivateText(Text t, bool isActive)
    {
        if (t.transform.parent.name == "btn_noThanks" && isActive)
        {
            yield return new WaitForSeconds(noThanksDelay * Time.timeScale);
        }
        t.enabled = t.enabled || isActive;
        // The level code label fades in only to half alpha; every other text fades to full or to
        // 0.
        Color color = new Color(t.color.r, t.color.g, t.color.b, isActive ? t.transform == txts.txt_csvCode.transform ? 0.5f : 1 : 0);
        t.DOColor(color, 0.45f * Time.timeScale).OnComplete(() =>
        {
            t.enabled = t.enabled && isActive;
        });
    }

    public void setLevelTexts(int i)
    {
        txts.txt_lvlStart.text = i.ToString();
        // The bar's end labels show i and i + 1, while the stage titles read the saved level, not
        // i.
        txts.txt_lvlEnd.text = (i + 1).ToString();
        string txt = "STAGE " + SaveLoadManager.getLevel();
        txts.txt_welcome.text = txt;
        txts.txt_restartStage.text = txt;
        txts.txt_csvCode.text = GameManager.instance.levelGenerator.levelNumber;
        txts.txt_continueStage.text = "STAGE " + SaveLoadManager.getLevel();
    }

    public void PreserveZ(Transform transform)
    {
        // Callers set world position first, so this resets only the local depth to 0 afterward.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
    }

    public void setWelcomeTextHeight(float f)
    {
        txts.txt_welcome.gameObject.transform.position = Vector2.up * f;
        PreserveZ(txts.txt_welcome.gameObject.transform);
        txts.txt_welcome.text = "STAGE " + SaveLoadManager.getLevel();
    }
    public void set25LineHeight(float height, float width)
    {
        txts.line25.gameObject.SetActive(true);
        // Markers sit at the given height, 0.05 left of the given x.
        txts.line25.gameObject.transform.position = (Vector3.up * height) + (Vector3.right * (width - 0.05f));
        PreserveZ(txts.line25.gameObject.transform);
    }
    public void set50LineHeight(float height, float width)
    {
        txts.line50.gameObject.SetActive(true);
        txts.line50.gameObject.transform.position = (Vector3.up * height) + (Vector3.right * (width - 0.05f));
        PreserveZ(txts.line50.gameObject.transform);
    }
    public void set75LineHeight(float height, float width)
    {
        txts.line75.gameObject.SetActive(true);
        txts.line75.gameObject.transform.position = (Vector3.up * height) + (Vector3.right * (width - 0.05f));
        PreserveZ(txts.line75.gameObject.transform);
    }
    public void setBestLineHeight(float height, Color playerColor, float width)
    {
        txts.bestLine.gameObject.SetActive(true);
        txts.bestLine.gameObject.transform.position = (Vector3.up * height) + (Vector3.right * (width - 0.05f));
        PreserveZ(txts.bestLine.gameObject.transform);

        // Markers within 3 points of the best score are hidden to avoid overlap: percentage 48
        // hides line50 (|48-50| = 2), while 47 keeps it (3 is not below 3).
        if (Mathf.Abs(percentage - 25) < 3)
        {
            txts.line25.gameObject.SetActive(false);
        }
        if (Mathf.Abs(percentage - 50) < 3)
        {
            txts.line50.gameObject.SetActive(false);
        }
        if (Mathf.Abs(percentage - 75) < 3)
        {
            txts.line75.gameObject.SetActive(false);
        }

        txts.bestLine.text = "Best";
        txts.bestLine.color = playerColor;
    }

    public void closePercentageTexts()
    {
        txts.line25.gameObject.SetActive(false);
        txts.line50.gameObject.SetActive(false);
        txts.line75.gameObject.SetActive(false);
        txts.bestLine.gameObject.SetActive(false);
    }
    public void setSuccessRateText()
    {
        if (!isSuccessRateInfoShown)
        {
            return;
        }
        StartCoroutine("fetchRate");
    }
    /// <summary>
    /// Expects a reply of the form "a|b"; anything without a separator, or a bare separator, hides
    /// the label.
    /// </summary>
    private IEnumerator fetchRate()
    {
        string link = "http://stats.example/log3d.php?level=" + GameManager.instance.levelGenerator.levelNumber + "&status=data";
        WWW www = new WWW(link);
        yield return www;

        if (www.text == "|" || !www.text.Contains("|"))
        {
            txts.successRate.gameObject.SetActive(false);            
            yield break;
        }

        string[] counts = www.text.Split('|');
        txts.successRate.gameObject.SetActive(float.Parse(counts[1]) != 0);
        // The ratio is truncated to a whole percent and capped at 100: "30|120" shows 25%.
        int rate = (int)((float.Parse(counts[0]) / float.Parse(counts[1])) * 100);
        if (rate > 100)
        {
            rate = 100;
        }
        txts.successRate.text = rate + "%";
    }

    public void gamOverAnimation(Action onComplete)
    {
        slowDownTimer();
        imgs.img_flash.enabled = true;
        // The 1-second tween runs under the 0.2 time scale set just above, so the flash lasts
        // about 5 real seconds; afterwards it is reset to white for the next use before the
        // callback runs.
        imgs.img_flash.DOColor(new Color(0.6f, 0.6f, 0.6f, 0f), 1 * Time.timeScale).OnComplete(() =>
        {
            imgs.img_flash.enabled = false;
            imgs.img_flash.color = Color.white;
            onComplete.Invoke();
        });
    }
    public void slowDownTimer()
    {
        Time.timeScale = 0.2f;
        // This multiplies rather than sets, so repeated calls compound (0.02 becomes 0.004, then
        // 0.0008) until speedUpTimer restores 0.02.
        Time.fixedDeltaTime *= 0.2f;
    }
    public void speedUpTimer()
    {
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f; //default
    }


    //Restart popup
    public void openRestartPanel()
    {
        setActivePanel(panels.pnl_restart, true, 0.9f);
    }
    public void openSettingsPanel()
    {
        setActivePanel(panels.pnl_settings, true, 0.9f);
    }
    public void closeSettingsPanel()
    {
        setActivePanel(panels.pnl_settings, false);
    }
    public void openContinuePanel()
    {
        // Bar and label are reset before opening so a reopened popup does not show the previous
        // countdown.
        imgs.img_continueCountDownBar.fillAmount = 1;
        txts.txt_timer.text = "10";
        setActivePanel(panels.pnl_continue, true, 0.9f);
        startTimer();
    }
    public void openRatePanel()
    {
        setActivePanel(panels.pnl_rate, true, 0.9f);
    }
    public void closeRatePanel()
    {
        setActivePanel(panels.pnl_rate, false);
    }


    public void openEndGamePanel()
    {
        setActivePanel(panels.pnl_gameEnd, true, 0.9f);
    }
    public void closeEndGamePanel()
    {
        setActivePanel(panels.pnl_gameEnd, false);
        // The panel starts fading first, then the game resets, then the end-game submit runs.
        GameManager.instance.resetGame(false);
        GameManager.instance.SubmitAfterEndGame();
    }
    /// <summary>
    /// Default "no thanks" delay in seconds, replaced in Start by Remote Config when available.
    /// </summary>
    private float noThanksDelay = 2;
    void startTimer()
    {
        StartCoroutine("countDownForContinue");
    }

    private IEnumerator countDownForContinue()
    {
        // The bar is animated by a separate coroutine with arguments 1, 0 and 10, alongside the
        // one-second label ticks below.
        StartCoroutine(ExtensionMethods.fillRateCoroutine(imgs.img_continueCountDownBar, 1, 0, 10));
        // Real-time waits keep the countdown at wall-clock pace even when the time scale is
        // slowed.
        yield return new WaitForSecondsRealtime(1f);
        for (int i = 9; i >= 0; i--)
        {
            txts.txt_timer.text = i.ToString();
            // The loop stops early once play resumes or a rewarded ad has finished, leaving the
            // panel for other code to close.
            if (GameManager.isRunning || AdManager.rewardedCompleted)
            {
                break;
            }
            // At zero the panel closes itself unless a rewarded ad is open; closing stops this
            // coroutine, so the final wait never runs.
            if(i == 0 && !AdManager.rewardedOpened)
            {
                yield return new WaitForSecondsRealtime(0.2f);
                closeContinuePanel(false);
            }
            yield return new WaitForSecondsRealtime(1f);
        }
    }
    public void closeContinuePanel(bool isContinue)
    {
        // This stops every coroutine on this component, including the countdown, its bar fill,
        // pending fades and any success-rate fetch, before new fades start.
        StopAllCoroutines();
        StopCoroutine("countDownForContinue");
        setActivePanel(panels.pnl_restart, false);
        setActivePanel(panels.pnl_continue, false);
        // The reset runs only if the game is not already running again, so a resumed game is not
        // reset twice.
        if (!GameManager.isRunning)
        {
            GameManager.instance.resetGame(isContinue);
        }
    }
    public void closeRestartPanel()
    {
        setActivePanel(panels.pnl_restart, false);
        GameManager.instance.resetGame(false);
    }
    //Restart popup

    public void SwapRatePopupObjects(bool isReview)
    {
        // Review mode shows the input and submit button, rate mode the rate button and prompt;
        // both start non-interactable and the input is cleared.
        btns.btn_submit.gameObject.SetActive(isReview);
        btns.btn_rate.gameObject.SetActive(!isReview);
        inps.inp_review.text = string.Empty;
        inps.inp_review.gameObject.SetActive(isReview);
        txts.txt_rate.gameObject.SetActive(!isReview);
        txts.txt_review.gameObject.SetActive(isReview);
        btns.btn_submit.interactable = false;
        btns.btn_rate.interactable = false;
    }

    [Serializable]
    public class Texts
    {
        public Text txt_lvlStart;
        public Text txt_lvlEnd;        
        public Text txt_timer;
        public Text txt_restartStage;
        public Text txt_continueStage;        
        public Text txt_csvCode;

        public Text txt_review;
        public Text txt_rate;
        public TextMesh txt_welcome;
        /// <summary>
        /// World-space markers placed by the set...LineHeight methods and hidden together by
        /// closePercentageTexts.
        /// </summary>
        public TextMesh line25;
        public TextMesh line50;
        public TextMesh line75;
        public TextMesh bestLine;
        public TextMesh successRate;
    }

    [Serializable]
    public class Buttons
    {
        public Button btn_noAds;
        public Button btn_restorePurchase;
        public Button btn_buildMode;

        public Button btn_submit;
        public Button btn_rate;
    }

    [Serializable]
    public class InputFields
    {
        public InputField inp_review;
    }
    [Serializable]
    public class Images
    {
        public Image img_bar;
        public Image img_flash;
        public Image img_continueCountDownBar;
    }
    [Serializable]
    public class Panels
    {
        public GameObject pnl_menu;
        public GameObject pnl_restart;
        public GameObject pnl_continue;
        public GameObject pnl_rate;
        public GameObject pnl_gameEnd;
        /// <summary>
        /// Receives the progress bar container whenever the continue panel closes.
        /// </summary>
        public GameObject pnl_inGame;
        public GameObject pnl_settings;
    }
    
}
