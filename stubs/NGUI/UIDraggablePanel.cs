// Stand-in for NGUI's UIDraggablePanel (headless, for running the game's scripts outside the engine).
using UnityEngine;

// Scrolls by moving the panel's transform and shifting its clip region the other way, so the
// region stays put while the content moves. No dragging (the host has no pointer) and no scroll bars.
public class UIDraggablePanel : MonoBehaviour {
  UIPanel mPanel;

  // Public in the game's own copy of NGUI.
  public void Awake() {
    mPanel = GetComponent<UIPanel>();
  }

  // There are no scroll bars to update.
  public void UpdateScrollbars(bool recalculateBounds) {
  }

  // Moves the content back inside the panel's clip region (or, when it is larger, so that it covers
  // the region). True when it had to move.
  public bool RestrictWithinBounds(bool instant) {
    if (mPanel == null) Awake();
    if (mPanel == null) return false;
    Vector4 cr = mPanel.clipRange;
    Vector3 min, max;
    if (cr.z <= 0f || cr.w <= 0f || !WidgetBounds.Calculate(transform, transform, out min, out max)) return false;
    float dx = Constrain(min.x, max.x, cr.x - cr.z * 0.5f, cr.x + cr.z * 0.5f);
    float dy = Constrain(min.y, max.y, cr.y - cr.w * 0.5f, cr.y + cr.w * 0.5f);
    if (dx == 0f && dy == 0f) return false;
    transform.localPosition += new Vector3(dx, dy, 0f);
    mPanel.clipRange = new Vector4(cr.x - dx, cr.y - dy, cr.z, cr.w);
    return true;
  }

  static float Constrain(float min, float max, float areaMin, float areaMax) {
    if (max - min > areaMax - areaMin) {
      if (min > areaMin) return areaMin - min;
      return max < areaMax ? areaMax - max : 0f;
    }
    if (min < areaMin) return areaMin - min;
    return max > areaMax ? areaMax - max : 0f;
  }
}
