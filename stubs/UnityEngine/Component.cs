// Stand-in for Unity's Component (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine;

public class Component : Object {
  [ThreadStatic] internal static GameObject s_constructing;
  internal GameObject m_go;

  public Component() { m_go = s_constructing; }

  public GameObject gameObject => m_go;
  public Transform transform => m_go?.m_transform;
  internal override string GetName() => (object)m_go != null ? m_go.m_name : m_name;
  internal override void SetName(string value) { if ((object)m_go != null) m_go.m_name = value ?? ""; else m_name = value ?? ""; }
  public string tag { get => m_go.tag; set => m_go.tag = value; }

  public T GetComponent<T>() => m_go.GetComponent<T>();
  public Component GetComponent(Type type) => m_go.GetComponent(type);
  public T[] GetComponents<T>() => m_go.GetComponents<T>();
  public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();
  public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);
  public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();
  public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
  public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();

  public void SendMessage(string methodName, SendMessageOptions options) => m_go.SendMessage(methodName, options);
  public void SendMessage(string methodName, object value, SendMessageOptions options) => m_go.SendMessage(methodName, value, options);
}
