// Stand-in for NGUI's UIPanel (headless, for running the game's scripts outside the engine).
using UnityEngine;

public class UIPanel : MonoBehaviour {
  // Clip region in the panel's local space: centre (x, y) and size (z, w). The panel clips only
  // when the size is positive.
  public Vector4 clipRange = Vector4.zero;
}
