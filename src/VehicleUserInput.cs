using UnityEngine;

/// <summary>
/// The player's driving of a vehicle: keys or the panel's joysticks and buttons (steering,
/// throttle, brakes, auto-brakes, reverse), passed to VehiclePhysics.Move every physics step.
/// Without the player the vehicle is held by its brakes; under external input its AI drives.
/// </summary>
[RequireComponent(typeof(VehiclePhysics))]
public class VehicleUserInput : Controllable
{
	[Space(5f)]
	public float LerpSteerInput = 0.3f;

	private VehiclePhysics vehicle;
	private VehicleAIInput aiInput;
	private float steerReceived;
	private float throttleReceived;
	private float brakesReceived;
	private float steer;

	public bool FreeLook { get; private set; }

	public override ControlStatus State
	{
		get { return state; }
		set
		{
			if (value == ControlStatus.ExternalInput)
			{
				if (aiInput != null)
				{
					aiInput.Active = true;
					state = value;
				}
				else
					state = ControlStatus.NoUserInput;
			}
			else
			{
				if (aiInput != null && value != ControlStatus.Disabled)
					aiInput.Active = false;
				// the player takes a carried vehicle out of its bay
				if (value == ControlStatus.Active && vehicle != null
					&& vehicle.Mobility == PhysSystem.MobilityState.Immobilized && vehicle.CanExitCargoBay)
					vehicle.EndImmobilized(true);
				state = value;
			}
		}
	}

	public override Useful.EventReceivers[] WarningEventReceivers
	{
		get { return vehicle != null ? vehicle.WarningEventReceivers : null; }
	}


	public override void ExplicitInit()
	{
		if (initialized)
			return;

		vehicle = GetComponent<VehiclePhysics>();
		PhysSystem = vehicle;
		aiInput = GetComponent<VehicleAIInput>();
		initialized = true;
	}


	private void Awake()
	{
		ExplicitInit();
		if (state != ControlStatus.ExternalInput)
			state = ControlStatus.NoUserInput;
	}


	/// <summary>
	/// With free look the camera is left where the player turns it; otherwise it turns with the
	/// vehicle.
	/// </summary>
	public void SetFreeLook(bool freeLook)
	{
		FreeLook = freeLook;
		if (Useful.UseFollowCams != null && state == ControlStatus.Active)
			Useful.UseFollowCams.AutoRotateAroundTarget = !freeLook;
	}


	private void FixedUpdate()
	{
		if (state == ControlStatus.Disabled || state == ControlStatus.NoPhysicsUpdate
			|| state == ControlStatus.ExternalInput || state == ControlStatus.Paused)
			return;

		float dt = Time.fixedDeltaTime;
		float throttle = 0f;
		float brakes = 1f;
		float steerWanted = 0f;

		if (state == ControlStatus.Active && vehicle.Mobility == PhysSystem.MobilityState.Mobile)
		{
			if (Useful.UseTouchControls)
			{
				steerWanted = steerReceived;
				throttle = throttleReceived;
				brakes = brakesReceived;
			}
			else
			{
				steerWanted = Input.GetAxis("Roll");
				float pedal = Input.GetAxis("Pitch");
				throttle = Mathf.Max(0f, pedal);
				brakes = Mathf.Max(Mathf.Max(0f, -pedal), Input.GetAxis("Brakes"), brakesReceived);
			}

			if ((Limited & LimitedControl.Brakes) != 0)
			{
				throttle = 0f;
				brakes = 1f;
			}
		}

		steer = Mathf.Lerp(steer, steerWanted, LerpSteerInput);
		vehicle.Move(dt, steer, throttle, brakes);
	}


	private void ReceiveSteerInput(Vector2 input)
	{
		steerReceived = input.x;
	}


	public void ReceiveThrottleInput(Vector2 input)
	{
		throttleReceived = Mathf.Clamp01(input.y);
	}


	private void ReceiveBrakesInput(GameObject buttonObject)
	{
		UIButtonMessage.Trigger lastOp = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
		if (lastOp != UIButtonMessage.Trigger.Unknown)
		{
			brakesReceived = lastOp == UIButtonMessage.Trigger.OnPress ? 1f : 0f;
			Useful.PlayClickButtonSound();
		}
	}


	private void ReceiveAutoBrakesInput()
	{
		if (vehicle.ToggleAutoBrakes())
			Useful.PlayClickButtonSound();
	}


	private void ReceiveReverserInput()
	{
		if (vehicle.ToggleReverse())
		{
			throttleReceived = 0f;
			Useful.PlayClickButtonSound();
		}
	}


	/// <summary>
	/// The free look checkbox (its value is positive when checked).
	/// </summary>
	private void OnActivate(int val)
	{
		SetFreeLook(val > 0);
	}
}
