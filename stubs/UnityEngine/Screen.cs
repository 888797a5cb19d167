// Stand-in for Unity's Screen (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public static class Screen {
  public static int width { get; private set; } = 1280;
  public static int height { get; private set; } = 720;
  public static float dpi => 96f;
  public static void SetResolution(int width, int height, bool fullscreen) {
    Screen.width = width; Screen.height = height;
  }
}
