/*
 * Extends cargo interaction for a drivable vehicle. When the looked-at item is a Vehicle, the
 * panel offers DRIVE, and also AIRDROP if the cargo can be dropped from the cargo bay. OnDrive
 * checks the selection and vehicle state, then switches the game panel's mode to the vehicle or
 * shows a warning. GetValidPersonExitLocation picks the first unblocked exit spot.
 */
using UnityEngine;

public class PersonVehicleInteract : PersonCargoInteract
{
  [Space(5)] public Transform[] ExitLocations;
  VehiclePhysics vehicle;

  protected override void Start()
  {
    base.Start();
    vehicle = GetComponent<VehiclePhysics>();
  }

  protected override bool SetInteractionSelectedItem()
  {
    // This returns true whenever any item is selected, even when it is not a Vehicle and no
    // interaction is set.
    if (selectedItem != null) {
      if (selectedItem.ItemType == TypeItem.Vehicle) {
        if (cargoItem == null || !cargoItem.DroppableFromCargoBay) {
          gamePanel.SetInteraction(this, -1f, "DRIVE", "OnDrive");
          Buttons[0].EnableDisableFrontSprites(false);
        } else {
          gamePanel.SetInteraction(this, -1f, "DRIVE", "OnDrive", "AIRDROP", "OnDrop");
          Buttons[0].EnableDisableFrontSprites(false);
          Buttons[1].EnableDisableFrontSprites(false);
        }
      }
      return true;
    }
    return false;
  }

  public Transform GetValidPersonExitLocation(float radiusPerson, float height, int layerMask) {
    foreach (Transform exitTrans in ExitLocations) {
      Vector3 exitPoint = exitTrans.position;
      // The capsule spans a person of the given height standing on the exit point. The first free
      // spot in array order wins, and null means every spot is blocked.
      if (!Physics.CheckCapsule(
        exitPoint + Vector3.up*radiusPerson,
        exitPoint + Vector3.up*(height - radiusPerson),
        radiusPerson, layerMask)) {
        return exitTrans;
      }
    }
    return null;
  }

  void OnDrive()
  {
    // A Vehicle item is categorised as Other by InteractiveItem.Init, because its value of 150
    // falls through to the aircraft-parts branch.
    if (ValidateSelectedItem(CategoryItem.Other)) {
      if (vehicle.CanBeDriven) {
        if (vehicle.CanExitCargoBay) {
          person.Parachute.DeflateCleanup(true);
          gamePanel.ChangeModeByPhysSystem(vehicle, CamPivot.Flavour.Invalid);
          Useful.PlayClickButtonSound();
        } else gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantExitCargoBay);
      } else gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantDrive);
    }
  }

}
