using System;
using UnityEngine;

/// <summary>
/// Keeps the hit points of a craft and of its parts. ApplyDamage takes the damage of one part,
/// builds a DamageData and tells the components of this object that implement IDamageReceiver
/// (OnApplyDamageEffect, e.g. AircraftPhysics) and then the DamageEventReceivers (the panels).
/// </summary>
public class Damageable : MonoBehaviour
{
	/// <summary>
	/// The parts that can be damaged. The values index the malfunction slots of AircraftPhysics
	/// (malfunctions[(int)type + subIndex], 100 slots): NoseGear + 0..7 are the slots of the
	/// wheel colliders (0 the steerable one, 1 left, 2 right), Engine1 + 0..3 those of the
	/// engines; LeftWingTip, RightWingTip and Tail sit on slots 12, 13 and 31, which a broken
	/// LeftWing, RightWing or Back also fail. The gear types lie between WheelsFrontLeftLarge and
	/// WheelsRearMidTire.
	/// </summary>
	public enum DamageType
	{
		None = 0,
		Full = 1,
		OutRunway = 2,
		Body = 3,

		LeftWing = 10,
		RightWing = 11,
		LeftWingTip = 12,
		RightWingTip = 13,

		Back = 30,
		Tail = 31,

		WheelsFrontLeftLarge = 40,
		NoseGear = 41,			// 41..48: one slot per wheel collider
		AllLandingGear = 49,
		WheelsRearMidTire = 50,

		Engine1 = 60,
		Engine2 = 61,
		Engine3 = 62,
		Engine4 = 63,
		AllEngines = 64,

		NoDamage = 99
	}

	/// <summary>
	/// What caused a damage, for the messages that tell of it (underscores read as spaces).
	/// </summary>
	public enum DamageMsgParam
	{
		______ = 0,
		the_water
	}

	/// <summary>
	/// The warning a damage carries: None is WarningsDisplay.WarnType.NoWarn, so DamageData.WarnType
	/// is a WarningsDisplay.WarnType that can be passed on as it is.
	/// </summary>
	public static class WarningType
	{
		public const WarningsDisplay.WarnType None = WarningsDisplay.WarnType.NoWarn;
	}

	/// <summary>
	/// Sent with OnApplyDamageEffect and to the DamageEventReceivers.
	/// </summary>
	public class DamageData
	{
		public DamageType DamageType;
		public float HPRemaining;
		public WarningsDisplay.WarnType WarnType;
		public DamageMsgParam MsgParam;

		public DamageData(DamageType damageType, float hpRemaining, WarningsDisplay.WarnType warnType, DamageMsgParam msgParam)
		{
			DamageType = damageType;
			HPRemaining = hpRemaining;
			WarnType = warnType;
			MsgParam = msgParam;
		}
	}

	/// <summary>
	/// A part as set in the inspector: the hit points its failure costs the craft, the warning it
	/// raises, and the colliders that belong to it (EvaluateCollision finds the part by them).
	/// </summary>
	[Serializable]
	public sealed class PartInfo
	{
		public DamageType Type;
		public float HPCost = 10f;
		public WarningsDisplay.WarnType Warning = WarningsDisplay.WarnType.SystemsDamaged;
		public Collider[] Colliders;
		[HideInInspector] public bool Damaged;
	}

	// The ground a part can hit (the engine's physics gives the craft no collision with it).
	public const int GroundMask = (1 << Useful.DefaultLayer) | (1 << Useful.TerrainsLayer) | (1 << Useful.StructuresLayer)
		| (1 << Useful.RunwayLayer);
	private const float SinkMemoryTime = 0.3f;		// [s] a wheel's hit is evaluated a few steps after it touched

	public float HitPoints = 100f;
	[Space(5f)]
	public float HardLandingSpeed = 4f;			// [m/s] sinking faster when a wheel touches breaks its gear
	public float OffRunwaySpeed = 15f;			// [m/s] rolling off the runway faster breaks the wheel's gear
	public float CrashSpeed = 30f;				// [m/s] a part hitting the ground faster destroys the craft
	[Space(5f)]
	public PartInfo[] Parts;
	[Space(5f)]
	public Useful.EventReceivers[] DamageEventReceivers;

	private float hpRemaining = -1f;
	private bool outRunway;
	private Rigidbody rigid;
	private float recentSinkSpeed;
	private float sinkTimer;

	public float HPRemaining { get { return hpRemaining < 0f ? HitPoints : hpRemaining; } }
	public bool IsDestroyed { get; private set; }
	public DamageData LastDamage { get; private set; }


	void Awake()
	{
		rigid = GetComponent<Rigidbody>();
	}


	/// <summary>
	/// Keeps the fastest sink of the last moments (for the wheels' hits) and looks for parts of the
	/// airframe driven into the ground: at speed the craft crashes, else the part is damaged.
	/// </summary>
	void FixedUpdate()
	{
		if (rigid == null || rigid.isKinematic || IsDestroyed)
			return;

		float sink = -rigid.velocity.y;
		sinkTimer -= Time.fixedDeltaTime;
		if (sink > recentSinkSpeed || sinkTimer <= 0f)
		{
			recentSinkSpeed = sink;
			sinkTimer = SinkMemoryTime;
		}

		if (Parts == null)
			return;
		foreach (PartInfo part in Parts)
		{
			if (part.Colliders == null)
				continue;
			foreach (Collider c in part.Colliders)
			{
				if (c == null || c is WheelCollider || !c.enabled || !c.gameObject.activeInHierarchy || !IsInGround(c.bounds.center))
					continue;
				if (rigid.velocity.magnitude > CrashSpeed)
					Crash();
				else
					ApplyDamage(part.Type, DamageMsgParam.______, false);
				return;
			}
		}
	}


	public static bool IsInGround(Vector3 point)
	{
		return Physics.Raycast(point + Vector3.up * 20f, Vector3.down, 20f, GroundMask, QueryTriggerInteraction.Ignore);
	}


	/// <summary>
	/// Destroys the craft, which stays where it hit the ground, and leaves the pieces of its parts
	/// (their colliders' objects) to the wrecks manager.
	/// </summary>
	public void Crash()
	{
		if (IsDestroyed)
			return;
		ApplyDamage(DamageType.Full, DamageMsgParam.______, false);
		if (rigid != null)
		{
			rigid.velocity = Vector3.zero;
			rigid.angularVelocity = Vector3.zero;
			rigid.isKinematic = true;
		}

		DamagedPartsManager wrecks = Useful.UseDamagedPartsMng;
		if (wrecks == null || Parts == null)
			return;
		foreach (PartInfo part in Parts)
		{
			if (part.Colliders == null)
				continue;
			foreach (Collider c in part.Colliders)
			{
				if (c != null && !(c is WheelCollider) && c.transform != transform && c.transform.IsChildOf(transform))
				{
					c.gameObject.layer = Useful.WrecksLayer;
					wrecks.AddDamagedPart(c.gameObject);
				}
			}
		}
		wrecks.CreateWreckHitCollider(transform.position, transform.forward);
	}


	/// <summary>
	/// Damages one part. Full destroys the whole craft; None and OutRunway cost nothing and are only
	/// told to the receivers (OutRunway: the wheels touched something that is not a runway). A part
	/// already damaged is not damaged again. silent sends no warning with it.
	/// </summary>
	public void ApplyDamage(DamageType damageType, DamageMsgParam msgParam, bool silent)
	{
		if (damageType == DamageType.NoDamage || IsDestroyed)
			return;

		float hp = HPRemaining;
		WarningsDisplay.WarnType warn = WarningType.None;

		if (damageType == DamageType.Full)
		{
			hp = 0f;
			IsDestroyed = true;
			warn = WarningsDisplay.WarnType.SystemsDamaged;
		}
		else if (damageType != DamageType.None && damageType != DamageType.OutRunway)
		{
			PartInfo part = FindPart(damageType);
			if (part != null)
			{
				if (part.Damaged)
					return;
				part.Damaged = true;
				hp -= part.HPCost;
				warn = part.Warning;
			}
			else
			{
				hp -= DefaultHPCost(damageType);
				warn = DefaultWarning(damageType);
			}

			if (hp <= 0f)
			{
				hp = 0f;
				IsDestroyed = true;
			}
		}

		hpRemaining = hp;
		if (silent)
			warn = WarningType.None;

		DamageData data = new DamageData(damageType, hp, warn, msgParam);
		LastDamage = data;

		foreach (IDamageReceiver receiver in GetComponents<IDamageReceiver>())
			receiver.OnApplyDamageEffect(data);

		if (DamageEventReceivers != null)
		{
			foreach (Useful.EventReceivers er in DamageEventReceivers)
				er.SendMessage(data, gameObject);
		}
	}


	/// <summary>
	/// Called while a collider of ours (a wheel collider) touches another one. Touching something
	/// that is no runway (nor the craft's own kind) reports OutRunway once, until a runway is
	/// touched again; hitting a structure, an aircraft or a wreck damages the part that owns our
	/// collider, and so does touching the ground after a sink faster than HardLandingSpeed, or the
	/// ground off the runway faster than OffRunwaySpeed.
	/// </summary>
	public void EvaluateCollision(Collider ownCollider, Collider otherCollider)
	{
		if (otherCollider == null || IsDestroyed)
			return;

		int layer = otherCollider.gameObject.layer;
		bool broken = false;
		if (layer == Useful.RunwayLayer)
		{
			outRunway = false;
			broken = recentSinkSpeed > HardLandingSpeed;
		}
		else if (layer == Useful.TerrainsLayer || layer == Useful.DefaultLayer)
		{
			if (!outRunway)
			{
				outRunway = true;
				ApplyDamage(DamageType.OutRunway, DamageMsgParam.______, true);
			}
			broken = recentSinkSpeed > HardLandingSpeed || (rigid != null && rigid.velocity.magnitude > OffRunwaySpeed);
		}
		else if (layer == Useful.StructuresLayer || layer == Useful.AircraftLayer || layer == Useful.WrecksLayer)
		{
			broken = true;
		}

		PartInfo part = broken ? FindPartByCollider(ownCollider) : null;
		if (part != null)
			ApplyDamage(part.Type, DamageMsgParam.______, false);
	}


	public PartInfo FindPart(DamageType damageType)
	{
		if (Parts == null)
			return null;
		foreach (PartInfo part in Parts)
		{
			if (part.Type == damageType)
				return part;
		}
		return null;
	}


	private PartInfo FindPartByCollider(Collider collider)
	{
		if (collider == null || Parts == null)
			return null;
		foreach (PartInfo part in Parts)
		{
			if (part.Colliders == null)
				continue;
			foreach (Collider c in part.Colliders)
			{
				if (c == collider)
					return part;
			}
		}
		return null;
	}


	private static float DefaultHPCost(DamageType damageType)
	{
		switch (damageType)
		{
			case DamageType.LeftWing:
			case DamageType.RightWing:
			case DamageType.Back:
				return 100f;
			case DamageType.Body:
				return 5f;
			default:
				return 20f;
		}
	}


	private static WarningsDisplay.WarnType DefaultWarning(DamageType damageType)
	{
		if (damageType == DamageType.Body)
			return WarningType.None;
		if (damageType >= DamageType.Engine1 && damageType <= DamageType.AllEngines)
			return WarningsDisplay.WarnType.EngineDefective;
		if (damageType >= DamageType.WheelsFrontLeftLarge && damageType <= DamageType.WheelsRearMidTire)
			return WarningsDisplay.WarnType.GearInoperable;
		return WarningsDisplay.WarnType.SystemsDamaged;
	}
}
