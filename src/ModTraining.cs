using UnityEngine;

/// <summary>
/// A mission module that teaches with a tutorial: the tutorial (a child of the module) is shown on
/// the game panel and tells the module its button and animation events. Checkpoint changes of the
/// mission are passed on to the tutorial.
/// </summary>
public abstract class ModTraining : ModMission
{
	protected Mission mission;
	protected PanelGame gamePanel;
	protected Tutorial tutorial;


	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
	{
		this.mission = mission;
		gamePanel = Useful.UseGamePanel;

		tutorial = GetComponentInChildren<Tutorial>(true);
		if (tutorial != null)
		{
			tutorial.Begin(this, gamePanel != null ? gamePanel.transform : null);
		}

		mission.AddCheckpointListener(new CheckpointEventHandler(OnCheckpointChanged));
	}


	protected virtual void OnDestroy()
	{
		if (mission != null)
		{
			mission.RemoveCheckpointListener(new CheckpointEventHandler(OnCheckpointChanged));
		}
		// The tutorial was moved onto the game panel, so it goes with the module.
		if (tutorial != null)
		{
			Destroy(tutorial.gameObject);
		}
	}


	public virtual void ExecuteButtonEvent(int idxBttnEvent)
	{
	}


	public virtual void ExecuteAnimationEvent(int idxAnimEvent)
	{
	}


	private void OnCheckpointChanged(Checkpoint checkpoint)
	{
		if (tutorial != null && checkpoint.IsCollected == Checkpoint.Collected.Yes)
		{
			tutorial.OnCheckpointCollected(checkpoint.Id);
		}
	}
}
