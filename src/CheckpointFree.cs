using UnityEngine;

/// <summary>
/// A checkpoint in the air, collected by flying through it.
/// </summary>
public class CheckpointFree : Checkpoint
{
	public override CheckType TypeCheckpoint
	{
		get { return CheckType.Free; }
	}

	/// <summary>
	/// Lowest height to pass it at: its bottom (half its radius below its centre).
	/// </summary>
	public float MinWorldSpaceY
	{
		get { return Position.y - Radius * 0.5f; }
	}
}
