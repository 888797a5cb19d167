// Stand-in for Unity's Light (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public class Light : Behaviour {
  public Color color { get; set; } = Color.white;
  public float intensity { get; set; } = 1f;
  public float shadowStrength { get; set; } = 1f;
  public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
}
