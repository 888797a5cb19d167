// Stand-in for Unity's Debug (headless, for running the game's scripts outside the engine).
// Logs go to stderr.
using System;

namespace UnityEngine;

public static class Debug {
  static void Write(string prefix, object message) => Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));

  public static void Log(object message) => Write("", message);
  public static void LogWarning(object message) => Write("Warning: ", message);
  public static void LogError(object message) => Write("Error: ", message);
  public static void LogException(Exception exception) => Write("Exception: ", exception);
  public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
  public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
  public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
  /// <summary>
  /// These draw nothing here, unlike Unity, which shows the lines and rays in the editor's Scene
  /// view.
  /// </summary>
  public static void DrawLine(Vector3 start, Vector3 end) { }
  public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
  public static void DrawRay(Vector3 start, Vector3 dir) { }
  public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
}
