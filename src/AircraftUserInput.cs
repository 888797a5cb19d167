/*
 * Turns player input from input axes or touch and tilt controls into one AircraftPhysics.Move call
 * per physics step, and routes UI button messages to aircraft toggles. The State setter hands
 * control between this component and an optional AircraftAIInput: ExternalInput activates the AI,
 * and Active takes control back unless the AI refuses. FixedUpdate reads raw input and replaces it
 * with neutral values when there is no user input or tilt is uncalibrated. It then applies the
 * Limited flags before calling Move. The Receive methods store button and stick values that the
 * next FixedUpdate reads.
 */
using UnityEngine;

[RequireComponent(typeof(AircraftPhysics))]
public class AircraftUserInput : Controllable
{
  [Space(5f)]
  public float LerpElevationInput = 0.4f;

  private AircraftPhysics aircraftPhys;
  /// <summary>
  /// Optional; it is null when the object has no AircraftAIInput, which changes how the State
  /// setter behaves.
  /// </summary>
  private AircraftAIInput aiInput;

  /// <summary>
  /// Latest values from on-screen controls, kept until overwritten and read on every FixedUpdate.
  /// </summary>
  private float rollReceived = 0;
  private float pitchReceived = 0;
  private float yawReceived = 0;
  private float throttleReceived = 0;
  private float brakesReceived = 0;

  public override ControlStatus State {
    get {
      return state;
    }
    set {
      // Without an AI component ExternalInput can't be honoured, so the state falls back to
      // NoUserInput.
      if (value == ControlStatus.ExternalInput) {
        if (aiInput != null) {
          aiInput.Active = true;
          state = value;
        }
        else {
          state = ControlStatus.NoUserInput;
        }
      }
      else if (value == ControlStatus.Active) {
        if (aiInput != null) {
          // While the AI reports it can't be overridden, the request is ignored and state stays
          // ExternalInput.
          if (state == ControlStatus.ExternalInput && !aiInput.CanOverrideNow) {
            return;
          }
          aircraftPhys.LimitSteerAngleWithSpeed = true;
          aiInput.Active = false;
          state = value;
        }
        else {
          aircraftPhys.LimitSteerAngleWithSpeed = true;
          state = value;
        }
      }
      else {
        // Disabled leaves the AI's Active flag as it was; every other state switches the AI off.
        if (value != ControlStatus.Disabled && aiInput != null) {
          aiInput.Active = false;
        }
        state = value;
      }
    }
  }

  public override LimitedControl Limited {
    get {
      return base.Limited;
    }
    set {
      // Clearing the Brakes limit also drops any stored brake-button value, so an earlier press
      // doesn't keep braking once the limit is lifted.
      if ((Limited & LimitedControl.Brakes) != 0 && (value & LimitedControl.Brakes) == 0) {
        brakesReceived = 0;
      }
      base.Limited = value;
    }
  }

  public override Useful.EventReceivers[] WarningEventReceivers {
    get {
      return aircraftPhys.WarningEventReceivers;
    }
  }

  public override void ExplicitInit()
  {
    if (initialized) {
      return;
    }

    aircraftPhys = GetComponent<AircraftPhysics>();
    PhysSystem = aircraftPhys;
    aiInput = GetComponent<AircraftAIInput>();

    initialized = true;
  }

  void Awake()
  {
    ExplicitInit();
    // ExternalInput is kept if it was set before Awake; otherwise the component starts with no
    // user input until State is set to Active.
    if (state != ControlStatus.ExternalInput) {
      state = ControlStatus.NoUserInput;
    }
  }

  void FixedUpdate()
  {
    // In these states this component sends nothing to the physics at all.
    if (state == ControlStatus.Disabled || state == ControlStatus.NoPhysicsUpdate || state == ControlStatus.ExternalInput) {
      return;
    }

    float dt = Time.fixedDeltaTime;
    float roll = 0;
    float pitch = 0;
    float yaw = 0;
    float throttle = 0;
    float brakes = 0;
    // On the ground no pitch offset is added. In flight, the physics offset serves as the neutral
    // pitch wherever input is replaced below.
    float pitchDriftFromVelocity = (aircraftPhys.IsGrounded? 0 : aircraftPhys.PitchAngleInFlightOffset);
    bool leverSteer = true;
    bool throttleAbsolute = true;
    bool tiltNotCalibrated = false;
    // These are starting values, and each input path below overrides some of them. zeroLeverType
    // is passed to Move as a code of 0, 1 or 2.
    int zeroLeverType = 1;
    bool usePitchElevation = false;

    if (state == ControlStatus.Active) {
      if (Useful.UseTouchControls) {
        bool usingTiltRoll = (Useful.RollInputType == Useful.MobileControlMethod.Tilt);
        bool usingTiltPitch = (Useful.PitchInputType == Useful.MobileControlMethod.Tilt);
        if (usingTiltRoll || usingTiltPitch) {
          if (Useful.IsTiltCalibrated) {
            bool isBasisSet = false;
            Vector3 tiltXYZ = Useful.GetCalibratedTilt(ref isBasisSet);
            if (usingTiltRoll) {
              // With a basis set, the z value is used directly as degrees; otherwise x is treated
              // as a sine, so x = 0.5 gives 30 degrees.
              float tiltAngle = (isBasisSet? tiltXYZ.z : Mathf.Asin(Mathf.Clamp(tiltXYZ.x, -1, 1)) * Useful.RadToDeg);
              roll = Useful.GetRollOutput(tiltAngle);
            }
            else {
              roll = Useful.GetRollOutput(rollReceived);
            }
            if (usingTiltPitch) {
              float tiltAngle;
              if (!isBasisSet) {
                // rotate by 90 degrees so z -> y
                tiltXYZ.z = -tiltXYZ.z;
                tiltXYZ.Normalize();
                // For example, after negation a vector of (0, 0, 1) crosses to (0, -1, 0), is
                // flipped to (0, 1, 0), lies 90 degrees from forward and so yields a tiltAngle of
                // 0.
                Vector3 cross = Vector3.Cross(Vector3.right, tiltXYZ);
                if (cross.y < 0) {
                  cross = -cross;
                }
                cross.Normalize();
                // calculate angle with z-axis and subtract 90 (x/y plane)
                tiltAngle = Vector3.Angle(Vector3.forward, cross) - 90;
              } else {
                // just use tilt sensor x axis
                tiltAngle = tiltXYZ.x;
              }
              pitch = Useful.GetPitchOutput(-tiltAngle);
            }
            else {
              pitch = Useful.GetPitchOutput(-pitchReceived);
            }
          }
          else {
            tiltNotCalibrated = true;
          }
        }
        else {
          roll = Useful.GetRollOutput(rollReceived);
          pitch = Useful.GetPitchOutput(-pitchReceived);
        }
        // Circular roll output is converted from degrees to radians and keeps lever steering; any
        // other roll mode turns lever steering off.
        if (Useful.RollOutputType == Useful.MobileControlMethod.Circular) {
          roll *= Useful.DegToRad;
        }
        else {
          leverSteer = false;
        }
        // Elevation mode averages pitch plus drift in radians using LerpElevationInput and sets
        // zero-lever type 2. Circular uses the plain sum in radians and keeps type 1, and any
        // other mode uses type 0.
        if (Useful.PitchOutputType == Useful.MobileControlMethod.Elevation) {
          zeroLeverType = 2;
          pitch = Useful.GetAverageElevationInput((pitch + pitchDriftFromVelocity) * Useful.DegToRad, LerpElevationInput);
          usePitchElevation = true;
        }
        else if (Useful.PitchOutputType == Useful.MobileControlMethod.Circular) {
          pitch = (pitch + pitchDriftFromVelocity) * Useful.DegToRad;
        }
        else {
          zeroLeverType = 0;
        }
        yaw = yawReceived;
        throttle = throttleReceived;
        brakes = brakesReceived;
      }
      else {
        roll = Input.GetAxis("Roll");
        // Stick pitch is negated unless PitchInvert is set. Axis throttle is passed as relative,
        // not absolute.
        pitch = Input.GetAxis("Pitch") * (Useful.PitchInvert? 1 : -1);
        yaw = Input.GetAxis("Yaw");
        throttle = Input.GetAxis("Throttle");
        // Brake buttons still work alongside the brake axis, and the larger value wins.
        brakes = Mathf.Max(Input.GetAxis("Brakes"), brakesReceived);
        leverSteer = false;
        zeroLeverType = 0;
        throttleAbsolute = false;
      }
    }

    // Without user input, or while tilt is uncalibrated, the aircraft holds neutral pitch in lever
    // mode with yaw 0, and brakes only when rolling backward faster than 0.01. Touch controls keep
    // the last throttle value; otherwise throttle is a relative 0.
    if (state == ControlStatus.NoUserInput || tiltNotCalibrated) {
      yaw = 0;
      brakes = (aircraftPhys.FwdAndBackSpeed < -0.01f)? 1 : 0;
      leverSteer = true;
      zeroLeverType = 1;
      pitch = pitchDriftFromVelocity * Useful.DegToRad;
      if (Useful.UseTouchControls) {
        throttle = throttleReceived;
      }
      else {
        throttle = 0;
        throttleAbsolute = false;
      }
    }

    // The elevation average is cleared on every step where it isn't used, so a later switch back
    // to elevation mode starts fresh.
    if (!usePitchElevation) {
      Useful.ResetAverageElevationInput();
    }

    if (Limited != LimitedControl.Nothing) {
      // RollOnly is matched exactly rather than as a flag, so when it is combined with other bits
      // it falls through to the per-flag checks.
      if (Limited == LimitedControl.RollOnly) {
        yaw = 0;
        pitch = pitchDriftFromVelocity * Useful.DegToRad;
        zeroLeverType = 2;
      }
      else {
        if ((Limited & LimitedControl.Roll) != 0) {
          roll = 0;
          leverSteer = true;
        }
        // FlyingPitchLock wins over both one-sided pitch flags. PitchPositiveOnly forces -40
        // degrees above FullLiftSpeed and -20 degrees below it, while PitchNegativeOnly forces 45
        // degrees.
        if ((Limited & LimitedControl.FlyingPitchLock) != 0) {
          pitch = pitchDriftFromVelocity * Useful.DegToRad;
          zeroLeverType = 1;
        }
        else if ((Limited & LimitedControl.PitchPositiveOnly) != 0) {
          pitch = (aircraftPhys.Velo > aircraftPhys.FullLiftSpeed? -40f : -20f) * Useful.DegToRad;
          zeroLeverType = 1;
        }
        else if ((Limited & LimitedControl.PitchNegativeOnly) != 0) {
          pitch = 45f * Useful.DegToRad;
          zeroLeverType = 1;
        }
        if ((Limited & LimitedControl.Yaw) != 0) {
          yaw = 0;
        }
        // The Brakes limit forces full braking whatever the input; FullStop relies on this.
        if ((Limited & LimitedControl.Brakes) != 0) {
          brakes = 1;
        }
      }
    }

    aircraftPhys.Move(dt, roll, pitch, yaw, throttle, brakes, leverSteer, zeroLeverType, throttleAbsolute);
  }

  public void FullStop(bool stop)
  {
    if (stop) {
      // Stopping sets the Brakes limit, zeroes the stored throttle and toggles the reversers when
      // Reversers is true. Releasing clears every limit, not only Brakes, and the Limited setter
      // then zeroes brakesReceived.
      Limited |= LimitedControl.Brakes;
      throttleReceived = 0;
      aircraftPhys.SetZeroThrottleInput(!Useful.UseTouchControls);
      if (aircraftPhys.Reversers) {
        aircraftPhys.ToggleReverserState();
      }
    }
    else {
      Limited = LimitedControl.Nothing;
    }
  }

  private void ReceiveRollPitchInput(Vector2 input)
  {
    rollReceived = input.x;
    pitchReceived = input.y;
  }

  public void ReceiveThrottleInput(Vector2 input)
  {
    throttleReceived = input.y;
  }

  private void ReceiveYawInput(Vector2 input)
  {
    yawReceived = input.x;
  }

  private void ReceiveGearInput()
  {
    if (aircraftPhys.ToggleLandingGear()) {
      Useful.PlayClickButtonSound();
    }
  }

  private void ReceiveBrakesInput(GameObject buttonObject)
  {
    // A press sets full brake and any other recorded trigger releases it; Unknown leaves the value
    // unchanged and plays no click.
    UIButtonMessage.Trigger lastOp = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
    if (lastOp != UIButtonMessage.Trigger.Unknown) {
      brakesReceived = (lastOp == UIButtonMessage.Trigger.OnPress? 1 : 0);
      Useful.PlayClickButtonSound();
    }
  }

  private void ReceiveAutoBrakesInput()
  {
    if (aircraftPhys.ToggleAutoBrakes()) {
      Useful.PlayClickButtonSound();
    }
  }

  private void ReceiveReverserInput()
  {
    // The click plays only when the physics accepts the toggle; when reversers end up on, the
    // stored throttle is reset to 0.
    if (aircraftPhys.ToggleReverserState()) {
      if (aircraftPhys.Reversers) {
        throttleReceived = 0;
      }
      Useful.PlayClickButtonSound();
    }
  }

  private void ReceiveEngine1Input()
  {
    // Engine buttons 1 to 4 map to zero-based indices 0 to 3.
    ReceiveEngineInput(0);
  }

  private void ReceiveEngine2Input()
  {
    ReceiveEngineInput(1);
  }

  private void ReceiveEngine3Input()
  {
    ReceiveEngineInput(2);
  }

  private void ReceiveEngine4Input()
  {
    ReceiveEngineInput(3);
  }

  private void ReceiveEngineInput(int engineIdx)
  {
    if (aircraftPhys.ToggleEngineState(engineIdx)) {
      Useful.PlayClickButtonSound();
    }
  }

  private void ReceiveFlapsDecreaseInput()
  {
    ReceiveFlapsInput(false);
  }

  private void ReceiveFlapsIncreaseInput()
  {
    ReceiveFlapsInput(true);
  }

  private void ReceiveFlapsInput(bool increase)
  {
    // The click plays only when ChangeFlapsState returns true.
    if (aircraftPhys.ChangeFlapsState(increase)) {
      Useful.PlayClickButtonSound();
    }
  }
}
