// Stand-in for NGUI's TweenColor (headless, for running the game's scripts outside the engine).
using UnityEngine;

// Tweens the colour of the first widget on its object or below; without one it keeps the colour.
public class TweenColor : UITweener {
  public Color from = Color.white;
  public Color to = Color.white;

  [SerializeField] Color mColor = Color.white;

  public Color color {
    get {
      UIWidget w = GetComponentInChildren<UIWidget>();
      return w != null ? w.color : mColor;
    }
    set {
      mColor = value;
      UIWidget w = GetComponentInChildren<UIWidget>();
      if (w != null) w.color = value;
    }
  }

  protected override void OnUpdate(float factor, bool isFinished) {
    color = Color.Lerp(from, to, factor);
  }
}
