/// <summary>
/// What the game panel shows for the current Controllable. The values ordered before
/// OtherForceOff are passed on to the game panel when a controllable is linked to it; from
/// OtherForceOff on, the aircraft UI is left as it was.
/// </summary>
public enum ControlStatusUI
{
	Full,
	/// <summary>Same as Full (the name the cargo missions use).</summary>
	Enabled = Full,
	/// <summary>The AI pilot flies: controls hidden, cameras and info kept.</summary>
	ExclusiveAI,
	/// <summary>A cargo cut-scene: controls, cameras and info hidden, misc items kept.</summary>
	CargoCinematic,
	/// <summary>Controls hidden behind a glass (shown but not usable).</summary>
	DisabledGlass,
	OtherForceOff
}
