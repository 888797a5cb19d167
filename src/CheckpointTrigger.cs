using UnityEngine;

/// <summary>
/// A silent checkpoint (no visual, no markers, never the mission's first current checkpoint)
/// that gates the mission's progress: collected by entering it, or at once when a mission sets
/// its Trigger to ExternalReached.
/// </summary>
public class CheckpointTrigger : Checkpoint
{
	public enum TriggerType
	{
		OnEnter,
		ExternalReached
	}

	[SerializeField]
	private TriggerType trigger = TriggerType.OnEnter;


	public override CheckType TypeCheckpoint
	{
		get { return CheckType.Trigger; }
	}

	public override bool IsVisibleNow
	{
		get { return false; }
	}

	public TriggerType Trigger
	{
		get { return trigger; }
		set
		{
			trigger = value;
			if (value == TriggerType.ExternalReached)
			{
				IsCollected = Collected.Yes;
			}
		}
	}


	protected override void OnTriggerEnter(Collider other)
	{
		if (trigger == TriggerType.OnEnter)
		{
			base.OnTriggerEnter(other);
		}
	}
}
