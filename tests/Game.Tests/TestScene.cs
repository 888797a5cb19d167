using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine's state is static: each test starts from a new scene with its own empty settings store.
public abstract class SceneTest : IDisposable {
  protected SceneTest() {
    Build();
  }

  // A new scene, as the start builds it with its arguments (touch, gunship).
  protected static void Build(bool touch = false, bool gunship = false) {
    PlayerPrefs.Open(null);
    ResetAds();
    Scene.Build(touch, gunship);
  }

  // The ad stand-ins keep static listeners and fills: each scene starts with none.
  protected static void ResetAds() {
    ChartboostSDK.ChartboostTestFill.TestOnlyReset();
    GoogleMobileAds.AdMobTestFill.TestOnlyReset();
    UnityEngine.Advertisements.UnityAdsTestFill.TestOnlyReset();
  }

  public void Dispose() {
    EngineLoop.Reset();
  }

  // From the main menu, the free-flight menu's FLY with its first choices.
  protected static void StartFreeFlight() {
    Seconds(0.1f);
    Program.Click(SceneFreeFlight.Menu.transform.Find("Fly").gameObject);
    Seconds(0.1f);
  }

  // Commands as a user types them to the start.
  protected static void Run(params string[] lines) {
    foreach (string line in lines)
      Program.Execute(line, System.IO.TextWriter.Null);
  }

  protected static void Seconds(float s) {
    EngineLoop.RunFrames(Mathf.RoundToInt(s / 0.02f));
  }
}
