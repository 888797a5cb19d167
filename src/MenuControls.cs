/*
 * Holds four control presets, each with roll and pitch input and output methods and its own
 * sensitivities, and applies the chosen one to Useful's static settings. OneTimeInit must run
 * first. It loads every preset's saved sensitivities and the pitch inversion, then applies the
 * saved preset index. Any later change from a slider, checkbox or outside caller is written to
 * Useful first. It is then copied back into the current preset and PlayerPrefs through
 * TrySaveCurrentSettingsToPreset. RefreshUI copies Useful into the widgets while refreshingUI is
 * set, and the widget callbacks ignore the changes it makes.
 */
using UnityEngine;
using System;

/// <summary>
/// The touch controls menu: presets of control methods (roll and pitch input and output) with
/// their sensitivities, and the pitch inversion. Sensitivities are slider values (0..1), used as
/// Useful's extra sensitivity. The choices are kept in PlayerPrefs.
/// </summary>
public class MenuControls : MenuBase
{
	/// <summary>
	/// Being serializable lets Unity keep values edited in the inspector for the Presets array, and
	/// those values can replace the initializer below.
	/// </summary>
	[Serializable]
	public class ControlsPreset
	{
		public string Name;
		public Useful.MobileControlMethod RollInput;
		public Useful.MobileControlMethod PitchInput;
		public Useful.MobileControlMethod RollOutput;
		public Useful.MobileControlMethod PitchOutput;
		[Range(0f, 1f)]
		public float RollSensitivity = 0.5f;
		[Range(0f, 1f)]
		public float PitchSensitivity = 0.5f;

		/// <summary>
		/// Leaves both sensitivities at 0.5 and every method at the enum's default value.
		/// </summary>
		public ControlsPreset()
		{
		}

		public ControlsPreset(string name, Useful.MobileControlMethod rollIn, Useful.MobileControlMethod pitchIn,
							  Useful.MobileControlMethod rollOut, Useful.MobileControlMethod pitchOut)
		{
			Name = name;
			RollInput = rollIn;
			PitchInput = pitchIn;
			RollOutput = rollOut;
			PitchOutput = pitchOut;
		}

		/// <summary>
		/// Mean of the two sensitivities: 0.4 roll and 0.8 pitch give 0.6.
		/// </summary>
		public float AverageRollPitchSense
		{
			get { return (RollSensitivity + PitchSensitivity) * 0.5f; }
		}
	}

	/// <summary>
	/// These keys must match between loading in OneTimeInit and saving in SetPreset,
	/// TrySaveCurrentSettingsToPreset and SetPitchInvert.
	/// </summary>
	static readonly string PresetKey = "ControlsPreset";
	static readonly string PresetSensKey = "ControlsSense";
	static readonly string PitchInvertKey = "PitchInvert";

	/// <summary>
	/// A preset's index is what gets saved and what goes into its sensitivity keys. Reordering or
	/// inserting entries makes earlier saved choices apply to other presets.
	/// </summary>
	public ControlsPreset[] Presets =
	{
		new ControlsPreset("TILT", Useful.MobileControlMethod.Tilt, Useful.MobileControlMethod.Tilt,
						   Useful.MobileControlMethod.Circular, Useful.MobileControlMethod.Elevation),
		new ControlsPreset("JOYSTICK", Useful.MobileControlMethod.Joystick, Useful.MobileControlMethod.Joystick,
						   Useful.MobileControlMethod.Joystick, Useful.MobileControlMethod.Joystick),
		new ControlsPreset("CIRCULAR", Useful.MobileControlMethod.Circular, Useful.MobileControlMethod.Circular,
						   Useful.MobileControlMethod.Circular, Useful.MobileControlMethod.Elevation),
		new ControlsPreset("MIXED", Useful.MobileControlMethod.Tilt, Useful.MobileControlMethod.Joystick,
						   Useful.MobileControlMethod.Circular, Useful.MobileControlMethod.Elevation)
	};
	[Space(5)]
	public UICheckbox[] PresetCheckboxes;
	public UILabel PresetLabel;
	public UISlider RollSensitivitySlider;
	public UISlider PitchSensitivitySlider;
	public UICheckbox PitchInvertCheckbox;

	private UIManager manager;
	/// <summary>
	/// Stays 0 until SetPreset accepts an index, and SetPreset only ever stores one within Presets.
	/// </summary>
	private int crtPreset;
	private bool refreshingUI;


	public void OneTimeInit(UIManager manager)
	{
		// The checkbox callbacks use manager for the click sound, so this must be set before they
		// can fire.
		this.manager = manager;

		for (int i = 0; i < Presets.Length; i++)
		{
			ControlsPreset preset = Presets[i];
			// Keys are built from the index: preset 2 reads "ControlsSenseRoll2". When no key is
			// stored, the value already in the preset is kept.
			preset.RollSensitivity = PlayerPrefs.GetFloat(PresetSensKey + "Roll" + i, preset.RollSensitivity);
			preset.PitchSensitivity = PlayerPrefs.GetFloat(PresetSensKey + "Pitch" + i, preset.PitchSensitivity);
		}

		// Any stored value above 0 means inverted; a missing key gives 0, not inverted.
		Useful.PitchInvert = PlayerPrefs.GetInt(PitchInvertKey, 0) > 0;
		// The clamp keeps a stale stored index usable: 7 with four presets becomes 3. Without it,
		// SetPreset would return and apply nothing. SetPreset also writes the clamped index back.
		SetPreset(Mathf.Clamp(PlayerPrefs.GetInt(PresetKey, 0), 0, Presets.Length - 1));
	}


	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}


	public void SetPreset(int idxPreset)
	{
		// An out-of-range index changes nothing: no Useful values, no saved key, no UI refresh.
		if (idxPreset < 0 || idxPreset >= Presets.Length)
		{
			return;
		}

		crtPreset = idxPreset;
		ControlsPreset preset = Presets[idxPreset];
		Useful.RollInputType = preset.RollInput;
		Useful.PitchInputType = preset.PitchInput;
		Useful.RollOutputType = preset.RollOutput;
		Useful.PitchOutputType = preset.PitchOutput;
		Useful.RollSensitivity = preset.RollSensitivity;
		Useful.PitchSensitivity = preset.PitchSensitivity;
		// Runs on every preset switch, including the first one from OneTimeInit, after the new
		// methods are in place.
		Useful.ResetAverageElevationInput();

		PlayerPrefs.SetInt(PresetKey, idxPreset);
		// The UI refresh sets the preset checkbox, and the refreshingUI guard keeps that from
		// re-entering SetPreset through OnPresetChecked.
		RefreshUI();
	}


	/// <summary>
	/// Keeps the sensitivities in use as those of the current preset; false when there is no
	/// preset to keep them in.
	/// </summary>
	public bool TrySaveCurrentSettingsToPreset()
	{
		// Only an empty Presets array can fail this, since crtPreset otherwise always holds a
		// valid index.
		if (crtPreset < 0 || crtPreset >= Presets.Length)
		{
			return false;
		}

		ControlsPreset preset = Presets[crtPreset];
		// Takes whatever was last written to Useful, so slider and external changes end up in the
		// preset under the same keys OneTimeInit reads.
		preset.RollSensitivity = Useful.RollSensitivity;
		preset.PitchSensitivity = Useful.PitchSensitivity;
		PlayerPrefs.SetFloat(PresetSensKey + "Roll" + crtPreset, preset.RollSensitivity);
		PlayerPrefs.SetFloat(PresetSensKey + "Pitch" + crtPreset, preset.PitchSensitivity);
		return true;
	}


	public float GetCrtAverageSensitivity()
	{
		// Uses the live values: roll 0.3 and pitch 0.7 give 0.5.
		return (Useful.RollSensitivity + Useful.PitchSensitivity) * 0.5f;
	}


	/// <summary>
	/// Sets both roll and pitch sensitivity (e.g. from a training's slider) and keeps them in the
	/// current preset.
	/// </summary>
	public void ChangeRollPitchSensitivityExternal(float sensitivity)
	{
		// Both axes get the same clamped value: 1.4 becomes 1 and -0.2 becomes 0.
		Useful.RollSensitivity = Useful.PitchSensitivity = Mathf.Clamp01(sensitivity);
		TrySaveCurrentSettingsToPreset();
		// Moves the sliders to the new value; OnRollSensitivityChanged and
		// OnPitchSensitivityChanged see refreshingUI and skip saving again.
		RefreshUI();
	}


	public void SetPitchInvert(bool invert)
	{
		Useful.PitchInvert = invert;
		// Stored as 1 or 0, which OneTimeInit reads back with "> 0".
		PlayerPrefs.SetInt(PitchInvertKey, invert ? 1 : 0);
		RefreshUI();
	}


	private void RefreshUI()
	{
		// Every widget callback below returns early while this is true, so the values set here
		// aren't treated as user input.
		refreshingUI = true;
		if (PresetLabel != null)
		{
			PresetLabel.text = Presets[crtPreset].Name;
		}
		// Only the current preset's box is set. If the preset has no checkbox at its index, the
		// boxes stay as they are.
		if (PresetCheckboxes != null && crtPreset < PresetCheckboxes.Length)
		{
			PresetCheckboxes[crtPreset].isChecked = true;
		}
		if (RollSensitivitySlider != null)
		{
			RollSensitivitySlider.sliderValue = Useful.RollSensitivity;
		}
		if (PitchSensitivitySlider != null)
		{
			PitchSensitivitySlider.sliderValue = Useful.PitchSensitivity;
		}
		if (PitchInvertCheckbox != null)
		{
			PitchInvertCheckbox.isChecked = Useful.PitchInvert;
		}
		refreshingUI = false;
	}


	//
	// Callbacks
	//

	private void OnPresetChecked(int state)
	{
		// Only positive states act, so a box being unchecked does nothing.
		if (refreshingUI || state <= 0)
		{
			return;
		}

		// UICheckbox.current tells which box fired. A box not in the array gives -1 and is
		// ignored. Picking the preset already in use gives no sound and no reapply.
		int idx = Array.IndexOf(PresetCheckboxes, UICheckbox.current);
		if (idx >= 0 && idx != crtPreset)
		{
			SetPreset(idx);
			manager.PlayClickButtonSound();
		}
	}


	private void OnRollSensitivityChanged(float sliderVal)
	{
		if (!refreshingUI)
		{
			// The slider value is used as is, with no clamp, unlike
			// ChangeRollPitchSensitivityExternal.
			Useful.RollSensitivity = sliderVal;
			TrySaveCurrentSettingsToPreset();
		}
	}


	private void OnPitchSensitivityChanged(float sliderVal)
	{
		if (!refreshingUI)
		{
			Useful.PitchSensitivity = sliderVal;
			TrySaveCurrentSettingsToPreset();
		}
	}


	private void OnPitchInvertChecked(int state)
	{
		// Acts only when the state's magnitude is at least 2, and its sign picks the setting: 2
		// turns inversion on, -2 turns it off, and -1, 0 and 1 are ignored.
		if (!refreshingUI && Mathf.Abs(state) >= 2)
		{
			SetPitchInvert(state > 0);
			manager.PlayClickButtonSound();
		}
	}
}
