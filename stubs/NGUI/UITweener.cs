// Stand-in for NGUI's UITweener (headless, for running the game's scripts outside the engine).
using AnimationOrTween;
using UnityEngine;

// The factor runs from 0 (from) to 1 (to) over `duration` seconds while the component is enabled;
// Play, Toggle and the end of a Once tween enable and disable it. Linear only.
public abstract class UITweener : MonoBehaviour {
  public enum Style { Once, Loop, PingPong }

  public Style style = Style.Once;
  public bool ignoreTimeScale = true;
  public float delay;
  public float duration = 1f;
  public int tweenGroup;
  public GameObject eventReceiver;
  public string callWhenFinished;

  float mFactor;
  float mSign = 1f;
  bool mStarted;
  float mStartTime;

  public float tweenFactor { get { return mFactor; } }
  public Direction direction { get { return mSign < 0f ? Direction.Reverse : Direction.Forward; } }

  void Update() {
    float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
    float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
    if (!mStarted) {
      mStarted = true;
      mStartTime = time + delay;
    }
    if (time < mStartTime) return;
    mFactor += duration > 0f ? mSign * dt / duration : mSign;
    if (style == Style.Loop) {
      if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
    }
    else if (style == Style.PingPong) {
      if (mFactor > 1f) {
        mFactor = 2f - mFactor;
        mSign = -mSign;
      }
      else if (mFactor < 0f) {
        mFactor = -mFactor;
        mSign = -mSign;
      }
      mFactor = Mathf.Clamp01(mFactor);
    }
    if (style == Style.Once && (mFactor >= 1f && mSign > 0f || mFactor <= 0f && mSign < 0f)) {
      mFactor = Mathf.Clamp01(mFactor);
      Sample(mFactor, true);
      // Disabled first, so that the receiver may play it again.
      enabled = false;
      if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) {
        eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
      }
    }
    else {
      Sample(mFactor, false);
    }
  }

  public void Sample(float factor, bool isFinished) {
    OnUpdate(Mathf.Clamp01(factor), isFinished);
  }

  protected abstract void OnUpdate(float factor, bool isFinished);

  public void Play(bool forward) {
    mSign = forward ? 1f : -1f;
    enabled = true;
  }

  // Plays back toward the start when not at the start, else forward.
  public void Toggle() {
    mSign = mFactor > 0f ? -1f : 1f;
    enabled = true;
  }

  // Back to the start of the current direction.
  public void Reset() {
    mStarted = false;
    mFactor = mSign < 0f ? 1f : 0f;
    Sample(mFactor, false);
  }

  // Non-stock: stops the tween at one end (0: from, 1: to) as if it had just played there, without
  // telling the receiver.
  public void Reset(int end) {
    mStarted = false;
    mFactor = end > 0 ? 1f : 0f;
    mSign = end > 0 ? 1f : -1f;
    Sample(mFactor, true);
    enabled = false;
  }
}
