using UnityEngine;

/// <summary>
/// The aircraft module's cargo part: the cargo shelf's button drops the items of the aircraft's
/// cargo bay that can go now, all of them, from the back.
/// </summary>
public class SubModuleCargoUI : SubModuleUI
{
	void OnDropCargo()
	{
		CargoBay cargoBay = parentModule.AircraftCargoBay;
		cargoBay.RefreshNumItemsCanDrop(cargoBay.Items.Count);
		if (cargoBay.BeginCargoDrop())
			Useful.PlayClickButtonSound();
	}
}
