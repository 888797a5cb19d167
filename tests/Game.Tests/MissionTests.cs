using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The MISSIONS tab's missions, cargo transfers and airdrops, driven from the main menu.
public class MissionTests : SceneTest {
  static void Click(string path) { Program.Click(Program.Find("Scene/" + path)); }

  static Mission Play(string mission) {
    Seconds(0.1f);
    Click("UI/MainMenu/Tabs/MISSIONS");
    Click("UI/MainMenu/MissionsMenu/" + mission);
    Seconds(0.1f);
    return SceneMenus.MissionsMng.CrtMission;
  }

  // Flies on until the tutorial shows the named box (at most s seconds).
  static void FlyUntilBox(Tutorial tut, string box, float s) {
    for (float t = 0f; t < s && tut.CurrentBox.Container.name != box; t += 0.5f)
      Seconds(0.5f);
    Assert.Equal(box, tut.CurrentBox.Container.name);
  }

  static MenuFreeFlight Menu { get { return SceneFreeFlight.Menu; } }
  static string Warning { get { return Program.Find("Scene/Panel/Warnings/Label").GetComponent<UILabel>().text; } }

  // Free flight from the stand, with the packages in the hold or the 4x4, and the flatbed behind.
  static Mission FreeFlightAtStand(bool packages, bool vehicleInHold) {
    Seconds(0.1f);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    if (packages)
      Program.Click(Menu.CustomItems.First(c => c.ItemType == FFParamType.ItemPlanePackages).Button.gameObject);
    Program.Click(Menu.VehicleItems[1].Button.gameObject);
    if (vehicleInHold) {
      Program.Click(Menu.VehicleItems[0].Button.gameObject);
      Program.Click(Menu.VehicleLocInTransport.gameObject);
    }
    Program.Click(Menu.LocationsTable.transform.Find("MainAirport/Expand/Turned OFF").gameObject);
    Program.Click(Menu.transform.Find("Fly").gameObject);
    Seconds(0.2f);
    return SceneWorld.FreeFlightMission;
  }

  // Free flight on the approach with IN PERSON (bought) and the given items; the flat door opened.
  static Mission FreeFlightInFlight(params MenuFreeFlight.BaseItem[] items) {
    Seconds(0.1f);
    SceneMenus.MissionsMng.AddW(500, false);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    Program.Click(Menu.CustomItems.First(c => c.ItemType == FFParamType.ItemInPerson).Button.gameObject);
    Click("UI/MessageBox/UnlockButtons/Unlock");
    foreach (MenuFreeFlight.BaseItem item in items) {
      Program.Click(item.Button.gameObject);
      if (item is MenuFreeFlight.VehicleItem) Program.Click(Menu.VehicleLocInTransport.gameObject);
    }
    Program.Click(Menu.LocationsTable.transform.Find("MainAirport/Expand/Approach 36").gameObject);
    Program.Click(Menu.transform.Find("Fly").gameObject);
    Seconds(0.2f);
    Click("Panel/Sub/Aircraft/UI/Misc/Toggle");
    Click("Panel/Sub/Aircraft/UI/Misc/Content/Items/Item2");
    Seconds(3.5f);
    return SceneWorld.FreeFlightMission;
  }

  // In person, turned (the rotate joystick: 170 degrees over its radius, 60) to look at the point.
  static void InPersonLookAt(Mission m, Vector3 target, float walk = 0f) {
    Click("Panel/Sub/Aircraft/UI/InPerson");
    Seconds(0.5f);
    LookAt(m.CrtControllable.transform, target);
    if (walk <= 0f) return;
    Input.SetAxis("Pitch", 1f);
    Seconds(walk);
    Input.SetAxis("Pitch", 0f);
    Seconds(0.3f);
    LookAt(m.CrtControllable.transform, target);
  }

  static void LookAt(Transform p, Vector3 target) {
    float angle = Vector3.SignedAngle(p.forward, Useful.GetPlanarVector(target - p.position), Vector3.up);
    GameObject rotate = Program.Find("Scene/Panel/Sub/Person/UI/Rotate");
    rotate.SendMessage("OnPress", true);
    rotate.SendMessage("OnDrag", new Vector2(angle / 170f * 60f, 0f));
    Seconds(0.5f);
    rotate.SendMessage("OnPress", false);
    Seconds(0.3f);
  }

  static void Mode(int n) {
    Click("Panel/Sub/Modes/Toggle");
    Click("Panel/Sub/Modes/Content/Mode" + n);
    Seconds(0.1f);
  }

  // The driven vehicle rolls (in reverse when toggled) with the pedal at 0.5 for s seconds, then brakes.
  static void Drive(bool reverse, float s) {
    if (reverse) Click("Panel/Sub/Vehicle/UI/Reverse");
    Input.SetAxis("Pitch", 0.5f);
    Seconds(s);
    Input.SetAxis("Pitch", -1f);
    Seconds(1f);
    Input.SetAxis("Pitch", 0f);
    if (reverse) Click("Panel/Sub/Vehicle/UI/Reverse");
  }

  // Each lesson unlocks its controls; the buttons set units, pitch invert and presets, the slider
  // the preset's sensitivity; the markers light one at a time; the series are collected in order;
  // FINISH wins the mission and its reward.
  [Fact]
  public void BasicTrainingFromStartToFinish() {
    Useful.UseTouchControls = true;
    try {
      Mission m = Play(SceneMissions.Training);
      AircraftUserInput input = (AircraftUserInput)m.CrtControllable;
      Tutorial tut = Object.FindObjectOfType<Tutorial>();
      MenuControls controls = SceneMenus.UI.ControlsMenu;
      List<int> collected = new List<int>();
      m.AddCheckpointListener(cp => collected.Add(cp.Id));
      Assert.Equal(LimitedControl.ForceStop, input.Limited);

      Click("Panel/Tutorial/Units/IMPERIAL");
      Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
      Click("Panel/Tutorial/Units/MIXED");
      Assert.Equal(Useful.UnitsStandard.Aviation, Useful.UnitsMeasureStandard);
      Click("Panel/Tutorial/Units/NEXT");
      Assert.Equal(Useful.MobileControlMethod.Tilt, Useful.PitchInputType);
      Assert.Equal(LimitedControl.Horizontal, input.Limited);
      Seconds(2.1f);
      Assert.Equal("[FFFFFF]1[-] UP  [FFFFFF]2[-] LEVEL  [00FF00]3[-] DOWN", tut.CurrentBox.Message.text);
      Click("Panel/Tutorial/Pitch/INVERT");
      Assert.True(Useful.PitchInvert);
      Click("Panel/Tutorial/Pitch/NORMAL");
      Assert.False(Useful.PitchInvert);
      Program.Find("Scene/Panel/Tutorial/Sensitivity/Slider").GetComponent<UISlider>().sliderValue = 0.8f;
      Assert.Equal(0.8f, controls.Presets[0].AverageRollPitchSense, 4);
      Click("Panel/Tutorial/Pitch/NEXT");
      Assert.Equal(LimitedControl.Vertical, input.Limited);
      Click("Panel/Tutorial/Roll/NEXT");
      Assert.Equal(LimitedControl.Rudder, input.Limited);
      Click("Panel/Tutorial/Yaw/NEXT");
      Assert.Equal(LimitedControl.Unlimited, input.Limited);

      FlyUntilBox(tut, "Method", 40f);
      Assert.Equal(Useful.MobileControlMethod.Joystick, Useful.PitchInputType);
      Click("Panel/Tutorial/Method/TILT");
      Assert.Equal(Useful.MobileControlMethod.Tilt, Useful.PitchInputType);
      Assert.Equal(0.8f, Program.Find("Scene/Panel/Tutorial/Sensitivity/Slider").GetComponent<UISlider>().sliderValue, 4);
      Click("Panel/Tutorial/Method/MIXED");
      Click("Panel/Tutorial/Method/NEXT");
      FlyUntilBox(tut, "End", 40f);
      Assert.Equal(new[] { 11, 12, 13, 14, 15, 21, 22, 23, 24 }, collected);
      Assert.Equal(LimitedControl.ForceStop, input.Limited);
      int wings = SceneMenus.MissionsMng.CrtW;
      Click("Panel/Tutorial/End/FINISH");
      Assert.Equal(1, SceneMenus.MissionsMng.MissionOver);
      Assert.Equal(wings + m.Reward, SceneMenus.MissionsMng.CrtW);
      Seconds(3.5f);
      Click("UI/EndMenu/Next");
      Seconds(0.1f);
      Assert.Null(Object.FindObjectOfType<Tutorial>());
      Assert.Equal(0, EngineLoop.ExceptionCount);
    } finally {
      Useful.UseTouchControls = false;
    }
  }

  // The flatbed behind the parked aircraft: too far back, then aligned with the flat door closed,
  // then with it open the packages move over, each to the mirror of its place.
  [Fact]
  public void TransferMovesThePackagesToTheAlignedFlatbed() {
    Mission m = FreeFlightAtStand(true, false);
    CargoBay hold = m.Controllables[0].GetComponent<CargoBay>(), flatbed = m.Controllables[1].GetComponent<CargoBay>();
    Mode(2);
    Click("Panel/Sub/Vehicle/UI/Transfer");
    Assert.Equal("NOT ALIGNED WITH THE CARGO DOOR", Warning);
    Drive(true, 4.5f);
    Click("Panel/Sub/Vehicle/UI/Transfer");
    Assert.Equal("CARGO DOOR IS NOT OPEN FLAT", Warning);
    Mode(1);
    Click("Panel/Sub/Aircraft/UI/Misc/Toggle");
    Click("Panel/Sub/Aircraft/UI/Misc/Content/Items/Item2");
    Seconds(3.5f);
    Mode(2);
    Click("Panel/Sub/Vehicle/UI/Transfer");
    Assert.Equal(LimitedControl.ForceStop, m.CrtControllable.Limited);
    Seconds(5f);
    Assert.Empty(hold.Items);
    Assert.Equal(new[] { 2f, 0f, -2f }, flatbed.Items.Select(i => i.CrtLongitude + 0f));
    foreach (CargoItem item in flatbed.Items)
      Assert.True((item.transform.position - flatbed.GetInsideBayPositionWS(item.CrtLongitude, 0f)).magnitude < 0.01f);
    Assert.Equal(Interior.DoorState.Open, hold.GetFlatDoorStatus().CrtDoorState);
    Assert.Equal(LimitedControl.Unlimited, m.CrtControllable.Limited);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // An empty flatbed finds no cargo to take when the hold is empty too, and no space when the hold
  // carries a vehicle (one vehicle at a time).
  [Theory]
  [InlineData(false, "NOTHING TO TRANSFER CARGO WITH")]
  [InlineData(true, "NO SPACE FOR THE CARGO")]
  public void TransferWarnsWithoutCargoOrSpace(bool vehicleInHold, string warning) {
    FreeFlightAtStand(false, vehicleInHold);
    Mode(vehicleInHold ? 3 : 2);
    Click("Panel/Sub/Vehicle/UI/Transfer");
    Assert.Equal(warning, Warning);
  }

  // Dropped over the island, the 4x4 lands under its parachute, which packs, and drives away.
  [Fact]
  public void AnAirdroppedVehicleLandsAndCanBeDriven() {
    Mission m = FreeFlightInFlight(Menu.VehicleItems[0], Menu.CustomItems.First(c => c.ItemType == FFParamType.Item4x4Parachute));
    VehiclePhysics vehicle = m.Controllables[1].GetComponent<VehiclePhysics>();
    Transform aircraft = m.Controllables[0].transform;
    while (aircraft.position.z < -5500f)  // over the island
      Seconds(1f);
    InPersonLookAt(m, vehicle.transform.position, 0.8f);
    Click("Panel/Sub/Person/UI/Interact/Button2");
    Parachute parachute = vehicle.GetComponent<Parachute>();
    Seconds(3f);
    Assert.True(parachute.IsOpen);
    for (int i = 0; i < 80 && parachute.IsOpen; i++)
      Seconds(2f);
    Assert.False(parachute.IsOpen);
    Assert.Equal(SceneWorld.TarmacHeight, vehicle.transform.position.y, 1);
    Mode(2);
    Input.SetAxis("Pitch", 1f);
    Seconds(2f);
    Input.SetAxis("Pitch", 0f);
    Assert.True(vehicle.FwdAndBackSpeed > 5f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
