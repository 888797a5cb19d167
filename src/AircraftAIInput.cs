using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;

#pragma warning disable 0414				// silence inited but not used
#pragma warning disable 0618				// silence isValid obsolete in 5.5

/*
 * Implements the Artificial Intelligence for an Aircraft
 * (presently only followiung the prescribed path and avoiding collisions)
 */

[RequireComponent (typeof(AircraftPhysics))]
public class AircraftAIInput : ExplicitInitBehaviour
{
	const int						PATH_ID_OFFSET = 8000;
	const float						KMH_TO_MS = 0.2777778f;

#region Init

	[HideInInspector]public int 	MissionObjectUniqueId;			// the id of the mission object that created me; the path id will be 8000 plus this value

	[Space(5)][Range(1f,3f)] 
	public float 	MinDistThreshold = 1.2f;						// distance to waypoint at which I declare the path is finished ( 1.2f was 1.5f with ChasePointNode.MinDist = 0 )

	public float 	SpeedGroundCentrifugalAccLimit = 80f;			// lateral force limit for speed calculation while grounded - default is 8g, in km/h/s
	public float 	SpeedFlightCentrifugalAccLimit = 180f;			// lateral force limit for speed calculation while in flight - default is 18g, in km/h/s
	[Space(5)]
	public Vector2[]	SpeedDecel;									// for the current aircraft - km/h / m/s

	[Space(5)]
	public Vector3[]	TurnRadSpeedDist;							// for the current aircraft - will modify in place in Start to transform units of measure... 0) original turn radius, 1) speed for full-stop, 2) min braking distance

	[Space(5)]
	public float	DeviationClose = 12f;							// if deviation to flat future waypoint is less than this amount, does not deviate to the height
	public float	DeviationFar = 80f;								// if deviation is bigger than this amount to Z ahead, fully adopts height of future waypoint

	public float 	DeviationFactorMin = 0.2f;						// the coefficient between DeviationClose and DeviationFar when speed is increasing so nose goes down
	public float 	DeviationFactorMax = 1.05f;						// the coefficient between DeviationClose and DeviationFar when speed is decreasing so nose goes up
	[Range(0f,1f)]
	public float 	DeviationAllowNegative = 0.5f;					// controls the negative height factor given the result of the switch affects past DeviationClose

	public float 	DeviationWindFactor = 3f;

	public float 	AimDistAheadMin = 150f;							// look ahead in path

	public float 	AimDistAheadMed = 300f;							// when I am flying, used for dot product and roll angle computation
	public float 	AimDistAheadMax = 500f;							// look ahead in path, used only for finding trajectory local minima in forward component ... used when pitch down for too high G

	[Space(5)]
	public float 	FlatRollMinAngle = 15f;							// In deg, at which roll angle to start picking up in the y direction too, when steering on the flat
	public float	FlatRollMaxAngle = 150f;						// In deg, at which roll angle fully go with wanted path on the flat
	public float 	FlatDotLimit = 0.1f;							// value for the Y radial initial component of the target; if it's less than this value, I only work with dot product, discarding target's Y component; prevents yaw from taking precedence over roll
	public float 	FlatYawFactor = 3f;								// multiply yaw by this factor when Pitch is negative, or to obtain Pitch when Pitch is positive

	[Space(5)]
	public float 	RollThresholdMaxAngle = 85f;					// In angle, for small direction changes (turn to left to choose new path) hold steady if desired pitch has smaller angle than this value
	public float 	UpOffsetHighGManeuver;							// on the flat, when avoiding high g, but ahead on the path there's something, aim at this y offset
	public float	RollAngleHighGManeuver = 30f;					// roll angle to override and force G limited maneuver (aircraft is pitching down) and toggle Landing Lights

	[Range(0f,1f)]
	public float 	Aggressivity = 0.9f;							// how much the plane rolls to get to its target (roll angle OR binary decision)

	public float 	FlightCentrifugalGLimit = 4f;					// the g limitation on a normal flight where we care about lift - will increase roll angle

	public float 	APSlopeCoef = 1f;

	[Space(5)][Range(-1,1)]
	public int		DebugShowChasePoint = 0;						// use these to see the goal of the AI

#endregion


	private bool					active;						// between path start and end, ai has the control of the aircraft
	public bool 					CanOverrideNow
	{
		// When inactive, not exclusive, or fully stopped, this returns true and also clears
		// ExclusiveWhenActive as a side effect, so exclusivity holds only until the first override
		// is granted.
		get { return !active || !ExclusiveWhenActive || ReachedFullStop ? (ExclusiveWhenActive = false) || true : false; }
	}
	public bool ReachedFullStop
	{
		// Full stop needs all three: the chase point is heading into a stop, speed is under 0.1
		// and throttle is essentially zero.
		get { return chasePoint.ReachingFullStop && aircraftPhys.Velo < 0.1f && aircraftPhys.Throttle < 0.001f; }
	}

	public bool					Active
	{
		get { return active; } 
		set
		{							
			// Speed-based steering limits apply only while the AI is off; the AI computes its own
			// steering magnitude.
			aircraftPhys.LimitSteerAngleWithSpeed = !value;	

			if ((active = value))
			{	
				// The intention is only re-derived after Start has set it once; before that, Start
				// decides it from ground distance.
				if (crtIntention != Intention.Undefined)
					crtIntention = aircraftPhys.GroundDist < 2f ? Intention.Landing : Intention.Flying;

				if (chasePoint != null)
					chasePoint.ResetSegmentsSpan (true);
			}
			else
			{
				// Turning the AI off ends autopilot and queues the transit path for removal on the
				// next FixedUpdate instead of removing it here.
				if (AutoPilotMode)
				{					
					AutoPilotMode = false;					
					toRemovePath = true;
				}
				
				// An activated auto-return drops back to armed, so it can fire again when the
				// player flies more than 200 m away.
				if (canAutoReturn == 2)
					canAutoReturn = 1;
			}	
		}
	}

	public AircraftPhysics		Aircraft { get { return aircraftPhys; } }
	public bool					AutoPilotMode { get; set; }

	/// <summary>
	/// Only generated transit paths (id at or above PATH_ID_OFFSET) count, and the kind comes from
	/// destTransitPath: DataBool marks a checkpoint path.
	/// </summary>
	public bool 				IsCheckpointPath { get { return chasePoint.PathById >= PATH_ID_OFFSET && destTransitPath != null && destTransitPath.DataBool; } }
	/// <summary>
	/// A landing path keeps the approach segment in destTransitPath, so a non-null Segment marks
	/// it.
	/// </summary>
	public bool					IsLandingPath { get { return chasePoint.PathById >= PATH_ID_OFFSET && destTransitPath != null && destTransitPath.Segment != null; } }
	/// <summary>
	/// Landing paths without a checkpoint also have DataBool false; their segment sets them apart.
	/// </summary>
	public bool					IsLoiterPath { get { return chasePoint.PathById >= PATH_ID_OFFSET && destTransitPath != null && !destTransitPath.DataBool && destTransitPath.Segment == null; } }
	public float				APOffsetAltitude { get; private set; }

	[Space(5)]
	public Transform			PathPivot;					// aircraft must be well placed on the ground (see AircraftPhysics)...
	[Space(5)]
	public List<ChasePoint.RoutePoint> Route;				// ... so that ground and pivot line up properly

	public float				ForceRollAngle;				// this will override roll angle... test only
	

	[Space(5)]
	public bool					ExclusiveWhenActive = false;
	

	private AircraftPhysics		aircraftPhys;
	private ChasePoint			chasePoint;

	private Intention			crtIntention;

	private int					canAutoReturn;				// 0 = NO, 1 = YES but activate on request, 2 = ACTIVATED

	// flight control
	private float				minDistAhead;				// minimum distance to slow down based on my speed
	private Vector3 			pathDirAhead;				// my forward axis when on the flat
	private Vector3 			aimDirClose;
	private Vector3 			aimDirFar;
	private bool				highGManeuver = false;		// will ignore high GLimit and pitch down

	// collisions
	private SegProj				destTransitPath;			// if transit destination was on track, need to take track length into account when predicting deviation and direction
	private float				distCheckedForCollisions;
	private float				incHeightAfterCollision;
	private bool 				toRemovePath;				
														

	Transform					debugChasePoint;			// childs of aircraft for debug only
	Transform 					debugChasePointFar;	
	Transform					debugLinesParent;			// World Space node in Hierarchy when playing

	[HideInInspector]	public float	APTempTurnRadius;	// is adjusted with speed and wind, will not impact actual turn radius (in Aircraft Definition)
	[HideInInspector]	public float	APSpeed;			// 
	[HideInInspector]	public float	APTempSpeed;		// speed wih slowdown at destination - for collisions temporary slowdown
	[HideInInspector]	public float	APAltitude;			// will vary with other parameters
	[HideInInspector]	public float	APTempAltitude;		// will vary with other parameters
	[HideInInspector]	public float	APHeading;			// will vary with other parameters
	[HideInInspector]	public float	APTempHeading;		// will vary with other parameters

	public float 				APTurnRadius = 400f;		// actual turn radius for parametric paths (variety in player experience)
	public float				APExtensionLen = 600f;		// not valid for checkpoint or landing paths

	private Useful.Averager[]	averageDecels;
	public Vector2[]			TestSpeedDecel;

	private int 				TestNumCollisionsChecked = 0;
	private int 				TestNumCollisionsAvoided = 0;

#region Init

	public override void ExplicitInit()
	{
		if (initialized)
			return;

		aircraftPhys = GetComponent<AircraftPhysics>();

		// SpeedDecel x values go from km/h to m/s in place, so ExplicitInit must run only once;
		// the initialized guard enforces that.
		for (int i = SpeedDecel.Length-1; i >= 0; i--)
		{
			Vector2	sdItem = SpeedDecel[i];
			sdItem.x *= KMH_TO_MS;
			SpeedDecel[i] = sdItem;
		}

		SpeedGroundCentrifugalAccLimit *= KMH_TO_MS;
		SpeedFlightCentrifugalAccLimit *= KMH_TO_MS;

		float			turnSplits = 3;
		float			turnSplitsx2 = 2f * turnSplits;
		float			maxFlightCentForce = Useful.Gravity * FlightCentrifugalGLimit;

		int				triLastIndex = TurnRadSpeedDist.Length-1;

		// Row 0 holds the reference values: y becomes the minimum AI speed in m/s and z the
		// minimum braking distance for every other row.
		Vector3			data = TurnRadSpeedDist[0];
						data.y *= KMH_TO_MS;
		float			minSpeedForAI = data.y;
						minDistAhead = data.z;
		TurnRadSpeedDist[0] = data;

		// Rows run from the last down to 1; row 0 is left as converted above.
		for (int i = triLastIndex; i > 0; i--)
		{				
			float turnRad = TurnRadSpeedDist[i].x;
			float crtSpeed = TurnRadSpeedDist[i].y * KMH_TO_MS;
			
			// Rows slower than the AI minimum get a speed from v = sqrt(a * r). With r = 400 and
			// an 18 g cap (about 176.6 m/s²), v is about 266 m/s; lower results fall back to
			// gentler coefficients.
			if (crtSpeed < minSpeedForAI)
			{
				crtSpeed = Mathf.Sqrt(turnRad * maxFlightCentForce);
				// The acceleration limits were converted to m/s above, so these comparisons use
				// m/s on both sides.
				if (crtSpeed < SpeedFlightCentrifugalAccLimit)		crtSpeed = Mathf.Sqrt(turnRad * turnSplitsx2);					// y is used as a force coeff = v * v / r
				if (crtSpeed < SpeedGroundCentrifugalAccLimit)		crtSpeed = Mathf.Max(minSpeedForAI, Mathf.Sqrt(turnRad * turnSplits));		// instead of shooting sqrt( 80 * turnRad) here
			}

			float distToStop = TurnRadSpeedDist[i].z;
			// A braking distance below the minimum is replaced with v² / (-2 * decel). At 50 m/s
			// and decel -10 m/s², that gives 125 m, but never less than minDistAhead.
			if (distToStop < minDistAhead)																				// if max decel on the ground not within file speed range, respect aircraft definitions speed decel
             {
				float decel = Useful.GetOutputFromGraph(crtSpeed, SpeedDecel);
				distToStop = Mathf.Max(minDistAhead, crtSpeed * crtSpeed / ( -2 * decel ));
			}

			TurnRadSpeedDist[i] = new Vector3(turnRad, crtSpeed, distToStop);
		}

		// The angle fields are entered in degrees and become radians here, so the later
		// comparisons against radian angles depend on this conversion.
		FlatRollMinAngle *= Mathf.Deg2Rad;
		FlatRollMaxAngle *= Mathf.Deg2Rad;
		RollThresholdMaxAngle *= Mathf.Deg2Rad;
		RollAngleHighGManeuver *= Mathf.Deg2Rad;
		crtIntention = Intention.Undefined;
		// A very large temporary speed means no collision slowdown is in effect until a path sets
		// APTempSpeed.
		APTempSpeed = 100000f;

		// The pivot sits below the aircraft origin; half of that depth, rounded up, becomes the
		// altitude offset.
		APOffsetAltitude = Mathf.Ceil(-PathPivot.localPosition.y * .5f);

		Mission 	mission = Useful.UseCrtMission;
		// Auto-return is armed only in free flight when the menu item is in use; otherwise it
		// stays 0.
		if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight)
			canAutoReturn = Useful.UseFreeFlightMenu.IsCustomItemInUse(FFParamType.ItemAutoReturn) ? 1 : 0;		

		initialized = true;
	}

	private void Awake ()
	{
		ExplicitInit ();

		// The chase point takes TurnRadSpeedDist after ExplicitInit has converted its units, so
		// this line must stay after the ExplicitInit call.
		chasePoint = new ChasePoint (Path.AgentType.Aircraft, gameObject, PathPivot, TurnRadSpeedDist, MinDistThreshold, Route);
	}	

	private void Start ()
	{
		// Intention is still Undefined only if the Active setter has not set it yet; altitude is
		// recomputed first so GroundDist is current.
		if (crtIntention == Intention.Undefined)
		{
			aircraftPhys.CalculateAltitudeAndGroundDist();
			crtIntention = aircraftPhys.GroundDist < 2f ? Intention.Landing : Intention.Flying;
		}

		if (DebugShowChasePoint != 0)
		{		
			// Debug markers have their colliders removed so they do not take part in physics
			// queries or collisions.
			GameObject pr = GameObject.CreatePrimitive (PrimitiveType.Sphere);
			Collider c = pr.GetComponent<Collider> ();
			DestroyImmediate (c);
			debugChasePoint = pr.transform;
			debugChasePoint.localScale = Vector3.one * 4f;

			pr = GameObject.CreatePrimitive (PrimitiveType.Sphere);
			c = pr.GetComponent<Collider> ();
			DestroyImmediate (c);
			debugChasePointFar = pr.transform;
			debugChasePointFar.localScale = Vector3.one * 8f;

			debugLinesParent = Useful.UseWorldContainer.transform.Find ("TestingAI");
		}
	}

	void OnDestroy ()
	{
		// The generated path is registered with the paths manager under this aircraft's id, so it
		// has to be removed when the aircraft goes.
		DestroyTransitPath ();
		if (debugChasePoint != null)
			Destroy (debugChasePoint.gameObject);

		if (debugChasePointFar != null)
			Destroy (debugChasePointFar.gameObject);
	}

#endregion

#region Collisions

	void AvoidCollisions(float dt)
	{
		// Only generated transit paths are checked; prescribed routes (id below the offset) are
		// trusted as they are.
		if (chasePoint.PathById < PATH_ID_OFFSET)
			return;

		// The checked distance shrinks as the aircraft flies. A new check runs only once under
		// 1200 m of the last 1800 m scan is left, so roughly every 600 m.
		distCheckedForCollisions -= aircraftPhys.Velo * dt;

		if (distCheckedForCollisions > 1200)
		{
			// While no check is due, the extra height from earlier collisions decays by 5 each
			// frame.
			if (incHeightAfterCollision > 0)
				incHeightAfterCollision -= 5f;

			return;
		}

		float		wingSpan = aircraftPhys.WingSpan * 0.75f;
		// The collision corridor is 0.75 of the wingspan wide.
		ChasePointCollision		cpColl = chasePoint.VerifyCollisions (wingSpan, wingSpan * 0.25f, distCheckedForCollisions, 1800f);
		
		// This is reset to 1800 even when nothing is found; after an avoidance it is set to 0,
		// which forces a check on the new path.
		distCheckedForCollisions = 1800f;
		TestNumCollisionsChecked++;

		if (cpColl.HasCollided)
		{
			float		deviateLen = 50f;									// extra to predicted path

			// Each collision adds 20 of extra height, capped at 200. factor goes from 0 at 20 to 1
			// at 120, which is 6 collisions in a row.
			incHeightAfterCollision = Mathf.Min (incHeightAfterCollision + 20f, 200);

			// min deviation height
			float		factor = Mathf.InverseLerp(20, 120, incHeightAfterCollision);

			Vector3 targetIncrement = Vector3.up * (wingSpan * 4f + incHeightAfterCollision);
			Vector3             collDir = cpColl.DirSegment;
			// The capsule is cast down from 4000 above the collision point along 1000 of the
			// segment direction, to find the highest terrain beneath.
			Vector3 			orig = cpColl.PosOnSegment + Vector3.up * 4000f;
			Vector3 			dest = orig + collDir * 1000f;

			if (collDir.y < 0)
				collDir = Useful.GetPlanarVector (collDir, true);      // if deviation path goes down, guarantee path flat (ok for turns, bad for pitchdowns)

			Vector3 targetPos;
			RaycastHit			hitinfo;

			if ( Physics.CapsuleCast (orig, dest, wingSpan, Vector3.down, out hitinfo, 4000f + wingSpan, Useful.MaskEnviro, QueryTriggerInteraction.Ignore ))
			{
				// The target is placed above the terrain hit by four wingspans plus the
				// accumulated extra height.
				dest = hitinfo.point + targetIncrement;
				// serves 2 purposes: don't create a too tall deviation path + "follow the terrain" a bit
				if (dest.y > orig.y)
				{
					// orig is raised to the target height, so the flat run is only the horizontal
					// gap. Anything past 150 is moved into the deviation length.
					orig.y = dest.y;

					float crtLenCoveredFlat = (dest - orig).magnitude;
					if (crtLenCoveredFlat > 150)
					{
						deviateLen += crtLenCoveredFlat - 150f;
						crtLenCoveredFlat = 150f;
					}

					targetPos = orig + collDir * crtLenCoveredFlat;
				}
				else
					targetPos = dest;
			}
			else
			{
				targetPos = cpColl.PosOnSegment + collDir * 150 + targetIncrement;				// shift target so that it never clashes with terrain (just in case the ray above was too small)
			}

			// As collisions repeat, speed heads toward full-lift speed and the turn radius shrinks
			// to 40%.
			APTempSpeed = Mathf.Lerp (APSpeed, aircraftPhys.FullLiftSpeed, factor);
			APTempTurnRadius = Mathf.Lerp (APTurnRadius, APTurnRadius * 0.4f, factor);

			// Compute APTempAltitude and APTempHeading
			Vector3     orgPos = transform.position;
			Vector3     velo = aircraftPhys.VeloNorm;
			Vector3 	tgtDir = targetPos - orgPos;
			float		targHeight = tgtDir.y;
			float		targFlat = Useful.GetPlanarVector (tgtDir, false).magnitude;
			// The horizontal distance needed to climb targHeight at the safe slope, plus the
			// distance to level out from the current velocity.
			float		minPosDist = targHeight / PathsManager.SafeMaxSlopeUp + PathsManager.ComputeDistToFlat (velo, APTempTurnRadius);

			APTempAltitude = aircraftPhys.Altitude + targHeight;
			// Stores the new clearance altitude on the transit destination so later checkpoint or
			// loiter paths fly at least this high.
			SetSafeAltitude (APTempAltitude);

			// Too close to climb over in a straight line: a spiral is flown instead, turning
			// toward the side whose 40° raycast finds terrain farther away (1800 if nothing is
			// hit).
			if (targFlat < minPosDist)
			{
				Vector3 		planarVelo = Useful.GetPlanarVector (velo, true);

				Vector3			planarLeft = Useful.RotateVectorInPlane (planarVelo, -40f);
				RaycastHit		leftHit;
				float			distLeft;
				if (Physics.Raycast (orgPos, planarLeft, out leftHit, 1800f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
					distLeft = leftHit.distance;
				else
					distLeft = 1800f;
				
				Vector3			planarRight = Useful.RotateVectorInPlane (planarVelo, 40f);
				RaycastHit		rightHit;
				float			distRight;
				if (Physics.Raycast (orgPos, planarRight, out rightHit, 1800f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
					distRight = rightHit.distance;
				else
					distRight = 1800f;

				float 			spiralSide = Mathf.Lerp (0.1f, 0.35f, factor);
				// Negative spiralSide turns left. A tighter spiral (0.1 to 0.35) is used as
				// repeated collisions raise factor.
				SetParametricPath(distLeft > distRight ? -spiralSide : spiralSide, 1f);
			}
			else
			{
				// A destination with no segment is a checkpoint or loiter point.
				if (destTransitPath != null && destTransitPath.Segment == null)
				{
					// head towards the transit destination instead of the collided segment direction
					collDir = Useful.UseWorldContainer.ConvertToWorldSpace (destTransitPath.Location) - orgPos;
					APTempAltitude = GetSafeAltitude();
				}

				APTempHeading = Useful.GetVectorHeading(collDir);

				SetParametricPath(0f, targFlat + deviateLen);
			}

			// Zero forces the next frame to check the new deviation path.
			distCheckedForCollisions = 0f;
			TestNumCollisionsAvoided++;
		}
	}

	// goal: slightly trying to follow the terrain (while avoiding ground collisions per se)
	void SetSafeAltitude (float altitudeAboveCollision)
	{
		// The safe altitude only ever rises.
		if (destTransitPath != null && destTransitPath.Data1 < altitudeAboveCollision)
			destTransitPath.Data1 = altitudeAboveCollision;
	}

	float GetSafeAltitude (Vector3 loc = default(Vector3))
	{
		if (destTransitPath != null && destTransitPath.Data1 > 0f)
		{
			// With a location given, the stored altitude applies only if it matches the
			// destination horizontally; the default zero vector means no location and always uses
			// it.
			if (loc != Vector3.zero)
			{
				Vector3 destPos = Useful.UseWorldContainer.ConvertToWorldSpace (destTransitPath.Location);
				if (Mathf.Approximately (loc.x, destPos.x) && Mathf.Approximately (loc.z, destPos.z))	
					return destTransitPath.Data1;
			}
			else
			{
				return destTransitPath.Data1;
			}
		}

		return 0f;
	}

#endregion Collisions

#region MenuEvents	

	private void OnForwardReverse(int val)
	{
		
	}

	private void OnStartTakeOff()
	{
		crtIntention = Intention.TakeOff;
	}

	private void OnStartLanding()
	{
		crtIntention = Intention.Landing;
	}

	// such as free flight menu item
	private void OnRemovePath()
	{
		toRemovePath = true;
	}

	// such as free flight menu item
	private void OnResumePath()
	{
		bool		isParametric = false;

		// Resume picks the path kind from destTransitPath: checkpoint (or parametric once none
		// remain), landing, loiter, or parametric when there is none.
		if (destTransitPath != null)
		{
			if (destTransitPath.DataBool)
			{
				Checkpoint cp = Useful.UseCrtMission.FirstCrtCheckpoint;
				if (cp != null)
				{
					SetCheckpointPath (cp);
				}
				else
					isParametric = true;
			}
			else if (IsLandingPath)
			{
				SetNearestLandingPath ();
			}
			else
			{
				SetLoiterPath(false);
			}
		}
		else
		{
			isParametric = true;
		}

		if (isParametric)
			SetParametricPath(0.0f, -1);
	}

	private void OnReachedCheckpoint()
	{
		Checkpoint		crtCheckpoint = Useful.UseCrtMission.FirstCrtCheckpoint;

		if (crtCheckpoint != null)
		{
			if (destTransitPath != null)
			{
				Vector3				checkPosition = crtCheckpoint.Position;
				Vector3				destPosition = Useful.UseWorldContainer.ConvertToWorldSpace( destTransitPath.Location );
				// Only the checkpoint this path was built for is collected, compared horizontally.
				if (Mathf.Approximately (checkPosition.x, destPosition.x) && Mathf.Approximately (checkPosition.z, destPosition.z))
				{
					crtCheckpoint.IsCollected = Checkpoint.Collected.Yes;
					crtCheckpoint.SetCollectedData (aircraftPhys);
				}
			}
		}
	}

#endregion

#region Public Methods Navigation

	// use this FIRST!!!! the route may be needed for parametric path generation or others
	public void SetNewPath (int newPathId)
	{
		chasePoint.PathById = newPathId;
	}

	public void SetNewPath (Path path)
	{
		chasePoint.Path = path;
	}

	public void ResetRouteAndPath ()
	{
		chasePoint.ResetRouteAndPath (Route);
	}

	public void SetRouteEventsReceiver(GameObject receiver)
	{
		chasePoint.Receiver = receiver;
	}

	// automatically path generation funtions always need to also set Route BEFORE calling these

	void SetTransitPath (Path transitPath, bool takeOff = false)
	{
		SetNewPath (transitPath);

		distCheckedForCollisions = 0;
		crtIntention = takeOff ? Intention.TakeOff : Intention.Flying;
	}

	void DestroyTransitPath (bool keepTransitDest = false)
	{
		// Every generated path for this aircraft shares one id, so creating a new one requires
		// destroying the old.
		int pathId = PATH_ID_OFFSET + MissionObjectUniqueId;

		Useful.UsePathsManager.DestroyAndRemovePath (null, pathId);					// not man chasepoint path: could be aircraft has just transitioned to a menu operated path

		if (!keepTransitDest)
			destTransitPath = null;
	}

	float TimePrepTransitPath(float signTurn, float endAltitudeWS, bool isDeviation = false)
	{
		float		uTurn;
		float		rollAngle = aircraftPhys.RollAngle;

		// No prep turn is needed when not turning, or when already rolled toward the turn side
		// (beyond ±0.1 rad).
		if (Mathf.Approximately (signTurn, 0f) || rollAngle < -0.1f && signTurn < 0f || rollAngle > 0.1f && signTurn > 0f)
		{
			uTurn = 0;
		}
		else
		{
			// A turn against the current roll costs 0.4 to 0.8 of prep, growing with roll up to
			// 1.5 rad.
			uTurn = 0.4f * (1f + Mathf.InverseLerp(0, 1.5f, Mathf.Abs(rollAngle)));
		}

		// An altitude change adds up to 0.5, reaching the full amount at a 10 m difference. The
		// larger of turn and height is used, plus 0.1 for deviations or 0.3 otherwise. The result
		// is multiplied by speed to give a distance.
		float		uExtraHigh = 0.5f * Mathf.InverseLerp (0, 10, Mathf.Abs (endAltitudeWS - aircraftPhys.Position.y));
		
		return Mathf.Max (uTurn, uExtraHigh) + (isDeviation ? 0.1f : 0.3f);
	}

	void AddResumePathExtension(Path newPath, bool addNewSegment = true)
	{
		// The tail segment resumes the previous path when reached and is exempt from collision
		// checks.
		PathSegment seg = addNewSegment ? newPath.AddSegment (null, APExtensionLen, false, false) : newPath.LastSegment;

		seg.AppendModifyParams (new PathSegment.Param (PathSegment.ParamKind.ResumePath, string.Empty), true);		// seg is last added in newPath
		seg.AppendModifyParams (new PathSegment.Param (PathSegment.ParamKind.NoCollisionCheck, string.Empty), true);
	}

	public void RefreshPathSpeed()
	{
		APTempSpeed = APSpeed;
	}

	public void RefreshPathAltitude ()
	{
		if (IsCheckpointPath)
		{
			RefreshCheckpointPath (true);
		}
		else if (IsLoiterPath)
		{
			SetLoiterPath (false);
		}
		else
		{
			// Any other path, including landing, is rebuilt as a parametric path at the new
			// altitude.
			SetParametricPath();
		}
	}

	public void RefreshCheckpointPath (bool forced = false)
	{
		// Called every physics frame; the path is rebuilt only when the first pending checkpoint
		// has moved horizontally or when forced.
		if (!IsCheckpointPath)
			return;
		
		Mission mission = Useful.UseCrtMission;
		Checkpoint newCp = mission.FirstCrtCheckpoint;

		if (newCp != null)
		{
			Vector3 		newLoc = newCp.Position;
			Vector3			destPos = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);

			if (forced || !Mathf.Approximately (newLoc.x, destPos.x) || !Mathf.Approximately (newLoc.z, destPos.z))
			{
				SetCheckpointPath (newCp);
			}
		}
		else
		{
			OnResumePath ();
		}
	}

	// will first turn towards the extended direction line indicated by the mouse or joystick
	public void SetParametricPath(float spiralSide = 0, float distDeviation = -1)
	{
		// A positive deviation distance marks a collision detour: temporary heading, altitude and
		// radius are used and the transit destination is kept.
		bool		isDeviation = distDeviation > 0f;

		// first destroy the current "transit" path (keep transitDest during deviation)
		DestroyTransitPath(isDeviation);

		Vector3		targetDir;
		float		turnSide;

		if (spiralSide == 0)
		{
			targetDir = Useful.RotateVectorInPlane (Vector3.forward, isDeviation ? APTempHeading : APHeading);
			turnSide = Useful.CrossInPlane(aircraftPhys.FlatForward, targetDir);
		}
		else
		{
			targetDir = Vector3.zero;
			turnSide = spiralSide;
		}

		int				pathId = PATH_ID_OFFSET + MissionObjectUniqueId;
		Path			newPath;							// param generated path
		Vector3			startPosWorldSpace = PathPivot.position; 
		Vector3			startDir = aircraftPhys.VeloNorm;
		float			altitudeWS = Useful.UseOriginY + (isDeviation ? APTempAltitude : APAltitude);
		float			turnRadius = isDeviation ? APTempTurnRadius : APTurnRadius;
		float			fwdSpeedCrt = aircraftPhys.ForwardSpeed;
		float			timeToPrepareTransit = fwdSpeedCrt * TimePrepTransitPath(turnSide, altitudeWS, isDeviation);

		if (spiralSide == 0)
		{
			newPath = Useful.UsePathsManager.GenerateTurnPath(pathId, startPosWorldSpace, startDir, 
                                                               altitudeWS, targetDir, turnRadius, 
                                                               timeToPrepareTransit, APSlopeCoef, isDeviation ? distDeviation : float.MaxValue);
		}
		else
		{
			newPath = Useful.UsePathsManager.GenerateSpiralPath(pathId, startPosWorldSpace, startDir,
                                                                altitudeWS, spiralSide, turnRadius,
                                                                timeToPrepareTransit, APSlopeCoef);
		}

		if (!isDeviation)
		{
			// Normal parametric paths keep extending by 5000 so the aircraft never runs off the
			// end.
			newPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ExtendPath, "5000"), true);     // hopefully will force to extend every time leaving enough time for the client to remove it
			APTempSpeed = APSpeed;
		}
		else
		{
			AddResumePathExtension(newPath);
		}

		SetTransitPath (newPath);
	}

	Path SetGoToPath (Vector3 endPos, Vector3 endDir, bool isDeviation = false, bool canTransition = true)
	{
		DestroyTransitPath(isDeviation);

		float		turnSide = Useful.CrossInPlane(aircraftPhys.FlatForward, Useful.GetPlanarVector(endPos - transform.position, true));
		float		fwdSpeedCrt = aircraftPhys.ForwardSpeed;
		float		timeToPrepareTransit = fwdSpeedCrt * TimePrepTransitPath(turnSide, endPos.y, isDeviation);
		int			pathId = PATH_ID_OFFSET + MissionObjectUniqueId;

		Path 		newPath = Useful.UsePathsManager.GenerateGoToPath(pathId, PathPivot.position, aircraftPhys.VeloNorm,
																	  endPos, endDir, APTurnRadius, 
																	  timeToPrepareTransit, APSlopeCoef,
																	  !isDeviation && canTransition );
		if (!isDeviation)
			APTempSpeed = APSpeed;
		else
			AddResumePathExtension(newPath);
		
		SetTransitPath (newPath);

		return newPath;
	}

	public void SetCheckpointPath (Checkpoint cp)
	{
		Vector3		 		endPosWorldFeet = cp.Position;

		if (cp.TypeCheckpoint == Checkpoint.CheckType.Free)
		{
			CheckpointFree		cpf = cp as CheckpointFree;
												// set pitch/altitude
			Vector3				orgPos = transform.position;
			Vector3				diffFlat = Useful.GetPlanarVector (endPosWorldFeet - orgPos, false);
			float				minPassFlightDist = diffFlat.magnitude;
			float				angleChange = Vector3.Angle (diffFlat, aircraftPhys.VeloNorm);
			// Beyond 20° of heading change, the turn arc APTurnRadius * angle (rad) counts as the
			// minimum distance flown. For example, 90° at 400 gives about 628.
			if (angleChange > 20f)
			{
				minPassFlightDist = Mathf.Max (minPassFlightDist, APTurnRadius * angleChange * Mathf.Deg2Rad );
			}

			float				orgSafeAlt = GetSafeAltitude (endPosWorldFeet);
			float				minSlopeDown = orgPos.y - minPassFlightDist * PathsManager.SafeMaxSlopeDown;
			float				maxSlopeUp = orgPos.y + minPassFlightDist * PathsManager.SafeMaxSlopeUp;
			
			float				seaHeight = Useful.UseOriginY + Mathf.Max (APAltitude, orgSafeAlt);		
																								
			// The target height is at least the checkpoint minimum and cruise or safe altitude,
			// clamped to what the safe slopes can reach over that distance.
			endPosWorldFeet.y = Mathf.Clamp (Mathf.Max (cpf.MinWorldSpaceY, seaHeight), minSlopeDown, maxSlopeUp);

			Path				cpPath = SetGoToPath (endPosWorldFeet, Vector3.zero, false, true);
			cpPath.LastSegment.AppendModifyParams (new PathSegment.Param (PathSegment.ParamKind.ReachedCheckpoint, string.Empty), true);

			// DataBool true marks this as a checkpoint destination; Data1 keeps the safe altitude.
			destTransitPath = new SegProj(null, Useful.UseWorldContainer.ConvertToWorldCont(endPosWorldFeet), true, orgSafeAlt);
		}
		else
		{	// landing plane checkpoint flies to first valid landing approach
			Vector3 prevTarget = cp.transform.forward;
			Vector3 origWorlPosFeet = transform.position;
			Vector3 veloNorm = aircraftPhys.VeloNorm;
			// Candidates are measured from the position 4 seconds ahead at current velocity.
			Vector3 posAhead = origWorlPosFeet + aircraftPhys.Velocity * 4;

			Runway.Approach 	destAP = null;

			Airport[]			airports = Useful.UseWorldContainer.Airports;
			foreach (Airport apt in airports)
			{																								// if cp not already very close to an approach, I exchange it for the nearest approach on the way to the same runway
				foreach (Runway rw in apt.Runways)
				{
					for (int i = 0; i < 2; i++)
					{
						Path ap = i == 0 ? rw.MainDir : rw.BackDir;								// direction must close to cp forward

						// A missing main direction stops the search of this runway, so BackDir is
						// not tried either.
						if (ap == null)
							break;

						PathSegment apSeg = ap.FirstSegment;

						float dotdir = Vector3.Dot (apSeg.Forward, prevTarget);
						// Only runway directions within about 25° of the checkpoint forward (dot
						// at least 0.9) are considered.
						if (dotdir < 0.9f)
							continue;
														  										// cp must be close to first approach along it's path
						float dotpos = Useful.CrossInPlane(apSeg.Forward, endPosWorldFeet - apSeg.PointStart.Position);
						// The checkpoint must lie within 10 sideways of that direction's
						// centerline.
						if (Mathf.Abs(dotpos) < 10)
						{
							float    nearstVal = float.MaxValue;

							foreach (Runway.Approach appr in rw.Approaches)
							{
								if (appr.Segment.PathParent == ap && appr.IsValidApproachFor (origWorlPosFeet, veloNorm))
								{	
									Vector3					appApproachLocation = appr.Location;
									Vector3					aircraftToEndApp = appApproachLocation - posAhead;
									float					sqrDistCrtToEndApp = aircraftToEndApp.sqrMagnitude;

									if (nearstVal > sqrDistCrtToEndApp)
									{
										float angleCrtToPath = Vector3.Angle(aircraftToEndApp, appr.Direction);
										if (angleCrtToPath > 20f)
										{
											// Approaches needing a turn over 20° are ranked by
											// estimated arc plus straight distance rather than
											// straight distance alone.
											float approximatePathDist = APTurnRadius * angleCrtToPath * Mathf.Deg2Rad + Mathf.Sqrt(sqrDistCrtToEndApp);
											sqrDistCrtToEndApp = approximatePathDist * approximatePathDist;
											if (nearstVal < sqrDistCrtToEndApp)
												continue;
										}

										nearstVal = sqrDistCrtToEndApp;
										destAP = appr;
									}
								}
							}
																			// break to next airport since got to same direction of goal
							break;
						}
					}
					
					if (destAP != null)
						break;
				}

				if (destAP != null)
					break;
			}

			if (destAP != null)
				SetLandingPath(destAP, cp);
			else
			{
				// Clearing the destination first makes OnResumePath fall back to a parametric
				// path.
				destTransitPath = null;
				OnResumePath ();
			}
		}
	}

	public void SetNearestLandingPath (Vector3 closestPointToAirport = default(Vector3))
	{
		// Does nothing once landing, so a landing already under way is not replaced.
		if (crtIntention == Intention.Landing)
			return;

		Vector3		posOrig = transform.position;
		// This is a direction, used as the heading for approach validity.
		Vector3		veloNorm = aircraftPhys.VeloNorm;	// rate = 1 in flight

		if (closestPointToAirport == default(Vector3))
		{
			closestPointToAirport = posOrig + aircraftPhys.Velocity * 4;
		}

		float		nearstVal = float.MaxValue;
		Airport		nearstAirport = null;

		Airport[]			airports = Useful.UseWorldContainer.Airports;
		foreach (Airport apt in airports)
		{
			Vector3     appPos = apt.transform.position;

			// Airports are ranked by horizontal distance only.
			Vector3		diffFlat = Useful.GetPlanarVector(appPos - closestPointToAirport, false);
			float		sqrDist = diffFlat.sqrMagnitude;

			if (nearstVal > sqrDist)
			{
				nearstVal = sqrDist;
				nearstAirport = apt;
			}
		}
		
				nearstVal = float.MaxValue;
				Runway.Approach	nearestApproach = null;
		
				// Only the nearest airport is searched. With no valid approach there, the aircraft
				// falls back to a parametric path, as for a checkpoint without one.
				foreach (Runway rw in nearstAirport.Runways)
				{
					foreach (Runway.Approach appr in rw.Approaches)
					{
						if (appr.IsValidApproachFor(posOrig, veloNorm))
						{
							Vector3     approachPos = appr.Location;
							Vector3		aircraftToEndApp = approachPos - closestPointToAirport;
							float		sqrDistCrtToEndApp = aircraftToEndApp.sqrMagnitude;
							
							if (nearstVal > sqrDistCrtToEndApp)
							{
								float angleCrtToPath = Vector3.Angle(aircraftToEndApp, appr.Direction);
								// The turn penalty applies from 10° here, against 20° in the
								// checkpoint search.
								if (angleCrtToPath > 10f)
								{
									float approximatePathDist = APTurnRadius * angleCrtToPath * Mathf.Deg2Rad + Mathf.Sqrt(sqrDistCrtToEndApp);
									sqrDistCrtToEndApp = approximatePathDist * approximatePathDist;
									if (nearstVal < sqrDistCrtToEndApp)
										continue;
								}

								nearstVal = sqrDistCrtToEndApp;
								nearestApproach = appr;
							}
						}
					}
				}

		if (nearestApproach != null)
			SetLandingPath (nearestApproach);
		else
		{
			destTransitPath = null;
			OnResumePath ();
		}
	}

	public void SetLandingPath(Runway.Approach approach, Checkpoint cpLanding = null)
	{
		Path newPath = SetGoToPath (approach.Location, approach.Direction, false, true);
		// At the end of the go-to path, the aircraft switches onto the approach's own path.
		newPath.LastSegment.AppendModifyParams (new PathSegment.Param (PathSegment.ParamKind.ChangePath, approach.Segment.PathParent.PathId.ToString()), true);
		// sets destTransitPath
		if (cpLanding != null)
			destTransitPath = new SegProj(approach.Segment, Useful.UseWorldContainer.ConvertToWorldCont(cpLanding.Position), true);
		else
			destTransitPath = new SegProj(approach.Segment, Useful.UseWorldContainer.ConvertToWorldCont(approach.Location), false);
	}

	// may need to call when map is refreshed...
	// ... but only when I give up on the current path since otherwise I will undo the player's will
	public void SetLoiterPath(bool newLoiterPoint)
	{
		Vector3 origWorlPos = transform.position;
		// A new loiter point, or no loiter yet, uses the current position; otherwise the existing
		// loiter spot is kept.
		Vector3			destPos = newLoiterPoint || !IsLoiterPath ? origWorlPos : Useful.UseWorldContainer.ConvertToWorldSpace (destTransitPath.Location);
		
		// set pitch/altitude
		
		Vector3			orgPos = transform.position;
		Vector3			diffFlat = Useful.GetPlanarVector (destPos - orgPos, false);
		float			minPassFlightDist = diffFlat.magnitude;
		float			angleChange = Vector3.Angle (diffFlat, aircraftPhys.VeloNorm);
		if (angleChange > 20f)
		{
			minPassFlightDist = Mathf.Max (minPassFlightDist, APTurnRadius * angleChange * Mathf.Deg2Rad );
		}

		float			orgSafeAlt = GetSafeAltitude();
		float			minSlopeDown = orgPos.y - minPassFlightDist * PathsManager.SafeMaxSlopeDown;
		float			maxSlopeUp = orgPos.y + minPassFlightDist * PathsManager.SafeMaxSlopeUp;

		float			seaHeight = Useful.UseOriginY + Mathf.Max (APAltitude, orgSafeAlt);

		destPos.y = Mathf.Clamp (seaHeight, minSlopeDown, maxSlopeUp);

		Path			apPath = SetGoToPath (destPos, Vector3.zero, false, false);
		AddResumePathExtension(apPath);
		
		// DataBool false with no segment marks a loiter destination.
		destTransitPath = new SegProj(null, Useful.UseWorldContainer.ConvertToWorldCont(destPos), false, orgSafeAlt);
	}

	public void SetOrbitPath(Vector3 orbitPivotOnGnd, APOrbitParams orbitPrms)
	{
		DestroyTransitPath();

		Vector3			worldPos = transform.position;

		// The orbit center is held at the current height, clamped between the minimum and maximum
		// ground distance above the pivot.
		Vector3			aircraftGndPos = new Vector3 ( orbitPivotOnGnd.x, Mathf.Clamp (worldPos.y, orbitPivotOnGnd.y + orbitPrms.GndDistMin, orbitPivotOnGnd.y + orbitPrms.GndDistMax), orbitPivotOnGnd.z );
		int				pathId = PATH_ID_OFFSET + MissionObjectUniqueId;

		Path			newPath = Useful.UsePathsManager.GenerateOrbitPathEx(pathId, worldPos, transform.forward, 
																			 aircraftGndPos, orbitPrms.InnerRadius, orbitPrms.OuterRadius, 
																			 orbitPrms.GndDistMin, orbitPrms.SpeedLimit);
		SetTransitPath (newPath);
	}

#endregion

#region Flight Movement

	// path has to be set in Aircraft's Start function
	private void FixedUpdate ()
	{
		float dt = Time.fixedDeltaTime;

		if (dt <= 0f)
			return;
		
		// Path removal is deferred to here so that the setters and menu events never destroy the
		// path mid-update.
		if (toRemovePath)
		{
			SetNewPath((Path)null);
			DestroyTransitPath();
			toRemovePath = false;
		}
		
		if (canAutoReturn == 1)
		{
			Controllable ctrllble = Useful.UseCrtControllable;
			if (ctrllble.gameObject != gameObject)																				// if not current aircraft
			{
				Vector3			acPos = ctrllble.transform.position;
				// 40000 is 200 squared; this compares squared distances.
				if ( (acPos - transform.position).sqrMagnitude > 40000f )														// if further than 200 mtr
				{
					canAutoReturn = 2;
					if (!active)
					{
						Controllable ctrl = GetComponent<Controllable>();
						ctrl.State = ControlStatus.ExternalInput;
					}

					AutoPilotMode = true;				// selects a nearetst path anyway
					SetNearestLandingPath (acPos);
				}
			}
		}

	if (!active)
		{
			DebugUpdate(Vector3.zero, null);
			return;
		}

		if ( chasePoint.Path != null && !aircraftPhys.IsMostlyDestroyed)
		{
			// After a collision slowdown, speed climbs back at 30 m/s² toward APSpeed.
			if (APTempSpeed < APSpeed)
				APTempSpeed += 30 * dt;

			float		fwdSpeed = aircraftPhys.ForwardSpeed;
			float		decel = Useful.GetOutputFromGraph(fwdSpeed, SpeedDecel);

			// Deviation is read before the chase point update so ComputeAimDirection can derive
			// its rate of change.
			float 		prevDeviation = chasePoint.ProjSegmentAgent.ApproxDeviation;
			Vector3		targetPos = chasePoint.Update(dt, fwdSpeed, decel, 1f);

			// ### Aim Direction ###
			ComputeAimDirection (targetPos, fwdSpeed, prevDeviation, dt);

			// ### Steer ###
			
			float		directionSteer;
			float		magnitudeSteer;
			float		directionAngle;
			ComputeSteerParams(out directionSteer, out magnitudeSteer, out directionAngle);

			// ### Roll / Pitch / Yaw / Gear ###
			
			float		roll;
			float		pitch;
			float		yaw;
			bool		gear;
			int			pitchAbsolute;
			ComputeYawPitchRollGear(directionSteer, magnitudeSteer, out roll, out pitch, out yaw, out gear, out pitchAbsolute);

			// ### Acceleration ###
			
			float		velAlignmentFactor = 1f - 0.5f * magnitudeSteer;
			float		throttle;
			float		brakes;
			bool		reversers;
			ComputeThrottleBrakesReversers(decel, velAlignmentFactor, directionAngle, out throttle, out brakes, out reversers);

			// ### Apply Params to the Aicraft ###
			
			if (aircraftPhys.Reversers != reversers)
				aircraftPhys.ToggleReverserState ();
			if (aircraftPhys.GearDown != gear && !aircraftPhys.GearAnimPlaying)
				aircraftPhys.ToggleLandingGear ();

			aircraftPhys.Move (dt, roll, pitch, yaw, throttle, brakes, true, pitchAbsolute, true);
			chasePoint.VelAlignmentFactor = 1f - 0.8f * magnitudeSteer;

			// ### Collisions ###
			AvoidCollisions (dt);
			RefreshCheckpointPath ();
		}
		else
		{
			float		brakes = 0f;					// pitch down is needed to accelerate on ground (so no difference in flight)
			// With no path or a destroyed aircraft, it holds flight pitch and throttle, braking on
			// the ground only in autopilot.
			float		pitch = aircraftPhys.IsGrounded ? 0 : aircraftPhys.PitchAngleInFlightOffset * Mathf.Deg2Rad;
			if (aircraftPhys.IsGrounded && AutoPilotMode)
			{
				brakes = 1f;
				if (aircraftPhys.Reversers)
					aircraftPhys.ToggleReverserState ();
			}

			aircraftPhys.Move (dt, 0, pitch, 0, aircraftPhys.Throttle, brakes, true, 1, true);
		}
	}

#endregion

#region Flight Control

	void ComputeAimDirection(Vector3 posTarget, float speed, float prevDeviation, float dt)
	{
		Vector3 		aicraftPos = PathPivot.position;
		Vector3?		posTargetFar = null;

		if (!aircraftPhys.IsGrounded)
		{
			// compute my desired flight direction in world space based on path as well as speed (roll / G force / deviation are all at play here)
			SegProj			aheadSegProj = chasePoint.ProjSegmentAgent;
			float			deviation = aheadSegProj.ApproxDeviation;
			float			distHoriz = aheadSegProj.HDist;
			// The look-ahead grows with deviation, so a far-off aircraft aims farther along the
			// path.
			float			maxAheadDir = Mathf.Max (AimDistAheadMin, deviation);
			aheadSegProj = chasePoint.GetPositionAhead(maxAheadDir);
			pathDirAhead = aheadSegProj.Segment.GetNormalDirection(aheadSegProj.RelativeLoc);

			Vector3			dir;
			Vector3			diffAhead;

			if (!highGManeuver)
			{
                // ### Close Target ---------------------------
                if (!chasePoint.Segment.PrmsIsOfKind(PathSegment.ParamKind.Runway))
				{
					diffAhead = aheadSegProj.Location - aicraftPos;
					dir = diffAhead.normalized;

					// if "exactly" same direction: don't compute a direction we don't need
					if (Vector3.Dot (pathDirAhead, dir) < 0.999f)
					{
						Vector3				diffInDirs = pathDirAhead - dir;
						Vector3				dir2 = diffInDirs.normalized;
	
						// first compute how much my aiming height should increase / decrease due to deviation or tolerance to it
						float		deviationRate = (deviation - prevDeviation) / dt;
						float		negativeFactor = chasePoint.ProjSegmentAgent.IsInside ? DeviationAllowNegative : 0f;

						// Full weight at DeviationClose, none at DeviationFar. Inside the path,
						// negativeFactor lets the weight go down to -negativeFactor.
						float		deviationFactor = Mathf.InverseLerp (DeviationFar, DeviationClose, deviation);
						deviationFactor = deviationFactor * ( 1.0f + negativeFactor ) - negativeFactor;

						// A falling deviation (negative rate) pushes the factor toward
						// DeviationFactorMax.
						deviationFactor *= deviation * Mathf.Lerp(DeviationFactorMin, DeviationFactorMax, -deviationRate);	// value will be used to determine acceptable height diff

						if (crtIntention == Intention.Landing)
						{
							Vector3     aircraftRight = transform.right;
							aircraftRight.y = Mathf.Abs(aircraftRight.y);

							float sideWind = aircraftPhys.LateralWind;
							float sideWindSign = Mathf.Sign(sideWind);

							// Crosswind offset: scales with sign and strength (full at 10), so the
							// aim shifts and the nose turns into the wind.
							float		deviationSideFactor =
								distHoriz * Mathf.InverseLerp(DeviationFar, DeviationClose, distHoriz) * sideWindSign * Mathf.InverseLerp(0, 10, sideWind * sideWindSign) * DeviationWindFactor;	// causes nose to turn to the side of the wind

							posTarget = aheadSegProj.Location + dir2 * deviationFactor - aircraftRight * deviationSideFactor;
						}
						else
							posTarget = aheadSegProj.Location + dir2 * deviationFactor;
					}
					else
					{
						posTarget = aheadSegProj.Location;
					}
				}
				else
				{
					posTarget = aheadSegProj.Location;		// runway will often go perpendicular if we take "ahead" into account
				}

                aimDirClose = posTarget - aicraftPos;
                

				// ### Far Target ------------------------------

				if (AimDistAheadMed > maxAheadDir)													// if "close" and "far" results were not the same, determine "far"
				{
					aheadSegProj = chasePoint.GetPositionAhead(AimDistAheadMed);
					aimDirFar = aheadSegProj.Location - aicraftPos;
					posTargetFar = aheadSegProj.Location;
				}
				else
					aimDirFar = aimDirClose;
			}
			else	// ### "Far" Target when High G-Load ------------------
			{
				posTarget = aheadSegProj.Location + Vector3.up * UpOffsetHighGManeuver;

                // ### Close Target = far target (for G limit override) ----------------

				aimDirClose = aimDirFar = posTarget - aicraftPos;
								
				// ... search up to AimDistAheadMax for the minimum forward component

				float	dist = maxAheadDir;
				float  	minDot = float.MaxValue;
				// Steps node by node out to AimDistAheadMax and picks the point least ahead of the
				// nose as the far aim.
				while (dist < AimDistAheadMax)
				{
					Vector3	currNodePos = chasePoint.GetNodesPositionAhead (ref dist);

					if (dist > AimDistAheadMax)
					{
						currNodePos = chasePoint.GetPositionAhead(AimDistAheadMax).Location;
					}

					Vector3 diffCurPos = currNodePos - aicraftPos;

					float dp = Vector3.Dot(transform.forward, diffCurPos.normalized);

					if (minDot > dp)
					{
						aimDirFar = diffCurPos;
						minDot = dp;
						posTargetFar = currNodePos;
					}
				}
			}
		}
		else		// ### Ground - Take Off and Runway ---------
		{
			pathDirAhead = transform.forward;
			aimDirClose = aimDirFar = posTarget - aicraftPos;
		}
		
		DebugUpdate(posTarget, posTargetFar);
	}

	void ComputeSteerParams(out float directionSteer, out float magnitudeSteer, out float directionAngle)
	{
		// The threshold is compared against a squared length.
		if ((aircraftPhys.IsGrounded || crtIntention == Intention.TakeOff) && aimDirClose.sqrMagnitude > MinDistThreshold)
		{
			Vector3		hpAim = Useful.GetPlanarVector (aimDirClose, true);
			Vector3		planarForward = Useful.GetPlanarVector (transform.forward, true);
			Vector3		cross = Vector3.Cross(planarForward, hpAim);
			
			directionSteer = cross.y < 0 ? -1 : 1;

			directionAngle = Mathf.Acos (Mathf.Clamp (Vector3.Dot(planarForward, hpAim), -1f, 1f));

			// 90° or more gives full steering magnitude.
			magnitudeSteer = Mathf.Min (2.0f * directionAngle / Mathf.PI, 1f);				// angle between 0 and PI (target point is within 180 deg of where I'm looking)
		}
		else
		{
			directionSteer = magnitudeSteer = directionAngle = 0f;
		}		

	}

	void ComputeYawPitchRollGear(float directionSteer, float magnitudeSteer, out float roll, out float pitch, out float yaw, out bool gear, out int pitchAbsolute)
	{
		float		fwdSpeed = aircraftPhys.ForwardSpeed;

        if (crtIntention == Intention.TakeOff)
		{
			float groundDist = aircraftPhys.GroundDist;

			// gear up
			gear = (groundDist < 10.0f);
			// Below stall speed the nose is held level; up to take-off speed or clearance it uses
			// the mean of the take-off and optimal angles of attack.
			if (fwdSpeed < aircraftPhys.StallSpeed)
            {
                pitch = 0;  
			}
			else 
            if (fwdSpeed < aircraftPhys.TakeOffSpeed || groundDist < aircraftPhys.GroundClearance)
            {

				pitch = -(aircraftPhys.AngleOfAttackTakeOff + aircraftPhys.AngleOfAttackOptimal) * 0.5f * Mathf.Deg2Rad;
			}
            else
            {
                pitch = -aircraftPhys.AngleOfAttackOptimal * Mathf.Deg2Rad;
			}

			pitchAbsolute = 1;
			yaw = directionSteer * magnitudeSteer;		// SO far this is all we get steered with
			roll = 0f;

			// Switches to flying once higher than the aircraft's length and off the runway
			// segment.
			if (groundDist > aircraftPhys.Length && !chasePoint.Segment.PrmsIsOfKind(PathSegment.ParamKind.Runway))
			{
				crtIntention = Intention.Flying;
			}

            
            highGManeuver = false;
		}
        else
            if (aircraftPhys.IsGrounded)
        {
            
            yaw = directionSteer * magnitudeSteer;
           
                pitch = roll = 0;
            pitchAbsolute = 1;
            gear = true;
            if (chasePoint.Segment.PrmsStartTakeOff(chasePoint.RelLocSegment))
                OnStartTakeOff();
            highGManeuver = false;
        }		
        else
        {
			Vector3		aircraftForw = aircraftPhys.ForwardAxisAoA;
			Vector3		aircraftRight = aircraftPhys.FlatRight;
			Vector3		aircraftUp = Vector3.Cross(aircraftForw, aircraftRight);

			aimDirClose.Normalize();
			aimDirFar.Normalize();
			float		dotCloseOgFor = Vector3.Dot(aircraftForw, aimDirClose);
			float		dotFarOgFor = Vector3.Dot(aircraftForw, aimDirFar);
			float		maxDot;
			Vector3		fromAircraft;
			// The target more off-nose (lower dot) drives steering.
			if (dotCloseOgFor < dotFarOgFor)
			{
				maxDot = dotCloseOgFor;
				fromAircraft = aimDirClose;
			}
			else
			{
				maxDot = dotFarOgFor;
				fromAircraft = aimDirFar;
			}

			Vector3		planarCross = fromAircraft - aircraftForw * maxDot;

            float		pitchProj = Vector3.Dot(aircraftRight, planarCross);
			float		pitchProjAbs = Mathf.Abs (pitchProj);
			float		angleUp = Vector3.Angle(aircraftUp, planarCross) * Mathf.Deg2Rad;
			float		rollAngle = aircraftPhys.RollAngle;
			float		rollAngleAbs = Mathf.Abs(rollAngle);
			
			// Roll flat when barely rolled and the target is nearly straight up or not to the
			// side, or when the target is far below and well beyond the current roll.
			bool		rollFlat = 	(rollAngleAbs < FlatRollMinAngle &&											// I'm nose up or down and rolling slightly
							 (angleUp < FlatRollMinAngle || pitchProjAbs < FlatDotLimit))
							|| (angleUp > FlatRollMaxAngle && angleUp - rollAngleAbs > RollThresholdMaxAngle );

			if ( rollFlat && crtIntention == Intention.Landing)
			{
				// return to angle of attack
				pitch = -(aircraftPhys.AngleOfAttack - (Vector3.Angle(fromAircraft, Vector3.up) - 90f) ) * Mathf.Deg2Rad;

				pitchAbsolute = 1;
				yaw = pitchProj * FlatYawFactor;
				roll = 0;
				
				highGManeuver = false;
			}
			else
			{																				// case: choose big roll / pitch angle		
				// limit roll if my forward projection dot is not good: not much forward speed or going backwards
				float		dirForward = Vector3.Dot(aircraftForw, pathDirAhead);
				if (!rollFlat)
					maxDot = (dirForward + maxDot) * 0.5f;

				if (ForceRollAngle == 0)
				{
					// Roll grows from 0 at a side component of 0.04 to full at 0.35, up to 40-80°
					// depending on Aggressivity.
					float		factor = Mathf.InverseLerp (0.04f, 0.35f, pitchProjAbs);
					roll = Mathf.Sign(pitchProj) * factor * Mathf.Lerp (40f, 80f, Aggressivity) * Mathf.Deg2Rad;
				}
				else
				{
					roll = ForceRollAngle * Mathf.Deg2Rad;
				}
				
				float 		upProj = Vector3.Dot(planarCross, transform.up);
				float		rightProj = Vector3.Dot(planarCross, transform.right);
				
				float		upSign = Mathf.Sign(upProj);
				float		rightSign = Mathf.Sign(rightProj);

				float		angleTargetToN = Mathf.Acos(Mathf.Clamp01(maxDot)) * Mathf.Rad2Deg;
				// Pitch and yaw scale from 0 when on target up to full at 10° off.
				float		minNormFactor = Mathf.InverseLerp(0, 10, angleTargetToN);

				upProj *= upSign;
				if (upProj > 0.000001f)
				{
					rightProj *= rightSign;
					if (rightProj > 0.000001f)
					{
						// The larger axis is normalized to minNormFactor; the other keeps the
						// ratio.
						if (upProj > rightProj)
						{
							rightProj *= minNormFactor / upProj;
							upProj = minNormFactor;
						}
						else
						{
							upProj *= minNormFactor / rightProj;
							rightProj = minNormFactor;
						}

						float		tyw = aircraftPhys.YawInputEffect * upProj;
						float		tpw = aircraftPhys.PitchInputEffect * rightProj;

						// Pitch and yaw are rescaled by control effectiveness so the weaker axis
						// sets the pace.
						if (tyw < tpw && tpw > 0.000001f)
						{
							pitch = -upSign * (tyw / tpw) * rightProj;
							yaw = rightSign * rightProj;
						}
						else if (tyw > 0.000001f)
						{
							pitch = -upSign * upProj;
							yaw = rightSign * (tpw / tyw) * upProj;
						}
						else
						{
							pitch = 0;
							yaw = 0;
						}
					}
					else
					{
						pitch = -upSign * minNormFactor;
						yaw = 0;
					}
				}
				else
				{
					pitch = 0;
					yaw = rightSign * minNormFactor;
				}
			
				pitchAbsolute = 0;

				bool		highGRoll = Mathf.Abs(roll) > RollAngleHighGManeuver;
				// Large roll, a path more than about 32° off, or a strong nose-down triggers the
				// high-G mode on the next frame.
				highGManeuver = dirForward < 0.85f ||		// or I'm gonna go the wrong way, nose up, and loose speed
								pitch < -0.7f ||			// I'm gonna pitch nose down too much
								highGRoll;
			}

			if (crtIntention != Intention.Landing)
			{
				gear = false;
				if (chasePoint.VerifyOnFinalApproach())
					OnStartLanding();
			}
			else
			{
				// Once down, the gear stays down; otherwise it drops at 1 below the gear warning
				// speed.
				gear = aircraftPhys.GearDown ? true : fwdSpeed <= aircraftPhys.GearUpWarningSpeed - 1;
			}

		}
		
		// Yaw moves 70% toward the new value each step, smoothing the input.
		yaw = Mathf.Lerp (aircraftPhys.YawInputRaw, yaw, 0.7f);
        
    }

	void ComputeThrottleBrakesReversers(float deceleration, float velAlignmentFactor, float directionAngle, out float throttle, out float brakes, out bool reversers)
	{
		float		speedCrtFwd = aircraftPhys.ForwardSpeed;
		float		distAhead = chasePoint.CurrentDistance;
		float		crtSegmentSpeed;
		bool		isGrounded = aircraftPhys.IsGrounded;
		float		landingSpeed = aircraftPhys.LandingSpeedOnWind;

		if (crtIntention == Intention.Landing)
		{
			if (isGrounded)
				crtSegmentSpeed = chasePoint.HasSpeedLimitOnSegment ? chasePoint.CurrentSpeedLimitOnSegment : 22.222223f;		// 80 km/h
			else
				crtSegmentSpeed = highGManeuver ? aircraftPhys.FullLiftSpeed : landingSpeed;
		}
		else
		{
			crtSegmentSpeed = APTempSpeed;
		}

		float		wantedSpeed = Mathf.Min(crtSegmentSpeed, chasePoint.FutureWantedSpeed) * velAlignmentFactor;
		// Full braking when nearly stopped at the end, or close with the target behind.
		if (wantedSpeed <= 0.01f && isGrounded && (distAhead < MinDistThreshold || (distAhead < 2f * MinDistThreshold && directionAngle >= Mathf.PI * 0.5f)) )
		{
			throttle = 0;
			brakes = 1;
			reversers = speedCrtFwd > 1;
		}
		else
		{
			// gives a bit of headway on the ground because we are more likely to keep up with decel
			float		stopDecel = isGrounded ? deceleration * 0.8f : deceleration;
			// The speed allowed now so as to reach wantedSpeed after distAhead at this decel. With
			// decel negative, 10² - 2*100*(-5) = 1100, about 33.2.
			float		maxNeededAtStop = Mathf.Sqrt(wantedSpeed * wantedSpeed - 2.0f * distAhead * stopDecel);
			
			float		crtSpeedAlignment = Mathf.Min (crtSegmentSpeed, chasePoint.CurrentWantedSpeed) * velAlignmentFactor;

			if (crtSpeedAlignment < maxNeededAtStop)
				maxNeededAtStop = crtSpeedAlignment;

			if (!isGrounded && maxNeededAtStop < landingSpeed)
				maxNeededAtStop = landingSpeed;

			// 1 = more thrust to get more speed
			float		thrustStop;

			if (crtIntention != Intention.Flying || chasePoint.HasSpeedLimitOnSegment || Aggressivity < 1f)		// basic adjustment
			{
				thrustStop = highGManeuver ? 1f : aircraftPhys.ComputeThrottleForSpeed(maxNeededAtStop);

				if (crtIntention == Intention.Flying && aircraftPhys.ThrottleInput > thrustStop)
					thrustStop = Mathf.Lerp (aircraftPhys.ThrottleInput, thrustStop, 0.005f);
			}
			else
				thrustStop = 1f;

			if (speedCrtFwd >= maxNeededAtStop)
			{
				// Braking ramps in fully at 4 m/s over the target.
				brakes = Mathf.InverseLerp(0, 4, speedCrtFwd - maxNeededAtStop);	// controls ramp up curve
				if (isGrounded)
				{
					if (speedCrtFwd - wantedSpeed > 4)
					{
						throttle = 0;
						reversers = true;
					}
					else
					{
						throttle = thrustStop;
						reversers = false;
					}
				}
				else
				{
					throttle = thrustStop;
					reversers = false;
				}
			}
			else
			{
				// Throttle reaches full at 1.5 m/s under the target.
				throttle = Mathf.Lerp(thrustStop, 1f, (maxNeededAtStop - speedCrtFwd) / 1.5f);
				brakes = 0;
				reversers = false;
			}
		}
	}

#endregion

#region Debug Methods

	void DebugUpdate(Vector3 posTarget, Vector3? posTargetFar)
	{
		if (DebugShowChasePoint != 0 && debugChasePoint != null)
		{	
			if (active)
			{
				// 1 means markers are shown; -1 after hiding, so hiding happens only once.
				DebugShowChasePoint = 1;

				debugChasePoint.gameObject.SetActive(true);
				debugChasePoint.position = posTarget;
				if (posTargetFar.HasValue)
				{
					debugChasePointFar.position = posTargetFar.Value;
					debugChasePointFar.gameObject.SetActive(true);
				}
				else
					debugChasePointFar.gameObject.SetActive(false);

				if (debugLinesParent != null)
				{
					int				segPart = 0;
					LinkedListNode<PathSegment>	crtNode = chasePoint.SegmentsSpan.Last;

					foreach (Transform childLine in debugLinesParent)
					{
						if (crtNode != null)
						{
							PathSegment		crtSeg = crtNode.Value;
							float			scaleY;
							Vector3			lcPosition;
							Vector3			upDir;
							// Each segment uses three lines (start, middle, end), drawn from the
							// last segment backward.
							if (segPart == 2)
							{
								scaleY = crtSeg.EndLength * 0.5f;
								upDir = crtSeg.PointEnd.Forward;
								lcPosition = crtSeg.PointEnd.Position - upDir * scaleY;
								crtNode = crtNode.Previous;
								segPart = 0;
							}
							else
							{
								if (segPart == 0)
								{
									scaleY = crtSeg.StartLength * 0.5f;
									upDir = crtSeg.PointStart.Forward;
									lcPosition = crtSeg.PointStart.Position + upDir * scaleY;
								}
								else
								{
									scaleY = crtSeg.MidLengthHalf;
									upDir = crtSeg.Forward;
									lcPosition = crtSeg.Position;
								}

								segPart++;
							}

							childLine.position = lcPosition;
							childLine.rotation = Quaternion.LookRotation(upDir);
							childLine.RotateAround(lcPosition, childLine.right, 90f);

							Useful.ChangeTransformLocalScale(childLine, Useful.ElemName.Y, new float[] { scaleY });

							childLine.gameObject.SetActive(true);
						}
						else
							childLine.gameObject.SetActive(false);
					}
				}

			}
			else
			{
				// hide once after deactivation
				if (DebugShowChasePoint == 1)
				{
					debugChasePoint.gameObject.SetActive(false);
					debugChasePointFar.gameObject.SetActive(false);

					if (debugLinesParent != null)
					{
						foreach (Transform childLine in debugLinesParent)
						{							
							childLine.gameObject.SetActive(false);
						}
					}

					DebugShowChasePoint = -1;
				}

			}

		}
	}

	// put in and get speed*angle decel from for a few runs, then put in initial AircraftPhys: through get/set on inspector
	void TempMeasureDecelerations(float dt)
	{
		
		if (averageDecels == null)
		{
			if (aircraftPhys.BrakesInput < 1f)
				return;

			averageDecels = new Useful.Averager[TestSpeedDecel.Length];
			for (int i = averageDecels.Length - 1; i >= 0; i--)
				averageDecels[i] = new Useful.Averager();
		}
		
		float	speedKmH = aircraftPhys.ForwardSpeed * 3.6f;
		
		float	decel = Vector3.Dot(aircraftPhys.Acceleration, aircraftPhys.Forward);
		
		if (speedKmH > 0.1f)
		{
			for (int i = 0; i < TestSpeedDecel.Length; i++)
			{
				float maxSpeedKmH = TestSpeedDecel[i].x;
				
				// Each sample goes to the first bucket whose speed bound is at least the current
				// speed.
				if (speedKmH <= maxSpeedKmH)
				{
					averageDecels[i].AddDataPoint(decel);
					TestSpeedDecel[i].y = averageDecels[i].CrtAverage;
					break;
				}
			}
		}
	}

#endregion

#region Enums

	// can adjust throttle and speed as needed - for the moment, we keep it simple - stop, de-stop, and go on path speeds for all intentions and speeds
	private enum Intention
	{
		Landing = 0,
		TakeOff = 1,
		Flying = 2,

		Undefined = 255
	};

#endregion
}
