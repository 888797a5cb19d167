/*
 * Drives the aircraft autopilot panel. Drag gestures and button clicks become speed, altitude and
 * heading targets on the linked AircraftAIInput, and the labels and lights show which targets are
 * being held. Drag handlers turn accumulated drag into whole increments, update the targets at
 * once, and arm refreshParametricPathTimer. UpdateUI counts that timer down each frame and asks
 * the AI to rebuild or adjust its path once input has paused. LinkTo must run before any handler
 * or UpdateUI, since they read aircraftAI and aircraftPhys, and nothing is accepted while the
 * aircraft is not airborne.
 */
using UnityEngine;

public class ModuleAutoPilotUI : ModuleGameUI
{
    /// <summary>
    /// These values split refreshParametricPathTimer into bands: a heading change arms 0.8, a speed
    /// change 1000.8 and an altitude change 2000.8, and UpdateUI acts once the timer has fallen 0.8
    /// s into its band, so each refresh waits for 0.8 s without further drags.
    /// </summary>
    const float RefreshParametricPathTime = 0.8f;
    const float RefreshPathSpeedTime = 1000f;
    const float RefreshPathAltitudeTime = 2000f;

    /// <summary>
    /// Step sizes are in display units: the first applies when Useful.UnitsMeasureStandard is
    /// Metric, the other for any other standard.
    /// </summary>
    public float SpeedIncrementKMH = 10f;
    public float SpeedIncrementOther = 5f;
    public float SpeedDragDelta = 0.01f;
    [Space(5)]
    public UILabel SpeedValLabel;
    public UILabel SpeedUnitLabel;
    public UISprite SpeedLightOn;

    public float AltIncrementM = 100f;
    public float AltIncrementFT = 300f;
    public float AltDragDelta = 0.01f;
    /// <summary>
    /// Lower bound in internal units; RefreshAltitude multiplies it by the altitude conversion
    /// factor before clamping display values.
    /// </summary>
    public float MinAltitudeAllowed = 100f;
    [Space(5)]
    public UILabel AltValLabel;
    public UILabel AltUnitLabel;
    public UISprite AltLightOn;

    public float HeadingIncrement = 5f;
    public float HeadingDragDelta = 0.005f;
    [Space(5)]
    public UILabel HeadingNumericLabel;
    public UILabel HeadingCardinalLabel;
    public UISprite HeadingLightOn;

    [Space(5)]
    public UISprite LoiterLightOn;
    public UIButton SetRouteButton;
    public UIButton FollowRouteButton;
    public UISprite FollowRouteLightOn;
    public UISprite LandNearLightOn;

    [Space(5)]
    public Color ActiveColor;
    public Color InactiveColor;

    // private
    AircraftAIInput aircraftAI;
    AircraftPhysics aircraftPhys;
    /// <summary>
    /// True only while the aircraft is airborne; every control handler except OnAPSetRoute checks
    /// it before changing targets.
    /// </summary>
    bool apUsable;
    /// <summary>
    /// Per-control drag accumulators holding the part of a drag that has not yet made a whole
    /// increment.
    /// </summary>
    float speedCrtDragDelta;
    float altCrtDragDelta;
    float headingCrtDragDelta;
    /// <summary>
    /// Unrounded speed and altitude targets in internal units; drags add to these rather than to
    /// the truncated values shown, so several small drags still add up.
    /// </summary>
    float speedFloating;
    float altFloating;
    float refreshParametricPathTimer;

    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        // When gameplay input is enabled, re-derives both labels and floating values from the AI's
        // current targets, snapped to the current unit increments.
        if(enable && (!inMainMenu) && (aircraftAI != null))
        {
            RefreshSpeed(0, aircraftAI.APSpeed);
            RefreshAltitude(0, aircraftAI.APAltitude, true);
        }
    }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
    {
        aircraftAI = (mechanism != null ? mechanism as AircraftAIInput : null);

        if(aircraftAI != null)
        {
            // need some setup
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot);
            foreach(GameObject go in UIContainers)
                go.SetActive(true);

            aircraftPhys = aircraftAI.Aircraft;
            // apUsable must be set before OnAPStabilize below, which only warns if the aircraft is
            // on the ground.
            apUsable = aircraftPhys.IsAirborne;

            // Entering autopilot holds the present flight state: a null sender makes OnAPStabilize
            // take the current forward speed and a projected altitude.
            if(aircraftAI.AutoPilotMode == false)
            {
                aircraftAI.AutoPilotMode = true;
                OnAPStabilize(null);
            }
        }
        else
        {
            // disable everything
            aircraftPhys = null;
            foreach(GameObject go in UIContainers)
                go.SetActive(false);
        }
    }

    public override void UpdateUI()
    {
        if(aircraftAI == null)
            return;

        if (aircraftPhys.IsAirborne)
        {
            apUsable = true;

            // Only a positive timer means a refresh is pending; the heading band ends at or below
            // zero and the other bands reset it to zero, so each refresh runs once.
            if (refreshParametricPathTimer > 0f)
            {
                refreshParametricPathTimer -= Time.deltaTime;

                // Heading band: SetParametricPath fires on the frame the timer reaches zero, e.g.
                // after 50 frames of 0.016 s when armed at 0.8.
                if (refreshParametricPathTimer <= RefreshParametricPathTime)
                {
                    if (refreshParametricPathTimer <= 0f)
                    {
                        aircraftAI.SetParametricPath();
                    }
                }
                else if (refreshParametricPathTimer <= (RefreshPathSpeedTime + RefreshParametricPathTime))
                {
                    if (refreshParametricPathTimer <= RefreshPathSpeedTime)
                    {
                        aircraftAI.RefreshPathSpeed();
                        refreshParametricPathTimer = 0f;
                    }
                }
                else if (refreshParametricPathTimer <= RefreshPathAltitudeTime)
                {
                    aircraftAI.RefreshPathAltitude();
                    refreshParametricPathTimer = 0f;
                }
            }

            // While heading hold is off, the heading target and labels follow the aircraft's own
            // heading, so a later heading drag starts from where the aircraft points.
            if (HeadingLightOn.enabled == false)
            {
                RefreshHeading(aircraftPhys.Heading);
            }

            // A landing path governs altitude, so the altitude light goes off as soon as one is
            // active.
            if ((aircraftAI.IsLandingPath) && (AltLightOn.enabled))
            {
                ShowAltitudeActiveStatus(false);
            }
        }
        else if (apUsable)
        {
            // Runs once on leaving the air: cancels any pending refresh and turns every indicator
            // off.
            apUsable = false;
            refreshParametricPathTimer = 0f;
            ShowActiveStatus(false, false, false);
        }
    }

    /// <summary>
    /// Sets each of the six indicators; the last three default to off.
    /// </summary>
    void ShowActiveStatus(bool speed, bool alt, bool heading, bool loiter = false, bool route = false, bool land = false)
    {
        ShowSpeedActiveStatus(speed);
        ShowAltitudeActiveStatus(alt);
        ShowHeadingActiveStatus(heading);
        ShowLoiterActiveStatus(loiter);
        ShowFollowRouteActiveStatus(route);
        ShowLandNearActiveStatus(land);
    }

    void ShowSpeedActiveStatus(bool active)
    {
        Color col = (active ? ActiveColor : InactiveColor);

        SpeedValLabel.color = col;
        SpeedUnitLabel.color = col;
        SpeedLightOn.enabled = active;
    }

    void ShowAltitudeActiveStatus(bool active)
    {
        Color col = (active ? ActiveColor : InactiveColor);

        AltValLabel.color = col;
        AltUnitLabel.color = col;
        AltLightOn.enabled = active;
    }

    void ShowHeadingActiveStatus(bool active)
    {
        Color col = (active ? ActiveColor : InactiveColor);

        HeadingNumericLabel.color = col;
        HeadingCardinalLabel.color = col;
        HeadingLightOn.enabled = active;
    }

    void ShowLoiterActiveStatus(bool active)
    {
        LoiterLightOn.enabled = active;
    }

    void ShowFollowRouteActiveStatus(bool active)
    {
        FollowRouteLightOn.enabled = active;
    }

    void ShowLandNearActiveStatus(bool active)
    {
        LandNearLightOn.enabled = active;
    }

    void RefreshSpeed(int numIncrements, float resetToSpeed = -1)
    {
        float speed;
        float factor = Useful.GetSpeedConversion();
        float increment = (Useful.UnitsMeasureStandard == Useful.UnitsStandard.Metric ? SpeedIncrementKMH : SpeedIncrementOther);

        // Drag case: adds numIncrements steps to speedFloating in display units, clamps between
        // full-lift and maximum speed, keeps the clamped value unrounded, and truncates only what
        // is shown and sent; e.g. 237 plus one step of 10 gives 247, shown and targeted as 240.
        if (resetToSpeed < 0f)
        {
            speed = Mathf.Clamp(speedFloating * factor + numIncrements * increment,
                                aircraftPhys.FullLiftSpeed * factor, aircraftPhys.MaxSpeed * factor);
            speedFloating = speed / factor;

            speed = (int)(speed / increment) * increment;
        }
        else
        {
            // A non-negative resetToSpeed is in internal units and replaces the floating value
            // with its truncated form.
            speed = Mathf.Clamp(resetToSpeed, aircraftPhys.FullLiftSpeed, aircraftPhys.MaxSpeed);
            speed = (int)(speed * factor / increment) * increment;

            speedFloating = speed / factor;
        }

        // The AI target is the truncated display value converted back to internal units, so it
        // matches the label.
        aircraftAI.APSpeed = speed / factor;

        SpeedValLabel.text = speed.ToString("F0");
        SpeedUnitLabel.text = Useful.GetSpeedUnitString(Useful.UnitsStandard.None);
    }

    /// <summary>
    /// Works in height above APOffsetAltitude, as altFloating does; the terrain offset is added
    /// back for the AI target.
    /// </summary>
    void RefreshAltitude(int numIncrements, float resetToAlt = -1, bool changeAIParam = true)
    {
        float alt;
        float factor = Useful.GetAltitudeConversion();
        float increment = (Useful.UnitsMeasureStandard == Useful.UnitsStandard.Metric ? AltIncrementM : AltIncrementFT);
        float terrain = aircraftAI.APOffsetAltitude;

        // Same scheme as RefreshSpeed, bounded by MinAltitudeAllowed and MaxAltitude, with drag
        // steps accumulating in altFloating.
        if (resetToAlt < 0f)
        {
            alt = Mathf.Clamp(altFloating * factor + numIncrements * increment, 
                              MinAltitudeAllowed * factor, aircraftPhys.MaxAltitude * factor);
            altFloating = alt / factor;

            alt = (int)(alt / increment) * increment;
        }
        else
        {
            alt = Mathf.Clamp(resetToAlt, MinAltitudeAllowed, aircraftPhys.MaxAltitude);
            alt = (int)(alt * factor / increment) * increment;

            altFloating = alt / factor;
        }

        // With changeAIParam false only the label and altFloating change; OnAPStabilize uses this
        // after setting APAltitude itself.
        if(changeAIParam)
            aircraftAI.APAltitude = alt / factor + terrain;

        AltValLabel.text = alt.ToString("F0");
        AltUnitLabel.text = Useful.GetAltitudeUnitString();
    }

    void RefreshHeading(float newHeading)
    {
        // APHeading keeps the exact value while the label is truncated to HeadingIncrement; e.g.
        // 47 with an increment of 5 shows 45.
        aircraftAI.APHeading = newHeading;

        HeadingNumericLabel.text = ((int)(newHeading / HeadingIncrement) * HeadingIncrement).ToString("F0");
        HeadingCardinalLabel.text = Useful.HeadingString(newHeading);
    }

    void OnAPSpeed(AxSimpleDrag.DragData dragData)
    {
        if (apUsable)
        {
            RefreshSpeed(
                Drag(dragData, SpeedDragDelta, ref speedCrtDragDelta, true),
                -1f);

            // Starts the delayed speed refresh band in UpdateUI; a pending altitude refresh is kept,
            // as its new path takes the new speed too.
            if (refreshParametricPathTimer <= RefreshPathSpeedTime + RefreshParametricPathTime)
                refreshParametricPathTimer = RefreshPathSpeedTime + RefreshParametricPathTime;
        }
        else
        {
            WarnNotUsable();
        }
    }

    void OnAPAltitude(AxSimpleDrag.DragData dragData)
    {
        if (apUsable)
        {
            RefreshAltitude(
                Drag(dragData, AltDragDelta, ref altCrtDragDelta, true),
                -1f,
                true);

            // Overrides any pending heading or speed refresh with the altitude band.
            refreshParametricPathTimer = RefreshPathAltitudeTime + RefreshParametricPathTime;

            // Indicators keep the current path type: heading shows as held only on a plain path,
            // and the landing light only when no route is followed.
            bool loit = aircraftAI.IsLoiterPath;
            bool rout = aircraftAI.IsCheckpointPath;
            bool land = !rout && aircraftAI.IsLandingPath;

            ShowActiveStatus(true /* speed */, true /* alt */, /* heading */ (!loit && !rout),
                             loit, rout, land);
        }
        else
        {
            WarnNotUsable();
        }
    }

    void OnAPHeading(AxSimpleDrag.DragData dragData)
    {
        if (apUsable)
        {
            // Horizontal drag; each increment turns the target by HeadingIncrement degrees before
            // Useful.ClampAngle is applied.
            int headingNumIncrements = Drag(dragData, HeadingDragDelta, ref headingCrtDragDelta, false);

            RefreshHeading(Useful.ClampAngle(aircraftAI.APHeading + headingNumIncrements * HeadingIncrement));

            // Arms only the heading band, replacing any pending speed or altitude refresh.
            refreshParametricPathTimer = RefreshParametricPathTime;

            ShowActiveStatus(true /* speed */, true /* alt */, true /* heading */);
        }
        else
        {
            WarnNotUsable();
        }
    }

    /// <summary>
    /// Sums drag movement into crtDelta and returns the whole dragDelta steps it holds, keeping the
    /// remainder; e.g. 0.025 with 0.01 returns 2 and keeps 0.005, and -0.025 returns -2 and keeps
    /// -0.005. A Start event clears the accumulator; other flags return 0.
    /// </summary>
    int Drag(AxSimpleDrag.DragData dragData, float dragDelta, ref float crtDelta, bool vertical = true)
    {
        int numIncrements = 0;
        if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
        {
            crtDelta += (vertical ? dragData.DeltaY : dragData.DeltaX);
            numIncrements = (int)(crtDelta / dragDelta);
            if (numIncrements != 0)
            {
                crtDelta -= numIncrements * dragDelta;
            }
        }
        else if (dragData.Flag == AxSimpleDrag.DragFlag.Start)
        {
            crtDelta = 0f;
        }

        return numIncrements;
    }

    void OnAPStabilize(GameObject sender)
    {
        if(apUsable)
        {
            // Projects altitude 2.5 s ahead along the vertical velocity, floored at zero before
            // RefreshAltitude clamps it; e.g. 1000 with a velocity of -20 gives 950.
            float newAltitude = Mathf.Max(0f, aircraftPhys.Altitude + aircraftPhys.Velocity.y * 2.5f);

            if(sender != null) // OnClick
            {
                // A click keeps the current speed target, snapped to increments; internal calls
                // take the present forward speed instead.
                RefreshAltitude(0, newAltitude);
                RefreshSpeed(0, aircraftAI.APSpeed);

                Useful.PlayClickButtonSound();
            }
            else
            {
                // APAltitude gets the projected value unrounded and without terrain offset, and
                // RefreshAltitude then updates only the display.
                aircraftAI.APAltitude = newAltitude;
                RefreshAltitude(0, newAltitude, false);
                RefreshSpeed(0, aircraftPhys.ForwardSpeed);
            }

            RefreshHeading(aircraftPhys.Heading);
            // The path is rebuilt at once, and clearing the timer drops any pending delayed
            // refresh.
            aircraftAI.SetParametricPath();
            refreshParametricPathTimer = 0f;
            ShowActiveStatus(true /* speed */, true /* alt */, true /* heading */);
        }
        else
        {
            ShowActiveStatus(false /* speed */, false /* alt */, false /* heading */);
            WarnNotUsable();
        }
    }

    void OnAPToggleLoiter()
    {
        if (apUsable)
        {
            if (!aircraftAI.IsLoiterPath)
            {
                aircraftAI.SetLoiterPath(true);
                refreshParametricPathTimer = 0f;
                ShowActiveStatus(true /* speed */, true /* alt */, false /* heading */,
                                 true /* loiter */, false /* route */, false /* land */);

                Useful.PlayClickButtonSound();
            }
            else
            {
                // Turning loiter off goes through OnAPStabilize, which returns to a plain path
                // holding the current state.
                OnAPStabilize(null);
                Useful.PlayClickButtonSound();
            }
        }
        else
        {
            WarnNotUsable();
        }
    }

    void OnAPSetRoute()
    {
        // Unlike the other handlers, this works whether or not the aircraft is airborne.
        Useful.UseUIManager.OnPause();

        Useful.PlayClickButtonSound();
    }

    void OnAPFollowRoute()
    {
        if (apUsable)
        {
            if (!aircraftAI.IsCheckpointPath)
            {
                Checkpoint checkpoint = gamePanel.Mission.FirstCrtCheckpoint;
                // With no current checkpoint nothing changes and no sound plays.
                if (checkpoint != null)
                {
                    aircraftAI.SetCheckpointPath(checkpoint);
                    refreshParametricPathTimer = 0f;
                    ShowActiveStatus(true /* speed */, true /* alt */, false /* heading */,
                                     false /* loiter */, true /* route */, false /* land */);

                    Useful.PlayClickButtonSound();
                }
            }
            else
            {
                OnAPStabilize(null);
                Useful.PlayClickButtonSound();
            }
        }
        else
        {
            WarnNotUsable();
        }
    }

    void OnAPLandNear()
    {
        if (apUsable)
        {
            aircraftAI.SetNearestLandingPath();
            refreshParametricPathTimer = 0f;
            // The landing path governs altitude, so only speed and the landing light show as held.
            ShowActiveStatus(true /* speed */, false /* alt */, false /* heading */,
                             false /* loiter */, false /* route */, true /* land */);

            Useful.PlayClickButtonSound();
        }
        else
        {
            WarnNotUsable();
        }
    }
    
    void WarnNotUsable()
    {
        gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.AutoPilotNotOnGround);
    }
}
