// Stand-in for Unity's LayerMask (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public struct LayerMask {
  static readonly string[] s_names = new string[32];
  int m_Mask;

  static LayerMask() {
    s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
  }

  public int value { get => m_Mask; set => m_Mask = value; }
  public static implicit operator int(LayerMask mask) => mask.m_Mask;
  public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

  /// <summary>
  /// Not in Unity, where layer names come from project settings; an index outside 0 to 31 throws
  /// here.
  /// </summary>
  public static void DefineLayer(int index, string name) => s_names[index] = name;
  public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_names[layer] ?? "" : "";
  public static int NameToLayer(string layerName) {
    if (string.IsNullOrEmpty(layerName)) return -1;
    for (int i = 0; i < 32; i++) if (s_names[i] == layerName) return i;
    return -1;
  }
  public static int GetMask(params string[] layerNames) {
    int mask = 0;
    foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
    return mask;
  }
}
