using UnityEngine;

// Managers, the world (one island, one airport whose runway is a Path, water), cameras and missions.
public static class SceneWorld {
  public static FollowCams Cams;
  public static WorldContainer World;
  public static Airport Airport;
  public static Mission MenuMission;
  public static Mission FreeFlightMission;
  public static Mission[] Missions = new Mission[0];
  public static Transform TempMissionContainer;

  public static void Build(Transform root) {
  }
}
