using System.Linq;
using UnityEngine;
using Xunit;

// The autopilot panel and the AI pilot flying free flight's cargo aircraft
// (the autopilot item is on by default), from the free-flight menu's start.
public class AutopilotTests : SceneTest {
  const string UI = "Scene/Panel/Sub/AutoPilot/UI/";

  static AircraftAIInput Ai { get { return SceneWorld.FreeFlightMission.CrtControllable.GetComponent<AircraftAIInput>(); } }

  // FLY from above the start of runway 36's approach, then the autopilot mode and its panel in the
  // controls drawer.
  static AircraftAIInput Autopilot() {
    Fly("Approach 36", 0.5f);
    Click("Scene/Panel/Sub/Aircraft/UI/Drawer/Cargo/Modes/Bttns/AutoPilot");
    Click("Scene/Panel/Sub/Ctrls/Toggle", 0.1f);
    Click("Scene/Panel/Sub/Ctrls/Content/AutoPilot", 0.1f);
    return Ai;
  }

  static float Flat(Vector3 v) {
    return new Vector2(v.x, v.z).magnitude;
  }

  // 5% of the screen's height up on speed (5 steps of 10 km/h), 3% on altitude (3 steps of
  // 100 m), 5% across on heading (10 steps of 5°); the aircraft gets there and holds.
  [Fact]
  public void DraggedTargetsAreReachedAndHeld() {
    AircraftAIInput ai = Autopilot();
    AircraftPhysics phys = ai.Aircraft;
    Assert.True(ai.Active && ai.AutoPilotMode);
    Assert.Equal("390", Text(UI + "Speed/Value"));
    Program.Drag(Program.Find(UI + "Speed"), new Vector2(0f, Screen.height * 0.05f));
    Seconds(0.1f);
    Program.Drag(Program.Find(UI + "Alt"), new Vector2(0f, Screen.height * 0.03f));
    Seconds(0.1f);
    Program.Drag(Program.Find(UI + "Heading"), new Vector2(Screen.height * 0.05f, 0f));
    Assert.Equal(new[] { "440", "km/h", "1000", "m", "50", "NE" },
      new[] { Text(UI + "Speed/Value"), Text(UI + "Speed/Unit"), Text(UI + "Alt/Value"), Text(UI + "Alt/Unit"), Text(UI + "Heading/Value"), Text(UI + "Heading/Cardinal") });
    Assert.Equal(440f / 3.6f, ai.APSpeed, 3);
    Assert.Equal(1000f + ai.APOffsetAltitude, ai.APAltitude, 3);
    Assert.Equal(50f, ai.APHeading, 3);
    // Drags short of a step leave the altitude where it is.
    for (int i = 0; i < 40; i++)
      Program.Drag(Program.Find(UI + "Alt"), new Vector2(0f, 1f));
    Assert.Equal("1000", Text(UI + "Alt/Value"));
    Assert.Equal(1000f + ai.APOffsetAltitude, ai.APAltitude, 3);
    Seconds(40f);
    for (int i = 0; i < 3; i++) {
      Assert.InRange(phys.ForwardSpeed, ai.APSpeed - 1f, ai.APSpeed + 1f);
      Assert.InRange(phys.Altitude, ai.APAltitude - 5f, ai.APAltitude + 5f);
      Assert.InRange(Mathf.DeltaAngle(50f, phys.Heading), -2f, 2f);
      Seconds(5f);
    }
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Loiter circles about the place where it was asked, stabilize then holds the heading
  // of the moment and the altitude.
  [Fact]
  public void LoiterCirclesTheSpotAndStabilizeFliesOnStraight() {
    AircraftAIInput ai = Autopilot();
    Vector3 spot = ai.transform.position;
    Click(UI + "Loiter");
    Assert.True(ai.IsLoiterPath);
    float farthest = 0f, nearestAfterLeaving = float.MaxValue;
    for (int i = 0; i < 24; i++) {
      Seconds(5f);
      float d = Flat(ai.transform.position - spot);
      farthest = Mathf.Max(farthest, d);
      if (farthest > 1000f)
        nearestAfterLeaving = Mathf.Min(nearestAfterLeaving, d);
      Assert.InRange(ai.transform.position.y - spot.y, -60f, 60f);
    }
    Assert.InRange(farthest, 1000f, 2500f);
    Assert.True(nearestAfterLeaving < 600f, "came back to " + nearestAfterLeaving);
    Assert.True(ai.IsLoiterPath);

    Click(UI + "Stabilize");
    float heading = ai.APHeading;
    Assert.False(ai.IsLoiterPath);
    Assert.Equal(Mathf.Round(ai.Aircraft.Heading), Mathf.Round(heading));
    Seconds(20f);
    Assert.InRange(Mathf.DeltaAngle(heading, ai.Aircraft.Heading), -2f, 2f);
    Assert.InRange(ai.Aircraft.Altitude, ai.APAltitude - 10f, ai.APAltitude + 10f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // LAND NEAR from above the start of 36's approach, flying along it: the approach is
  // behind, so the path turns back to join it; the aircraft touches down on the runway and stops.
  [Fact]
  public void LandNearJoinsTheApproachTouchesDownAndStops() {
    AircraftAIInput ai = Autopilot();
    AircraftPhysics phys = ai.Aircraft;
    Runway rw = SceneWorld.Airport.Runways[0];
    Click(UI + "LandNear");
    Assert.True(ai.IsLandingPath);
    Path path = TransitPath(ai);
    Assert.Equal(Approaches(rw.MainDir)[0].Location, path.LastSegment.PointEnd.Position);
    Assert.Equal(rw.MainDir.PathId, path.LastSegment.FindParam(PathSegment.ParamKind.ChangePath).IntValue());
    float touchdown = float.NaN;
    for (int i = 0; i < 130 && !ai.ReachedFullStop; i++) {
      Seconds(2f);
      Vector3 local = rw.transform.InverseTransformPoint(phys.transform.position);
      if (float.IsNaN(touchdown) && phys.IsGrounded)
        touchdown = local.z;
      Assert.True(phys.IsAirborne || Mathf.Abs(local.x) < rw.Width * 0.5f && Mathf.Abs(local.z) < 1210f, "off the runway at " + local);
    }
    Assert.True(ai.ReachedFullStop);
    Assert.InRange(touchdown, -900f, 0f);
    Assert.True(phys.IsGrounded && phys.GearDown);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // On 36, the panel's testing key (Utilitary) hands the aircraft to the AI pilot, whose route
  // starts on 36's take-off path: it rolls, lifts off past take-off speed, raises the gear once
  // clear and climbs out along the runway's line.
  [Fact]
  public void AITakesOffFromTheRunwayAndClimbsOut() {
    Fly("36", 0.5f);
    AircraftAIInput ai = Ai;
    AircraftPhysics phys = ai.Aircraft;
    Input.SimulateButtonDown("Utilitary");
    Seconds(12f);
    Assert.True(ai.Active && phys.IsGrounded && phys.GearDown);
    Assert.InRange(phys.ForwardSpeed, 40f, phys.TakeOffSpeed);
    Seconds(30f);
    Transform rw = SceneWorld.Airport.Runways[0].transform;
    Vector3 at = rw.InverseTransformPoint(ai.transform.position);
    Assert.False(phys.GearDown);
    Assert.True(phys.ForwardSpeed > phys.TakeOffSpeed && at.y > 200f && at.z > 1500f && Mathf.Abs(at.x) < 30f, at.ToString());
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // With AUTO RETURN and the 4x4 at the airport, the player leaves the aircraft flying
  // over 36's approach for the 4x4, 9 km away: the AI takes the aircraft and joins the approach
  // nearest the 4x4, in line with the runway.
  [Fact]
  public void AutoReturnTakesTheLeftAircraftToTheNearestApproach() {
    AircraftAIInput ai = FlyWithAutoReturn("Approach 36");
    Controllable aircraft = ai.GetComponent<Controllable>();
    Assert.False(ai.Active);
    Seconds(2f);
    Assert.False(ai.Active);
    Program.Click(Program.Find("Scene/Panel/Sub/Modes/Toggle"));
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/Panel/Sub/Modes/Content/Mode2"));
    Assert.NotSame(aircraft, SceneWorld.FreeFlightMission.CrtControllable);
    Seconds(0.1f);
    Assert.Equal(ControlStatus.ExternalInput, aircraft.State);
    Assert.True(ai.Active && ai.AutoPilotMode && ai.IsLandingPath);
    Runway rw = SceneWorld.Airport.Runways[0];
    Assert.Equal(Approaches(rw.MainDir)[0].Location, TransitPath(ai).LastSegment.PointEnd.Position);
    for (int i = 0; i < 45 && ai.IsLandingPath; i++)
      Seconds(2f);
    Assert.False(ai.IsLandingPath);
    Assert.InRange(rw.transform.InverseTransformPoint(ai.transform.position).x, -30f, 30f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // AUTO RETURN and the 4x4 at the airport chosen, FLY from the location without the autopilot.
  static AircraftAIInput FlyWithAutoReturn(string location) {
    Fly(location, 0.5f, Menu.VehicleItems[0].Button, Menu.AircraftItems[0].Button, Custom(FFParamType.ItemAutoReturn));
    return Ai;
  }

  // The 4x4 at the north airport, the aircraft left turning across that airport's one approach just
  // past its start: no approach there can be joined, so the AI flies on, on a path of its own.
  [Fact]
  public void AutoReturnWithNoApproachToJoinFliesOn() {
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport");
    Click("Scene/UI/MessageBox/UnlockButtons/Unlock");
    foreach (Component choice in new Component[] { Menu.VehicleItems[0].Button, Menu.AircraftItems[0].Button, Custom(FFParamType.ItemAutoReturn) })
      Program.Click(choice.gameObject);
    Click("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport/Expand/Approach 36");
    Click("Scene/UI/MainMenu/FreeFlight/Fly", 0.1f);
    AircraftAIInput ai = Ai;
    Input.SetAxis("Roll", 1f);
    Seconds(1.2f);
    Input.SetAxis("Roll", 0f);
    Input.SetAxis("Pitch", 1f);
    Seconds(8f);
    Runway.Approach app = SceneWorld.LockedAirport.Runways[0].Approaches.Single();
    Assert.False(app.IsValidApproachFor(ai.transform.position, ai.Aircraft.Velocity));
    Program.Click(Program.Find("Scene/Panel/Sub/Modes/Toggle"));
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/Panel/Sub/Modes/Content/Mode2"));
    Input.SetAxis("Pitch", 0f);
    Seconds(5f);
    Assert.True(ai.Active && ai.AutoPilotMode && !ai.IsLandingPath);
    Assert.NotNull(TransitPath(ai));
    Assert.True(ai.Aircraft.IsAirborne);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Turned off on its stand, the aircraft left for the 4x4 driven 200 m away goes to the AI pilot,
  // which has no path from there and holds it on its stand.
  [Fact]
  public void AutoReturnHoldsTheAircraftLeftOnItsStand() {
    AircraftAIInput ai = FlyWithAutoReturn("Turned OFF");
    Vector3 stand = ai.transform.position;
    Program.Click(Program.Find("Scene/Panel/Sub/Modes/Toggle"));
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/Panel/Sub/Modes/Content/Mode2"));
    Input.SetAxis("Pitch", 1f);
    Seconds(15f);
    Assert.True(ai.Active && ai.AutoPilotMode);
    Seconds(15f);
    Assert.InRange((ai.transform.position - stand).magnitude, 0f, 1f);
  }

  // The route from the pause menu: SET ROUTE pauses, ROUTE <runway> places the landing checkpoint
  // at that runway direction's end, RESUME, then FOLLOW ROUTE.
  static Checkpoint SetRoute(string runway) {
    Click(UI + "SetRoute");
    Program.Click(Program.Find("Scene/UI/PauseMenu/Route" + runway));
    Program.Click(Program.Find("Scene/UI/PauseMenu/Resume"));
    Seconds(0.1f);
    return SceneWorld.FreeFlightMission.FirstCrtCheckpoint;
  }

  static Path TransitPath(AircraftAIInput ai) {
    return Useful.UsePathsManager.FindPath(8000 + ai.MissionObjectUniqueId);
  }

  static Runway.Approach[] Approaches(Path dir) {
    return SceneWorld.Airport.Runways[0].Approaches.Where(a => a.Segment.PathParent == dir).ToArray();
  }

  // The route to runway 18 (set in place of one to 36; 18's approach starts 18 km north) is
  // flown towards that approach.
  [Fact]
  public void RouteSetFromThePauseMenuIsFollowed() {
    AircraftAIInput ai = Autopilot();
    SetRoute("36");
    Checkpoint cp = SetRoute("18");
    Assert.Equal(1, SceneWorld.FreeFlightMission.NumCheckpoints);
    Runway rw = SceneWorld.Airport.Runways[0];
    Assert.Equal(Checkpoint.CheckType.Landing, cp.TypeCheckpoint);
    Assert.Equal(rw.transform.TransformPoint(0f, 0f, -1200f), cp.Position);
    Assert.Equal(0f, Vector3.Angle(-rw.transform.forward, cp.transform.forward), 2);
    Click(UI + "FollowRoute");
    Assert.True(ai.IsCheckpointPath);
    Runway.Approach app = Approaches(rw.BackDir)[0];
    Path path = TransitPath(ai);
    Assert.Equal(app.Location, path.LastSegment.PointEnd.Position);
    Assert.Equal(rw.BackDir.PathId, path.LastSegment.FindParam(PathSegment.ParamKind.ChangePath).IntValue());
    float before = (app.Location - ai.transform.position).magnitude;
    Seconds(40f);
    Assert.True(ai.IsCheckpointPath);
    Assert.InRange((app.Location - ai.transform.position).magnitude, 0f, before - 2000f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The approach search: two approaches into 36, the straight-in 3000 m ahead of where the
  // aircraft will be in 4 s (flying along it, behind its start) and the offset one 2600 m away at
  // 90°. The straight-in wins: 3000 m against 2600 m and the turn.
  [Fact]
  public void LandingRouteTakesTheAlignedApproachOverACloserOneNeedingATurn() {
    AircraftAIInput ai = Autopilot();
    SetRoute("36");
    Runway rw = SceneWorld.Airport.Runways[0];
    Runway.Approach[] apps = Approaches(rw.MainDir);
    Vector3 ahead = rw.transform.TransformPoint(0f, 300f, -12000f);
    Assert.Equal(3000f, (apps[0].Location - ahead).magnitude, 1);
    Assert.Equal(2600f, (apps[1].Location - ahead).magnitude, 1);
    Assert.Equal(90f, Vector3.Angle(apps[1].Location - ahead, apps[1].Direction), 1);
    Rigidbody body = ai.GetComponent<Rigidbody>();
    body.velocity = rw.transform.forward * ai.Aircraft.Velo;
    ai.transform.position = ahead - body.velocity * 4f;
    Click(UI + "FollowRoute");
    Assert.Equal(apps[0].Location, TransitPath(ai).LastSegment.PointEnd.Position);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
