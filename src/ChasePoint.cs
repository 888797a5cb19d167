using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chases a path for an agent (aircraft AI, vehicle AI): follows the agent's projection on the
/// path segment by segment, chooses the way at forks (towards the next route point, or the
/// straightest), grows or changes the path where its segments say so, tells the agent about the
/// segments it reaches, and works out the point to steer at and the speeds wanted ahead.
/// The segments from the agent's one onwards are kept in SegmentsSpan.
/// </summary>
public class ChasePoint
{
	/// <summary>
	/// A point the route goes through: the point PointId of the path PathId. Reaching it sends
	/// Message (if any) to the route events receiver; with StopAndWait the agent stops there until
	/// ResumeAfterWait.
	/// </summary>
	[Serializable]
	public class RoutePoint
	{
		public int PathId = -1;
		public int PointId;
		public string Message;
		public bool StopAndWait;
	}

	private const float MinAheadDist = 5f;			// [m] the chased point is never closer
	private const float FinalApproachDist = 2500f;	// [m] how far ahead a runway makes a final approach
	private const float MinDecel = -0.5f;			// [m/s²] braking is assumed at least this strong
	private const int MaxSpanSegments = 200;

	private readonly Path.AgentType agentType;
	private readonly GameObject agent;
	private readonly Transform pivot;
	private readonly Vector3[] turnRadSpeedDist;
	private readonly float minDist;
	private List<RoutePoint> route;
	private int routeIdx;
	private bool waiting;

	private Path path;
	private int pathId = -1;
	private PathSegment crtSeg;
	private SegProj projAgent;
	private readonly LinkedList<PathSegment> span = new LinkedList<PathSegment>();
	private readonly List<KeyValuePair<GameObject, KeyValuePair<string, object>>> pendingEvents =
		new List<KeyValuePair<GameObject, KeyValuePair<string, object>>>();
	private bool stopAhead;

	public GameObject Receiver { get; set; }
	public float VelAlignmentFactor { get; set; }

	public float CurrentDistance { get; private set; }
	public float CurrentWantedSpeed { get; private set; }
	public float FutureWantedSpeed { get; private set; }
	public bool HasSpeedLimitOnSegment { get { return Segment != null && crtSeg.PrmsHasSpeedLimit(); } }
	public float CurrentSpeedLimitOnSegment { get { return Segment != null ? crtSeg.PrmsSpeedLimit() : float.MaxValue; } }
	public bool RouteCompleted { get { return route == null || routeIdx >= route.Count; } }

	/// <summary>
	/// True when the agent is to stop: no path, waiting at a route point, or a stop (the path's
	/// end, a stop of the route) is what the speeds ahead are planned for.
	/// </summary>
	public bool ReachingFullStop { get { return Path == null || waiting || stopAhead; } }

	public LinkedList<PathSegment> SegmentsSpan { get { return span; } }

	public Path Path
	{
		get
		{
			if (path == null && pathId >= 0 && Useful.UsePathsManager != null)
				path = Useful.UsePathsManager.FindPath(pathId);
			return path;
		}
		set
		{
			path = value;
			pathId = value != null ? value.PathId : -1;
			waiting = false;
			ResetSegmentsSpan(true);
		}
	}

	public int PathById
	{
		get { return Path != null ? path.PathId : pathId; }
		set
		{
			pathId = value;
			path = (value >= 0 && Useful.UsePathsManager != null) ? Useful.UsePathsManager.FindPath(value) : null;
			waiting = false;
			ResetSegmentsSpan(true);
		}
	}

	public PathSegment Segment
	{
		get
		{
			if (crtSeg == null)
				UpdateProjection();
			return crtSeg;
		}
	}

	/// <summary>
	/// The agent's projection on its segment (never null: without a segment, the agent's own
	/// position).
	/// </summary>
	public SegProj ProjSegmentAgent
	{
		get
		{
			if (projAgent == null || crtSeg == null)
				UpdateProjection();
			return projAgent ?? new SegProj(null, AgentPosition, AgentPosition, 0f);
		}
	}

	public float RelLocSegment { get { return ProjSegmentAgent.RelativeLoc; } }

	private Vector3 AgentPosition { get { return pivot != null ? pivot.position : agent.transform.position; } }


	/// <summary>
	/// turnRadSpeedDist: row 0 holds (-, minimum speed, minimum braking distance), the other rows
	/// (turn radius, speed for it, distance to stop from it), in m and m/s, by growing radius.
	/// </summary>
	public ChasePoint(Path.AgentType agentType, GameObject agent, Transform pivot, Vector3[] turnRadSpeedDist,
		float minDist, List<RoutePoint> route)
	{
		this.agentType = agentType;
		this.agent = agent;
		this.pivot = pivot;
		this.turnRadSpeedDist = turnRadSpeedDist ?? new Vector3[0];
		this.minDist = minDist;
		this.route = route;
		Receiver = agent;
		VelAlignmentFactor = 1f;
		CurrentWantedSpeed = FutureWantedSpeed = float.MaxValue;
	}


	/// <summary>
	/// Forgets the segments ahead; with resetSegment also the agent's segment, found again from
	/// its position next time.
	/// </summary>
	public void ResetSegmentsSpan(bool resetSegment)
	{
		if (resetSegment)
		{
			crtSeg = null;
			projAgent = null;
			span.Clear();
		}
		else
		{
			while (span.Count > 1)
				span.RemoveLast();
		}
		stopAhead = false;
	}


	/// <summary>
	/// Takes the route from its start: the path of its first point, from the agent's position.
	/// </summary>
	public void ResetRouteAndPath(List<RoutePoint> newRoute)
	{
		route = newRoute;
		routeIdx = 0;
		waiting = false;
		if (route != null && route.Count > 0 && route[0].PathId >= 0)
			PathById = route[0].PathId;
		else
			ResetSegmentsSpan(true);
	}


	public void ResumeAfterWait()
	{
		waiting = false;
	}


	/// <summary>
	/// One step of the chase: moves the agent's projection along, plans the speeds ahead (decel is
	/// the agent's braking, negative) and returns the point to steer at, about aheadTime seconds
	/// ahead at speed.
	/// </summary>
	public Vector3 Update(float dt, float speed, float decel, float aheadTime)
	{
		Vector3 agentPos = AgentPosition;
		if (Path == null || !UpdateProjection())
		{
			CurrentDistance = 0f;
			CurrentWantedSpeed = FutureWantedSpeed = 0f;
			stopAhead = true;
			return agentPos;
		}

		CheckRoutePoints();

		float brake = Mathf.Min(decel, MinDecel);
		float stopDist = speed * speed / (-2f * brake);
		float aheadDist = Mathf.Max(MinAheadDist, minDist * 2f, speed * aheadTime) * Mathf.Lerp(0.5f, 1f, VelAlignmentFactor);
		EnsureSpan(Mathf.Max(aheadDist, stopDist + MinDistAhead) + 10f);

		PlanSpeeds(speed, brake, stopDist);

		Vector3 target;
		if (waiting)
			target = agentPos;
		else
		{
			// the chased point never goes past the stop
			if (stopAhead && FutureWantedSpeed <= 0f)
				aheadDist = Mathf.Min(aheadDist, Mathf.Max(0f, CurrentDistance));
			target = GetPositionAhead(aheadDist).Location;
		}

		SendPendingEvents();
		return target;
	}


	public SegProj GetPositionAhead(float dist)
	{
		Vector3 agentPos = AgentPosition;
		if (Segment == null)
			return new SegProj(null, agentPos, agentPos, 0f);

		EnsureSpan(dist);
		float along = AgentAlong + dist;
		PathSegment last = null;
		foreach (PathSegment seg in span)
		{
			if (seg == null)
				break;
			float len = seg.TotalLength;
			last = seg;
			if (along <= len)
			{
				float rel = len > 0f ? along / len : 0f;
				return new SegProj(seg, seg.GetPositionAtDist(along), agentPos, rel);
			}
			along -= len;
		}

		// past the end: the end of the last segment
		if (last == null)
			last = crtSeg;
		return new SegProj(last, last.GetPositionAtDist(last.TotalLength), agentPos, 1f);
	}


	/// <summary>
	/// The next node (where the path's straight pieces meet) beyond dist meters ahead; dist becomes
	/// its distance. Past the path's end dist becomes float.MaxValue.
	/// </summary>
	public Vector3 GetNodesPositionAhead(ref float dist)
	{
		if (Segment == null)
		{
			dist = float.MaxValue;
			return AgentPosition;
		}

		EnsureSpan(dist + 1f);
		float offset = -AgentAlong;
		Vector3 lastPos = AgentPosition;
		foreach (PathSegment seg in span)
		{
			if (seg == null)
				break;
			float total = seg.TotalLength;
			float n1 = seg.StartLength;
			float n2 = total - seg.EndLength;
			if (NodeBeyond(offset + n1, ref dist) || NodeBeyond(offset + n2, ref dist) || NodeBeyond(offset + total, ref dist))
				return seg.GetPositionAtDist(dist - offset);
			offset += total;
			lastPos = seg.PointEnd.Position;
		}
		dist = float.MaxValue;
		return lastPos;
	}


	private static bool NodeBeyond(float nodeDist, ref float dist)
	{
		if (nodeDist > dist + 0.01f)
		{
			dist = nodeDist;
			return true;
		}
		return false;
	}


	/// <summary>
	/// Looks for obstacles along the path between fromDist and toDist ahead: a flat capsule width
	/// wide, of radius thick, swept along each piece. Segments that are runways or say
	/// NoCollisionCheck are skipped.
	/// </summary>
	public ChasePointCollision VerifyCollisions(float width, float thick, float fromDist, float toDist)
	{
		ChasePointCollision result = new ChasePointCollision();
		if (Segment == null || toDist <= fromDist)
			return result;

		fromDist = Mathf.Max(0f, fromDist);
		EnsureSpan(toDist);
		float offset = -AgentAlong;
		float sideExtent = Mathf.Max(0f, width * 0.5f - thick);
		foreach (PathSegment seg in span)
		{
			if (seg == null || offset >= toDist)
				break;
			float total = seg.TotalLength;
			if (offset + total > fromDist && !seg.PrmsIsOfKind(PathSegment.ParamKind.NoCollisionCheck)
				&& !seg.PrmsIsOfKind(PathSegment.ParamKind.Runway))
			{
				float n1 = seg.StartLength;
				float n2 = total - seg.EndLength;
				if (CastPiece(seg, offset, 0f, n1, fromDist, toDist, thick, sideExtent, ref result)
					|| CastPiece(seg, offset, n1, n2, fromDist, toDist, thick, sideExtent, ref result)
					|| CastPiece(seg, offset, n2, total, fromDist, toDist, thick, sideExtent, ref result))
					return result;
			}
			offset += total;
		}
		return result;
	}


	private static bool CastPiece(PathSegment seg, float offset, float from, float to, float fromDist, float toDist,
		float thick, float sideExtent, ref ChasePointCollision result)
	{
		float a = Mathf.Max(from, fromDist - offset);
		float b = Mathf.Min(to, toDist - offset);
		if (b - a < 0.01f)
			return false;

		Vector3 pa = seg.GetPositionAtDist(a);
		Vector3 pb = seg.GetPositionAtDist(b);
		Vector3 dir = pb - pa;
		float len = dir.magnitude;
		if (len < 0.01f)
			return false;
		dir /= len;

		Vector3 side = Vector3.Cross(Vector3.up, dir);
		side = side.sqrMagnitude > 1e-6f ? side.normalized * sideExtent : Vector3.zero;
		RaycastHit hit;
		if (Physics.CapsuleCast(pa - side, pa + side, Mathf.Max(0.01f, thick), dir, out hit, len, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
		{
			result.PosOnSegment = pa + dir * hit.distance;
			result.DirSegment = dir;
			result.DistFromAgent = offset + a + hit.distance;
			return true;
		}
		return false;
	}


	/// <summary>
	/// True when a runway lies ahead on the path, the agent not being on it yet.
	/// </summary>
	public bool VerifyOnFinalApproach()
	{
		if (Segment == null || crtSeg.PrmsIsOfKind(PathSegment.ParamKind.Runway))
			return false;

		EnsureSpan(FinalApproachDist);
		float offset = -AgentAlong;
		foreach (PathSegment seg in span)
		{
			if (seg == null || offset > FinalApproachDist)
				break;
			if (seg.PrmsIsOfKind(PathSegment.ParamKind.Runway))
				return true;
			offset += seg.TotalLength;
		}
		return false;
	}


	#region Internals
	private float MinDistAhead { get { return turnRadSpeedDist.Length > 0 ? turnRadSpeedDist[0].z : 0f; } }

	/// <summary>
	/// Meters from the agent's segment start to the agent's projection (within the segment).
	/// </summary>
	private float AgentAlong
	{
		get
		{
			if (crtSeg == null || projAgent == null)
				return 0f;
			return Mathf.Clamp01(projAgent.RelativeLoc) * crtSeg.TotalLength;
		}
	}


	/// <summary>
	/// Finds the agent's segment (the closest one the first time) and moves it along while the
	/// agent is past its end. False without one.
	/// </summary>
	private bool UpdateProjection()
	{
		Path p = Path;
		if (p == null)
			return false;

		Vector3 pos = AgentPosition;
		if (crtSeg == null)
		{
			span.Clear();
			SegProj sp = p.FindClosestSegmentProjection(pos, agentType, true);
			if (sp == null)
				sp = p.FindClosestSegmentProjection(pos, agentType, false);
			if (sp == null)
			{
				// a path whose segments are not listed: from its first point
				if (p.FirstPoint == null || p.FirstPoint.SegmentsOut == null || p.FirstPoint.SegmentsOut.Length == 0)
					return false;
				sp = p.FirstPoint.SegmentsOut[0].FindPointProjection(pos);
			}
			crtSeg = sp.Segment;
			projAgent = sp;
			span.AddFirst(crtSeg);
			return true;
		}

		projAgent = crtSeg.FindPointProjection(pos);
		for (int guard = 0; guard < MaxSpanSegments; guard++)
		{
			// the next segment is taken when the agent is past this one's end, or closer to it
			if (projAgent.RelativeLoc < 1f && !(projAgent.RelativeLoc > 0.5f && NextIsCloser(pos)))
				break;
			EnsureSpan(1f);
			LinkedListNode<PathSegment> next = span.First.Next;
			if (next == null || next.Value == null)
				break;
			EnterSegment(next.Value);
			projAgent = crtSeg.FindPointProjection(pos);
		}
		return true;
	}


	private bool NextIsCloser(Vector3 pos)
	{
		LinkedListNode<PathSegment> next = span.First.Next;
		if (next == null || next.Value == null)
			return false;
		SegProj spNext = next.Value.FindPointProjection(pos);
		return spNext.IsInside && projAgent > spNext;
	}


	/// <summary>
	/// The agent leaves its segment for the next one of the span; its params are told to the
	/// agent, and a segment of another path makes that path the chased one.
	/// </summary>
	private void EnterSegment(PathSegment seg)
	{
		PathSegment left = span.First.Value;
		span.RemoveFirst();
		crtSeg = seg;

		Path segPath = seg.PathParent;
		if (segPath != null && segPath != path)
		{
			path = segPath;
			pathId = segPath.PathId;
		}

		// route points passed on the way
		if (left != null && !RouteCompleted)
			CheckRoutePointPassed(left.PointEnd);

		if (seg.Params == null)
			return;
		foreach (PathSegment.Param prm in seg.Params)
		{
			switch (prm.Kind)
			{
				case PathSegment.ParamKind.ResumePath: QueueEvent(agent, "OnResumePath", null); break;
				case PathSegment.ParamKind.ReachedCheckpoint: QueueEvent(agent, "OnReachedCheckpoint", null); break;
				case PathSegment.ParamKind.StartLanding: QueueEvent(agent, "OnStartLanding", null); break;
				case PathSegment.ParamKind.RemovePath: QueueEvent(agent, "OnRemovePath", null); break;
				case PathSegment.ParamKind.ForwardReverse: QueueEvent(agent, "OnForwardReverse", prm.IntValue(1)); break;
				case PathSegment.ParamKind.Message:
					if (!string.IsNullOrEmpty(prm.Value))
						QueueEvent(agent, prm.Value, null);
					break;
			}
		}
	}


	/// <summary>
	/// Makes the span reach at least dist meters ahead of the agent, choosing the way at each point.
	/// </summary>
	private void EnsureSpan(float dist)
	{
		if (crtSeg == null)
			return;
		if (span.Count == 0)
			span.AddFirst(crtSeg);

		float covered = -AgentAlong;
		foreach (PathSegment seg in span)
		{
			if (seg == null)
				return;
			covered += seg.TotalLength;
		}

		while (covered < dist && span.Count < MaxSpanSegments)
		{
			PathSegment next = ChooseNext(span.Last.Value);
			if (next == null)
				break;
			span.AddLast(next);
			covered += next.TotalLength;
		}
	}


	/// <summary>
	/// The segment after seg: onto the path its ChangePath names, towards the next route point, the
	/// straightest way on, or a new segment when the path may grow; null at the path's end.
	/// </summary>
	private PathSegment ChooseNext(PathSegment seg)
	{
		PathSegment.Param change = seg.FindParam(PathSegment.ParamKind.ChangePath);
		if (change != null && Useful.UsePathsManager != null)
		{
			Path other = Useful.UsePathsManager.FindPath(change.IntValue(-1));
			if (other != null && other != seg.PathParent)
			{
				SegProj sp = other.FindClosestSegmentProjection(seg.PointEnd.Position, agentType, false);
				if (sp != null && sp.Segment != null)
					return sp.Segment;
			}
		}

		PathPoint end = seg.PointEnd;
		PathSegment best = null;
		if (end.SegmentsOut != null && end.SegmentsOut.Length > 0)
		{
			best = ChooseTowardsRoute(end);
			if (best == null)
				best = end.FindSegmentOut(seg.GetNormalDirection(1f), agentType);
		}

		if (best == null && seg.PrmsExtendableDist() > 0f)
		{
			Path segPath = seg.PathParent;
			if (segPath != null && segPath.TryExtendPath(seg))
			{
				PathSegment[] outs = seg.PointEnd.SegmentsOut;
				best = outs[outs.Length - 1];
			}
		}
		return best;
	}


	/// <summary>
	/// At a fork, the segment on the shortest way to the next route point of this path (null when
	/// there is no fork, no such point, or no way to it).
	/// </summary>
	private PathSegment ChooseTowardsRoute(PathPoint from)
	{
		if (RouteCompleted || from.SegmentsOut.Length < 2)
			return null;
		RoutePoint rp = route[routeIdx];
		Path fromPath = from.PathParent;
		if (fromPath == null || rp.PathId != fromPath.PathId)
			return null;

		// breadth-first, by number of segments
		Dictionary<PathPoint, PathSegment> firstStep = new Dictionary<PathPoint, PathSegment>();
		Queue<PathPoint> queue = new Queue<PathPoint>();
		foreach (PathSegment s in from.SegmentsOut)
		{
			if (s == null || !s.PrmsCanChoose(agentType) || firstStep.ContainsKey(s.PointEnd))
				continue;
			if (s.PointEnd.PointId == rp.PointId)
				return s;
			firstStep[s.PointEnd] = s;
			queue.Enqueue(s.PointEnd);
		}
		while (queue.Count > 0)
		{
			PathPoint p = queue.Dequeue();
			PathSegment first = firstStep[p];
			if (p.SegmentsOut == null)
				continue;
			foreach (PathSegment s in p.SegmentsOut)
			{
				if (s == null || !s.PrmsCanChoose(agentType) || firstStep.ContainsKey(s.PointEnd) || s.PointEnd == from)
					continue;
				if (s.PointEnd.PointId == rp.PointId)
					return first;
				firstStep[s.PointEnd] = first;
				queue.Enqueue(s.PointEnd);
			}
		}
		return null;
	}


	/// <summary>
	/// The next route point is reached when the agent is within minDist of it (along the path).
	/// </summary>
	private void CheckRoutePoints()
	{
		if (RouteCompleted || waiting || crtSeg == null)
			return;

		RoutePoint rp = route[routeIdx];
		Path segPath = crtSeg.PathParent;
		if (segPath == null || segPath.PathId != rp.PathId)
			return;

		float remaining = crtSeg.TotalLength - AgentAlong;
		if (crtSeg.PointEnd.PointId == rp.PointId && remaining <= minDist)
			ReachRoutePoint(rp);
		else if (crtSeg.PointStart.PointId == rp.PointId && AgentAlong <= minDist)
			ReachRoutePoint(rp);
	}


	private void CheckRoutePointPassed(PathPoint point)
	{
		RoutePoint rp = route[routeIdx];
		Path pointPath = point.PathParent;
		if (pointPath != null && pointPath.PathId == rp.PathId && point.PointId == rp.PointId)
			ReachRoutePoint(rp);
	}


	private void ReachRoutePoint(RoutePoint rp)
	{
		++routeIdx;
		if (!string.IsNullOrEmpty(rp.Message))
			QueueEvent(Receiver, rp.Message, null);
		if (rp.StopAndWait)
			waiting = true;
	}


	/// <summary>
	/// The speed wanted now (CurrentWantedSpeed) and the constraint ahead that asks for the most
	/// braking (FutureWantedSpeed, CurrentDistance meters ahead): turns, speed limits, the stop of
	/// the route and the path's end.
	/// </summary>
	private void PlanSpeeds(float speed, float brake, float stopDist)
	{
		stopAhead = false;
		if (waiting)
		{
			CurrentWantedSpeed = FutureWantedSpeed = 0f;
			CurrentDistance = 0f;
			stopAhead = true;
			return;
		}

		CurrentWantedSpeed = SegmentSpeed(crtSeg);
		float bestAllowed = float.MaxValue;
		float bestSpeed = float.MaxValue;
		float bestDist = 0f;
		float horizon = stopDist + MinDistAhead + 10f;

		float offset = -AgentAlong;
		PathSegment last = null;
		RoutePoint stopPoint = (!RouteCompleted && route[routeIdx].StopAndWait) ? route[routeIdx] : null;
		foreach (PathSegment seg in span)
		{
			if (seg == null)
				break;
			last = seg;
			float len = seg.TotalLength;
			if (offset > horizon)
				break;

			if (offset > 0f)
				Consider(SegmentSpeed(seg), offset, brake, ref bestAllowed, ref bestSpeed, ref bestDist);

			if (stopPoint != null)
			{
				Path segPath = seg.PathParent;
				if (segPath != null && segPath.PathId == stopPoint.PathId && seg.PointEnd.PointId == stopPoint.PointId)
				{
					if (Consider(0f, offset + len, brake, ref bestAllowed, ref bestSpeed, ref bestDist))
						stopAhead = true;
					stopPoint = null;
				}
			}
			offset += len;
		}

		// the path's end, if the span ends before the horizon
		if (last != null && offset <= horizon && ChooseNextIsEnd(last))
		{
			if (Consider(0f, offset, brake, ref bestAllowed, ref bestSpeed, ref bestDist))
				stopAhead = true;
		}
		if (bestSpeed > 0f)
			stopAhead = false;

		FutureWantedSpeed = bestSpeed;
		CurrentDistance = bestSpeed == float.MaxValue ? Mathf.Max(0f, offset) : bestDist;
	}


	private bool ChooseNextIsEnd(PathSegment last)
	{
		return span.Last.Value == last && ChooseNext(last) == null;
	}


	private static bool Consider(float wanted, float dist, float brake, ref float bestAllowed, ref float bestSpeed, ref float bestDist)
	{
		if (wanted == float.MaxValue)
			return false;
		float allowed = Mathf.Sqrt(wanted * wanted - 2f * Mathf.Max(0f, dist) * brake);
		if (allowed < bestAllowed)
		{
			bestAllowed = allowed;
			bestSpeed = wanted;
			bestDist = Mathf.Max(0f, dist);
			return true;
		}
		return false;
	}


	/// <summary>
	/// The speed for a segment: its limit, and what its turn allows (the turn's radius looked up in
	/// turnRadSpeedDist).
	/// </summary>
	private float SegmentSpeed(PathSegment seg)
	{
		float speed = seg.PrmsSpeedLimit();
		float angle = Vector3.Angle(seg.PointStart.Forward, seg.PointEnd.Forward) * Mathf.Deg2Rad;
		if (angle > 0.01f)
		{
			float radius = seg.TotalLength / angle;
			speed = Mathf.Min(speed, SpeedForRadius(radius));
		}
		return speed;
	}


	private float SpeedForRadius(float radius)
	{
		int n = turnRadSpeedDist.Length;
		if (n < 2)
			return float.MaxValue;

		float minSpeed = turnRadSpeedDist[0].y;
		Vector3 first = turnRadSpeedDist[1];
		Vector3 last = turnRadSpeedDist[n - 1];
		float speed;
		if (radius <= first.x)
			speed = first.x > 0f ? first.y * Mathf.Sqrt(radius / first.x) : first.y;
		else if (radius >= last.x)
			speed = last.x > 0f ? last.y * Mathf.Sqrt(radius / last.x) : float.MaxValue;
		else
		{
			speed = last.y;
			for (int i = 2; i < n; i++)
			{
				Vector3 a = turnRadSpeedDist[i - 1];
				Vector3 b = turnRadSpeedDist[i];
				if (radius <= b.x)
				{
					speed = Mathf.Lerp(a.y, b.y, Mathf.InverseLerp(a.x, b.x, radius));
					break;
				}
			}
		}
		return Mathf.Max(speed, minSpeed);
	}


	private void QueueEvent(GameObject target, string message, object value)
	{
		if (target != null)
			pendingEvents.Add(new KeyValuePair<GameObject, KeyValuePair<string, object>>(target, new KeyValuePair<string, object>(message, value)));
	}


	/// <summary>
	/// The events go out after the step, as their receivers may give the chase a new path.
	/// </summary>
	private void SendPendingEvents()
	{
		if (pendingEvents.Count == 0)
			return;
		var events = pendingEvents.ToArray();
		pendingEvents.Clear();
		foreach (var ev in events)
		{
			if (ev.Key == null)
				continue;
			if (ev.Value.Value == null)
				ev.Key.SendMessage(ev.Value.Key, SendMessageOptions.DontRequireReceiver);
			else
				ev.Key.SendMessage(ev.Value.Key, ev.Value.Value, SendMessageOptions.DontRequireReceiver);
		}
	}
	#endregion
}
