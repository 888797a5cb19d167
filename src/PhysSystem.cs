using UnityEngine;

/// <summary>
/// Base of the physical systems a Controllable drives (aircraft, vehicles, persons). It floats
/// (Floatable) and keeps the values the panels, the AI and the missions read: speeds, heading,
/// ground distance, the destruction state. Subclasses set Velo, Acceleration, ForwardSpeed and
/// FwdAndBackSpeed in their physics step, or override the getters.
/// </summary>
public abstract class PhysSystem : Floatable
{
	public enum MobilityState
	{
		Mobile = 0,
		Immobilized
	}

	private const float GroundRayLift = 0.5f;
	private const float GroundRayLength = 5000f;
	// What a person's feet stand on: the ground, structures, a hold's floor, vehicles, wrecks.
	private const int FeetMask = Useful.MaskEnviro | (1 << Useful.ProxyCollidersLayer) | (1 << Useful.VehiclesLayer) | (1 << Useful.WrecksLayer);

	private bool floatableReady;
	private float groundDist;
	private int groundDistFrame = -1;

	public abstract PhysTypeSystem TypeSystem { get; }

	public virtual float Velo { get; protected set; }
	public virtual Vector3 Acceleration { get; protected set; }
	public virtual float ForwardSpeed { get; protected set; }
	/// <summary>
	/// Signed speed along the forward axis (negative when moving backwards).
	/// </summary>
	public virtual float FwdAndBackSpeed { get; protected set; }

	public Vector3 Velocity { get { return ownRigid != null ? ownRigid.velocity : Vector3.zero; } }
	public Vector3 Position { get { return transform.position; } }
	public Vector3 Forward { get { return transform.forward; } }
	public Rigidbody OwnRigid { get { return ownRigid; } }

	public virtual Vector3 Dimensions { get { return Vector3.one; } }
	public virtual ProxyColliders ProxyColl { get { return null; } }

	/// <summary>
	/// Compass heading in degrees (0 = +z, 90 = +x).
	/// </summary>
	public virtual float Heading { get; protected set; }

	/// <summary>
	/// Distance down to the ground or the water below. The base measures it with a ray at most once
	/// a frame; a subclass may set it from its own measure.
	/// </summary>
	public virtual float GroundDist
	{
		get
		{
			if (groundDistFrame != Time.frameCount)
			{
				groundDistFrame = Time.frameCount;
				groundDist = MeasureGroundDist();
			}
			return groundDist;
		}
		protected set
		{
			groundDist = value;
			groundDistFrame = Time.frameCount;
		}
	}

	public virtual MobilityState Mobility { get; protected set; }

	public float AdditionalDragFactor { get; set; }
	public bool IsMostlyDestroyed { get; set; }
	public bool IsBodyDestroyed { get; set; }
	public virtual bool IsFullyDestroyed { get; set; }


	/// <summary>
	/// Puts the rigidbody's centre of mass and inertia back after its colliders changed (gear,
	/// cargo). The base lets the rigidbody keep what it has.
	/// </summary>
	public virtual void ResetRigidbodyParams()
	{
	}


	public virtual void SendWarningEventMessage(WarningsDisplay.WarnType warnType)
	{
	}


	protected override void FixedUpdate()
	{
		if (Useful.UseWorldContainer == null)
			return;

		if (!floatableReady)
			InitFloatable();

		base.FixedUpdate();

		if (TypeSystem == PhysTypeSystem.Person)
			StandOnFeet();
	}


	/// <summary>
	/// A person stands on what is under its feet (PersonPhysics moves it along the surface and
	/// leaves its fall to gravity): sunk into it, it is put back on it and stops moving into it; a
	/// hold's floor carries it up and down with its craft.
	/// </summary>
	private void StandOnFeet()
	{
		if (ownRigid == null || ownRigid.isKinematic)
			return;

		// from the waist, and from as high as it fell in this step, down to its feet
		Vector3 pos = transform.position;
		Vector3 vel = ownRigid.velocity;
		float above = 1f + Mathf.Max(0f, -vel.y * Time.fixedDeltaTime);
		RaycastHit hit;
		if (!Physics.Raycast(pos + Vector3.up * above, Vector3.down, out hit, above + PersonPhysics.HumanRadius, FeetMask, QueryTriggerInteraction.Ignore))
			return;

		ProxyColliders proxy = hit.rigidbody != null ? hit.rigidbody.GetComponent<ProxyColliders>() : null;
		Rigidbody carrier = proxy != null ? proxy.LinkedRigid : hit.rigidbody;
		float surfaceVY = carrier != null ? carrier.GetPointVelocity(hit.point).y : 0f;
		pos.y = hit.point.y + PersonPhysics.HumanRadius;
		transform.position = pos;
		if (vel.y < surfaceVY)
		{
			vel.y = surfaceVY;
			ownRigid.velocity = vel;
		}
	}


	/// <summary>
	/// The subclasses' own Awake and ExplicitInit skip Floatable's, so its floaters, rigidbody and
	/// damageable are set up here, once, before the first floating step.
	/// </summary>
	protected void InitFloatable()
	{
		if (floatableReady)
			return;
		floatableReady = true;

		if (ownRigid == null)
			ownRigid = GetComponent<Rigidbody>();
		if (damageable == null)
			damageable = GetComponent<Damageable>();

		// Floatable's own init runs once whatever the subclass did with the shared flag.
		bool wasInitialized = initialized;
		initialized = false;
		base.ExplicitInit();
		initialized = wasInitialized;
	}


	protected override bool TryApplyDamage(Floater floater, bool damaged, float vSpeed, float hSpeed)
	{
		// Without a Damageable a floater can't be damaged.
		if (damageable == null)
			return false;
		return base.TryApplyDamage(floater, damaged, vSpeed, hSpeed);
	}


	/// <summary>
	/// Distance down from the origin to the ground (to the water too, when includeWater).
	/// </summary>
	protected float MeasureGroundDist(bool includeWater = true)
	{
		Vector3 pos = transform.position;
		RaycastHit hit;
		float dist = GroundRayLength;
		if (Physics.Raycast(pos + Vector3.up * GroundRayLift, Vector3.down, out hit, GroundRayLength, Useful.MaskEnviro, QueryTriggerInteraction.Ignore))
			dist = hit.distance - GroundRayLift;

		// The water counts as ground.
		if (includeWater && Useful.UseWorldContainer != null)
		{
			float waterDist = pos.y - Useful.UseWorldContainer.GetWaterY(pos);
			if (waterDist < dist)
				dist = waterDist;
		}
		return dist;
	}
}
