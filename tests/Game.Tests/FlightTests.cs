/*
 * Plays the game headless from its menus and scenes and checks what a pilot would see and hear.
 * Each test starts a flight with Fly, steers it by setting input axes or clicking panel paths, and
 * advances time with Seconds or Until; Until returns whether its condition came true within the
 * given seconds. An axis keeps its value over later frames until it is set again, which is why
 * tests set it back to 0 themselves. Ap is read again after a restart, because the earlier
 * reference no longer follows the flight. Every test ends by requiring that no exception was
 * logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using W = WarningsDisplay.WarnType;

// Flying from the free-flight start: controls, panel buttons, screens, warnings, damage, water, sounds.
public class FlightTests : SceneTest {
  /// <summary>
  /// Path prefixes joined with child names to reach the flight panel, the aircraft UI and its
  /// damage screen.
  /// </summary>
  const string Flight = "Scene/Panel/Sub/Flight/", UI = "Scene/Panel/Sub/Aircraft/UI/", DMG = UI + "Info/Screens/DMG/";
  const string Items = UI + "Misc/Content/Items/";

  /// <summary>
  /// The physics of whatever is currently controlled, read fresh on every use.
  /// </summary>
  static AircraftPhysics Ap { get { return (AircraftPhysics)Useful.UseCrtControllable.PhysSystem; } }
  static void Axis(string name, float value) { Input.SetAxis(name, value); }
  /// <summary>
  /// The warning is read right after the click, with no frames run in between.
  /// </summary>
  static void Shows(string path, string warning) { Click(path); Assert.Equal(warning, Warning); }

  /// <summary>
  /// A test also fails on any exception the loop caught, even when all its asserts passed.
  /// </summary>
  static void NoExceptions() { Assert.Equal(0, EngineLoop.ExceptionCount); }

  // Flies down by the axes: pitch holds the sink, throttle (or the spoilers) the speed.
  static bool Descend(AircraftPhysics ap, Func<float> sink, float speed, bool spoilers, Func<bool> done) {
    // The axes are set again on every step, and the last values stay in place after done() returns
    // true, so callers zero them afterwards; gives up after 150 s.
    return Until(() => {
      // Proportional control: with a target of −20 m/s and a vertical speed of −10, (−20 + 10)·0.2
      // = −2, clamped to −1, full nose down.
      Axis("Pitch", Mathf.Clamp((sink() - ap.Velocity.y) * 0.2f, -1f, 1f));
      if (spoilers)
        Axis("Brakes", ap.ForwardSpeed > speed ? 1f : 0f);
      else
        Axis("Throttle", Mathf.Clamp((speed - ap.ForwardSpeed) * 0.2f, -1f, 1f));
      return done();
    }, 150f);
  }

  // Hears the warnings display's warnings and the aircraft module's damages.
  class Heard : MonoBehaviour {
    /// <summary>
    /// Warnings and damage types mixed in arrival order, so Contains and index checks work with
    /// either enum.
    /// </summary>
    public readonly List<object> All = new List<object>();
    void OnDisplayWarning(W w) { All.Add(w); }
    /// <summary>
    /// Only the damage type is kept, so entries compare directly with Damageable.DamageType values.
    /// </summary>
    void OnViewDamageEffect(Damageable.DamageData d) { All.Add(d.DamageType); }
  }

  // Brakes held, thrust builds; released, the aircraft rolls, rotates, climbs, banks and turns left.
  [Fact]
  public void TakesOffAndTurnsByTheKeyboardAxes() {
    Fly("36", 0.1f);
    AircraftPhysics ap = Ap;
    Vector3 start = ap.transform.position;
    Axis("Brakes", 1f);
    Axis("Throttle", 1f);
    Seconds(3f);
    // With the brakes held for 3 s the engines reach full throttle and over 90% thrust while the
    // aircraft moves under 2 m.
    Assert.True(ap.Throttle == 1f && ap.ThrustAcc > 0.9f * ap.MaxThrustAcc);
    Assert.True((ap.transform.position - start).magnitude < 2f);
    Axis("Brakes", 0f);
    // Rotation is only tried above 110% of take-off speed.
    Assert.True(Until(() => ap.ForwardSpeed > ap.TakeOffSpeed * 1.1f, 40f));
    Axis("Pitch", 1f);
    Assert.True(Until(() => ap.GroundDist > 5f, 20f));
    Axis("Pitch", 0.2f);
    Seconds(10f);
    Assert.True(ap.GroundDist > 100f && ap.Velocity.y > 0f, "climbs " + ap.GroundDist);
    Axis("Pitch", 0f);
    Axis("Roll", -1f);
    Seconds(1f);
    Assert.True(ap.RollAngle < -0.3f);
    Axis("Roll", 0f);
    Seconds(10f);
    // DeltaAngle maps the heading into −180..180, so a heading of 355 reads −5 and passes the
    // check below −4.
    Assert.True(Mathf.DeltaAngle(0f, ap.Heading) < -4f, "turns left " + ap.Heading);
    NoExceptions();
  }

  // The touch build, JOYSTICK preset: throttle lever, roll-pitch stick (held) and rudder fly it.
  [Fact]
  public void TakesOffAndTurnsByThePanelJoysticks() {
    Build(touch: true);
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Controls");
    Seconds(0.1f);
    Click("Scene/UI/Controls/Presets/JOYSTICK");
    Click("Scene/UI/Controls/Close");
    Fly("36", 0.1f);
    AircraftPhysics ap = Ap;
    // Run executes commands given as strings; the lever is dragged once and stays, since full
    // throttle is still read afterwards.
    Run("drag " + Flight + "Throttle/Engines4/Joystick 0 100");
    Assert.True(Until(() => ap.ForwardSpeed > ap.TakeOffSpeed * 1.1f, 40f));
    Assert.Equal(1f, ap.Throttle);
    Run("hold " + Flight + "RollPitch/Joystick 0 50");
    Assert.True(Until(() => ap.GroundDist > 5f, 20f));
    // The stick is held at the new offset for 400 frames before the climb is checked.
    Run("hold " + Flight + "RollPitch/Joystick 0 -40", "frames 400");
    Assert.True(ap.GroundDist > 50f && ap.Velocity.y > 0f, "climbs " + ap.GroundDist);
    // A short right-hand hold, then release, must leave a right bank, the opposite of the keyboard
    // test.
    Run("hold " + Flight + "RollPitch/Joystick 50 -10", "frames 50", "release " + Flight + "RollPitch/Joystick");
    Assert.True(ap.RollAngle > 0.3f);
    Run("hold " + Flight + "Yaw/Joystick 50 0", "frames 250", "release " + Flight + "Yaw/Joystick");
    Assert.True(Mathf.DeltaAngle(0f, ap.Heading) > 5f, "turns right " + ap.Heading);
    NoExceptions();
  }

  // On the runway: gear, flaps, auto-brakes, reversers, an engine shut down and restarted.
  [Fact]
  public void PanelButtonsWorkTheSystemsOnTheGround() {
    Fly("36", 0.1f);
    AircraftPhysics ap = Ap;
    // Pressing the gear button on the ground is refused and the gear stays down.
    Shows(Flight + "Gear/Button", "GEAR ON GROUND");
    Assert.True(ap.GearDown);
    Click(Flight + "Flaps/Increase");
    Click(Flight + "Flaps/Increase");
    Seconds(0.1f);
    // Two increases show 1 / 3; two decreases below bring auto flaps back.
    Assert.Equal("1 / 3", Text(Flight + "Flaps/Label"));
    Click(Flight + "Flaps/Decrease");
    Click(Flight + "Flaps/Decrease");
    Assert.True(ap.AutoFlaps);
    Click(Flight + "AutoBrakes");
    Seconds(0.1f);
    Assert.Equal("TAXI", Text(Flight + "AutoBrakes/Light"));
    Axis("Throttle", 1f);
    Seconds(2f);
    // Two seconds of full throttle switch taxi auto-brakes off with their own warning.
    Assert.False(ap.AutoBrakes);
    Assert.Equal("AUTO BRAKES OFF", Warning);
    // Asking for auto-brakes again while the throttle is up is refused.
    Shows(Flight + "AutoBrakes", "AUTO BRAKES THROTTLE DOWN");
    Axis("Throttle", -1f);
    Seconds(2f);
    // The throttle is idled before the reverse button, which then relabels the throttle; a second
    // click turns the reversers off.
    Click(Flight + "Reverse");
    Seconds(0.1f);
    Assert.Equal("Reverse", Text(Flight + "Throttle/Label"));
    Click(Flight + "Reverse");
    Assert.False(ap.Reversers);
    // Opens the list holding the engine buttons before they are clicked.
    Click(UI + "Misc/Toggle");
    Click(Items + "Engine1");
    Seconds(0.5f);
    // The warning is checked on a second click 0.5 s after the first one.
    Shows(Items + "Engine1", "ENGINE SHUTTING DOWN");
    Assert.True(Until(() => ap.Engines[0].RPM == 0f, 10f));
    Click(Items + "Engine1");
    Seconds(0.5f);
    Shows(Items + "Engine1", "ENGINE STARTING");
    Assert.True(Until(() => ap.Engines[0].RPM >= ap.EngineIdleRPM, 10f));
    NoExceptions();
  }

  // In flight: gear refused while moving, reversers in the air, flaps and gear above their speeds.
  [Fact]
  public void PanelButtonsRefuseTheSystemsInFlight() {
    Fly(null, 0.1f);
    AircraftPhysics ap = Ap;
    // In the air the gear button starts raising the gear; reversers are refused.
    Shows(Flight + "Gear/Button", "GEAR RETRACTING");
    Shows(Flight + "Reverse", "NO REVERSER");
    Assert.True(Until(() => !ap.GearAnimPlaying, 3f));
    Click(Flight + "Gear/Button");
    Seconds(1f);
    // Clicked again 1 s after a gear move began, the button is refused while the gear travels.
    Shows(Flight + "Gear/Button", "GEAR IS MOVING");
    Assert.True(Until(() => ap.GearDown && !ap.GearAnimPlaying, 8f));
    // The gear is raised again so the dive can pass the flaps speed before the gear is lowered.
    Click(Flight + "Gear/Button");
    Assert.True(Until(() => !ap.GearAnimPlaying && !ap.GearDown, 8f));
    Axis("Throttle", 1f);
    Axis("Pitch", -1f);
    Seconds(2f);
    Axis("Pitch", 0f);
    Assert.True(Until(() => ap.ForwardSpeed > ap.FlapsWarningSpeed, 20f));
    Click(Flight + "Flaps/Increase");
    // The first click may not warn; the warning is checked on the second.
    Shows(Flight + "Flaps/Increase", "FLAPS SLOW DOWN");
    Assert.True(Until(() => ap.ForwardSpeed > ap.GearDownLimitSpeed, 20f));
    Shows(Flight + "Gear/Button", "GEAR SLOW DOWN");
    NoExceptions();
  }

  // Imperial units: PFD and HUD in mph and feet; cockpit screens cycled; NAV places the runways.
  [Fact]
  public void ScreensAndHUDShowTheFlightInTheChosenUnits() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Settings");
    Seconds(0.1f);
    // Slider value 1 selects imperial units before the flight starts.
    Program.Find("Scene/UI/Settings/UnitsMeasure").GetComponent<UISlider>().sliderValue = 1f;
    Click("Scene/UI/Settings/Close");
    Fly(null, 0.1f);
    AircraftPhysics ap = Ap;
    Seconds(0.1f);
    string pfd = UI + "Info/Screens/PFD/";
    // Metres per second to mph and metres to feet: 100 m/s shows 224mph, 1000 m shows 3281ft.
    Assert.Equal((ap.FwdAndBackSpeed * 2.236936f).ToString("F0") + "mph", Text(pfd + "Speed") + Text(pfd + "SpeedUnit"));
    Assert.Equal((ap.Altitude * 3.28084f).ToString("F0") + "ft", Text(pfd + "Alt") + Text(pfd + "AltUnit"));
    Assert.Equal((ap.GroundDist * 3.28084f).ToString("F0"), Text(pfd + "DistGnd"));
    Assert.Equal("00", Text(pfd + "HeadingTape/Heading3"));
    Click("Scene/Panel/Sub/Cams/Next");
    Seconds(0.1f);
    Assert.Equal("COCKPIT CAPTAIN", Text("Scene/Panel/Sub/Cams/Label"));
    // The HUD must show the same speed and altitude text as the PFD, with heading 000.
    Assert.Equal(Text(pfd + "Speed") + Text(pfd + "Alt") + "000",
      Text(UI + "HUD/Container/Speed") + Text(UI + "HUD/Container/Alt") + Text(UI + "HUD/Container/Heading"));
    Transform cockpit = ap.transform.Find("Cockpit");
    Assert.True(cockpit.Find("PFD").gameObject.activeSelf && !cockpit.Find("DMG").gameObject.activeSelf);
    Click(UI + "CycleScreens");
    Assert.Equal("2 / 2", Text(UI + "CycleScreens/Label"));
    // Cycling moves the cockpit from the PFD to the DMG screen.
    Assert.True(!cockpit.Find("PFD").gameObject.activeSelf && cockpit.Find("DMG").gameObject.activeSelf);
    // Two Next clicks reach the NAV screen.
    Click(UI + "Info/Screens/Next");
    Click(UI + "Info/Screens/Next");
    Seconds(0.1f);
    Assert.Equal("NAV", Text(UI + "Info/Screens/Title"));
    Transform nav = Program.Find(UI + "Info/Screens/NAV").transform;
    // The aircraft's own marker sits at the NAV screen's origin.
    Assert.Equal(Vector3.zero, nav.Find("NavAircraft(Clone)").localPosition);
    // World metres scale by 0.05 on the screen, world x to screen x and world z to screen y: a
    // runway 2000 m ahead on z is expected at (0, 100, 0).
    Vector3 runway = (SceneWorld.Airport.Runways[0].transform.position - ap.transform.position) * 0.05f;
    // Within 1e4 counts every runway marker; within 0.5 exactly one must sit where the first
    // runway maps.
    Assert.Equal(2, MarkersAt(nav, "NavRunway(Clone)", new Vector3(runway.x, runway.z, 0f), 1e4f));
    Assert.Equal(1, MarkersAt(nav, "NavRunway(Clone)", new Vector3(runway.x, runway.z, 0f), 0.5f));
    NoExceptions();
  }

  /// <summary>
  /// Counts only nav's direct, active children of that name whose local position lies within the
  /// given distance.
  /// </summary>
  static int MarkersAt(Transform nav, string name, Vector3 pos, float within) {
    int count = 0;
    foreach (Transform item in nav)
      if (item.name == name && item.gameObject.activeSelf && (item.localPosition - pos).magnitude < within)
        count++;
    return count;
  }

  // The basic training's lessons up to its checkpoints: the NAV screen marks the current one.
  [Fact]
  public void NavScreenMarksTheMissionsCheckpoints() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Tabs/MISSIONS");
    // Starts the basic training mission from the missions tab.
    Click("Scene/UI/MainMenu/MissionsMenu/" + SceneMissions.Training);
    Seconds(0.1f);
    // Dismisses the four tutorial boxes so the flight runs on.
    foreach (string box in new[] { "Units", "Pitch", "Roll", "Yaw" })
      Click("Scene/Panel/Tutorial/" + box + "/NEXT");
    // Stops as soon as NAV shows, trying at most five clicks.
    for (int i = 0; i < 5 && Text(UI + "Info/Screens/Title") != "NAV"; i++)
      Click(UI + "Info/Screens/Next");
    Seconds(0.5f);
    AircraftPhysics ap = Ap;
    Vector3 d = Useful.UseCrtMission.FirstCrtCheckpoint.transform.position - ap.transform.position;
    // The checkpoint offset is projected on the aircraft's flat right and forward axes, then
    // scaled by the same 0.05.
    Vector3 expected = new Vector3(Vector3.Dot(d, ap.FlatRight), Vector3.Dot(d, ap.FlatForward), 0f) * 0.05f;
    Assert.Equal(1, MarkersAt(Program.Find(UI + "Info/Screens/NAV").transform, "NavCheckpoint(Clone)", expected, 0.5f));
    NoExceptions();
  }

  // A stall; restarted: gear and flaps overspeed, bank angle, sink rate, terrain, callouts. The
  // seed gives High Above's random headings whose dive ends on the island, not over the sea.
  [Fact]
  public void FlightWarningsAreShown() {
    UnityEngine.Random.InitState(17);
    Fly("High Above", 0.1f);
    // The later waits read this same list, so the Heard added here must keep receiving warnings
    // after the restart.
    List<object> heard = Useful.UseGamePanel.WarnDisplay.gameObject.AddComponent<Heard>().All;
    Axis("Throttle", -1f);
    Axis("Pitch", 1f);
    // Idle throttle and full nose up until a stall is heard, within 30 s.
    Assert.True(Until(() => heard.Contains(W.Stall), 30f));
    Assert.Equal("STALL", Warning);
    Axis("Pitch", 0f);
    Click("Scene/Panel/Sub/Pause");
    Click("Scene/UI/PauseMenu/Restart");
    Seconds(1.5f);
    AircraftPhysics ap = Ap;
    // The restart must put the aircraft back high above and out of the stall.
    Assert.True(ap.GroundDist > 2800f && !ap.IsStalling);
    // Gear down, two flap steps and full throttle must give both overspeed warnings.
    Click(Flight + "Gear/Button");
    Click(Flight + "Flaps/Increase");
    Click(Flight + "Flaps/Increase");
    Axis("Throttle", 1f);
    Assert.True(Until(() => heard.Contains(W.FlapsSpeedExceeded), 20f));
    Assert.Contains(W.GearSpeedExceeded, heard);
    Axis("Roll", 1f);
    float t0 = Time.time;
    Assert.True(Until(() => heard.Contains(W.BankAngle), 10f));
    Assert.Equal("BANK ANGLE", Warning);
    Axis("Roll", -1f);
    // Rolls back for as long as it rolled out, to bring the wings near level.
    Seconds(Time.time - t0);
    Axis("Roll", 0f);
    // Dives until the sink rate warns, then holds pitch level while the terrain warnings arrive.
    Axis("Pitch", -1f);
    Assert.True(Until(() => heard.Contains(W.SinkRate), 30f));
    Axis("Pitch", 0f);
    Assert.True(Until(() => heard.Contains(W.PullUpAndAside), 60f));
    Assert.Contains(W.AvoidTerrain, heard);
    // Not asserted: it only lets the descent run on until under 5 m or 20 s, so the height
    // callouts can come.
    Until(() => ap.GroundDist < 5f, 20f);
    // Callouts are the warnings at or after CalloutsStart in the enum.
    List<object> callouts = heard.FindAll(w => (W)w >= WarningsDisplay.CalloutsStart);
    Assert.True(callouts.Count >= 3 && (W)callouts[0] == W.Minimums550, string.Join(",", callouts));
    for (int i = 1; i < callouts.Count; i++)
      Assert.True((W)callouts[i] < (W)callouts[i - 1], "called out descending");
    NoExceptions();
  }

  // Off the runway at speed the gear breaks: damage screen for a while, gear refused from then on.
  [Fact]
  public void LeavingTheRunwayBreaksTheGear() {
    Fly("36", 0.1f);
    AircraftPhysics ap = Ap;
    Damageable dmg = ap.GetComponent<Damageable>();
    // Hears the damages sent to the aircraft panel; told[0] is the first one.
    List<object> told = Program.Find("Scene/Panel/Sub/Aircraft").AddComponent<Heard>().All;
    Axis("Throttle", 1f);
    Assert.True(Until(() => ap.ForwardSpeed > dmg.OffRunwaySpeed + 5f, 30f));
    // Slight reverse throttle and full yaw steer it off the runway at speed.
    Axis("Throttle", -0.2f);
    Axis("Yaw", 1f);
    Assert.True(Until(() => dmg.FindPart(Damageable.DamageType.NoseGear).Damaged, 30f));
    Assert.Equal(Damageable.DamageType.OutRunway, told[0]);
    Assert.Equal("GEAR INOPERABLE", Warning);
    Assert.Equal("DMG", Text(UI + "Info/Screens/Title"));
    Assert.Contains("NOSE GEAR", Text(DMG + "Parts"));
    Assert.Equal("GEAR INOPERABLE", Text(DMG + "Warning"));
    Axis("Yaw", 0f);
    // Once the yaw is released the damage screen must give way to the PFD within 10 s.
    Assert.True(Until(() => Text(UI + "Info/Screens/Title") == "PFD", 10f), "back to the PFD");
    Axis("Brakes", 1f);
    Seconds(5f);
    // After the aircraft stops, the broken gear refuses the button.
    Shows(Flight + "Gear/Button", "GEAR INOPERABLE");
    NoExceptions();
  }

  // Taken off and pushed back at the runway, the aircraft lands hard: both main gears break.
  [Fact]
  public void HardLandingBreaksTheGear() {
    Fly("36", 0.1f);
    AircraftPhysics ap = Ap;
    Damageable dmg = ap.GetComponent<Damageable>();
    Axis("Throttle", 1f);
    Assert.True(Until(() => ap.ForwardSpeed > ap.TakeOffSpeed * 1.1f, 40f));
    Axis("Pitch", 1f);
    Assert.True(Until(() => ap.GroundDist > 20f, 20f));
    Axis("Pitch", -1f);
    // Dives until sinking faster than 1.5 times the hard-landing speed before levelling the pitch.
    Assert.True(Until(() => ap.Velocity.y < -1.5f * dmg.HardLandingSpeed, 20f));
    Axis("Pitch", 0f);
    Assert.True(Until(() => dmg.LastDamage != null, 20f));
    // The extra half second lets the damage of both gears register.
    Seconds(0.5f);
    Assert.True(dmg.FindPart(Damageable.DamageType.WheelsFrontLeftLarge).Damaged && dmg.FindPart(Damageable.DamageType.WheelsRearMidTire).Damaged);
    Assert.False(dmg.IsDestroyed);
    Assert.Contains("WHEELS REAR MID TIRE", Text(DMG + "Parts"));
    NoExceptions();
  }

  // A dive into the ground (past the critical speed): destroyed where it hit, the mission is lost
  // (banner, then LEVEL FAILED); its parts' wrecks go after 120 to 140 s. RETRY shows the PFD again.
  [Fact]
  public void CrashLeavesWrecksRemovedAfterTheirTime() {
    Fly("High Above", 0.1f);
    AircraftPhysics ap = Ap;
    Damageable dmg = ap.GetComponent<Damageable>();
    List<object> heard = Useful.UseGamePanel.WarnDisplay.gameObject.AddComponent<Heard>().All;
    Axis("Throttle", 1f);
    Axis("Pitch", -1f);
    Assert.True(Until(() => dmg.IsDestroyed, 60f));
    // The dive passed the critical speed before the aircraft was destroyed.
    Assert.Contains(W.SpeedCritical, heard);
    Assert.True(ap.IsFullyDestroyed);
    Assert.Equal("SYSTEMS DAMAGED", Warning);
    Assert.Equal("DMG", Useful.UseGamePanel.transform.Find("Sub/Aircraft/UI/Info/Screens/Title").GetComponent<UILabel>().text);
    Vector3 crash = ap.transform.position;
    Seconds(1f);
    // The aircraft stays where it hit for at least a second.
    Assert.Equal(crash, ap.transform.position);
    Assert.Equal("MISSION OVER", Text("Scene/Panel/End/Label"));
    List<GameObject> parts = new List<GameObject>();
    // Only wrecks with a DamagedPart count, in their order under the parent.
    foreach (Transform w in Useful.UseDamagedPartsMng.WrecksParent)
      if (w.GetComponent<DamagedPart>() != null)
        parts.Add(w.gameObject);
    Assert.Equal(new[] { "Fuselage", "WingL", "WingR", "Fin" }, parts.ConvertAll(p => p.name));
    // Each wreck is kinematic and lies within 0.1 m of height 1.
    Assert.All(parts, p => Assert.True(p.GetComponent<Rigidbody>().isKinematic && Mathf.Abs(p.transform.position.y - 1f) < 0.1f));
    // 1 + 115 = 116 s after the crash, LEVEL FAILED shows and every wreck is still there; after 26
    // more seconds, 142 s, all are gone, bracketing the 120 to 140 s life.
    Seconds(115f);
    Assert.Equal("LEVEL FAILED", Text("Scene/UI/EndMenu/Info"));
    Assert.All(parts, p => Assert.True(p.activeSelf));
    Seconds(26f);
    Assert.All(parts, p => Assert.False(p.activeSelf));
    Click("Scene/UI/EndMenu/Cancel/Retry", 1f);
    Assert.Equal("PFD", Text(UI + "Info/Screens/Title"));
    NoExceptions();
  }

  // Ditched gently (spoilers, 2 m/s down) it floats; restarted and dived in, it is damaged and sinks.
  [Fact]
  public void FloatsAfterAGentleDitchingAndIsDamagedByAFastOne() {
    Fly("Approach 18", 0.1f);
    AircraftPhysics ap = Ap;
    Axis("Throttle", -1f);
    // Sinks at 20 m/s above 60 m and 2 m/s below, holding 68 on the spoilers, until it is in the
    // water.
    Assert.True(Descend(ap, () => ap.GroundDist > 60f ? -20f : -2f, 68f, true, () => ap.InWater));
    Axis("Pitch", 0f);
    Axis("Brakes", 0f);
    // Five seconds to settle, then over five more the height may change by under 0.05 m and must
    // stay above −1.
    Seconds(5f);
    float y = ap.transform.position.y;
    Seconds(5f);
    Assert.True(ap.InWater && Mathf.Abs(ap.transform.position.y - y) < 0.05f && y > -1f, "floats at " + y);
    Assert.Null(ap.GetComponent<Damageable>().LastDamage);
    Click("Scene/Panel/Sub/Pause");
    Click("Scene/UI/PauseMenu/Restart");
    Seconds(0.5f);
    // Re-read after the restart; the earlier reference no longer follows the flight.
    ap = Ap;
    Damageable dmg = ap.GetComponent<Damageable>();
    Axis("Pitch", -1f);
    Assert.True(Until(() => ap.InWater, 60f));
    Seconds(1f);
    Assert.Equal(Damageable.DamageMsgParam.the_water, dmg.LastDamage.MsgParam);
    Assert.True(dmg.FindPart(Damageable.DamageType.Body).Damaged);
    y = ap.transform.position.y;
    Seconds(5f);
    // Must drop more than 1 m in 5 s.
    Assert.True(ap.transform.position.y < y - 1f, "sinks");
    NoExceptions();
  }

  // Engine loop follows thrust, gear sounds; landed: tyres skid, ground roll follows the speed;
  // engines shut down fade out, one restarted spools its start-up sound, then the loop is back.
  [Fact]
  public void SoundsFollowEnginesGearTyresAndGroundRoll() {
    Fly(null, 0.1f);
    AircraftPhysics ap = Ap;
    AircraftSounds snd = ap.GetComponent<AircraftSounds>();
    // The aircraft's AudioSource playing the named clip; Array.Find gives null when none matches.
    Func<string, AudioSource> Source = clip => Array.Find(ap.GetComponents<AudioSource>(), a => a.clip.name == clip);
    AudioSource loop = Source("EngineLoop"), start = Source("EngineStart"), roll = Source("GroundRoll");
    Func<AudioSource, float> Vol = Useful.GetSoundSourceVolumeSelf;
    Axis("Throttle", -1f);
    Seconds(3f);
    // After 3 s at idle throttle the loop plays at exactly the minimum pitch and at the idle share
    // of the engine volume.
    Assert.True(loop.isPlaying && loop.pitch == snd.EngineMinThrottlePitch);
    Assert.Equal(snd.EngineVolume * snd.EngineIdleVolumeFraction, Vol(loop), 3);
    Click(Flight + "Gear/Button");
    Seconds(0.1f);
    Assert.True(Source("Gear").isPlaying);
    // Above 15 m the sink is the height over the seconds left before reaching z = 300: at 300 m
    // up, 75 m/s and z = −1200 that is −300·75/1500 = −15, clamped to −15..−1; below 15 m it holds
    // −1.5 while the throttle keeps 75 until it is grounded.
    Assert.True(Descend(ap, () => ap.GroundDist > 15f ? Mathf.Clamp(-ap.GroundDist * ap.Velocity.z / (300f - ap.transform.position.z), -15f, -1f) : -1.5f,
      75f, false, () => ap.IsGrounded));
    Axis("Pitch", 0f);
    Axis("Throttle", -1f);
    Axis("Brakes", 1f);
    Seconds(0.2f);
    // Both main gears' skid sounds must start within 0.2 s of touchdown with the brakes on.
    foreach (string leg in new[] { "MainGearL", "MainGearR" })
      Assert.True(ap.transform.Find(leg + "/Strut/SFX_TireSkid").GetComponent<AudioSource>().isPlaying, leg + " skids");
    Seconds(8f);
    Assert.True(roll.isPlaying);
    // Ground roll volume scales with speed: at half the take-off speed it plays at half
    // GroundRollVolume.
    Assert.Equal(snd.GroundRollVolume * ap.ForwardSpeed / ap.TakeOffSpeed, Vol(roll), 2);
    // It must slow below 1 m/s and then the ground roll sound must stop.
    Assert.True(Until(() => ap.ForwardSpeed < 1f, 60f) && Until(() => !roll.isPlaying, 5f));
    Axis("Throttle", 1f);
    Seconds(3f);
    // Three seconds at full throttle give the maximum pitch and the full engine volume.
    Assert.Equal(snd.EngineMaxThrottlePitch, loop.pitch, 2);
    Assert.Equal(snd.EngineVolume, Vol(loop), 2);
    Axis("Throttle", -1f);
    Seconds(3f);
    // Opens the items list and shuts down all four engines.
    Click(UI + "Misc/Toggle");
    for (int i = 1; i <= 4; i++)
      Click(Items + "Engine" + i);
    Seconds(1f);
    // One second later the loop has faded below half its idle volume.
    Assert.True(Vol(loop) < snd.EngineVolume * snd.EngineIdleVolumeFraction * 0.5f);
    Assert.True(Until(() => !loop.isPlaying && !start.isPlaying && ap.Engines[0].RPM == 0f, 10f));
    Click(Items + "Engine1");
    // Restarting engine 1 plays the start-up sound, whose pitch must pass 0.9 within 5 s.
    Assert.True(Until(() => start.isPlaying && start.pitch > 0.9f, 5f), "start-up sound spools up");
    Assert.True(Until(() => ap.Engines[0].RPM >= ap.EngineIdleRPM, 10f));
    Seconds(0.1f);
    // Once the engine is at idle the loop is back above half its idle volume.
    Assert.True(loop.isPlaying && Vol(loop) > snd.EngineVolume * snd.EngineIdleVolumeFraction * 0.5f);
    NoExceptions();
  }
}
