/// <summary>
/// Who drives a Controllable: the player (Active), nobody (NoUserInput), another input such as the
/// AI pilot (ExternalInput), nobody while the game is paused or in the main menu (Paused), or no
/// one at all (Disabled, NoPhysicsUpdate: the latter also skips the physics step).
/// </summary>
public enum ControlStatus
{
	Active,
	NoUserInput,
	ExternalInput,
	Paused,
	Disabled,
	NoPhysicsUpdate
}
