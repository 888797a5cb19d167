using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// On foot and driving, in free flight with IN PERSON bought: the person beside the aircraft or in
// its hold, the parachute, looking at vehicles and cargo, driving from the panel, AI vehicles on a
// route.
public class OnFootTests : SceneTest, IDisposable {
  static MenuFreeFlight Menu => SceneFreeFlight.Menu;
  static Mission M => SceneWorld.FreeFlightMission;
  static PersonPhysics P => M.GetComponentsOfMissionObjects<PersonPhysics>().FirstOrDefault();
  static Transform Aircraft => M.Controllables[0].transform;
  static VehiclePhysics Vehicle => M.GetComponentsOfMissionObjects<VehiclePhysics>().First();
  static Vector3 InHold => Aircraft.InverseTransformPoint(P.Position);
  const float Ground = SceneWorld.TarmacHeight - ScenePrefabs.StandHeight + PersonPhysics.HumanRadius;

  // Each test ends without an exception in the engine's scripts.
  void IDisposable.Dispose() {
    Useful.UseTouchControls = false;
    int exceptions = EngineLoop.ExceptionCount;
    Dispose();
    Assert.Equal(0, exceptions);
  }

  static GameObject Ui(string path) => Program.Find("Scene/Panel/Sub").transform.Find(path).gameObject;
  static void Click(string path) { Program.Click(Ui(path)); }
  static string Text(string path) => Ui(path).GetComponent<UILabel>().text;
  static string Warning => Program.Find("Scene/Panel/Warnings/Label").GetComponent<UILabel>().text;
  static GameObject Custom(FFParamType type) => Menu.CustomItems.First(c => c.ItemType == type).Button.gameObject;

  // IN PERSON bought with wings earned (as a won mission adds them), then the choices; FLY.
  static void Fly(string location, params GameObject[] choices) {
    Seconds(0.1f);
    SceneMenus.MissionsMng.AddW(500, false);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    Program.Click(Custom(FFParamType.ItemInPerson));
    Program.Click(Program.Find("Scene/UI/MessageBox/UnlockButtons/Unlock"));
    foreach (GameObject choice in choices)
      Program.Click(choice);
    Program.Click(Menu.LocationsTable.transform.Find("MainAirport/Expand/" + location).gameObject);
    Program.Click(Menu.transform.Find("Fly").gameObject);
    Seconds(0.5f);
  }

  static void InPerson() {
    Click("Aircraft/UI/InPerson");
    Seconds(0.5f);
    Assert.Same(P.GetComponent<PersonUserInput>(), M.CrtControllable);
  }

  static void Press(string joystick, float dx, float dy) {
    Ui(joystick).SendMessage("OnPress", true);
    Ui(joystick).SendMessage("OnDrag", new Vector2(dx, dy));
  }

  static void Hold(string joystick, float dx, float dy, float s) {
    Press(joystick, dx, dy);
    Seconds(s);
    Ui(joystick).SendMessage("OnPress", false);
    Seconds(0.1f);
  }

  static void Axis(string axis, float value, float s) {
    Input.SetAxis(axis, value);
    Seconds(s);
    Input.SetAxis(axis, 0f);
    Seconds(0.2f);
  }

  // The rotate joystick turns the person by up to 170 degrees, over its radius (60).
  static void TurnTo(Vector3 target) {
    Hold("Person/UI/Rotate", Vector3.SignedAngle(P.transform.forward, Useful.GetPlanarVector(target - P.Position), Vector3.up) / 170f * 60f, 0f, 0.5f);
  }

  static void WalkTo(Transform target, float dist) {
    TurnTo(target.position);
    Input.SetAxis("Pitch", 1f);
    for (int i = 0; i < 400 && (target.position - P.Position).magnitude > dist; i++)
      Seconds(0.1f);
    Axis("Pitch", 0f, 0.3f);
    TurnTo(target.position);
  }

  // On the ground the person starts beside the aircraft; then round behind it and up the lowered
  // ramp into the hold.
  [Fact]
  public void InPersonStartsBesideTheAircraftWalksStrafesTurnsJumpsAndBoardsUpTheRamp() {
    Fly("36");
    InPerson();
    Vector3 at = InHold;
    Assert.True((M.FreeFlightPersonPosGround - at).magnitude < 0.05f && !P.IsOnProxyCollider);
    Assert.Equal(Ground, P.Position.y, 1);
    Axis("Pitch", 1f, 1f);
    Assert.InRange(InHold.z - at.z, 4.5f, 6.5f);
    Axis("Roll", 1f, 0.4f);
    Assert.InRange(InHold.x - at.x, 0.8f, 1.9f);
    Click("Person/UI/Jump");
    Seconds(0.3f);
    Assert.True(P.Position.y > Ground + 1f);
    Seconds(1f);
    Assert.Equal(Ground, P.Position.y, 1);
    float yaw = P.transform.eulerAngles.y;
    Hold("Person/UI/Rotate", 30f, 0f, 0.5f);
    Assert.Equal(85f, Mathf.DeltaAngle(yaw, P.transform.eulerAngles.y), 0);
    Transform behind = Scene.Child(Aircraft, "Behind").transform;
    behind.localPosition = new Vector3(0f, 0f, -17f);
    WalkTo(behind, 1f);
    behind.localPosition = Vector3.zero;
    WalkTo(behind, 4f);
    Assert.True(P.IsOnProxyCollider && InHold.z > -6f);
    Assert.Equal(0.5f + PersonPhysics.HumanRadius, InHold.y, 1);
  }

  // After a taxi, IN PERSON on the ground leaves the aircraft where it stands now.
  [Fact]
  public void InPersonAfterATaxiLeavesTheAircraftWhereItStands() {
    Fly("36");
    Vector3 start = Aircraft.position;
    Input.SetAxis("Throttle", 1f);
    Seconds(3f);
    Input.SetAxis("Throttle", -1f);
    Input.SetAxis("Brakes", 1f);
    Seconds(15f);
    Assert.True((Aircraft.position - start).magnitude > 30f);
    InPerson();
    Assert.True((M.FreeFlightPersonPosGround - InHold).magnitude < 0.05f);
  }

  [Fact]
  public void JumpingInFlightTheParachuteOpensPastItsFallSpeedSteersAndLands() {
    Fly("Approach 36");
    while (Aircraft.position.z < -5800f)  // over the island
      Seconds(1f);
    InPerson();
    Assert.False(Ui("Person/UI/Parachute").activeSelf);
    Input.SetAxis("Pitch", -1f);
    for (int i = 0; i < 100 && InHold.z > -14f; i++)
      Seconds(0.1f);
    Axis("Pitch", 0f, 1.5f);
    Assert.True(Ui("Person/UI/Parachute").activeSelf && !Ui("Person/UI/Jump").activeSelf);
    while (P.Position.y > 60f)
      Seconds(0.5f);
    Click("Person/UI/Parachute");
    Seconds(3f);
    PersonUserInput input = P.GetComponent<PersonUserInput>();
    Assert.True(input.InParachuteMode && -P.Velocity.y > 4f && -P.Velocity.y < 6f);
    float yaw = P.transform.eulerAngles.y;
    Vector3 right = P.transform.right;
    Axis("Roll", 1f, 1.5f);
    Assert.True(Vector3.Dot(P.Velocity, right) > 1f);
    Hold("Person/UI/Rotate", 30f, 0f, 1f);
    Assert.True(Mathf.DeltaAngle(yaw, P.transform.eulerAngles.y) > 10f);
    for (int i = 0; i < 30 && input.InParachuteMode; i++)
      Seconds(0.5f);
    Assert.True(!input.InParachuteMode && Ui("Person/UI/Jump").activeSelf);
    Vector3 from = P.Position;
    Axis("Pitch", 1f, 1f);
    Assert.InRange((P.Position - from).magnitude, 4.5f, 6.5f);
    Assert.Equal(Ground, P.Position.y, 1);
  }

  [Fact]
  public void LookingAtAVehicleOffersDriveAndItIsLeftOnlyWhenStill() {
    Fly("Turned OFF", Menu.VehicleItems[0].Button.gameObject);
    InPerson();
    VehiclePhysics v = Vehicle;
    WalkTo(v.transform, 5f);
    Assert.Equal("4X4", Text("Person/UI/Interact/Title"));
    Assert.Equal("DRIVE", Text("Person/UI/Interact/Button1/Label"));
    Click("Person/UI/Interact/Button1");
    Seconds(0.2f);
    Assert.Same(v.GetComponent<VehicleUserInput>(), M.CrtControllable);
    Assert.False(Ui("Vehicle/UI/Transfer").activeSelf);
    Input.SetAxis("Pitch", 1f);
    Seconds(2f);
    Click("Vehicle/UI/InPerson");
    Input.SetAxis("Pitch", 0f);
    Seconds(0.2f);
    Assert.Equal("CAN'T LEAVE THE VEHICLE HERE", Warning);
    Assert.Same(v.GetComponent<VehicleUserInput>(), M.CrtControllable);
    Seconds(4f);
    Click("Vehicle/UI/InPerson");
    Seconds(0.5f);
    Assert.Same(P.GetComponent<PersonUserInput>(), M.CrtControllable);
    Assert.True((P.Position - v.transform.Find("ExitLeft").position).magnitude < 0.3f);
  }

  [Fact]
  public void DrivingFromThePanelSteersThrottlesBrakesReversesAndLights() {
    Fly("Turned OFF", Menu.VehicleItems[1].Button.gameObject);
    InPerson();
    VehiclePhysics v = Vehicle;
    WalkTo(v.transform, 6f);
    Useful.UseTouchControls = true;
    Click("Person/UI/Interact/Button1");
    Seconds(0.2f);
    Assert.True(Ui("Vehicle/UI/Transfer").activeSelf);  // the flatbed has a bay
    Vector3 start = v.Position;
    float yaw = v.transform.eulerAngles.y;
    Press("Vehicle/UI/Throttle", 0f, 100f);
    Seconds(3f);
    Assert.True(v.FwdAndBackSpeed > 5f);
    Press("Vehicle/UI/Steer", 50f, 0f);
    Seconds(1f);
    Assert.True(v.CrtSteerAngle > 5f && Mathf.DeltaAngle(yaw, v.transform.eulerAngles.y) > 5f);
    Assert.True(Mathf.DeltaAngle(0f, Ui("Vehicle/UI/Wheel").transform.localEulerAngles.z) < -10f);
    Ui("Vehicle/UI/Steer").SendMessage("OnPress", false);
    Ui("Vehicle/UI/Throttle").SendMessage("OnPress", false);
    Assert.True(Vector3.Dot(v.Position - start, v.transform.forward) > 5f);
    Click("Vehicle/UI/AutoBrakes");
    Assert.Equal(0, v.AutoBrakes);
    float speed = v.FwdAndBackSpeed;
    Seconds(0.5f);
    Assert.True(v.FwdAndBackSpeed > speed - 1f);  // rolls on, not held
    Ui("Vehicle/UI/Brakes").SendMessage("OnPress", true);
    Seconds(2f);
    Assert.True(Mathf.Abs(v.FwdAndBackSpeed) < 0.5f);
    Ui("Vehicle/UI/Brakes").SendMessage("OnPress", false);
    Click("Vehicle/UI/Reverse");
    Hold("Vehicle/UI/Throttle", 0f, 100f, 2f);
    Assert.True(v.Reverse && v.FwdAndBackSpeed < -1f);
    Click("Vehicle/UI/Lights");
    Assert.True(v.GetComponent<ObjectLights>().AnyOn);
    Click("Vehicle/UI/FreeLook");
    Assert.False(SceneWorld.Cams.AutoRotateAroundTarget);
  }

  [Fact]
  public void LookingAtCargoInFlightOffersAirdropAndDropsIt() {
    Fly("Approach 36", Menu.VehicleItems[0].Button.gameObject, Menu.VehicleLocInTransport.gameObject, Custom(FFParamType.Item4x4Parachute));
    Click("Aircraft/UI/Misc/Toggle");
    Click("Aircraft/UI/Misc/Content/Items/Item2");  // the flat door
    Seconds(3.5f);
    InPerson();
    VehiclePhysics v = Vehicle;
    WalkTo(v.transform, 4f);
    Assert.Equal("AIRDROP", Text("Person/UI/Interact/Button2/Label"));
    Click("Person/UI/Interact/Button1");
    Seconds(0.2f);
    Assert.Equal("CAN'T LEAVE THE CARGO BAY NOW", Warning);
    Click("Person/UI/Interact/Button2");
    Seconds(0.2f);
    Assert.True(v.GetComponent<CargoItem>().InDropOut);
    Seconds(5f);
    Assert.Null(v.GetComponent<CargoItem>().InsideCargoBay);
    Assert.True(v.Position.y < Aircraft.position.y - 10f);
  }

  // Of two items on the view's line, the nearer is selected, though the farther comes first.
  [Fact]
  public void TheNearestItemHitIsSelected() {
    Fly("36");
    InPerson();
    GameObject go = new GameObject("Crates");
    go.SetActive(false);
    go.transform.position = SceneWorld.Cams.transform.position;
    go.transform.rotation = SceneWorld.Cams.transform.rotation;
    PersonCargoInteract crates = go.AddComponent<PersonCargoInteract>();
    crates.Items = new[] { 6f, 3f }.Select(d => new PersonInteraction.InteractiveItem { Params = d > 5f ? "FAR" : "NEAR",
      ItemType = PersonInteraction.TypeItem.Cargo, Container = go.transform, Spheres = new[] { new Vector4(0f, 0f, d, 0.5f) } }).ToArray();
    go.SetActive(true);
    Seconds(0.5f);
    Assert.Equal("NEAR", Text("Person/UI/Interact/Title"));
  }

  // Without enough wings IN PERSON stays locked: no person, no button to switch to one.
  [Fact]
  public void InPersonStaysLockedWithoutEnoughWings() {
    Seconds(0.1f);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    Program.Click(Custom(FFParamType.ItemInPerson));
    Assert.Equal("LOCKED", SceneMenus.UI.MessageTitle.text);
    Assert.Contains("800 wings", SceneMenus.UI.MessageText.text);
    StartFreeFlight();
    Assert.Null(P);
    Assert.False(Ui("Aircraft/UI/InPerson").activeSelf);
  }

  class RouteEvents : MonoBehaviour {
    public List<string> Got = new List<string>();
    void OnLoaderStopWait() { Got.Add("stop"); }
    void OnLoaderArrived() { Got.Add("arrived"); }
  }

  // As a mission's module does: a path 40 m ahead of the vehicle then 40 m to its right, a route
  // that stops at the turn and arrives at the end.
  [Fact]
  public void AIVehicleFollowsItsRouteWaitsResumesAndTellsItsReceiver() {
    Fly("Turned OFF", Menu.VehicleItems[0].Button.gameObject);
    VehiclePhysics v = Vehicle;
    Transform t = v.transform;
    GameObject road = new GameObject("Road");
    road.SetActive(false);  // it wakes with its points
    Path path = road.AddComponent<Path>();
    path.PathId = 7000;
    Vector3[] at = { t.position, t.position + t.forward * 40f, t.position + t.forward * 40f + t.right * 40f };
    PathPoint[] points = new PathPoint[3];
    for (int i = 0; i < 3; i++, path.NextPointId++) {
      points[i] = PathPoint.Create(path, at[i], Quaternion.LookRotation(i < 2 ? t.forward : t.right), null);
      if (i > 0)
        points[i - 1].LinkToPoint(points[i], 0f, null);
    }
    path.FirstPoint = points[0];
    road.SetActive(true);
    Useful.UsePathsManager.RegisterUnregisterPrefabPath(path, true);
    RouteEvents events = new GameObject("Receiver").AddComponent<RouteEvents>();
    VehicleAIInput ai = v.GetComponent<VehicleAIInput>();
    ai.Route.Add(new ChasePoint.RoutePoint { PathId = path.PathId, PointId = 1, Message = "OnLoaderStopWait", StopAndWait = true });
    ai.Route.Add(new ChasePoint.RoutePoint { PathId = path.PathId, PointId = 2, Message = "OnLoaderArrived" });
    ai.SetRouteEventsReceiver(events.gameObject);
    ai.ResetRouteAndPath();
    for (int i = 0; i < 60 && events.Got.Count == 0; i++)
      Seconds(0.5f);
    Seconds(2f);
    Assert.Equal(new[] { "stop" }, events.Got);
    Assert.True((v.Position - at[1]).magnitude < 4f && v.Velo < 0.5f);
    ai.ResumeAfterWait();
    for (int i = 0; i < 60 && events.Got.Count == 1; i++)
      Seconds(0.5f);
    Seconds(3f);
    Assert.Equal(new[] { "stop", "arrived" }, events.Got);
    Assert.True((v.Position - at[2]).magnitude < 4f && v.Velo < 0.5f);
  }
}
