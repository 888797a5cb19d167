/*
 * Airdropped cargo with a parachute: marking it dropped out deploys the parachute, whose state
 * advances on every physics step.
 */
using UnityEngine;

public class CargoItemParachute : CargoItem
{
	[Space(5f)]
	public Parachute Parachute;

	protected override bool DroppedOut
	{
		set
		{
			droppedOut = value;

			if(value)
				Parachute.Deploy();
		}
	}

	protected virtual void FixedUpdate()
	{
		Parachute.UpdateState(Time.fixedDeltaTime, 0f, 0f, 0f);
	}
}
