using System;
using UnityEngine;

/// <summary>
/// The aircraft's cockpit: the kind of roll/pitch handle the panel draws, the head-up display glass
/// (toggled by the panel's HUD button, flickering while it switches), and the cockpit's screen slots,
/// which show the screens of one preset at a time (cycled by the panel's screens button).
/// </summary>
public class Cockpit : MonoBehaviour
{
	public enum RollPitchHandle
	{
		Stick,
		Yoke
	}

	[Serializable]
	public class ScreenSlot
	{
		public ScreenCockpit[] Screens;
	}

	/// <summary>
	/// For each slot, the index of the screen it shows (-1 or out of range: blank).
	/// </summary>
	[Serializable]
	public class ScreensPreset
	{
		public int[] IdxScreens;
	}

	public RollPitchHandle RollPitchHandleType = RollPitchHandle.Stick;
	[Space(5f)]
	public GameObject[] HUDObjects;
	public bool HUDOnAtStart = true;
	public float HUDSwitchTime = 1f;
	[Space(5f)]
	public ScreenSlot[] ScreenSlots;
	public ScreensPreset[] ScreensPresets;

	protected AircraftPhysics aircraft;
	protected int hudCrtState = -2;
	protected float hudTimer;
	protected bool hudShown = true;
	protected int idxCrtPreset;
	protected bool screensInitialized;


	/// <summary>
	/// 1 on, 0 off, 2 switching on, -1 switching off.
	/// </summary>
	public int HUDCrtState
	{
		get
		{
			if (hudCrtState == -2)
			{
				hudCrtState = HUDOnAtStart ? 1 : 0;
			}
			return hudCrtState;
		}
	}


	void Start()
	{
		aircraft = GetComponent<AircraftPhysics>();
		RefreshHUDObjects();
		TryInitScreens();
	}

	void Update()
	{
		if (!screensInitialized)
		{
			TryInitScreens();
		}

		int state = HUDCrtState;
		if (state != 0 && state != 1)
		{
			hudTimer -= Time.deltaTime;
			if (hudTimer <= 0f)
			{
				hudCrtState = (state == 2) ? 1 : 0;
			}
		}
		RefreshHUDObjects();
	}

	/// <summary>
	/// Shows the screens of the current preset; next moves to the following preset first (wrapping).
	/// </summary>
	public void UseScreensPreset(bool next)
	{
		int count = (ScreensPresets != null) ? ScreensPresets.Length : 0;
		if (count == 0)
		{
			return;
		}
		if (next)
		{
			idxCrtPreset = (idxCrtPreset + 1) % count;
		}
		else
		{
			idxCrtPreset = Mathf.Clamp(idxCrtPreset, 0, count - 1);
		}
		ApplyPreset();
	}

	/// <summary>
	/// The preset in use counted from 1 (0 when there is none), and how many there are.
	/// </summary>
	public void GetUsedScreensPreset(out int crtPreset, out int totalPresets)
	{
		totalPresets = (ScreensPresets != null) ? ScreensPresets.Length : 0;
		crtPreset = (totalPresets > 0) ? idxCrtPreset + 1 : 0;
	}

	/// <summary>
	/// Switches the head-up display on or off, through a flicker of HUDSwitchTime seconds.
	/// </summary>
	public void SwitchHUD(bool on)
	{
		int state = HUDCrtState;
		if ((on && (state == 1 || state == 2)) || (!on && (state == 0 || state == -1)))
		{
			return;
		}
		if (HUDSwitchTime > 0f)
		{
			hudCrtState = on ? 2 : -1;
			hudTimer = HUDSwitchTime;
		}
		else
		{
			hudCrtState = on ? 1 : 0;
		}
		RefreshHUDObjects();
	}

	protected void TryInitScreens()
	{
		// The screens read the mission (map items, checkpoints), so they wait for one.
		if (aircraft == null || Useful.UseCrtMission == null)
		{
			return;
		}
		screensInitialized = true;
		if (ScreenSlots != null)
		{
			foreach (ScreenSlot slot in ScreenSlots)
			{
				if (slot == null || slot.Screens == null)
				{
					continue;
				}
				foreach (ScreenCockpit screen in slot.Screens)
				{
					if (screen != null)
					{
						screen.ExplicitInit(aircraft);
					}
				}
			}
		}
		ApplyPreset();
	}

	protected void ApplyPreset()
	{
		if (ScreenSlots == null)
		{
			return;
		}
		int[] idxScreens = null;
		if (ScreensPresets != null && idxCrtPreset < ScreensPresets.Length && ScreensPresets[idxCrtPreset] != null)
		{
			idxScreens = ScreensPresets[idxCrtPreset].IdxScreens;
		}
		for (int iSlot = 0; iSlot < ScreenSlots.Length; iSlot++)
		{
			ScreenSlot slot = ScreenSlots[iSlot];
			if (slot == null || slot.Screens == null)
			{
				continue;
			}
			int idxShown = (idxScreens != null && iSlot < idxScreens.Length) ? idxScreens[iSlot] : 0;
			for (int iScreen = 0; iScreen < slot.Screens.Length; iScreen++)
			{
				if (slot.Screens[iScreen] != null)
				{
					slot.Screens[iScreen].gameObject.SetActive(iScreen == idxShown);
				}
			}
		}
	}

	protected void RefreshHUDObjects()
	{
		if (HUDObjects == null)
		{
			return;
		}
		int state = HUDCrtState;
		bool shown = (state == 1) || (state != 0 && Useful.FlickerOn);
		if (shown == hudShown)
		{
			return;
		}
		hudShown = shown;
		foreach (GameObject hud in HUDObjects)
		{
			if (hud != null)
			{
				hud.SetActive(shown);
			}
		}
	}


	//
	// Callbacks
	//

	void OnToggleHUD()
	{
		int state = HUDCrtState;
		SwitchHUD(state == 0 || state == -1);
		Useful.PlayClickButtonSound();
	}
}
