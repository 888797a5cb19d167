using UnityEngine;

// The prefabs that missions spawn, registered with Resources under these names.
public static class ScenePrefabs {
  public const string CargoAircraft = "CargoAircraft";
  public const string Gunship = "Gunship";
  public const string Vehicle4x4 = "Vehicle4x4";
  public const string Flatbed = "Flatbed";
  public const string APC = "APC";
  public const string Person = "Person";

  public static void Register() {
  }
}
