using UnityEngine;


public class PanelGunshipGame : PanelGame
{

	//
	// Methods
	//

	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();

		// Profit from a single call to warnings for all relevant vehicles
		foreach (Controllable controllable in mission.Controllables)
		{
			// Warnings from every controllable go to one display.
			WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
		}
	}
}
