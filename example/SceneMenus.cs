using UnityEngine;

// UIManager with its managers and menus, linked to the world and panels built before.
public static class SceneMenus {
  public static UIManager UI;
  public static MissionsManager MissionsMng;

  public static void Build(Transform root) {
  }
}
