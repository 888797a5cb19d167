using UnityEngine;

/// <summary>
/// A place a mission's controllable must reach. The mission makes current the checkpoints of the
/// lowest Order not yet collected; a current checkpoint is collected when a body that may use it
/// enters its trigger (a plain checkpoint is a landing spot: the body must also be on the ground
/// and slow). Collecting it tells the mission, which tells its listeners.
/// </summary>
public class Checkpoint : MonoBehaviour
{
	public enum CheckType
	{
		Free,
		Landing,
		Trigger
	}

	public enum Collected
	{
		No,
		Yes
	}


	public int Id = -1;
	public int Order;
	public float Radius = 60f;
	public GameObject Visual;
	public PhysTypeSystem[] UsableBy = { PhysTypeSystem.Aircraft };
	[Space(5)]
	public float LandedMaxGroundDist = 1.5f;
	public float LandedMaxSpeed = 10f;

	private Mission mission;
	private Collected isCollected = Collected.No;
	private bool isCurrent;
	private PhysSystem landingBody;


	public virtual CheckType TypeCheckpoint
	{
		get { return CheckType.Landing; }
	}

	public Vector3 Position
	{
		get { return transform.position; }
	}

	public Mission Mission
	{
		get { return mission; }
	}

	public bool IsCurrent
	{
		get { return isCurrent; }
	}

	/// <summary>
	/// Shown (visual, markers): active, not collected and, in a mission, current.
	/// </summary>
	public virtual bool IsVisibleNow
	{
		get { return gameObject.activeInHierarchy && isCollected == Collected.No && (mission == null || isCurrent); }
	}

	public Collected IsCollected
	{
		get { return isCollected; }
		set
		{
			if (value == isCollected)
			{
				return;
			}
			isCollected = value;
			if (mission != null)
			{
				mission.OnCheckpointChanged(this);
			}
			RefreshVisual();
		}
	}

	// Data of the collecting aircraft
	public float CollectedTime { get; private set; }
	public float CollectedSpeed { get; private set; }
	public float CollectedHeading { get; private set; }


	public void LinkToMission(Mission mission)
	{
		this.mission = mission;
		isCurrent = false;
		isCollected = Collected.No;
		RefreshVisual();
	}


	public void SetCurrent(bool current)
	{
		isCurrent = current;
		if (!current)
		{
			landingBody = null;
		}
		RefreshVisual();
	}


	public void SetCollectedData(AircraftPhysics aircraft)
	{
		CollectedTime = Time.time;
		CollectedSpeed = aircraft.ForwardSpeed;
		CollectedHeading = aircraft.Heading;
	}


	public bool IsUsableBy(PhysTypeSystem typeSystem)
	{
		return System.Array.IndexOf(UsableBy, typeSystem) >= 0;
	}


	protected void RefreshVisual()
	{
		if (Visual != null)
		{
			Visual.SetActive(IsVisibleNow);
		}
	}


	protected virtual void Reach(PhysSystem physSystem)
	{
		IsCollected = Collected.Yes;
		AircraftPhysics aircraft = physSystem as AircraftPhysics;
		if (aircraft != null)
		{
			SetCollectedData(aircraft);
		}
	}


	private PhysSystem FindUsableBody(Collider other)
	{
		if (isCollected == Collected.Yes || (mission != null && !isCurrent))
		{
			return null;
		}
		PhysSystem physSystem = other.GetComponentInParent<PhysSystem>();
		return (physSystem != null && IsUsableBy(physSystem.TypeSystem)) ? physSystem : null;
	}


	protected virtual void OnTriggerEnter(Collider other)
	{
		PhysSystem physSystem = FindUsableBody(other);
		if (physSystem == null)
		{
			return;
		}

		if (TypeCheckpoint == CheckType.Landing)
		{
			landingBody = physSystem;
		}
		else
		{
			Reach(physSystem);
		}
	}


	protected virtual void OnTriggerExit(Collider other)
	{
		if (landingBody != null && other.GetComponentInParent<PhysSystem>() == landingBody)
		{
			landingBody = null;
		}
	}


	private void Update()
	{
		if (landingBody != null && isCollected == Collected.No
			&& landingBody.GroundDist <= LandedMaxGroundDist && Mathf.Abs(landingBody.ForwardSpeed) <= LandedMaxSpeed)
		{
			PhysSystem body = landingBody;
			landingBody = null;
			Reach(body);
		}
	}
}
