// Stand-in for Unity's Input (headless, for running the game's scripts outside the engine).
// The host sets the values (SetAxis, SimulateKeyDown, ...).
using System.Collections.Generic;

namespace UnityEngine;

public static class Input {
  static readonly Dictionary<string, float> s_axes = new();
  static readonly HashSet<KeyCode> s_keysDown = new();
  static readonly HashSet<string> s_buttonsDown = new();

  public static Vector3 mousePosition { get; private set; }
  public static Vector3 acceleration { get; private set; }

  public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;
  /// <summary>
  /// Reads the same set as GetButtonDown, which EndFrame empties, so a simulated button counts only
  /// in its pressed frame; Unity keeps GetButton true while held.
  /// </summary>
  public static bool GetButton(string buttonName) => s_buttonsDown.Contains(buttonName);
  public static bool GetButtonDown(string buttonName) => s_buttonsDown.Contains(buttonName);
  public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);

  public static void SetAxis(string name, float value) => s_axes[name] = value;
  public static void SimulateKeyDown(KeyCode key) => s_keysDown.Add(key);
  public static void SimulateButtonDown(string name) => s_buttonsDown.Add(name);
  public static void ResetAll() {
    s_axes.Clear(); s_keysDown.Clear(); s_buttonsDown.Clear();
    mousePosition = Vector3.zero; acceleration = Vector3.zero;
  }

  internal static void EndFrame() {
    s_keysDown.Clear();
    s_buttonsDown.Clear();
  }
}
