/*
 * Runs the rating popup. Rate clears the stars and opens the panel, and the star buttons set how
 * many are lit. More than three stars sends the player to the store page. Fewer switch to a review
 * form, whose text is mailed along with device details through a mailto link.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateManager : MonoBehaviour
{
    public Sprite filledStar, emptyStar;
    public Transform starHolder;
    private string review;
    private int totalSelectedStars;

    private static void setLastDate()
    {
        // The current level is stored as the level at which rating was last offered.
        SaveLoadManager.setLastRate(SaveLoadManager.getLevel());
    }

    public static bool isCooledDown()
    {
        return false;
    }

    public void Rate()
    {
        setLastDate();
        SaveLoadManager.setRateStatus(1);
        for (int i = 0; i < 5; i++)
        {
            starHolder.GetChild(i).GetComponent<Image>().sprite = emptyStar;
        }
        GameManager.instance.uiManager.openRatePanel();
    }

    public void CloseAndroidPopup()
    {
        SaveLoadManager.setRateStatus(1);
        GameManager.instance.uiManager.SwapRatePopupObjects(false);
        GameManager.instance.uiManager.closeRatePanel();
    }

    public void OnClickRateButton()
    {
        if (totalSelectedStars > 3)
        {
            SaveLoadManager.setRateStatus(1);
            GameManager.instance.uiManager.closeRatePanel();
            string url = "market://details?id=" + Application.identifier;
            Application.OpenURL(url);
        }
        else
        {
            SaveLoadManager.setRateStatus(0);
            GameManager.instance.uiManager.SwapRatePopupObjects(true);
        }
    }

    public void OnClickSubmitButton()
    {
        SendMail();
        GameManager.instance.uiManager.SwapRatePopupObjects(false);
        GameManager.instance.uiManager.closeRatePanel();
    }

    public void OnInputChangeReview(InputField input)
    {
        GameManager.instance.uiManager.btns.btn_submit.interactable = (input.text.Length > 0);
    }

    public void OnInputEndReview(InputField input)
    {
        review = input.text;
    }

    public void OnClickStarButton(Button button)
    {
        // The character at index 8 of the button name must be a digit from 0 to 4. A digit 2
        // lights three stars.
        totalSelectedStars = int.Parse(button.name.Substring(8, 1)) + 1;
        for (int i = 0; i < totalSelectedStars; i++)
        {
            button.transform.parent.GetChild(i).GetComponent<Image>().sprite = filledStar;
        }
        for (int i = totalSelectedStars; i < 5; i++)
        {
            button.transform.parent.GetChild(i).GetComponent<Image>().sprite = emptyStar;
        }
        GameManager.instance.uiManager.btns.btn_rate.interactable = true;
    }

    public void SendMail()
    {
        string email = "contact@studio.example";
        string subject = MyEscapeURL("Color Bump 3D Support Mail");
        string body = review + "\n\n\n";
        body += SystemInfo.deviceModel + "\n";
        body += SystemInfo.operatingSystem + "\n";
        body += Application.systemLanguage + "\n";
        body += "v" + Application.version + "\n";
        string escapedBody = MyEscapeURL(body);
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + escapedBody);
    }

    static string MyEscapeURL(string url)
    {
        // EscapeURL turns spaces into '+', which mailto bodies do not read as spaces, so they are
        // rewritten as %20.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
