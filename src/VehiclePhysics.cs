using System;
using UnityEngine;

/// <summary>
/// A ground vehicle (4x4, flatbed, APC). Driven through Move (throttle, brakes, steering) by its
/// user or AI input, with a plain model (drive force, brakes, grip, turn by the steering angle).
/// Carried in a cargo bay it is Immobilized: kinematic, kept at a place on the bay's pivot
/// (GetPosOnProxy, ChangePosOnProxy) until it is dropped out or driven out (EndImmobilized).
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class VehiclePhysics : PhysSystem
{
	public Vector3 Size = new Vector3(2.2f, 2f, 5f);		// [m] width, height, length
	public Vector3 CenterOfMass = new Vector3(0f, 0.3f, 0f);
	public float WheelBase = 3f;							// [m]
	public float GroundClearance = 0.5f;					// [m] origin above the ground when standing
	[Space(5f)]
	public float MaxSpeed = 90f;							// [km/h] -> m/s
	public float MaxReverseSpeed = 20f;						// [km/h] -> m/s
	public float MaxAcceleration = 4f;						// [m/s²] of the plain model
	public float MaxBrakeDeceleration = 8f;					// [m/s²] of the plain model
	public float LateralGrip = 8f;							// [1/s] how fast sideways sliding stops
	[Space(5f)]
	public float MaxSteerAngle = 35f;						// [deg]
	public float SteerSpeed = 90f;							// [deg/s]
	public float SteerAngleAtMaxSpeed = 8f;					// [deg]
	public float ThrottleChangeRate = 2f;					// [1/s]
	[Space(5f)]
	public Collider ImmobilizedCollider;					// on while carried in a cargo bay
	public Useful.EventReceivers[] WarningEventReceivers;

	private const float PlainSpring = 60f;					// [1/s²]
	private const float PlainDamper = 12f;					// [1/s]
	private static readonly float PlainSpringSag = Useful.Gravity / PlainSpring;

	private Vector3 prevVelocity;
	private float steerInput;
	private float throttleWanted;
	private float brakesInput;
	private Vector3 posOnProxy;
	private Quaternion rotOnProxy = Quaternion.identity;

	public override PhysTypeSystem TypeSystem { get { return PhysTypeSystem.Vehicle; } }
	public override Vector3 Dimensions { get { return Size; } }

	public CargoBay InsideCargoBay { get; set; }
	public float ThrottleInput { get; private set; }
	public float CrtSteerAngle { get; private set; }
	public bool Reverse { get; set; }
	/// <summary>
	/// 0 off, 1 on (the brakes hold the vehicle when there is no throttle), 2 on and braking now.
	/// </summary>
	public int AutoBrakes { get; private set; }
	public bool IsGrounded { get { return Mobility == MobilityState.Immobilized || GroundDist < GroundClearance + 0.3f; } }

	public bool CanBeDriven { get { return !IsMostlyDestroyed && !InWater; } }

	/// <summary>
	/// Out of a cargo bay it can always go; in one, the bay must be open on the ground and still.
	/// </summary>
	public bool CanExitCargoBay
	{
		get
		{
			CargoBay bay = InsideCargoBay;
			if (bay == null || Mobility != MobilityState.Immobilized)
				return true;
			PhysSystem carrier = bay.PhysSystem;
			bool onGround = carrier == null || (carrier.GroundDist < 2f && carrier.Velo < 1f);
			return onGround && bay.IsRampOrFlatDoorOpen(false);
		}
	}

	public bool CanLeaveVehicleHere
	{
		get
		{
			if (Mobility == MobilityState.Immobilized)
				return true;
			return !InWater && IsGrounded && Mathf.Abs(FwdAndBackSpeed) < 2f;
		}
	}


	public override void ExplicitInit()
	{
		if (initialized)
			return;

		ownRigid = GetComponent<Rigidbody>();
		damageable = GetComponent<Damageable>();
		MaxSpeed *= Useful.KmhToMs;
		MaxReverseSpeed *= Useful.KmhToMs;
		AutoBrakes = 1;
		AdditionalDragFactor = 1f;
		InitFloatable();
		initialized = true;
	}


	protected override void Awake()
	{
		ExplicitInit();
	}


	private void Start()
	{
		ResetRigidbodyParams();

		// Placed in a cargo bay as cargo (the mission's loading): carried from now on.
		CargoItem item = GetComponent<CargoItem>();
		if (item != null && item.InsideCargoBay != null && Mobility == MobilityState.Mobile && !item.InDropOut)
		{
			Transform pivot = item.InsideCargoBay.Pivot;
			bool reversed = pivot != null && Vector3.Dot(transform.forward, pivot.forward) < 0f;
			Immobilize(item.InsideCargoBay, item.CrtLongitude, item.CrtLatitude, reversed);
		}
	}


	public override void ResetRigidbodyParams()
	{
		if (ownRigid != null)
			ownRigid.centerOfMass = CenterOfMass;
	}


	/// <summary>
	/// The inputs for the next physics steps: steer -1..1 (right positive), throttle 0..1 (along
	/// Reverse's way), brakes 0..1.
	/// </summary>
	public void Move(float dt, float steer, float throttle, float brakes)
	{
		steerInput = Mathf.Clamp(steer, -1f, 1f);
		throttleWanted = Mathf.Clamp01(throttle);
		brakesInput = Mathf.Clamp01(brakes);
	}


	public bool ToggleAutoBrakes()
	{
		AutoBrakes = AutoBrakes == 0 ? 1 : 0;
		return true;
	}


	/// <summary>
	/// Changes the way (forward or reverse); only when nearly still.
	/// </summary>
	public bool ToggleReverse()
	{
		if (Mathf.Abs(FwdAndBackSpeed) > 1f)
			return false;
		Reverse = !Reverse;
		return true;
	}


	#region Cargo bay
	/// <summary>
	/// Puts the vehicle in a cargo bay at longitude/latitude of its pivot (on its floor), looking
	/// forward along it (or back when reversed), kinematic until EndImmobilized.
	/// </summary>
	public void Immobilize(CargoBay bay, float longitude, float latitude, bool reversed = false)
	{
		InsideCargoBay = bay;
		Mobility = MobilityState.Immobilized;
		posOnProxy = new Vector3(latitude, 0f, longitude);
		rotOnProxy = reversed ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
		if (ownRigid == null)
			ownRigid = GetComponent<Rigidbody>();
		ownRigid.isKinematic = true;
		if (ImmobilizedCollider != null)
			ImmobilizedCollider.enabled = true;
		FollowProxy();
	}


	/// <summary>
	/// The vehicle's place in the bay: in world space, or in the bay pivot's space.
	/// </summary>
	public Vector3 GetPosOnProxy(bool world)
	{
		Transform pivot = BayPivot;
		if (!world)
			return posOnProxy;
		return pivot != null ? pivot.TransformPoint(posOnProxy) : transform.position;
	}


	/// <summary>
	/// Slides the vehicle along the bay by dLon meters and tilts it by tiltDeg (tail down).
	/// </summary>
	public void ChangePosOnProxy(float dLon, float tiltDeg)
	{
		posOnProxy.z += dLon;
		if (tiltDeg != 0f)
			rotOnProxy = Quaternion.AngleAxis(tiltDeg, Vector3.left) * rotOnProxy;
		FollowProxy();
	}


	public void RemoveImmobilizedCollider()
	{
		if (ImmobilizedCollider != null)
			ImmobilizedCollider.enabled = false;
	}


	/// <summary>
	/// Frees the vehicle from its cargo bay: dropped out (its velocity is then given by the caller)
	/// or driven out (it keeps the bay's velocity).
	/// </summary>
	public void EndImmobilized(bool drivenOut)
	{
		if (Mobility != MobilityState.Immobilized)
			return;

		CargoBay bay = InsideCargoBay;
		Mobility = MobilityState.Mobile;
		InsideCargoBay = null;
		RemoveImmobilizedCollider();

		ownRigid.isKinematic = false;
		ownRigid.angularVelocity = Vector3.zero;
		if (drivenOut && bay != null && bay.PhysSystem != null)
			ownRigid.velocity = bay.PhysSystem.Velocity;
		else
			ownRigid.velocity = Vector3.zero;
		prevVelocity = ownRigid.velocity;
	}


	private Transform BayPivot { get { return InsideCargoBay != null ? InsideCargoBay.Pivot : null; } }


	private void FollowProxy()
	{
		Transform pivot = BayPivot;
		if (pivot == null)
			return;
		transform.position = pivot.TransformPoint(posOnProxy);
		transform.rotation = pivot.rotation * rotOnProxy;
	}
	#endregion


	protected override void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;
		if (dt <= 0f)
			return;

		if (Mobility == MobilityState.Immobilized)
		{
			FollowProxy();
			Vector3 vel = InsideCargoBay != null && InsideCargoBay.PhysSystem != null ? InsideCargoBay.PhysSystem.Velocity : Vector3.zero;
			UpdateSpeeds(vel, dt);
			ThrottleInput = 0f;
			return;
		}

		base.FixedUpdate();
		UpdateSpeeds(ownRigid.velocity, dt);

		if (IsMostlyDestroyed)
		{
			throttleWanted = 0f;
			brakesInput = 1f;
			steerInput = 0f;
		}

		// throttle follows the wanted one at ThrottleChangeRate, brakes hold when it is 0
		ThrottleInput = Mathf.MoveTowards(ThrottleInput, throttleWanted, ThrottleChangeRate * dt);
		float brakes = brakesInput;
		if (AutoBrakes != 0)
		{
			bool hold = throttleWanted < 0.01f;
			AutoBrakes = hold ? 2 : 1;
			if (hold)
				brakes = Mathf.Max(brakes, Mathf.Abs(FwdAndBackSpeed) < 0.5f ? 1f : 0.3f);
		}

		// steering narrows with speed
		float speedFactor = Mathf.InverseLerp(0f, MaxSpeed, Mathf.Abs(FwdAndBackSpeed));
		float maxAngle = Mathf.Lerp(MaxSteerAngle, SteerAngleAtMaxSpeed, speedFactor);
		CrtSteerAngle = Mathf.MoveTowards(CrtSteerAngle, steerInput * maxAngle, SteerSpeed * dt);

		float sign = Reverse ? -1f : 1f;
		float maxSpeed = Reverse ? MaxReverseSpeed : MaxSpeed;
		float drive = (sign * FwdAndBackSpeed < maxSpeed) ? ThrottleInput * sign : 0f;

		SupportPlain();
		if (IsGrounded)
			DrivePlain(drive, brakes, dt);
	}


	private void UpdateSpeeds(Vector3 velocity, float dt)
	{
		Velo = velocity.magnitude;
		Acceleration = (velocity - prevVelocity) / dt;
		prevVelocity = velocity;
		FwdAndBackSpeed = Vector3.Dot(velocity, transform.forward);
		ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);
	}


	/// <summary>
	/// The vehicle stands on a plain suspension: a spring and damper keep its origin about
	/// GroundClearance above the ground.
	/// </summary>
	private void SupportPlain()
	{
		float dist = MeasureGroundDist(false);
		float compression = GroundClearance + PlainSpringSag - dist;
		if (compression <= 0f)
			return;

		Vector3 vel = ownRigid.velocity;
		float up = PlainSpring * compression - PlainDamper * vel.y;
		if (up > 0f)
			ownRigid.AddForce(Vector3.up * up, ForceMode.Acceleration);
	}


	/// <summary>
	/// Drive force along the forward, brakes against the motion, grip against sliding sideways,
	/// and the turn of a car of that wheel base.
	/// </summary>
	private void DrivePlain(float drive, float brakes, float dt)
	{
		Vector3 fwd = transform.forward;
		Vector3 right = transform.right;
		Vector3 vel = ownRigid.velocity;
		float fwdSpeed = Vector3.Dot(vel, fwd);

		Vector3 accel = fwd * (drive * MaxAcceleration);
		if (brakes > 0f && Mathf.Abs(fwdSpeed) > 0.01f)
		{
			float dec = Mathf.Min(brakes * MaxBrakeDeceleration, Mathf.Abs(fwdSpeed) / dt);
			accel -= fwd * (Mathf.Sign(fwdSpeed) * dec);
		}
		float sideSpeed = Vector3.Dot(vel, right);
		accel -= right * (sideSpeed * Mathf.Min(LateralGrip, 1f / dt));
		ownRigid.AddForce(accel, ForceMode.Acceleration);

		float yawRate = WheelBase > 0f ? fwdSpeed * Mathf.Tan(CrtSteerAngle * Mathf.Deg2Rad) / WheelBase : 0f;
		Vector3 angVel = ownRigid.angularVelocity;
		angVel.y = yawRate;
		ownRigid.angularVelocity = angVel;
	}
}
