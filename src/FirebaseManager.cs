using System.Collections.Generic;
using Firebase;
using Firebase.RemoteConfig;
using System;
using System.Threading.Tasks;
using UnityEngine;

public class FirebaseManager : MonoBehaviour
{
    private void Awake()
    {
        SetDefaults();
        FetchDataAsync();
    }

    static void SetDefaults()
    {
        System.Collections.Generic.Dictionary<string, object> defaults = new System.Collections.Generic.Dictionary<string, object>();

        // These are the values that are used if we haven't fetched data from the
        // server
        // yet, or if we ask for values that the server doesn't have:

        defaults.Add("active_levels", "700,701,702,705,703,704,706,708,707,709,712,710,715,716,717,711,718,719,720,713,721,722,723,714,726,727,729,724,725,728,730,731,732,733,734,735,737,736,738,739,740");
        defaults.Add("speed", "100,150,160,170,180");
        defaults.Add("initial_noad", "0");
        defaults.Add("app_version", "1.0.3");
        defaults.Add("modify_version", "1.0.3"); // for developers to understand client's version
        defaults.Add("chosen_theme_set", "01");
        defaults.Add("interstitial_cooldown", "30");
        defaults.Add("ad_interval_change", "0");
        defaults.Add("touch_sensitivity", "100");
        defaults.Add("success_rate_info_shown", "true");
        defaults.Add("arrows_shown", "false");
        defaults.Add("trail_type", "0");
        defaults.Add("no_thanks_delay", "2");

        // Color Sets
        defaults.Add("theme_00", "#FFFFFF,#E6D20C,#232323,#522288");
        defaults.Add("theme_01", "#FFFFFF,#FFCE00,#92F0FF,#527FFF");
        defaults.Add("theme_02", "#FFFFFF,#EFE922,#380589,#DA0037");
        defaults.Add("theme_03", "#FFFFFF,#15D328,#FF00E1,#232323");
        defaults.Add("theme_04", "#FFFFFF,#FF65DF,#BBE333,#35393C");
        defaults.Add("theme_05", "#FFFFFF,#2618F2,#F49000,#FFD833");
        defaults.Add("theme_06", "#FFFFFF,#EFE922,#1F47CC,#150366");
        defaults.Add("theme_07", "#FFFFFF,#D80055,#4F0058,#EACFED");
        defaults.Add("theme_08", "#FFFFFF,#5920F6,#DC335E,#232323");
        defaults.Add("theme_09", "#FFFFFF,#D52300,#522288,#232323");
        defaults.Add("theme_10", "#FFFFFF,#EEE10C,#BB1CAB,#313131");
        defaults.Add("theme_11", "#FFFFFF,#F3342C,#FA6921,#232323");
        defaults.Add("theme_12", "#FFFFFF,#E6D20C,#232323,#522288");
        defaults.Add("theme_13", "#FFFFFF,#FF7300,#1F47CC,#3DB0FF");
        defaults.Add("theme_14", "#FFFFFF,#E50607,#2A2D34,#FFE533");
        defaults.Add("theme_15", "#FFFFFF,#C70027,#9DD9D2,#FEEECD");
        defaults.Add("theme_16", "#FFFFFF,#E51500,#3ED2FF,#232323");
        defaults.Add("theme_17", "#FFFFFF,#F9D500,#1C1C1C,#ED4B0C");
        defaults.Add("theme_18", "#FFFFFF,#232323,#FFE533,#E50607");

        defaults.Add("theme_set_01", "01,02,03,04,05,06,07,08,09,10,11,12,13,14,15,16,17,18");

        FirebaseRemoteConfig.SetDefaults(defaults);

    }

    static void FetchDataAsync()
    {
        // FetchAsync only fetches new data if the current data is older than the provided
        // timespan.  Otherwise it assumes the data is "recent enough", and does nothing.
        // Here the timespan is zero, so changes in the console always show up immediately.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
        fetchTask.ContinueWith(task => {
            ConfigInfo info = FirebaseRemoteConfig.Info;
            switch (info.LastFetchStatus)
            {
                case LastFetchStatus.Success:
                    // After your variables are fetched, activate the fetched variables
                    // to set in-app variable values for the fetched parameters
                    FirebaseRemoteConfig.ActivateFetched();
                    Debug.Log("Fetch is completed.");
                    break;
                case LastFetchStatus.Failure:
                    switch (info.LastFetchFailureReason)
                    {
                        case FetchFailureReason.Error:
                            break;
                        case FetchFailureReason.Throttled:
                            break;
                    }
                    break;
                case LastFetchStatus.Pending:
                    break;
            }
        });
    }
}
