/*
 * Loads, applies and stores the player's game settings: audio volumes, collision warning time, HUD
 * transparency, units standard, frame-rate limit, terrain bump, blob shadows and camera flavour
 * order. OneTimeInit runs each setting's Set method with a default and the stored flag, so a value
 * saved in PlayerPrefs wins over the default, then copies the applied value back into its slider
 * or checkbox. UI callbacks feed slider values (0 to 1) or checkbox states into the same Set
 * methods, which apply and re-store the value. The Get methods read the applied value back from
 * the systems that hold it.
 */
using UnityEngine;
using System; // required for Array

/// <summary>
/// Script that manages the in-game Settings menu.
/// 
/// Requires UIManager (not checking at runtime due to performance).
/// </summary>
public class MenuSettings : MenuBase
{
	/// <summary>
	/// When true, OneTimeInit passes false as the stored flag, so every setting takes its default
	/// instead of the PlayerPrefs value, and that default is then written over the stored one.
	/// </summary>
	public bool ResetSettings = false; // this is for testing/debugging

	[Space(5)]
	public UISlider MasterVolumeSlider;
	public UISlider AlarmsVolumeSlider;

	[Space(5)]
	public UISlider CollisionWarnTimeSlider;
	public UISlider HUDTransparencySlider;
	public Material HUDMaterial;
	
	[Space(5)]
	public UISlider UnitsMeasureSlider;
	public UILabel UnitsStandardLabel;
	public UILabel SpeedUnitLabel;
	public UILabel AltitudeUnitLabel;
	public UILabel DistanceUnitLabel;
	
	[Space(5)]
	public UICheckbox AutoLevelCheckbox;
	
	[Space(5)]
	public UICheckbox FPSLimit30Checkbox;
	public UICheckbox FPSLimit40Checkbox;
	public UICheckbox TerrainBumpCheckbox;
	public UICheckbox BlobShadowCheckbox;
	
	[Space(6)]
	public UIPanel CamFlavoursPanel;

	UIManager manager; // reference set via OneTimeInit()
	WarningsDisplay warnings;

	/// <summary>
	/// Collision warning time in seconds that a full slider (1) stands for; the slider and stored
	/// values are fractions of it.
	/// </summary>
	public float MaxColWarnTime = 8;
	/// <summary>
	/// HUD material alpha reached at slider value 1; e.g. slider 0.75 with 0.35 gives alpha 0.2625.
	/// </summary>
	public float HUDMaxAlpha = 0.35f;
	
	CamFlavourItem[] camFlavours;

	/// <summary>
	/// One flag per slider callback index (0 master volume, 1 alarms, 2 collision warn time, 3 HUD,
	/// 4 units); DontExecOptions clears a flag the first time its index is used, so each slider's
	/// first change notification is ignored.
	/// </summary>
	bool[] dontExecOptionsFirstTime = { true, true, true, true, true, true };
	

// Player Stored Settings types
	// setting keys
	static readonly string MasterVolKey = "MasterVolume";
	static readonly string AlarmsVolKey = "AlarmsVolume";
	static readonly string ColWarnTimeKey = "ColWarnTime";
	static readonly string HUDTranspKey = "HUDTransp";
	static readonly string UnitsMeasureKey = "UnitsMeasure";
	static readonly string FPSLimitKey = "FPSLimit";
	static readonly string TerrainBumpKey = "TerrainBump";
	static readonly string ShadowsQualKey = "ShadowsQual";
	static readonly string CamFlavoursKey = "CamFlavours";
	
	static readonly string CamUsedLastKey = "CamUsedLast";


	public void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
		warnings = manager.GamePanel.WarnDisplay;
		bool fromStore = !ResetSettings; // for testing only
		
		
		// Each Set call below reads the stored value when fromStore is true, falling back to the
		// given default, then re-stores and applies it; the slider is then set from the applied
		// value rather than from PlayerPrefs.
		SetMasterVolume(Useful.IsDesktopApp? 0.2f : 0.8f, fromStore);
		MasterVolumeSlider.sliderValue = GetMasterVolumeSliderVal();
		
		SetAlarmsVolume(0.5f, fromStore);
		AlarmsVolumeSlider.sliderValue = GetAlarmsVolumeSliderVal();
		
		
		// Default slider fraction 3.5/8 = 0.4375 with MaxColWarnTime at 8, which
		// SetCollisionWarnTime scales back to 3.5 seconds.
		SetCollisionWarnTime(3.5f/MaxColWarnTime, fromStore); // value in seconds
		CollisionWarnTimeSlider.sliderValue = GetCollisionWarnTimeSliderVal();
		
		
		SetHUDTransp(0.75f, fromStore); // slider value (0 to 1)
		HUDTransparencySlider.sliderValue = GetHUDTranspSliderVal();
		
		
		SetUnitsMeasure(0, fromStore); // units measure standard (0 Metric, 0.5 Aviation, 1 Imperial)
		UnitsMeasureSlider.sliderValue = GetUnitsMeasureSliderVal();
		
		
		SetFPSLimit(Useful.IsDesktopApp? -1 : 30, fromStore); // limit in frames per second (FPS), below 0 or null is no limit
		// Only a limit of exactly 30 or 40 checks a box; any other limit, including -1, leaves
		// both unchecked.
		if (GetFPSLimit() == 30)
		{
			FPSLimit30Checkbox.isChecked = true;
		}
		else if (GetFPSLimit() == 40)
		{
			FPSLimit40Checkbox.isChecked = true;
		}
		
		SetTerrainBump(true, fromStore);
		if (GetTerrainBump())
		{
			TerrainBumpCheckbox.isChecked = true;
		}
		
		SetBlobShadow(true, fromStore);
		if (GetBlobShadow())
		{
			BlobShadowCheckbox.isChecked = true;
		}
		
		
		// set up cam flavours display & store
		camFlavours = CamFlavoursPanel.GetComponentsInChildren<CamFlavourItem>(true);
		
		// Passes the camera system's current flavours so the saved order can be reconciled against
		// them before the slots are filled.
		SetCamFlavours(manager.Cams.GetFlavours(), fromStore);
		
		PopulateCamFlavours();
		
		
		// restore cam flavour camera used last in the game
		manager.GamePanel.StoredCamFlavour = (CamPivot.Flavour) PlayerPrefs.GetInt(CamUsedLastKey, (int) CamPivot.Flavour.AttackPrimaryA);
	}
	
	
	/// <summary>
	/// Persists the flavour camera used last; OneTimeInit reads it back under the same key,
	/// defaulting to AttackPrimaryA.
	/// </summary>
	public void StoreOtherSettings()
	{
		//store cam flavour camera used last in the game
		PlayerPrefs.SetInt(CamUsedLastKey, (int) manager.GamePanel.StoredCamFlavour);
	}
	
	
	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}
	
	
	/// <summary>
	/// Returns true only on the first call for a given index, clearing its flag, so the caller
	/// skips that one notification; later calls return false.
	/// </summary>
	bool DontExecOptions(int idx)
	{
		if (dontExecOptionsFirstTime != null && dontExecOptionsFirstTime[idx])
		{
			dontExecOptionsFirstTime[idx] = false;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Checkbox callbacks act only on values with magnitude 2 or more: e.g. 2 takes the positive
	/// branch and -2 the negative one, while -1, 0 and 1 are ignored.
	/// </summary>
	bool DontExecOptionCheck(int val)
	{
		return Mathf.Abs(val) < 2;
	}
	
	

	void OnMasterVolumeChanged(float sliderVal)
	{
		if (DontExecOptions(0))
		{
			return;
		}
		
		SetMasterVolume(sliderVal);
	}

	float GetMasterVolumeSliderVal()
	{ 
		return Useful.SoundMasterVolume;
	}

	/// <summary>
	/// Reads the stored volume when atStart, stores the result in every case, and calls into Useful
	/// only when it differs from the current master volume; returns whether a change was applied.
	/// </summary>
	bool SetMasterVolume(float sliderVal, bool atStart = false)
	{	
		if (atStart)
		{
			sliderVal = PlayerPrefs.GetFloat(MasterVolKey, sliderVal);
		}
		
		PlayerPrefs.SetFloat(MasterVolKey, sliderVal);
		
		if (GetMasterVolumeSliderVal() != sliderVal)
		{
			Useful.ChangeSoundMasterVolume(sliderVal);
			return true;
		}
		
		return false;
	}
	
	
	
	
	void OnAlarmsVolumeChanged(float sliderVal)
	{
		if (DontExecOptions(1))
		{
			return;
		}
		
		SetAlarmsVolume(sliderVal);
	}
	
	float GetAlarmsVolumeSliderVal()
	{ 
		return warnings.MasterWarningsVolume;
	}

	/// <summary>
	/// Same flow as SetMasterVolume, applied to the warning display's volume.
	/// </summary>
	bool SetAlarmsVolume(float sliderVal, bool atStart = false)
	{
		if (atStart)
		{
			sliderVal = PlayerPrefs.GetFloat(AlarmsVolKey, sliderVal);
		}
		
		PlayerPrefs.SetFloat(AlarmsVolKey, sliderVal);
		
		if (GetAlarmsVolumeSliderVal() != sliderVal)
		{
			warnings.SetMasterWarningsVolume(sliderVal);
			return true;
		}
		
		return false;
	}



	
	void OnCollisionWarnTimeChanged(float sliderVal)
	{
		if (DontExecOptions(2))
		{
			return;
		}
		
		SetCollisionWarnTime(sliderVal);
	}
	
	/// <summary>
	/// Inverse of the scaling in SetCollisionWarnTime; with MaxColWarnTime 8, 3.5 seconds maps back
	/// to 0.4375.
	/// </summary>
	float GetCollisionWarnTimeSliderVal()
	{ 
		return Useful.CollisionWarnTime/MaxColWarnTime;
	}

	/// <summary>
	/// Stores the slider fraction, not seconds; e.g. fraction 0.5 with MaxColWarnTime 8 sets 4
	/// seconds.
	/// </summary>
	void SetCollisionWarnTime(float sliderVal, bool atStart = false)
	{
		if (atStart)
		{
			sliderVal = PlayerPrefs.GetFloat(ColWarnTimeKey, sliderVal);
		}
		
		PlayerPrefs.SetFloat(ColWarnTimeKey, sliderVal);
		
		Useful.CollisionWarnTime = sliderVal*MaxColWarnTime;
	}

	
	


	void OnHUDTransparencyChange(float sliderVal)
	{
		if (DontExecOptions(3))
		{
			return;
		}
		
		SetHUDTransp(sliderVal);
	}
	
	float GetHUDTranspSliderVal()
	{ 
		// Alpha divided by HUDMaxAlpha and clamped, so a material alpha above HUDMaxAlpha still
		// reads as slider 1.
		return Mathf.Clamp01(HUDMaterial.color.a/HUDMaxAlpha);
	}
	
	void SetHUDTransp(float sliderVal, bool atStart = false)
	{
		if (atStart)
		{
			sliderVal = PlayerPrefs.GetFloat(HUDTranspKey, sliderVal);
		}
		
		PlayerPrefs.SetFloat(HUDTranspKey, sliderVal);
		
		// Only the alpha channel changes; Color is a struct, so it is copied out, edited and
		// assigned back to the material.
		Color col = HUDMaterial.color;
		col.a = sliderVal*HUDMaxAlpha;
		HUDMaterial.color = col;
	}



	
	void OnUnitsMeasureChanged(float sliderVal)
	{
		if (DontExecOptions(4))
		{
			return;
		}
		
		SetUnitsMeasure(sliderVal);
		manager.PlayClickButtonSound();
	}
	
	float GetUnitsMeasureSliderVal()
	{
		// Maps the standard's integer value back to the slider: 0 to 0, 1 to 0.5, 2 to 1.
		return (int) Useful.UnitsMeasureStandard * 0.5f;
	}

	public void SetUnitsMeasure(float sliderVal, bool atStart = false)
	{
		if (atStart)
		{
			sliderVal = PlayerPrefs.GetFloat(UnitsMeasureKey, sliderVal);
		}
		
		PlayerPrefs.SetFloat(UnitsMeasureKey, sliderVal);
		
		// Slider value times two, truncated: 0 gives 0, 0.5 gives 1, 1 gives 2, and in-between
		// values round down, e.g. 0.7 gives 1.4 and so 1.
		Useful.UnitsMeasureStandard = (Useful.UnitsStandard) (int) (sliderVal*2);
		
		string speedUnit = Useful.GetSpeedUnitString(Useful.UnitsStandard.None); // get current speed unit (useful for all measures strings)
		string altitudeUnit = Useful.GetAltitudeUnitString();
		string distanceUnit = Useful.GetDistanceUnitString(false, Useful.UnitsStandard.None);
		
		// Refreshes the unit labels; a standard outside the three cases leaves them unchanged.
		switch (Useful.UnitsMeasureStandard)
		{
		case Useful.UnitsStandard.Metric:
			UnitsStandardLabel.text = "METRIC";
			SpeedUnitLabel.text = string.Format("kilometers per hour  [{0}]", speedUnit);
			AltitudeUnitLabel.text = string.Format("meters  [{0}]", altitudeUnit);
			DistanceUnitLabel.text = string.Format("kilometers  [{0}]", distanceUnit);
			break;
		case Useful.UnitsStandard.Aviation:
			UnitsStandardLabel.text = "AVIATION STANDARD";
			SpeedUnitLabel.text = string.Format("knots  [{0}]", speedUnit);
			AltitudeUnitLabel.text = string.Format("feet  [{0}]", altitudeUnit);
			DistanceUnitLabel.text = string.Format("nautical miles  [{0}]", distanceUnit);
			break;
		case Useful.UnitsStandard.Imperial:
			UnitsStandardLabel.text = "IMPERIAL";
			SpeedUnitLabel.text = string.Format("miles per hour  [{0}]", speedUnit);
			AltitudeUnitLabel.text = string.Format("feet  [{0}]", altitudeUnit);
			DistanceUnitLabel.text = string.Format("miles  [{0}]", distanceUnit);
			break;
		}
	}


	
	

	void OnFPSLimit30Checked(int val)
	{
		if (DontExecOptionCheck(val))
		{
			return;
		}
		
		// Checking sets 30 FPS and unchecking sets -1, which removes the limit whichever box set
		// it.
		SetFPSLimit(val > 0 ? 30 : -1);
		manager.PlayClickButtonSound();
	}
	void OnFPSLimit40Checked(int val)
	{
		if (DontExecOptionCheck(val))
		{
			return;
		}
		
		SetFPSLimit(val > 0 ? 40 : -1);
		manager.PlayClickButtonSound();
	}
	
	int GetFPSLimit()
	{
		return Application.targetFrameRate;
	}
	
	void SetFPSLimit(int val, bool atStart = false)
	{
		if (atStart)
		{
			val = PlayerPrefs.GetInt(FPSLimitKey, val);
			
			// Only stored values are normalised here: zero or negative become -1, while a limit
			// passed in by a callback is used as is.
			if (val <= 0)
			{
				val = -1;
			}
		}
		
		Application.targetFrameRate = val;
		PlayerPrefs.SetInt(FPSLimitKey, val);
	}
	
	
	
	
	void OnTerrainBumpChecked(int val)
	{
		if (DontExecOptionCheck(val))
		{
			return;
		}
		
		SetTerrainBump(val > 0);
		manager.PlayClickButtonSound();
	}
	
	bool GetTerrainBump()
	{
		return Useful.TerrainBump;
	}
	
	void SetTerrainBump(bool val, bool atStart = false)
	{
		if (atStart)
		{
			// Stored as int 1 or 0; any positive stored value counts as on.
			val = PlayerPrefs.GetInt(TerrainBumpKey, val ? 1 : 0) > 0;
		}

		Useful.TerrainBump = val;
		// Passes the setting on to the world container's island materials as well.
		Useful.UseWorldContainer.SetIslandsMaterialsQuality(val);
		PlayerPrefs.SetInt(TerrainBumpKey, val ? 1 : 0);
	}
	
	
	
	
	void OnBlobShadowChecked(int val)
	{
		if (DontExecOptionCheck(val))
		{
			return;
		}
		
		SetBlobShadow(val > 0);
		manager.PlayClickButtonSound();
	}

	bool GetBlobShadow()
	{
		return Useful.BlobSahdows;
	}

	void SetBlobShadow(bool val, bool atStart = false)
	{
		if (atStart)
		{
			// Stored as float 1 or 0 under the shadows key; a stored value above 0.5 counts as on.
			val = PlayerPrefs.GetFloat(ShadowsQualKey, val ? 1 : 0) > 0.5f ? true : false;
		}

		Useful.BlobSahdows = val;
		PlayerPrefs.SetFloat(ShadowsQualKey, val? 1 : 0);
	}
	
	
	
	
	
	void OnCamFlavourMoveUp(GameObject buttonSender)
	{
		MoveCamFlavour(buttonSender, true);
	}
	void OnCamFlavourMoveDown(GameObject buttonSender)
	{
		MoveCamFlavour(buttonSender, false);
	}
	
	void MoveCamFlavour(GameObject buttonSender, bool up)
	{
		Transform parent = buttonSender.transform.parent;
		// The slot is the parent of the pressed arrow button; its index in camFlavours is also its
		// position in the flavour order.
		int idxFrom = Array.FindIndex(camFlavours, cfi => parent == cfi.transform); // find index of camFlavour object
		
		// The swap is done on this array, which is then handed back through SetCamFlavours.
		int[] flavours = manager.Cams.GetFlavours();
		
		int idxLast;
		int dir;
		
		if (up)
		{
			idxLast = 0;
			dir = -1;
		}
		else
		{
			if (idxFrom == 0 && manager.Cams.NumActiveFlavours == 1)
			{
				return; // don't move first slot with invalid cam
			}
			
			idxLast = flavours.Length-1;
			dir = 1;
		}
		
		// Moving up from slot 0 or down from the last slot does nothing.
		if (idxFrom == idxLast)
		{
			return;
		}
		
		// Swaps the flavour with its neighbour in the chosen direction; e.g. moving slot 2 up
		// swaps indices 2 and 1 and highlights slot 1.
		int tmpFlav = flavours[idxFrom];
		flavours[idxFrom] = flavours[idxFrom + dir];
		flavours[idxFrom + dir] = tmpFlav;
		
		// Not at start, so the new order is applied and stored without reconciling against saved
		// data.
		SetCamFlavours(flavours);
		
		PopulateCamFlavours(idxFrom + dir); // populate camera flavour slots with icon & text
		
		manager.PlayClickButtonSound();
	}
	
	void PopulateCamFlavours(int idxMovedTo = -1)
	{
		// Fills slot i from the camera system's flavour i, so camFlavours needs at least as many
		// slots as there are flavours.
		CamPivot.Flavour[] flavors = manager.Cams.CamFlavours;
		bool isFirstInvalidFound = false;
		
		for (int i = 0; i < flavors.Length; i++)
		{
			if (flavors[i] == CamPivot.Flavour.Invalid)
			{
				// The flag never resets, so the first Invalid slot and every slot after it are
				// marked.
				isFirstInvalidFound = true;
			}
			
			camFlavours[i].SetFlavour(manager, flavors[i], isFirstInvalidFound, i == idxMovedTo);
		}
	}
	
	void SetCamFlavours(int[] vals, bool atStart = false)
	{
		if (atStart)
		{
			// Saved order from PlayerPrefs, to be cleaned against vals.
			ArrayR<int> storedList = new ArrayR<int>(PlayerPrefsX.GetIntArray(CamFlavoursKey), 2);
			
			// check if there's invalid flavours (255)
			bool firstInvalidFound = false;
			
			// Keeps the first Invalid entry as a separator and drops later ones, drops saved
			// flavours not present in vals, and steps i back after each removal so the shifted
			// entry is checked.
			for (int i = 0; i < storedList.Count; i++)
			{
				if (storedList[i] == (int) CamPivot.Flavour.Invalid)
				{
					if (firstInvalidFound)
					{
						storedList.RemAt(i); // remove unwanted cam
						--i;
					}
					else
					{
						firstInvalidFound = true;
					}
				}
				else
				{
					if (Array.FindIndex(vals, val => val == storedList[i]) < 0) 
					{
						storedList.RemAt(i); // remove unwanted cam
						--i;
					}
				}
			}
			
			// Appends flavours from vals missing from the saved order; e.g. vals {A,B,C} and saved
			// {C,X,Invalid,A,Invalid} become {C,Invalid,A} and then {C,Invalid,A,B}.
			foreach (int val in vals)
			{
				if (storedList.FindByValue(val) < 0)
				{
					storedList.Add(val);
				}
			}
			
			vals = storedList.GetData(true); // update values to set in CamsSystem AI
		}
		
		// Applies the final order to the camera system, passing atStart through, and stores it.
		manager.Cams.SetFlavours(vals, atStart);
		PlayerPrefsX.SetIntArray(CamFlavoursKey, vals);
	}
}
