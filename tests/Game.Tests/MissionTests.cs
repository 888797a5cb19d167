using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The MISSIONS tab's missions, and cargo transfers and airdrops in free flight, from the main menu.
public class MissionTests : SceneTest {
  static string Title { get { return Scene.Messages.Title.text; } }
  static bool FlightControls { get { return Useful.UseGamePanel.UIBlocks[(int)PanelGame.UIBlock.RollPitch].activeSelf; } }

  static void Sub(string path) { Click("Scene/Panel/Sub/" + path); }
  static void Tut(string path) { Click("Scene/Panel/Tutorial/" + path); }
  static void Pedal(float v, float s) { Input.SetAxis("Pitch", v); Seconds(s); Input.SetAxis("Pitch", 0f); }

  static Mission Play(string mission) {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Tabs/MISSIONS");
    Click("Scene/UI/MainMenu/MissionsMenu/" + mission);
    Seconds(0.5f);
    return Mng.CrtMission;
  }

  static void OpenFlatDoor() { Sub("Aircraft/UI/Misc/Toggle"); Sub("Aircraft/UI/Misc/Content/Items/Item2"); Seconds(3.5f); }
  static void Mode(int n) { Sub("Modes/Toggle"); Sub("Modes/Content/Mode" + n); Seconds(0.1f); }

  // The driven vehicle rolls (in reverse: toggled) with the pedal for s seconds, then brakes.
  static void Drive(float pedal, float s, bool reverse = false) {
    if (reverse) Sub("Vehicle/UI/Reverse");
    Pedal(pedal, s);
    Pedal(-1f, 1f);
    if (reverse) Sub("Vehicle/UI/Reverse");
  }

  // In the touch build: each lesson unlocks its controls; the buttons set units, pitch invert and
  // presets, the slider the preset's sensitivity; the markers light one at a time; the series are
  // collected in order; FINISH wins the mission and its reward.
  [Fact]
  public void BasicTrainingFromStartToFinish() {
    Build(touch: true);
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
    Assert.True(Until(() => tut.CurrentBox.Container.name == "Method", 40f));
    Assert.Equal(Useful.MobileControlMethod.Joystick, Useful.PitchInputType);
    Tut("Method/TILT");
    Assert.Equal(Useful.MobileControlMethod.Tilt, Useful.PitchInputType);
    Assert.Equal(0.8f, slider.sliderValue, 4);
    Tut("Method/MIXED");
    Assert.Equal(3, PlayerPrefs.GetInt("ControlsPreset"));
    Tut("Method/NEXT");
    Assert.True(Until(() => tut.CurrentBox.Container.name == "End", 40f));
    Assert.Equal(new[] { 11, 12, 13, 14, 15, 21, 22, 23, 24 }, collected);
    int wings = Mng.CrtW;
    Tut("End/FINISH");
    Assert.Equal(1, Mng.MissionOver);
    Assert.Equal(wings + m.Reward, Mng.CrtW);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Flying at the training's checkpoints raises no collision alarm: their trigger boxes are no obstacle.
  [Fact]
  public void CheckpointsRaiseNoCollisionWarning() {
    Play(SceneMissions.Training);
    foreach (string box in new[] { "Units", "Pitch", "Roll", "Yaw" }) Tut(box + "/NEXT");
    for (int i = 0; i < 20; i++) { Seconds(0.5f); Assert.NotEqual("WARNING", Warning); }
  }

  // Open the flat door, walk from the aircraft to the truck and board it, reverse to the hold, TRANSFER:
  // the truck's packages go in; then (away, out, in, back) the hold's goes out; the cargo scene ends,
  // the flight controls come back, and driving off through the final checkpoint wins.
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
    TurnTo(truck.transform.TransformPoint(5f, 0f, 2f));
    Pedal(1f, 3.2f);
    TurnTo(truck.transform.position);
    Sub("Person/UI/Interact/Button1");
    Seconds(0.1f);
    Assert.Equal("POSITION THE TRUCK", Title);
    Drive(0.5f, 4.5f, true);
    Assert.Equal("TRANSFER CARGO", Title);
    Sub("Vehicle/UI/Transfer");
    Assert.True(Until(() => Title == "REPEAT", 20f));
    Assert.Equal(3, hold.Items.Count);
    Drive(1f, 2f);
    Sub("Vehicle/UI/InPerson");
    Seconds(0.5f);
    TurnTo(truck.transform.position);
    Sub("Person/UI/Interact/Button1");
    Drive(0.5f, 4f, true);
    Sub("Vehicle/UI/Transfer");
    Assert.True(Until(() => Title == "CARGO OPERATION COMPLETED", 20f));
    Assert.Equal(new[] { 2, 1 }, new[] { hold.Items.Count, truck.Items.Count });
    Assert.True(FlightControls);
    Assert.Equal(Interior.DoorState.Open, hold.GetFlatDoorStatus().CrtDoorState);
    Pedal(1f, 10f);
    Assert.Equal(1, Mng.MissionOver);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // RESTART: the old cargo scene is gone before the new one is prepared, which hides the flight controls.
  [Fact]
  public void RestartedCargoMissionHidesTheFlightControls() {
    Play(SceneMissions.Cargo);
    Click("Scene/Panel/Sub/Pause");
    Click("Scene/UI/PauseMenu/Restart");
    Seconds(0.5f);
    Assert.Equal("OPEN CARGO DOOR", Title);
    Assert.False(FlightControls);
  }

  // A cargo director whose mission object carries no data sets up nothing, and goes with the mission.
  [Fact]
  public void CargoDirectorWithoutDataGoesQuietly() {
    SceneWorld.Missions.First(m => m.Name == SceneMissions.Cargo).Objects.First(o => o.PrefabName == SceneMissions.CargoModule).Params = new Mission.MsParam[0];
    Play(SceneMissions.Cargo);
    Click("Scene/Panel/Sub/Pause");
    Click("Scene/UI/PauseMenu/Restart");
    Seconds(0.5f);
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
    Assert.True(Until(() => aircraft.GetComponent<CargoBay>().Items.Count == 2, 40f));
    Vector3 at = aircraft.InverseTransformPoint(truck.transform.position);
    Assert.True(Mathf.Abs(at.x) < 0.5f && Mathf.Abs(at.z + 15f) < 1f, at.ToString());
    Assert.True(Until(() => Mng.MissionOver != 0, 20f));
    Assert.Equal(1, Mng.MissionOver);
    Assert.True(FlightControls);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The flatbed behind the parked aircraft: too far back, then aligned with the flat door closed,
  // then with it open the packages move over, each to the mirror of its place.
  [Fact]
  public void TransferMovesThePackagesToTheAlignedFlatbed() {
    Fly("Turned OFF", 0.2f, Menu.AircraftItems[0].Button, Custom(FFParamType.ItemPlanePackages), Menu.VehicleItems[1].Button);
    Mission m = SceneWorld.FreeFlightMission;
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
    Fly("Turned OFF", 0.2f, Menu.VehicleItems[1].Button, Menu.VehicleItems[0].Button, vehicleInHold ? Menu.VehicleLocInTransport : Menu.VehicleItems[0].Button);
    Mode(3);
    Sub("Vehicle/UI/Transfer");
    Assert.Equal(warning, Warning);
  }

  // The aircraft's CARGO button: with the door shut it warns; with the flat door open it drops the
  // packages, which go down under their parachutes.
  [Fact]
  public void CargoButtonWarnsWithTheDoorShutAndDropsThePackages() {
    Fly("Approach 36", 0.2f, Menu.AircraftItems[0].Button, Custom(FFParamType.ItemPlanePackages));
    CargoBay hold = SceneWorld.FreeFlightMission.Controllables[0].GetComponent<CargoBay>();
    CargoItem[] items = hold.Items.ToArray();
    Sub("Aircraft/UI/Drawer/Cargo/Bttns/Button1");
    Assert.Equal("CARGO DOOR IS NOT OPEN FLAT", Warning);
    OpenFlatDoor();
    Sub("Aircraft/UI/Drawer/Cargo/Bttns/Button1");
    Seconds(10f);
    Assert.Empty(hold.Items);
    Assert.True(items.Length == 3 && items.All(i => Mathf.Abs(i.GetComponent<Rigidbody>().velocity.y + 5f) < 0.1f && i.transform.position.y < hold.transform.position.y - 30f));
  }

  // Flying south, the person looks back at the packages and drops them: they slide to the ramp's edge,
  // tilt over it (their end at the ramp going down, about the bay's side axis), leave with the bay's
  // velocity and descend under their parachutes; the aircraft flies on.
  [Fact]
  public void AirdropSlidesTiltsAndReleasesThePackagesUnderTheirParachutes() {
    BuyInPerson();
    Fly("Approach 18", 0.2f, Custom(FFParamType.ItemPlanePackages));
    Mission m = SceneWorld.FreeFlightMission;
    CargoBay hold = m.Controllables[0].GetComponent<CargoBay>();
    CargoItem[] items = hold.Items.ToArray();
    OpenFlatDoor();
    Sub("Aircraft/UI/InPerson");
    Seconds(0.5f);
    TurnTo(hold.transform.position - hold.transform.forward * 20f);
    Assert.Equal("AIRDROP", Text("Scene/Panel/Sub/Person/UI/Interact/Button1/Label"));
    Sub("Person/UI/Interact/Button1");
    bool tilted = false;
    HashSet<CargoItem> released = new HashSet<CargoItem>();
    for (int f = 0; f < 200 && released.Count < items.Length; f++) {
      Vector3 dropVelocity = hold.DropOutFullVelocity;
      EngineLoop.RunFrame();
      foreach (CargoItem item in items) {
        Vector3 along = hold.GetInsideBayDirection(item) == hold.Pivot.forward ? item.transform.forward : -item.transform.forward;
        if (item.InsideCargoBay != null && Vector3.Angle(along, hold.Pivot.forward) > 20f) {
          tilted = true;
          Assert.True(Vector3.Dot(along, hold.Pivot.up) > 0f && Mathf.Abs(Vector3.Dot(along, hold.Pivot.right)) < 0.05f);
        }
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

  // The 4x4 in the hold can't be driven out in flight; dropped over the island, it lands under its
  // parachute, which packs, and drives away.
  [Fact]
  public void AnAirdroppedVehicleLandsAndCanBeDriven() {
    BuyInPerson();
    Fly("Approach 36", 0.2f, Menu.VehicleItems[0].Button, Menu.VehicleLocInTransport, Custom(FFParamType.Item4x4Parachute));
    Mission m = SceneWorld.FreeFlightMission;
    VehiclePhysics vehicle = m.Controllables[1].GetComponent<VehiclePhysics>();
    Parachute parachute = vehicle.GetComponent<Parachute>();
    OpenFlatDoor();
    Assert.True(Until(() => m.Controllables[0].transform.position.z > -5500f, 40f));  // over the island
    Sub("Aircraft/UI/InPerson");
    Seconds(0.5f);
    TurnTo(vehicle.transform.position);
    Pedal(1f, 0.8f);
    TurnTo(vehicle.transform.position);
    Sub("Person/UI/Interact/Button1");
    Seconds(0.2f);
    Assert.Equal("CAN'T LEAVE THE CARGO BAY NOW", Warning);
    Sub("Person/UI/Interact/Button2");
    Seconds(3f);
    Assert.Equal(Parachute.ParachuteState.Open, parachute.State);
    Assert.True(Until(() => parachute.State != Parachute.ParachuteState.Open, 150f));
    Assert.Equal(SceneWorld.TarmacHeight, vehicle.transform.position.y, 1);
    Mode(2);
    Pedal(1f, 2f);
    Assert.True(vehicle.FwdAndBackSpeed > 5f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
