// Stand-in for NGUI's UICheckbox (headless, for running the game's scripts outside the engine).
using UnityEngine;

// As in the game's own copy of NGUI, a change is sent to eventReceiver as an int: +1 checked or -1
// unchecked when set from code, +2 or -2 when it comes from a click (see isClicked). Start sends
// the initial state, as NGUI's does; before Start, setting isChecked only stores the state.
public class UICheckbox : MonoBehaviour {
  public static UICheckbox current;

  public UISprite checkSprite;
  public bool startsChecked = true;
  public Transform radioButtonRoot;
  public bool optionCanBeNone;
  public GameObject eventReceiver;
  public string functionName = "OnActivate";
  // Non-stock: set before a change to make it count as a click; it is cleared once the change has
  // been made.
  [HideInInspector] public bool isClicked;

  bool mChecked = true;
  bool mAwoken;
  bool mStarted;

  public bool isChecked {
    get { return mChecked; }
    set {
      // In a radio group the checked box can't be unchecked, unless none may be checked.
      if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value);
      isClicked = false;
    }
  }

  // Non-stock: runs Awake and Start now when they haven't run yet.
  public void ForceAwakeAndStart() {
    Awake();
    Start();
  }

  void Awake() {
    if (mAwoken) return;
    mAwoken = true;
    if (checkSprite != null) checkSprite.alpha = startsChecked ? 1f : 0f;
  }

  void Start() {
    if (mStarted) return;
    if (eventReceiver == null) eventReceiver = gameObject;
    mChecked = !startsChecked;
    mStarted = true;
    Set(startsChecked);
  }

  void OnClick() {
    if (!enabled || !gameObject.activeInHierarchy) return;
    isClicked = true;
    isChecked = !isChecked;
  }

  void Set(bool state) {
    if (!mStarted) {
      mChecked = startsChecked = state;
      if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
      return;
    }
    if (mChecked == state) return;
    if (radioButtonRoot != null && state) {
      foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true)) {
        if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
      }
    }
    mChecked = state;
    if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
    if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
      UICheckbox prev = current;
      current = this;
      eventReceiver.SendMessage(functionName, (state ? 1 : -1) * (isClicked ? 2 : 1), SendMessageOptions.DontRequireReceiver);
      current = prev;
    }
  }
}
