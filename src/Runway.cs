using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A runway of an airport: its paths for the two directions (MainDir, and BackDir when it can be
/// used both ways), whose first segment is the runway itself, the approaches that lead into them,
/// and its edge lights. The transform lies on the runway's middle, looking along MainDir.
/// </summary>
public class Runway : MonoBehaviour
{
	/// <summary>
	/// Where an aircraft joins a direction's approach: the first segment of the chain of
	/// segments that leads into the runway, its start point (world space) and direction.
	/// </summary>
	public class Approach
	{
		/// <summary>
		/// The approach can't be joined from closer than this in front of its start, nor when
		/// flying against it.
		/// </summary>
		public const float MinJoinDist = 1500f;

		public PathSegment Segment { get; private set; }
		public Vector3 Location { get { return Segment.PointStart.Position; } }
		public Vector3 Direction { get { return Segment.PointStart.Forward; } }

		public Approach(PathSegment segment)
		{
			Segment = segment;
		}

		/// <summary>
		/// True when an aircraft at pos flying along dir can turn onto the approach: it is behind
		/// the approach's start, or far enough from it, or already flies its way.
		/// </summary>
		public bool IsValidApproachFor(Vector3 pos, Vector3 dir)
		{
			Vector3 toPos = Useful.GetPlanarVector(pos - Location, false);
			Vector3 appDir = Useful.GetPlanarVector(Direction, true);
			if (Vector3.Dot(toPos, appDir) <= 0f)
				return true;
			if (toPos.magnitude >= MinJoinDist)
				return true;
			return Vector3.Dot(Useful.GetPlanarVector(dir, true), appDir) > 0.7f;
		}
	}

	public Path MainDir;
	public Path BackDir;
	public string MainName;
	public string BackName;
	[Space(5f)]
	public float Length;							// [m] 0: measured along MainDir's straight start
	public float Width = 45f;						// [m]
	[Space(5f)]
	public float LightsSpacing = 60f;				// [m] between two edge lights
	public float LightsSize = 1.5f;
	public Color LightsColor = Color.white;
	public Color LightsEndColor = Color.red;

	private const float StraightAngle = 3f;		// [deg] segments this close in direction make one run

	private readonly List<Approach> approaches = new List<Approach>();
	private bool initialized;

	public IEnumerable<Approach> Approaches
	{
		get
		{
			OneTimeInit();
			return approaches;
		}
	}

	/// <summary>
	/// Edge lights on both sides, one every LightsSpacing, ends included.
	/// </summary>
	public int NumTotalLights
	{
		get
		{
			if (LightsSpacing <= 0f || Length <= 0f)
				return 0;
			return 2 * (Mathf.FloorToInt(Length / LightsSpacing) + 1);
		}
	}


	/// <summary>
	/// Registers the paths with the paths manager, takes the length and finds the approaches.
	/// </summary>
	public void OneTimeInit()
	{
		if (initialized)
			return;
		initialized = true;

		if (Useful.UsePathsManager != null)
		{
			Useful.UsePathsManager.RegisterUnregisterPrefabPath(MainDir, true);
			Useful.UsePathsManager.RegisterUnregisterPrefabPath(BackDir, true);
		}

		if (Length <= 0f)
			Length = MeasureLength(MainDir);

		AddApproaches(MainDir);
		AddApproaches(BackDir);
	}


	public void TurnLightsOn(WorldContainer world)
	{
		OneTimeInit();
		int perSide = NumTotalLights / 2;
		if (perSide <= 0 || world == null)
			return;

		// from the runway's start along it, or centred on the transform without a path
		Vector3 origin;
		Vector3 fwd;
		PathSegment runwaySeg = FirstSegment(MainDir);
		if (runwaySeg != null)
		{
			origin = runwaySeg.PointStart.Position;
			fwd = Useful.GetPlanarVector(runwaySeg.MidDirection, true);
		}
		else
		{
			fwd = Useful.GetPlanarVector(transform.forward, true);
			origin = transform.position - fwd * (0.5f * (perSide - 1) * LightsSpacing);
		}
		Vector3 right = Useful.RotateVectorInPlane90(fwd, 1f) * (Width * 0.5f);
		for (int i = 0; i < perSide; i++)
		{
			Vector3 along = origin + fwd * (i * LightsSpacing);
			bool isEnd = i == 0 || i == perSide - 1;
			Color c = isEnd ? LightsEndColor : LightsColor;
			world.AddSignalLight(along - right - world.Origin, LightsSize, c, c);
			world.AddSignalLight(along + right - world.Origin, LightsSize, c, c);
		}
	}


	/// <summary>
	/// The length of the straight run from the path's first point: its segments one after the
	/// other while they keep the first one's direction.
	/// </summary>
	private static float MeasureLength(Path path)
	{
		PathSegment seg = FirstSegment(path);
		if (seg == null)
			return 0f;

		Vector3 dir = Useful.GetPlanarVector(seg.MidDirection, true);
		float length = 0f;
		for (int guard = 0; seg != null && guard < 100; guard++)
		{
			length += seg.TotalLength;
			PathSegment next = seg.PointEnd.FindSegmentOut(dir);
			if (next == null || Vector3.Angle(Useful.GetPlanarVector(next.MidDirection, true), dir) > StraightAngle)
				break;
			seg = next;
		}
		return length;
	}


	private static PathSegment FirstSegment(Path path)
	{
		if (path == null || path.FirstPoint == null || path.FirstPoint.SegmentsOut == null || path.FirstPoint.SegmentsOut.Length == 0)
			return null;
		return path.FirstPoint.SegmentsOut[0];
	}


	/// <summary>
	/// Each other segment that arrives where the runway segment ends is followed back to the
	/// start of its chain: that is an approach.
	/// </summary>
	private void AddApproaches(Path path)
	{
		PathSegment runwaySeg = FirstSegment(path);
		if (runwaySeg == null || runwaySeg.PointEnd.SegmentsIn == null)
			return;

		foreach (PathSegment seg in runwaySeg.PointEnd.SegmentsIn)
		{
			if (seg == null || seg == runwaySeg)
				continue;
			PathSegment first = seg;
			int guard = 0;
			while (first.PointStart.SegmentsIn != null && first.PointStart.SegmentsIn.Length > 0 && guard++ < 1000)
				first = first.PointStart.SegmentsIn[0];
			approaches.Add(new Approach(first));
		}
	}
}
