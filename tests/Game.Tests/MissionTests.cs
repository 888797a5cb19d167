using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The MISSIONS tab's missions, and cargo transfers and airdrops in free flight, from the main menu.
public class MissionTests : SceneTest, IDisposable {
  static MenuFreeFlight Menu { get { return SceneFreeFlight.Menu; } }
  static MissionsManager Mng { get { return SceneMenus.MissionsMng; } }
  static string Title { get { return Scene.Messages.Title.text; } }
  static string Warning { get { return Text("Panel/Warnings/Label"); } }
  static bool FlightControls { get { return Useful.UseGamePanel.UIBlocks[(int)PanelGame.UIBlock.RollPitch].activeSelf; } }

  void IDisposable.Dispose() {
    Useful.UseTouchControls = false;
    Dispose();
  }

  static void Click(string path) { Program.Click(Program.Find("Scene/" + path)); }
  static void Sub(string path) { Click("Panel/Sub/" + path); }
  static void Tut(string path) { Click("Panel/Tutorial/" + path); }
  static string Text(string path) { return Program.Find("Scene/" + path).GetComponent<UILabel>().text; }
  static void Pedal(float v, float s) { Input.SetAxis("Pitch", v); Seconds(s); Input.SetAxis("Pitch", 0f); }

  static void Until(Func<bool> done, float s) {
    for (float t = 0f; t < s && !done(); t += 0.5f) Seconds(0.5f);
    Assert.True(done());
  }

  static Mission Play(string mission) {
    Seconds(0.1f);
    Click("UI/MainMenu/Tabs/MISSIONS");
    Click("UI/MainMenu/MissionsMenu/" + mission);
    Seconds(0.5f);
    return Mng.CrtMission;
  }

  // Free flight with the items (or places) clicked, IN PERSON bought (for person), from the location.
  static Mission FreeFlight(string location, bool person, params object[] clicks) {
    Seconds(0.1f);
    Mng.AddW(500, false);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    if (person) {
      Program.Click(Custom(FFParamType.ItemInPerson).Button.gameObject);
      Click("UI/MessageBox/UnlockButtons/Unlock");
    }
    foreach (object c in clicks)
      Program.Click(c is MenuFreeFlight.BaseItem item ? item.Button.gameObject : ((Component)c).gameObject);
    Program.Click(Menu.LocationsTable.transform.Find("MainAirport/Expand/" + location).gameObject);
    Program.Click(Menu.transform.Find("Fly").gameObject);
    Seconds(0.2f);
    return SceneWorld.FreeFlightMission;
  }

  static MenuFreeFlight.CustomItem Custom(FFParamType type) { return Menu.CustomItems.First(c => c.ItemType == type); }

  static void OpenFlatDoor() { Sub("Aircraft/UI/Misc/Toggle"); Sub("Aircraft/UI/Misc/Content/Items/Item2"); Seconds(3.5f); }
  static void Mode(int n) { Sub("Modes/Toggle"); Sub("Modes/Content/Mode" + n); Seconds(0.1f); }

  // The person turns to look at the point (the rotate joystick: 170 degrees over its radius, 60).
  static void LookAt(Mission m, Vector3 target) {
    Transform p = m.CrtControllable.transform;
    GameObject rotate = Program.Find("Scene/Panel/Sub/Person/UI/Rotate");
    float angle = Vector3.SignedAngle(p.forward, Useful.GetPlanarVector(target - p.position), Vector3.up);
    rotate.SendMessage("OnPress", true);
    rotate.SendMessage("OnDrag", new Vector2(angle / 170f * 60f, 0f));
    Seconds(0.5f);
    rotate.SendMessage("OnPress", false);
    Seconds(0.3f);
  }

  // The driven vehicle rolls (in reverse: toggled) with the pedal for s seconds, then brakes.
  static void Drive(float pedal, float s, bool reverse = false) {
    if (reverse) Sub("Vehicle/UI/Reverse");
    Pedal(pedal, s);
    Pedal(-1f, 1f);
    if (reverse) Sub("Vehicle/UI/Reverse");
  }

  // Each lesson unlocks its controls; the buttons set units, pitch invert and presets, the slider the
  // preset's sensitivity; the markers light one at a time; the series are collected in order; FINISH
  // wins the mission and its reward.
  [Fact]
  public void BasicTrainingFromStartToFinish() {
    Useful.UseTouchControls = true;
    Mission m = Play(SceneMissions.Training);
    AircraftUserInput input = (AircraftUserInput)m.CrtControllable;
    Tutorial tut = UnityEngine.Object.FindObjectOfType<Tutorial>();
    UISlider slider = tut.GetComponentInChildren<UISlider>(true);
    List<int> collected = new List<int>();
    m.AddCheckpointListener(cp => collected.Add(cp.Id));
    Assert.Equal(LimitedControl.ForceStop, input.Limited);
    Tut("Units/IMPERIAL");
    Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
    Tut("Units/NEXT");
    Assert.Equal(Useful.MobileControlMethod.Tilt, Useful.PitchInputType);
    Assert.Equal(LimitedControl.Horizontal, input.Limited);
    Seconds(2.1f);
    Assert.Equal("[FFFFFF]1[-] UP  [FFFFFF]2[-] LEVEL  [00FF00]3[-] DOWN", tut.CurrentBox.Message.text);
    Tut("Pitch/INVERT");
    Assert.True(Useful.PitchInvert);
    Tut("Pitch/NORMAL");
    Assert.False(Useful.PitchInvert);
    slider.sliderValue = 0.8f;
    Assert.Equal(0.8f, SceneMenus.UI.ControlsMenu.Presets[0].AverageRollPitchSense, 4);
    Tut("Pitch/NEXT");
    Assert.Equal(LimitedControl.Vertical, input.Limited);
    Tut("Roll/NEXT");
    Assert.Equal(LimitedControl.Rudder, input.Limited);
    Tut("Yaw/NEXT");
    Assert.Equal(LimitedControl.Unlimited, input.Limited);
    Until(() => tut.CurrentBox.Container.name == "Method", 40f);
    Assert.Equal(Useful.MobileControlMethod.Joystick, Useful.PitchInputType);
    Tut("Method/TILT");
    Assert.Equal(Useful.MobileControlMethod.Tilt, Useful.PitchInputType);
    Assert.Equal(0.8f, slider.sliderValue, 4);
    Tut("Method/MIXED");
    Tut("Method/NEXT");
    Until(() => tut.CurrentBox.Container.name == "End", 40f);
    Assert.Equal(new[] { 11, 12, 13, 14, 15, 21, 22, 23, 24 }, collected);
    int wings = Mng.CrtW;
    Tut("End/FINISH");
    Assert.Equal(1, Mng.MissionOver);
    Assert.Equal(wings + m.Reward, Mng.CrtW);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Open the flat door, board the truck, reverse to the hold, TRANSFER: the truck's packages go in; then
  // (away, out, in, back) the hold's goes out; the cargo scene ends, the flight controls come back, and
  // driving off through the final checkpoint wins.
  [Fact]
  public void CargoMissionWithThePlayerDriving() {
    Mission m = Play(SceneMissions.Cargo);
    CargoBay hold = m.Controllables[0].GetComponent<CargoBay>(), truck = m.Controllables[1].GetComponent<CargoBay>();
    Assert.Equal("OPEN CARGO DOOR", Title);
    Assert.False(FlightControls);
    OpenFlatDoor();
    Assert.Equal("DRIVE THE TRUCK", Title);
    Sub("Aircraft/UI/InPerson");
    Seconds(0.5f);
    Sub("Person/UI/Interact/Button1");
    Seconds(0.1f);
    Assert.Equal("POSITION THE TRUCK", Title);
    Drive(0.5f, 4.5f, true);
    Assert.Equal("TRANSFER CARGO", Title);
    Sub("Vehicle/UI/Transfer");
    Until(() => Title == "REPEAT", 20f);
    Assert.Equal(3, hold.Items.Count);
    Drive(1f, 2f);
    Sub("Vehicle/UI/InPerson");
    Seconds(0.5f);
    LookAt(m, truck.transform.position);
    Sub("Person/UI/Interact/Button1");
    Drive(0.5f, 4f, true);
    Sub("Vehicle/UI/Transfer");
    Until(() => Title == "CARGO OPERATION COMPLETED", 20f);
    Assert.Equal(new[] { 2, 1 }, new[] { hold.Items.Count, truck.Items.Count });
    Assert.True(FlightControls);
    Assert.Equal(Interior.DoorState.Open, hold.GetFlatDoorStatus().CrtDoorState);
    Pedal(1f, 10f);
    Assert.Equal(1, Mng.MissionOver);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The loader drives its path behind the aircraft, waits for the flat door, reverses up to the hold,
  // its packages go in, and it leaves along the leave path through the final checkpoint.
  [Fact]
  public void CargoMissionWithAILoaders() {
    Mission m = Play(SceneMissions.CargoLoader);
    Transform aircraft = m.Controllables[0].transform;
    CargoBay truck = m.Controllables[1].GetComponent<CargoBay>();
    Seconds(15f);
    Assert.InRange(aircraft.InverseTransformPoint(truck.transform.position).z, -52f, -48f);
    Assert.Equal("OPEN CARGO DOOR", Title);
    Assert.False(FlightControls);
    Seconds(2f);
    OpenFlatDoor();
    Until(() => aircraft.GetComponent<CargoBay>().Items.Count == 2, 40f);
    Vector3 at = aircraft.InverseTransformPoint(truck.transform.position);
    Assert.True(Mathf.Abs(at.x) < 0.5f && Mathf.Abs(at.z + 15f) < 1f, at.ToString());
    Until(() => Mng.MissionOver != 0, 20f);
    Assert.Equal(1, Mng.MissionOver);
    Assert.True(FlightControls);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The flatbed behind the parked aircraft: too far back, then aligned with the flat door closed,
  // then with it open the packages move over, each to the mirror of its place.
  [Fact]
  public void TransferMovesThePackagesToTheAlignedFlatbed() {
    Mission m = FreeFlight("Turned OFF", false, Custom(FFParamType.ItemPlanePackages), Menu.VehicleItems[1]);
    CargoBay hold = m.Controllables[0].GetComponent<CargoBay>(), flatbed = m.Controllables[1].GetComponent<CargoBay>();
    Mode(2);
    Sub("Vehicle/UI/Transfer");
    Assert.Equal("NOT ALIGNED WITH THE CARGO DOOR", Warning);
    Drive(0.5f, 4.5f, true);
    Sub("Vehicle/UI/Transfer");
    Assert.Equal("CARGO DOOR IS NOT OPEN FLAT", Warning);
    Mode(1);
    OpenFlatDoor();
    Mode(2);
    Sub("Vehicle/UI/Transfer");
    Seconds(5f);
    Assert.Empty(hold.Items);
    Assert.Equal(new[] { 2f, 0f, -2f }, flatbed.Items.Select(i => i.CrtLongitude + 0f));
    Assert.All(flatbed.Items, i => Assert.True((i.transform.position - flatbed.GetInsideBayPositionWS(i.CrtLongitude, 0f)).magnitude < 0.01f));
    Assert.Equal(LimitedControl.Unlimited, m.CrtControllable.Limited);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // An empty flatbed (with the 4x4 beside it or in the hold) finds no cargo to take when the hold is
  // empty too, and no space when the hold carries a vehicle (one vehicle at a time).
  [Theory]
  [InlineData(false, "NOTHING TO TRANSFER CARGO WITH")]
  [InlineData(true, "NO SPACE FOR THE CARGO")]
  public void TransferWarnsWithoutCargoOrSpace(bool vehicleInHold, string warning) {
    FreeFlight("Turned OFF", false, Menu.VehicleItems[1], Menu.VehicleItems[0], vehicleInHold ? Menu.VehicleLocInTransport : Menu.VehicleItems[0]);
    Mode(3);
    Sub("Vehicle/UI/Transfer");
    Assert.Equal(warning, Warning);
  }

  // The person looks back at the packages and drops them: they slide to the ramp's edge, tilt over it,
  // leave with the bay's velocity and descend under their parachutes; the aircraft flies on.
  [Fact]
  public void AirdropSlidesTiltsAndReleasesThePackagesUnderTheirParachutes() {
    Mission m = FreeFlight("Approach 36", true, Custom(FFParamType.ItemPlanePackages));
    CargoBay hold = m.Controllables[0].GetComponent<CargoBay>();
    CargoItem[] items = hold.Items.ToArray();
    OpenFlatDoor();
    Sub("Aircraft/UI/InPerson");
    Seconds(0.5f);
    LookAt(m, hold.transform.position - hold.transform.forward * 20f);
    Assert.Equal("AIRDROP", Text("Panel/Sub/Person/UI/Interact/Button1/Label"));
    Sub("Person/UI/Interact/Button1");
    bool tilted = false;
    HashSet<CargoItem> released = new HashSet<CargoItem>();
    for (int f = 0; f < 200 && released.Count < items.Length; f++) {
      Vector3 dropVelocity = hold.DropOutFullVelocity;
      EngineLoop.RunFrame();
      foreach (CargoItem item in items) {
        tilted |= item.InsideCargoBay != null && Vector3.Angle(item.transform.forward, hold.Pivot.forward) > 20f;
        Rigidbody body = item.GetComponent<Rigidbody>();
        if (body != null && body.velocity != Vector3.zero && released.Add(item)) {
          Assert.True((body.velocity - dropVelocity).magnitude < 0.5f);
          Assert.InRange(hold.transform.InverseTransformPoint(body.position).z, -13f, -11f);
        }
      }
    }
    Assert.True(tilted && released.Count == items.Length);
    Seconds(8f);
    foreach (CargoItem item in items) {
      Assert.True(item.GetComponent<Parachute>().Canopy.activeSelf);
      Assert.Equal(-5f, item.GetComponent<Rigidbody>().velocity.y, 0);
    }
    Assert.True(hold.PhysSystem.Velocity.magnitude > 100f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Dropped over the island, the 4x4 lands under its parachute, which packs, and drives away.
  [Fact]
  public void AnAirdroppedVehicleLandsAndCanBeDriven() {
    Mission m = FreeFlight("Approach 36", true, Menu.VehicleItems[0], Menu.VehicleLocInTransport, Custom(FFParamType.Item4x4Parachute));
    VehiclePhysics vehicle = m.Controllables[1].GetComponent<VehiclePhysics>();
    Parachute parachute = vehicle.GetComponent<Parachute>();
    OpenFlatDoor();
    Until(() => m.Controllables[0].transform.position.z > -5500f, 40f);  // over the island
    Sub("Aircraft/UI/InPerson");
    Seconds(0.5f);
    LookAt(m, vehicle.transform.position);
    Pedal(1f, 0.8f);
    LookAt(m, vehicle.transform.position);
    Sub("Person/UI/Interact/Button2");
    Seconds(3f);
    Assert.Equal(Parachute.ParachuteState.Open, parachute.State);
    Until(() => parachute.State != Parachute.ParachuteState.Open, 150f);
    Assert.Equal(SceneWorld.TarmacHeight, vehicle.transform.position.y, 1);
    Mode(2);
    Pedal(1f, 2f);
    Assert.True(vehicle.FwdAndBackSpeed > 5f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
