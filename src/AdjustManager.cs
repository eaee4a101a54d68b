/*
 * Turns a short event name into an Adjust event token and tracks it. Names that map to no token
 * are dropped without tracking.
 */
using UnityEngine;

public class AdjustManager : MonoBehaviour {
    public static void LogEvent(string str) {
        var token = GetToken(str);
        // An empty token marks an unmapped name, so nothing is sent.
        if (token == string.Empty) return;
        var @event = new com.adjust.sdk.AdjustEvent(token);
        com.adjust.sdk.Adjust.trackEvent(@event);
    }

    /// <summary>
    /// Names starting with "lvl" always get an empty token; other names go through the switch,
    /// where unknown ones also get empty. A name shorter than three characters makes Substring
    /// throw.
    /// </summary>
    static string GetToken(string str) {
        string token;
        if (str.Substring(0, 3) == "lvl") {
            int.Parse(str.Remove(0, 3));
            token = string.Empty;
        } else {
            token = str switch
            {
                "rewarded" => "ADJUST_REWARDED_TOKEN",
                "interstitial" => "ADJUST_INTERSTITIAL_TOKEN",
                "rewarded-click" => "ADJUST_REWARDED_CLICK_TOKEN",
                "interstitial-click" => "ADJUST_INTERSTITIAL_CLICK_TOKEN",
                _ => string.Empty
            };
        }

        return token;
    }
}
