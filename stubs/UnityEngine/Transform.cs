// Stand-in for Unity's Transform (headless, for running the game's scripts outside the engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World, Self }

public class Transform : Component, IEnumerable {
  internal Vector3 m_localPosition;
  internal Quaternion m_localRotation = Quaternion.identity;
  internal Vector3 m_localScale = Vector3.one;
  internal Transform m_parent;
  internal readonly List<Transform> m_children = new();

  internal Transform() { }

  public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
  public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
  public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
  public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

  public Vector3 position {
    get => (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
    set => m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value);
  }
  public Quaternion rotation {
    get => (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
    set => m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
  }
  public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
  public Vector3 lossyScale => (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

  public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
  public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
  public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

  public Transform parent { get => m_parent; set => SetParent(value, true); }
  public Transform root { get { var t = this; while ((object)t.m_parent != null) t = t.m_parent; return t; } }
  public int childCount => m_children.Count;
  /// <summary>
  /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity throws a
  /// UnityException saying the child is out of bounds.
  /// </summary>
  public Transform GetChild(int index) => m_children[index];

  public void SetParent(Transform parent) => SetParent(parent, true);
  public void SetParent(Transform parent, bool worldPositionStays) {
    if (parent == null) parent = null;
    if ((object)parent == m_parent) return;
    for (var t = parent; (object)t != null; t = t.m_parent)
      if (t == this) { Debug.LogError("SetParent: a transform can't be its own ancestor."); return; }
    Vector3 pos = position, scale = lossyScale;
    Quaternion rot = rotation;
    bool was = m_go.activeInHierarchy;
    m_parent?.m_children.Remove(this);
    m_parent = parent;
    parent?.m_children.Add(this);
    EngineLoop.s_hierarchyVersion++;
    if (worldPositionStays) {
      position = pos; rotation = rot;
      m_localScale = (object)parent == null ? scale : Div(scale, parent.lossyScale);
    }
    bool now = m_go.activeInHierarchy;
    if (!was && now) GameObject.ActivateTree(m_go);
    else if (was && !now) GameObject.DeactivateTree(m_go);
  }

  public bool IsChildOf(Transform parent) {
    for (var t = this; (object)t != null; t = t.m_parent) if (t == parent) return true;
    return false;
  }

  public Transform Find(string n) {
    var t = this;
    foreach (var part in n.Split('/')) {
      if (part.Length == 0) continue;
      Transform next = null;
      foreach (var c in t.m_children) if (!c.m_destroyed && c.m_go.m_name == part) { next = c; break; }
      if ((object)next == null) return null;
      t = next;
    }
    return t;
  }
  public Transform FindChild(string n) => Find(n);

  public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

  static Vector3 Div(Vector3 a, Vector3 s) =>
    new Vector3(s.x == 0f ? 0f : a.x / s.x, s.y == 0f ? 0f : a.y / s.y, s.z == 0f ? 0f : a.z / s.z);

  public Vector3 TransformPoint(Vector3 p) {
    var v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
    return (object)m_parent == null ? v : m_parent.TransformPoint(v);
  }
  public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
  public Vector3 InverseTransformPoint(Vector3 p) {
    if ((object)m_parent != null) p = m_parent.InverseTransformPoint(p);
    return Div(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
  }
  public Vector3 TransformDirection(Vector3 d) => rotation * d;
  public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
  public Vector3 TransformVector(Vector3 v) {
    v = m_localRotation * Vector3.Scale(m_localScale, v);
    return (object)m_parent == null ? v : m_parent.TransformVector(v);
  }
  public Vector3 InverseTransformVector(Vector3 v) {
    if ((object)m_parent != null) v = m_parent.InverseTransformVector(v);
    return Div(Quaternion.Inverse(m_localRotation) * v, m_localScale);
  }

  public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
  public void Rotate(Vector3 eulers, Space relativeTo) {
    var q = Quaternion.Euler(eulers);
    if (relativeTo == Space.Self) m_localRotation = m_localRotation * q;
    else { var r = rotation; rotation = r * (Quaternion.Inverse(r) * q * r); }
  }
  public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
  public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
  public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
  public void Rotate(Vector3 axis, float angle, Space relativeTo) {
    var worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
    rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
  }
  public void RotateAround(Vector3 point, Vector3 axis, float angle) {
    var q = Quaternion.AngleAxis(angle, axis);
    position = point + q * (position - point);
    rotation = q * rotation;
  }

  public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
  public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
  public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
  public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
    var dir = worldPosition - position;
    if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
  }

  public void Translate(Vector3 translation) => Translate(translation, Space.Self);
  public void Translate(Vector3 translation, Space relativeTo) =>
    position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
}
