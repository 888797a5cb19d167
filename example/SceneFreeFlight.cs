using UnityEngine;

// The free-flight menu with its aircraft, vehicle, time-of-day, airport and custom items.
public static class SceneFreeFlight {
  public static MenuFreeFlight Menu;

  public static MenuFreeFlight Build(Transform uiRoot) {
    return Menu;
  }
}
