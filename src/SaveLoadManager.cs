/*
 * Static wrappers over PlayerPrefs keys. Each getter returns its default until the matching setter
 * first writes. A level cycle of -1 and admin rights of 12 mean nothing has been set.
 */
using UnityEngine;

public class SaveLoadManager : MonoBehaviour {

    public static int getLevel()
    {
        return PlayerPrefs.GetInt("lvl", 1);
    }

    public static void increaseLevel()
    {
        // Starting from the default of 1, the first call stores 2.
        PlayerPrefs.SetInt("lvl", getLevel() + 1);
    }

    public static bool hasNoAds()
    {
        return PlayerPrefs.GetInt("noAds", 1) == 1;
    }
    
    public static void setNoAds(int i)
    {
        PlayerPrefs.SetInt("noAds", 1);
    }

    public static void setCustomLevel(int i)
    {
        PlayerPrefs.SetInt("customLevel", i);
    }

    public static int getCustomLevel()
    {
        return PlayerPrefs.GetInt("customLevel", 1);
    }

    public static void setAdminRights(int i)
    {
        PlayerPrefs.SetInt("admRights", i);
    }

    public static int getAdminRights()
    {
        return PlayerPrefs.GetInt("admRights", 12); //12 - Regular User | 55 - Admin
    }

    public static void setHighEndDevice(int i)
    {
        PlayerPrefs.SetInt("highEnd", i);
    }

    public static int getHighEndDevice()
    {
        return PlayerPrefs.GetInt("highEnd", 1); //0 - No | 1 - Yes
    }

    public static bool isAdmin()
    {
        return getAdminRights() == 55;
    }

    public static void setLevelCycle(int i)
    {
        PlayerPrefs.SetInt("levelCycle", i);
    }

    public static int getLevelCycle()
    {
        // QualityController treats any value above -1 as a finished quality check.
        return PlayerPrefs.GetInt("levelCycle", -1); 
    }

    public static void setLevelOrder(string order)
    {
        PlayerPrefs.SetString("order", order);
    }

    public static string getLevelOrder()
    {
        return PlayerPrefs.GetString("order", "700,701,702,705,703,704,706,708,707,709,712,710,715,716,717,711,718,719,720,713,721,722,723,714,726,727,729,724,725,728,730,731,732,733,734,735,737,736,738,739,740");
    }

    public static void setRateStatus(int i)
    {
        PlayerPrefs.SetInt("rate", i);
    }

    public static int getRateStatus()
    {
        return PlayerPrefs.GetInt("rate", 1);
    }

    public static void setLastRate(int lastRate)
    {
        PlayerPrefs.SetInt("lastRate", lastRate);
    }

    public static int getLastRate()
    {
        return PlayerPrefs.GetInt("lastRate", 0);
    }

}
