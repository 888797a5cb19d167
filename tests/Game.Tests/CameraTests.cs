using System.Linq;
using UnityEngine;
using Xunit;

// Cameras, gunship aiming and the game panels' modes, from the main menu through the panels.
public class CameraTests : SceneTest {
  const string Sub = "Scene/Panel/Sub/";
  static FollowCams Cams { get { return SceneWorld.Cams; } }
  static PanelGame Panel { get { return Useful.UseGamePanel; } }
  static Mission Mission { get { return SceneWorld.FreeFlightMission; } }

  static bool Active(string path) {
    return GameObject.Find(path) != null;
  }

  // From the main menu: the gunship bought with the starting wings and chosen, the 4x4 at the
  // airport, then FLY (the aircraft starts in flight on the approach, northwards).
  static void FlyGunshipWith4x4() {
    Seconds(0.1f);
    Program.Click(Menu.AircraftItems[1].Button.gameObject);
    Click("Scene/UI/MessageBox/UnlockButtons/Unlock", 0.1f);
    Program.Click(Menu.AircraftItems[1].Button.gameObject);
    Program.Click(Menu.VehicleItems[0].Button.gameObject);
    Program.Click(Menu.VehicleLocAtAirport.gameObject);
    StartFreeFlight();
  }

  // The label names the view, whose pivot belongs to the object, and the camera is at its place.
  static void AssertView(string name, Component followed) {
    Assert.Equal(name, Panel.CamLabel.text);
    Assert.Equal(name, Cams.CrtCamString);
    Assert.True(Cams.CrtCamPivot.transform.IsChildOf(followed.transform));
    Assert.True((Cams.transform.position - Cams.CrtCamPivot.GetPositionWithDistHeight()).magnitude < 0.5f);
  }

  // The settings' order: NOT USED moved up to slot 4, FORWARD FLOATING moved down past it, then
  // COCKPIT CLOSE CAPTAIN before COCKPIT CAPTAIN: ATTACK PRIMARY A, CLOSE CAPTAIN, CAPTAIN are used.
  [Fact]
  public void CamerasFollowTheControlledAndStepInTheSettingsOrder() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/Settings", 0.1f);
    foreach (string move in new[] { "8/Up", "7/Up", "6/Up", "5/Up", "1/Down", "2/Down", "3/Down", "1/Down" })
      Click("Scene/UI/Settings/CamFlavours/Cam" + move, 0.1f);
    Assert.Equal("COCKPIT CLOSE CAPTAIN", Text("Scene/UI/Settings/CamFlavours/Cam1/Label"));
    Click("Scene/UI/Settings/Close", 0.1f);
    SceneMenus.MissionsMng.AddW(500, false);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    Program.Click(Menu.CustomItems[Menu.CustomItems.Length - 1].Button.gameObject);
    Click("Scene/UI/MessageBox/UnlockButtons/Unlock", 0.1f);
    Program.Click(Menu.VehicleItems[0].Button.gameObject);
    Program.Click(Menu.VehicleLocAtAirport.gameObject);
    StartFreeFlight();

    // The stored ATTACK PRIMARY A isn't on the cargo aircraft: the first used flavour it has.
    Controllable aircraft = Mission.Controllables[0], car = Mission.Controllables[1];
    AssertView("COCKPIT CLOSE CAPTAIN", aircraft);
    Click(Sub + "Cams/Next", 0.1f);
    AssertView("COCKPIT CAPTAIN", aircraft);
    Seconds(1f);
    AssertView("COCKPIT CAPTAIN", aircraft);
    Run("key Camera");
    Seconds(0.1f);
    AssertView("COCKPIT CLOSE CAPTAIN", aircraft);

    // The vehicle has no CLOSE CAPTAIN: its CAPTAIN; its floating view, not used, is skipped.
    Click(Sub + "Modes/Toggle", 0.1f);
    Click(Sub + "Modes/Content/Mode2", 0.1f);
    AssertView("COCKPIT CAPTAIN", car);
    Click(Sub + "Cams/Next", 0.1f);
    Seconds(1f);
    AssertView("COCKPIT CAPTAIN", car);
    Click(Sub + "Modes/Content/Mode3", 0.1f);
    AssertView("IN PERSON", Mission.Controllables[2]);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The main panel's GUNSHIP sub-mode: the side view aims at the sea left of the gunship, and holds
  // that point while the gunship orbits it. The touch build's zoom joystick reaches the aim.
  [Fact]
  public void GunshipAimsZoomsFiresAndOrbitsTheTarget() {
    Build(touch: true);
    FlyGunshipWith4x4();
    Transform gunship = Mission.CrtControllable.transform;
    GunshipFireCtrl fire = gunship.GetComponent<GunshipFireCtrl>();
    Transform aim = fire.AimPoint.transform;
    Click(Sub + "Modes/Toggle", 0.1f);
    Click(Sub + "Modes/Content/SubMode1", 0.1f);
    AssertView("GUNSHIP AIM", gunship);
    Assert.Equal(40f, Cams.MainCamera.fieldOfView, 1);
    Assert.Equal(Useful.UseOriginY, aim.position.y, 1);
    Assert.InRange(gunship.position.x - aim.position.x, 500f, 900f);
    Transform marker = Panel.MarkDisplay.transform.Find("AimMarker(Clone)");
    Assert.True(marker.gameObject.activeSelf);
    Assert.True(marker.localPosition.magnitude < 20f, marker.localPosition.ToString());

    // A drag down of twice the screen's height would lower the view 80 degrees: it stops at its
    // limit (then the view keeps the aim point as the gunship flies on).
    float dist = (aim.position - gunship.position).magnitude;
    Program.Drag(Program.Find(Sub + "Pan"), new Vector2(0f, -2f * Screen.height));
    Seconds(1f);
    Assert.InRange(fire.NextElevationNormalized, 0f, 0.05f);
    Assert.True((aim.position - gunship.position).magnitude < dist - 100f);

    Program.Drag(Program.Find(Sub + "Aim/UI/Weapons/Zoom"), new Vector2(0f, 50f));
    Seconds(1f);
    Assert.Equal(0.5f, fire.NextZoomLevel, 3);
    Assert.InRange(Cams.MainCamera.fieldOfView, 40f / 3f, 40f / 2f);

    Click(Sub + "Aim/UI/Weapons/Fire1", 0.1f);
    Click(Sub + "Aim/UI/Weapons/Fire2", 0.1f);
    Assert.Equal("39", Text(Sub + "Aim/UI/Weapons/Fire1/Ammo"));
    Assert.Equal("199", Text(Sub + "Aim/UI/Weapons/Fire2/Ammo"));

    // A tap on the panning area brings the default view back. Orbit: over 20 s the gunship goes a
    // quarter round the target at the orbit's radii, the view holding the target.
    Click(Sub + "Pan", 0.1f);
    Seconds(1f);
    Assert.InRange(gunship.position.x - aim.position.x, 500f, 900f);
    Click(Sub + "Aim/UI/SwitchAim", 0.1f);
    Click(Sub + "Aim/UI/Orbit/Orbit", 0.1f);
    Assert.True(fire.IsInOrbit);
    Vector3 target = aim.position, from = gunship.position - target;
    Seconds(20f);
    Vector3 to = gunship.position - target;
    Assert.InRange(new Vector2(to.x, to.z).magnitude, fire.OrbitParams.InnerRadius * 0.9f, fire.OrbitParams.OuterRadius);
    Assert.True(Vector3.Angle(new Vector3(from.x, 0f, from.z), new Vector3(to.x, 0f, to.z)) > 90f);
    Assert.True((aim.position - target).magnitude < 50f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // LINE in the gunship's sub-mode flies straight on: its height, heading and speed kept.
  [Fact]
  public void GunshipLineFliesStraightOn() {
    FlyGunshipWith4x4();
    AircraftPhysics gunship = Mission.CrtControllable.GetComponent<AircraftPhysics>();
    Vector3 from = gunship.Position, velocity = gunship.Velocity;
    Click(Sub + "Modes/Toggle", 0.1f);
    Click(Sub + "Modes/Content/SubMode1", 0.1f);
    Click(Sub + "Aim/UI/SwitchAim", 0.1f);
    Click(Sub + "Aim/UI/Orbit/Linear", 0.1f);
    Seconds(20f);
    Assert.InRange(gunship.Position.y - from.y, -10f, 10f);
    Assert.True(Vector3.Angle(velocity, gunship.Velocity) < 2f && gunship.Velocity.magnitude > velocity.magnitude - 2f);
  }

  // A drag to the right on the panning area turns the view to the right; a tap brings it back.
  [Fact]
  public void PanningTurnsTheViewTheDragsWay() {
    StartFreeFlight();
    Click(Sub + "Cams/Next", 0.1f);
    Transform pivot = Cams.CrtCamPivot.transform;
    Program.Drag(Program.Find(Sub + "Pan"), new Vector2(Screen.height * 0.5f, 0f));
    Seconds(0.1f);
    Assert.True(Vector3.SignedAngle(pivot.forward, Cams.transform.forward, pivot.up) > 10f);
    Click(Sub + "Pan", 0.1f);
    Assert.Equal(0f, Vector3.Angle(pivot.forward, Cams.transform.forward), 1);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The modes drawer lists the mission's controllables (the gunship, with its GUNSHIP sub-mode, and
  // the 4x4); its buttons switch what is driven and how. Drawers and control groups open and close.
  [Fact]
  public void ModeButtonsSwitchControllablesAndSubModes() {
    FlyGunshipWith4x4();
    Controllable gunship = Mission.Controllables[0], car = Mission.Controllables[1];
    string modes = Sub + "Modes/Content/";
    Assert.False(Active(modes));
    Click(Sub + "Modes/Toggle", 0.1f);
    Assert.Equal("Gunship", Text(modes + "Mode1/Label"));
    Assert.Equal("Vehicle4x4", Text(modes + "Mode2/Label"));
    Assert.Equal("GUNSHIP", Text(modes + "SubMode1/Label"));
    Assert.False(Active(modes + "Mode3") || Active(modes + "SubMode2"));

    Click(modes + "Mode2", 0.1f);
    Assert.Equal(ControlStatus.Active, car.State);
    Assert.Equal(ControlStatus.NoUserInput, gunship.State);
    Assert.Equal(PanelGame.UIMechanism.VehicleDrive, Panel.CrtUIMechanism);
    Assert.True(Active(Sub + "Vehicle/UI") && !Active(Sub + "Flight") && !Active(modes + "SubMode1"));
    Click(modes + "Mode1", 0.1f);
    Assert.Equal(ControlStatus.Active, gunship.State);
    Assert.True(Active(Sub + "Flight") && !Active(Sub + "Vehicle/UI") && Active(modes + "SubMode1"));
    Click(modes + "SubMode1", 0.1f);
    Assert.Equal(ControlStatus.ExternalInput, gunship.State);
    Assert.Equal(PanelGame.UIMechanism.AircraftAimWeapons, Panel.CrtUIMechanism);
    Assert.True(Active(Sub + "Aim/UI") && !Active(Sub + "Flight"));
    Click(modes + "Mode1", 0.1f);
    Assert.Equal(PanelGame.UIMechanism.AircraftPilot, Panel.CrtUIMechanism);
    Assert.False(Active(Sub + "Aim/UI"));

    // The drawer's back shadow reaches from its origin to the far edge of the last shelf's button, a
    // border beyond each (the shelves deploy along -x).
    MultiDrawerShelves d = Program.Find(Sub + "Aircraft/UI/Drawer").GetComponent<MultiDrawerShelves>();
    float far = -d.transform.InverseTransformPoint(d.Shelves.Last(s => s.IsActive).Trans.position).x + 2f * d.DrawerBttnHalfDim;
    Transform shadow = d.BackShadow;
    Assert.True(shadow.gameObject.activeSelf);
    Assert.Equal(-far - d.BackShadowBorder, shadow.localPosition.x - shadow.localScale.x * 0.5f, 3);
    Assert.Equal(d.BackShadowBorder, shadow.localPosition.x + shadow.localScale.x * 0.5f, 3);

    string shelf = Sub + "Aircraft/UI/Drawer/Modes/Bttns/";
    Click(shelf + "AutoPilot", 0.1f);
    Assert.Equal(PanelGame.UIMechanism.AircraftAutoPilot, Panel.CrtUIMechanism);
    Assert.Equal(ControlStatus.ExternalInput, gunship.State);
    Click(shelf + "Pilot", 0.1f);
    Assert.Equal(PanelGame.UIMechanism.AircraftPilot, Panel.CrtUIMechanism);
    Assert.Equal(ControlStatus.Active, gunship.State);

    Click(Sub + "Modes/Toggle", 0.1f);
    Seconds(0.5f);
    Assert.False(Active(modes));
    Assert.True(Active(Sub + "Modes/Toggle"));

    // The screens and the autopilot share a place: opening one closes the other, and its button.
    string groups = Sub + "Ctrls/Content/", screens = Sub + "Aircraft/UI/Info/Screens";
    Click(Sub + "Ctrls/Toggle", 0.1f);
    Assert.True(Active(screens) && !Active(Sub + "AutoPilot"));
    Click(groups + "AutoPilot", 0.1f);
    Assert.True(Active(Sub + "AutoPilot") && !Active(screens));
    Click(groups + "Screens", 0.1f);
    Assert.True(Active(screens) && !Active(Sub + "AutoPilot"));
    Click(groups + "Screens", 0.1f);
    Assert.False(Active(screens));
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The gunship scene (the start's `gunship`) gives UIManager the gunship panel: its warnings display
  // shows the gunship's warnings; its switch goes between flying and aiming, where the mouse wheel
  // zooms in a step, by frame time (not to the full limit at once); flying, the forward gun fires.
  [Fact]
  public void GunshipSceneShowsWarningsAimsZoomsAndFiresTheForwardGun() {
    Build(gunship: true);
    FlyGunshipWith4x4();
    Assert.Same(ScenePanels.GunshipPanel, Panel);
    string warning = "Scene/GunshipPanel/Warnings/Label";
    Run("key G");
    Seconds(0.5f);
    Assert.Equal("GEAR RETRACTING", Text(warning));

    Click("Scene/GunshipPanel/Sub/SwitchModes", 0.1f);
    Assert.Equal("GUNSHIP AIM", Panel.CamLabel.text);
    Assert.True(Active("Scene/GunshipPanel/Sub/Aim/UI"));
    Run("axis Mouse ScrollWheel 0.25", "frames 1", "axis Mouse ScrollWheel 0", "frames 50");
    Assert.InRange(Cams.MainCamera.fieldOfView, 20f, 30f);
    Click("Scene/GunshipPanel/Sub/SwitchModes", 0.1f);
    Assert.Equal(PanelGame.UIMechanism.AircraftPilot, Panel.CrtUIMechanism);
    Assert.False(Active("Scene/GunshipPanel/Sub/Aim/UI"));
    Run("click Scene/GunshipPanel/Sub/SwitchFwdGun", "click Scene/GunshipPanel/Sub/FwdGun/Fire", "frames 1");
    Assert.Equal("1499", Text("Scene/GunshipPanel/Sub/FwdGun/Ammo"));
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
