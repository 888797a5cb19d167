using System;
using System.Linq;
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

  protected static MenuFreeFlight Menu { get { return SceneFreeFlight.Menu; } }
  protected static MissionsManager Mng { get { return SceneMenus.MissionsMng; } }
  protected static string Warning { get { return Useful.UseGamePanel.WarnDisplay.WarningLabel.text; } }

  // From the main menu, the free-flight menu's FLY with its first choices.
  protected static void StartFreeFlight() {
    Fly(null, 0.1f);
  }

  // From the main menu: the free-flight menu's choices clicked, the main airport's location (null:
  // the default, the approach to 36), FLY; then s seconds.
  protected static void Fly(string location, float s, params Component[] choices) {
    Seconds(0.1f);
    foreach (Component choice in choices)
      Program.Click(choice.gameObject);
    if (location != null)
      Program.Click(Menu.LocationsTable.transform.Find("MainAirport/Expand/" + location).gameObject);
    Program.Click(Menu.transform.Find("Fly").gameObject);
    Seconds(s);
  }

  protected static UIButtonMessage Custom(FFParamType type) {
    return Menu.CustomItems.First(c => c.ItemType == type).Button;
  }

  // IN PERSON bought with wings earned (as a won mission adds them), for the cargo aircraft.
  protected static void BuyInPerson() {
    Seconds(0.1f);
    Mng.AddW(500, false);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    Program.Click(Custom(FFParamType.ItemInPerson).gameObject);
    Click("Scene/UI/MessageBox/UnlockButtons/Unlock");
  }

  // Each start runs on the settings store of the file, saved before the next start (resetFunds: the
  // testing switch that starts again from the default funds).
  protected static void StartWith(string prefs, bool resetFunds = false) {
    PlayerPrefs.Save();
    PlayerPrefs.Open(prefs);
    ResetAds();
    Scene.Build();
    Mng.ResetFunds = resetFunds;
    Seconds(0.1f);
  }

  // Clicks the active object at the path, then runs s seconds.
  protected static void Click(string path, float s = 0f) {
    Program.Click(Program.Find(path));
    Seconds(s);
  }

  protected static string Text(string path) {
    return Program.Find(path).GetComponent<UILabel>().text;
  }

  // The person turns to look at the point (the rotate joystick: 170 degrees over its radius, 60).
  protected static void TurnTo(Vector3 target) {
    Transform p = Useful.UseCrtControllable.transform;
    string rotate = "Scene/Panel/Sub/Person/UI/Rotate";
    float angle = Vector3.SignedAngle(p.forward, Useful.GetPlanarVector(target - p.position), Vector3.up);
    Run(FormattableString.Invariant($"hold {rotate} {angle / 170f * 60f} 0"), "frames 25", "release " + rotate);
    Seconds(0.3f);
  }

  // Runs frames until done, at most s seconds; tells whether it is done.
  protected static bool Until(Func<bool> done, float s) {
    for (float t = 0f; t < s && !done(); t += 0.02f)
      EngineLoop.RunFrame();
    return done();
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
