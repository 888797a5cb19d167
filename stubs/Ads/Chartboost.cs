// Stand-in for the Chartboost SDK (headless, for running the game's scripts outside the engine).
using System;
using System.Collections.Generic;

namespace ChartboostSDK {
  public enum CBImpressionError { NoAdFound }

  public sealed class CBLocation {
    public static readonly CBLocation Default = new CBLocation("Default");
    public static readonly CBLocation MainMenu = new CBLocation("Main Menu");
    public static readonly CBLocation LevelComplete = new CBLocation("Level Complete");
    public static readonly CBLocation ItemStore = new CBLocation("Item Store");

    readonly string name;

    CBLocation(string name) {
      this.name = name;
    }

    public override string ToString() {
      return name;
    }
  }

  // Never initialises nor fills: every cache request fails with NoAdFound through didFailToLoad*,
  // and so does showing a location that has no ad, unless a test made the SDK ready or one ad
  // available through ChartboostTestFill. The callbacks come at once, inside the call.
  public static class Chartboost {
    internal static Action<bool> initListeners;
    internal static bool initialized;
    // Cached ads by location, with the reward a rewarded video pays.
    static readonly Dictionary<CBLocation, int> interstitials = new Dictionary<CBLocation, int>();
    static readonly Dictionary<CBLocation, int> rewardedVideos = new Dictionary<CBLocation, int>();

    // No network can be reached, so a listener is told as it subscribes that the SDK did not
    // initialise (false), unless a test made it ready.
    public static event Action<bool> didInitialize {
      add {
        initListeners += value;
        if (value != null) value(initialized);
      }
      remove { initListeners -= value; }
    }
    public static event Action<CBLocation> didCacheInterstitial;
    public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
    public static event Func<CBLocation, bool> shouldDisplayInterstitial;
    public static event Action<CBLocation> didDismissInterstitial;
    public static event Action<CBLocation> didCloseInterstitial;
    public static event Action<CBLocation> didCacheRewardedVideo;
    public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
    public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;
    public static event Action<CBLocation, int> didCompleteRewardedVideo;
    public static event Action<CBLocation> didDismissRewardedVideo;

    // Nothing to keep: with nothing ever filling, caching again after a show could only fail.
    public static void setAutoCacheAds(bool autoCacheAds) {
    }

    public static bool hasInterstitial(CBLocation location) {
      return interstitials.ContainsKey(location);
    }

    public static void cacheInterstitial(CBLocation location) {
      if (Cache(interstitials, location)) {
        if (didCacheInterstitial != null) didCacheInterstitial(location);
      }
      else if (didFailToLoadInterstitial != null) {
        didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
      }
    }

    // An uncached location is loaded first; the ad shows if the listener agrees, then the user
    // dismisses and closes it.
    public static void showInterstitial(CBLocation location) {
      if (!hasInterstitial(location)) cacheInterstitial(location);
      if (!hasInterstitial(location)) return;
      if (shouldDisplayInterstitial != null && !shouldDisplayInterstitial(location)) return;
      interstitials.Remove(location);
      if (didDismissInterstitial != null) didDismissInterstitial(location);
      if (didCloseInterstitial != null) didCloseInterstitial(location);
    }

    public static bool hasRewardedVideo(CBLocation location) {
      return rewardedVideos.ContainsKey(location);
    }

    public static void cacheRewardedVideo(CBLocation location) {
      if (Cache(rewardedVideos, location)) {
        if (didCacheRewardedVideo != null) didCacheRewardedVideo(location);
      }
      else if (didFailToLoadRewardedVideo != null) {
        didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
      }
    }

    // As showInterstitial; the video plays to its end and pays its reward before it is dismissed.
    public static void showRewardedVideo(CBLocation location) {
      if (!hasRewardedVideo(location)) cacheRewardedVideo(location);
      if (!hasRewardedVideo(location)) return;
      if (shouldDisplayRewardedVideo != null && !shouldDisplayRewardedVideo(location)) return;
      int reward = rewardedVideos[location];
      rewardedVideos.Remove(location);
      if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, reward);
      if (didDismissRewardedVideo != null) didDismissRewardedVideo(location);
    }

    static bool Cache(Dictionary<CBLocation, int> cache, CBLocation location) {
      int reward;
      if (cache.ContainsKey(location)) return true;
      if (!ChartboostTestFill.TakeFill(location, out reward)) return false;
      cache[location] = reward;
      return true;
    }

    internal static void Reset() {
      initListeners = null;
      initialized = false;
      interstitials.Clear();
      rewardedVideos.Clear();
      didCacheInterstitial = null;
      didFailToLoadInterstitial = null;
      shouldDisplayInterstitial = null;
      didDismissInterstitial = null;
      didCloseInterstitial = null;
      didCacheRewardedVideo = null;
      didFailToLoadRewardedVideo = null;
      shouldDisplayRewardedVideo = null;
      didCompleteRewardedVideo = null;
      didDismissRewardedVideo = null;
    }
  }

  // Test-only entry points: only tests call these (the game and the example never do).
  public static class ChartboostTestFill {
    static readonly Dictionary<CBLocation, int> fills = new Dictionary<CBLocation, int>();

    // Makes the next cache (interstitial or rewarded video) at that location succeed; a rewarded
    // video then pays `reward` through didCompleteRewardedVideo. One ad per location.
    public static void TestOnlyFillNextAd(CBLocation location, int reward = 1) {
      fills[location] = reward;
    }

    // Makes the SDK ready: the listeners are told it initialised (true), now and as they subscribe.
    public static void TestOnlyInitialize() {
      Chartboost.initialized = true;
      if (Chartboost.initListeners != null) Chartboost.initListeners(true);
    }

    // Clears fills, cached ads, the ready state and every listener.
    public static void TestOnlyReset() {
      fills.Clear();
      Chartboost.Reset();
    }

    internal static bool TakeFill(CBLocation location, out int reward) {
      if (!fills.TryGetValue(location, out reward)) return false;
      fills.Remove(location);
      return true;
    }
  }
}
