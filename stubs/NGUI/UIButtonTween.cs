// Stand-in for NGUI's UIButtonTween (headless, for running the game's scripts outside the engine).
using AnimationOrTween;
using UnityEngine;

// A click plays the tweens of tweenTarget in playDirection. As in NGUI, an inactive target is
// enabled first when ifDisabledOnPlay says so, else left alone; it is disabled once its tweens end
// in the direction that disableWhenFinished names (at once when it has none).
public class UIButtonTween : MonoBehaviour {
  public GameObject tweenTarget;
  public Direction playDirection = Direction.Forward;
  public EnableCondition ifDisabledOnPlay = EnableCondition.DoNothing;
  public DisableCondition disableWhenFinished = DisableCondition.DoNotDisable;

  UITweener[] mTweens;

  void OnClick() {
    if (enabled) Play(true);
  }

  // Forward plays in playDirection, backward in the opposite one (Toggle either way).
  public void Play(bool forward) {
    if (!tweenTarget.activeInHierarchy) {
      if (ifDisabledOnPlay != EnableCondition.EnableThenPlay) return;
      tweenTarget.SetActive(true);
    }
    mTweens = tweenTarget.GetComponents<UITweener>();
    if (mTweens.Length == 0 && disableWhenFinished != DisableCondition.DoNotDisable) tweenTarget.SetActive(false);
    Direction dir = forward ? playDirection : (Direction)(-(int)playDirection);
    foreach (UITweener tw in mTweens) {
      if (dir == Direction.Toggle) tw.Toggle();
      else tw.Play(dir == Direction.Forward);
    }
  }

  void Update() {
    if (disableWhenFinished == DisableCondition.DoNotDisable || mTweens == null) return;
    bool properDirection = true;
    foreach (UITweener tw in mTweens) {
      if (tw.enabled) return;
      if ((int)tw.direction != (int)disableWhenFinished) properDirection = false;
    }
    if (properDirection) tweenTarget.SetActive(false);
    mTweens = null;
  }
}
