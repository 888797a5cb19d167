// Stand-in for NGUI's UISlider (headless, for running the game's scripts outside the engine).
using UnityEngine;

// The host sets sliderValue directly instead of dragging. A change of the (stepped) value is sent
// to eventReceiver as a float; Start sends the current value, as NGUI's does.
public class UISlider : MonoBehaviour {
  public static UISlider current;

  public GameObject eventReceiver;
  public string functionName = "OnSliderChange";
  public int numberOfSteps;
  [SerializeField] float rawValue = 1f;
  [SerializeField] Vector2 mSize = Vector2.zero;

  public Vector2 fullSize { get { return mSize; } set { mSize = value; } }

  public float sliderValue {
    get {
      if (numberOfSteps <= 1) return rawValue;
      return Mathf.Round(rawValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
    }
    set { Set(value, false); }
  }

  void Start() {
    Set(rawValue, true);
  }

  void Set(float input, bool force) {
    float val = Mathf.Clamp01(input);
    if (val < 0.001f) val = 0f;
    float prev = sliderValue;
    rawValue = val;
    float next = sliderValue;
    if ((force || prev != next) && eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
      UISlider prevCurrent = current;
      current = this;
      eventReceiver.SendMessage(functionName, next, SendMessageOptions.DontRequireReceiver);
      current = prevCurrent;
    }
  }
}
