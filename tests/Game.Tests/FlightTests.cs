using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Flying from the free-flight start: controls, panel buttons, screens, warnings, damage, water, sounds.
public class FlightTests : SceneTest {
  readonly ITestOutputHelper o;
  public FlightTests(ITestOutputHelper o) { this.o = o; }

  static AircraftPhysics Ap { get { return (AircraftPhysics)Useful.UseCrtControllable.PhysSystem; } }
  static string Warning { get { return Useful.UseGamePanel.WarnDisplay.WarningLabel.text; } }

  static bool Until(System.Func<bool> done, float maxSeconds) {
    for (float t = 0f; t < maxSeconds && !done(); t += 0.02f)
      EngineLoop.RunFrame();
    return done();
  }

  static void Click(string path) {
    Program.Click(Program.Find(path));
  }

  // Free flight on runway 36 of the main airport (the default start is the approach, in flight).
  static void StartOnRunway() {
    Seconds(0.1f);
    Program.Click(SceneFreeFlight.Menu.LocationsTable.transform.Find("MainAirport/Expand/36").gameObject);
    StartFreeFlight();
  }

  // Full throttle (the axis moves the lever), brakes held: thrust builds but the aircraft stays;
  // released, it rolls, rotates with Pitch past take-off speed, climbs, and Roll banks and turns it.
  [Fact]
  public void TakesOffAndTurnsByTheKeyboardAxes() {
    StartOnRunway();
    AircraftPhysics ap = Ap;
    Vector3 start = ap.transform.position;
    Input.SetAxis("Brakes", 1f);
    Input.SetAxis("Throttle", 1f);
    Seconds(3f);
    Assert.Equal(1f, ap.Throttle);
    Assert.True(ap.ThrustAcc > 0.9f * ap.MaxThrustAcc);
    Assert.True((ap.transform.position - start).magnitude < 2f, "held by the brakes " + ap.transform.position);
    Input.SetAxis("Brakes", 0f);
    Assert.True(Until(() => ap.ForwardSpeed > ap.TakeOffSpeed * 1.1f, 40f), "speed " + ap.ForwardSpeed);
    float run = (ap.transform.position - start).magnitude;
    o.WriteLine("rotate at " + run + " t " + Time.time);
    Input.SetAxis("Pitch", 1f);
    Assert.True(Until(() => ap.GroundDist > 5f, 20f), "lifts off");
    run = (ap.transform.position - start).magnitude;
    o.WriteLine("lift at " + run + " speed " + ap.ForwardSpeed * 3.6f + " t " + Time.time);
    Input.SetAxis("Pitch", 0.2f);
    Seconds(10f);
    o.WriteLine("climb " + ap.transform.position + " " + ap.ForwardSpeed * 3.6f + " " + ap.transform.eulerAngles + " vy " + ap.Velocity.y);
    Assert.True(ap.GroundDist > 100f && ap.Velocity.y > 0f, "climbs " + ap.GroundDist);
    Input.SetAxis("Pitch", 0f);
    Input.SetAxis("Roll", -1f);
    Seconds(1f);
    o.WriteLine("bank " + ap.transform.position + " " + ap.Heading + " " + ap.transform.eulerAngles + " roll " + ap.RollAngle * Mathf.Rad2Deg);
    Input.SetAxis("Roll", 0f);
    Seconds(10f);
    o.WriteLine("turn " + ap.transform.position + " " + ap.Heading + " " + ap.transform.eulerAngles + " roll " + ap.RollAngle * Mathf.Rad2Deg);
    Assert.True(Mathf.DeltaAngle(0f, ap.Heading) < -4f, "turns left " + ap.Heading);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // With touch controls and the JOYSTICK preset: the throttle lever, the roll-pitch stick (held)
  // and the rudder fly the aircraft as the axes do.
  [Fact]
  public void TakesOffAndTurnsByThePanelJoysticks() {
    Useful.UseTouchControls = true;
    try {
      Seconds(0.1f);
      Click("Scene/UI/MainMenu/Controls");
      Seconds(0.1f);
      Click("Scene/UI/Controls/Presets/JOYSTICK");
      Click("Scene/UI/Controls/Close");
      StartOnRunway();
      AircraftPhysics ap = Ap;
      const string flight = "Scene/Panel/Sub/Flight/";
      Program.Drag(Program.Find(flight + "Throttle/Engines4/Joystick"), new Vector2(0f, 100f));
      Assert.True(Until(() => ap.ForwardSpeed > ap.TakeOffSpeed * 1.1f, 40f), "speed " + ap.ForwardSpeed);
      Assert.Equal(1f, ap.Throttle);
      GameObject stick = Program.Find(flight + "RollPitch/Joystick");
      stick.SendMessage("OnPress", true);
      stick.SendMessage("OnDrag", new Vector2(0f, 50f));
      Assert.True(Until(() => ap.GroundDist > 5f, 20f), "lifts off");
      o.WriteLine("lift " + ap.ForwardSpeed * 3.6f + " " + ap.transform.eulerAngles);
      stick.SendMessage("OnDrag", new Vector2(0f, -40f));
      Seconds(8f);
      o.WriteLine("climb " + ap.transform.position + " " + ap.ForwardSpeed * 3.6f + " " + ap.transform.eulerAngles + " vy " + ap.Velocity.y);
      Assert.True(ap.GroundDist > 50f && ap.Velocity.y > 0f, "climbs " + ap.GroundDist);
      stick.SendMessage("OnDrag", new Vector2(50f, -10f));
      Seconds(1f);
      stick.SendMessage("OnPress", false);
      o.WriteLine("bank " + ap.transform.position + " " + ap.Heading + " " + ap.transform.eulerAngles + " roll " + ap.RollAngle * Mathf.Rad2Deg);
      GameObject rudder = Program.Find(flight + "Yaw/Joystick");
      rudder.SendMessage("OnPress", true);
      rudder.SendMessage("OnDrag", new Vector2(50f, 0f));
      Seconds(5f);
      rudder.SendMessage("OnPress", false);
      Assert.True(Mathf.DeltaAngle(0f, ap.Heading) > 5f, "turns right " + ap.Heading);
      Assert.Equal(0, EngineLoop.ExceptionCount);
    } finally {
      Useful.UseTouchControls = false;
    }
  }

  const string Flight = "Scene/Panel/Sub/Flight/";
  const string Items = "Scene/Panel/Sub/Aircraft/UI/Misc/Content/Items/";

  static string Text(string path) {
    return Program.Find(path).GetComponent<UILabel>().text;
  }

  // On the runway: gear refused, manual flaps, auto-brakes (refused and dropped at full throttle),
  // reversers, and an engine shut down and restarted from the misc drawer, refused while it moves.
  [Fact]
  public void PanelButtonsWorkTheSystemsOnTheGround() {
    StartOnRunway();
    AircraftPhysics ap = Ap;
    Click(Flight + "Gear/Button");
    Assert.Equal("GEAR ON GROUND", Warning);
    Assert.True(ap.GearDown);
    Click(Flight + "Flaps/Increase");
    Click(Flight + "Flaps/Increase");
    Seconds(0.1f);
    Assert.False(ap.AutoFlaps);
    Assert.Equal("1 / 3", Text(Flight + "Flaps/Label"));
    Click(Flight + "Flaps/Decrease");
    Click(Flight + "Flaps/Decrease");
    Assert.True(ap.AutoFlaps);
    Click(Flight + "AutoBrakes");
    Seconds(0.1f);
    Assert.Equal("TAXI", Text(Flight + "AutoBrakes/Light"));
    Input.SetAxis("Throttle", 1f);
    Seconds(2f);
    Assert.False(ap.AutoBrakes);
    Assert.Equal("AUTO BRAKES OFF", Warning);
    Click(Flight + "AutoBrakes");
    Assert.Equal("AUTO BRAKES THROTTLE DOWN", Warning);
    Input.SetAxis("Throttle", -1f);
    Seconds(2f);
    Click(Flight + "Reverse");
    Seconds(0.1f);
    Assert.True(ap.Reversers);
    Assert.Equal("Reverse", Text(Flight + "Throttle/Label"));
    Click(Flight + "Reverse");
    Assert.False(ap.Reversers);

    Click("Scene/Panel/Sub/Aircraft/UI/Misc/Toggle");
    Click(Items + "Engine1");
    Seconds(0.5f);
    Assert.True(ap.Engines[0].IsShuttingDown);
    Click(Items + "Engine1");
    Assert.Equal("ENGINE SHUTTING DOWN", Warning);
    Assert.True(Until(() => ap.Engines[0].RPM == 0f, 10f));
    Click(Items + "Engine1");
    Seconds(0.5f);
    Click(Items + "Engine1");
    Assert.Equal("ENGINE STARTING", Warning);
    Assert.True(Until(() => ap.Engines[0].RPM >= ap.EngineIdleRPM, 10f));
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // In flight from the approach: the gear refused while the spawn retracts it and while it extends,
  // reversers refused in the air, then flaps and gear refused above their speeds.
  [Fact]
  public void PanelButtonsRefuseTheSystemsInFlight() {
    StartFreeFlight();
    AircraftPhysics ap = Ap;
    Click(Flight + "Gear/Button");
    Assert.Equal("GEAR RETRACTING", Warning);
    Click(Flight + "Reverse");
    Assert.Equal("NO REVERSER", Warning);
    Assert.True(Until(() => !ap.GearAnimPlaying, 3f));
    Click(Flight + "Gear/Button");
    Seconds(1f);
    Click(Flight + "Gear/Button");
    Assert.Equal("GEAR IS MOVING", Warning);
    Assert.True(Until(() => ap.GearDown && !ap.GearAnimPlaying, 8f));
    Click(Flight + "Gear/Button");
    Assert.True(Until(() => !ap.GearAnimPlaying, 8f));
    Assert.False(ap.GearDown);
    Input.SetAxis("Throttle", 1f);
    Input.SetAxis("Pitch", -1f);
    Seconds(2f);
    Input.SetAxis("Pitch", 0f);
    Assert.True(Until(() => ap.ForwardSpeed > ap.FlapsWarningSpeed, 20f));
    Click(Flight + "Flaps/Increase");
    Click(Flight + "Flaps/Increase");
    Assert.Equal("FLAPS SLOW DOWN", Warning);
    Assert.True(Until(() => ap.ForwardSpeed > ap.GearDownLimitSpeed, 20f));
    o.WriteLine("t " + Time.time + " " + ap.transform.position);
    Click(Flight + "Gear/Button");
    Assert.Equal("GEAR SLOW DOWN", Warning);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  const string UI = "Scene/Panel/Sub/Aircraft/UI/";

  // Imperial units chosen in the settings, then the approach at 400 km/h, 701.8 m above the sea:
  // the PFD and (from the captain's seat) the HUD read mph and feet; the cycle-screens button
  // swaps the cockpit's screens; the NAV screen places the aircraft, then the runways ahead.
  [Fact]
  public void ScreensAndHUDShowTheFlightInTheChosenUnits() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Settings");
    Seconds(0.1f);
    Program.Find("Scene/UI/Settings/UnitsMeasure").GetComponent<UISlider>().sliderValue = 1f;
    Click("Scene/UI/Settings/Close");
    StartFreeFlight();
    AircraftPhysics ap = Ap;
    Seconds(0.1f);
    string pfd = UI + "Info/Screens/PFD/";
    float mph = ap.FwdAndBackSpeed * 2.236936f, feet = ap.Altitude * 3.28084f;
    Assert.Equal(mph.ToString("F0"), Text(pfd + "Speed"));
    Assert.Equal("mph", Text(pfd + "SpeedUnit"));
    Assert.Equal(feet.ToString("F0"), Text(pfd + "Alt"));
    Assert.Equal("ft", Text(pfd + "AltUnit"));
    Assert.Equal((ap.GroundDist * 3.28084f).ToString("F0"), Text(pfd + "DistGnd"));
    Assert.Equal("00", Text(pfd + "HeadingTape/Heading3"));
    o.WriteLine(mph + " " + feet + " " + ap.GroundDist);

    Assert.False(Program.Find(UI + "HUD").transform.Find("Container").gameObject.activeSelf);
    Click("Scene/Panel/Sub/Cams/Next");
    Seconds(0.1f);
    Assert.Equal("COCKPIT CAPTAIN", Text("Scene/Panel/Sub/Cams/Label"));
    Assert.Equal(Text(pfd + "Speed"), Text(UI + "HUD/Container/Speed"));
    Assert.Equal(Text(pfd + "Alt"), Text(UI + "HUD/Container/Alt"));
    Assert.Equal("000", Text(UI + "HUD/Container/Heading"));

    Transform cockpit = ap.transform.Find("Cockpit");
    Assert.True(cockpit.Find("PFD").gameObject.activeSelf && !cockpit.Find("DMG").gameObject.activeSelf);
    Click(UI + "CycleScreens");
    Assert.Equal("2 / 2", Text(UI + "CycleScreens/Label"));
    Assert.True(!cockpit.Find("PFD").gameObject.activeSelf && cockpit.Find("NAV").gameObject.activeSelf
      && cockpit.Find("DMG").gameObject.activeSelf);

    Click(UI + "Info/Screens/Next");
    Click(UI + "Info/Screens/Next");
    Seconds(0.1f);
    Assert.Equal("NAV", Text(UI + "Info/Screens/Title"));
    Transform nav = Program.Find(UI + "Info/Screens/NAV").transform;
    Assert.Equal(Vector3.zero, nav.Find("NavAircraft(Clone)").localPosition);
    Vector3 runway = SceneWorld.Airport.Runways[0].transform.position - ap.transform.position;
    List<Vector3> runways = new List<Vector3>();
    foreach (Transform item in nav)
      if (item.name == "NavRunway(Clone)")
        runways.Add(item.localPosition);
    Assert.Equal(2, runways.Count);
    Assert.Contains(runways, p => (p - new Vector3(runway.x, runway.z, 0f) * 0.05f).magnitude < 0.5f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The basic training's lessons up to its checkpoints: the NAV screen marks the visible ones.
  [Fact]
  public void NavScreenMarksTheMissionsCheckpoints() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Tabs/MISSIONS");
    Click("Scene/UI/MainMenu/MissionsMenu/" + SceneMissions.Training);
    Seconds(0.1f);
    foreach (string box in new[] { "Units", "Pitch", "Roll", "Yaw" })
      Click("Scene/Panel/Tutorial/" + box + "/NEXT");
    for (int i = 0; i < 5 && Text(UI + "Info/Screens/Title") != "NAV"; i++)
      Click(UI + "Info/Screens/Next");
    Seconds(0.5f);
    Transform nav = Program.Find(UI + "Info/Screens/NAV").transform;
    AircraftPhysics ap = Ap;
    Vector3 d = Useful.UseCrtMission.FirstCrtCheckpoint.transform.position - ap.transform.position;
    Vector3 expected = new Vector3(Vector3.Dot(d, ap.FlatRight), Vector3.Dot(d, ap.FlatForward), 0f) * 0.05f;
    List<Vector3> shown = new List<Vector3>();
    foreach (Transform item in nav)
      if (item.name == "NavCheckpoint(Clone)" && item.gameObject.activeSelf)
        shown.Add(item.localPosition);
    Assert.Contains(shown, p => (p - expected).magnitude < 0.5f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
  // Hears every warning the panel's warnings display is told to show.
  class WarningsHeard : MonoBehaviour {
    public readonly List<WarningsDisplay.WarnType> Heard = new List<WarningsDisplay.WarnType>();
    void OnDisplayWarning(WarningsDisplay.WarnType warnType) { Heard.Add(warnType); }
  }

  // High above the island: pulled up with the throttle closed, the aircraft stalls; restarted
  // from the pause menu, gear and flaps down, it is flown past their speeds, banked too far, dived
  // steeply at the ground (terrain alarms) and called out on its descent.
  [Fact]
  public void FlightWarningsAreShown() {
    Seconds(0.1f);
    Program.Click(SceneFreeFlight.Menu.LocationsTable.transform.Find("MainAirport/Expand/High Above").gameObject);
    StartFreeFlight();
    List<WarningsDisplay.WarnType> heard = Useful.UseGamePanel.WarnDisplay.gameObject.AddComponent<WarningsHeard>().Heard;
    System.Func<WarningsDisplay.WarnType, bool> Heard = w => heard.Contains(w);
    Input.SetAxis("Throttle", -1f);
    Input.SetAxis("Pitch", 1f);
    Assert.True(Until(() => Heard(WarningsDisplay.WarnType.Stall), 30f));
    Assert.Equal("STALL", Warning);
    Input.SetAxis("Pitch", 0f);
    Click("Scene/Panel/Sub/Pause");
    Click("Scene/UI/PauseMenu/Restart");
    Seconds(1.5f);
    AircraftPhysics ap = Ap;
    Assert.True(ap.GroundDist > 2800f && !ap.IsStalling);
    Click(Flight + "Gear/Button");
    Click(Flight + "Flaps/Increase");
    Click(Flight + "Flaps/Increase");
    Input.SetAxis("Throttle", 1f);
    Assert.True(Until(() => Heard(WarningsDisplay.WarnType.FlapsSpeedExceeded), 20f));
    Assert.Contains(WarningsDisplay.WarnType.GearSpeedExceeded, heard);
    Input.SetAxis("Roll", 1f);
    float t0 = Time.time;
    Assert.True(Until(() => Heard(WarningsDisplay.WarnType.BankAngle), 10f));
    Assert.Equal("BANK ANGLE", Warning);
    Input.SetAxis("Roll", -1f);
    Seconds(Time.time - t0);
    Input.SetAxis("Roll", 0f);
    Input.SetAxis("Pitch", -1f);
    Assert.True(Until(() => Heard(WarningsDisplay.WarnType.SinkRate), 30f));
    Input.SetAxis("Pitch", 0f);
    Assert.True(Until(() => Heard(WarningsDisplay.WarnType.PullUpAndAside), 60f));
    Assert.Contains(WarningsDisplay.WarnType.AvoidTerrain, heard);
    Until(() => ap.GroundDist < 5f, 20f);
    List<WarningsDisplay.WarnType> callouts = heard.FindAll(w => w >= WarningsDisplay.CalloutsStart);
    Assert.True(callouts.Count >= 3, string.Join(",", callouts));
    Assert.Equal(WarningsDisplay.WarnType.Minimums550, callouts[0]);
    for (int i = 1; i < callouts.Count; i++)
      Assert.True(callouts[i] < callouts[i - 1], "called out descending");
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  [Fact]
  public void ScratchWater() {
    Seconds(0.1f);
    Program.Click(SceneFreeFlight.Menu.LocationsTable.transform.Find("MainAirport/Expand/Approach 18").gameObject);
    StartFreeFlight();
    AircraftPhysics ap = Ap;
    Damageable dmg = ap.GetComponent<Damageable>();
    System.Action<string> Log = m => o.WriteLine(m + " t " + Time.time + " " + ap.transform.position + " v " + ap.Velocity + " " + ap.transform.eulerAngles + " gd " + ap.GroundDist + " fs " + ap.ForwardSpeed * 3.6f + " aoa " + ap.AngleOfAttack);
    Input.SetAxis("Pitch", -1f);
    Seconds(1.5f);
    Input.SetAxis("Pitch", 0f);
    Until(() => ap.GroundDist < 100f, 60f);
    Log("low");
    Input.SetAxis("Pitch", 1f);
    Until(() => ap.Velocity.y > -1f, 20f);
    Input.SetAxis("Pitch", 0f);
    Log("level");
    Input.SetAxis("Throttle", -1f);
    Input.SetAxis("Brakes", 1f);
    for (int k = 0; k < 60 && !ap.InWater; k++) { Seconds(0.5f); Log("settle"); }
    Input.SetAxis("Pitch", 0f);
    for (int k = 0; k < 15; k++) {
      Seconds(1f);
      o.WriteLine("t " + Time.time + " " + ap.transform.position + " v " + ap.Velocity + " " + ap.transform.eulerAngles + " water " + ap.InWater + " dmg " + (dmg.LastDamage == null ? "" : dmg.LastDamage.DamageType.ToString()));
    }
  }
  [Fact]
  public void ScratchHard() {
    StartOnRunway();
    AircraftPhysics ap = Ap;
    Damageable dmg = ap.GetComponent<Damageable>();
    Input.SetAxis("Throttle", 1f);
    Assert.True(Until(() => ap.ForwardSpeed > ap.TakeOffSpeed * 1.1f, 40f));
    Input.SetAxis("Pitch", 1f);
    Assert.True(Until(() => ap.GroundDist > 20f, 20f));
    Input.SetAxis("Pitch", -1f);
    Input.SetAxis("Throttle", -1f);
    Assert.True(Until(() => ap.Velocity.y < -6f, 20f));
    Input.SetAxis("Pitch", 0f);
    o.WriteLine("t " + Time.time + " " + ap.transform.position + " v " + ap.Velocity + " " + ap.transform.eulerAngles);
    Assert.True(Until(() => dmg.LastDamage != null, 20f));
    o.WriteLine("t " + Time.time + " " + ap.transform.position + " v " + ap.Velocity + " " + dmg.LastDamage.DamageType);
    Seconds(2f);
    foreach (var p in dmg.Parts) if (p.Damaged) o.WriteLine("damaged " + p.Type);
    o.WriteLine(Warning + " " + Text(UI + "Info/Screens/Title") + " " + dmg.IsDestroyed + " " + Text(UI + "Info/Screens/DMG/Parts"));
  }
}
