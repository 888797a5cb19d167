/*
 * Grants in-game wings for watching ads from Unity Ads, AdMob and Chartboost, picking a network in
 * rotation and keeping ads preloaded. OneTimeInit must run first: it restores funds and pack state
 * from PlayerPrefs, initialises the three SDKs and builds the retry timers that TryCacheAds polls.
 * SDK callbacks only record what happened, in toRewardAd or by rescheduling a timer. Update later
 * turns that into wings through ReceiveRewardAfter, shows any ad queued by the OnWatch handlers
 * through ShowAd, or advances the cache timers. While an ad is opening, freezeUpdateTimer pauses
 * that work, and after each video reward a cool-off blocks further video ads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements; //to be able to use Unity Ads
using System;
using ChartboostSDK;
using GoogleMobileAds.Api;
using GoogleMobileAds;

/// <summary>
/// Ads system that is based on rewards in exchange for watching ads. Ads are used from:
/// - Unity Ads
/// - Chartboost
/// - AdMob (Google)
/// </summary>
public class AdsSystem : MonoBehaviour
{
    #region Enums and consts
    //---------------------

    public enum AdType
    {
        /// <summary>
        /// None means no ad is queued in toShowAd and no reward is pending in toRewardAd; Update
        /// tests against it every frame.
        /// </summary>
        None,
        Static,
        Video,
        Rewarded,
        Interstitial
    }

    //Network order
    private enum AdsNetwork
    {
        /// <summary>
        /// The numeric values double as crtAdsNetwork indices in ShowAd: 0 is Unity Ads, 1 AdMob, 2
        /// Chartboost. Unity Ads has no AdCacheAttempt entry.
        /// </summary>
        UnityAds,
        AdMob,
        Chartboost
    }

    /// <summary>
    /// Rewards paid by ReceiveRewardAfter: a static ad gives 50, a rewarded ad 250, and a video
    /// outside a pack gives RegularNumWings.
    /// </summary>
    public const int StaticAdsNumWings = 50;
    public const int RewardedAdsNumWings = 250;
    public const int PackSmallNumWings = 500;
    public const int PackMediumNumWings = 1000;
    public const int PackLargeNumWings = 1500;
    public const int RegularNumWings = 150;
    /// <summary>
    /// A million-second initial timer, so an attempt created with it does not fire in practice
    /// until something re-arms it, such as PrepareAdsPack or PrepareForRegularAds, which act only
    /// when the timer exceeds BackupCacheTime.
    /// </summary>
    private const float DisabledTime = 1e+06f;

    /// <summary>
    /// Unity Ads placement names passed to Advertisement.IsReady and Advertisement.Show for video
    /// and rewarded ads.
    /// </summary>
    private static readonly string ZoneUnityVideoAd = "video";
    private static readonly string ZoneUnityRewardedAd = "rewardedVideo";

    /// <summary>
    /// Used when no network could serve an ad while Unity Ads or Chartboost was not initialised;
    /// ShowAd compares errorText against this text.
    /// </summary>
    private static readonly string ErrorSystemNotReady = "The adverts system isn't operational!\n\n" +
        "Make sure you (RE)START THE APP WITH INTERNET ENABLED if you wish to watch ads and get rewarded.";

    /// <summary>
    /// PlayerPrefs keys: the first three hold the fund values written by SaveCrtVal, SaveTotVal and
    /// SavePurVal, the next three the pack state written by SaveLoadPackAds, and RegularAdsKey the
    /// CanShowRegularAds flag; SampleAdsKey is read in OneTimeInit.
    /// </summary>
    private static readonly string ValCurentaKey = "ValCurenta";
    private static readonly string ValTotalaKey = "ValTotala";
    private static readonly string ValCumparataKey = "ValCumparata";
    private static readonly string ValImprumutKey = "ValImprumut";
    private static readonly string NumRamaseKey = "NumRamase";
    private static readonly string NumTotalKey = "NumTotal";
    private static readonly string RegularAdsKey = "RegularAds";
    public static readonly string SampleAdsKey = "SampleAds";
    #endregion

    #region Ads Settings
    //-----------------
    [Space(8)]
    public bool UseAdMobSampleAds; //just for testing the sample ads
    /// <summary>
    /// Checked only in TryCacheAds, so Chartboost ads already cached can still be shown by ShowAd.
    /// </summary>
    [Space(8)]
    public bool SuppressChartboostAds;//<<if set to true, Chartboost ads are not cached
    /// <summary>
    /// Passed to Chartboost.setAutoCacheAds in InitChartboost and again by OnToggleAutoCache.
    /// </summary>
    public bool AutoCacheChartboostAds;
    /// <summary>
    /// Update passes AllowChartboostVideo &gt; 0 as canChooseCBVideo; below 2, ShowAd also moves
    /// the rotation off Chartboost before a video, and at 0 TryCacheAds never caches a Chartboost
    /// video.
    /// </summary>
    public int AllowChartboostVideo;//if 0, no video; if 1, let user choose; if 2, only Chartboost videos
    /// <summary>
    /// Only decides whether the Chartboost static retry starts armed at 7.5 s or parked at
    /// DisabledTime.
    /// </summary>
    public bool AllowChartboostStaticInters;//so we can disallow Chartboost static interstitial ads
    [Space(8)]
    //these ids have to be set!
    public string UnityAdsAndroidId = string.Empty;
    public string UnityAdsIOSId = string.Empty;
    [Space(3)]
    //these ids have to be set too!
    public string AdMobAndroidAppId = string.Empty;
    public string AdMobAndroidStaticId = string.Empty;
    public string AdMobAndroidVideoId = string.Empty;
    public string AdMobAndroidRewardedId = string.Empty;
    [Space(3)]
    public string AdMobIOSAppId = string.Empty;
    public string AdMobIOSStaticId = string.Empty;
    public string AdMobIOSVideoId = string.Empty;
    public string AdMobIOSRewardedId = string.Empty;
    [Space(8)]
    public bool RefreshCacheAds = true;//<< every now and then try to recache ads (like video ads)
    /// <summary>
    /// Also a threshold: PrepareAdsPack and PrepareForRegularAds pull a video retry forward only
    /// when its Timer is above this, and the opening callbacks park their retry at this value.
    /// </summary>
    public float BackupCacheTime = 50;//so if the video is cached, but can't be viewed (user doesn't choose this), then after this time the static ad is shown
    /// <summary>
    /// Copied into freezeUpdateTimer by each opening or should-display callback; meanwhile Update
    /// only counts down, so pending rewards and shows wait.
    /// </summary>
    public float FreezeUpdateTime = 3;//<<freeze UpdateWindows for a while so Unity won't lower the speed
    /// <summary>
    /// Copied into cooloffVideosTimer after every video reward; ShowAd refuses video while it is
    /// positive, and CheckVideoCachingProgress measures progress against it.
    /// </summary>
    public float CooloffVideosTime = 40;//to avoid showing video ads too soon after the previous one
    //---------------------
    #endregion

    #region Private variables
    //----------------------
    private UIManager manager;
    /// <summary>
    /// Receives wings through AddW and supplies the default funds and reset flag at startup.
    /// </summary>
    private MissionsManager missionMng;
    /// <summary>
    /// Last failure message from ShowAd or PrepareAdsPack; ShowAd clears it on success.
    /// </summary>
    private string errorText;

    //needed for the ads pack
    private int selPackNumWings;
    /// <summary>
    /// With selPackNumWings above: wings already granted for the pack, videos still owed and the
    /// pack total; SaveLoadPackAds persists all three, and all three reach 0 together once nothing
    /// is owed.
    /// </summary>
    private int selPackCrtNumAds;
    private int selPackTotalNumAds;
    /// <summary>
    /// Backing field of CanShowRegularAds; writes go through the property so the value is
    /// persisted.
    /// </summary>
    private bool showRegularAds;
    //needed for looping the networks and being compatible with freeze
    private int crtAdsNetwork;//UnityAds = 0, AdMob = 1, Chartboost = 2
    
    /// <summary>
    /// This class helps the system see which ads are still not cached and it tries to cache them again.
    /// The waiting time before reattempting, if not set specifically, grows up to about 30 seconds
    /// </summary>
    sealed class AdCacheAttempt
    {
        /// <summary>
        /// FindCacheAttempt matches an entry on both its type and its network.
        /// </summary>
        public AdType TypeAd;
        public AdsNetwork AdsNetwork;
        /// <summary>
        /// Seconds until the next try; at 0 or below the entry stays idle until SetToTryAgain
        /// re-arms it.
        /// </summary>
        public float Timer;
        /// <summary>
        /// Back-off step from 0 to 6, used when no explicit delay is given.
        /// </summary>
        public int TimeIndex;

        public AdCacheAttempt(AdType typeAd, AdsNetwork network, float initialTime)
        {
            TypeAd = typeAd;
            AdsNetwork = network;
            Timer = initialTime;
        }

        /// <summary>
        /// A positive resetTime is used as the delay and leaves the step unchanged. Otherwise the
        /// delay is 0.1 + 5 × step and the step grows up to 6; a resetTime of 0 first restarts the
        /// step. Repeated failures wait 0.1, 5.1, 10.1 … 30.1 s, then stay at 30.1 s; after a 0
        /// reset the wait is 0.1 s and the next failure waits 5.1 s.
        /// </summary>
        public void SetToTryAgain(float resetTime = -1)
        {
            if (resetTime > 0)
            {
                Timer = resetTime;
            }
            else
            {
                if (resetTime == 0)
                {
                    TimeIndex = 0;
                }

                Timer = 0.1f + TimeIndex * 5;
                if (TimeIndex < 6)
                {
                    TimeIndex++;
                }
            }
        }

        /// <summary>
        /// Signal is returned if ready to reattempt at caching Ad
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool CanTryNow(float dt)
        {
            // Counts down only while armed and returns true once, on the frame the timer reaches 0
            // or below; afterwards it returns false until SetToTryAgain sets a positive timer.
            // With Timer 0.05 and dt 0.1 it returns true and Timer ends at -0.05.
            if (Timer > 0)
            {
                Timer -= dt;
                if (Timer <= 0) return true;
            }

            return false;
        }
    }
    /// <summary>
    /// Six retry entries, one per ad type for AdMob and for Chartboost; null until OneTimeInit
    /// builds them.
    /// </summary>
    AdCacheAttempt[] cacheAttempts;

    //set to show an ad at Update
    private AdType toShowAd;
    //set to receive reward from an ad compl.; is different from toShowAd because we want to avoid premature access to this value
    private AdType toRewardAd;

    /// <summary>
    /// While positive, Update only counts this down and returns.
    /// </summary>
    private float freezeUpdateTimer;
    /// <summary>
    /// Seconds left before another video may be shown; it drops by at most 1 per frame.
    /// </summary>
    private float cooloffVideosTimer;
    //----------------------
    #endregion

    #region Ad Service Variables & Init
    //-----------------------
    bool chartboostSystemReady;//set to true when Chartboost inits

    //Chartboost locations
    CBLocation locStaticAd;
    /// <summary>
    /// Each ad type has its own Chartboost location, and the interstitial callbacks tell static
    /// from video only by comparing against these.
    /// </summary>
    CBLocation locVideoAd;
    CBLocation locRewardedAd;
    //Unity Ads specific
    ShowOptions afterUnityVideoAd;//result action for Unity video ad
    /// <summary>
    /// Both are built in InitUnityAds and route results to OnVideoUnityAd and OnRewardedUnityAd.
    /// </summary>
    ShowOptions afterUnityRewardedAd;//result action for Unity rewarded ad
    //AdMob
    InterstitialAd mobStatic;//<admob static ad
    /// <summary>
    /// Static and video each get a new InterstitialAd per request, and the previous one is
    /// destroyed first.
    /// </summary>
    InterstitialAd mobVideo;//<admob video ad
    /// <summary>
    /// Shared RewardBasedVideoAd instance, reloaded in place by each request.
    /// </summary>
    RewardBasedVideoAd mobRewarded;//<admob rewarded ad
    //We don't need a UnityAd instance because it has static methods for everything

    public string ErrorText { get { return errorText; } }

    /// <summary>
    /// Read-only views of the pack state; MustShowPackAds is true while at least one pack video is
    /// still owed.
    /// </summary>
    public int SelPackNumWings { get { return selPackNumWings; } }
    public int SelPackCrtNumAds { get { return selPackCrtNumAds; } }
    public int SelPackTotalNumAds { get { return selPackTotalNumAds; } }
    public bool MustShowPackAds { get { return selPackCrtNumAds > 0; } }

    /// <summary>
    /// The private setter persists the value under RegularAdsKey as 1 or 0.
    /// </summary>
    public bool CanShowRegularAds
    {
        get { return showRegularAds; }
        private set { showRegularAds = value; PlayerPrefs.SetInt(RegularAdsKey, value ? 1 : 0); }
    }
    public bool IsAnyUnityAdReady
    {
        get
        {
            // False whenever Unity Ads is not initialised, otherwise true if either placement is
            // ready.
            return Advertisement.isInitialized &&
                (Advertisement.IsReady(ZoneUnityVideoAd) || Advertisement.IsReady(ZoneUnityRewardedAd));
        }
    }
    //chartboost
    public bool IsChartboostReady { get { return chartboostSystemReady; } }
    /// <summary>
    /// These query the Chartboost SDK for a cached ad at each location; IsChartboostReady above
    /// only reflects the init callback, not any cached ad.
    /// </summary>
    public bool HasCBStaticAd { get { return Chartboost.hasInterstitial(locStaticAd); } }
    public bool HasCBVideoAd { get { return Chartboost.hasInterstitial(locVideoAd); } }
    public bool HasCBRewardedAd { get { return Chartboost.hasRewardedVideo(locRewardedAd); } }
    public bool IsAnyMobAdReady { get { return HasMobStaticAd || HasMobVideoAd || HasMobRewardedAd; } }
    //admob
    public bool HasMobStaticAd { get { return mobStatic != null && mobStatic.IsLoaded(); } }
    /// <summary>
    /// An AdMob slot counts as cached only once it has been created and has loaded.
    /// </summary>
    public bool HasMobVideoAd { get { return mobVideo != null && mobVideo.IsLoaded(); } }
    public bool HasMobRewardedAd { get { return mobRewarded != null && mobRewarded.IsLoaded(); } }
    //-------------------------
    #endregion

    #region Unity's Delegates
    //-----------------------
    //call this somewhere at the beginning so this component can be connected to the main manager
    public void OneTimeInit(UIManager manager, string prevVersion)
    {
        this.manager = manager;
        this.missionMng = manager.MissionsMng;

        //retrieve previously saved wings number
        bool validateLoad = !missionMng.ResetFunds;
        // With ResetFunds false, SaveVal reads each stored value, using the given default only
        // when none exists, and writes it back; with ResetFunds true the defaults overwrite what
        // was stored. Example: stored 700, default 100, no reset gives crt 700.
        int crt = SaveVal(missionMng.DefaultStartFunds, ValCurentaKey, validateLoad);
        int total = SaveVal(missionMng.DefaultStartFunds, ValTotalaKey, validateLoad);
        int purch = SaveVal(0, ValCumparataKey, validateLoad);
        //pack ads: load or save them (0 -> don't show pack ads)
        SaveLoadPackAds(validateLoad);

        //determine whether to show regular ads depending on the prev version
        if (!string.IsNullOrEmpty(prevVersion))
        {
            // An existing install, where prevVersion is set, keeps its stored choice and defaults
            // to off; a first run turns regular ads on, and the setter saves that.
            CanShowRegularAds = PlayerPrefs.GetInt(RegularAdsKey, 0) > 0;
        }
        else
        {
            CanShowRegularAds = true;
        }

        // The restored funds reach the missions manager before any reward can be added.
        missionMng.ResetInitialW(crt, total, purch);

        // When the inspector value is false, the stored preference decides. This runs before
        // InitAdMob, which swaps in the sample unit ids.
        if (!UseAdMobSampleAds)//keep it true up to this point
        {
            UseAdMobSampleAds = PlayerPrefs.GetInt(SampleAdsKey, 0) > 0;
        }

        //start inits
        InitChartboost();
        InitUnityAds();
        InitAdMob();

        //Create Ad Cache Attempts for the 3 types of ad on AdMob and Chartboost
        cacheAttempts = new AdCacheAttempt[6];
        cacheAttempts[0] = new AdCacheAttempt(AdType.Static, AdsNetwork.AdMob, 3);
        cacheAttempts[1] = new AdCacheAttempt(AdType.Video, AdsNetwork.AdMob,
            (MustShowPackAds || CanShowRegularAds ? 9 : DisabledTime));
        cacheAttempts[2] = new AdCacheAttempt(AdType.Rewarded, AdsNetwork.AdMob, 6);
        cacheAttempts[3] = new AdCacheAttempt(AdType.Static, AdsNetwork.Chartboost,
            (AllowChartboostStaticInters ? 7.5f : DisabledTime));
        cacheAttempts[4] = new AdCacheAttempt(AdType.Video, AdsNetwork.Chartboost,
            (MustShowPackAds ? 10.5f : DisabledTime));
        cacheAttempts[5] = new AdCacheAttempt(AdType.Rewarded, AdsNetwork.Chartboost, 4.5f);
    }

    void InitChartboost()
    {
        Chartboost.setAutoCacheAds(AutoCacheChartboostAds);
        
        //location codes
        locStaticAd = CBLocation.MainMenu;
        locVideoAd = CBLocation.LevelComplete;
        locRewardedAd = CBLocation.ItemStore;

        //interstitials (static and video) callbacks
        Chartboost.didInitialize += OnInitCB;
        Chartboost.didCacheInterstitial += OnCacheIntersCB;
        Chartboost.didFailToLoadInterstitial += OnFailLoadIntersCB;
        Chartboost.shouldDisplayInterstitial += OnShouldDisplayIntersCB;
        Chartboost.didDismissInterstitial += OnDismissIntersCB;
        Chartboost.didCloseInterstitial += OnCloseIntersCB;
        //rewarded callbacks
        Chartboost.didCacheRewardedVideo += OnCacheRewardedCB;
        Chartboost.didFailToLoadRewardedVideo += OnFailLoadRewardedCB;
        Chartboost.shouldDisplayRewardedVideo += OnShouldDisplayRewardedCB;
        Chartboost.didCompleteRewardedVideo += OnCompleteRewardedCB;
        Chartboost.didDismissRewardedVideo += OnDismissRewardedCB;
    }

    void InitUnityAds()
    {
        // Skipped on desktop builds and where Unity Ads is unsupported; ShowAd checks
        // Advertisement.isInitialized before using this network.
        if (!Useful.IsDesktopApp)
        {
            if (Advertisement.isSupported)
            {
                string id = UnityAdsAndroidId;
                Advertisement.Initialize(id);
            }
        }

        // The options are created even when initialisation was skipped.
        afterUnityVideoAd = new ShowOptions { resultCallback = OnVideoUnityAd };
        afterUnityRewardedAd = new ShowOptions {resultCallback = OnRewardedUnityAd};
    }

    void InitAdMob()
    {
        string appId = AdMobAndroidAppId;
        MobileAds.Initialize(appId);
        
        //rewarded
        mobRewarded = RewardBasedVideoAd.Instance;

        // Handlers are bound once on the shared rewarded instance; each interstitial gets its own
        // in RequestStaticMob and RequestVideoMob.
        if (mobRewarded != null)
        {
            mobRewarded.OnAdLoaded += OnCacheRewardedMob;
            mobRewarded.OnAdFailedToLoad += OnFailLoadRewardedMob;
            mobRewarded.OnAdOpening += OnOpeningRewardedMob;
            mobRewarded.OnAdRewarded += OnCompleteRewardedMob;
            mobRewarded.OnAdClosed += OnClosedRewardedMob;
        }

        if (UseAdMobSampleAds)
        {
            // Static and video get one fixed sample id and rewarded another. RequestVideoMob
            // returns early in sample mode, so only the static and rewarded slots load.
            AdMobAndroidStaticId = AdMobAndroidVideoId = "ca-app-pub-3940256099942544/1033173712";
            AdMobAndroidRewardedId = "ca-app-pub-3940256099942544/5224354917";
        }
    }
    #endregion

    #region Ad Show Selection
    //rewards, shows or caches ads; delegate results are handled here
    // because we can't bind our delegates to the native code
    void Update()
    {
        // The frame step from Useful.RealDT drives the cool-off, freeze and cache timers.
        float dt = Useful.RealDT;

        //tick
        if (cooloffVideosTimer > 0)
        {
            // Counted before the freeze check, so the cool-off keeps running while an ad is open.
            cooloffVideosTimer -= Mathf.Min(dt, 1);//avoid too large steps
        }

        // Returning here also postpones rewards, queued shows and cache retries until the freeze
        // ends.
        if (freezeUpdateTimer > 0)//an ad is shown and we must freeze update so the time won't lower
        {
            freezeUpdateTimer -= dt;
            return;
        }

        //handle delegate ad reward
        if (toRewardAd != AdType.None)
        {
            // The reward is paid before any queued show, and clearing toRewardAd makes each
            // callback pay once; a second callback before this frame would have replaced the
            // first.
            ReceiveRewardAfter(toRewardAd);
            toRewardAd = AdType.None;
        }

        //show the requested ad or refresh the cache
        if (toShowAd != AdType.None)
        {
            // toShowAd still holds the queued type during this call, which lets button requests
            // pass ShowAd's regular-ads check.
            ShowAd(toShowAd, AllowChartboostVideo > 0);
            toShowAd = AdType.None;
        }
        else if (RefreshCacheAds)
        {
            // Cache retries advance only on frames with no queued show.
            TryCacheAds(dt);
        }
    }

    /// <summary>
    /// Turns a finished ad into wings, 150 for a video outside a pack, 250 for rewarded and 50 for
    /// static, and reports the type and amount to the manager. Every video reward starts the video
    /// cool-off.
    /// </summary>
    void ReceiveRewardAfter(AdType adType)
    {
        int reward;

        if (adType == AdType.Video)
        {
            cooloffVideosTimer = CooloffVideosTime;

            // A pack video pays 0 because PrepareAdsPack already granted the pack's wings. Each
            // one lowers the owed count, and at 0 the pack wings and total are zeroed before
            // saving. Example: a pack of 3 after two videos owes 1; the third sets all three
            // fields to 0.
            if (selPackCrtNumAds > 0)//pack ads (for GEM)
            {
                selPackCrtNumAds--;

                if (!MustShowPackAds)
                {
                    selPackNumWings = 0;
                    selPackTotalNumAds = 0;
                }

                SaveLoadPackAds();
                reward = 0;
            }
            else
            {
                reward = RegularNumWings;
            }
        }
        else if (adType == AdType.Rewarded)
        {
            reward = RewardedAdsNumWings;
        }
        else
        {
            // Any other type, in practice Static, pays StaticAdsNumWings.
            reward = StaticAdsNumWings;
        }

        missionMng.AddW(reward, false);
        manager.AfterAdShown(adType, reward);
    }

    /// <summary>
    /// Fires each retry whose timer just ran out and requests an ad only if that slot is not
    /// cached. An entry that fires while its network is skipped or its slot is cached is not
    /// re-armed here; fail, close, open or prepare calls do that later.
    /// </summary>
    void TryCacheAds(float dt)
    {
        try//signal error as a missing ad
        {
            foreach (AdCacheAttempt ca in cacheAttempts)
            {
                if (ca.CanTryNow(dt))
                {
                    if (ca.AdsNetwork == AdsNetwork.AdMob)
                    {
                        if (ca.TypeAd == AdType.Static)
                        {
                            if (!HasMobStaticAd)
                            {
                                RequestStaticMob();
                            }
                        }
                        else if (ca.TypeAd == AdType.Video)
                        {
                            if (!HasMobVideoAd)
                            {
                                RequestVideoMob();
                            }
                        }
                        else if (ca.TypeAd == AdType.Rewarded)
                        {
                            if (!HasMobRewardedAd)
                            {
                                RequestRewardedMob();
                            }
                        }
                    }
                    else if (ca.AdsNetwork == AdsNetwork.Chartboost && chartboostSystemReady && !SuppressChartboostAds)
                    {
                        if (ca.TypeAd == AdType.Static)
                        {
                            if (!HasCBStaticAd)
                            {
                                Chartboost.cacheInterstitial(locStaticAd);
                            }
                        }
                        else if (ca.TypeAd == AdType.Video)
                        {
                            // At 0 the Chartboost video timer is spent without a request.
                            if (AllowChartboostVideo > 0)
                            {
                                if (!HasCBVideoAd)
                                {
                                    Chartboost.cacheInterstitial(locVideoAd);
                                }
                            }
                        }
                        else if (ca.TypeAd == AdType.Rewarded)
                        {
                            if (!HasCBRewardedAd)
                            {
                                Chartboost.cacheRewardedVideo(locRewardedAd);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An exception ends this pass, so the remaining entries are neither ticked nor tried
            // until the next frame.
            manager.LogAdsNetworkEvent(string.Format("! - Caching Exception: {0} -", ex.Message));
        }
    }
    /// <summary>
    /// Returns the first entry with that type and network, or null; Unity Ads and AdType.None have
    /// no entry.
    /// </summary>
    AdCacheAttempt FindCacheAttempt(AdType adType, AdsNetwork network)
    {
        Predicate<AdCacheAttempt> clbFindAdAttempt = ca => ca.TypeAd == adType && ca.AdsNetwork == network;
        return Array.Find<AdCacheAttempt>(cacheAttempts, clbFindAdAttempt);
    }
    /// <summary>
    /// An unmatched pair is ignored. resetTime follows SetToTryAgain: positive sets that delay, 0
    /// restarts the back-off, negative takes the next back-off step.
    /// </summary>
    void SetCacheAttemptToTryAgain(AdType adType, AdsNetwork network, float resetTime = -1)
    {
        AdCacheAttempt ca = FindCacheAttempt(adType, network);
        if (ca != null)
        {
            ca.SetToTryAgain(resetTime);
        }
    }

    /// <summary>
    /// This method chooses an Ad Service to use (first Unity Ads back up needs to be used..)
    /// </summary>
    /// <param name="adType"></param>
    /// <param name="canChooseCBVideo"></param>
    public bool ShowAd(AdType adType, bool canChooseCBVideo = false)
    {
        //show another type of ad if video ad can't show
        if (adType == AdType.Video)
        {
            // Video is refused when neither regular nor pack videos are on, unless the call comes
            // from Update with the same type queued in toShowAd.
            if (!CanShowRegularAds && !MustShowPackAds && toShowAd != adType)//wants to view video but redirect to regular?
            {
                return false;
            }

            // These early returns try no network and leave errorText and the manager's error
            // unchanged.
            if (cooloffVideosTimer > 0)
            {
                return false;
            }

            // When Chartboost video is not the only allowed source, a rotation parked on
            // Chartboost restarts at Unity Ads.
            if (AllowChartboostVideo < 2 && crtAdsNetwork == 2)
            {
                crtAdsNetwork = 0;
            }
        }
        
        // errorText collects the last network's failure label. The loop tries up to three networks
        // from crtAdsNetwork, stepping it modulo 3 each pass. Success sets i to 100, yet the step
        // still runs, so the next call starts at the following network: if Unity shows at 0, the
        // next call begins at AdMob. If none succeeds, the index ends where it began.
        errorText = null;
        //LoopNetworks
        for (int i = 0; i < 3; i++, crtAdsNetwork = (crtAdsNetwork + 1) % 3)//try all until one is available
        {
            //first try unity
            if (crtAdsNetwork == 0)
            {
                // Unity Ads serves only video and rewarded; for a static ad this branch leaves
                // errorText as it is.
                if (!Advertisement.isInitialized)
                {
                    // The not-ready text is kept only if no earlier network gave a label; a later
                    // network's label replaces it.
                    if (errorText == null) errorText = ErrorSystemNotReady;
                }
                else if (adType == AdType.Video)
                {
                    if (Advertisement.IsReady(ZoneUnityVideoAd))
                    {
                        manager.LogAdsNetworkEvent("Showing Unity Video Ad");
                        Advertisement.Show(ZoneUnityVideoAd, afterUnityVideoAd);
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "video";
                    }
                }
                else if (adType == AdType.Rewarded)
                {
                    if (Advertisement.IsReady(ZoneUnityRewardedAd))
                    {
                        manager.LogAdsNetworkEvent("Showing Unity Rewarded Ad");
                        Advertisement.Show(ZoneUnityRewardedAd, afterUnityRewardedAd);
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "rewarded video";
                    }
                }
            }
            else if (crtAdsNetwork == 1)
            {
                // AdMob treats every type other than static and rewarded as video.
                if (adType == AdType.Static)
                {
                    if (HasMobStaticAd)
                    {
                        manager.LogAdsNetworkEvent("Showing AdMob Static Ad");
                        mobStatic.Show();
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "static";
                    }
                }
                else if (adType == AdType.Rewarded)
                {
                    if (HasMobRewardedAd)
                    {
                        manager.LogAdsNetworkEvent("Showing AdMob Rewarded Ad");
                        mobRewarded.Show();
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "rewarded video";
                    }
                }
                else
                {
                    if (HasMobVideoAd)
                    {
                        manager.LogAdsNetworkEvent("Showing AdMob Video Ad");
                        mobVideo.Show();
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "video";
                    }
                }
            }
            else if (crtAdsNetwork == 2)
            {
                if (!chartboostSystemReady)
                {
                    if (errorText == null) errorText = ErrorSystemNotReady;
                }
                else if (adType == AdType.Static)
                {
                    if (HasCBStaticAd)
                    {
                        manager.LogAdsNetworkEvent("Showing Chartboost Static Ad");
                        Chartboost.showInterstitial(locStaticAd);
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "static";
                    }
                }
                else if (adType == AdType.Rewarded)
                {
                    if (HasCBRewardedAd)
                    {
                        manager.LogAdsNetworkEvent("Showing Chartboost Rewarded Ad");
                        Chartboost.showRewardedVideo(locRewardedAd);
                        errorText = null;
                        i = 100;
                    }
                    else
                    {
                        errorText = "rewarded video";
                    }
                }
                else
                {
                    if (HasCBVideoAd)
                    {
                        // A cached Chartboost video is shown only when it is the sole allowed
                        // source or the caller allows choosing it; otherwise this network counts
                        // as having no video.
                        if (AllowChartboostVideo == 2 || canChooseCBVideo)
                        {
                            manager.LogAdsNetworkEvent("Showing Chartboost Video Ad");
                            Chartboost.showInterstitial(locVideoAd);
                            errorText = null;
                            i = 100;
                            // continue skips the failure label below, and the for step still
                            // advances the rotation.
                            continue;
                        }
                    }

                    errorText = "video";
                }
            }
        }

        if (errorText != null)
        {
            // Any failure while Chartboost is uninitialised is reported as the not-ready message.
            // Otherwise the last label fills the template: "video" gives "Could not show video
            // ad!" followed by the region hint.
            if (errorText == ErrorSystemNotReady || !chartboostSystemReady)
            {
                errorText = ErrorSystemNotReady;
                manager.LogAdsNetworkEvent("! - Ads System Not Initialized -");
            }
            else
            {
                errorText = string.Format("Could not show {0} ad!\n\n" +
                    "It's possible that there are no more {0} ads available in your region at this time. " +
                    "Please try later.", errorText);
            }

            // The manager receives the message on failure and null on success.
            manager.SetAdsNetworkError(errorText);
            return false;
        }
        
        manager.SetAdsNetworkError(null);
        return true;
    }

    /// <summary>
    /// Percentage of waiting until we are ready to show a video ad
    /// </summary>
    /// <returns></returns>
    public float CheckVideoCachingProgress()
    {
        // Cool-off progress from 0 to 1: with CooloffVideosTime 40, a timer of 40 gives 0, 10
        // gives 0.75 and 0 gives 1. If Chartboost is initialised and no network has a video
        // cached, the result is held at 0.8 or below.
        float res = Mathf.InverseLerp(CooloffVideosTime, 0, cooloffVideosTimer);
        if (HasMobVideoAd) return res;
        if (!chartboostSystemReady) return res;

        if (Advertisement.IsReady(ZoneUnityVideoAd) || HasCBVideoAd)
            return res;

        return Mathf.Min(res, 0.8f);
    }

    /// <summary>
    /// Loads cached ads for showing an ad packs
    /// </summary>
    /// <param name="numWings"></param>
    /// <param name="numAds"></param>
    /// <returns></returns>
    public bool PrepareAdsPack(int numWings, int numAds)
    {
        // Any ready network is enough, and Chartboost counts once initialised even with nothing
        // cached. The pack's wings are granted up front, which is why pack videos later pay 0.
        if (IsChartboostReady || IsAnyMobAdReady || IsAnyUnityAdReady)
        {
            missionMng.AddW(numWings, false);
            selPackNumWings = numWings;
            selPackCrtNumAds = selPackTotalNumAds = numAds;
            SaveLoadPackAds();

            // A parked video retry is pulled forward, AdMob to 0.5 s and Chartboost to 1.5 s;
            // timers at or below BackupCacheTime are left alone.
            if (!HasMobVideoAd)
            {
                AdCacheAttempt ca = FindCacheAttempt(AdType.Video, AdsNetwork.AdMob);
                if (ca != null && ca.Timer > BackupCacheTime)
                {
                    ca.SetToTryAgain(.5f);
                }
            }
            if (!HasCBVideoAd)
            {
                AdCacheAttempt ca = FindCacheAttempt(AdType.Video, AdsNetwork.Chartboost);
                if (ca != null && ca.Timer > BackupCacheTime)
                {
                    ca.SetToTryAgain(1.5f);
                }
            }

            return true;
        }
        else
        {
            // Failure only sets errorText; the manager's error is not updated here.
            errorText = ErrorSystemNotReady;
        }

        return false;
    }
    public void PrepareForRegularAds(bool showRegularAds)
    {
        // Persists the choice; enabling also pulls a parked AdMob video retry forward to 0.5 s.
        CanShowRegularAds = showRegularAds;

        if (showRegularAds && !HasMobVideoAd)
        {
            AdCacheAttempt ca = FindCacheAttempt(AdType.Video, AdsNetwork.AdMob);
            if (ca != null && ca.Timer > BackupCacheTime)
            {
                ca.SetToTryAgain(.5f);
            }
        }
    }

    public void SaveCrtVal(int val)
    {
        // Each of these writes straight through to PlayerPrefs under its key.
        SaveVal(val, ValCurentaKey);
    }
    public void SaveTotVal(int val)
    {
        SaveVal(val, ValTotalaKey);
    }
    public void SavePurVal(int val)
    {
        SaveVal(val, ValCumparataKey);
    }
    /// <summary>
    /// With atStart the stored value wins and val serves only as the default; the result is always
    /// written back and returned.
    /// </summary>
    int SaveVal(int val, string key, bool atStart = false)
    {
        if (atStart)
        {
            val = PlayerPrefs.GetInt(key, val);
        }
        PlayerPrefs.SetInt(key, val);
        return val;
    }
    /// <summary>
    /// Save or load prefs for pack ads
    /// </summary>
    /// <param name="load"></param>
    void SaveLoadPackAds(bool load = false)
    {
        // Loading reads each value with 0 as default; both paths then write the fields back, so a
        // load also stores zeros when nothing was saved.
        if (load)
        {
            selPackNumWings = PlayerPrefs.GetInt(ValImprumutKey, 0);
            selPackCrtNumAds = PlayerPrefs.GetInt(NumRamaseKey, 0);
            selPackTotalNumAds = PlayerPrefs.GetInt(NumTotalKey, 0);
        }

        PlayerPrefs.SetInt(ValImprumutKey, selPackNumWings);
        PlayerPrefs.SetInt(NumRamaseKey, selPackCrtNumAds);
        PlayerPrefs.SetInt(NumTotalKey, selPackTotalNumAds);
    }

    void OnWatchStaticAd()
    {
        // Button handlers only queue the type; Update shows it on a later frame once no freeze is
        // running, and a later click before then replaces the queued type.
        toShowAd = AdType.Static;
        Useful.PlayClickButtonSound();
    }
    void OnWatchRewardedAd()
    {
        toShowAd = AdType.Rewarded;
        Useful.PlayClickButtonSound();
    }
    void OnWatchVideoAd()
    {
        toShowAd = AdType.Video;
        Useful.PlayClickButtonSound();
    }

    void OnToggleAutoCache(int val)
    {
        // val > 0 means on. A magnitude above 1 also applies the setting to Chartboost and plays
        // the click: 2 turns it on in the SDK, -2 off, while ±1 only updates the field and logs.
        bool auto = val > 0;

        AutoCacheChartboostAds = auto;
        manager.LogAdsNetworkEvent("Auto-Cache " + (auto ? "ON" : "OFF"));

        if (Mathf.Abs(val) > 1)
        {
            Chartboost.setAutoCacheAds(AutoCacheChartboostAds);
            Useful.PlayClickButtonSound();
        }
    }
    void OnToggleRefreshCache(int val)
    {
        // Same sign convention as OnToggleAutoCache; a magnitude above 1 only adds the click
        // sound.
        bool refreshCache = val > 0;

        RefreshCacheAds = refreshCache;
        manager.LogAdsNetworkEvent("Refresh Cache " + (refreshCache ? "ON" : "OFF"));

        if (Mathf.Abs(val) > 1)
        {
            Useful.PlayClickButtonSound();
        }
    }
    #endregion

    #region Callbacks for Chartboost
    void OnInitCB(bool status)
    {
        // status is stored as is, so a failed init leaves Chartboost caching and showing disabled.
        chartboostSystemReady = status;
        manager.LogAdsNetworkEvent("CHARTBOOST INITIALIZED");
    }
    void OnCacheIntersCB(CBLocation location)
    {
        // A cache success is only logged; the retry entry stays idle until the ad is shown or
        // fails to load.
        if (location == locStaticAd)
        {
            manager.LogAdsNetworkEvent("CB Static Cached");
        }
        else if (location == locVideoAd)
        {
            manager.LogAdsNetworkEvent("CB Video Cached");
        }
        else
        {
            manager.LogAdsNetworkEvent("! - Cached at Unused Location -");
        }
    }
    void OnFailLoadIntersCB(CBLocation location, CBImpressionError err)
    {
        // A load failure at a known location takes the next back-off step for that entry.
        if (location == locStaticAd)
        {
            manager.LogAdsNetworkEvent(string.Format("! - FAIL Load CB {0}: {1} -", "Static", err.ToString()));
            SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.Chartboost);
        }
        else if (location == locVideoAd)
        {
            manager.LogAdsNetworkEvent(string.Format("! - FAIL Load CB {0}: {1} -", "Video", err.ToString()));
            SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.Chartboost);
        }
        else
        {
            manager.LogAdsNetworkEvent("! - FAIL Load at Unused Location -");
        }
    }
    bool OnShouldDisplayIntersCB(CBLocation location)
    {
        // Returning true lets Chartboost show the ad; unknown locations are refused.
        if (location == locStaticAd)
        {
            manager.LogAdsNetworkEvent("Should Display CB Static Ad");
        }
        else if (location == locVideoAd)
        {
            manager.LogAdsNetworkEvent("Should Display CB Video Ad");
        }
        else
        {
            manager.LogAdsNetworkEvent("! - Should Display at Unused Location -");
            return false;
        }

        freezeUpdateTimer = FreezeUpdateTime;//the game freezes and lowers speed in Chartboost
        // Parks the Chartboost entry for the pending reward type at BackupCacheTime; when
        // toRewardAd is None no entry matches and nothing changes.
        SetCacheAttemptToTryAgain(toRewardAd, AdsNetwork.Chartboost, BackupCacheTime);
        return true;
    }
    void OnDismissIntersCB(CBLocation location)
    {
        if (location == locStaticAd)
        {
            manager.LogAdsNetworkEvent("CB Static Ad Dismissed");
        }
        else if (location == locVideoAd)
        {
            manager.LogAdsNetworkEvent("CB Video Ad Dismissed");
        }
        else
        {
            manager.LogAdsNetworkEvent("! - Dismissed at Unused Location -");
        }
    }
    void OnCloseIntersCB(CBLocation location)//===we'll want to be notified when the user finished the Ad
    {
        // Both interstitials pay on close. The entry then restarts its back-off, so a replacement
        // is requested about 0.1 s later, once Update is no longer frozen.
        if (location == locStaticAd)
        {
            manager.LogAdsNetworkEvent("CB Static Ad Closed");
            toRewardAd = AdType.Static;
            SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.Chartboost, 0);
        }
        else if (location == locVideoAd)
        {
            manager.LogAdsNetworkEvent("CB Video Ad Closed");
            toRewardAd = AdType.Video;
            SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.Chartboost, 0);
        }
        else
        {
            manager.LogAdsNetworkEvent("! - Closed at Unused Location -");
        }
    }

    void OnCacheRewardedCB(CBLocation location)
    {
        if (location == locRewardedAd)
        {
            manager.LogAdsNetworkEvent("CB Rewarded Cached");
        }
        else
        {
            manager.LogAdsNetworkEvent("! - Cached Rewarded at Unused Location -");
        }
    }
    void OnFailLoadRewardedCB(CBLocation location, CBImpressionError err)
    {
        // A failure at any location counts against the single Chartboost rewarded entry.
        manager.LogAdsNetworkEvent(string.Format("! - FAIL Load CB Rewarded: {0} -", err.ToString()));
        SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.Chartboost);
    }
    bool OnShouldDisplayRewardedCB(CBLocation location)
    {
        if (location == locRewardedAd)
        {
            manager.LogAdsNetworkEvent("Should Display CB Rewarded Ad");
            // Freezes Update and parks the rewarded retry while the ad is on screen.
            freezeUpdateTimer = FreezeUpdateTime;
            SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.Chartboost, BackupCacheTime);
            return true;
        }

        manager.LogAdsNetworkEvent("! - Should Display Rewarded at Unused Location -");
        return false;
    }
    void OnCompleteRewardedCB(CBLocation location, int reward)
    {
        manager.LogAdsNetworkEvent("CB Rewarded Ad Completed");
        // The rewarded reward is set on completion, not on dismissal.
        toRewardAd = AdType.Rewarded;
    }
    void OnDismissRewardedCB(CBLocation location)
    {
        manager.LogAdsNetworkEvent("CB Rewarded Ad Dismissed");
        // Dismissal restarts the back-off, so a new rewarded video is requested soon after.
        SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.Chartboost, 0);
    }
    #endregion

    #region Callbacks for Unity Ads
    void OnVideoUnityAd(ShowResult result)
    {
        // Failed grants nothing and reschedules nothing; Skipped and Finished both pay the video
        // reward.
        switch (result)
        {
            case ShowResult.Failed:
                manager.LogAdsNetworkEvent("! - FAIL Show Unity Video Ad -");
                break;
            case ShowResult.Skipped:
            case ShowResult.Finished:
                manager.LogAdsNetworkEvent("Unity Video Ad Shown");
                toRewardAd = AdType.Video;
                break;
        }
    }
    void OnRewardedUnityAd(ShowResult result)
    {
        switch (result)
        {
            // Only a finished rewarded video pays; a skip is only logged.
            case ShowResult.Finished:
                manager.LogAdsNetworkEvent("Unity Rewarded Ad Finished");
                toRewardAd = AdType.Rewarded;
                break;
            case ShowResult.Skipped:
                manager.LogAdsNetworkEvent("Unity Rewarded Ad Skipped");
                break;
            case ShowResult.Failed:
                manager.LogAdsNetworkEvent("! - FAIL Show Unity Rewarded Ad -");
                break;
        }
    }
    #endregion

    #region Callbacks for AdMob
    AdRequest IssueAdMobRequest(AdType infoAdType)
    {
        manager.LogAdsNetworkEvent("Issuing AdMob Request for " + infoAdType.ToString());
        // The request is built with no options set.
        return new AdRequest.Builder().Build();
    }

    void RequestStaticMob()
    {
        // Destroying first keeps at most one static interstitial object alive, and each new one
        // gets freshly bound handlers.
        string staticId = AdMobAndroidStaticId;
        //destroy current if not null

        if (mobStatic != null)
        {
            mobStatic.Destroy();
        }
        
        mobStatic = new InterstitialAd(staticId);
        //bind delegates
        mobStatic.OnAdLoaded += OnCacheStaticMob;
        mobStatic.OnAdFailedToLoad += OnFailLoadStaticMob;
        mobStatic.OnAdOpening += OnOpeningStaticMob;
        mobStatic.OnAdClosed += OnClosedStaticMob;

        mobStatic.LoadAd(IssueAdMobRequest(AdType.Static));//to request another ad
    }
    void OnCacheStaticMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Static Ad Cached");
    }
    void OnFailLoadStaticMob(object sender, AdFailedToLoadEventArgs args)
    {
        manager.LogAdsNetworkEvent(string.Format("! - FAIL Load AdMob Static: {0} -", args.Message));
        // Takes the next back-off step for the AdMob static entry.
        SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.AdMob);
    }
    void OnOpeningStaticMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Opening Static Ad");
        // Opening freezes Update and parks the retry at BackupCacheTime while the ad is on screen.
        freezeUpdateTimer = FreezeUpdateTime;
        SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.AdMob, BackupCacheTime);
    }
    void OnClosedStaticMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Static Ad Closed");
        // Static pays on close, then the back-off restarts so a new ad is requested about 0.1 s
        // later.
        toRewardAd = AdType.Static;
        SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.AdMob, 0);
    }

    void RequestVideoMob()
    {
        // In sample mode this returns before creating the slot, so HasMobVideoAd stays false.
        if (UseAdMobSampleAds) return;

        string videoId = AdMobAndroidVideoId;
        //destroy current if not null
        if (mobVideo != null)
        {
            mobVideo.Destroy();
        }

        mobVideo = new InterstitialAd(videoId);
        //bind delegates
        mobVideo.OnAdLoaded += OnCacheVideoMob;
        mobVideo.OnAdFailedToLoad += OnFailLoadVideoMob;
        mobVideo.OnAdOpening += OnOpeningVideoMob;
        mobVideo.OnAdClosed += OnClosedVideoMob;

        mobVideo.LoadAd(IssueAdMobRequest(AdType.Video));//to request another ad
    }
    void OnCacheVideoMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Video Ad Cached");
    }
    void OnFailLoadVideoMob(object sender, AdFailedToLoadEventArgs args)
    {
        manager.LogAdsNetworkEvent(string.Format("! - FAIL Load AdMob Video: {0} -", args.Message));
        SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.AdMob);
    }
    void OnOpeningVideoMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Opening Video Ad");
        freezeUpdateTimer = FreezeUpdateTime;
        SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.AdMob, BackupCacheTime);
    }
    void OnClosedVideoMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Video Ad Closed");
        toRewardAd = AdType.Video;
        SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.AdMob, 0);
    }

    void RequestRewardedMob()
    {
        // Skipped if InitAdMob obtained no shared instance.
        if (mobRewarded == null) return;
        
        string rewardedId = AdMobAndroidRewardedId;
        // The unit id is passed on each load rather than stored on the instance.
        mobRewarded.LoadAd(IssueAdMobRequest(AdType.Rewarded), rewardedId);
    }
    void OnCacheRewardedMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Rewarded Ad Cached");
    }
    void OnFailLoadRewardedMob(object sender, AdFailedToLoadEventArgs args)
    {
        manager.LogAdsNetworkEvent(string.Format("! - FAIL Load AdMob Rewarded: {0} -", args.Message));
        // -1 gives the same next back-off step as the default argument.
        SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.AdMob, -1);
    }
    void OnOpeningRewardedMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Opening Rewarded Ad");
        freezeUpdateTimer = FreezeUpdateTime;
        SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.AdMob, BackupCacheTime);
    }
    void OnCompleteRewardedMob(object sender, Reward args)
    {
        manager.LogAdsNetworkEvent("AdMob Completed Rewarded Ad");
        // The AdMob rewarded reward comes from OnAdRewarded; closing only schedules the recache.
        toRewardAd = AdType.Rewarded;
    }
    void OnClosedRewardedMob(object sender, EventArgs args)
    {
        manager.LogAdsNetworkEvent("AdMob Rewarded Ad Closed");
        SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.AdMob, 0);
    }
    #endregion
}
