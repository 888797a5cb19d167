using System;

/// <summary>
/// Controls that are locked on a Controllable. Each flag locks one control; RollOnly is a mode of
/// its own (tested with ==) that leaves only roll to the pilot. The named sets below unlock the
/// controls step by step, as the basic training does: ForceStop, then Horizontal (pitch free),
/// Vertical (pitch and roll free), Rudder (pitch, roll and yaw free, brakes still held) and
/// Unlimited.
/// </summary>
[Flags]
public enum LimitedControl
{
	Nothing = 0,
	Unlimited = Nothing,

	Roll = 1 << 0,
	FlyingPitchLock = 1 << 1,
	PitchPositiveOnly = 1 << 2,
	PitchNegativeOnly = 1 << 3,
	Yaw = 1 << 4,
	Brakes = 1 << 5,
	RollOnly = 1 << 6,

	ForceStop = Roll | FlyingPitchLock | Yaw | Brakes,
	Horizontal = Roll | Yaw | Brakes,
	Vertical = Yaw | Brakes,
	Rudder = Brakes
}
