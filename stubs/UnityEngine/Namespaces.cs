// Stand-in for the engine namespaces that src/ names in `using` lines but takes nothing from.
namespace UnityEngine.Events {
  public delegate void UnityAction();
}

namespace UnityEngine.UI {
  public class Graphic : UnityEngine.MonoBehaviour { }
}
