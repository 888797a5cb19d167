using UnityEngine;

/// <summary>
/// A part torn off a craft, kept by the DamagedPartsManager: it falls with its own rigidbody, sinks
/// slowly in the water, becomes an ammo target once it has settled, and is done when its time is
/// over or it has fallen below the map.
/// </summary>
public class DamagedPart : MonoBehaviour
{
	public const float SettledSpeed = 1f;			// [m/s] below this it counts as settled
	public const float WaterDrag = 2f;				// [1/s] velocity damping in the water
	public const float SinkSpeed = 0.5f;			// [m/s] slow sinking in the water

	public float TimeAlive;
	[HideInInspector] public int IdxTarget = -1;

	private Rigidbody rigid;
	private bool targetable;
	private float elapsedOffset;


	/// <summary>
	/// Puts the part under the wrecks parent. elapsedInInterval is the time already gone in the
	/// manager's current refresh interval, so the first refresh counts only the rest of it;
	/// extraTimeAlive lengthens the part's life.
	/// </summary>
	public void Register(Transform parent, float elapsedInInterval, float extraTimeAlive)
	{
		transform.parent = parent;
		TimeAlive += extraTimeAlive;
		elapsedOffset = elapsedInInterval;
		targetable = false;
		IdxTarget = -1;

		rigid = GetComponent<Rigidbody>();
		if (rigid == null)
		{
			rigid = gameObject.AddComponent<Rigidbody>();
			rigid.interpolation = RigidbodyInterpolation.Interpolate;
		}
		rigid.isKinematic = false;
		rigid.useGravity = true;
		gameObject.SetActive(true);
	}


	/// <summary>
	/// Called every refresh interval: -1 when the part is done (time over or below yBelow), 1 once
	/// when it has settled and becomes targetable, 0 otherwise.
	/// </summary>
	public int RefreshStatus(float dt, float yBelow)
	{
		TimeAlive -= dt - elapsedOffset;
		elapsedOffset = 0f;

		if (TimeAlive <= 0f || transform.position.y < yBelow)
			return -1;

		if (!targetable)
		{
			if (rigid == null || rigid.isKinematic || rigid.velocity.sqrMagnitude < SettledSpeed * SettledSpeed)
			{
				targetable = true;
				return 1;
			}
		}
		return 0;
	}


	/// <summary>
	/// Each physics step: in the water the part is slowed and sinks slowly; on the ground (which the
	/// engine's physics doesn't stop it at) it comes to rest.
	/// </summary>
	public void RefreshOnFixedUpdate()
	{
		if (rigid == null || rigid.isKinematic || Useful.UseWorldContainer == null)
			return;

		Vector3 pos = transform.position;
		if (Damageable.IsInGround(pos))
		{
			RaycastHit hit;
			if (Physics.Raycast(pos + Vector3.up * 20f, Vector3.down, out hit, 20f, Damageable.GroundMask, QueryTriggerInteraction.Ignore))
				transform.position = hit.point;
			rigid.velocity = Vector3.zero;
			rigid.isKinematic = true;
			return;
		}
		if (pos.y < Useful.UseWorldContainer.GetWaterY(pos))
		{
			Vector3 vel = rigid.velocity;
			vel *= Mathf.Max(0f, 1f - WaterDrag * Time.fixedDeltaTime);
			if (vel.y < -SinkSpeed)
				vel.y = -SinkSpeed;
			rigid.velocity = vel;
		}
	}
}
