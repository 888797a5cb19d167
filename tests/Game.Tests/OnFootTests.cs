/*
 * Plays IN PERSON and driving in free flight, moving the person with input axes and with joysticks
 * held through commands, and reading positions in the aircraft's own frame. The properties look up
 * the free-flight mission's person, vehicle and first controllable afresh on every use, so they
 * follow whatever the mission now holds. Most tests buy IN PERSON, fly from a location, switch to
 * the person and then walk, jump, parachute or drive, checking distances, angles and which object
 * the mission controls. Dispose makes every test also fail if the engine counted an exception.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// On foot and driving, in free flight with IN PERSON bought: the person beside the aircraft or in
// its hold, the parachute, looking at vehicles and cargo, driving from the panel, AI vehicles on a
// route.
public class OnFootTests : SceneTest, IDisposable {
  static Mission M => SceneWorld.FreeFlightMission;
  /// <summary>
  /// FirstOrDefault gives null when the mission has no person, which the locked test asserts.
  /// </summary>
  static PersonPhysics P => M.GetComponentsOfMissionObjects<PersonPhysics>().FirstOrDefault();
  static Transform Aircraft => M.Controllables[0].transform;
  static VehiclePhysics Vehicle => M.GetComponentsOfMissionObjects<VehiclePhysics>().First();
  /// <summary>
  /// The person's position in the aircraft's local frame, so z runs along the aircraft and the
  /// hold's floor height is fixed.
  /// </summary>
  static Vector3 InHold => Aircraft.InverseTransformPoint(P.Position);
  /// <summary>
  /// The height of the person's centre when standing on the tarmac, one HumanRadius above the
  /// surface.
  /// </summary>
  const float Ground = SceneWorld.TarmacHeight - ScenePrefabs.StandHeight + PersonPhysics.HumanRadius;

  // Each test ends without an exception in the engine's scripts.
  void IDisposable.Dispose() {
    // The count is read first and asserted only after the scene's Dispose has run, so a failing
    // assert still tears the scene down.
    int exceptions = EngineLoop.ExceptionCount;
    Dispose();
    Assert.Equal(0, exceptions);
  }

  const string Sub = "Scene/Panel/Sub/";
  /// <summary>
  /// Transform.Find also finds inactive children, so activeSelf can be checked on hidden panel
  /// controls.
  /// </summary>
  static GameObject Ui(string path) => Program.Find("Scene/Panel/Sub").transform.Find(path).gameObject;

  static void InPerson() {
    Click(Sub + "Aircraft/UI/InPerson");
    Seconds(0.5f);
    Assert.Same(P.GetComponent<PersonUserInput>(), M.CrtControllable);
  }

  static void Press(string joystick, float dx, float dy) {
    // Invariant formatting keeps the decimal point in the offsets, whatever the current culture.
    Run(FormattableString.Invariant($"hold Scene/Panel/Sub/{joystick} {dx} {dy}"));
  }

  static void Release(string joystick) { Run("release Scene/Panel/Sub/" + joystick); }

  static void Hold(string joystick, float dx, float dy, float s) {
    Press(joystick, dx, dy);
    Seconds(s);
    Release(joystick);
    // The short waits after releasing let the person or vehicle settle before the callers measure.
    Seconds(0.1f);
  }

  static void Axis(string axis, float value, float s) {
    Input.SetAxis(axis, value);
    Seconds(s);
    Input.SetAxis(axis, 0f);
    Seconds(0.2f);
  }

  // The touch build walks by the move joystick, the other by the pitch axis.
  static void WalkTo(Transform target, float dist) {
    TurnTo(target.position);
    Run(Useful.UseTouchControls ? "hold Scene/Panel/Sub/Person/UI/Move 0 60" : "axis Pitch 1");
    // The walk is capped at 400 steps of 0.1 s, so an unreachable target ends after 40 s instead
    // of hanging.
    for (int i = 0; i < 400 && (target.position - P.Position).magnitude > dist; i++)
      Seconds(0.1f);
    Run(Useful.UseTouchControls ? "release Scene/Panel/Sub/Person/UI/Move" : "axis Pitch 0");
    Seconds(0.5f);
    TurnTo(target.position);
  }

  // On the ground the person starts beside the aircraft; then round behind it and up the lowered
  // ramp into the hold.
  [Fact]
  public void InPersonStartsBesideTheAircraftWalksStrafesTurnsJumpsAndBoardsUpTheRamp() {
    BuyInPerson();
    Fly("36", 0.5f);
    InPerson();
    Vector3 at = InHold;
    Assert.True((M.FreeFlightPersonPosGround - at).magnitude < 0.05f && !P.IsOnProxyCollider);
    Assert.Equal(Ground, P.Position.y, 1);
    // One second at full pitch walks 4.5 to 6.5 m forward, and 0.4 s of roll strafes 0.8 to 1.9 m
    // sideways.
    Axis("Pitch", 1f, 1f);
    Assert.InRange(InHold.z - at.z, 4.5f, 6.5f);
    Axis("Roll", 1f, 0.4f);
    Assert.InRange(InHold.x - at.x, 0.8f, 1.9f);
    Click(Sub + "Person/UI/Jump");
    Seconds(0.3f);
    Assert.True(P.Position.y > Ground + 1f);
    Seconds(1f);
    Assert.Equal(Ground, P.Position.y, 1);
    float yaw = P.transform.eulerAngles.y;
    Hold("Person/UI/Rotate", 30f, 0f, 0.5f);
    // Holding the rotate joystick 30 to the right for 0.5 s turns the person 85 degrees, to the
    // nearest degree.
    Assert.Equal(85f, Mathf.DeltaAngle(yaw, P.transform.eulerAngles.y), 0);
    Transform behind = Scene.Child(Aircraft, "Behind").transform;
    // The marker is first moved 17 m back from the aircraft so the walk rounds the tail, then
    // reset to the aircraft's origin so the second walk goes up the ramp.
    behind.localPosition = new Vector3(0f, 0f, -17f);
    WalkTo(behind, 1f);
    behind.localPosition = Vector3.zero;
    WalkTo(behind, 4f);
    Assert.True(P.IsOnProxyCollider && InHold.z > -6f);
    // In the hold the person stands on a proxy collider, its centre a radius above 0.5 in the
    // aircraft's frame.
    Assert.Equal(0.5f + PersonPhysics.HumanRadius, InHold.y, 1);
  }

  // After a taxi, IN PERSON on the ground leaves the aircraft where it stands now.
  [Fact]
  public void InPersonAfterATaxiLeavesTheAircraftWhereItStands() {
    BuyInPerson();
    Fly("36", 0.5f);
    Vector3 start = Aircraft.position;
    Input.SetAxis("Throttle", 1f);
    Seconds(3f);
    Input.SetAxis("Throttle", -1f);
    Input.SetAxis("Brakes", 1f);
    // Full throttle for 3 s, then reverse throttle with brakes for 15 s, leaves the aircraft over
    // 30 m from where it started.
    Seconds(15f);
    Assert.True((Aircraft.position - start).magnitude > 30f);
    InPerson();
    // The ground position is kept in the aircraft's frame, so it follows the aircraft to where it
    // stopped.
    Assert.True((M.FreeFlightPersonPosGround - InHold).magnitude < 0.05f);
  }

  [Fact]
  public void JumpingInFlightTheParachuteOpensPastItsFallSpeedSteersAndLands() {
    BuyInPerson();
    Fly("Approach 36", 0.5f);
    while (Aircraft.position.z < -5800f)  // over the island
      Seconds(1f);
    InPerson();
    Assert.False(Ui("Person/UI/Parachute").activeSelf);
    Input.SetAxis("Pitch", -1f);
    // Walking backwards until 14 m behind the aircraft's origin takes the person out through the
    // rear of the hold, capped at 10 s.
    for (int i = 0; i < 100 && InHold.z > -14f; i++)
      Seconds(0.1f);
    // With pitch at 0 this only zeroes the axis and waits 1.5 s while the person falls.
    Axis("Pitch", 0f, 1.5f);
    Assert.True(Ui("Person/UI/Parachute").activeSelf && !Ui("Person/UI/Jump").activeSelf);
    // The parachute is opened only below 60 m, waiting in 0.5 s steps.
    while (P.Position.y > 60f)
      Seconds(0.5f);
    Click(Sub + "Person/UI/Parachute");
    Seconds(3f);
    PersonUserInput input = P.GetComponent<PersonUserInput>();
    // Three seconds after opening, the fall is between 4 and 6 m/s.
    Assert.True(input.InParachuteMode && -P.Velocity.y > 4f && -P.Velocity.y < 6f);
    float yaw = P.transform.eulerAngles.y;
    Vector3 right = P.transform.right;
    Axis("Roll", 1f, 1.5f);
    Assert.True(Vector3.Dot(P.Velocity, right) > 1f);
    Hold("Person/UI/Rotate", 30f, 0f, 1f);
    Assert.True(Mathf.DeltaAngle(yaw, P.transform.eulerAngles.y) > 10f);
    // Landing is waited for for at most 15 s; then the jump control is back and walking covers the
    // same 4.5 to 6.5 m as on the tarmac.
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
    BuyInPerson();
    // The vehicle item passed to Fly selects the 4X4 for this location.
    Fly("Turned OFF", 0.5f, Menu.VehicleItems[0].Button);
    InPerson();
    VehiclePhysics v = Vehicle;
    WalkTo(v.transform, 5f);
    Assert.Equal("4X4", Text(Sub + "Person/UI/Interact/Title"));
    Assert.Equal("DRIVE", Text(Sub + "Person/UI/Interact/Button1/Label"));
    Click(Sub + "Person/UI/Interact/Button1");
    Seconds(0.2f);
    Assert.Same(v.GetComponent<VehicleUserInput>(), M.CrtControllable);
    // The 4X4 has no transfer control, unlike the flatbed in the next test.
    Assert.False(Ui("Vehicle/UI/Transfer").activeSelf);
    Input.SetAxis("Pitch", 1f);
    Seconds(2f);
    Click(Sub + "Vehicle/UI/InPerson");
    Input.SetAxis("Pitch", 0f);
    Seconds(0.2f);
    // After 2 s of throttle the vehicle is still moving, so leaving it is refused with this
    // warning and control stays with the vehicle.
    Assert.Equal("CAN'T LEAVE THE VEHICLE HERE", Warning);
    Assert.Same(v.GetComponent<VehicleUserInput>(), M.CrtControllable);
    Seconds(4f);
    Click(Sub + "Vehicle/UI/InPerson");
    Seconds(0.5f);
    Assert.Same(P.GetComponent<PersonUserInput>(), M.CrtControllable);
    // Once it has stood for 4 s, leaving succeeds and the person appears within 0.3 m of the
    // ExitLeft point.
    Assert.True((P.Position - v.transform.Find("ExitLeft").position).magnitude < 0.3f);
  }

  [Fact]
  public void DrivingFromThePanelSteersThrottlesBrakesReversesAndLights() {
    // Builds the touch controls, so the panel joysticks exist to drive with.
    Build(touch: true);
    BuyInPerson();
    Fly("Turned OFF", 0.5f, Menu.VehicleItems[1].Button);
    InPerson();
    VehiclePhysics v = Vehicle;
    WalkTo(v.transform, 6f);
    Click(Sub + "Person/UI/Interact/Button1");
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
    // Steering right turns the on-screen wheel by a negative z angle of more than 10 degrees.
    Assert.True(Mathf.DeltaAngle(0f, Ui("Vehicle/UI/Wheel").transform.localEulerAngles.z) < -10f);
    Release("Vehicle/UI/Steer");
    Release("Vehicle/UI/Throttle");
    Assert.True(Vector3.Dot(v.Position - start, v.transform.forward) > 5f);
    Click(Sub + "Vehicle/UI/AutoBrakes");
    // Clicking AutoBrakes sets it to 0, so the vehicle coasts on; after 0.5 s it has lost under 1
    // of its speed.
    Assert.Equal(0, v.AutoBrakes);
    float speed = v.FwdAndBackSpeed;
    Seconds(0.5f);
    Assert.True(v.FwdAndBackSpeed > speed - 1f);  // rolls on, not held
    Press("Vehicle/UI/Brakes", 0f, 0f);
    Seconds(2f);
    Assert.True(Mathf.Abs(v.FwdAndBackSpeed) < 0.5f);
    Release("Vehicle/UI/Brakes");
    Click(Sub + "Vehicle/UI/Reverse");
    Hold("Vehicle/UI/Throttle", 0f, 100f, 2f);
    // After Reverse, the same upward throttle drives the vehicle backwards, below -1.
    Assert.True(v.Reverse && v.FwdAndBackSpeed < -1f);
    Click(Sub + "Vehicle/UI/Lights");
    Assert.True(v.GetComponent<ObjectLights>().AnyOn);
    Click(Sub + "Vehicle/UI/FreeLook");
    Assert.False(SceneWorld.Cams.AutoRotateAroundTarget);
  }

  // Of two items on the view's line, the nearer is selected, though the farther comes first.
  [Fact]
  public void TheNearestItemHitIsSelected() {
    BuyInPerson();
    Fly("36", 0.5f);
    InPerson();
    GameObject go = new GameObject("Crates");
    // The object stays inactive while its component and items are set, and becomes active only
    // when both are ready.
    go.SetActive(false);
    go.transform.position = SceneWorld.Cams.transform.position;
    go.transform.rotation = SceneWorld.Cams.transform.rotation;
    PersonCargoInteract crates = go.AddComponent<PersonCargoInteract>();
    // Each item is a sphere of radius 0.5 straight ahead of the camera; the 6 m one is listed
    // first and named FAR, the 3 m one NEAR.
    crates.Items = new[] { 6f, 3f }.Select(d => new PersonInteraction.InteractiveItem { Params = d > 5f ? "FAR" : "NEAR",
      ItemType = PersonInteraction.TypeItem.Cargo, Container = go.transform, Spheres = new[] { new Vector4(0f, 0f, d, 0.5f) } }).ToArray();
    go.SetActive(true);
    Seconds(0.5f);
    Assert.Equal("NEAR", Text(Sub + "Person/UI/Interact/Title"));
  }

  // Without enough wings IN PERSON stays locked: no person, no button to switch to one.
  [Fact]
  public void InPersonStaysLockedWithoutEnoughWings() {
    // With no BuyInPerson the starting wings are short of the 800 price, so IN PERSON is refused
    // as LOCKED.
    Seconds(0.1f);
    Program.Click(Menu.AircraftItems[0].Button.gameObject);
    Program.Click(Custom(FFParamType.ItemInPerson).gameObject);
    Assert.Equal("LOCKED", SceneMenus.UI.MessageTitle.text);
    Assert.Contains("800 wings", SceneMenus.UI.MessageText.text);
    StartFreeFlight();
    Assert.Null(P);
    Assert.False(Ui("Aircraft/UI/InPerson").activeSelf);
  }

}
