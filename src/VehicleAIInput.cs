using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives a vehicle along a path (a mission's loader truck, for one): a ChasePoint follows the
/// path and its Route, the vehicle steers at the chased point, forward or in reverse
/// (OnForwardReverse), and keeps the speeds the path allows. The route's events (stop and wait,
/// arrived) go to the receiver SetRouteEventsReceiver gives.
/// </summary>
[RequireComponent(typeof(VehiclePhysics))]
public class VehicleAIInput : ExplicitInitBehaviour
{
	[Space(5f)]
	public Transform PathPivot;
	public List<ChasePoint.RoutePoint> Route;
	[Space(5f)]
	[Range(0.5f, 5f)]
	public float MinDistThreshold = 1.5f;		// [m] a point this close is reached
	public float CruiseSpeed = 30f;				// [km/h] -> m/s
	public float AheadTime = 1.2f;				// [s] the chased point is this far ahead at speed
	public float BrakingFactor = 0.6f;			// of the vehicle's braking, planned with
	/// <summary>
	/// Row 0: (-, minimum speed [km/h], minimum braking distance [m]); then by growing turn radius:
	/// (radius [m], speed [km/h], distance to stop [m]).
	/// </summary>
	public Vector3[] TurnRadSpeedDist = new Vector3[]
	{
		new Vector3(0f, 5f, 5f),
		new Vector3(6f, 10f, 5f),
		new Vector3(20f, 25f, 10f),
		new Vector3(60f, 45f, 20f)
	};

	private VehiclePhysics vehicle;
	private ChasePoint chasePoint;
	private bool active;
	private int direction = 1;					// 1 forward, -1 reverse

	public bool Active
	{
		get { return active; }
		set
		{
			active = value;
			if (value && chasePoint != null)
				chasePoint.ResetSegmentsSpan(true);
		}
	}



	public override void ExplicitInit()
	{
		if (initialized)
			return;

		vehicle = GetComponent<VehiclePhysics>();
		CruiseSpeed *= Useful.KmhToMs;
		for (int i = 0; i < TurnRadSpeedDist.Length; i++)
		{
			Vector3 row = TurnRadSpeedDist[i];
			row.y *= Useful.KmhToMs;
			TurnRadSpeedDist[i] = row;
		}
		if (Route == null)
			Route = new List<ChasePoint.RoutePoint>();
		initialized = true;
	}


	private void Awake()
	{
		ExplicitInit();
		chasePoint = new ChasePoint(Path.AgentType.Vehicle, gameObject, PathPivot != null ? PathPivot : transform,
			TurnRadSpeedDist, MinDistThreshold, Route);
	}


	public void SetNewPath(Path path)
	{
		chasePoint.Path = path;
		TakeOver();
	}


	/// <summary>
	/// Starts the Route again, from its first point's path.
	/// </summary>
	public void ResetRouteAndPath()
	{
		chasePoint.ResetRouteAndPath(Route);
		TakeOver();
	}


	public void SetRouteEventsReceiver(GameObject receiver)
	{
		chasePoint.Receiver = receiver;
	}


	public void ResumeAfterWait()
	{
		chasePoint.ResumeAfterWait();
	}


	/// <summary>
	/// 1 drives forward, -1 in reverse (from a path's segment or the mission).
	/// </summary>
	public void OnForwardReverse(int val)
	{
		direction = val >= 0 ? 1 : -1;
		if (vehicle != null)
			vehicle.Reverse = direction < 0;
	}


	/// <summary>
	/// A vehicle given a path drives itself, unless the player drives it.
	/// </summary>
	private void TakeOver()
	{
		Controllable controllable = GetComponent<Controllable>();
		if (controllable == null)
			Active = true;
		else if (controllable.State != ControlStatus.Active)
			controllable.State = ControlStatus.ExternalInput;
	}


	private void FixedUpdate()
	{
		if (!active || vehicle == null)
			return;

		float dt = Time.fixedDeltaTime;
		if (dt <= 0f)
			return;

		if (chasePoint.Path == null || vehicle.Mobility != PhysSystem.MobilityState.Mobile || vehicle.IsMostlyDestroyed)
		{
			vehicle.Move(dt, 0f, 0f, 1f);
			return;
		}

		float speed = vehicle.FwdAndBackSpeed * direction;
		float decel = -vehicle.MaxBrakeDeceleration * BrakingFactor;
		Vector3 target = chasePoint.Update(dt, Mathf.Max(0f, speed), decel, AheadTime);

		// steering: the front (or the back, in reverse) turns to the chased point
		Transform pivot = PathPivot != null ? PathPivot : transform;
		Vector3 toTarget = Useful.GetPlanarVector(target - pivot.position, false);
		Vector3 drivingDir = Useful.GetPlanarVector(transform.forward * direction, true);
		float steer = 0f;
		if (toTarget.sqrMagnitude > 0.01f)
		{
			float angle = Mathf.Atan2(Vector3.Cross(drivingDir, toTarget).y, Vector3.Dot(drivingDir, toTarget)) * Mathf.Rad2Deg;
			steer = Mathf.Clamp(angle / Mathf.Max(1f, vehicle.MaxSteerAngle), -1f, 1f) * direction;
		}

		// speed: what the path allows now and what lets it slow down in time for what is ahead
		float allowed = Mathf.Min(CruiseSpeed, chasePoint.CurrentWantedSpeed);
		float future = chasePoint.FutureWantedSpeed;
		if (future < float.MaxValue)
			allowed = Mathf.Min(allowed, Mathf.Sqrt(future * future - 2f * chasePoint.CurrentDistance * decel));

		float throttle;
		float brakes;
		if (chasePoint.ReachingFullStop && chasePoint.CurrentDistance < MinDistThreshold)
		{
			throttle = 0f;
			brakes = 1f;
		}
		else if (speed < -0.5f)
		{
			// rolling the wrong way
			throttle = 0f;
			brakes = 1f;
		}
		else if (speed < allowed)
		{
			throttle = Mathf.Clamp01((allowed - speed) * 0.5f + 0.2f);
			brakes = 0f;
		}
		else
		{
			throttle = 0f;
			brakes = Mathf.Clamp01((speed - allowed) * 0.5f);
		}

		vehicle.Reverse = direction < 0;
		vehicle.Move(dt, steer, throttle, brakes);
	}
}
