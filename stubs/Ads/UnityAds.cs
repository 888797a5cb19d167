// Stand-in for the Unity Ads SDK (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine.Advertisements {
  public enum ShowResult { Failed, Skipped, Finished }

  public class ShowOptions {
    public Action<ShowResult> resultCallback { get; set; }
  }

  // Never fills: no placement is ever ready and Show reports Failed.
  public static class Advertisement {
    public static bool isSupported { get { return true; } }
    public static bool isInitialized { get; internal set; }

    public static void Initialize(string gameId, bool testMode = false) {
      isInitialized = true;
    }

    public static bool IsReady(string placementId = null) {
      return false;
    }

    public static void Show(string placementId = null, ShowOptions options = null) {
      if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Failed);
    }
  }

  // Test-only entry points: only tests call these (the game and the example never do).
  public static class UnityAdsTestFill {
    // Back to the state before Initialize.
    public static void TestOnlyReset() {
      Advertisement.isInitialized = false;
    }
  }
}
