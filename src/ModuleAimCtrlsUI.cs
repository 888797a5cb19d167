using UnityEngine;

public class ModuleAimCtrlsUI : ModuleGameUI
{
	[Space(8)]
	public UISprite AimCtrlsLight;
	public UISprite APCtrlsLight;
	
	public GameObject AimCtrlsContainer;
	public GameObject APCtrlsContainer;
	
	public AxJoystick ZoomCamJoystick;
	public UIButtonMessage[] FireButtons; // one button for each weapon, Count should equal to Container's childCount
	public UILabel[] AmmoLabels; // 2 labels each container's child holding ammo count for that weapon
	
	public UIButtonMessage SetLinearButton;
	public UIButtonMessage SetOrbitButton;
	public UISprite InLineLight;
	public UISprite InOrbitLight;
	

	protected AimController aimCtrl;
	
	
	// public properties
	public AimController AimCtrl
	{
		get
		{
			return aimCtrl;
		}
	}
	
	
	
	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);
		ZoomCamJoystick.SetAlpha(PanelGame.DisabledAlpha);
	}
	
	public override void AfterLinkToMission()
	{
		SwitchAimCtrls(false); // in case it was left switched by last mission
	}
	
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
		GameObject rcvObj = null;
		// A mechanism that is not an AimController unlinks all controls, setting the button
		// targets to null.
		aimCtrl = mechanism != null? mechanism as AimController : null;
		
		if (aimCtrl != null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAimWeapons, true);
			
			rcvObj = aimCtrl.gameObject;
			
			foreach (GameObject container in UIContainers)
			{
				container.SetActive(true);
			}

			// Gunships use the gunship aim camera category; any other AimController uses artillery
			// aim.
			aimCtrl.SetCurrentAimMode(aimCtrl is GunshipFireCtrl? CamPivot.Category.GunshipAim : CamPivot.Category.ArtilleryAim, gamePanel.MarkDisplay); // set cam flavour depending on aimCtrl type
			
			ZoomCamJoystick.CalculateAndSetThumbPos(0, aimCtrl.NextZoomLevel); // update zoom joystick with current zoom
			
			gamePanel.PaningArea.Receiver.ReceiverObject = rcvObj;
		}
		else
		{
			foreach (GameObject container in UIContainers)
			{
				container.SetActive(false);
			}
		}
		
		// set event receiver for all controls
		if (Useful.UseTouchControls)
		{
			ZoomCamJoystick.eventReceiver = rcvObj;
		}
		
		foreach (UIButtonMessage button in FireButtons)
		{
			button.target = rcvObj;
		}
		
		SetLinearButton.target = rcvObj;
		SetOrbitButton.target = rcvObj;
	}
	
	public override void UpdateUI()
	{
		if (aimCtrl == null)
		{
			return;
		}
		
		GunshipFireCtrl gsCtrl = aimCtrl as GunshipFireCtrl;
		
		if (gsCtrl != null) // if gunship...
		{
			// Assumes AmmoLabels has at least as many entries as the gunship has weapons.
			for (int i = 0, count = gsCtrl.WeaponsData.Count; i < count; i++)
			{
				AmmoLabels[i].text = gsCtrl.WeaponsData[i].Gun.AmmoCount.ToString();
			}
		
			if (gsCtrl.IsInOrbit)
			{
				// The orbit light blinks while in orbit; the line light is steady otherwise.
				InOrbitLight.enabled = Useful.FlickerOn;
				InLineLight.enabled = false;
			}
			else
			{
				InOrbitLight.enabled = false;
				InLineLight.enabled = true;
			}
		}
		
		// update zoom slider here if not using touch controls (update it at WFC won't be smooth/fast/responsive enough)
		if (!Useful.UseTouchControls)
		{
			ZoomCamJoystick.CalculateAndSetThumbPos(0, aimCtrl.NextZoomLevel); // update zoom joystick with current zoom
		}
	}
	
	
	void OnSwitchAimCtrls()
	{
		// Toggles the view: if the aim controls are showing, switch to autopilot, and the other
		// way round.
		SwitchAimCtrls(AimCtrlsContainer.activeSelf);
		
		Useful.PlayClickButtonSound();
	}
	
	protected void SwitchAimCtrls(bool switchToAP)
	{
		if (AimCtrlsContainer != null)
		{
			AimCtrlsContainer.SetActive(!switchToAP);
			APCtrlsContainer.SetActive(switchToAP);
			AimCtrlsLight.enabled = !switchToAP;
			APCtrlsLight.enabled = switchToAP;
		}
	}
}
