using System;
using UnityEngine;

/// <summary>
/// A location on a path segment: the projection of a point (ApproxDeviation and HDist: how far the
/// point is from it, RelativeLoc: where along the segment, 0 at its start and 1 at its end), or
/// a destination kept by the AI (Location given by the caller, in whatever space it uses, with
/// DataBool and Data1 as its own data). a &gt; b when a is farther from its point than b.
/// </summary>
public class SegProj
{
	/// <summary>
	/// Where Path.FindClosestSegmentProjection looks from a segment: back through the segments
	/// coming into its start, forward through those leaving its end, or both; Siblings also tries
	/// the other segments leaving the same start point.
	/// </summary>
	[Flags]
	public enum SearchDir
	{
		BackOnly = 1,
		ForwardOnly = 2,
		BackFirst = 4,
		ForwardFirst = 8,
		Siblings = 16
	}

	/// <summary>
	/// Deviations closer than this count as equal; then a location inside its segment wins.
	/// </summary>
	public const float EqualDeviation = 0.001f;

	public PathSegment Segment { get; private set; }
	public Vector3 Location { get; private set; }
	public bool DataBool { get; set; }
	public float Data1 { get; set; }

	/// <summary>
	/// Distance from the projected point to Location.
	/// </summary>
	public float ApproxDeviation { get; private set; }
	/// <summary>
	/// Horizontal distance from the projected point to Location.
	/// </summary>
	public float HDist { get; private set; }
	public float RelativeLoc { get; private set; }
	public bool IsInside { get { return RelativeLoc >= 0f && RelativeLoc <= 1f; } }


	public SegProj(PathSegment segment, Vector3 location, bool dataBool, float data1 = 0f)
	{
		Segment = segment;
		Location = location;
		DataBool = dataBool;
		Data1 = data1;
		RelativeLoc = 0f;
	}


	public SegProj(PathSegment segment, Vector3 location, Vector3 fromPoint, float relLoc)
	{
		Segment = segment;
		Location = location;
		RelativeLoc = relLoc;
		Vector3 diff = fromPoint - location;
		ApproxDeviation = diff.magnitude;
		diff.y = 0f;
		HDist = diff.magnitude;
	}


	/// <summary>
	/// True when a is farther from its point than b (a null one is the farthest).
	/// </summary>
	public static bool operator >(SegProj a, SegProj b)
	{
		if ((object)b == null)
			return false;
		if ((object)a == null)
			return true;

		float diff = a.ApproxDeviation - b.ApproxDeviation;
		if (diff > EqualDeviation)
			return true;
		if (diff < -EqualDeviation)
			return false;
		return !a.IsInside && b.IsInside;
	}


	public static bool operator <(SegProj a, SegProj b)
	{
		return b > a;
	}
}
