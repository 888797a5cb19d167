using System;
using System.IO;
using System.Linq;
using ChartboostSDK;
using GoogleMobileAds;
using UnityEngine;
using Xunit;

// Wings and ads through the scene: the balance and its saving, the ad buttons with the stand-in
// networks (an ad exists only when the test fills one), ad packs, the coins test panel, the offer.
public class WingsTests : SceneTest {
  const string Wings = "Scene/UI/MainMenu/WingsMenu/";
  static UIManager UI { get { return SceneMenus.UI; } }

  static void OpenWings() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Tabs/WINGS", 0.1f);
  }

  static void RunTo(float time) {
    while (Time.unscaledTime < time)
      EngineLoop.RunFrame();
  }

  static void AssertAdsError(string text) {
    Assert.Equal("ADS", UI.MessageTitle.text);
    Assert.StartsWith(text, UI.MessageText.text);
    Click("Scene/UI/MessageBox/Ok", 0.1f);
  }

  [Fact]
  public void WingsStartFromDefaultFundsChangeAndAreRestored() {
    string prefs = System.IO.Path.GetTempFileName();
    try {
      StartWith(prefs);
      Assert.Equal("500", UI.WingsLabel.text);
      SceneWorld.FreeFlightMission.Reward = 150;
      StartFreeFlight();
      Mng.OnMissionOver(true);
      Seconds(UI.EndMenuDelay + 0.1f);
      Click("Scene/UI/EndMenu/Next", 0.1f);
      Assert.Equal("650", UI.WingsLabel.text);

      StartWith(prefs);
      Assert.Equal(new[] { 650, 650, 0 }, new[] { Mng.CrtW, Mng.TotalW, Mng.PurchasedW });
      Assert.Equal("650", UI.WingsLabel.text);
      StartWith(prefs, true);  // the testing switch starts again from the default funds
      Assert.Equal(new[] { 500, 500 }, new[] { Mng.CrtW, Mng.TotalW });
      Assert.Equal(0, EngineLoop.ExceptionCount);
    } finally {
      File.Delete(prefs);
    }
  }

  // Chartboost made ready, no network fills: each button tells why, nothing is paid; the cache
  // attempts retry 0.1 s after a failure, then 5.1 s, on their own first timers (Chartboost video:
  // none without a pack).
  [Fact]
  public void AdButtonsWithoutAdsReportTheErrorPayNothingAndRetryCaching() {
    ChartboostTestFill.TestOnlyInitialize();
    StringWriter log = new StringWriter();
    TextWriter stderr = Console.Error;
    Console.SetError(log);
    try {
      OpenWings();
      Click(Wings + "WatchStatic", 0.1f);
      AssertAdsError("Could not show static ad!");
      Click(Wings + "WatchVideo", 0.1f);
      AssertAdsError("Could not show video ad!");
      Click(Wings + "RewardedAds/Watch", 0.1f);
      AssertAdsError("Could not show rewarded video ad!");
      Assert.Equal(500, Mng.CrtW);

      string[] kinds = { "AdMob Static", "CB Rewarded", "AdMob Rewarded", "CB Static", "AdMob Video", "CB Video" };
      float[] times = { 2.9f, 3.2f, 8f, 8.3f, 9.3f };
      int[][] fails = { new[] { 0, 0, 0, 0, 0, 0 }, new[] { 2, 0, 0, 0, 0, 0 }, new[] { 2, 2, 2, 2, 0, 0 },
        new[] { 3, 2, 2, 2, 0, 0 }, new[] { 3, 2, 2, 2, 2, 0 } };
      for (int i = 0; i < times.Length; i++) {
        RunTo(times[i]);
        string text = log.ToString();
        Assert.Equal(fails[i], kinds.Select(k => text.Split("FAIL Load " + k + ":").Length - 1).ToArray());
      }
      Assert.Equal(500, Mng.CrtW);
      Assert.Equal(0, EngineLoop.ExceptionCount);
    } finally {
      Console.SetError(stderr);
    }
  }

  // Chartboost static and rewarded and an AdMob video, made available by the test.
  [Fact]
  public void AnAvailableAdPaysItsRewardOnceAfterTheFreeze() {
    ChartboostTestFill.TestOnlyInitialize();
    ChartboostTestFill.TestOnlyFillNextAd(CBLocation.MainMenu);
    ChartboostTestFill.TestOnlyFillNextAd(CBLocation.ItemStore);
    AdMobTestFill.TestOnlyFillNextAd("stand-in-video");
    OpenWings();
    Click(Wings + "WatchStatic", 0.1f);  // not cached yet: its error stays until an ad shows
    RunTo(9.3f);
    string[] buttons = { "WatchStatic", "WatchVideo", "RewardedAds/Watch" };
    int[] rewards = { AdsSystem.StaticAdsNumWings, AdsSystem.RegularNumWings, AdsSystem.RewardedAdsNumWings };
    int wings = 500;
    for (int i = 0; i < buttons.Length; i++) {
      Click(Wings + buttons[i], 0.1f);
      Assert.False(UI.MessageBox.activeSelf);
      Assert.Equal(wings, Mng.CrtW);
      Seconds(UI.AdsSystem.FreezeUpdateTime);
      wings += rewards[i];
      Assert.Equal(wings, Mng.CrtW);
      Assert.Equal("You earned " + rewards[i] + " wings!", UI.MessageText.text);
      Click("Scene/UI/MessageBox/Ok", 0.1f);
    }
    Seconds(5f);
    Click(Wings + "WatchStatic", 0.1f);
    AssertAdsError("Could not show static ad!");
    Assert.Equal(950, Mng.CrtW);
    Assert.Equal("950", UI.WingsLabel.text);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // 500 wings lent at once for 4 videos, each video then pays nothing. The
  // cooloff between videos is cut short for the test.
  [Fact]
  public void AdPackPaysUpFrontAndCountsDownItsVideos() {
    UI.AdsSystem.CooloffVideosTime = 1f;
    AdMobTestFill.TestOnlyFillNextAd("stand-in-video");
    OpenWings();
    RunTo(9.3f);
    Click(Wings + "PackSmall", 0.1f);
    Assert.Equal(1000, Mng.CrtW);
    for (int left = 3; left >= 0; left--) {
      Click(Wings + "RewardedAds/Video", 0.1f);
      AdMobTestFill.TestOnlyFillNextAd("stand-in-video");  // cached after the freeze, for the next one
      Seconds(UI.AdsSystem.FreezeUpdateTime);
      Assert.Equal("Thank you for watching.", UI.MessageText.text);
      Assert.Equal(left > 0 ? "PACK OF 500 WINGS: " + left + " OF 4 VIDEOS LEFT" : "VIDEO FOR 150 WINGS, REWARDED VIDEO FOR 250 WINGS",
        UI.RewardedAds.InfoLabel.text);
      Seconds(UI.AdsSystem.CooloffVideosTime + 0.2f);
    }
    Assert.Equal(1000, Mng.CrtW);
    Assert.False(UI.AdsSystem.MustShowPackAds);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // No network can be reached: a pack is refused and lends nothing.
  [Fact]
  public void AdPackIsRefusedWithoutAReadyNetwork() {
    OpenWings();
    Click(Wings + "PackSmall");
    AssertAdsError("The adverts system isn't operational!");
    Assert.Equal(500, Mng.CrtW);
  }

  [Fact]
  public void CoinsPanelShowsTheNetworksAndTheEndMenuPlacesTheOffer() {
    ChartboostTestFill.TestOnlyInitialize();
    GameObject offer = UI.RewardedAds.Container;
    StartFreeFlight();
    Mng.OnMissionOver(false);
    Seconds(UI.EndMenuDelay + 0.1f);
    Assert.Same(UI.EndMenu.transform, offer.transform.parent);
    Assert.True(offer.activeInHierarchy);
    Assert.Equal("VIDEO FOR 150 WINGS, REWARDED VIDEO FOR 250 WINGS", UI.RewardedAds.InfoLabel.text);
    Click("Scene/UI/EndMenu/RewardedAds/Watch", 0.1f);
    AssertAdsError("Could not show rewarded video ad!");
    Click("Scene/UI/EndMenu/Cancel/Quit", 0.1f);
    Assert.False(offer.activeSelf);

    ChartboostTestFill.TestOnlyFillNextAd(CBLocation.MainMenu);
    Click("Scene/UI/MainMenu/Tabs/WINGS", 0.1f);
    Assert.Same(UI.CoinsMenu.transform, offer.transform.parent);
    Assert.True(offer.activeInHierarchy);
    MenuTestCoins coins = (MenuTestCoins)UI.CoinsMenu;
    Assert.Equal("CHARTBOOST INITIALIZED", coins.SystemReadyLabel.text);
    Assert.Equal(UI.ImportantColor, coins.SystemReadyLabel.color);
    Assert.Equal(UI.WarningColor, coins.LocStaticAdLabel.color);
    RunTo(7.7f);
    Assert.Equal(new[] { UI.ImportantColor, UI.WarningColor, UI.WarningColor },
      new[] { coins.LocStaticAdLabel.color, coins.LocVideoAdLabel.color, coins.LocRewardedAdLabel.color });
    Assert.Contains("CB Static Cached", UI.AdsLogLabel.text);
    Assert.Contains("FAIL Load AdMob Rewarded: No fill", UI.AdsLogLabel.text);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
