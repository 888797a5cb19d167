// Stand-in for Unity's yield instructions and Coroutine (headless, for running the game's scripts outside the engine).
using System.Collections;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction {
  internal float m_Seconds;
  public WaitForSeconds(float seconds) { m_Seconds = seconds; }
}

public sealed class WaitForFixedUpdate : YieldInstruction { }

public sealed class WaitForEndOfFrame : YieldInstruction { }

internal enum CoroutineWait { None, Frame, Seconds, FixedUpdate, EndOfFrame, Child }

public sealed class Coroutine : YieldInstruction {
  internal MonoBehaviour m_owner;
  internal IEnumerator m_routine;
  internal bool m_done;
  internal CoroutineWait m_wait;
  internal double m_until;
  internal int m_frame;
  internal long m_seq;
  internal Coroutine m_parent;
  internal Coroutine() { }
}
