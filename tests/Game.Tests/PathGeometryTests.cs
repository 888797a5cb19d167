using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The paths the AI pilot flies, made by the scene's PathsManager from GenPathGeom's points,
// and a Path's own search and growth.
public class PathGeometryTests : SceneTest {
  const int Id = 8000;
  const float R = 400f;
  static readonly Vector3 Start = new Vector3(0f, 500f, 0f);

  static PathsManager Paths { get { return Useful.UsePathsManager; } }

  // The points in order, along the first way out of each, until the path ends or loops.
  static List<PathPoint> Points(Path path) {
    List<PathPoint> pts = new List<PathPoint>();
    for (PathPoint p = path.FirstPoint; p != null && !pts.Contains(p); p = p.SegmentsOut.Length > 0 ? p.SegmentsOut[0].PointEnd : null)
      pts.Add(p);
    return pts;
  }

  static PathPoint End(Path path) {
    List<PathPoint> pts = Points(path);
    return pts[pts.Count - 1];
  }

  static void AssertDir(Vector3 expected, Vector3 actual) {
    Assert.True(Vector3.Angle(expected, actual) < 1f, expected + " != " + actual);
  }

  // Adds each segment's heading change (degrees, + to the right) to turns; asserts none turns
  // tighter than radius and, sampled every 5 m, none climbs or descends steeper than paths may.
  // Returns the steepest climb (x) and descent (y).
  static Vector2 Within(Path path, float radius, List<float> turns = null) {
    Vector2 steepest = Vector2.zero;
    foreach (PathPoint p in Points(path)) {
      foreach (PathSegment s in p.SegmentsOut) {
        Vector3 a = s.GetPositionAtDist(0f);
        for (float d = 5f; d < s.TotalLength + 5f; d += 5f) {
          Vector3 b = s.GetPositionAtDist(Mathf.Min(d, s.TotalLength)), v = b - a;
          float h = new Vector2(v.x, v.z).magnitude;
          if (h > 1f)
            steepest = new Vector2(Mathf.Max(steepest.x, v.y / h), Mathf.Max(steepest.y, -v.y / h));
          a = b;
        }
        Vector3 chord = Useful.GetPlanarVector(s.PointEnd.Position - s.PointStart.Position, false);
        float turn = Vector3.SignedAngle(s.PointStart.Forward, s.PointEnd.Forward, Vector3.up);
        Assert.True(chord.magnitude >= radius * 0.98f * Mathf.Abs(turn) * Mathf.Deg2Rad, "turn tighter than " + radius + " at " + s.name);
        if (turns != null && Mathf.Abs(turn) > 0.5f)
          turns.Add(turn);
      }
    }
    Assert.InRange(steepest.x, 0f, GenPathGeom.MaxSlopeUp + 0.005f);
    Assert.InRange(steepest.y, 0f, GenPathGeom.MaxSlopeDown + 0.005f);
    return steepest;
  }

  [Fact]
  public void GoToPathArrivesAtTheEndAlongTheEndDirectionAndMayFlyOn() {
    Vector3 end = new Vector3(3000f, 300f, 2000f);
    Path path = Paths.GenerateGoToPath(Id, Start, Vector3.forward, end, Vector3.left, R, 150f, 1f, true);
    Assert.Equal(end, End(path).Position);
    AssertDir(Vector3.left, End(path).Forward);
    Within(path, R);
    Assert.True(path.LastSegment.PrmsExtendableDist() > 0f);
  }

  [Fact]
  public void SpiralPathCirclesItsSideUpToTheAltitudeBackOverTheStart() {
    List<float> turns = new List<float>();
    Path path = Paths.GenerateSpiralPath(Id, Start, Vector3.forward, 1500f, 1f, R, 150f, 1f);
    Assert.Equal(new Vector3(0f, 1500f, 0f), End(path).Position);
    AssertDir(Vector3.forward, End(path).Forward);
    Within(path, R, turns);
    Assert.All(turns, t => Assert.True(t > 0f));
  }

  [Fact]
  public void OrbitPathClosesItsLoopWithItsSpeedLimitAllRound() {
    Path path = Paths.GenerateOrbitPathEx(Id, Start, Vector3.forward, new Vector3(2000f, 500f, 1000f), 500f, 900f, 100f, 200f);
    List<PathPoint> pts = Points(path);
    Assert.Equal(GenPathGeom.NumDivs, pts.Count - pts.IndexOf(End(path).SegmentsOut[0].PointEnd));
    Assert.All(pts, p => Assert.Equal(200f / 3.6f, p.SegmentsOut[0].PrmsSpeedLimit(), 2));
  }

  [Fact]
  public void PathFindsTheClosestSegmentProjectionAndExtendsItself() {
    Path path = Paths.GenerateGoToPath(Id, Start, Vector3.forward, new Vector3(0f, 500f, 3000f), Vector3.zero, R, 150f, 1f, true);
    PathSegment second = path.FirstPoint.SegmentsOut[0].PointEnd.SegmentsOut[0];
    Vector3 beside = second.GetPosition(0.5f) + new Vector3(30f, 0f, 0f);
    SegProj sp = path.FindClosestSegmentProjection(beside, Path.AgentType.Aircraft);
    Assert.Same(second, sp.Segment);
    Assert.True(sp.IsInside);
    Assert.Equal(30f, sp.HDist, 2);
    Assert.Equal(0.5f, sp.RelativeLoc, 2);
    second.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.NoStart, ""), true);
    Assert.NotSame(second, path.FindClosestSegmentProjection(beside, Path.AgentType.Aircraft, true).Segment);

    PathSegment last = path.LastSegment;
    float grow = last.PrmsExtendableDist();
    Assert.True(path.TryExtendPath(last));
    Assert.NotSame(last, path.LastSegment);
    Assert.Equal(last.PointEnd.Position + Vector3.forward * grow, path.LastSegment.PointEnd.Position);
    Assert.Equal(grow, path.LastSegment.PrmsExtendableDist());
    Assert.False(path.TryExtendPath(second));

    // a new path of the same id takes the old one's place
    Path next = Paths.GenerateTurnPath(Id, Start, Vector3.forward, 500f, Vector3.left, R, 150f, 1f, float.MaxValue);
    EngineLoop.RunFrame();
    Assert.True(path == null);
    Assert.Same(next, Paths.FindPath(Id));
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The turn goes to the side of the target heading, and round by the left when it is right behind.
  [Theory]
  [InlineData(1f, 0f, 90f)]
  [InlineData(-1f, 0f, -90f)]
  [InlineData(0f, -1f, -180f)]
  public void TurnPathTurnsTowardTheTargetHeading(float x, float z, float degrees) {
    List<float> turns = new List<float>();
    Path path = Paths.GenerateTurnPath(Id, Start, Vector3.forward, 500f, new Vector3(x, 0f, z), R, 150f, 1f, float.MaxValue);
    Within(path, R, turns);
    Assert.All(turns, t => Assert.Equal(Mathf.Sign(degrees), Mathf.Sign(t)));
    Assert.Equal(degrees, turns.Sum(), 0);
  }

  // Targets behind, or ahead with only one turn circle behind the end, and one with no end heading
  // (then the path flies straight at it).
  [Theory]
  [InlineData(0f, -3000f, 0f, -1f)]
  [InlineData(0f, -3000f, 0f, 1f)]
  [InlineData(0f, 3000f, 1f, 0f)]
  [InlineData(100f, -2000f, 0f, 0f)]
  public void GoToPathReachesTargetsAnywhereOnTheirHeading(float x, float z, float dx, float dz) {
    Vector3 end = new Vector3(x, 500f, z), endDir = new Vector3(dx, 0f, dz);
    Path path = Paths.GenerateGoToPath(Id, Start, Vector3.forward, end, endDir, R, 150f, 1f, false);
    PathPoint last = End(path);
    Assert.Equal(end, last.Position);
    AssertDir(endDir != Vector3.zero ? endDir : end - last.SegmentsIn[0].PointStart.Position, last.Forward);
    Within(path, R);
  }

  // As for a checkpoint, the AI asks for no more height than the safe slope gives over the distance:
  // the path then gets there by the end, turning, climbing or descending as steeply as it may.
  [Theory]
  [InlineData(true)]
  [InlineData(false)]
  public void ClimbAndDescentKeepToTheirOwnSlopes(bool up) {
    float dist = 2000f * Mathf.Sqrt(2f);
    float dy = up ? dist * PathsManager.SafeMaxSlopeUp : -dist * PathsManager.SafeMaxSlopeDown;
    Vector3 end = Start + new Vector3(2000f, dy, 2000f);
    Path path = Paths.GenerateGoToPath(Id, Start, Vector3.forward, end, Vector3.zero, R, 150f, 1f, false);
    Assert.Equal(end, End(path).Position);
    Vector2 steepest = Within(path, R);
    Assert.Equal(up ? GenPathGeom.MaxSlopeUp : 0f, steepest.x, 2);
    Assert.Equal(up ? 0f : GenPathGeom.MaxSlopeDown, steepest.y, 2);
  }

  // A centre ahead on the left is first reached on a wide right turn of the outer radius; a centre
  // below the ground distance is lifted to it. The orbit itself circles left at the inner radius.
  [Theory]
  [InlineData(-2000f, 600f, 600f)]
  [InlineData(2000f, 100f, SceneWorld.TarmacHeight + 300f)]
  public void OrbitKeepsItsRadiiAndGroundDistance(float x, float y, float orbitY) {
    Vector3 center = new Vector3(x, y, 1000f);
    List<float> turns = new List<float>();
    Path path = Paths.GenerateOrbitPathEx(Id, Start, Vector3.forward, center, 500f, 900f, 300f, 0f);
    Within(path, 0f, turns);
    PathSegment first = path.FirstSegment;
    Assert.Equal(x < 0f ? 900f : 500f, Vector3.Distance(first.PointStart.Position, first.PointEnd.Position) / (2f * Mathf.Sin(10f * Mathf.Deg2Rad)), 0);
    Assert.Equal(x < 0f, turns[0] > 0f);
    List<PathPoint> pts = Points(path);
    int loop = pts.IndexOf(End(path).SegmentsOut[0].PointEnd);
    for (int i = loop; i < pts.Count; i++)
      Assert.Equal(500f, Vector3.Distance(pts[i].Position, new Vector3(x, orbitY, 1000f)), 0);
    Assert.Equal(-360f, turns.Skip(turns.Count - GenPathGeom.NumDivs).Sum(), 0);
  }
}
