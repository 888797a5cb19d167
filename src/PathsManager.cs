using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the paths of the world by id (the scene's paths and those a mission registers) and makes
/// the paths the AI pilot flies: turn, spiral, go-to and orbit paths, built from GenPathGeom's
/// points. A generated path replaces any path with the same id.
/// </summary>
public class PathsManager : MonoBehaviour
{
	/// <summary>
	/// The slopes the AI can surely fly: a bit under GenPathGeom's maximum ones.
	/// </summary>
	public const float SafeMaxSlopeUp = GenPathGeom.MaxSlopeUp * 0.8f;
	public const float SafeMaxSlopeDown = GenPathGeom.MaxSlopeDown * 0.8f;

	[Space(5f)]
	public Path[] ScenePaths;
	[Space(5f)]
	public Transform GeneratedPathsParent;

	private const string TransitionExtension = "1000";

	private readonly Dictionary<int, Path> paths = new Dictionary<int, Path>();

	/// <summary>
	/// True while the game runs: the paths then keep their segments listed as they grow.
	/// </summary>
	public bool InGame { get; private set; }


	public static float ComputeDistToFlat(Vector3 startDir, float radius)
	{
		return GenPathGeom.ComputeDistToFlat(startDir, radius);
	}


	private void Awake()
	{
		Useful.UsePathsManager = this;
		InGame = true;
		if (GeneratedPathsParent == null)
			GeneratedPathsParent = transform;
	}


	private void Start()
	{
		if (ScenePaths == null)
			return;
		foreach (Path p in ScenePaths)
			RegisterUnregisterPrefabPath(p, true);
	}


	public Path FindPath(int pathId)
	{
		Path p;
		if (paths.TryGetValue(pathId, out p))
		{
			if (p != null)
				return p;
			paths.Remove(pathId);
		}
		return null;
	}


	/// <summary>
	/// Registers a path placed in the scene or by a mission under its PathId (paths without an id,
	/// below 0, are left out), or forgets it.
	/// </summary>
	public void RegisterUnregisterPrefabPath(Path path, bool register)
	{
		if (path == null || path.PathId < 0)
			return;

		if (register)
		{
			if (path.Manager == null)
				path.Manager = this;
			paths[path.PathId] = path;
		}
		else
		{
			Path known;
			if (paths.TryGetValue(path.PathId, out known) && known == path)
				paths.Remove(path.PathId);
		}
	}


	/// <summary>
	/// Forgets and destroys the path (when null, the one registered under pathId).
	/// </summary>
	public void DestroyAndRemovePath(Path path, int pathId)
	{
		if (path == null)
			path = FindPath(pathId);
		if (path == null)
		{
			paths.Remove(pathId);
			return;
		}

		Path known;
		if (paths.TryGetValue(path.PathId, out known) && known == path)
			paths.Remove(path.PathId);
		Destroy(path.gameObject);
	}


	/// <summary>
	/// From start along dir, a turn of radius r towards targetDir at the altitude altitudeWS (world
	/// y), after a straight run of distPrep; maxDist bounds the whole length (float.MaxValue: no
	/// bound).
	/// </summary>
	public Path GenerateTurnPath(int pathId, Vector3 start, Vector3 dir, float altitudeWS, Vector3 targetDir,
		float radius, float distPrep, float slopeCoef, float maxDist)
	{
		if (targetDir == Vector3.zero)
			targetDir = dir;
		ArrayR<GenPointGeom> pts = GenPathGeom.CreateTurnPath(start, dir, altitudeWS, targetDir, radius, distPrep, maxDist, slopeCoef);
		return BuildPath(pathId, pts, -1);
	}


	/// <summary>
	/// From start along dir, a spiral to the altitude altitudeWS on the side given by the sign of
	/// side (its size picks the shape, see GenPathGeom.CreateSpiralPath).
	/// </summary>
	public Path GenerateSpiralPath(int pathId, Vector3 start, Vector3 dir, float altitudeWS, float side,
		float radius, float distPrep, float slopeCoef)
	{
		ArrayR<GenPointGeom> pts = GenPathGeom.CreateSpiralPath(start, dir, altitudeWS, side, radius, distPrep, slopeCoef);
		return BuildPath(pathId, pts, -1);
	}


	/// <summary>
	/// From start along dir to end, arriving along endDir (zero: any direction). canTransition lets
	/// the path grow past its end (ExtendPath), so the agent flies on until it gets its next path.
	/// </summary>
	public Path GenerateGoToPath(int pathId, Vector3 start, Vector3 dir, Vector3 end, Vector3 endDir,
		float radius, float distPrep, float slopeCoef, bool canTransition)
	{
		ArrayR<GenPointGeom> pts = GenPathGeom.CreateGoToPath(start, dir, end, endDir, radius, distPrep, slopeCoef);
		Path path = BuildPath(pathId, pts, -1);
		// The agent may then fly on past the end while it is given its next path.
		if (canTransition)
			path.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ExtendPath, TransitionExtension), true);
		return path;
	}


	/// <summary>
	/// From pos along fwd into an orbit of radius radiusIn around center (reached from radiusOut),
	/// closed into a loop; speedLimit [km/h] limits the speed on it (0: no limit). The orbit keeps
	/// at least gndDistMin above the ground below center.
	/// </summary>
	public Path GenerateOrbitPathEx(int pathId, Vector3 pos, Vector3 fwd, Vector3 center, float radiusIn,
		float radiusOut, float gndDistMin, float speedLimit)
	{
		RaycastHit hit;
		if (Physics.Raycast(center + Vector3.up * 10000f, Vector3.down, out hit, 20000f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore)
			&& center.y < hit.point.y + gndDistMin)
			center.y = hit.point.y + gndDistMin;

		int indexLoopBack;
		ArrayR<GenPointGeom> pts = GenPathGeom.CreateOrbitEx(pos, fwd, center, radiusIn, radiusOut, out indexLoopBack);
		Path path = BuildPath(pathId, pts, indexLoopBack);
		if (speedLimit > 0f)
		{
			PathSegment.Param limit = new PathSegment.Param(PathSegment.ParamKind.SpeedLimit, speedLimit.ToString(System.Globalization.CultureInfo.InvariantCulture));
			path.ModifyAllSegmentsParam(limit, true);
			// the segment closing the loop is not in the path's list
			foreach (PathSegment s in path.LastSegment.PointEnd.SegmentsOut)
				s.AppendModifyParams(limit, true);
		}
		return path;
	}


	/// <summary>
	/// A new path of the points, each linked to the one before by a curved segment, and the last
	/// one back to the point loopBackIndex when that is 0 or more. Replaces the path of that id.
	/// </summary>
	private Path BuildPath(int pathId, ArrayR<GenPointGeom> pts, int loopBackIndex)
	{
		DestroyAndRemovePath(null, pathId);

		GameObject go = new GameObject("Path" + pathId);
		go.transform.parent = GeneratedPathsParent;
		Path path = go.AddComponent<Path>();
		path.PathId = pathId;
		path.Manager = this;

		PathPoint prev = null;
		PathPoint loopPoint = null;
		int count = pts.Count;
		for (int i = 0; i < count; i++)
		{
			GenPointGeom pg = pts[i];
			Vector3 dir = pg.V;
			if (dir.sqrMagnitude < 1e-8f)
				dir = (prev != null) ? pg.P - prev.Position : Vector3.forward;
			prev = path.AddPoint(pg.P, dir, prev, true);
			if (i == loopBackIndex)
				loopPoint = prev;
		}

		// a single point makes no path: give it a straight segment ahead
		if (count == 1)
		{
			Vector3 dir = Useful.GetPlanarVector(prev.Forward);
			if (dir == Vector3.zero)
				dir = Vector3.forward;
			path.AddPoint(prev.Position + dir * GenPathGeom.MinDist, dir, prev, false);
		}
		else if (loopPoint != null && loopPoint != prev)
		{
			PathSegment seg = prev.LinkToPoint(loopPoint, true, this);
			seg.gameObject.SetActive(true);
			++path.NextSegmentId;
		}

		paths[pathId] = path;
		return path;
	}
}
