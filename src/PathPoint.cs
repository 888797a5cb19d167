using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node of a path graph: a position and a looking direction, with the segments leaving it
/// (SegmentsOut) and arriving at it (SegmentsIn).
/// </summary>
public class PathPoint : PathItem
{
	public int PointId;
	public PathSegment[] SegmentsIn;
	public PathSegment[] SegmentsOut;
	[HideInInspector] public Path Parent;

	public override Path PathParent
	{
		get
		{
			if (Parent == null)
				Parent = GetComponentInParent<Path>();
			return Parent;
		}
	}

	protected override Color SelectedGizmoColor { get { return Color.yellow; } }
	protected override Color NormalGizmoColor { get { return Color.green; } }


	/// <summary>
	/// A new point of the path, under its transform, numbered with the path's NextPointId.
	/// </summary>
	public static PathPoint Create(Path path, Vector3 position, Quaternion rotation, PathsManager manager)
	{
		int id = path != null ? path.NextPointId : 0;
		GameObject go = new GameObject("Point" + id.ToString("000"));
		Transform t = go.transform;
		if (path != null)
			t.parent = path.transform;
		else if (manager != null)
			t.parent = manager.transform;
		t.position = position;
		t.rotation = rotation;

		PathPoint pp = go.AddComponent<PathPoint>();
		pp.PointId = id;
		pp.Parent = path;
		if (pp.SegmentsIn == null)
			pp.SegmentsIn = new PathSegment[0];
		if (pp.SegmentsOut == null)
			pp.SegmentsOut = new PathSegment[0];
		return pp;
	}


	/// <summary>
	/// A new segment from this point to other. endsLength: 0 for a straight segment, a positive
	/// length for its ends, negative to choose them from the turn between the points.
	/// </summary>
	public PathSegment LinkToPoint(PathPoint other, float endsLength, PathsManager manager)
	{
		Path path = PathParent;
		int id = path != null ? path.NextSegmentId : 0;
		GameObject go = new GameObject("Segment" + id.ToString("000"));
		Transform t = go.transform;
		if (path != null)
			t.parent = path.transform;
		else if (manager != null)
			t.parent = manager.transform;

		PathSegment seg = go.AddComponent<PathSegment>();
		seg.Init(this, other, endsLength, id, path);

		SegmentsOut = Append(SegmentsOut, seg);
		other.SegmentsIn = Append(other.SegmentsIn, seg);
		return seg;
	}


	/// <summary>
	/// A new segment from this point to other, curved (ends chosen from the turn) or straight.
	/// </summary>
	public PathSegment LinkToPoint(PathPoint other, bool curved, PathsManager manager)
	{
		return LinkToPoint(other, curved ? -1f : 0f, manager);
	}


	/// <summary>
	/// Adds this point's segments, in and out, that are not marked with operationMarker yet, and
	/// marks them.
	/// </summary>
	public void AddSegmentsToList(LinkedList<PathSegment> list, int operationMarker)
	{
		AddUnmarked(SegmentsOut, list, operationMarker);
		AddUnmarked(SegmentsIn, list, operationMarker);
	}


	/// <summary>
	/// The segment leaving this point that is closest to the direction dir (null without any).
	/// </summary>
	public PathSegment FindSegmentOut(Vector3 dir, Path.AgentType agentType = Path.AgentType.Any)
	{
		PathSegment best = null;
		float bestDot = float.MinValue;
		if (SegmentsOut == null)
			return null;
		foreach (PathSegment s in SegmentsOut)
		{
			if (s == null || !s.PrmsCanChoose(agentType))
				continue;
			float dot = Vector3.Dot(s.GetNormalDirection(0f), dir);
			if (dot > bestDot)
			{
				bestDot = dot;
				best = s;
			}
		}
		return best;
	}


	private static void AddUnmarked(PathSegment[] segments, LinkedList<PathSegment> list, int operationMarker)
	{
		if (segments == null)
			return;
		foreach (PathSegment s in segments)
		{
			if (s != null && s.OperationMarker != operationMarker)
			{
				s.OperationMarker = operationMarker;
				list.AddLast(s);
			}
		}
	}


	private static PathSegment[] Append(PathSegment[] array, PathSegment seg)
	{
		if (array == null)
			return new PathSegment[] { seg };
		PathSegment[] result = new PathSegment[array.Length + 1];
		Array.Copy(array, result, array.Length);
		result[array.Length] = seg;
		return result;
	}
}
