// Stand-in for NGUI's UIWidget (headless, for running the game's scripts outside the engine).
using UnityEngine;

// State only, nothing is drawn. As in NGUI 2, a widget is a quad centred on its transform, sized
// by the transform's scale.
public class UIWidget : MonoBehaviour {
  [SerializeField] Color mColor = Color.white;
  [SerializeField] int mDepth;
  [SerializeField] Material mMat;

  public Color color { get { return mColor; } set { mColor = value; } }
  public float alpha { get { return mColor.a; } set { mColor.a = value; } }
  public int depth { get { return mDepth; } set { mDepth = value; } }
  public Material material { get { return mMat; } set { mMat = value; } }
}
