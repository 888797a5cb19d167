/*
 * Drives the on-screen aircraft control panel: roll/pitch, yaw and throttle joysticks, plus gear,
 * brake, reverser and flap buttons. LinkTo binds the panel to an AircraftPhysics, points the
 * buttons and the current throttle joystick at that aircraft's GameObject, and picks the throttle
 * joystick by engine count. LinkTo must run before UpdateUI, which does nothing until an aircraft
 * is linked. UpdateUI then copies aircraft state on each call into labels, lights and joystick
 * thumbs. EnableDisableInput chooses tilt or joystick handling for roll and pitch, and the
 * joystickHiddenTiltOnly flag is shared with the hide/show toggle handlers.
 */
using UnityEngine;

public class ModuleAircraftCtrlsUI : ModuleGameUI
{
    [Space(5)]
    public AxJoystick RollPitchJoystick;
    public UIWidget RollPitchStick;		// Flight mode
    public UIWidget RollPitchYoke;		// Gunship mode
    public UILabel RollPitchLabel;
    public GameObject HideShowRollPitchObj;
    public UILabel HideShowRollPitchLabel;

    [Space(5)]
    public AxJoystick YawJoystick;

    [Space(5)]
    public AxJoystick[] ThrottleJoysticks;
    public UILabel ThrottleLabel;

    [Space(5)]
    public UIButtonMessage GearButton;
    public TweenPosition GearLever;
    public UISprite GearDownSprite;
    public UISprite GearUnlockSprite;

    [Space(5)]
    public UIButtonMessage BrakesButton;
    public UIButtonMessage AuxBrakesButton;

    public UIButtonMessage AutoBrakesButton;
    public UILabel AutoBrakesLight;

    [Space(5)]
    public UIButtonMessage ReversersButton;
    public UISprite ReversersLight;

    [Space(5)]
    public UIButtonMessage FlapsDecreaseButton;
    public UIButtonMessage FlapsIncreaseButton;
    public UIButton FlapsDecreaseProps;						// Hack: we could add a script to UIButtons in Mobile_Control scene but coulnd't add scripts to UIButtons in MainScreen scene
    public UIButton FlapsIncreaseProps;
    public UILabel FlapsDecreaseLabel;
    public UILabel FlapsIncreaseLabel;
    public UILabel FlapsLabel;

    protected AircraftPhysics aircraft;
    protected AircraftUserInput userInput;

    /// <summary>
    /// Set by LinkTo to the entry for the linked aircraft and null while unlinked; UpdateUI drives
    /// one thumb per engine on it.
    /// </summary>
    protected AxJoystick crtThrottleJoystick;
    /// <summary>
    /// Flipped by OnHideShowJoystick and read by HideShowJoystick whenever the joystick is not
    /// forced visible.
    /// </summary>
    protected bool joystickHiddenTiltOnly = false;

    private static readonly string FlapsAutoString = "AUTO\nFLAPS";
    private static readonly string FlapsManualString = "MANUAL\nFLAPS";
    private static readonly string FlapsFullString = "FLAPS\nFULL";
    /// <summary>
    /// Six entries cover flap indices 0 to 5; UpdateUI reads the entry one below and one above the
    /// current index, so it stays in range only while IdxFlapsFull is at most 5.
    /// </summary>
    private static readonly string[] FlapsStrings =
    {
        "FLAPS\nZERO",
        "FLAPS\n1",
        "FLAPS\n2",
        "FLAPS\n3",
        "FLAPS\n4",
        "FLAPS\n5"
    };

    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);

        // With neither touch controls nor the mobile overlay, the joysticks only display the
        // aircraft's input, so they are dimmed and the mode label is cleared.
        if ((Useful.UseTouchControls == false) && (gamePanel.ShowMobileControls == false))
        {
            RollPitchLabel.text = string.Empty;
            RollPitchJoystick.SetAlpha(PanelGame.DisabledAlpha);
            YawJoystick.SetAlpha(PanelGame.DisabledAlpha);
            
            foreach (AxJoystick j in ThrottleJoysticks)
                if (j != null)
                    j.SetAlpha(PanelGame.DisabledAlpha);
        }
    }

    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        // Only enabling outside the main menu reconfigures anything; disabling leaves the current
        // setup as it is.
        if (enable && (inMainMenu == false))
        {
            bool showRollPitchJoystick = true;

            // Each of the four roll/pitch tilt combinations sets the label, the alpha and the
            // joystick's axis lock flags; only the both-tilt case dims the joystick and drops the
            // forced show.
            if (Useful.UseTouchControls)
            {
                if (Useful.RollInputType == Useful.MobileControlMethod.Tilt)
                {
                    if (Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
                    {
                        RollPitchLabel.text = "TILT ON  |  JOYSTICK OFF";								// Both Tilt
                        RollPitchJoystick.SetAlpha(PanelGame.DisabledAlpha);
                        RollPitchJoystick.SetAxis(true, true);
                        showRollPitchJoystick = false;
                    }
                    else
                    {
                        RollPitchLabel.text = "ROLL TILT  |  PITCH JOYSTICK";							// Roll Tilt
                        RollPitchJoystick.SetAlpha(1.0f);
                        RollPitchJoystick.SetAxis(xLocked: false, yLocked: true);
                    }
                }
                else
                {
                    if (Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
                    {
                        RollPitchLabel.text = "PITCH TILT  |  ROLL JOYSTICK";							// Pitch Tilt
                        RollPitchJoystick.SetAxis(xLocked: true, yLocked: false);
                    }
                    else
                    {
                        RollPitchLabel.text = "TILT OFF  |  JOYSTICK ON";								// Both Joystick
                        RollPitchJoystick.SetAxis(xLocked: true, yLocked: true);
                    }

                    RollPitchJoystick.SetAlpha(1.0f);
                }
            }
            else if (gamePanel.ShowMobileControls)
            {
                RollPitchLabel.text = "ROLL TILT  |  PITCH JOYSTICK";
                RollPitchJoystick.SetAlpha(1.0f);
                RollPitchJoystick.SetAxis(xLocked: false, yLocked: true);
                showRollPitchJoystick = false;
            }
            
            // True shows the joystick and hides the toggle button; false lets
            // joystickHiddenTiltOnly decide and shows the toggle.
            HideShowJoystick(mustShow: showRollPitchJoystick);
        }
    }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        GameObject mechanismObj = null;
        // A null mechanism, or any mechanism that is not an AircraftPhysics, leaves the panel
        // unlinked.
        aircraft = (mechanism) ? (mechanism as AircraftPhysics) : null;
        
        if (aircraft != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot, false);
            mechanismObj = mechanism.gameObject;

            foreach (GameObject container in UIContainers)
                container.SetActive(true);

            if (GearLever != null)
            {
                // Registers this panel's OnGear as the receiver for the aircraft's gear events, so
                // the lever animates when the gear changes.
                Useful.FindAndSetReceiver(aircraft.GearEventReceivers, "_Reserved_PanelGame_", base.gameObject, "OnGear");
                
                // Starts the lever at 0 when the gear is down and at 1 when it is up.
                GearLever.Reset(aircraft.GearDown ? 0 : 1);
            }

            Cockpit cockpit = aircraft.GetComponent<Cockpit>();
            // An aircraft without a Cockpit defaults to the stick.
            Cockpit.RollPitchHandle rollPitchHandleType = (cockpit != null) ? cockpit.RollPitchHandleType : Cockpit.RollPitchHandle.Stick;

            RollPitchJoystick.ResetThumbPos();
            if (rollPitchHandleType == Cockpit.RollPitchHandle.Stick)
            {
                RollPitchStick.enabled = true;
                RollPitchYoke.enabled = false;
            }
            else
            {
                RollPitchStick.enabled = false;
                RollPitchYoke.enabled = true;
            }

            YawJoystick.ResetThumbPos();

            // Requires at least one engine, no more engines than ThrottleJoysticks entries, and a
            // non-null entry at that index.
            crtThrottleJoystick = ThrottleJoysticks[aircraft.Engines.Length - 1];

            crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, aircraft.Throttle, false);

            // The current controllable is assumed to be an AircraftUserInput; each named auxiliary
            // command is tied to the OnClick of the matching button.
            userInput = gamePanel.Mission.CrtControllable as AircraftUserInput;
            userInput.LinkAuxCommandToButton("AutoBrakes", AutoBrakesButton.gameObject, "OnClick");
            userInput.LinkAuxCommandToButton("Gear", GearButton.gameObject, "OnClick");
            userInput.LinkAuxCommandToButton("Reversers", ReversersButton.gameObject, "OnClick");
        }
        else
        {
            // Clearing the throttle joystick makes the loop below hide every throttle joystick and
            // drop its receiver.
            crtThrottleJoystick = null;
            userInput = null;

            foreach (GameObject container in UIContainers)
                container.SetActive(false);
        }

        // Joystick events reach the aircraft only under touch controls; otherwise the receivers
        // keep whatever they had before.
        if (Useful.UseTouchControls)
        {
            RollPitchJoystick.eventReceiver = mechanismObj;
            YawJoystick.eventReceiver = mechanismObj;
        }

        foreach (AxJoystick joystick in ThrottleJoysticks)
            if (joystick != null)
            {
                // Only the current throttle joystick's parent stays active and receives events.
                joystick.transform.parent.gameObject.SetActive((joystick == crtThrottleJoystick));
                joystick.eventReceiver = (joystick == crtThrottleJoystick) ? mechanismObj : null;
            }

        // Targets are assigned even when null, so an unlinked panel sends button clicks nowhere.
        BrakesButton.target = mechanismObj;
        AuxBrakesButton.target = mechanismObj;

        AutoBrakesButton.target = mechanismObj;

        GearButton.target = mechanismObj;

        ReversersButton.target = mechanismObj;

        FlapsDecreaseButton.target = mechanismObj;
        FlapsIncreaseButton.target = mechanismObj;
    }

    public override void UpdateUI()
    {
        // There is nothing to show until LinkTo links an aircraft; once it has, userInput is
        // expected to be set as well.
        if (aircraft == null)
            return;

        // While the AI has exclusive control, the whole panel is left unchanged.
        if (userInput.StateUI != ControlStatusUI.ExclusiveAI)
        {
			// Throttle name and indicator lights

            int countEnginesActive = 0;

            for (int i = aircraft.Engines.Length - 1; i >= 0; i--)
            {
                AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];

                // An engine counts as active when its malfunction value is not negative, it is
                // turning and it is past its start-up phase; each engine lights its own thumb on
                // the throttle joystick.
                bool engineActive = ((aircraft.GetMalfunction(Damageable.DamageType.Engine1, i) >= 0.0f) && (engine.RPM > 0.0f) && engine.IsStarting(aircraft.EngineIdleRPM) == false);
                crtThrottleJoystick.drivenThumbs[i].Active = engineActive;

                if (engineActive)
                    countEnginesActive++;
            }

            // A throttle of 0.754 shows as "75%"; with reversers on, the label reads Reverse and
            // the light flickers.
            if (countEnginesActive > 0)
            {
                if (aircraft.Reversers == false)
                {
                    ThrottleLabel.text = string.Format("{0:F0}%", aircraft.Throttle * 100.0f);
                    ReversersLight.enabled = false;
                }
                else
                {
                    ThrottleLabel.text = "Reverse";
                    ReversersLight.enabled = Useful.FlickerOn;
                }
            }
            else
            {
                // With no engine active, the throttle reads as dashes and the reverser light
                // flickers only if reversers are engaged.
                ThrottleLabel.text = "- - - -";
                ReversersLight.enabled = aircraft.Reversers && Useful.FlickerOn;
            }

            // A gear animation state of 1 lights the down sprite, any negative state lights the
            // unlock sprite, and 0 lights neither.
            int crtGearAnim = aircraft.GearStateByAnimation;
            GearDownSprite.enabled = (crtGearAnim == 1);
            GearUnlockSprite.enabled = (crtGearAnim < 0);

            AircraftPhysics.ModeAutoBrakes crtAutoBrakesMode = aircraft.AutoBrakesMode;
            if (crtAutoBrakesMode == AircraftPhysics.ModeAutoBrakes.None)
                AutoBrakesLight.enabled = false;
            else
            {
                // Shows the mode's enum name, blinking between full alpha and 0.3.
                AutoBrakesLight.enabled = true;
                AutoBrakesLight.text = crtAutoBrakesMode.ToString();
                AutoBrakesLight.alpha = Useful.FlickerOn ? 1.0f : 0.3f;
            }

			// Flaps

			int crtFlaps = aircraft.FlapsIndex;
			// For flap index 2 with full at 4, this reads "2 / 4".
			FlapsLabel.text = string.Format("{0} / {1}", crtFlaps, aircraft.IdxFlapsFull);

			bool canDecrease, canIncrease;
			// Under auto flaps the decrease button is disabled and the increase button offers
			// manual flaps.
			if (aircraft.AutoFlaps)
			{
				FlapsDecreaseLabel.text = FlapsAutoString;
				canDecrease = false;

				FlapsIncreaseLabel.text = FlapsManualString;
				canIncrease = true;
			}
			else
			{
				// The labels name the setting one step below and one step above the current index:
				// at 2 they read FLAPS 1 and FLAPS 3, at 0 the decrease label reads AUTO, and at
				// full the increase label reads FULL and is disabled.
				FlapsDecreaseLabel.text = (crtFlaps == 0) ? FlapsAutoString : FlapsStrings[crtFlaps - 1];
                canDecrease = true;

				if (crtFlaps < aircraft.IdxFlapsFull)
				{
					FlapsIncreaseLabel.text = FlapsStrings[crtFlaps + 1];
					canIncrease = true;
				}
				else
				{
					FlapsIncreaseLabel.text = FlapsFullString;
					canIncrease = false;
				}
			}

			// Button state and label colour are written only when the enabled state changes;
			// disabled labels take ColorSelected.
			if (FlapsDecreaseProps.isEnabled != canDecrease)
			{
				FlapsDecreaseProps.isEnabled = canDecrease;
				FlapsDecreaseLabel.color = canDecrease ? gamePanel.ColorNormal : gamePanel.ColorSelected;
			}

			if (FlapsIncreaseProps.isEnabled != canIncrease)
			{
				FlapsIncreaseProps.isEnabled = canIncrease;
				FlapsIncreaseLabel.color = canIncrease ? gamePanel.ColorNormal : gamePanel.ColorSelected;
			}

            // Roll / Pitch / Yaw / Throttle idents

            if (Useful.UseTouchControls == false || userInput.State != ControlStatus.Active)
            {
                // Without touch controls, or while touch input is not active, every thumb simply
                // mirrors the aircraft's current inputs.
                RollPitchJoystick.CalculateAndSetThumbPos(aircraft.RollInputRaw, aircraft.PitchInputRaw, false);
                YawJoystick.CalculateAndSetThumbPos(aircraft.YawInput, 0.0f, false);
                crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, aircraft.Throttle, false);
            }
            else
            {
                // With touch input active, the roll/pitch thumb is written here only when both
                // axes are tilt-driven, because otherwise the player's finger places it.
                if (Useful.RollInputType == Useful.MobileControlMethod.Tilt && Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
                    RollPitchJoystick.CalculateAndSetThumbPos(aircraft.RollInputRaw, aircraft.PitchInputRaw, false);

                if (aircraft.YawInputRaw == 0.0f)
                    YawJoystick.CalculateAndSetThumbPos(aircraft.YawInput, 0.0f, false);	// Hack to prevent centering yaw joystick after mouse and keyboard release

                if (countEnginesActive == 0)
                    crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, 0.0f, true);			// Hack to prevent centering throttle joystick in "Tilt Only" controls after parked aircraft
                else if (aircraft.ThrottleInput == 0.0f)
                    crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, 0.0f, false);			// Hack to prevent centering throttle joystick after mouse and keyboard release
            }
			
			// Yoke

            Useful.ChangeTransformLocalEulers(RollPitchStick.transform, Useful.ElemName.Z, -aircraft.RollInputRaw * 30.0f);
            // Per full roll input the stick leans 30 degrees and the yoke 60, opposite in sign; a
            // roll of 0.5 turns the stick to -15 and the yoke to -30.
            Useful.ChangeTransformLocalEulers(RollPitchYoke.transform, Useful.ElemName.Z, -aircraft.RollInputRaw * 60.0f);
        }
    }

    private void OnHideShowJoystick()
    {
        // Flips the shared flag, then reapplies it without forcing the joystick visible.
        joystickHiddenTiltOnly = !joystickHiddenTiltOnly;

        HideShowJoystick(mustShow: false);
        Useful.PlayClickButtonSound();
    }

    private void HideShowJoystick(bool mustShow = false)
    {
        if (mustShow)
        {
            HideShowRollPitchObj.SetActive(true);
            HideShowRollPitchLabel.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            HideShowRollPitchObj.SetActive(!joystickHiddenTiltOnly);
            HideShowRollPitchLabel.transform.parent.gameObject.SetActive(true);
            HideShowRollPitchLabel.text = joystickHiddenTiltOnly ? "SHOW\nJOYSTICK" : "HIDE\nJOYSTICK";
        }
    }

    private void OnGear()
    {
        // Reached through the gear event receiver registered in LinkTo; Play gets true only when
        // the gear animation state is exactly -1.
        if (aircraft != null)
            GearLever.Play(aircraft.GearStateByAnimation == -1);
    }
}
