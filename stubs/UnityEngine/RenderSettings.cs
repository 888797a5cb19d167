// Stand-in for Unity's RenderSettings (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

public static class RenderSettings {
  public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
  public static float fogDensity { get; set; } = 0.01f;
  public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
  public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
  public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
  public static float ambientIntensity { get; set; } = 1f;
}
