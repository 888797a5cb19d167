// Stand-in for Unity's Renderer and MeshRenderer (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public class Renderer : Component {
  Material[] mats = new Material[0];

  public bool enabled { get; set; } = true;

  public Material sharedMaterial {
    get => mats.Length > 0 ? mats[0] : null;
    set {
      if (mats.Length == 0) mats = new Material[1];
      mats[0] = value;
    }
  }

  public Material[] sharedMaterials {
    get => (Material[])mats.Clone();
    set => mats = value == null ? new Material[0] : (Material[])value.Clone();
  }
}

public class MeshRenderer : Renderer { }
