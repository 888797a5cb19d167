/*
 * Main-game panel with up to three mode buttons, one for each of the mission's first
 * controllables; sub-mode buttons for mechanisms such as a gunship fire controller; and
 * control-group panels that shut each other when their screen areas overlap. On linking, each
 * shown controllable's warnings are hooked, the buttons are labelled, and selecting the first
 * button is simulated. Checking a mode button shows its sub-modes, and a click links the panel to
 * that controllable, or through a sub-mode to that mechanism. A change of mode by physics system
 * sets the mode checkbox as if clicked, so the same callbacks run.
 */
using UnityEngine;
using System;


public class PanelMainGame : PanelGame
{

	[Serializable]
	public class ModeButton
	{
		// Inspector assigned
		public UICheckbox Checkbox;
		public UILabel Label;


		/// <summary>
		/// A hidden button also gets an empty label.
		/// </summary>
		public virtual void SetActive(bool active, string text = "")
		{
			Checkbox.gameObject.SetActive(active);
			Label.text = text;
		}
	}

	[Serializable]
	public sealed class SubModeButton : ModeButton
	{
		// Inspector assigned

		// When optional...
		[HideInInspector]
		public int IdxParentModeButton;
		/// <summary>
		/// Filled at runtime through SetData, not in the inspector.
		/// </summary>
		[HideInInspector]
		public Type MechanismType;


		public override void SetActive(bool active, string text = "")
		{
			base.SetActive(active, text);

			if (!active)
			{
				// -1 means the button belongs to no mode button, so the filter in OnModeButton
				// always hides it.
				IdxParentModeButton = -1;
			}
		}

		public void SetData(int idxParentModeButton, Type mechanismType)
		{
			IdxParentModeButton = idxParentModeButton;
			MechanismType = mechanismType;
		}
	}


	[Serializable]
	public sealed class CtrlsGroup
	{
		// Inspector assigned
		public UICheckbox Checkbox;
		public GameObject Container;
		/// <summary>
		/// A string of '1' and '0' characters, at least nine long. Two groups with '1' at the same
		/// index cannot be open together; for example "110000000" and "100100000" clash at index 0.
		/// </summary>
		public string MaskLocation;
	}


	// Inspector assigned
	[Space(20)]
	// Play/test mission mode
	public TweenPosition ModesDrawer;
	public Transform[] ModesArrows;
	public ModeButton[] ModeButtons;
	public SubModeButton[] SubModeButtons;
	// Modules of controllable mechanisms
	[Space(5)]
	public TweenPosition CtrlsDrawer;
	public Transform[] CtrlsArrows;
	public CtrlsGroup[] CtrlsGroups;


	//
	// Methods
	//

	public override void OneTimeInit()
	{
		base.OneTimeInit();

		foreach (ModeButton btn in ModeButtons)
		{
			btn.Checkbox.ForceAwakeAndStart();
		}
	}


	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();

		// First deactivate the lot, then activate just.... what's needed
		foreach (SubModeButton smb in SubModeButtons)
		{
			smb.SetActive(false);
		}

		// ModeButtons needs at least three entries. With two controllables, buttons 0 and 1 show
		// their names and button 2 is hidden.
		int noMax = 3, noCrt = mission.Controllables.Count;
		for (int modeIdx = 0; modeIdx < noMax; modeIdx++)
		{
			ModeButton btn = ModeButtons[modeIdx];
			if (modeIdx < noCrt)
			{
				Controllable controllable = mission.Controllables[modeIdx];
				// Profit from a single call to warnings for all relevant vehicles
				WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
				btn.SetActive(true, controllable.name);
			}
			else
			{
				btn.SetActive(false);
			}
		}
		// State 1 shows the first controllable's sub-modes without linking, since linking happens
		// only on state 2 and the base LinkToMission has already linked the current controllable.
		ModeButtons[0].Checkbox.isChecked = true;
		// Fake the call
		OnModeButton(0, 1);
	}


	protected override void ExecuteChangeModeByPhysSystem(int controllableIdx, Type mechanismType)
	{
		// Fake the call to OnModeButton[...] to trigger cascade of state updates
		UICheckbox btn = ModeButtons[controllableIdx].Checkbox;
		btn.isClicked = true;
		btn.isChecked = true;
	}


	//
	// Callbacks
	//

	private void OnExtendRetractModes()
	{
		ToggleDrawer(ModesDrawer);

		// Rotate arrows pointer together with the drawer
		float arrowsRotZ = ModesDrawer.direction == AnimationOrTween.Direction.Forward ? -90 : 90;
		foreach (Transform arrow in ModesArrows)
		{
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, arrowsRotZ);
		}
		
		Useful.PlayClickButtonSound();
	}

	private void OnModeButtonOne(int state)
	{
		OnModeButton(0, state);
	}

	private void OnModeButtonTwo(int state)
	{
		OnModeButton(1, state);
	}

	private void OnModeButtonThree(int state)
	{
		OnModeButton(2, state);
	}

	private void OnModeButton(int buttonIdx, int state)
	{
		// Present the submodes associated with aircraft to player
		if (state > 0)
		{
			Controllable controllable = mission.Controllables[buttonIdx];
			if (controllable != null)
			{
				// SUBMODES MIGHT USE 2 BUTTONS... PERHAPS MORE IN THE FUTURE!!
				int subModeButtonIdx = buttonIdx;
				GunshipFireCtrl gsfc = controllable.GetComponent<GunshipFireCtrl>();
				if (gsfc != null)
				{
					SubModeButtons[subModeButtonIdx].SetActive(true, "GUNSHIP");
					SubModeButtons[subModeButtonIdx].SetData(buttonIdx, typeof(GunshipFireCtrl));
					subModeButtonIdx = (subModeButtonIdx + 1) % SubModeButtons.Length;
				}
			}
			// Deactivate other groups
			foreach (SubModeButton smb in SubModeButtons)
			{
				if (smb.IdxParentModeButton != buttonIdx)
				{
					smb.SetActive(false);
				}
			}
		}

		if (state == 2)
		{
			LinkToControllable(buttonIdx);
			Useful.PlayClickButtonSound();
		}
	}


	private void OnSubModeButtonOne(int state)
	{
		OnSubModeButton(0, state);
	}

	private void OnSubModeButtonTwo(int state)
	{
		OnSubModeButton(1, state);
	}

	private void OnSubModeButtonThree(int state)
	{
		OnSubModeButton(2, state);
	}

	private void OnSubModeButton(int buttonIdx, int state)
	{
		if (state == 2)
		{
			SubModeButton smb = SubModeButtons[buttonIdx];
			// Links to the parent mode's controllable through the mechanism stored by SetData.
			LinkToControllable(smb.IdxParentModeButton, smb.MechanismType);

			Useful.PlayClickButtonSound();
		}
	}


	private void OnExtendRetractCtrls()
	{
		ToggleDrawer(CtrlsDrawer);

		// Rotate arrows pointer together with the drawer
		float arrowsRotZ = CtrlsDrawer.direction == AnimationOrTween.Direction.Forward ? 90 : -90;
		foreach (Transform arrow in CtrlsArrows)
		{
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, arrowsRotZ);
		}

		Useful.PlayClickButtonSound();
	}


	// Mutually exclusive panels
	private void OnCtrlsGroup(int state)
	{
		// Hide/show
		bool activeState = state > 0;

		// Either button status change
		if (Mathf.Abs(state) == 2)
		{
			Useful.PlayClickButtonSound();
		}

		// The group is found through UICheckbox.current, the checkbox that fired this callback.
		CtrlsGroup cg = Array.Find(CtrlsGroups, (CtrlsGroup c) => { return c.Checkbox == UICheckbox.current; });
		cg.Container.SetActive(activeState);
		string crtMask = cg.MaskLocation;
		if (activeState)
		{
			foreach (CtrlsGroup ctrlsGroup in CtrlsGroups)
			{
				if (!ctrlsGroup.Container.activeSelf || ctrlsGroup == cg)
				{
					continue ;
				}

				string verifMask = ctrlsGroup.MaskLocation;
				// Compares the first nine mask characters, and one shared '1' is enough to close
				// the other open group.
				for (int idx = 0; idx < 9; idx++)
				{
					if (crtMask[idx] == '1' && verifMask[idx] == '1')
					{
						ctrlsGroup.Container.SetActive(false);
						// Its button shows it closed too, so the next click opens it
						ctrlsGroup.Checkbox.isChecked = false;
						break ;
					}
				}
			}
		}
	}
}
