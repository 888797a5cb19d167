// Stand-in for Unity's MonoBehaviour (headless, for running the game's scripts outside the engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class MonoBehaviour : Behaviour {
  internal bool m_awoken, m_started, m_enableCalled, m_destroying;
  internal ScriptInfo m_info;
  internal List<Coroutine> m_coroutines;

  internal ScriptInfo Info => m_info ??= ScriptInfo.Of(GetType());

  public Coroutine StartCoroutine(IEnumerator routine) {
    if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
    if (m_destroyed || (object)m_go == null || !m_go.activeInHierarchy) {
      Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
      return null;
    }
    return EngineLoop.StartCoroutine(this, routine);
  }

  internal void StopAllCoroutinesInternal() {
    if (m_coroutines == null) return;
    foreach (var c in m_coroutines) c.m_done = true;
    m_coroutines.Clear();
  }
}
