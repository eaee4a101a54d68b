// Stand-in for the MoPub ad SDK (MoPubManager events, MoPubBase types, MoPubAndroid calls): every request fills at once.
using System;

public static class MoPubManager
{
    public static Action<string> OnSdkInitalizedEvent, OnAdClickedEvent, OnAdExpandedEvent, OnAdCollapsedEvent,
        OnInterstitialLoadedEvent, OnInterstitialShownEvent, OnInterstitialClickedEvent, OnInterstitialDismissedEvent,
        OnInterstitialExpiredEvent, OnRewardedVideoLoadedEvent, OnRewardedVideoExpiredEvent, OnRewardedVideoShownEvent,
        OnRewardedVideoClickedEvent, OnRewardedVideoClosedEvent, OnRewardedVideoLeavingApplicationEvent, OnConsentDialogFailedEvent;
    public static Action<string, string> OnAdFailedEvent, OnInterstitialFailedEvent, OnRewardedVideoFailedEvent, OnRewardedVideoFailedToPlayEvent;
    public static Action<string, float> OnAdLoadedEvent;
    public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
    public static Action OnConsentDialogLoadedEvent, OnConsentDialogShownEvent;
}

public class MoPubBase
{
    public enum AdPosition { BottomCenter }
    public enum RewardedNetwork { AdColony, Facebook, Unity, AdMob, AppLovin, Chartboost, IronSource, Tapjoy, Vungle }
    public enum AdvancedBidder { Facebook }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public RewardedNetwork[] NetworksToInit;
        public AdvancedBidder[] AdvancedBidders;
    }

    public class Consent
    {
        public enum Status { Unknown, Consented }
    }
}

public class MoPubAndroid : MoPubBase
{
    public static bool CanCollectPersonalInfo { get; private set; }
    public static Consent.Status CurrentConsentStatus { get; private set; }
    public static bool ShouldShowConsentDialog => false;
    public static bool? IsGdprApplicable => false;

    public static class PartnerApi
    {
        public static void GrantConsent()
        {
            var old = CurrentConsentStatus;
            CurrentConsentStatus = Consent.Status.Consented;
            CanCollectPersonalInfo = true;
            MoPubManager.OnConsentStatusChangedEvent?.Invoke(old, CurrentConsentStatus, true);
        }
    }

    public static void InitializeSdk(SdkConfiguration config) => MoPubManager.OnSdkInitalizedEvent?.Invoke(config.AdUnitId);
    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }
    public static void CreateBanner(string adUnitId, AdPosition position) => MoPubManager.OnAdLoadedEvent?.Invoke(adUnitId, 50);
    public static void ShowBanner(string adUnitId, bool shouldShow) { }
    public static void RequestInterstitialAd(string adUnitId, string keywords, string userDataKeywords) => MoPubManager.OnInterstitialLoadedEvent?.Invoke(adUnitId);

    /// <summary>
    /// Shown and dismissed fire at once, one after the other, within this call, unlike MoPub, which
    /// raises them later as the user sees and closes the ad.
    /// </summary>
    public static void ShowInterstitialAd(string adUnitId)
    {
        MoPubManager.OnInterstitialShownEvent?.Invoke(adUnitId);
        MoPubManager.OnInterstitialDismissedEvent?.Invoke(adUnitId);
    }

    public static void RequestRewardedVideo(string adUnitId, object mediationSettings, string keywords, string userDataKeywords,
        double latitude, double longitude, string customerId) => MoPubManager.OnRewardedVideoLoadedEvent?.Invoke(adUnitId);

    /// <summary>
    /// The reward always fires with an empty label and an amount of 1 before the close event, all
    /// within this call.
    /// </summary>
    public static void ShowRewardedVideo(string adUnitId, string customData)
    {
        MoPubManager.OnRewardedVideoShownEvent?.Invoke(adUnitId);
        MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "", 1);
        MoPubManager.OnRewardedVideoClosedEvent?.Invoke(adUnitId);
    }
}
