// Stand-in for Unity's GameObject (headless, for running the game's scripts outside the engine).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public sealed class GameObject : Object {
  internal readonly List<Component> m_components = new();
  internal Transform m_transform;
  internal bool m_activeSelf = true;
  internal bool m_isAsset, m_destroying;
  internal int m_layer;
  internal string m_tag = "Untagged";

  public GameObject() : this("New Game Object") { }
  public GameObject(string name) {
    m_name = name ?? "";
    m_transform = (Transform)CreateComponent(typeof(Transform));
    EngineLoop.Register(this);
  }
  public GameObject(string name, params Type[] components) : this(name) {
    foreach (var t in components) AddComponent(t);
  }

  public Transform transform => m_transform;
  public GameObject gameObject => this;
  public bool activeSelf => m_activeSelf;
  int m_activeVersion;
  bool m_activeCached;
  public bool activeInHierarchy {
    get {
      if (m_activeVersion == EngineLoop.s_hierarchyVersion) return m_activeCached;
      var p = m_transform.m_parent;
      m_activeCached = m_activeSelf && !m_isAsset && !m_destroyed && ((object)p == null || p.m_go.activeInHierarchy);
      m_activeVersion = EngineLoop.s_hierarchyVersion;
      return m_activeCached;
    }
  }
  /// <summary>
  /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an error
  /// otherwise.
  /// </summary>
  public int layer { get => m_layer; set => m_layer = value; }
  /// <summary>
  /// Any string is accepted as a tag here, and null becomes Untagged, while Unity throws for a tag
  /// that is not defined in the project.
  /// </summary>
  public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
  public bool CompareTag(string tag) => m_tag == tag;

  public void SetActive(bool value) {
    if (m_activeSelf == value) return;
    bool was = activeInHierarchy;
    m_activeSelf = value;
    EngineLoop.s_hierarchyVersion++;
    bool now = activeInHierarchy;
    if (!was && now) ActivateTree(this);
    else if (was && !now) DeactivateTree(this);
  }

  // The subtree of go has just become active in the hierarchy: Awake (first time) and OnEnable.
  internal static void ActivateTree(GameObject go) {
    foreach (var c in go.m_components.ToArray()) {
      if (!go.activeInHierarchy) return;
      if (c is MonoBehaviour mb && !mb.m_destroyed) EngineLoop.AwakeAndEnable(mb);
    }
    foreach (var child in go.m_transform.m_children.ToArray())
      if (child.m_go.m_activeSelf && !child.m_destroyed && child.m_parent == go.m_transform && go.activeInHierarchy)
        ActivateTree(child.m_go);
  }

  // The subtree of go has just become inactive in the hierarchy: OnDisable, coroutines stopped.
  internal static void DeactivateTree(GameObject go) {
    foreach (var c in go.m_components.ToArray())
      if (c is MonoBehaviour mb && !mb.m_destroyed) {
        EngineLoop.Disable(mb);
        mb.StopAllCoroutinesInternal();
      }
    foreach (var child in go.m_transform.m_children.ToArray())
      if (child.m_go.m_activeSelf && !child.m_destroyed) DeactivateTree(child.m_go);
  }

  // Makes a component of the given type on this object, without any engine message.
  internal Component CreateComponent(Type type) {
    var prev = Component.s_constructing;
    Component.s_constructing = this;
    Component c;
    try { c = (Component)Cloner.NewInstance(type); }
    finally { Component.s_constructing = prev; }
    c.m_go = this;
    m_components.Add(c);
    EngineLoop.Register(c);
    return c;
  }

  public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
  public Component AddComponent(Type componentType) {
    if (componentType == typeof(Transform)) return m_transform;
    for (var t = componentType; t != null && t != typeof(Component); t = t.BaseType)
      foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), false))
        foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
          if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
    var c = CreateComponent(componentType);
    if (c is MonoBehaviour mb) {
      if (componentType.Assembly != Cloner.StubsAssembly) Cloner.Fill(mb, componentType, 0);
      if (activeInHierarchy) EngineLoop.AwakeAndEnable(mb);
    }
    return c;
  }

  public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
  public Component GetComponent(Type type) {
    foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
    return null;
  }
  public T[] GetComponents<T>() => Cast<T>(GetComponentsList(typeof(T), false, false));
  public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
  public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
  public Component GetComponentInChildren(Type type, bool includeInactive) {
    if (!includeInactive && !activeInHierarchy) return null;
    var c = GetComponent(type);
    if (c != null) return c;
    foreach (var child in m_transform.m_children) {
      if (child.m_destroyed) continue;
      c = child.m_go.GetComponentInChildren(type, includeInactive);
      if (c != null) return c;
    }
    return null;
  }
  public T[] GetComponentsInChildren<T>() => Cast<T>(GetComponentsList(typeof(T), true, false));
  public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(GetComponentsList(typeof(T), true, includeInactive));
  public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
  public Component GetComponentInParent(Type type) {
    for (var t = m_transform; (object)t != null; t = t.m_parent) {
      if (!t.m_go.activeInHierarchy) continue;
      var c = t.m_go.GetComponent(type);
      if (c != null) return c;
    }
    return null;
  }

  internal List<Component> GetComponentsList(Type type, bool children, bool includeInactive) {
    var list = new List<Component>();
    Collect(type, children, includeInactive, list);
    return list;
  }
  void Collect(Type type, bool children, bool includeInactive, List<Component> list) {
    if (children && !includeInactive && !activeInHierarchy) return;
    foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
    if (!children) return;
    foreach (var child in m_transform.m_children)
      if (!child.m_destroyed) child.m_go.Collect(type, true, includeInactive, list);
  }
  static T[] Cast<T>(List<Component> list) {
    var r = new T[list.Count];
    for (int i = 0; i < r.Length; i++) r[i] = (T)(object)list[i];
    return r;
  }

  public void SendMessage(string methodName, object value) => Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver);
  public void SendMessage(string methodName, SendMessageOptions options) => Messages.Send(this, methodName, null, false, options);
  public void SendMessage(string methodName, object value, SendMessageOptions options) => Messages.Send(this, methodName, value, true, options);

  public static GameObject Find(string name) {
    if (name == null) return null;
    if (name.IndexOf('/') < 0) {
      foreach (var go in EngineLoop.s_gameObjects)
        if (!go.m_destroyed && go.m_name == name && go.activeInHierarchy) return go;
      return null;
    }
    var parts = name.Trim('/').Split('/');
    foreach (var go in EngineLoop.s_gameObjects) {
      if (go.m_destroyed || (object)go.m_transform.m_parent != null || go.m_name != parts[0] || !go.activeInHierarchy) continue;
      var t = go.m_transform;
      for (int i = 1; i < parts.Length && (object)t != null; i++) {
        Transform next = null;
        foreach (var c in t.m_children)
          if (!c.m_destroyed && c.m_go.m_name == parts[i] && c.m_go.m_activeSelf) { next = c; break; }
        t = next;
      }
      if ((object)t != null) return t.m_go;
    }
    return null;
  }

  public static GameObject CreatePrimitive(PrimitiveType type) {
    var go = new GameObject(type.ToString());
    go.AddComponent<MeshFilter>();
    go.AddComponent<MeshRenderer>();
    // Plane and Quad get no collider here, while Unity gives both a MeshCollider.
    switch (type) {
      case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
      case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
      case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
    }
    return go;
  }
}
