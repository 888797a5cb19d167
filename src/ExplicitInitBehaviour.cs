/*
 * Base for components that initialize on an explicit call. ComparisonFunc orders them by ascending
 * InitializationOrder, returning -1, 0 or 1.
 */
using UnityEngine;

public abstract class ExplicitInitBehaviour : MonoBehaviour {
  protected bool initialized;
  public int InitializationOrder = 100;

  // 0 -> left == right; 1 -> left > right; -1 -> left < right
  public static int ComparisonFunc(ExplicitInitBehaviour left, ExplicitInitBehaviour right) {
    if(left.InitializationOrder < right.InitializationOrder)
      return -1;
    if(left.InitializationOrder > right.InitializationOrder)
      return 1;
    return 0;
  }


  public abstract void ExplicitInit();
}
