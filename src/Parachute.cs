using UnityEngine;

/// <summary>
/// A parachute for a falling body (a person, a cargo item, a vehicle). Deploy opens it; while
/// open, UpdateState (every physics step) brings the body's velocity towards a steady descent,
/// gliding and turning with the inputs when it is steerable, and packs it again on landing.
/// </summary>
public class Parachute : MonoBehaviour
{
	public enum ParachuteState
	{
		Packed = 0,
		Open
	}

	public Rigidbody Body;						// null: the rigidbody above it, when deployed
	public GameObject Canopy;					// shown while open
	[Space(5f)]
	public float MinFallSpeedForDeploy = 8f;	// [m/s]
	public float DescentSpeed = 5f;				// [m/s]
	public bool Steerable = true;
	public float GlideSpeed = 6f;				// [m/s] forward, when steerable
	public float MoveSpeedChange = 3f;			// [m/s] added by full move or strafe input
	public float TurnSpeed = 60f;				// [deg/s] at full turn input
	[Space(5f)]
	public float OpenTime = 1.5f;				// [s] until it holds fully
	public float Responsiveness = 1.5f;			// [1/s] how fast the velocity follows
	public float LandedHeight = 0.6f;			// [m] above the ground it counts as landed
	public float StillTimeToLand = 0.5f;		// [s] not falling this long also counts as landed

	private float timeOpen;
	private float stillTime;

	public ParachuteState State { get; private set; }


	private void Awake()
	{
		if (Canopy != null)
			Canopy.SetActive(false);
	}


	public void Deploy()
	{
		if (State == ParachuteState.Open)
			return;
		// The body is found at the first step: a cargo item deploys while still in its bay, before
		// it has a rigidbody of its own.

		State = ParachuteState.Open;
		timeOpen = 0f;
		stillTime = 0f;
		if (Canopy != null)
			Canopy.SetActive(true);
	}


	/// <summary>
	/// One physics step; true when the body has landed (the parachute is then packed).
	/// </summary>
	public bool UpdateState(float dt, float move, float strafe, float turn)
	{
		if (State != ParachuteState.Open)
			return false;
		if (Body == null)
			Body = GetComponentInParent<Rigidbody>();
		if (Body == null || Body.isKinematic)
			return false;

		timeOpen += dt;
		Transform t = Body.transform;
		Vector3 vel = Body.velocity;

		if (HasLanded(t.position, vel, dt))
		{
			DeflateCleanup(false);
			return true;
		}

		float openFactor = OpenTime > 0f ? Mathf.Clamp01(timeOpen / OpenTime) : 1f;
		float lerp = Mathf.Clamp01(Responsiveness * dt) * openFactor;

		Vector3 wanted;
		if (Steerable)
		{
			Vector3 fwd = Useful.GetPlanarVector(t.forward, true);
			Vector3 right = Useful.RotateVectorInPlane90(fwd, 1f);
			wanted = fwd * (GlideSpeed + move * MoveSpeedChange) + right * (strafe * MoveSpeedChange);
		}
		else
			wanted = Vector3.zero;

		Vector3 change = (wanted - Useful.GetPlanarVector(vel, false)) * lerp;
		// the canopy's drag grows with the square of the fall speed and balances gravity at
		// DescentSpeed (it never pushes up)
		float fall = -vel.y;
		if (fall > 0f && DescentSpeed > 0f)
		{
			float ratio = fall / DescentSpeed;
			float up = Useful.Gravity * ratio * ratio * openFactor * dt;
			change.y = Mathf.Min(up, Mathf.Max(0f, fall - DescentSpeed) + Useful.Gravity * dt);
		}
		Body.AddForce(change, ForceMode.VelocityChange);

		// hangs upright, turning with the input
		Vector3 heading = Useful.GetPlanarVector(t.forward, true);
		if (heading == Vector3.zero)
			heading = Vector3.forward;
		if (Steerable && turn != 0f)
			heading = Useful.RotateVectorInPlane(heading, turn * TurnSpeed * dt);
		Body.angularVelocity = Vector3.zero;
		Body.MoveRotation(Quaternion.LookRotation(heading));
		return false;
	}


	/// <summary>
	/// Packs the parachute (immediately: without waiting for anything, e.g. when the person gets
	/// into a vehicle).
	/// </summary>
	public void DeflateCleanup(bool immediately)
	{
		State = ParachuteState.Packed;
		timeOpen = 0f;
		stillTime = 0f;
		if (Canopy != null)
			Canopy.SetActive(false);
	}


	private bool HasLanded(Vector3 pos, Vector3 vel, float dt)
	{
		RaycastHit hit;
		int mask = Useful.MaskEnviro | (1 << Useful.ProxyCollidersLayer) | (1 << Useful.VehiclesLayer) | (1 << Useful.AircraftLayer);
		// not the body itself
		mask &= ~(1 << Body.gameObject.layer);
		if (Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out hit, LandedHeight + 0.5f, mask, QueryTriggerInteraction.Ignore)
			&& hit.rigidbody != Body)
			return true;

		if (Useful.UseWorldContainer != null && pos.y <= Useful.UseWorldContainer.GetWaterY(pos))
			return true;

		// stopped falling on something the ray did not see
		if (timeOpen > OpenTime && vel.y > -0.2f)
		{
			stillTime += dt;
			return stillTime >= StillTimeToLand;
		}
		stillTime = 0f;
		return false;
	}
}
