// Stand-in for Unity's Application (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public static class Application {
  public static bool isPlaying => true;
  public static bool isEditor => false;
  public static int targetFrameRate { get; set; } = -1;
  public static void Quit() { }
}
