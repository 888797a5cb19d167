/*
 * Abstract in-game HUD panel that ties a Mission, the follow cameras and a set of ModuleGameUI
 * modules together. OneTimeInit registers the panel globally and initialises the modules and
 * displays. LinkToMission then goes through LinkToControllable, which sets control states, picks
 * either the controllable's physics system or a mechanism component as the mode, and passes that
 * mode to every module. Each frame, Update drives the modules, checks whether the current vehicle
 * is destroyed, handles the camera key and refreshes the FPS label. StoredCamFlavour remembers the
 * last non-special camera so that enabling gameplay or resetting views can return to it.
 * Subclasses hook in through InitiateModesOnLinkToMission and ExecuteChangeModeByPhysSystem.
 */
using UnityEngine;
using System;
using System.Collections;


public abstract class PanelGame : MenuBase
{

	public enum UIMode
	{
		Play,
		EndSuccess,
		EndFailure,
		CutScene
	}

	public enum UIBlocksConfig
	{
		Full,
		AircraftExclusiveAI,
		AircraftCargo
	}

	/// <summary>
	/// Values are cast to int and used to index UIBlocks, so the inspector array must follow this
	/// order; the reserved entries hold their positions.
	/// </summary>
	public enum UIBlock
	{
		RollPitch,
		Yaw,
		Throttle,
		Brakes,
		AutoBrakes,
		Reverse,
		LandingGear,
		Flaps,
		Cams,
		Info,
		MiscItems,
		PaningArea,
		AuxBrakes,
		MultiDrawer,
		Reserved4,
		Move,
		Rotate,
		InteractItems,
		Reserved5,
		Reserved6,
		Reserved7,
		Reserved8,
		VehicleThrottle,
		TransferCargo,
		_Switch_ = 0xFF
	}

	/// <summary>
	/// The order matters: SetCurrentUIMechanism only ever raises CrtUIMechanism, so later values
	/// win over earlier ones.
	/// </summary>
	public enum UIMechanism
	{
		None,
		AircraftPilot,
		AircraftAutoPilot,
		AircraftSearchCam,
		AircraftAimWeapons,
		VehicleDrive = 11,
		PersonControl = 21,
	}


	public bool ShowMobileControls;
	public bool TestingWithKeysInput;
	[Space(5)]
	public ModuleGameUI[] Modules;
	[Space(5)]
	public WarningsDisplay WarnDisplay;
	public MarkersDisplay MarkDisplay;
	public MessageDisplay MsgDisplay;
	public AxSimpleDrag PaningArea;
	[Space(5)]
	public GameObject SubPanel;
	public GameObject EndContainer;
	public UILabel FinishLabel;
	[Space(5)]
	public Color ColorNormal;
	public Color ColorSelected;
	public Color ColorWarning;
	[Space(5)]
	public UILabel CamLabel;
	public UILabel FPSLabel;
	[Space(5)]
	public GameObject[] UIBlocks;
	
	protected Mission mission;

	/// <summary>
	/// Saved when gameplay is disabled and restored on enable. Paused means nothing usable was
	/// saved, and enabling then falls back to Active.
	/// </summary>
	protected ControlStatus inputPrevState;

	protected FollowCams cams;

	protected ModuleAircraftCommonUI moduleAircraftCommon;
	protected ModuleAimCtrlsUI moduleAimCtrls;
	protected ModulePersonUI modulePerson;

	// FPS stuffs
	protected int frameCount;
	protected float timePile;
	protected float fps;
	/// <summary>
	/// The FPS value is recomputed about every 0.25 s.
	/// </summary>
	protected float updateRateInv = 1.0f / 4.0f;


	//
	// Accesors
	//

	public Mission Mission
	{
		get { return mission; }
	}

	public FollowCams Cams
	{
		get { return cams; }
	}

	public CamPivot.Flavour StoredCamFlavour
	{
		get;
		set;
	}

	public UIMechanism CrtUIMechanism
	{
		get;
		protected set;
	}

	public AimController InAimMode
	{
		// Null whenever no aim-controls module was found in OneTimeInit.
		get { return moduleAimCtrls != null ? moduleAimCtrls.AimCtrl : null; }
	}


	//
	// Methods
	//

	 // Used to disable not needed buttons; messages still can be receieved, depending on panel's implementation
	public static float DisabledAlpha = 0.6f;


	/// <summary>
	/// Must run before any linking. Modules are initialised in array order, and if two modules
	/// share a type the later one is the one cached.
	/// </summary>
	public virtual void OneTimeInit()
	{
		Useful.UseGamePanel = this;
		cams = Useful.UseFollowCams;

		foreach (ModuleGameUI module in Modules)
		{
			module.OneTimeInit(this);
			if (module is ModuleAircraftCommonUI)
			{
				moduleAircraftCommon = module as ModuleAircraftCommonUI;
			}
			else if (module is ModuleAimCtrlsUI)
			{
				moduleAimCtrls = module as ModuleAimCtrlsUI;
			 }
			else if (module is ModulePersonUI)
			{
				modulePerson = module as ModulePersonUI;
			}
		}

		WarnDisplay.OneTimeInit();
		MarkDisplay.OneTimeInit();
		MsgDisplay.OneTimeInit();
	}


	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}


	public void EnableDisableGameUI(UIMode mode)
	{
		if (mode == UIMode.Play)
		{
			SubPanel.SetActive(true);
			EndContainer.SetActive(false);
		}
		else
		{
			SubPanel.SetActive(false);

			// Relies on enum order: EndSuccess and EndFailure show the end screen, while CutScene
			// falls past them and hides both the end screen and the sub panel.
			if (mode <= UIMode.EndFailure)
			{
				EndContainer.SetActive(true);
				FinishLabel.color = mode == UIMode.EndSuccess ? ColorSelected : ColorWarning;
			}
			else
			{
				EndContainer.SetActive(false);
			}
		}
	}


	public void EnableDisableAircraftUI(ControlStatusUI stateUI)
	{
		// Full enables every control block, and Cams, Info and MiscItems too. ExclusiveAI hides
		// the controls but keeps Cams and Info, hiding MiscItems. CargoCinematic hides the
		// controls, Cams and Info and keeps MiscItems. Any other state hides the controls and
		// shows all three.
		bool enable = stateUI == ControlStatusUI.Full;

		//FullJoyMode
		UIBlocks[(int)UIBlock.RollPitch].SetActive(enable);
		UIBlocks[(int)UIBlock.Yaw].SetActive(enable);
		UIBlocks[(int)UIBlock.Throttle].SetActive(enable);
		// Brakes are inserted in input to be regularly de/activated

		//AutoJoyMode
		UIBlocks[(int)UIBlock.Brakes].SetActive(enable);
		UIBlocks[(int)UIBlock.AutoBrakes].SetActive(enable);
		UIBlocks[(int)UIBlock.Reverse].SetActive(enable);
		UIBlocks[(int)UIBlock.LandingGear].SetActive(enable);
		UIBlocks[(int)UIBlock.Flaps].SetActive(enable);

		UIBlocks[(int)UIBlock.AuxBrakes].SetActive(enable);
		UIBlocks[(int)UIBlock.MultiDrawer].SetActive(enable);

		if (stateUI == ControlStatusUI.ExclusiveAI)
		{
			UIBlocks[(int)UIBlock.Cams].SetActive(true);
			UIBlocks[(int)UIBlock.Info].SetActive(true);
			UIBlocks[(int)UIBlock.MiscItems].SetActive(false);
		}
		else if (stateUI == ControlStatusUI.CargoCinematic)
		{
			UIBlocks[(int)UIBlock.Cams].SetActive(false);
			UIBlocks[(int)UIBlock.Info].SetActive(false);
			UIBlocks[(int)UIBlock.MiscItems].SetActive(true);
		}
		else
		{
			UIBlocks[(int)UIBlock.Cams].SetActive(true);
			UIBlocks[(int)UIBlock.Info].SetActive(true);
			UIBlocks[(int)UIBlock.MiscItems].SetActive(true);
		}
	}

	
	public void EnableDisableGameplay(bool enable, bool inMainMenu = false, bool adjustCamera = true)
	{
		 // Might not be ready at the first call to this method
		if (mission != null)
		{
			Controllable crtControllable = mission.CrtControllable;
			if (crtControllable != null)
			{
				if (enable)
				{
					// Example: disabling saves Active and sets NoUserInput (or Paused in the main
					// menu); enabling restores Active. A saved Paused is replaced by Active, so
					// enabling never leaves the controllable paused.
					crtControllable.State = inputPrevState != ControlStatus.Paused ? inputPrevState : ControlStatus.Active;
				}
				else
				{
					inputPrevState = crtControllable.State;
					crtControllable.State = inMainMenu ? ControlStatus.Paused : ControlStatus.NoUserInput;
				}
			}

			foreach (ModuleGameUI module in Modules)
			{
				module.EnableDisableInput(enable, inMainMenu);
			}
		}

		if (adjustCamera)
		{
			// The pivot is swapped only in the main menu or when the current pivot is neither
			// special nor interior. Disabling picks the floating forward pivot and auto-rotates
			// around the target; enabling returns to StoredCamFlavour.
			if (inMainMenu || (!cams.IsCrtPivotSpecial && cams.CrtCamGategory != CamPivot.Category.Interior))
			{
				if (inMainMenu)
				{
					cams.ResetOutsideFOVParam();
				}
				cams.SelectCamPivot(enable ? StoredCamFlavour : CamPivot.Flavour.Forward_Floating, inMainMenu);				

				if (!enable)
				{
					cams.AutoRotateAroundTarget = true;
				}
			}

			// Runs even when the pivot was left unchanged, so auto-rotation always stops on enable
			// and the label is always refreshed.
			if (enable)
			{
				cams.AutoRotateAroundTarget = false;
				CamLabel.text = cams.CrtCamString;
			}
		}
	}

	// If null, unlinks the panel from any mission
	public void LinkToMission(Mission mission)
	{
		if (mission != null)
		{
			this.mission = mission;

			// Index -1 keeps the current controllable. Modes are initiated only on a true result,
			// which menu and viewer missions never return.
			if (LinkToControllable(-1))
			{
				InitiateModesOnLinkToMission();
			}
		}
		else
		{
			this.mission = null;
			// Makes the next EnableDisableGameplay(true) fall back to Active.
			inputPrevState = ControlStatus.Paused;

			WarnDisplay.LinkToWarningsSource(null, true);
			MarkDisplay.RemoveAllMarkers();
			MsgDisplay.Clear();

			foreach (ModuleGameUI module in Modules)
			{
				module.LinkTo(null, true);
			}
		}
	}

	
	protected virtual void InitiateModesOnLinkToMission()
	{
		foreach (ModuleGameUI module in Modules)
		{
			module.AfterLinkToMission();
		}
	}

	
	// Preprogrammed cams might override the chain
	public bool LinkToControllable(int idxControllable, Type mechanismType = null)
	{
		// Starts from None, so after a relink CrtUIMechanism holds only what SetCurrentUIMechanism
		// raises it to from here on.
		CrtUIMechanism = UIMechanism.None;
		MonoBehaviour mode = null;

		Controllable crtControllable = mission.CrtControllable;
		if (idxControllable >= 0)
		{
			// The previous controllable loses user input unless it is under external input.
			if (crtControllable != null && crtControllable.State != ControlStatus.ExternalInput)
			{
				crtControllable.State = ControlStatus.NoUserInput;
			}

			crtControllable = mission.Controllables[idxControllable];
			if (mechanismType == null)
			{
				crtControllable.State = ControlStatus.Active;
				// If reading State back still gives ExternalInput after setting Active, the UI
				// status is switched to ExclusiveAI.
				if (crtControllable.State == ControlStatus.ExternalInput)
				{
					crtControllable.StateUI = ControlStatusUI.ExclusiveAI;
				}
			}
			else
			{
				crtControllable.State = ControlStatus.ExternalInput;
			}
			mission.CrtControllable = crtControllable;
		}
		// Update the panning surface to the current cam system anyway
		PaningArea.Receiver.ReceiverObject = cams.gameObject;


		if (crtControllable != null)
		{
			// Menu and viewer missions only get their camera views reset. The panel then drops its
			// mission and returns false, so the modules are not relinked.
			if (mission.TypeOfMission == Mission.TypeGameplay.Menu ||
				mission.TypeOfMission == Mission.TypeGameplay.Viewer)
			{
				ResetCamViews(crtControllable);
				mission = null;
				return false;
			}

			// Also search and activate the special mode (if any)
			if (mechanismType == null)
			{
				mode = crtControllable.PhysSystem;
			}
			else
			{
				// Null when the controllable has no component of that type; the modules then
				// receive a null mode.
				mode = (MonoBehaviour)crtControllable.GetComponent(mechanismType);
			}
		}

		// Finally, inform the modules (modes) about the last machinations
		foreach (ModuleGameUI module in Modules)
		{
			module.LinkTo(mode, false);
		}

		// A module may have changed the view (aiming sets its own)
		CamLabel.text = cams.CrtCamString;
		ResetOnLinkOrCamChanged();
		return true;
	}


	// Idempotent
	public void SetCurrentUIMechanism(UIMechanism uiMechanism, bool useSpecialCamViews)
	{
		// Example: from AircraftAimWeapons, a call with AircraftPilot changes nothing, while a
		// call with VehicleDrive raises the value to VehicleDrive.
		if (uiMechanism > CrtUIMechanism)
		{
			CrtUIMechanism = uiMechanism;
		}

		// Without special views, the camera goes back to the current controllable's own views and
		// the stored flavour.
		if (!useSpecialCamViews)
		{
			ResetCamViews(mission.CrtControllable);
		}
	}

	
	/// <summary>
	/// Returns the first module in array order that is a T, or null.
	/// </summary>
	public T GetModule<T>() where T : ModuleGameUI
	{
		foreach (ModuleGameUI module in Modules)
		{
			if (module is T)
			{
				return module as T;
			}
		}

		return null;
	}


	public void SetInteraction(PersonInteraction interaction, float sliderVal, params string[] labelsAndFunctions)
	{
		if (modulePerson != null)
		{
			modulePerson.SetInteraction(interaction, sliderVal, labelsAndFunctions);
		}
	}


	public int GetCrtInteractionItemId(out float dist)
	{
		if (modulePerson != null)
		{
			dist = modulePerson.CrtInteractItemDist;
			return modulePerson.CrtInteractItemUniqueId;
		}

		// Both values are -1 when no person module exists.
		dist = -1;
		return -1;
	}


	public T FindControllablePhysSystem<T>() where T : MonoBehaviour
	{
		int idxCtrlAble = mission.Controllables.FindByPredicate((Controllable c) =>
			{
				return c.PhysSystem is T; 
			}
		);
		// A negative index from the search means no controllable has a physics system of type T,
		// so the result is null.
		return idxCtrlAble < 0 ? null : (mission.Controllables[idxCtrlAble].PhysSystem as T);
	}

	
	// If FLAVOUR == INVALID, USE LAST CAM
	public void ChangeModeByPhysSystem(MonoBehaviour physSystem, CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		AircraftPhysics aircraft = physSystem as AircraftPhysics;
		// Only aircraft update the stored camera flavour; other systems keep the last camera.
		if (camFlavour != CamPivot.Flavour.Invalid && aircraft != null)
		{
			StoredCamFlavour = camFlavour;
		}

		Type mechanismType = null;
		// The search starts from the end, so if the same system appears twice the higher index is
		// used.
		for (int ctrlIdx = mission.Controllables.Count - 1; ctrlIdx >= 0; ctrlIdx--)
		{
			if (mission.Controllables[ctrlIdx].PhysSystem == physSystem)
			{
				if (aircraft != null)
				{
					AircraftAIInput aaii = aircraft.GetComponent<AircraftAIInput>();
					// An aircraft on autopilot is linked with the AI input as its mechanism, which
					// makes LinkToControllable set it to ExternalInput.
					if (aaii != null && aaii.AutoPilotMode)
					{
						mechanismType = typeof(AircraftAIInput);
					}
				}

				ExecuteChangeModeByPhysSystem(ctrlIdx, mechanismType);
				break;
			}
		}
	}


	protected virtual void ExecuteChangeModeByPhysSystem(int controllableIdx, Type mechanismType)
	{
		LinkToControllable(controllableIdx, mechanismType);
	}


	// Update ALL modules
	protected virtual void Update()
	{
		if (mission == null)
		{
			return;
		}

		// Assumes a linked mission always has a current controllable with a physics system.
		if (mission.CrtControllable.PhysSystem.IsFullyDestroyed)
		{
			mission.MissionsMng.OnMissionOver(false);
		}

		if (!Useful.UseTouchControls && Input.GetButtonDown("Camera"))
		{
			OnNextCamera();
		}

		foreach (ModuleGameUI module in Modules)
		{
			module.UpdateUI();
		}

		UpdateFPS();

		// Debug only
		if (TestingWithKeysInput)
		{
			if (Input.GetButtonDown("Utilitary"))
			{
				OnTestAI();
			}

			if (Input.GetKeyDown(KeyCode.Y))
			{
				// Toggles the game between paused and normal speed; any scale other than 1 is set
				// back to 1.
				Time.timeScale = (Time.timeScale == 1) ? 0 : 1;
			}
		}
	}

	
	protected void UpdateFPS()
	{
		float dt = Useful.RealDT;

		frameCount++;
		timePile += dt;

		if (timePile > updateRateInv)
		{
			// Example: 16 frames of 1/60 s give timePile ≈ 0.267 > 0.25, so fps = 16 / 0.267 = 60
			// and the ≈ 0.017 remainder carries into the next window.
			fps = frameCount / timePile;
			timePile %= updateRateInv;
			frameCount = 0;
		}

		FPSLabel.text = String.Format("{0:F0} FPS", fps);
	}


	public void ResetCamViews(Controllable crtControllable = null, CamPivot.Flavour specialFlavour = CamPivot.Flavour.Invalid, CamPivot.Category specialCateg = CamPivot.Category.Undefined)
	{
		if (crtControllable == null)
		{
			// Falls back to the mission's current controllable. Views are reset only if it has
			// CamViews, but the label is refreshed either way.
			crtControllable = mission.CrtControllable;
		}
		CamViews camViews = crtControllable.GetComponent<CamViews>();
		if (camViews != null)
		{
			if (specialFlavour == CamPivot.Flavour.Invalid)
			{
				cams.ResetCamViews(camViews, StoredCamFlavour);
			}
			else
			{
				cams.ResetCamViews(camViews, specialFlavour, specialCateg);
			}
		}

		CamLabel.text = cams.CrtCamString;
	}


	public void ChangeCamera(CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		if (camFlavour == CamPivot.Flavour.Invalid)
		{
			// Invalid cycles to the next pivot, and the flavour returned by that cycle is the one
			// considered for storing.
			camFlavour = cams.SelectNextCamPivot(false);
		}
		else
		{
			cams.SelectCamPivot(camFlavour, false);
		}

		// When exiting one of these pivots, restore the flavour before these pivots [input toggle, jump onto body]
		if (!cams.IsCrtPivotSpecial)
		{
			StoredCamFlavour = camFlavour;
		}

		CamLabel.text = cams.CrtCamString;

		ResetOnLinkOrCamChanged();
	}

	
	public void OnNextCamera()
	{
		ChangeCamera();
		Useful.PlayClickButtonSound();
	}
	

	protected void ResetOnLinkOrCamChanged()
	{
		if (moduleAircraftCommon != null)
		{
			moduleAircraftCommon.ResetOnLinkOrCamChanged();
		}
	}


	public void ToggleDrawer(UITweener drawer)
	{
		// Toggle
		foreach (Transform child in drawer.transform)
		{
			child.gameObject.SetActive(true);
		}
		drawer.Toggle();
	}

	
	private void OnDrawerTweenComplete(UITweener drawer)
	{
		if (drawer.tweenFactor <= 0.0f)
		{
			// Extended->retracted; hide
			foreach (Transform child in drawer.transform)
			{
				if (!child.GetComponent<UIButton>())
				{
					child.gameObject.SetActive(false);
				}
			}
		}
	}


	public void SwitchToInPerson(PersonPhysics personPhys = null)
	{
		Useful.UseUIManager.FadeOut(false);

		if (personPhys == null)
		{
			personPhys = FindControllablePhysSystem<PersonPhysics>();
		}
		if (personPhys != null)
		{
			StartCoroutine(ExecuteSwitchToInPerson(personPhys));
		}
	}


	private IEnumerator ExecuteSwitchToInPerson(PersonPhysics personPhys)
	{
		// Waits one frame after starting the fade before switching the controllable.
		yield return 0;

		ChangeModeByPhysSystem(personPhys);
		Useful.PlayClickButtonSound();
	}


	//
	// Callbacks
	//

	private void OnTestAI()
	{
		// Toggles mission object 0 between external (AI) input and normal user control.
		AircraftUserInput userInput = mission.GetComponentOfMissionObject<AircraftUserInput>(0);
		if (userInput != null)
		{
			if (userInput.State != ControlStatus.ExternalInput)
			{
				userInput.State = ControlStatus.ExternalInput;
				// The AI takes its route (a take-off) when the aircraft stands on the route's first segment.
				AircraftAIInput ai = userInput.GetComponent<AircraftAIInput>();
				Path path = ai.Route.Count > 0 ? Useful.UsePathsManager.FindPath(ai.Route[0].PathId) : null;
				if (path != null && path.FirstPoint.SegmentsOut[0].FindPointProjection(ai.PathPivot.position).IsInside)
					ai.ResetRouteAndPath();
			}
			else
			{
				userInput.State = ControlStatus.Active;
			}
		}
	}
}
