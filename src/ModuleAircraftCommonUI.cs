/*
 * Binds the aircraft control panel to whichever aircraft is being flown and keeps it in step each
 * frame. LinkTo resolves the aircraft, collects its sibling components, lays out engine and misc
 * buttons, and sets up drawers and sub-modules. Linking to null hides everything and releases the
 * button targets. UpdateUI, which does nothing while unlinked, drives the engine lights, the
 * velocity and elevation indicators, the checkpoint arrow, the HUD light and the sub-modules. The
 * remaining handlers are reached by their message names from buttons and from the damage receiver,
 * and all of them share the aircraft, lastCheckDist and lastCheckpoint fields.
 */
using UnityEngine;

public class ModuleAircraftCommonUI : ModuleGameUI
{
	[Space(5f)]
	public SubModuleUI[] SubModules;

	[Space(5f)]
	public HeadsUpDisplay HUD;
	public HUDScreensDisplay ScreensDisplay;

	[Space(5f)]
	public ButtonGeneric PilotModeButton;
	public ButtonGeneric AutoPilotModeButton;

	[Space(5f)]
	public TweenPosition MiscDrawer;
	public Transform[] MiscArrows;
	public UIDraggablePanel MiscItemsPanel;
	public ButtonGeneric[] MiscButtons;
	public UIButtonMessage[] EnginesButtons;
	public UISprite[] EnginesLightsON;
	public UISprite[] EnginesLightsOFF;
	public Transform HiddenMiscButtonsParent;
	/// <summary>
	/// X position of the first visible misc button; each following one is shifted by
	/// MiscBttnsXDist, so the positions run -160, -70, 20 and so on.
	/// </summary>
	public float FirstMiscBttnXPos = -160.0f;
	public float MiscBttnsXDist = 90.0f;

	[Space(5f)]
	public UIButtonMessage ToggleHUDButton;
	public UISprite ToggleHUDLight;
	public UIButtonMessage CycleScreensButton;
	public UILabel CycleScreensLabel;

	[Space(5f)]
	public Transform VectorIcon;
	public UISprite VectorIconSprite;
	public Transform ElevationIcon;
	public UISprite ElevationIconSprite;

	[Space(5f)]
	public GameObject InPersonButton;
	public MultiDrawerShelves MultipurposeDrawer;

	[Space(5f)]
	public GameObject AIFlyingMessage;

	[Space(8f)]
	public UILabel DistLabel;

	protected AircraftPhysics aircraft;
	protected AircraftUserInput userInput;
	protected AircraftAIInput aiInput;
	protected Cockpit cockpit;
	protected CargoBay cargoBay;

	/// <summary>
	/// Look-ahead distance along the velocity at which the vector icon is placed, smoothed from
	/// frame to frame.
	/// </summary>
	protected float lastCheckDist;
	/// <summary>
	/// Checkpoint whose arrow is currently highlighted; it is set back to null once its visual has
	/// been refreshed.
	/// </summary>
	protected Checkpoint lastCheckpoint;

	/// <summary>
	/// Set on every successful link, even to the same aircraft, so that the next UpdateUI refreshes
	/// the mode buttons exactly once.
	/// </summary>
	protected bool refreshAfterLink;

	public CargoBay AircraftCargoBay
	{
		get { return cargoBay; }
	}

	/// <summary>
	/// The mechanism may be the AircraftPhysics itself or any component on its GameObject; null or
	/// a non-aircraft unlinks the panel.
	/// </summary>
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
		GameObject receiver=null;
		AircraftPhysics oldAircraft = aircraft;

		aircraft = null;
		if (mechanism!=null) {
			aircraft = mechanism as AircraftPhysics;
			if (aircraft==null)
				aircraft = mechanism.GetComponent<AircraftPhysics>();
		}
		
		if (aircraft!=null) {
			refreshAfterLink = true;
			// Relinking the same aircraft returns here, so the rebuild, the HUD linking and the
			// button targets below are all skipped.
			if (aircraft==oldAircraft)
				return;
			receiver = mechanism.gameObject;
			foreach (GameObject overlay in UIContainers) {
				overlay.SetActive(true);
			}
			userInput = aircraft.GetComponent<AircraftUserInput>();
			aiInput = aircraft.GetComponent<AircraftAIInput>();
			cockpit = aircraft.GetComponent<Cockpit>();
			Damageable damageable = aircraft.GetComponent<Damageable>();
			if (damageable!=null) {
				// Registers this object's OnViewDamageEffect under a reserved key so the
				// aircraft's damage events reach this panel.
				Useful.FindAndSetReceiver(damageable.DamageEventReceivers, "_Reserved_PanelGame_", gameObject, "OnViewDamageEffect");
			}
			//Assign buttons
			int buttonCount = 0;
			float xPos = FirstMiscBttnXPos;
			// Engine buttons bind as "Engine1", "Engine2" and so on. Bound buttons are placed left
			// to right, and the rest are parked. With three buttons and two bound, they land at
			// -160 and -70, and xPos ends at 20 for the lights to continue from.
			for (int i=0; i<EnginesButtons.Length; i++) {
				Transform bttnTform = EnginesButtons[i].transform;
				string bindName = "Engine" + (i + 1);
				if (userInput.LinkAuxCommandToButton(bindName, bttnTform.gameObject)) {
					//at least one of our engines can be activated
					bttnTform.parent = MiscItemsPanel.transform;
					Useful.ChangeTransformLocalPos(bttnTform, Useful.ElemName.XY, new[] {xPos, 0.0f});
					xPos += MiscBttnsXDist;
				} else {
					bttnTform.parent = HiddenMiscButtonsParent;
				}
			}
			ObjectLights lights = aircraft.GetComponent<ObjectLights>();
			if (lights!=null) {
				// Lights and then interior claim MiscButtons from the front, each advancing
				// buttonCount and xPos by ref, so the interior buttons follow the light buttons.
				lights.AssignButtons(MiscButtons, ref buttonCount, ref xPos, 0.0f, MiscBttnsXDist);
			}
			Interior interior = aircraft.GetComponent<Interior>();
			if (interior!=null) {
				interior.AssignButtons(MiscButtons, ref buttonCount, ref xPos, 0.0f, MiscBttnsXDist);
			}
			// Only the first buttonCount misc buttons were assigned; the rest go under the hidden
			// parent.
			for (int i=0; i<MiscButtons.Length; i++) {
				Transform bttnTform = MiscButtons[i].transform;
				if (i<buttonCount) {
					//make sure we don't disturb prefab's transform
					Vector3 pos = bttnTform.localPosition;
					bttnTform.parent = MiscItemsPanel.transform;
					bttnTform.localPosition = pos;
				} else {
					bttnTform.parent = HiddenMiscButtonsParent;
				}
			}
			//Reconfigure potentially dirty smart panel
			bool panelWasInactive = false;
			// If the panel's parent is inactive, it is initialised and activated only long enough
			// to recompute scrollbars and bounds, then deactivated again.
			if (!MiscItemsPanel.transform.parent.gameObject.activeSelf) {
				MiscItemsPanel.Awake();
				MiscItemsPanel.transform.parent.gameObject.SetActive(true);
				panelWasInactive = true;
			}
			MiscItemsPanel.UpdateScrollbars(true);
			MiscItemsPanel.RestrictWithinBounds(true);
			if (panelWasInactive) {
				MiscItemsPanel.transform.parent.gameObject.SetActive(false);
			}

			//Sync drawers
			if (MiscDrawer.tweenFactor==1.0f)
				OnExtendRetractMisc();

			// Must be set before ConfigureMultipurposeDrawer, which offers a Cargo shelf only when
			// this is non-null.
			cargoBay = aircraft.GetComponent<CargoBay>();

			foreach (SubModuleUI subModule in SubModules) {
				subModule.SubLinkTo(this);
			}

			ConfigureMultipurposeDrawer();

			//Refresh toggleable aircraft UIs
			ControlStatusUI controlUi = userInput.StateUI;
			// Only states ordered below OtherForceOff in the enum are pushed to the panel.
			if (controlUi<ControlStatusUI.OtherForceOff) {
				gamePanel.EnableDisableAircraftUI(controlUi);
			}

			AIFlyingMessage.SetActive(controlUi==ControlStatusUI.ExclusiveAI);

			//Exit button
			InPersonButton.SetActive(gamePanel.FindControllablePhysSystem<PersonPhysics>()!=null);
		} else {
			userInput = null;
			aiInput = null;
			cockpit = null;

			foreach (GameObject overlay in UIContainers) {
				overlay.SetActive(false);
			}
			foreach (ButtonGeneric bttn in MiscButtons) {
				//unsubscribe all events
				bttn.BttnMessage.target = null;
			}
			foreach (SubModuleUI subModule in SubModules) {
				subModule.SubLinkTo(null);
			}
			ConfigureMultipurposeDrawer(false);
			if(missionOver) {
				//make sure next thime, a mission is loaded, we have a clean slate
				gamePanel.EnableDisableAircraftUI(ControlStatusUI.Full);
				lastCheckpoint = null;
			}
		}
		//HUD and UI specific logic
		HUD.LinkToAircraft(aircraft);
		ScreensDisplay.LinkToAircraft(aircraft);

		ToggleHUDButton.target = receiver;
		foreach (UIButtonMessage bttn in EnginesButtons) {
			bttn.target = receiver;
		}
	}

	public override void UpdateUI()
	{
		if (aircraft==null)
			return;

		if (refreshAfterLink) {
			PilotModeButton.EnableDisableFrontSprites(IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot));
			AutoPilotModeButton.EnableDisableFrontSprites(IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot));
			//UpdateUI might be called multiple times from subsystems after linking, but only update this once
			refreshAfterLink = false;
		}

		//Regain aircraft control
		if (userInput.StateUI==ControlStatusUI.ExclusiveAI && aiInput.CanOverrideNow) {
			userInput.State = ControlStatus.Active;
			userInput.StateUI = ControlStatusUI.Full;
			gamePanel.EnableDisableAircraftUI(ControlStatusUI.Full);
			AIFlyingMessage.SetActive(false);
		}

		// For each engine index, a negative malfunction shows a solid OFF light. A running engine
		// lights ON, flickering while starting, and a stopped one flickers OFF while shutting
		// down. Both light arrays need an entry for every engine.
		for (int i=aircraft.Engines.Length-1; i>=0; i--) {
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
			if (aircraft.GetMalfunction(Damageable.DamageType.Engine1, i)<0.0f) {
				//on fire
				EnginesLightsOFF[i].alpha = 1.0f;
				EnginesLightsON[i].alpha = 0.0f;
			} else if (engine.RPM>0.0f) {
				EnginesLightsOFF[i].alpha = 0.0f;
				EnginesLightsON[i].alpha = engine.IsStarting(aircraft.EngineIdleRPM) ? Useful.FlickerAnim : 1.0f;
			} else {
				EnginesLightsOFF[i].alpha = engine.IsShuttingDown ? Useful.FlickerAnim : 0.0f;
				EnginesLightsON[i].alpha = 0.0f;
			}
		}

		bool isEnabled = false;
		bool isElevationEnabled = false;
		Checkpoint checkpoint = null;
		MarkersDisplay displayMark = gamePanel.MarkDisplay;

		// Both indicators stay disabled unless the aircraft is above ground or fast.
		if (aircraft.IsAboveGndOrFast) {
			//keep velo icon always on screen, but flip it if faced backwards
			float scale;
			// While the icon is visible, the distance moves 20% toward the aircraft's value, so
			// 100 toward 200 gives 120; otherwise it snaps and the icon uses full scale.
			if (VectorIconSprite.enabled) {
				lastCheckDist = Mathf.Lerp(lastCheckDist, aircraft.LastCheckedDist, 0.2f);
				scale = 0.3f;
			} else {
				lastCheckDist = aircraft.LastCheckedDist;
				scale = 1.0f;
			}
			Vector3 position = aircraft.Position;
			Vector3 velo = aircraft.VeloNorm;
			// The distance is passed by ref, so the mission may change it while finding the
			// checkpoint along the velocity.
			checkpoint = gamePanel.Mission.DirectionOverCheckpoint(position, velo, ref lastCheckDist);
			if (displayMark.RefreshExternalIndicator(VectorIcon, position + (velo*lastCheckDist), aircraft.transform.right, scale)) {
				//scale size with distance
				scale = Mathf.InverseLerp(50.0f, 1600.0f, lastCheckDist);
				Vector3 veloIconScale = Vector3.one * Mathf.Lerp(0.4f, 1.2f, 1.0f - scale);
				VectorIcon.localScale = veloIconScale;
				isEnabled = true;
				// The elevation icon points along flat forward, pitched by PitchElevation in
				// degrees minus the in-flight offset about flat right; tilt-and-circular control
				// or a possible landing hides it.
				if (Useful.PitchOutputType!=Useful.MobileControlMethod.TiltAndCircular && !aircraft.MightBeLanding) {
					velo = Quaternion.AngleAxis(aircraft.PitchElevation*Mathf.Rad2Deg - aircraft.PitchAngleInFlightOffset, aircraft.FlatRight) * aircraft.FlatForward;
					// The scale passed here is the inverse-lerp value computed above, not the
					// earlier 0.3 or 1.
					displayMark.RefreshExternalIndicator(ElevationIcon, position + (velo*lastCheckDist), aircraft.FlatRight, scale);
					ElevationIcon.localScale = veloIconScale;
					isElevationEnabled = true;
				} else {
					isElevationEnabled = false;
				}
			}
		}
		VectorIconSprite.enabled = isEnabled;
		ElevationIconSprite.enabled = isElevationEnabled;

		if (isEnabled) {
			// When the checkpoint under the velocity changes, the old one's ShowArrow visual is
			// refreshed with the extra true argument and the new one without it, except for
			// landing checkpoints.
			if (checkpoint!=lastCheckpoint) {
				if (lastCheckpoint!=null) {
					displayMark.RefreshMarkerVisual(lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true);
				}
				if (checkpoint!=null && checkpoint.TypeCheckpoint!=Checkpoint.CheckType.Landing) {
					displayMark.RefreshMarkerVisual(checkpoint, MarkersDisplay.VisualType.ShowArrow);
				}
				lastCheckpoint = checkpoint;
			}
		}  else if (lastCheckpoint!=null) {
			displayMark.RefreshMarkerVisual(lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true);
			lastCheckpoint = null;
		}

		if (ToggleHUDButton.gameObject.activeSelf) {
			// HUDCrtState 1 lights the lamp, 0 turns it off, and any other value flickers it; the
			// button is active only in captain and copilot seat cameras.
			switch (cockpit.HUDCrtState) {
			case 1: //on
				ToggleHUDLight.enabled = true;
				break;
			case 0: //off
				ToggleHUDLight.enabled = false;
				break;
			default: //flickering
				ToggleHUDLight.enabled = Useful.FlickerOn;
				break;
			}
		}
		foreach (SubModuleUI subModule in SubModules) {
			subModule.UpdateUI();
		}
	}

	/// <summary>
	/// Keeps a running ground-roll distance in DistLabel's text to three decimals. Each frame with
	/// vertical speed under 0.5 near the ground adds ForwardSpeed times deltaTime, so 60 × 0.02
	/// adds 1.2. Key 0, or a climb above 100, resets it to "0".
	/// </summary>
	void UpdateDistInfo()
	{
		if (Input.GetKeyDown(KeyCode.Alpha0)) {
			DistLabel.text = "0";
		}
		if (Mathf.Abs(aircraft.Velocity.y)<0.5f) {
			if (aircraft.IsGrounded || aircraft.GroundDist<2.0f) {
				float frameDist = aircraft.ForwardSpeed * Time.deltaTime;
				float currDist = Useful.TryParseFloat(DistLabel.text);
				DistLabel.text = (currDist + frameDist).ToString("F3");
			}
		} else if (aircraft.GroundDist>100.0f) {
			DistLabel.text = "0";
		}
	}

	public void ResetOnLinkOrCamChanged()
	{
		// The views of a vehicle or a person (no aircraft linked) have no cockpit to set up.
		if (aircraft==null)
			return;
		//Disable indicator sprites at startup
		CamPivot activeCam = gamePanel.Cams.CrtCamPivot;
		// The sprites stay off until the next UpdateUI places the icons for the new camera.
		VectorIcon.gameObject.SetActive(activeCam.CanShowVectorIcon);
		VectorIconSprite.enabled = false;
		ElevationIconSprite.enabled = false;
		CamPivot.Flavour camFlavo = activeCam.Flavo;
		// Captain and copilot seats get both the HUD and screens buttons; the center and
		// instrument views get only the screens button.
		if (camFlavo==CamPivot.Flavour.Cockpit_Captain || camFlavo==CamPivot.Flavour.Cockpit_Close_Captain
		||  camFlavo==CamPivot.Flavour.Cockpit_Copilot || camFlavo==CamPivot.Flavour.Cockpit_Close_Copilot) {
			ToggleHUDButton.gameObject.SetActive(true);
			CycleScreensButton.gameObject.SetActive(true);
			RefreshCycleScreensLabel();
		} else {
			ToggleHUDButton.gameObject.SetActive(false);
			if (camFlavo==CamPivot.Flavour.Cockpit_Center || camFlavo==CamPivot.Flavour.Cockpit_Instruments) {
				CycleScreensButton.gameObject.SetActive(true);
				RefreshCycleScreensLabel();
			} else  {
				CycleScreensButton.gameObject.SetActive(false);
			}
		}
		//refresh visual on objective arrow
		if (lastCheckpoint!=null) {
			// Releasing the checkpoint lets UpdateUI highlight it again under the new camera.
			gamePanel.MarkDisplay.RefreshMarkerVisual(lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true);
			lastCheckpoint = null;
		}
	}

	void OnExtendRetractMisc()
	{
		gamePanel.ToggleDrawer(MiscDrawer);
		// The arrows turn 180 degrees while the drawer tweens forward and back to 0 otherwise.
		float rotZ = (MiscDrawer.direction==AnimationOrTween.Direction.Forward)?180:0;
		foreach (Transform arrow in MiscArrows) {
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, new[] {rotZ});
		}
		Useful.PlayClickButtonSound();
	}

	void OnCycleCockpitScreens()
	{
		cockpit.UseScreensPreset(true);
		// The label is reread from the cockpit so it shows the preset now in use, for example "2 /
		// 3".
		RefreshCycleScreensLabel();
		Useful.PlayClickButtonSound();
	}

	void RefreshCycleScreensLabel()
	{
		int crtScreensPreset;
		int totalScreensPresets;
		cockpit.GetUsedScreensPreset(out crtScreensPreset, out totalScreensPresets);
		CycleScreensLabel.text = string.Format("{0} / {1}", crtScreensPreset , totalScreensPresets);
	}

	void OnViewDamageEffect(Damageable.DamageData dmgData)
	{
		// Body and OutRunway damage is ignored; other damage updates the damage screen when one
		// exists.
		if (dmgData.DamageType!=Damageable.DamageType.Body && dmgData.DamageType!=Damageable.DamageType.OutRunway) {
			ScreenDMG dmgScreen = ScreensDisplay.FindScreen<ScreenDMG>();
			if (dmgScreen!=null) {
				dmgScreen.SetViewOfDamage(dmgData);
				//Auto switch to screen info only if damage shows some urgency
				if (dmgData.WarnType!=Damageable.WarningType.None) {
					// Only damage carrying a warning switches the display to the damage screen,
					// with argument 3.
					ScreensDisplay.SwitchToScreen<ScreenDMG>(3.0f);
				}
			}
		}
	}

	void ConfigureMultipurposeDrawer(bool populate=true)
	{
		// Shelves are Cargo when there is a cargo bay and Modes when free flight enables the
		// autopilot item. Step1 activates the shelf list before any Step2 fills a shelf, and
		// passing false clears every shelf.
		if (populate) {
			bool enableAutoPilot = false;
			if (gamePanel.Mission.TypeOfMission==Mission.TypeGameplay.FreeFlight) {
				enableAutoPilot = Useful.UseFreeFlightMenu.IsCustomItemInUse(FFParamType.ItemAutoPilot);
			}
			ArrayR<MultiDrawerShelves.ShelfType> shelfTypes = new ArrayR<MultiDrawerShelves.ShelfType>(0,2);
			ArrayR<ButtonGeneric> shelfMisc = new ArrayR<ButtonGeneric>(0,4);
			if (cargoBay!=null) {
				shelfTypes.Add(MultiDrawerShelves.ShelfType.Cargo);
			}
			if (enableAutoPilot) {
				shelfTypes.Add(MultiDrawerShelves.ShelfType.Modes);
			}
			if (shelfTypes.Count>0) {
				MultipurposeDrawer.Step1ActivateShelves(shelfTypes);
				if (cargoBay!=null) {
					MultipurposeDrawer.Step2PopulateShelf(MultiDrawerShelves.ShelfType.Cargo, gameObject, null);
				}
				if (enableAutoPilot) {
					shelfMisc.ClearCount();
					shelfMisc.Add(PilotModeButton);
					shelfMisc.Add(AutoPilotModeButton);
					MultipurposeDrawer.Step2PopulateShelf(MultiDrawerShelves.ShelfType.Modes, gameObject, shelfMisc);
				}
			}
		} else {
			MultipurposeDrawer.DeactivateAllShelves();
		}
	}

	void OnSwitchAircraftToInPerson()
	{
		// On the ground the person is moved to the aircraft's PersonExit; in the air it switches
		// without moving.
		PersonPhysics person = gamePanel.FindControllablePhysSystem<PersonPhysics>();
		// On the ground the person leaves the aircraft where it stands now.
		if (aircraft.IsGrounded)
			person.ResetPos(aircraft.PersonExit);
		gamePanel.SwitchToInPerson(person);
	}

	void OnSwitchToPilotMode()
	{
		SwitchMode(1);
	}

	void OnSwitchToAutoPilotMode()
	{
		SwitchMode(2);
	}

	/// <summary>
	/// Mode 1 switches to pilot and mode 2 to autopilot; each does nothing if already in that mode.
	/// Pilot relinks with a null type after setting NoUserInput, and autopilot relinks with
	/// AircraftAIInput.
	/// </summary>
	void SwitchMode(int idxMode)
	{
		Mission mission = gamePanel.Mission;
		int idxCrtControllable = mission.IdxCrtControllable;
		switch (idxMode) {
		case 1: //pilot
			if (!IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot)) {
				mission.CrtControllable.State = ControlStatus.NoUserInput;
				gamePanel.LinkToControllable(idxCrtControllable, null);
				Useful.PlayClickButtonSound();
			}
			break;
		case 2: //aut. pilot
			if (!IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot)) {
				gamePanel.LinkToControllable(idxCrtControllable, typeof(AircraftAIInput));
				Useful.PlayClickButtonSound();
			}
			break;
		}
	}
}
