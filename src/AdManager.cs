/*
 * Runs a single, persistent ad controller that starts the MoPub Android SDK, loads one banner, one
 * interstitial and one rewarded-video unit, and tracks whether each full-screen format is ready.
 * Awake makes the first instance the singleton and subscribes it to the SDK's static events, Start
 * initializes the SDK, and the initialized callback makes the first ad requests. The static flags
 * _interstitialAvailable and _rewardedAvailable are set by load events and cleared by show,
 * failure, expiry and close events. The Request methods only ask the SDK for a new ad while the
 * matching flag is false. Game code drives display through showInterstitial, showRewarded and
 * isRewardedReady.
 */
using System;
using UnityEngine;
using PresageLib;

public class AdManager: MonoBehaviour {
    /// <summary>
    /// Every ad-unit array is only read at index 0, so the first entry is the unit that is loaded,
    /// shown or hidden.
    /// </summary>
    private readonly string[] _bannerAdUnits =
        {"BANNER_AD_UNIT_ID"};

    private readonly string[] _interstitialAdUnits =
        {"INTERSTITIAL_AD_UNIT_ID"};

    private readonly string[] _rewardedVideoAdUnits =
        {"REWARDED_VIDEO_AD_UNIT_ID"};

    /// <summary>
    /// Minimum real-time seconds between the last dismissed interstitial (or earned reward) and the
    /// next interstitial; showInterstitial raises it by adIntervalChange on each show.
    /// </summary>
    public static float interstitialCooldown = 30;
    public static float defaultAdInterval = 30;
    public static AdManager instance;
    /// <summary>
    /// Added to interstitialCooldown before each interstitial is shown; with a value of 5 the
    /// required gaps run 30, 35, 40 seconds. At its default of 0 the cooldown stays fixed.
    /// </summary>
    public static float adIntervalChange;
    /// <summary>
    /// Interstitials are skipped while SaveLoadManager.getLevel() is at or below this; with 1,
    /// level 2 is the first level that can show one.
    /// </summary>
    public static int remoteInitialNoAd = 1;


    public static bool rewardedCompleted = false;
    /// <summary>
    /// Set true when a loaded rewarded video is handed to the SDK, and back to false on close, on
    /// failure to play, or when showRewarded finds nothing loaded.
    /// </summary>
    public static bool rewardedOpened = false;
    /// <summary>
    /// Starts far in the past so the first eligible interstitial passes the cooldown check at once:
    /// 0 minus -99999 is far above 30.
    /// </summary>
    private static float _lastInterstitialTime = -99999;
    private static bool _rewardedAvailable = false;
    private static bool _interstitialAvailable = false;

    /// <summary>
    /// Consent values are snapshotted from the SDK after initialization by UpdateConsentValues and
    /// partly refreshed by ConsentStatusChanged.
    /// </summary>
    private bool? _isGdprApplicable = false;
    private MoPubBase.Consent.Status _currentConsentStatus;
    private bool _canCollectPersonalInfo;
    private bool _shouldShowConsentDialog;
    
    /// <summary>
    /// The first AdManager survives scene loads and is the only one that runs Init, so SDK handlers
    /// are attached once; any later copy destroys its whole GameObject.
    /// </summary>
    void Awake () {
        if (instance == null) {
            instance = this;

            DontDestroyOnLoad (gameObject);

            Init ();
        } else {
            Destroy (gameObject);
        }
    }

    /// <summary>
    /// Runs from Awake, before Start initializes the SDK, so the initialized event already has a
    /// handler when it fires.
    /// </summary>
    void Init () {
        
        MoPubManager.OnSdkInitalizedEvent += OnSdkInitializedEvent;
        MoPubManager.OnConsentStatusChangedEvent += OnConsentStatusChangedEvent;
        MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoadedEvent;
        MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
        MoPubManager.OnConsentDialogShownEvent += OnConsentDialogShownEvent;


        // Banner event handlers
        MoPubManager.OnAdLoadedEvent += OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent += OnAdFailedEvent;
        MoPubManager.OnAdClickedEvent += OnAdClickedEvent;
        MoPubManager.OnAdExpandedEvent += OnAdExpandedEvent;
        MoPubManager.OnAdCollapsedEvent += OnAdCollapsedEvent;

        // Interstitial event handlers
        MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailedEvent;
        MoPubManager.OnInterstitialShownEvent += OnInterstitialShownEvent;
        MoPubManager.OnInterstitialClickedEvent += OnInterstitialClickedEvent;
        MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;
        MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpiredEvent;

        // Rewarded Video event handlers
        MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoFailedEvent += OnRewardedVideoFailedEvent;
        MoPubManager.OnRewardedVideoExpiredEvent += OnRewardedVideoExpiredEvent;
        MoPubManager.OnRewardedVideoShownEvent += OnRewardedVideoShownEvent;
        MoPubManager.OnRewardedVideoClickedEvent += OnRewardedVideoClickedEvent;
        MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedVideoFailedToPlayEvent;
        MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
        MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;
        MoPubManager.OnRewardedVideoLeavingApplicationEvent += OnRewardedVideoLeavingApplicationEvent;
    }

    // Use this for initialization
    void Start () {
        // Presage gets its own key and is started before the MoPub configuration is built.
        Presage.Initialize("PRESAGE_API_KEY");
        // The interstitial unit doubles as the ad unit used to initialize the SDK; the arrays list
        // the mediated networks to start and the advanced bidder.
        var sdkConfiguration = new MoPubBase.SdkConfiguration
        {
            AdUnitId = _interstitialAdUnits[0],
            NetworksToInit = new[]
            {
                MoPubBase.RewardedNetwork.AdColony,
                MoPubBase.RewardedNetwork.Facebook,
                MoPubBase.RewardedNetwork.Unity,
                MoPubBase.RewardedNetwork.AdMob,
                MoPubBase.RewardedNetwork.AppLovin,
                MoPubBase.RewardedNetwork.Chartboost,
                MoPubBase.RewardedNetwork.IronSource,
                MoPubBase.RewardedNetwork.Tapjoy,
                MoPubBase.RewardedNetwork.Vungle,
            },
            AdvancedBidders = new[]
            {
                MoPubBase.AdvancedBidder.Facebook,
            },
        };
        // No ads are requested here; the first requests wait for OnSdkInitializedEvent, which
        // calls SdkInitialized.
        MoPubAndroid.InitializeSdk(sdkConfiguration);

        // Load all the plugins
        MoPubAndroid.LoadBannerPluginsForAdUnits(_bannerAdUnits);
        MoPubAndroid.LoadInterstitialPluginsForAdUnits(_interstitialAdUnits);
        MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(_rewardedVideoAdUnits);
    }

    /// <summary>
    /// Consent is granted through the partner API before the consent values are read, so the
    /// snapshot reflects that grant. Rewarded video is requested for every player, while admins and
    /// no-ads buyers return before any interstitial or banner request.
    /// </summary>
    private void SdkInitialized()
    {
        MoPubAndroid.PartnerApi.GrantConsent();
        UpdateConsentValues();
        RequestRewarded();
        if (SaveLoadManager.isAdmin()) return;
        if (SaveLoadManager.hasNoAds()) return;
        RequestInterstitial();
        RequestBanner();
    }
    
    private void OnSdkInitializedEvent(string adUnitId)
    {
        Debug.Log("OnSdkInitializedEvent: " + adUnitId);
        SdkInitialized();
    }

    /// <summary>
    /// Forwards the new status and personal-info flag to ConsentStatusChanged; the old status is
    /// only logged.
    /// </summary>
    private void OnConsentStatusChangedEvent(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus,
        bool canCollectPersonalInfo)
    {
        Debug.Log("OnConsetStatusChangedEvent: old=" + oldStatus + " new=" + newStatus + " personalInfoOk=" + canCollectPersonalInfo);
        ConsentStatusChanged(newStatus, canCollectPersonalInfo);
    }

    private void OnConsentDialogLoadedEvent()
    {
        Debug.Log("OnConsentDialogLoadedEvent: dialog loaded");
    }

    private void OnConsentDialogFailedEvent(string err)
    {
        Debug.Log("OnConsentDialogFailedEvent: " + err);
    }

    private void OnConsentDialogShownEvent()
    {
        Debug.Log("OnConsentDialogShownEvent: dialog shown");
    }

    private void OnAdLoadedEvent(string adUnitId, float height)
    {
        Debug.Log("OnAdLoadedEvent: " + adUnitId + " height: " + height);
    }

    /// <summary>
    /// Any banner failure calls RequestBanner again straight away, with no delay, unlike the
    /// 5-second coroutine retry used for interstitials and rewarded videos.
    /// </summary>
    private void OnAdFailedEvent(string adUnitId, string error)
    {
        Debug.Log("OnAdFailedEvent: " + adUnitId);
        RequestBanner();
    }

    private void OnAdClickedEvent(string adUnitId)
    {
        Debug.Log("OnAdClickedEvent: " + adUnitId);
    }

    private void OnAdExpandedEvent(string adUnitId)
    {
        Debug.Log("OnAdExpandedEvent: " + adUnitId);
    }

    /// <summary>
    /// A collapsed banner is recreated through RequestBanner, which hides it instead when no-ads
    /// has been bought.
    /// </summary>
    private void OnAdCollapsedEvent(string adUnitId)
    {
        Debug.Log("OnAdCollapsedEvent: " + adUnitId);
        RequestBanner();
    }

    private void OnInterstitialLoadedEvent(string adUnitId)
    {
        _interstitialAvailable = true;
        Debug.Log("OnInterstitialLoadedEvent: " + adUnitId);
    }

    /// <summary>
    /// Clears the ready flag and retries after 5 seconds; the coroutine is started by name, so the
    /// method name string must match waitRequestInterstitial.
    /// </summary>
    private void OnInterstitialFailedEvent(string adUnitId, string error)
    {
        _interstitialAvailable = false;
        StartCoroutine("waitRequestInterstitial");
    }

    private void OnInterstitialShownEvent(string adUnitId)
    {
        Debug.Log("************INTERSTITIAL SUCCESS************");
        AdjustManager.LogEvent("interstitial");
    }

    private void OnInterstitialClickedEvent(string adUnitId)
    {
        Debug.Log("************ INTERSTITIAL CLICKED**********");
        AdjustManager.LogEvent("interstitial-click");
    }

    /// <summary>
    /// The cooldown starts when the interstitial closes, not when it opens. The flag is cleared
    /// before RequestInterstitial because that method skips the request while the flag is still
    /// true.
    /// </summary>
    private void OnInterstitialDismissedEvent(string adUnitId)
    {
        Debug.Log("************INTERSTITIAL CLOSED************");
        _lastInterstitialTime = Time.realtimeSinceStartup;
        _interstitialAvailable = false;
        RequestInterstitial();
    }

    /// <summary>
    /// An expired interstitial can't be shown, so the flag drops and a fresh one is requested at
    /// once.
    /// </summary>
    private void OnInterstitialExpiredEvent(string adUnitId)
    {
        Debug.Log("OnInterstitialExpiredEvent: " + adUnitId);
        _interstitialAvailable = false;
        RequestInterstitial();
    }

    private void OnRewardedVideoLoadedEvent(string adUnitId)
    {
        _rewardedAvailable = true;
        Debug.Log("*************REWARDED VIDEO READY********** :");
    }

    /// <summary>
    /// Same 5-second retry pattern as interstitials, through waitRequestRewarded.
    /// </summary>
    private void OnRewardedVideoFailedEvent(string adUnitId, string error)
    {
        _rewardedAvailable = false;
        StartCoroutine("waitRequestRewarded");
    }

    private void OnRewardedVideoExpiredEvent(string adUnitId)
    {
        _rewardedAvailable = false;
        RequestRewarded();
        Debug.Log("OnRewardedVideoExpiredEvent: " + adUnitId);
    }

    /// <summary>
    /// Only clears the flag; the next request comes from the reward or close events.
    /// </summary>
    private void OnRewardedVideoShownEvent(string adUnitId)
    {
        _rewardedAvailable = false;
        Debug.Log("*************REWARDED VIDEO ENDED**********");
    }

    private void OnRewardedVideoClickedEvent(string adUnitId)
    {
        Debug.Log("*************REWARDED VIDEO CLICKED**********");
        AdjustManager.LogEvent("rewarded-click");
    }

    private void OnRewardedVideoFailedToPlayEvent(string adUnitId, string error)
    {
        _rewardedAvailable = false;
        showRewarded();
        rewardedOpened = false;
    }

    /// <summary>
    /// Earning a reward also restarts the interstitial cooldown, so with a cooldown of 30 no
    /// interstitial can follow within 30 seconds. The game continues through continueGame before
    /// the next video is requested.
    /// </summary>
    private void OnRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
    {
        _lastInterstitialTime = Time.realtimeSinceStartup;
        AdjustManager.LogEvent("rewarded");
        continueGame();
        _rewardedAvailable = false;
        RequestRewarded();
        Debug.Log("*************REWARDED VIDEO REWARDED**********");
    }

    /// <summary>
    /// Closing resets both flags and requests the next video; RequestRewarded only asks the SDK
    /// because the flag is now false.
    /// </summary>
    private void OnRewardedVideoClosedEvent(string adUnitId)
    {
        rewardedOpened = false;
        _rewardedAvailable = false;
        RequestRewarded();
        Debug.Log("*************REWARDED VIDEO CLOSED**********");
    }

    private void OnRewardedVideoLeavingApplicationEvent(string adUnitId)
    {
        Debug.Log("OnRewardedVideoLeavingApplicationEvent: " + adUnitId);
    }

    /// <summary>
    /// Closes the continue panel with true; showRewardedForColor makes the same call directly for
    /// admins and no-ads players.
    /// </summary>
    void continueGame(){
        GameManager.instance.uiManager.closeContinuePanel(true);
    }

    /// <summary>
    /// Static so callers need no instance; ready means a loaded video and GameManager.rewardedUsage
    /// not equal to 5.
    /// </summary>
    public static bool isRewardedReady(){
        Debug.Log("*******REWARDED READY: "+ _rewardedAvailable);
        return _rewardedAvailable && GameManager.rewardedUsage != 5;
    }

    /// <summary>
    /// When nothing is loaded, a request is started and rewardedOpened stays false, so callers can
    /// tell the video did not open.
    /// </summary>
    public void showRewarded(){
        if (_rewardedAvailable)
        {
            Debug.Log("************ SHOWING REWARDED*************");
            rewardedOpened = true;
            MoPubAndroid.ShowRewardedVideo(_rewardedVideoAdUnits[0], null);
        }
        else
        {
            RequestRewarded();
            rewardedOpened = false;
            Debug.Log("************ REWARDED NOT LOADED*************");
        }
    }

    /// <summary>
    /// Checks run in order: admin, no-ads, level threshold, cooldown, then readiness. With a
    /// cooldown of 30 and the last close at 100 s, a call at 120 s returns since 20 &lt; 30. When
    /// not loaded, the request goes straight to the SDK, without RequestInterstitial's reachability
    /// retry or its loaded check.
    /// </summary>
    public void showInterstitial(){
        Debug.Log ("SHOW ADS");
        if (SaveLoadManager.isAdmin()) return;
        if (SaveLoadManager.hasNoAds()) return;
        if (SaveLoadManager.getLevel() <= remoteInitialNoAd) return;
        var time = Time.realtimeSinceStartup;

        if (time - _lastInterstitialTime < interstitialCooldown) return;
        if(_interstitialAvailable){
            // The cooldown grows before the show call, so each shown interstitial lengthens the
            // gap before the next one.
            interstitialCooldown += adIntervalChange;
            MoPubAndroid.ShowInterstitialAd(_interstitialAdUnits[0]);
        }else{
            Debug.Log("*******************INTERSTITIAL NOT READY*******************");
            MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], string.Empty, string.Empty);

        }
    }

    /// <summary>
    /// Admins and no-ads players skip the video and get the continue panel closed with true, as if
    /// they had watched it.
    /// </summary>
    public void showRewardedForColor(){
        if(!SaveLoadManager.isAdmin () && !SaveLoadManager.hasNoAds ()){
            showRewarded();
        }else{
            GameManager.instance.uiManager.closeContinuePanel(true);
        }
    }

    /// <summary>
    /// While offline, RequestInterstitial re-invokes itself by name every second until a network is
    /// reachable. Each offline call schedules its own retry chain.
    /// </summary>
    public void RequestInterstitial()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Invoke("RequestInterstitial", 1f);
            return;
        }

        if (!_interstitialAvailable)
        {
            MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], string.Empty, string.Empty);
        }
    }

    System.Collections.IEnumerator waitRequestInterstitial () {
        yield return new WaitForSeconds(5f);
        RequestInterstitial();
    }

    System.Collections.IEnumerator waitRequestRewarded()
    {
        yield return new WaitForSeconds(5f);
        RequestRewarded();
    }

    /// <summary>
    /// Same offline retry and ready-flag guard as RequestInterstitial, for the rewarded unit.
    /// </summary>
    public void RequestRewarded()
    {
        
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Invoke("RequestRewarded", 1f);
            return;
        }

        if (!_rewardedAvailable)
        {
            MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0], null, null, null, 99999d, 99999d, null);
        }
    }

    /// <summary>
    /// Only no-ads is checked here, not admin; SdkInitialized filters admins on the first call, but
    /// the failure and collapse handlers call this directly.
    /// </summary>
    private void RequestBanner()
    {
        if (SaveLoadManager.hasNoAds())
        {
            HideBanner();
            return;
        }
        MoPubAndroid.CreateBanner(_bannerAdUnits[0], MoPubBase.AdPosition.BottomCenter);
    }

    public void HideBanner()
    {
        MoPubAndroid.ShowBanner(_bannerAdUnits[0], false);
    }

    /// <summary>
    /// Copies four consent values from the SDK into the fields; it runs once from SdkInitialized.
    /// </summary>
    private void UpdateConsentValues()
    {
        _canCollectPersonalInfo = MoPubAndroid.CanCollectPersonalInfo;
        _currentConsentStatus = MoPubAndroid.CurrentConsentStatus;
        _shouldShowConsentDialog = MoPubAndroid.ShouldShowConsentDialog;
        _isGdprApplicable = MoPubAndroid.IsGdprApplicable;
    }

    /// <summary>
    /// The status and personal-info flag come from the event arguments, but the dialog flag is
    /// re-read from the SDK; GDPR applicability is left unchanged.
    /// </summary>
    public void ConsentStatusChanged(MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo)
    {
        _canCollectPersonalInfo = canCollectPersonalInfo;
        _currentConsentStatus = newStatus;
        _shouldShowConsentDialog = MoPubAndroid.ShouldShowConsentDialog;
    }
}
