// Stand-in for NGUI's UIButtonTween (headless, for running the game's scripts outside the engine).
using AnimationOrTween;
using UnityEngine;

// Plays the tweens of tweenGroup on tweenTarget (its own object when none) when the UI camera's
// message matches `trigger`.
public class UIButtonTween : MonoBehaviour {
  public GameObject tweenTarget;
  public int tweenGroup;
  public Trigger trigger = Trigger.OnClick;
  public Direction playDirection = Direction.Forward;
  public bool resetOnPlay;
  public bool includeChildren;

  void OnHover(bool isOver) {
    if (trigger == Trigger.OnHover || trigger == (isOver ? Trigger.OnHoverTrue : Trigger.OnHoverFalse)) React(isOver);
  }

  void OnPress(bool isPressed) {
    if (trigger == Trigger.OnPress || trigger == (isPressed ? Trigger.OnPressTrue : Trigger.OnPressFalse)) React(isPressed);
  }

  void OnClick() {
    if (trigger == Trigger.OnClick) React(true);
  }

  void OnDoubleClick() {
    if (trigger == Trigger.OnDoubleClick) React(true);
  }

  void React(bool forward) {
    if (enabled && gameObject.activeInHierarchy) Play(forward);
  }

  // Forward plays in playDirection, backward in the opposite one (Toggle either way).
  public void Play(bool forward) {
    GameObject go = tweenTarget != null ? tweenTarget : gameObject;
    if (!go.activeInHierarchy) return;
    Direction dir = forward ? playDirection : (Direction)(-(int)playDirection);
    UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
    foreach (UITweener tw in tweens) {
      if (tw.tweenGroup != tweenGroup) continue;
      if (dir == Direction.Toggle) {
        tw.Toggle();
      }
      else {
        if (resetOnPlay) tw.Reset();
        tw.Play(dir == Direction.Forward);
      }
    }
  }
}
