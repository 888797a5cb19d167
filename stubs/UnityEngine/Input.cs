// Stand-in for Unity's Input (headless, for running the game's scripts outside the engine).
// The host sets the values (SetAxis, SimulateKeyDown, ...).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Input {
  static readonly Dictionary<string, float> s_axes = new();
  static HashSet<KeyCode> s_keysDown = new(), s_keysUp = new();
  static HashSet<string> s_buttonsDown = new(), s_buttonsUp = new();

  public static Vector3 mousePosition { get; private set; }
  public static Vector3 acceleration { get; private set; }

  public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;
  public static float GetAxisRaw(string axisName) => GetAxis(axisName);
  public static bool GetButton(string buttonName) => s_buttonsDown.Contains(buttonName);
  public static bool GetButtonDown(string buttonName) => s_buttonsDown.Contains(buttonName);
  public static bool GetButtonUp(string buttonName) => s_buttonsUp.Contains(buttonName);
  public static bool GetKey(KeyCode key) => s_keysDown.Contains(key);
  public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
  public static bool GetKeyUp(KeyCode key) => s_keysUp.Contains(key);
  public static bool GetKey(string name) => GetKey(ToKeyCode(name));
  public static bool GetKeyDown(string name) => GetKeyDown(ToKeyCode(name));
  public static bool GetKeyUp(string name) => GetKeyUp(ToKeyCode(name));
  public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
  public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
  public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

  static KeyCode ToKeyCode(string name) {
    var n = (name ?? "").Replace(" ", "").ToLowerInvariant();
    if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
    if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
    if (n == "enter") n = "return";
    return Enum.TryParse(n, true, out KeyCode k) ? k : KeyCode.None;
  }

  public static void SetAxis(string name, float value) => s_axes[name] = value;
  public static void SimulateKeyDown(KeyCode key) => s_keysDown.Add(key);
  public static void SimulateButtonDown(string name) => s_buttonsDown.Add(name);
  public static void SetMousePosition(Vector3 position) => mousePosition = position;
  public static void SetAcceleration(Vector3 value) => acceleration = value;
  public static void ResetAll() {
    s_axes.Clear(); s_keysDown.Clear(); s_keysUp.Clear(); s_buttonsDown.Clear(); s_buttonsUp.Clear();
    mousePosition = Vector3.zero; acceleration = Vector3.zero;
  }

  internal static void EndFrame() {
    (s_keysUp, s_keysDown) = (s_keysDown, s_keysUp);
    s_keysDown.Clear();
    (s_buttonsUp, s_buttonsDown) = (s_buttonsDown, s_buttonsUp);
    s_buttonsDown.Clear();
  }
}
