using UnityEngine;

/// <summary>
/// The pause menu of a mission: its name and description, and rows of progress (a description
/// label and a value label each). Filled every time it is shown.
/// </summary>
public class MenuPauseMission : MenuBase
{
	public UILabel GeneralInfoLabel;
	public UILabel[] ProgressDescrLabels;
	public UILabel[] ProgressValLabels;

	protected UIManager manager;


	public virtual void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
	}


	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}


	public override void SetActive(bool value)
	{
		base.SetActive(value);
		if (value && manager != null)
		{
			MissionsManager missionsMng = manager.MissionsMng;
			PopulateOnActivate(missionsMng, missionsMng.CrtMission);
		}
	}


	protected virtual void PopulateOnActivate(MissionsManager missionsMng, Mission mission)
	{
		for (int i = 0; i < ProgressDescrLabels.Length; i++)
		{
			ProgressDescrLabels[i].text = string.Empty;
			ProgressValLabels[i].text = string.Empty;
		}
		if (mission == null)
		{
			GeneralInfoLabel.text = string.Empty;
			return;
		}

		FillGeneralInfo(missionsMng, mission);
		FillLevelProgress(missionsMng, mission);
	}


	protected virtual void FillGeneralInfo(MissionsManager missionsMng, Mission mission)
	{
		GeneralInfoLabel.text = string.IsNullOrEmpty(mission.Description) ? mission.Name
			: string.Format("{0}\n{1}", mission.Name, mission.Description);
	}


	protected virtual void FillLevelProgress(MissionsManager missionsMng, Mission mission)
	{
		FillProgressItems(0, true, missionsMng);
	}


	/// <summary>
	/// Fills the three rows from idx: the checkpoints collected, the time, and the reward (in
	/// progress) or the wings balance (at the end).
	/// </summary>
	protected void FillProgressItems(int idx, bool inProgress, MissionsManager missionsMng)
	{
		Mission mission = missionsMng.CrtMission;

		int numCheckpoints = mission.NumCheckpoints;
		SetProgressRow(idx, "CHECKPOINTS", numCheckpoints > 0
			? string.Format("{0} / {1}", mission.NumCollectedCheckpoints, numCheckpoints) : "-");

		int seconds = Mathf.FloorToInt(mission.ElapsedTime);
		SetProgressRow(idx + 1, inProgress ? "TIME ELAPSED" : "TIME", string.Format("{0}:{1:00}", seconds / 60, seconds % 60));

		if (inProgress)
		{
			SetProgressRow(idx + 2, "REWARD", mission.Reward > 0 ? mission.Reward.ToString() : "-");
		}
		else
		{
			SetProgressRow(idx + 2, "WINGS", missionsMng.CrtW.ToString());
		}
	}


	private void SetProgressRow(int idx, string descr, string val)
	{
		if (idx < ProgressDescrLabels.Length && idx < ProgressValLabels.Length)
		{
			ProgressDescrLabels[idx].text = descr;
			ProgressValLabels[idx].text = val;
		}
	}
}
