// Stand-in for the AdMob (Google Mobile Ads) SDK (headless, for running the game's scripts outside the engine).
using System;

namespace GoogleMobileAds.Api {
  public static class MobileAds {
    // Nothing to set up: the stand-in needs no app id.
    public static void Initialize(string appId) {
    }
  }

  public class AdRequest {
    AdRequest() {
    }

    public class Builder {
      public AdRequest Build() {
        return new AdRequest();
      }
    }
  }

  public class AdFailedToLoadEventArgs : EventArgs {
    public string Message { get; set; }
  }

  public class Reward : EventArgs {
    public string Type { get; set; }
    public double Amount { get; set; }
  }

  // Never fills: every LoadAd fails with "No fill", unless a test made one ad available through
  // AdMobTestFill. Showing an ad that isn't loaded does nothing.
  public class InterstitialAd {
    readonly string adUnitId;
    bool loaded;
    bool destroyed;

    public event EventHandler<EventArgs> OnAdLoaded;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    public event EventHandler<EventArgs> OnAdOpening;
    public event EventHandler<EventArgs> OnAdClosed;

    public InterstitialAd(string adUnitId) {
      this.adUnitId = adUnitId;
    }

    public bool IsLoaded() {
      return loaded;
    }

    public void LoadAd(AdRequest request) {
      if (destroyed) return;
      Reward unused;
      loaded = GoogleMobileAds.AdMobTestFill.TakeFill(adUnitId, out unused);
      if (loaded) {
        if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
      }
      else if (OnAdFailedToLoad != null) {
        OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
      }
    }

    // The ad opens and, at once, the user closes it.
    public void Show() {
      if (!loaded || destroyed) return;
      loaded = false;
      if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
      if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
    }

    public void Destroy() {
      destroyed = true;
      loaded = false;
    }
  }

  // Same rules as InterstitialAd; a shown ad pays its reward through OnAdRewarded before closing.
  public class RewardBasedVideoAd {
    static RewardBasedVideoAd instance;

    Reward loaded;

    public event EventHandler<EventArgs> OnAdLoaded;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    public event EventHandler<EventArgs> OnAdOpening;
    public event EventHandler<Reward> OnAdRewarded;
    public event EventHandler<EventArgs> OnAdClosed;

    RewardBasedVideoAd() {
    }

    public static RewardBasedVideoAd Instance {
      get {
        if (instance == null) instance = new RewardBasedVideoAd();
        return instance;
      }
    }

    internal static void ResetInstance() {
      instance = null;
    }

    public bool IsLoaded() {
      return loaded != null;
    }

    public void LoadAd(AdRequest request, string adUnitId) {
      GoogleMobileAds.AdMobTestFill.TakeFill(adUnitId, out loaded);
      if (loaded != null) {
        if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
      }
      else if (OnAdFailedToLoad != null) {
        OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
      }
    }

    // The video opens, plays to its end and closes.
    public void Show() {
      if (loaded == null) return;
      Reward reward = loaded;
      loaded = null;
      if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
      if (OnAdRewarded != null) OnAdRewarded(this, reward);
      if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
    }
  }
}

namespace GoogleMobileAds {
  using GoogleMobileAds.Api;

  // Test-only entry points: only tests call these (the game and the example never do).
  public static class AdMobTestFill {
    static bool pending;
    static string pendingAdUnitId;
    static Reward pendingReward;

    // Makes the next load of that ad unit (null: of any ad unit) succeed, with this reward if it is
    // a rewarded video. One ad only: a second call replaces the first.
    public static void TestOnlyFillNextAd(string adUnitId = null, string rewardType = "coins", double rewardAmount = 1) {
      pending = true;
      pendingAdUnitId = adUnitId;
      pendingReward = new Reward { Type = rewardType, Amount = rewardAmount };
    }

    // Clears any pending fill and replaces the rewarded video instance (dropping its listeners).
    public static void TestOnlyReset() {
      pending = false;
      RewardBasedVideoAd.ResetInstance();
    }

    internal static bool TakeFill(string adUnitId, out Reward reward) {
      reward = null;
      if (!pending || (pendingAdUnitId != null && pendingAdUnitId != adUnitId)) return false;
      pending = false;
      reward = pendingReward;
      return true;
    }
  }
}
