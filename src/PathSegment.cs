using System;
using UnityEngine;

/// <summary>
/// A directed link from PointStart to PointEnd. Its shape is three straight pieces: a start piece
/// of StartLength along the start point's heading, a middle chord, and an end piece of EndLength
/// arriving along the end point's heading (both ends 0: a straight line); the end pieces climb at
/// the segment's grade. The segment's transform sits in the middle of the chord, looking along it.
/// Locations on a segment are relative: 0 at PointStart, 1 at PointEnd, outside that range beyond
/// the ends.
/// Params tell the agents what to do on it (see ParamKind).
/// </summary>
public class PathSegment : PathItem
{
	public enum ParamKind
	{
		ResumePath = 0,			// reaching it sends OnResumePath to the agent
		NoCollisionCheck,		// the agents don't check for collisions along it
		ExtendPath,				// the path grows by Value meters when the agent nears its end
		ReachedCheckpoint,		// reaching it sends OnReachedCheckpoint
		ChangePath,				// reaching its end moves the agent onto the path whose id is Value
		Runway,					// a runway: take-off and landing
		SpeedLimit,				// Value: the speed limit on it [km/h]
		StartTakeOff,			// the take-off starts past the relative location Value (0 if empty)
		StartLanding,			// reaching it sends OnStartLanding
		RemovePath,				// reaching it sends OnRemovePath
		ForwardReverse,			// reaching it sends OnForwardReverse(int Value): 1 forward, -1 reverse
		AgentOnly,				// only the agent types listed in Value may choose it
		NoStart,				// no agent starts on it
		Message					// reaching it sends the message Value to the agent
	}

	[Serializable]
	public class Param
	{
		public ParamKind Kind;
		public string Value;

		public Param()
		{
			Value = string.Empty;
		}

		public Param(ParamKind kind, string value)
		{
			Kind = kind;
			Value = value ?? string.Empty;
		}

		public float FloatValue(float defaultVal = 0f)
		{
			return string.IsNullOrEmpty(Value) ? defaultVal : Useful.TryParseFloat(Value, defaultVal);
		}

		public int IntValue(int defaultVal = 0)
		{
			return string.IsNullOrEmpty(Value) ? defaultVal : Useful.TryParseInt(Value, defaultVal);
		}

		public Param Clone()
		{
			return new Param(Kind, Value);
		}
	}

	private const float MinPieceLength = 0.0001f;

	public PathPoint PointStart;
	public PathPoint PointEnd;
	public int SegmentId;
	public float StartLength;
	public float EndLength;
	[Space(5f)]
	public Param[] Params;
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
	protected override Color NormalGizmoColor { get { return Color.cyan; } }

	private Vector3 MidStart { get { return PointStart.Position + StartDir * StartLength; } }
	private Vector3 MidEnd { get { return PointEnd.Position - EndDir * EndLength; } }
	private Vector3 StartDir { get { return EndPieceDir(PointStart.Forward); } }
	private Vector3 EndDir { get { return EndPieceDir(PointEnd.Forward); } }

	public float MidLength { get { return (MidEnd - MidStart).magnitude; } }
	public float MidLengthHalf { get { return MidLength * 0.5f; } }
	public float TotalLength { get { return StartLength + MidLength + EndLength; } }
	/// <summary>
	/// The direction of the chord, from the middle piece's start to its end.
	/// </summary>
	public Vector3 MidDirection
	{
		get
		{
			Vector3 v = MidEnd - MidStart;
			float len = v.magnitude;
			return len > MinPieceLength ? v / len : (PointEnd.Position - PointStart.Position).normalized;
		}
	}


	/// <summary>
	/// Sets the ends' lengths and puts the segment's transform on the chord. A negative endsLength
	/// chooses them from the turn between the two points: none when they look the same way,
	/// otherwise about a quarter of the distance each.
	/// </summary>
	public void Init(PathPoint start, PathPoint end, float endsLength, int segmentId, Path parent)
	{
		PointStart = start;
		PointEnd = end;
		SegmentId = segmentId;
		Parent = parent;
		if (Params == null)
			Params = new Param[0];

		if (endsLength < 0f)
		{
			float dist = (end.Position - start.Position).magnitude;
			float angle = Vector3.Angle(start.Forward, end.Forward);
			endsLength = angle < 1f ? 0f : dist * 0.26f * Mathf.Clamp01(angle / GenPathGeom.RotAngle);
		}

		StartLength = endsLength;
		EndLength = endsLength;
		Refresh();
	}


	/// <summary>
	/// Puts the transform in the middle of the chord, looking along it.
	/// </summary>
	public void Refresh()
	{
		Vector3 ms = MidStart;
		Vector3 me = MidEnd;
		transform.position = (ms + me) * 0.5f;
		Vector3 dir = me - ms;
		if (dir.sqrMagnitude < MinPieceLength * MinPieceLength)
			dir = PointEnd.Position - PointStart.Position;
		if (dir.sqrMagnitude < MinPieceLength * MinPieceLength)
			dir = PointStart.Forward;
		transform.rotation = Quaternion.LookRotation(dir);
	}


	/// <summary>
	/// The world position at relative location t (0 = PointStart, 1 = PointEnd); outside 0..1 it
	/// goes on along the start or end direction.
	/// </summary>
	public Vector3 GetPosition(float t)
	{
		return GetPositionAtDist(t * TotalLength);
	}


	public Vector3 GetPositionAtDist(float dist)
	{
		if (dist <= StartLength)
			return PointStart.Position + StartDir * dist;

		Vector3 ms = MidStart;
		Vector3 me = MidEnd;
		float midLen = (me - ms).magnitude;
		dist -= StartLength;
		if (dist <= midLen)
			return midLen > MinPieceLength ? ms + (me - ms) * (dist / midLen) : ms;

		dist -= midLen;
		return me + EndDir * dist;
	}


	/// <summary>
	/// The unit direction of the piece at relative location t.
	/// </summary>
	public Vector3 GetNormalDirection(float t)
	{
		float total = TotalLength;
		float dist = t * total;
		if (dist < StartLength && StartLength > MinPieceLength)
			return StartDir;
		if (dist > total - EndLength && EndLength > MinPieceLength)
			return EndDir;
		return MidDirection;
	}


	public SegProj FindPointProjection(Vector3 point)
	{
		Vector3 s = PointStart.Position;
		Vector3 ms = MidStart;
		Vector3 me = MidEnd;
		Vector3 e = PointEnd.Position;
		float midLen = (me - ms).magnitude;
		float total = StartLength + midLen + EndLength;

		float bestSqDist = float.MaxValue;
		float bestAlong = 0f;
		Vector3 bestLoc = s;

		ProjectOnPiece(point, s, ms, StartLength, 0f, ref bestSqDist, ref bestAlong, ref bestLoc);
		ProjectOnPiece(point, ms, me, midLen, StartLength, ref bestSqDist, ref bestAlong, ref bestLoc);
		ProjectOnPiece(point, me, e, EndLength, StartLength + midLen, ref bestSqDist, ref bestAlong, ref bestLoc);
		if (bestSqDist == float.MaxValue)
		{
			bestLoc = s;
			bestAlong = 0f;
		}

		// Before the start or past the end, the location goes on beyond the segment.
		if (bestAlong <= 0f)
			bestAlong = Mathf.Min(0f, Vector3.Dot(point - s, StartDir));
		else if (bestAlong >= total)
			bestAlong = total + Mathf.Max(0f, Vector3.Dot(point - e, EndDir));

		float relLoc = total > MinPieceLength ? bestAlong / total : 0f;
		return new SegProj(this, bestLoc, point, relLoc);
	}


	/// <summary>
	/// An end piece keeps its point's heading and climbs at the segment's grade (height change over
	/// horizontal distance between the points), so the chord is never steeper than the segment.
	/// </summary>
	private Vector3 EndPieceDir(Vector3 fwd)
	{
		Vector3 d = PointEnd.Position - PointStart.Position;
		float hDist = Mathf.Sqrt(d.x * d.x + d.z * d.z);
		Vector3 flat = new Vector3(fwd.x, 0f, fwd.z);
		float flatLen = flat.magnitude;
		if (hDist <= MinPieceLength || flatLen <= MinPieceLength)
			return fwd;
		flat /= flatLen;
		flat.y = d.y / hDist;
		return flat.normalized;
	}


	private static void ProjectOnPiece(Vector3 point, Vector3 a, Vector3 b, float len, float offset,
		ref float bestSqDist, ref float bestAlong, ref Vector3 bestLoc)
	{
		if (len <= MinPieceLength)
			return;
		Vector3 ab = b - a;
		float u = Mathf.Clamp01(Vector3.Dot(point - a, ab) / (len * len));
		Vector3 loc = a + ab * u;
		float sq = (point - loc).sqrMagnitude;
		if (sq < bestSqDist)
		{
			bestSqDist = sq;
			bestAlong = offset + u * len;
			bestLoc = loc;
		}
	}


	#region Params
	public Param FindParam(ParamKind kind)
	{
		if (Params == null)
			return null;
		foreach (Param p in Params)
		{
			if (p.Kind == kind)
				return p;
		}
		return null;
	}


	public bool PrmsIsOfKind(ParamKind kind)
	{
		return FindParam(kind) != null;
	}


	/// <summary>
	/// Changes the value of the param of that kind; without one, appends it when allowed.
	/// </summary>
	public void AppendModifyParams(Param prm, bool allowAppendPrm)
	{
		if (prm == null)
			return;
		if (Params == null)
			Params = new Param[0];

		for (int i = 0; i < Params.Length; i++)
		{
			if (Params[i].Kind == prm.Kind)
			{
				Params[i] = prm.Clone();
				return;
			}
		}

		if (!allowAppendPrm)
			return;

		Param[] newParams = new Param[Params.Length + 1];
		Array.Copy(Params, newParams, Params.Length);
		newParams[Params.Length] = prm.Clone();
		Params = newParams;
	}


	public void PrmsCopyFromOther(PathSegment other)
	{
		if (other == null || other.Params == null)
		{
			Params = new Param[0];
			return;
		}
		Params = new Param[other.Params.Length];
		for (int i = 0; i < Params.Length; i++)
			Params[i] = other.Params[i].Clone();
	}


	/// <summary>
	/// How far the path may grow past this segment (0 when it may not).
	/// </summary>
	public float PrmsExtendableDist()
	{
		Param p = FindParam(ParamKind.ExtendPath);
		return p != null ? p.FloatValue() : 0f;
	}


	/// <summary>
	/// True past the relative location at which the take-off starts.
	/// </summary>
	public bool PrmsStartTakeOff(float relLoc)
	{
		Param p = FindParam(ParamKind.StartTakeOff);
		return p != null && relLoc >= p.FloatValue();
	}


	public bool PrmsHasSpeedLimit()
	{
		return PrmsIsOfKind(ParamKind.SpeedLimit);
	}


	/// <summary>
	/// The speed limit on the segment in m/s, float.MaxValue when there is none.
	/// </summary>
	public float PrmsSpeedLimit()
	{
		Param p = FindParam(ParamKind.SpeedLimit);
		if (p == null || string.IsNullOrEmpty(p.Value))
			return float.MaxValue;
		return p.FloatValue() * Useful.KmhToMs;
	}


	public bool PrmsCanChoose(Path.AgentType agentType)
	{
		if (Params == null || agentType == Path.AgentType.Any)
			return true;

		bool restricted = false;
		foreach (Param p in Params)
		{
			if (p.Kind != ParamKind.AgentOnly)
				continue;
			restricted = true;
			foreach (string s in p.Value.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries))
			{
				Path.AgentType t;
				if (Enum.TryParse(s, true, out t) && (t == agentType || t == Path.AgentType.Any))
					return true;
			}
		}
		return !restricted;
	}


	public bool PrmsCanChooseAtStart(Path.AgentType agentType)
	{
		return !PrmsIsOfKind(ParamKind.NoStart) && PrmsCanChoose(agentType);
	}
	#endregion
}
