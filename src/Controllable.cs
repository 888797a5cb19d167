using System;
using UnityEngine;

/// <summary>
/// Base of the inputs that drive a PhysSystem (the player's, for an aircraft, a vehicle or a
/// person). Keeps who drives it (State), what the panel shows (StateUI), which controls are locked
/// (Limited), and the auxiliary commands: a key that clicks the panel button linked to it.
/// </summary>
public abstract class Controllable : ExplicitInitBehaviour
{
	/// <summary>
	/// An auxiliary command of this controllable ("Gear", "Engine1", "Jump" ...). Pressing Key
	/// sends FunctionName to the linked Target (the panel button), as a click would.
	/// </summary>
	[Serializable]
	public sealed class AuxCommand
	{
		public string Name;
		public KeyCode Key;
		[HideInInspector] public GameObject Target;
		[HideInInspector] public string FunctionName;
	}

	public const string DefaultAuxFunction = "OnClick";

	[Space(5f)]
	public AuxCommand[] AuxCommands;

	protected ControlStatus state = ControlStatus.NoUserInput;
	private LimitedControl limited = LimitedControl.Nothing;

	public virtual ControlStatus State
	{
		get { return state; }
		set { state = value; }
	}

	public virtual LimitedControl Limited
	{
		get { return limited; }
		set { limited = value; }
	}

	public ControlStatusUI StateUI { get; set; }

	public PhysSystem PhysSystem { get; set; }

	/// <summary>
	/// Where the warnings of the driven system go (the panel links its warnings display to them).
	/// </summary>
	public virtual Useful.EventReceivers[] WarningEventReceivers
	{
		get { return null; }
	}


	/// <summary>
	/// Links the named auxiliary command to a panel button; false when this controllable has no
	/// such command (the panel then hides the button).
	/// </summary>
	public bool LinkAuxCommandToButton(string commandName, GameObject button, string functionName = DefaultAuxFunction)
	{
		AuxCommand cmd = FindAuxCommand(commandName);
		if (cmd == null)
			return false;

		cmd.Target = button;
		cmd.FunctionName = string.IsNullOrEmpty(functionName) ? DefaultAuxFunction : functionName;
		return true;
	}


	public AuxCommand FindAuxCommand(string commandName)
	{
		if (AuxCommands == null)
			return null;
		foreach (AuxCommand cmd in AuxCommands)
		{
			if (cmd.Name == commandName)
				return cmd;
		}
		return null;
	}


	public virtual void DisableOnMissionEnded()
	{
		State = ControlStatus.NoUserInput;
	}


	/// <summary>
	/// The keys of the auxiliary commands; subclasses call it while the player drives.
	/// </summary>
	protected virtual void Update()
	{
		if (state != ControlStatus.Active || AuxCommands == null)
			return;

		foreach (AuxCommand cmd in AuxCommands)
		{
			if (cmd.Key != KeyCode.None && cmd.Target != null && Input.GetKeyDown(cmd.Key))
				cmd.Target.SendMessage(cmd.FunctionName, SendMessageOptions.DontRequireReceiver);
		}
	}
}
