// Stand-in for Unity's player loop (headless, for running the game's scripts outside the engine).
// EngineLoop is the host's API: RunFrame, RunFrames, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public static class EngineLoop {
  public static int ExceptionCount;
  internal static int s_hierarchyVersion = 1;

  internal static readonly List<GameObject> s_gameObjects = new();
  static readonly List<MonoBehaviour> s_behaviours = new();
  static readonly Dictionary<Type, List<Component>> s_byType = new();
  static readonly Dictionary<Type, Type[]> s_matching = new();
  static readonly List<Coroutine> s_coroutines = new();
  internal static readonly List<(Object obj, double due)> pendingDestroys = new();
  static int s_deadObjects, s_deadBehaviours, s_deadComponents, s_components;
  static long s_seq;

  public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

  public static void RunFrame() {
    Time.BeginFrame();
    Compact();
    foreach (var b in s_behaviours.ToArray()) {
      if (b.m_started || !b.m_awoken || !b.isActiveAndEnabled) continue;
      b.m_started = true;
      var mi = b.Info.Start;
      if (mi != null && Messages.Call(b, mi) is IEnumerator e) b.StartCoroutine(e);
    }
    float fdt = Time.fixedDeltaTime;
    while (fdt > 0f && Time.s_fixedTime + fdt <= Time.s_time + 1e-7) {
      Time.s_fixedTime += fdt;
      Time.s_inFixed = true;
      try {
        CallAll(i => i.FixedUpdate);
        try { Physics.Simulate(fdt); } catch (Exception ex) { Report(ex); }
        Resume(CoroutineWait.FixedUpdate);
      } finally { Time.s_inFixed = false; }
    }
    CallAll(i => i.Update);
    Resume(CoroutineWait.Frame);
    try { Animation.AdvanceAll(Time.deltaTime); } catch (Exception ex) { Report(ex); }
    CallAll(i => i.LateUpdate);
    Resume(CoroutineWait.EndOfFrame);
    RunDestroys();
    Input.EndFrame();
    Time.s_frameCount++;
  }

  public static void Reset() {
    foreach (var go in s_gameObjects) {
      go.m_destroyed = true;
      foreach (var c in go.m_components) c.m_destroyed = true;
    }
    foreach (var c in s_coroutines) c.m_done = true;
    s_hierarchyVersion++;
    s_byType.Clear(); s_matching.Clear(); s_components = s_deadComponents = 0;
    s_gameObjects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); pendingDestroys.Clear();
    s_deadObjects = s_deadBehaviours = 0;
    Resources.Clear();
    Time.Reset();
    Input.ResetAll();
    ExceptionCount = 0;
  }

  internal static void Report(Exception e) {
    ExceptionCount++;
    Debug.LogException(e);
  }

  internal static void Register(GameObject go) => s_gameObjects.Add(go);
  internal static void Register(Component c) {
    if (c is MonoBehaviour b) s_behaviours.Add(b);
    var t = c.GetType();
    if (!s_byType.TryGetValue(t, out var list)) { s_byType[t] = list = new List<Component>(); s_matching.Clear(); }
    list.Add(c);
    s_components++;
  }

  static void Compact() {
    if (s_deadObjects > 64 && s_deadObjects * 4 > s_gameObjects.Count) {
      s_gameObjects.RemoveAll(g => g.m_destroyed); s_deadObjects = 0;
    }
    if (s_deadBehaviours > 64 && s_deadBehaviours * 4 > s_behaviours.Count) {
      s_behaviours.RemoveAll(b => b.m_destroyed); s_deadBehaviours = 0;
    }
    if (s_deadComponents > 64 && s_deadComponents * 4 > s_components) {
      foreach (var list in s_byType.Values) list.RemoveAll(c => c.m_destroyed);
      s_components -= s_deadComponents; s_deadComponents = 0;
    }
    s_coroutines.RemoveAll(c => c.m_done);
  }

  static void CallAll(Func<ScriptInfo, MethodInfo> pick) {
    foreach (var b in s_behaviours.ToArray()) {
      if (!b.m_started) continue;
      var mi = pick(b.Info);
      if (mi != null && b.isActiveAndEnabled) Messages.Call(b, mi);
    }
  }

  internal static void AwakeAndEnable(MonoBehaviour mb) {
    if (!mb.m_awoken) {
      mb.m_awoken = true;
      var mi = mb.Info.Awake;
      // An Awake that returns an IEnumerator is started as a coroutine here, while Unity does not
      // run Awake as a coroutine.
      if (mi != null && Messages.Call(mb, mi) is IEnumerator e) mb.StartCoroutine(e);
    }
    if (mb.m_enabled && !mb.m_enableCalled && !mb.m_destroyed && mb.m_go.activeInHierarchy) {
      mb.m_enableCalled = true;
      var mi = mb.Info.OnEnable;
      if (mi != null) Messages.Call(mb, mi);
    }
  }

  internal static void Disable(MonoBehaviour mb) {
    if (!mb.m_enableCalled) return;
    mb.m_enableCalled = false;
    var mi = mb.Info.OnDisable;
    if (mi != null) Messages.Call(mb, mi);
  }

  // Destroys now: OnDisable, OnDestroy (for scripts that were awakened), children with their parent.
  internal static void DestroyNow(Object obj) {
    if (obj.m_destroyed) return;
    if (obj is GameObject go) {
      if (go.m_destroying) return;
      MarkDestroying(go);
      if (go.activeInHierarchy) GameObject.DeactivateTree(go);
      CallOnDestroy(go);
      var parent = go.m_transform.m_parent;
      if ((object)parent != null) parent.m_children.Remove(go.m_transform);
      go.m_transform.m_parent = null;
      MarkDestroyed(go);
    } else if (obj is Transform) {
      Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
    } else if (obj is Component c) {
      if (c is MonoBehaviour mb) {
        if (mb.m_destroying) return;
        mb.m_destroying = true;
        Disable(mb);
        if (mb.m_awoken && mb.Info.OnDestroy != null) Messages.Call(mb, mb.Info.OnDestroy);
        mb.StopAllCoroutinesInternal();
        s_deadBehaviours++;
      }
      c.m_destroyed = true;
      s_deadComponents++;
      c.m_go?.m_components.Remove(c);
    } else {
      obj.m_destroyed = true;
    }
  }

  static void MarkDestroying(GameObject go) {
    go.m_destroying = true;
    foreach (var c in go.m_components) if (c is MonoBehaviour mb) mb.m_destroying = true;
    foreach (var child in go.m_transform.m_children) MarkDestroying(child.m_go);
  }

  static void CallOnDestroy(GameObject go) {
    foreach (var c in go.m_components.ToArray())
      if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken && mb.Info.OnDestroy != null) Messages.Call(mb, mb.Info.OnDestroy);
    foreach (var child in go.m_transform.m_children.ToArray()) CallOnDestroy(child.m_go);
  }

  static void MarkDestroyed(GameObject go) {
    go.m_destroyed = true;
    s_hierarchyVersion++;
    s_deadObjects++;
    s_deadComponents += go.m_components.Count;
    foreach (var c in go.m_components) {
      if (c is MonoBehaviour mb && !mb.m_destroyed) {
        mb.StopAllCoroutinesInternal();
        s_deadBehaviours++;
      }
      c.m_destroyed = true;
    }
    foreach (var child in go.m_transform.m_children) MarkDestroyed(child.m_go);
  }

  static void RunDestroys() {
    for (int round = 0; round < 8 && pendingDestroys.Count > 0; round++) {
      var due = new List<Object>();
      pendingDestroys.RemoveAll(p => {
        if (p.due > Time.s_time + 1e-5) return false;
        due.Add(p.obj); return true;
      });
      if (due.Count == 0) break;
      foreach (var o in due) if (!o.m_destroyed) DestroyNow(o);
    }
  }

  internal static List<Object> FindAll(Type type, bool first) {
    var list = new List<Object>();
    if (type.IsAssignableFrom(typeof(GameObject)))
      foreach (var go in s_gameObjects) {
        if (go.m_destroyed || !go.activeInHierarchy) continue;
        list.Add(go);
        if (first) return list;
      }
    if (!s_matching.TryGetValue(type, out var types)) {
      var found = new List<Type>();
      foreach (var t in s_byType.Keys) if (type.IsAssignableFrom(t)) found.Add(t);
      s_matching[type] = types = found.ToArray();
    }
    foreach (var t in types)
      foreach (var c in s_byType[t]) {
        if (c.m_destroyed || (object)c.m_go == null || !c.m_go.activeInHierarchy) continue;
        list.Add(c);
        if (first) return list;
      }
    return list;
  }

  // Coroutines.
  internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
    var c = new Coroutine { m_owner = owner, m_routine = routine };
    (owner.m_coroutines ??= new List<Coroutine>()).Add(c);
    s_coroutines.Add(c);
    Step(c);
    return c;
  }

  static void Step(Coroutine c) {
    while (!c.m_done) {
      c.m_wait = CoroutineWait.None;
      bool more;
      try { more = c.m_routine.MoveNext(); } catch (Exception e) { Report(e); more = false; }
      if (c.m_done) return;
      if (!more) { Finish(c); return; }
      c.m_seq = ++s_seq;
      object y = c.m_routine.Current;
      Coroutine child = y as Coroutine;
      if (y is IEnumerator e2) child = StartCoroutine(c.m_owner, e2);
      if (child != null) {
        if (child.m_done) continue;
        c.m_wait = CoroutineWait.Child; child.m_parent = c;
      } else if (y is WaitForSeconds w) {
        c.m_wait = CoroutineWait.Seconds; c.m_until = Time.s_time + w.m_Seconds; c.m_frame = Time.s_frameCount + 1;
      } else if (y is WaitForFixedUpdate) {
        c.m_wait = CoroutineWait.FixedUpdate;
      } else if (y is WaitForEndOfFrame) {
        c.m_wait = CoroutineWait.EndOfFrame;
      } else {
        c.m_wait = CoroutineWait.Frame; c.m_frame = Time.s_frameCount + 1;
      }
      return;
    }
  }

  static void Finish(Coroutine c) {
    c.m_done = true;
    c.m_owner.m_coroutines?.Remove(c);
    var p = c.m_parent;
    if (p != null && !p.m_done && p.m_wait == CoroutineWait.Child) Step(p);
  }

  static void Resume(CoroutineWait kind) {
    long mark = s_seq;
    foreach (var c in s_coroutines.ToArray()) {
      if (c.m_done || c.m_seq > mark) continue;
      bool go = c.m_wait == kind || (kind == CoroutineWait.Frame && c.m_wait == CoroutineWait.Seconds);
      if (!go) continue;
      if (c.m_wait == CoroutineWait.Frame && Time.s_frameCount < c.m_frame) continue;
      if (c.m_wait == CoroutineWait.Seconds && (Time.s_frameCount < c.m_frame || Time.s_time < c.m_until - 1e-5)) continue;
      Step(c);
    }
  }
}

// The engine's message methods of a script type, found by reflection (any visibility, most-derived wins).
internal sealed class ScriptInfo {
  static readonly Dictionary<Type, ScriptInfo> s_cache = new();
  internal MethodInfo Awake, Start, Update, FixedUpdate, LateUpdate, OnEnable, OnDisable, OnDestroy;

  internal static ScriptInfo Of(Type t) {
    if (s_cache.TryGetValue(t, out var info)) return info;
    info = new ScriptInfo {
      Awake = Messages.FindNoArg(t, "Awake"), Start = Messages.FindNoArg(t, "Start"), Update = Messages.FindNoArg(t, "Update"),
      FixedUpdate = Messages.FindNoArg(t, "FixedUpdate"), LateUpdate = Messages.FindNoArg(t, "LateUpdate"),
      OnEnable = Messages.FindNoArg(t, "OnEnable"), OnDisable = Messages.FindNoArg(t, "OnDisable"), OnDestroy = Messages.FindNoArg(t, "OnDestroy"),
    };
    s_cache[t] = info;
    return info;
  }
}

// SendMessage and calls into scripts with the engine's exception handling.
internal static class Messages {
  const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
  static readonly Dictionary<(Type, string), MethodInfo[]> s_targets = new();
  static readonly Dictionary<(Type, string), MethodInfo> s_noArg = new();

  internal static MethodInfo FindNoArg(Type type, string name) {
    if (name == null) return null;
    if (s_noArg.TryGetValue((type, name), out var mi)) return mi;
    for (var t = type; t != null && mi == null; t = t.BaseType) mi = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
    s_noArg[(type, name)] = mi;
    return mi;
  }

  static MethodInfo[] Targets(Type type, string name) {
    if (s_targets.TryGetValue((type, name), out var arr)) return arr;
    var list = new List<MethodInfo>();
    for (var t = type; t != null; t = t.BaseType)
      foreach (var m in t.GetMethods(Flags))
        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
          && !list.Exists(x => SameSignature(x, m))) list.Add(m);
    s_targets[(type, name)] = arr = list.ToArray();
    return arr;
  }

  static bool SameSignature(MethodInfo a, MethodInfo b) {
    var pa = a.GetParameters(); var pb = b.GetParameters();
    return pa.Length == pb.Length && (pa.Length == 0 || pa[0].ParameterType == pb[0].ParameterType);
  }

  internal static object Call(object target, MethodInfo mi, params object[] args) {
    try { return mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null); }
    catch (Exception e) { EngineLoop.Report(e); return null; }
  }

  internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options) {
    if (go == null || !go.activeInHierarchy) return;
    bool received = SendTree(go, name, value, hasValue);
    if (!received && options == SendMessageOptions.RequireReceiver)
      Debug.LogError("SendMessage " + name + " has no receiver!");
  }

  static bool SendTree(GameObject go, string name, object value, bool hasValue) {
    bool received = false;
    foreach (var c in go.m_components.ToArray()) {
      if (!(c is MonoBehaviour mb) || mb.m_destroyed || name == null) continue;
      var methods = Targets(mb.GetType(), name);
      if (methods.Length == 0) continue;
      received = true;
      MethodInfo noArg = null, withArg = null;
      object arg = null;
      foreach (var m in methods) {
        var ps = m.GetParameters();
        if (ps.Length == 0) { noArg ??= m; continue; }
        if (withArg != null) continue;
        if (TryArg(ps[0].ParameterType, value, out arg)) withArg = m;
      }
      var target = hasValue ? withArg ?? noArg : noArg ?? withArg;
      if (target == null) {
        Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name + ": no overload takes the given value.");
        continue;
      }
      if (target.GetParameters().Length == 0) Call(mb, target);
      else Call(mb, target, hasValue ? arg : Default(target.GetParameters()[0].ParameterType));
    }
    return received;
  }

  static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

  static bool TryArg(Type pt, object value, out object arg) {
    arg = value;
    if (value == null) { arg = Default(pt); return !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null; }
    if (pt.IsInstanceOfType(value)) return true;
    if (pt.IsPrimitive && value.GetType().IsPrimitive) {
      try { arg = Convert.ChangeType(value, pt); return true; } catch { return false; }
    }
    return false;
  }
}
