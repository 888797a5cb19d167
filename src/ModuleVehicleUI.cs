/*
 * Runs the driving panel for a linked VehiclePhysics. LinkTo directs joystick, button and checkbox
 * messages to the vehicle's GameObject, or to null when unlinked, and ties auxiliary commands to
 * the autobrake and reverse buttons. The cargo transfer button appears only for a CargoBay whose
 * mode is below CargoDirector. UpdateUI mirrors vehicle state each frame in lights, the throttle
 * thumb and a steering-wheel graphic, and OnSwitchVehicleToInPerson moves the player out when an
 * exit spot is found.
 */
using UnityEngine;

public class ModuleVehicleUI : ModuleGameUI
{
    [Space(5)]
    public AxJoystick SteerJoystick;
    public UILabel SteerLabel;
    public Transform Steering;

    public AxJoystick ThrottleJoystick;

    [Space(5)]
    public UIButtonMessage BrakesButton;
    public UIButtonMessage AutoBrakesButton;
    public UISprite AutoBrakesLight;

    [Space(5)]
    public UIButtonMessage ReverseButton;
    public UISprite ReverseLight;

    [Space(5)]
    public UIButton InPersonButton;
    public UICheckbox FreeLookCheckbox;
    public ButtonGeneric LightsButton;

    [Space(5)]
    public UIButtonMessage CargoTransferButton;
    public TweenColor CargoTransferTween;

    VehiclePhysics vehicle;
    VehicleUserInput userInput;

    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);

    }

    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        if (enable && !inMainMenu)
        {
            // With touch, the label reads the tilt and circular flags of Useful.SteerInputType;
            // mobile controls shown without touch get a fixed text.
            if (Useful.UseTouchControls)
            {
                string steerTilt = ((Useful.SteerInputType & Useful.MobileControlMethod.Tilt) != 0) ? "ON" : "OFF";
                string steerJoy = ((Useful.SteerInputType & Useful.MobileControlMethod.Circular) != 0) ? "CIRCULAR" : "X-AXIS";

                SteerLabel.text = string.Format("TILT {0}  |  JOYSTICK {1}", steerTilt, steerJoy);
            }
            else if (gamePanel.ShowMobileControls)
            {
                SteerLabel.text = "TILT ON  |  JOYSTICK X-AXIS";
            }
        }
    }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        GameObject go = null;

        vehicle = (mechanism != null) ? mechanism as VehiclePhysics : null;

        if (vehicle != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.VehicleDrive);

            go = vehicle.gameObject;

            foreach(GameObject gob in UIContainers)
                gob.SetActive(true);

            // The mission's current controllable is expected to be this vehicle's
            // VehicleUserInput, since the calls below use it directly.
            userInput = gamePanel.Mission.CrtControllable as VehicleUserInput;

            userInput.LinkAuxCommandToButton("AutoBrakes", AutoBrakesButton.gameObject, "OnClick");
            userInput.LinkAuxCommandToButton("Reversers", ReverseButton.gameObject, "OnClick");

            userInput.SetFreeLook(FreeLookCheckbox.isChecked);

            ObjectLights vehicleLights = vehicle.GetComponent<ObjectLights>();
            if (vehicleLights != null)
                vehicleLights.AssignButton(LightsButton, true, null);

            CargoBay cargoBay = vehicle.GetComponent<CargoBay>();
            // When transfer is offered the colour tween stops and the button is reset to white;
            // otherwise the button is hidden and the tween runs.
            bool hasCargoTransfer = (cargoBay != null) && (cargoBay.HandleTransfer < CargoBay.TransferMode.CargoDirector);
            CargoTransferButton.gameObject.SetActive(hasCargoTransfer);
            CargoTransferTween.enabled = !hasCargoTransfer;
            if (hasCargoTransfer)
                CargoTransferTween.color = Color.white;
        }
        else
        {
            foreach(GameObject gob in UIContainers)
                gob.SetActive(false);

            userInput = null;

            // Unlinking clears the lights button target and hides cargo transfer.
            LightsButton.BttnMessage.target = null;
            CargoTransferButton.gameObject.SetActive(false);
        }

        // The throttle joystick gets events only under touch controls; the rest get go, which is
        // null when unlinked.
        if(Useful.UseTouchControls)
            ThrottleJoystick.eventReceiver = go;

        SteerJoystick.eventReceiver = go;

        BrakesButton.target = go;
        AutoBrakesButton.target = go;
        ReverseButton.target = go;

        FreeLookCheckbox.eventReceiver = go;

        CargoTransferButton.target = go;
    }

    public override void UpdateUI()
    {
        if (vehicle == null)
            return;
        
        // lights
        int autoBrakesSelection = vehicle.AutoBrakes;
        // AutoBrakes 0 turns the light off, 1 turns it on, and any other value makes it flicker.
        AutoBrakesLight.enabled = (autoBrakesSelection == 0) ? false : (autoBrakesSelection == 1) ? true : Useful.FlickerOn;
        ReverseLight.enabled = vehicle.Reverse ? Useful.FlickerOn : false;

        // activate the "inPerson" button only when the vehicle speed is low
        this.InPersonButton.isEnabled = Mathf.Abs(vehicle.FwdAndBackSpeed) < 10f;

        // if not touch, the throttle has its own logic
        if (!Useful.UseTouchControls || (gamePanel.Mission.CrtControllable.State != ControlStatus.Active))
        {
            ThrottleJoystick.CalculateAndSetThumbPos(0f, vehicle.ThrottleInput, false);
        }
        else if (vehicle.ThrottleInput == 0f)
        {
            // Under active touch control the thumb is left to the player and only recentred when
            // the throttle reads zero.
            ThrottleJoystick.CalculateAndSetThumbPos(0f, 0f, false);
        }

        // steering
        float steerAngleFactor = Mathf.InverseLerp(-vehicle.MaxSteerAngle, vehicle.MaxSteerAngle, vehicle.CrtSteerAngle);
        // The steer angle maps to 0..1 and then onto the wheel's range; e.g. a max of 30 and a
        // current 15 give 0.75, which with a wheel limit of 90 is 45, applied as -45 about Z.
        float steerAngle = Mathf.Lerp(-Useful.GetMaxSteeringWheelAngle(), Useful.GetMaxSteeringWheelAngle(), steerAngleFactor);
        Useful.ChangeTransformLocalEulers(Steering, Useful.ElemName.Z, -steerAngle);
    }

    void OnSwitchVehicleToInPerson()
    {
        PersonPhysics person = gamePanel.FindControllablePhysSystem<PersonPhysics>();
        // The exit search gets 0.24, the human minimum height and the person's collision mask; a
        // null result ends the switch without a warning.
        Transform exitLoc = vehicle.GetComponent<PersonVehicleInteract>().GetValidPersonExitLocation(0.24f,
                                                                                                      PersonPhysics.HumanMinHeight, person.CheckMask.value);

        if (exitLoc != null)
        {
            if (vehicle.CanLeaveVehicleHere)
            {
                // The vehicle's lights go off, the person is placed at the exit, and control
                // passes to the person.
                ObjectLights vehicleLights = vehicle.GetComponent<ObjectLights>();
                if(vehicleLights != null)
                    vehicleLights.TurnLightOff();

                person.ResetPos(exitLoc);

                gamePanel.SwitchToInPerson(person);
            }
            else
            {
                gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantLeaveVehicleHere);
            }
        }
    }
}
