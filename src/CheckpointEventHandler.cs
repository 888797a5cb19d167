/// <summary>
/// Told when a mission's current checkpoint changes (see Mission.AddCheckpointListener).
/// </summary>
public delegate void CheckpointEventHandler(Checkpoint checkpoint);
