// Stand-in for NGUI's UIButtonMessage (headless, for running the game's scripts outside the engine).
using System.Runtime.CompilerServices;
using UnityEngine;

// Reacts to the messages the UI camera sends to its object (OnPress(bool), OnClick(), OnHover(bool),
// OnDoubleClick()): when the message matches `trigger`, sends `functionName` to the target (its own
// object when none), with the button's object as the argument.
public class UIButtonMessage : MonoBehaviour {
  // Unknown is non-stock: the game's copy of NGUI reports it when a button has received nothing.
  public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick, Unknown }

  // Non-stock: the last of those messages each button object received, so that a receiver can tell
  // a press from a release.
  public static class LatestRecordedOperation {
    static readonly ConditionalWeakTable<GameObject, object> last = new ConditionalWeakTable<GameObject, object>();

    public static Trigger GetLastOperation(GameObject go) {
      object op;
      return go != null && last.TryGetValue(go, out op) ? (Trigger)op : Trigger.Unknown;
    }

    internal static void Record(GameObject go, Trigger op) {
      last.AddOrUpdate(go, op);
    }
  }

  public GameObject target;
  public string functionName;
  public Trigger trigger = Trigger.OnClick;
  public bool includeChildren;

  void OnHover(bool isOver) {
    React(isOver ? Trigger.OnMouseOver : Trigger.OnMouseOut);
  }

  void OnPress(bool isPressed) {
    React(isPressed ? Trigger.OnPress : Trigger.OnRelease);
  }

  void OnClick() {
    React(Trigger.OnClick);
  }

  void OnDoubleClick() {
    React(Trigger.OnDoubleClick);
  }

  // Non-stock: an OnPress button sends on its release too (the receiver tells them apart through
  // LatestRecordedOperation), as the game's hold buttons (brakes, guns) have one message each.
  void React(Trigger op) {
    LatestRecordedOperation.Record(gameObject, op);
    bool held = trigger == Trigger.OnPress && op == Trigger.OnRelease;
    if ((op == trigger || held) && enabled && gameObject.activeInHierarchy) Send();
  }

  void Send() {
    if (string.IsNullOrEmpty(functionName)) return;
    GameObject go = target != null ? target : gameObject;
    if (includeChildren) {
      foreach (Transform t in go.GetComponentsInChildren<Transform>()) {
        t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
      }
    }
    else {
      go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
  }
}
