/*
 * Runs a flight-training mission that unlocks the aircraft's control axes one step at a time as
 * tutorial events arrive, and moves checkpoint series in front of the aircraft when asked.
 * PrepareBeforeMission must run first: it stores the controllable, sets the automatic speed,
 * builds the checkpoint series from the mission data and finds the sensitivity slider. After that,
 * button, animation and named events call into the class in whatever order the tutorial sends
 * them. The two-slot sensitivity array, the current slot index and the suppress flag tie the
 * slider to the controls menu, and Update re-syncs the slider after a pause.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModBasicTraining : ModTraining
{
	/// <summary>
	/// Holds one series of checkpoints: two silent triggers plus the visible checkpoints, which are
	/// moved together as one rigid group.
	/// </summary>
	class SeriesOfCheckpoints
	{
	    public CheckpointTrigger Silent1 = null;
	    public CheckpointTrigger Silent2 = null;
	    public Checkpoint[] Visibles = null;

		/// <summary>
		/// Id layout is [silent1, silent2, visible0, visible1, ...]. PrepareCheckpoints reads
		/// Visibles[0], so at least three ids are required; an id that is not a CheckpointTrigger
		/// leaves Silent1 or Silent2 null.
		/// </summary>
		public SeriesOfCheckpoints(int[] checkpointsIds, Mission mission)
		{
		    Silent1 = mission.GetCheckpoint(checkpointsIds[0]) as CheckpointTrigger;
		    Silent2 = mission.GetCheckpoint(checkpointsIds[1]) as CheckpointTrigger;

		    int numVisibles = checkpointsIds.Length - 2;
		    Visibles = new Checkpoint[numVisibles];

		    for (int i = 0 ; i < numVisibles ; i++)
				Visibles[i] = mission.GetCheckpoint(checkpointsIds[i + 2]);
	    }

	    /// <summary>
	    /// Arms both silent triggers, then places the first visible checkpoint ahead of the given
	    /// transform and carries the others along with it, keeping their offsets and orientations.
	    /// </summary>
	    public void PrepareCheckpoints(Transform transform, float dist, float minAlt, float maxAlt)
	    {
		    Silent1.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
		    Silent2.Trigger = CheckpointTrigger.TriggerType.ExternalReached;

		    // Each other visible uses three slots (position, forward, up) in the first
		    // checkpoint's local frame, so index i maps to slots (i-1)*3 .. (i-1)*3+2.
		    Transform firstTr = Visibles[0].transform;
		    Vector3[] othersRelToFirst = new Vector3[(Visibles.Length - 1) * 3];
		    for (int i = 1 ; i < Visibles.Length ; i++)
			{
				int idx = (i - 1) * 3;
				Transform visibleTr = Visibles[i].transform;
				othersRelToFirst[idx] = firstTr.InverseTransformPoint(visibleTr.position);
				othersRelToFirst[idx + 1] = firstTr.InverseTransformDirection(visibleTr.forward);
				othersRelToFirst[idx + 2] = firstTr.InverseTransformDirection(visibleTr.up);
			}

			Vector3 firstPos = transform.position;
			Vector3 vDir = transform.forward;
			// A forward vector near zero falls back to up, so the heading is never built from a
			// zero vector.
			if (vDir.sqrMagnitude < 1e-6f)
				vDir = transform.up;
			Vector3 hDir = Useful.GetPlanarVector(vDir);
			// Adding the planar heading pulls the direction toward the horizontal. Only its y part
			// is used below, to pick the target altitude.
			vDir = (vDir + hDir).normalized;
			hDir.Normalize();
			float oy = Useful.UseOriginY;
			// Example with origin Y 0: aircraft at 3000 with vDir.y 0.2 and dist 1000 gives y 3200
			// and a horizontal advance of 1000+200=1200. At 7000 the altitude clamps to 6500 and
			// the advance becomes 1000+500=1500.
			float y = Mathf.Clamp(firstPos.y + vDir.y * dist, minAlt + oy, maxAlt + oy);
			firstPos += hDir * (dist + Mathf.Abs(firstPos.y - y));
			firstPos.y = y;

			firstTr.position = firstPos;
			// The first checkpoint is turned to a level heading. The loop below then rebuilds each
			// other checkpoint's pose from the stored local data.
			firstTr.rotation = Quaternion.LookRotation(hDir);
			for (int i = 1; i < Visibles.Length; i++)
			{
				int idx = (i - 1) * 3;
				Transform visibleTr = Visibles[i].transform;
				visibleTr.position = firstTr.TransformPoint(othersRelToFirst[idx]);
				visibleTr.rotation = Quaternion.LookRotation(firstTr.TransformDirection(othersRelToFirst[idx + 1]),
															firstTr.TransformDirection(othersRelToFirst[idx + 2]));
			}
		}
	}

	private AircraftUserInput userInput = null;
    private AircraftPhysics aircraft = null;

	private SeriesOfCheckpoints[] seriesCheckpoints = null;

    [Space(5f)]
    public float DistToCheckpoint = 1000f;
    public float MinAltitude = 2500f;
    public float MaxAltitude = 6500f;
    public float AutoSpeed = 600f;

    private MenuControls controlsMenu = null;
    private UISlider sensitivitySlider = null;
    /// <summary>
    /// Set only around code-driven slider writes, so that OnSensitivity returns without pushing
    /// those values into the controls menu.
    /// </summary>
    private bool supressSenseSlider = false;
    /// <summary>
    /// Set while the game is paused; Update clears it after refreshing the slider once time runs
    /// again.
    /// </summary>
    private bool toResetSenseSlider = false;

    /// <summary>
    /// Slot 0 holds the sensitivity for preset 0 and slot 1 the value for any other preset, such as
    /// preset 3.
    /// </summary>
    private int idxSensitivity = 0;
    private float[] sensitivity;

    [Space(5f)]
    public float WarningMessagesYOffset = -80f;
    
	/// <summary>
	/// The controllable must be an AircraftUserInput. The aircraft starts fully locked (ForceStop)
	/// and the tutorial events unlock axes later.
	/// </summary>
	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
	{
		base.PrepareBeforeMission(mission, mo);

        userInput = mission.CrtControllable as AircraftUserInput;
		userInput.Limited = LimitedControl.ForceStop;

        aircraft = userInput.PhysSystem as AircraftPhysics;
        aircraft.SetWantedSpeed(AutoSpeed);

        // Each line of the mod data becomes one series, parsed as an int list. Series 0 and 1 are
        // used by OnEnableCheckpoints and OnEnableFinalCheckpoints, so without this parameter
        // those handlers have nothing to work on.
        int idx = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idx >= 0)
        {
			Mission.MsParam prm = mo.Params[idx];

			List<string> paramLines = prm.SplitMultilineValues();
			seriesCheckpoints = new SeriesOfCheckpoints[paramLines.Count];
	
			for (int s = 0 ; s < paramLines.Count ; s++)
			{
				int[] checkpointsIds = prm.ParseMultipleIntValues(paramLines[s]);
				seriesCheckpoints[s] = new SeriesOfCheckpoints(checkpointsIds, mission);
			}
		}

		gamePanel.StoredCamFlavour = CamPivot.Flavour.Forward_Floating;
        gamePanel.WarnDisplay.CustomYOffset = WarningMessagesYOffset;

		gamePanel.GetModule<ModuleAircraftCommonUI>().ScreensDisplay.PrepSwitchToScreen(1);

        // Inactive children are included. Only the first slider found is used, and it sends its
        // events to this object.
        UISlider[] sliders = tutorial.GetComponentsInChildren<UISlider>(true);
		if (sliders.Length > 0)
		{
			sensitivitySlider = sliders[0];
			sensitivitySlider.eventReceiver = gameObject;
		}

        sensitivity = new float[2];
		controlsMenu = Useful.UseUIManager.ControlsMenu;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        gamePanel.WarnDisplay.CustomYOffset = 0f;
    }

	private void Update()
	{
		// While paused the refresh is only flagged. On the first unpaused frame, the current
		// average sensitivity from the controls menu is stored in the active slot and shown on the
		// slider.
		if (Time.timeScale > 1e-6f)
		{
			if (toResetSenseSlider && sensitivitySlider != null)
			{
				sensitivity[idxSensitivity] = controlsMenu.GetCrtAverageSensitivity();

				supressSenseSlider = true;
				sensitivitySlider.sliderValue = sensitivity[idxSensitivity];
				supressSenseSlider = false;
				toResetSenseSlider = false;
			}
		}
		else
			toResetSenseSlider = true;
	}

	/// <summary>
	/// Button 1–3 set units to 0, 0.5 or 1; 4 saves the current settings and applies preset 0; 5/6
	/// toggle pitch inversion; 7/8 choose preset 0 or 3; 1000 reports the mission as over with
	/// true. Other indices do nothing.
	/// </summary>
	public override void ExecuteButtonEvent(int idxBttnEvent)
	{
        switch (idxBttnEvent)
		{
		case 1: SetMeasurementSystem(0); break;
		case 2: SetMeasurementSystem(0.5f); break;
		case 3: SetMeasurementSystem(1f); break;

		case 4: SetControlMethod(0, true); break;

		case 5: SetPitchInverted(true); break;
		case 6: SetPitchInverted(false); break;
		
		case 7: PreferredControlMethod(0); break;
		case 8: PreferredControlMethod(3); break;

		case 1000: mission.MissionsMng.OnMissionOver(true); break;
		}
    }

    private void SetMeasurementSystem(float val)
	{
        Useful.UseUIManager.SettingsMenu.SetUnitsMeasure(val);
	}

	/// <summary>
	/// Does nothing unless touch controls are in use. With trySave, the current settings are saved
	/// to a preset before the switch.
	/// </summary>
	private void SetControlMethod(int idxPreset, bool trySave = false)
	{
		if (Useful.UseTouchControls)
		{
			if (trySave)
				controlsMenu.TrySaveCurrentSettingsToPreset();
	
			controlsMenu.SetPreset(idxPreset);

			Useful.UseGamePanel.EnableDisableGameplay(true, false, false);
		}
	}
    
    private void PreferredControlMethod(int idxPreset)
	{
		SetControlMethod(idxPreset);

		if (sensitivitySlider != null)
		{
	        // Preset 0 selects slot 0 and every other preset selects slot 1, then the slider shows
	        // that slot's stored value.
	        idxSensitivity = idxPreset == 0 ? 0 : 1;
			sensitivitySlider.sliderValue = sensitivity[idxSensitivity];
		}
	}

	/// <summary>
	/// Switches to preset 3, unlocks all axes and loads slot 1 from preset 3's average roll/pitch
	/// sensitivity.
	/// </summary>
	private void OnSetMixedControlMethod()
	{
		SetControlMethod(3);
		OnEnableFullControl();

		if (sensitivitySlider != null)
		{
			idxSensitivity = 1;
			sensitivity[idxSensitivity] = controlsMenu.Presets[3].AverageRollPitchSense;
			supressSenseSlider = true;
			sensitivitySlider.sliderValue = sensitivity[idxSensitivity];
			supressSenseSlider = false;
		}
	}
    
    private void OnEnablePitchControl()
    {
        // Calibrates tilt before the Horizontal limit applies, then shows the slider's parent and
        // loads slot 0 from preset 0.
        Useful.CalibrateTiltControl();
        userInput.Limited = LimitedControl.Horizontal;

		if (sensitivitySlider != null)
		{
            sensitivitySlider.transform.parent.gameObject.SetActive(true);

	        idxSensitivity = 0;
			sensitivity[idxSensitivity] = controlsMenu.Presets[0].AverageRollPitchSense;
			supressSenseSlider = true;
			sensitivitySlider.sliderValue = sensitivity[idxSensitivity];
			supressSenseSlider = false;
		}
    }

    private void OnEnableRollControl()
    {
        userInput.Limited = LimitedControl.Vertical;
    }

    private void OnEnableYawControl()
    {
        userInput.Limited = LimitedControl.Rudder;
    }

    private void OnEnableFullControl()
    {
        userInput.Limited = LimitedControl.Unlimited;
    }

    private void OnDisableAllControls()
    {
        userInput.Limited = LimitedControl.ForceStop;
    }

    /// <summary>
    /// Slider callback: forwards user changes to the controls menu and remembers them in the active
    /// slot.
    /// </summary>
    private void OnSensitivity(float sliderValue)
    {
        if (supressSenseSlider)
            return;

        controlsMenu.ChangeRollPitchSensitivityExternal(sliderValue);
        sensitivity[idxSensitivity] = sliderValue;
    }

    private void SetPitchInverted(bool val)
	{
        Useful.UseUIManager.ControlsMenu.SetPitchInvert(val);
	}

    /// <summary>
    /// Rewrites the message label so that, for each of the markers "]1", "]2" and "]3", four of the
    /// six characters just before the marker become '0' or 'F'.
    /// </summary>
    public override void ExecuteAnimationEvent(int idxAnimEvent)
    {
		if (tutorial.CurrentBox == null)
			return;

		UILabel label = tutorial.CurrentBox.GetMessageLabel();
		if (label == null)
			return;
		
		string txt = label.text;
		// The index of each marker minus 6 is the start of its six-character span. Positions +0,
		// +1, +4 and +5 are overwritten below, and +2 and +3 are left as they are.
		int idx1 = txt.IndexOf("]1") - 6;
		int idx2 = txt.IndexOf("]2") - 6;
		int idx3 = txt.IndexOf("]3") - 6;

		System.Text.StringBuilder builder = Useful.StrBuilder;
		builder.Remove(0, builder.Length);
		builder.Append(txt);

		char c1, c2, c3;
		// Event 1 puts '0' into span 1, event 2 into span 2 and event 3 into span 3. Any other
		// event fills all three spans with 'F'.
		switch (idxAnimEvent)
		{
		case 1: c1 = '0';
				c2 = c3 = 'F';
				break;
		case 2: c1 = c3 = 'F'; c2 = '0'; break;
		case 3: c1 = 'F'; c3 = '0'; c2 = 'F'; break;
		default: c1 = c2 = c3 = 'F'; break;
		}

		builder[idx1] = builder[idx1 + 1] = builder[idx1 + 4] = builder[idx1 + 5] = c1;
		builder[idx2] = builder[idx2 + 1] = builder[idx2 + 4] = builder[idx2 + 5] = c2;
		builder[idx3] = builder[idx3 + 1] = builder[idx3 + 4] = builder[idx3 + 5] = c3;

		label.text = builder.ToString();
    }

	private void OnEnableCheckpoints()
	{
		EnableCheckpointsSeries(0);
	}

	private void OnEnableFinalCheckpoints()
	{
        EnableCheckpointsSeries(1);
    }
    
    /// <summary>
    /// Places series 0 or 1 relative to the aircraft's current transform, using the public distance
    /// and altitude limits.
    /// </summary>
    private void EnableCheckpointsSeries(int idxSeries)
	{
		seriesCheckpoints[idxSeries].PrepareCheckpoints(aircraft.transform, DistToCheckpoint, MinAltitude, MaxAltitude);
	}
}
