using System;
using UnityEngine;

/// <summary>
/// A gun mount: its traverse part turns about its parent's up axis and its elevation part about the
/// traverse part's right axis, both at RotSpeed toward the point given to AimAt, within their
/// limits. It carries one or more guns; CrtGun is the one that fires. A shot uses one round and
/// launches a projectile from the gun's muzzle (the projectile's own components do the rest).
/// </summary>
public class Turret : MonoBehaviour
{
	[Serializable]
	public class Gun
	{
		public string Name = string.Empty;
		public Transform Muzzle;
		public GameObject ProjectilePrefab;
		public float MuzzleSpeed = 800f;
		public float FireInterval = 0.2f;			// seconds between shots
		public float ProjectileLifeTime = 8f;
		public int AmmoCount = 100;

		[NonSerialized]
		public float NextFireTime;
	}

	public Transform TraversePart;
	public Transform ElevationPart;
	public float MinTraverseAngle = -180f;
	public float MaxTraverseAngle = 180f;
	public float MinElevationAngle = -10f;
	public float MaxElevationAngle = 85f;
	public float RotSpeed = 60f;					// degrees per second
	[Space(5f)]
	public Gun[] Guns;
	public int IdxCrtGun;

	protected bool restStored;
	protected Quaternion traverseRest = Quaternion.identity;
	protected Quaternion elevationRest = Quaternion.identity;
	protected float crtTraverse;
	protected float crtElevation;
	protected bool hasAimPoint;
	protected Vector3 aimPoint;


	public Gun CrtGun
	{
		get
		{
			if (Guns == null || Guns.Length == 0)
			{
				return null;
			}
			return Guns[Mathf.Clamp(IdxCrtGun, 0, Guns.Length - 1)];
		}
	}


	void Awake()
	{
		StoreRest();
	}

	void StoreRest()
	{
		if (restStored)
		{
			return;
		}
		restStored = true;
		if (TraversePart != null)
		{
			traverseRest = TraversePart.localRotation;
		}
		if (ElevationPart != null)
		{
			elevationRest = ElevationPart.localRotation;
		}
	}

	public void AimAt(Vector3 worldPos)
	{
		hasAimPoint = true;
		aimPoint = worldPos;
	}

	/// <summary>
	/// Stops following the aim point; the turret stays where it is.
	/// </summary>
	public void StopAiming()
	{
		hasAimPoint = false;
	}

	/// <summary>
	/// Fires the current gun when it has ammunition and is ready; true when a round left.
	/// </summary>
	public bool Fire()
	{
		Gun gun = CrtGun;
		if (gun == null || gun.AmmoCount <= 0 || Time.time < gun.NextFireTime)
		{
			return false;
		}
		gun.AmmoCount--;
		gun.NextFireTime = Time.time + gun.FireInterval;

		if (gun.ProjectilePrefab != null)
		{
			Transform muzzle = (gun.Muzzle != null) ? gun.Muzzle : transform;
			GameObject projectile = (GameObject)Instantiate(gun.ProjectilePrefab, muzzle.position, muzzle.rotation);
			Rigidbody body = projectile.GetComponent<Rigidbody>();
			if (body != null)
			{
				// The round keeps the speed of what carries the turret.
				Rigidbody carrier = GetComponentInParent<Rigidbody>();
				Vector3 baseVelo = (carrier != null) ? carrier.velocity : Vector3.zero;
				body.velocity = baseVelo + muzzle.forward * gun.MuzzleSpeed;
			}
			if (gun.ProjectileLifeTime > 0f)
			{
				Destroy(projectile, gun.ProjectileLifeTime);
			}
		}
		return true;
	}

	void Update()
	{
		if (!hasAimPoint)
		{
			return;
		}
		StoreRest();

		Transform basis = (TraversePart != null && TraversePart.parent != null) ? TraversePart.parent : transform;
		Vector3 local = basis.InverseTransformDirection(aimPoint - basis.position);
		if (local.sqrMagnitude < 1e-6f)
		{
			return;
		}
		float wantedTraverse = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
		float wantedElevation = Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg;
		wantedTraverse = Mathf.Clamp(wantedTraverse, MinTraverseAngle, MaxTraverseAngle);
		wantedElevation = Mathf.Clamp(wantedElevation, MinElevationAngle, MaxElevationAngle);

		float step = RotSpeed * Time.deltaTime;
		crtTraverse = Mathf.MoveTowards(crtTraverse, wantedTraverse, step);
		crtElevation = Mathf.MoveTowards(crtElevation, wantedElevation, step);

		if (TraversePart != null)
		{
			TraversePart.localRotation = traverseRest * Quaternion.Euler(0f, crtTraverse, 0f);
		}
		if (ElevationPart != null)
		{
			ElevationPart.localRotation = elevationRest * Quaternion.Euler(-crtElevation, 0f, 0f);
		}
	}
}
