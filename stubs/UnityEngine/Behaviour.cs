// Stand-in for Unity's Behaviour (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public class Behaviour : Component {
  internal bool m_enabled = true;

  public bool enabled {
    get => m_enabled;
    set {
      if (m_enabled == value) return;
      m_enabled = value;
      if (this is MonoBehaviour mb && !m_destroyed && (object)m_go != null) {
        if (value) { if (m_go.activeInHierarchy) EngineLoop.AwakeAndEnable(mb); }
        else EngineLoop.Disable(mb);
      }
    }
  }
  public bool isActiveAndEnabled => m_enabled && !m_destroyed && (object)m_go != null && m_go.activeInHierarchy;
}
