using System;
using UnityEngine;

/// <summary>
/// Lights of an aircraft or a vehicle, in groups (landing lights, strobes, ...) that the player
/// switches with panel buttons: AssignButtons gives each group a button of a row, AssignButton gives
/// a single button to all the groups (or to the first one). A button's front sprites show whether its
/// lights are on. Flashing groups blink while on.
/// </summary>
public class ObjectLights : MonoBehaviour
{
	public const string FuncToggleGroup = "OnToggleLightGroup";
	public const string FuncToggleAll = "OnToggleAllLights";

	[Serializable]
	public class LightGroup
	{
		public string Name = "LIGHTS";			// the label of its button
		public Light[] Lights;
		public GameObject[] LitObjects;			// flares, lit glass...
		public bool OnAtStart;
		public float FlashPeriod;				// 0: steady; else one flash per period while on
		public float FlashOnTime = 0.1f;

		[NonSerialized]
		public bool IsOn;
		[NonSerialized]
		public ButtonGeneric Button;
		[NonSerialized]
		public bool LitNow;
	}

	public LightGroup[] Groups;

	protected ButtonGeneric allButton;
	protected float flashTime;


	public bool AnyOn
	{
		get
		{
			foreach (LightGroup group in Groups)
			{
				if (group.IsOn)
				{
					return true;
				}
			}
			return false;
		}
	}


	void Start()
	{
		foreach (LightGroup group in Groups)
		{
			group.IsOn = group.OnAtStart;
			ApplyGroup(group, group.IsOn, true);
		}
		RefreshButtons();
	}

	void Update()
	{
		flashTime += Time.deltaTime;
		foreach (LightGroup group in Groups)
		{
			if (group.IsOn && group.FlashPeriod > 0f)
			{
				ApplyGroup(group, Mathf.Repeat(flashTime, group.FlashPeriod) < group.FlashOnTime, false);
			}
		}
	}

	/// <summary>
	/// Gives each group the next button of buttons from buttonCount on, laid out from xPos every
	/// xDist at height yPos; buttonCount and xPos move past the buttons used.
	/// </summary>
	public void AssignButtons(ButtonGeneric[] buttons, ref int buttonCount, ref float xPos, float yPos, float xDist)
	{
		foreach (LightGroup group in Groups)
		{
			if (buttonCount >= buttons.Length)
			{
				break;
			}
			ButtonGeneric bttn = buttons[buttonCount++];
			group.Button = bttn;
			bttn.SetInteraction(gameObject, FuncToggleGroup, group.Name);
			Useful.ChangeTransformLocalPos(bttn.transform, Useful.ElemName.XY, xPos, yPos);
			xPos += xDist;
		}
		RefreshButtons();
	}

	/// <summary>
	/// Gives one button to all the groups (allGroups) or to the first group. label replaces the
	/// button's label unless null or empty.
	/// </summary>
	public void AssignButton(ButtonGeneric bttn, bool allGroups, string label)
	{
		if (bttn == null)
		{
			return;
		}
		if (allGroups || Groups.Length == 0)
		{
			allButton = bttn;
			bttn.SetInteraction(gameObject, FuncToggleAll, label);
		}
		else
		{
			Groups[0].Button = bttn;
			bttn.SetInteraction(gameObject, FuncToggleGroup, string.IsNullOrEmpty(label) ? Groups[0].Name : label);
		}
		RefreshButtons();
	}

	public void TurnLightOff()
	{
		foreach (LightGroup group in Groups)
		{
			SwitchGroup(group, false);
		}
		RefreshButtons();
	}

	public void SwitchGroup(LightGroup group, bool on)
	{
		group.IsOn = on;
		ApplyGroup(group, on, true);
	}

	protected void ApplyGroup(LightGroup group, bool lit, bool force)
	{
		if (!force && group.LitNow == lit)
		{
			return;
		}
		group.LitNow = lit;
		if (group.Lights != null)
		{
			foreach (Light light in group.Lights)
			{
				if (light != null)
				{
					light.enabled = lit;
				}
			}
		}
		if (group.LitObjects != null)
		{
			foreach (GameObject obj in group.LitObjects)
			{
				if (obj != null)
				{
					obj.SetActive(lit);
				}
			}
		}
	}

	protected void RefreshButtons()
	{
		foreach (LightGroup group in Groups)
		{
			// A button still pointing at these lights shows its group's state.
			if (group.Button != null && group.Button.BttnMessage != null && group.Button.BttnMessage.target == gameObject)
			{
				group.Button.EnableDisableFrontSprites(group.IsOn);
			}
		}
		if (allButton != null && allButton.BttnMessage != null && allButton.BttnMessage.target == gameObject)
		{
			allButton.EnableDisableFrontSprites(AnyOn);
		}
	}


	//
	// Callbacks
	//

	void OnToggleLightGroup(GameObject sender)
	{
		foreach (LightGroup group in Groups)
		{
			if (group.Button != null && sender != null
			&& (group.Button.gameObject == sender || (group.Button.BttnMessage != null && group.Button.BttnMessage.gameObject == sender)))
			{
				SwitchGroup(group, !group.IsOn);
			}
		}
		RefreshButtons();
		Useful.PlayClickButtonSound();
	}

	void OnToggleAllLights()
	{
		bool on = !AnyOn;
		foreach (LightGroup group in Groups)
		{
			SwitchGroup(group, on);
		}
		RefreshButtons();
		Useful.PlayClickButtonSound();
	}
}
