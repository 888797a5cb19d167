using UnityEngine;

// The game panels: the main one and the gunship one.
public static class ScenePanels {
  public static PanelMainGame MainPanel;
  public static PanelGunshipGame GunshipPanel;

  public static void Build(Transform root) {
  }
}
