// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and AnimationEvent (headless, for running the game's scripts outside the engine).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

public class AnimationEvent {
  public float time { get; set; }
  public string functionName { get; set; } = "";
  public int intParameter { get; set; }
  public float floatParameter { get; set; }
  public string stringParameter { get; set; } = "";
  public Object objectReferenceParameter { get; set; }
}

// No curves: the host gives a clip its length (Unity computes it from the curves).
public class AnimationClip : Object {
  readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

  public float length { get; set; }
  public WrapMode wrapMode { get; set; }

  public void AddEvent(AnimationEvent evt) {
    int i = eventList.Count;
    while (i > 0 && eventList[i - 1].time > evt.time) i--;
    eventList.Insert(i, evt);
  }

  internal List<AnimationEvent> EventList => eventList;
}

public class AnimationState {
  internal readonly Animation owner;
  bool on;
  internal bool justStarted;

  internal AnimationState(Animation owner, AnimationClip clip, string name) {
    this.owner = owner;
    this.clip = clip;
    this.name = name;
    wrapMode = clip.wrapMode;
  }

  public string name { get; set; }
  public AnimationClip clip { get; }
  public float time { get; set; }
  public float speed { get; set; } = 1f;
  public float weight { get; set; }
  public int layer { get; set; }
  public WrapMode wrapMode { get; set; }
  public float length => clip.length;

  public bool enabled {
    get => on;
    set {
      if (value && !on) justStarted = true;
      on = value;
    }
  }

  internal void Halt() {
    on = false;
    time = 0f;
  }
}

// Named states whose time advances with the frame loop (AdvanceAll); a state passing one of its
// clip's events in the direction of play sends it as a message to the GameObject.
public class Animation : Behaviour {
  readonly List<AnimationState> states = new List<AnimationState>();
  AnimationClip defaultClip;
  bool autoPlayDone;

  public bool playAutomatically { get; set; } = true;
  public WrapMode wrapMode { get; set; }

  public AnimationClip clip {
    get => defaultClip;
    set {
      defaultClip = value;
      if (value != null && this[value.name] == null) AddClip(value, value.name);
    }
  }

  public AnimationState this[string name] {
    get {
      foreach (AnimationState s in states) if (s.name == name) return s;
      return null;
    }
  }

  public void AddClip(AnimationClip clip, string newName) {
    AnimationState old = this[newName];
    if (old != null) states.Remove(old);
    states.Add(new AnimationState(this, clip, newName));
  }

  public bool isPlaying {
    get {
      foreach (AnimationState s in states) if (s.enabled) return true;
      return false;
    }
  }

  public bool IsPlaying(string name) {
    AnimationState s = this[name];
    return s != null && s.enabled;
  }

  public bool Play() => defaultClip != null && Play(defaultClip.name);

  public bool Play(string animation) {
    AnimationState st = this[animation];
    if (st == null) {
      Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
      return false;
    }
    foreach (AnimationState s in states) if (s != st && s.layer == st.layer && s.enabled) s.Halt();
    st.enabled = true;
    st.weight = 1f;
    return true;
  }

  public void Stop() {
    foreach (AnimationState s in states) s.Halt();
  }

  internal static void AdvanceAll(float dt) {
    foreach (Animation a in FindObjectsOfType<Animation>()) {
      if (a.enabled && a.gameObject.activeInHierarchy) a.Advance(dt);
    }
  }

  void Advance(float dt) {
    if (!autoPlayDone) {
      autoPlayDone = true;
      if (playAutomatically && defaultClip != null && !isPlaying) Play();
    }
    foreach (AnimationState s in states.ToArray()) {
      if (!s.enabled) continue;
      Step(s, dt);
    }
  }

  WrapMode Mode(AnimationState s) {
    if (s.wrapMode != WrapMode.Default) return s.wrapMode;
    return wrapMode != WrapMode.Default ? wrapMode : WrapMode.Once;
  }

  // Times within this of an event count as reaching it, so float steps that sum to an event's
  // time (50 steps of 0.02 to 1) land on it.
  const float Eps = 1e-5f;

  // Sends the events whose times the state passes during this step, in the order of play: those
  // in (t0, t1] going forward, [t1, t0) going backward, including t0 on the first step after the
  // state starts playing. Loop and PingPong keep time running on, past the clip's ends.
  void Step(AnimationState s, float dt) {
    float t0 = s.time, t1 = t0 + dt * s.speed, len = s.length;
    bool forward = s.speed >= 0f, inclusive = s.justStarted;
    s.justStarted = false;
    WrapMode mode = Mode(s);
    var due = new List<(double at, double cycle, int idx, AnimationEvent e)>();
    List<AnimationEvent> events = s.clip.EventList;

    if (mode == WrapMode.Loop || mode == WrapMode.PingPong) {
      s.time = t1;
      if (len > 0f) {
        double lo = Math.Min(t0, t1) - Eps, hi = Math.Max(t0, t1) + Eps, period = mode == WrapMode.Loop ? len : 2.0 * len;
        for (int i = 0; i < events.Count; i++) {
          float te = events[i].time;
          for (double k = Math.Ceiling((lo - te) / period); te + k * period <= hi; k++) due.Add((te + k * period, k, i, events[i]));
          if (mode == WrapMode.PingPong && te > 0f && te < len)
            for (double k = Math.Ceiling((lo + te) / period); k * period - te <= hi; k++) due.Add((k * period - te, k, i, events[i]));
        }
        // At a loop's seam the end of one cycle and the start of the next share a time: when play
        // starts there, only the events of the cycle being entered are at the start.
        if (inclusive && mode == WrapMode.Loop) {
          double startCycle = forward ? Math.Floor(t0 / len + Eps) : Math.Ceiling(t0 / len - Eps) - 1;
          due.RemoveAll(d => Math.Abs(d.at - t0) <= Eps && d.cycle != startCycle);
        }
      }
    } else {
      bool end = false;
      if (forward && t1 >= len - Eps) { t1 = len; end = true; }
      if (!forward && t1 <= Eps) { t1 = 0f; end = true; }
      s.time = t1;
      for (int i = 0; i < events.Count; i++) due.Add((events[i].time, 0, i, events[i]));
      if (end && mode != WrapMode.ClampForever) s.Halt();
    }

    due.RemoveAll(d => forward
      ? !((inclusive ? d.at >= t0 - Eps : d.at > t0 + Eps) && d.at <= t1 + Eps)
      : !((inclusive ? d.at <= t0 + Eps : d.at < t0 - Eps) && d.at >= t1 - Eps));
    due.Sort((a, b) => {
      int c = forward ? a.at.CompareTo(b.at) : b.at.CompareTo(a.at);
      if (c == 0) c = forward ? a.cycle.CompareTo(b.cycle) : b.cycle.CompareTo(a.cycle);
      return c != 0 ? c : a.idx.CompareTo(b.idx);
    });
    foreach (var d in due) {
      if (this == null) return;
      Fire(d.e);
    }
  }

  void Fire(AnimationEvent e) {
    if (string.IsNullOrEmpty(e.functionName)) return;
    object arg = null;
    Type p = ReceiverParameter(e.functionName);
    if (p == typeof(int)) arg = e.intParameter;
    else if (p == typeof(float)) arg = e.floatParameter;
    else if (p == typeof(string)) arg = e.stringParameter;
    else if (p == typeof(AnimationEvent)) arg = e;
    else if (p != null && typeof(Object).IsAssignableFrom(p)) arg = e.objectReferenceParameter;
    gameObject.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
  }

  // The parameter type of the first receiving method found on the GameObject's MonoBehaviours.
  Type ReceiverParameter(string functionName) {
    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
      for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
        foreach (MethodInfo m in t.GetMethods(flags)) {
          if (m.Name != functionName) continue;
          ParameterInfo[] ps = m.GetParameters();
          if (ps.Length == 1) return ps[0].ParameterType;
          if (ps.Length == 0) return null;
        }
      }
    }
    return null;
  }
}
