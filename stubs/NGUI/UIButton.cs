// Stand-in for NGUI's UIButton (headless, for running the game's scripts outside the engine).
using UnityEngine;

// NGUI disables a button by switching off its collider, so the UI camera no longer hits it. The
// stand-in keeps the state (and switches the collider too when there is one); the host should not
// deliver clicks to a disabled button.
public class UIButton : MonoBehaviour {
  [SerializeField] bool mEnabled = true;

  public bool isEnabled {
    get {
      Collider col = GetComponent<Collider>();
      return col != null ? col.enabled : mEnabled;
    }
    set {
      mEnabled = value;
      Collider col = GetComponent<Collider>();
      if (col != null) col.enabled = value;
    }
  }
}
