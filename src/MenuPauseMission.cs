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
	[Space(5)]
	public RouteItem[] RouteItems = new RouteItem[0];	// free flight: the route's destinations, one button each
	public Checkpoint RouteCheckpoint;					// the landing checkpoint the chosen destination places

	protected UIManager manager;

	/// <summary>
	/// A destination of the route: landing on a runway direction (its path), at its end.
	/// </summary>
	[System.Serializable]
	public class RouteItem
	{
		public GameObject Button;
		public Path RunwayDir;
	}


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
			bool freeFlight = missionsMng.CrtMission != null && missionsMng.CrtMission.TypeOfMission == Mission.TypeGameplay.FreeFlight;
			foreach (RouteItem item in RouteItems)
			{
				item.Button.SetActive(freeFlight);
			}
		}
	}


	/// <summary>
	/// Sets the route to the destination clicked: RouteCheckpoint goes to the end of its runway
	/// direction, on its centreline and facing along it, and becomes the mission's route.
	/// </summary>
	private void OnSetRoute(GameObject sender)
	{
		RouteItem item = System.Array.Find(RouteItems, (RouteItem r) => r.Button == sender);
		Mission mission = manager != null ? manager.MissionsMng.CrtMission : null;
		if (item == null || mission == null || RouteCheckpoint == null)
		{
			return;
		}
		PathPoint end = item.RunwayDir.FirstPoint;
		for (int guard = 0; end.SegmentsOut.Length > 0 && guard < 100; guard++)
		{
			end = end.SegmentsOut[0].PointEnd;
		}
		RouteCheckpoint.transform.position = end.Position;
		RouteCheckpoint.transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(end.Forward, true));
		mission.SetRoute(RouteCheckpoint);
		Useful.PlayClickButtonSound();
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
