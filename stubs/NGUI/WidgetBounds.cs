// Stand-in helper for NGUI's widget bounds (headless, for running the game's scripts outside the engine).
using UnityEngine;

internal static class WidgetBounds {
  // Corners, in the local space of `relative`, of the box holding the widgets of the active
  // objects under `root` (root included). False when there is none.
  public static bool Calculate(Transform relative, Transform root, out Vector3 min, out Vector3 max) {
    min = max = Vector3.zero;
    bool any = false;
    foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>()) {
      for (int i = 0; i < 4; i++) {
        Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, 0f);
        Vector3 p = relative.InverseTransformPoint(w.transform.TransformPoint(corner));
        if (any) {
          min = Vector3.Min(min, p);
          max = Vector3.Max(max, p);
        }
        else {
          min = max = p;
          any = true;
        }
      }
    }
    return any;
  }
}
