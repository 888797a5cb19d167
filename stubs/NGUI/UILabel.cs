// Stand-in for NGUI's UILabel (headless, for running the game's scripts outside the engine).
using UnityEngine;

public class UILabel : UIWidget {
  [SerializeField] string mText = "";

  // As in NGUI, a null text is ignored.
  public string text {
    get { return mText; }
    set { if (value != null) mText = value; }
  }
}
