// Stand-in for Unity's Time (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine;

public static class Time {
  /// <summary>
  /// Each frame advances a fixed 0.02 s, so unscaled and real time follow the frame count, not the
  /// wall clock as in Unity.
  /// </summary>
  internal const float FrameStep = 0.02f;
  internal static double s_time, s_fixedTime, s_unscaledTime, s_realtime;
  internal static float s_deltaTime = FrameStep;
  internal static int s_frameCount;
  internal static bool s_inFixed;
  static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;

  public static float deltaTime => s_inFixed ? s_fixedDeltaTime : s_deltaTime;
  public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = Math.Max(0.0001f, value); }
  public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
  public static float fixedTime => (float)s_fixedTime;
  public static float unscaledDeltaTime => FrameStep;
  public static float unscaledTime => (float)s_unscaledTime;
  public static float realtimeSinceStartup => (float)s_realtime;
  public static float timeSinceLevelLoad => time;
  public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Max(0f, value); }
  public static int frameCount => s_frameCount;

  internal static void BeginFrame() {
    s_deltaTime = FrameStep * s_timeScale;
    s_time += s_deltaTime;
    s_unscaledTime += FrameStep;
    s_realtime += FrameStep;
  }

  internal static void Reset() {
    s_time = s_fixedTime = s_unscaledTime = 0;
    s_deltaTime = FrameStep;
    s_frameCount = 0;
    s_inFixed = false;
    s_timeScale = 1f; s_fixedDeltaTime = 0.02f;
  }
}
