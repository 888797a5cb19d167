// Stand-in for Unity's Renderer and MeshRenderer (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public class Renderer : Component {
  Material[] mats = new Material[0];

  public bool enabled { get; set; } = true;
  public bool isVisible => enabled && gameObject.activeInHierarchy;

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

  // The engine's rule: a renderer's material is its own instance, cloned from the shared one on
  // first access (a material assigned through material or materials counts as its own).
  Material Instance(int i) {
    if (mats[i] != null && mats[i].owner != this) {
      Material m = new Material(mats[i]);
      m.name = mats[i].name + " (Instance)";
      m.owner = this;
      mats[i] = m;
    }
    return mats[i];
  }

  void Own() {
    foreach (Material m in mats) if (m != null && (object)m.owner == null) m.owner = this;
  }

  public Material material {
    get => mats.Length > 0 ? Instance(0) : null;
    set {
      sharedMaterial = value;
      Own();
    }
  }

  public Material[] materials {
    get {
      for (int i = 0; i < mats.Length; i++) Instance(i);
      return (Material[])mats.Clone();
    }
    set {
      sharedMaterials = value;
      Own();
    }
  }

  // World-space box around the MeshFilter's mesh bounds, or a point at the transform's position.
  public Bounds bounds {
    get {
      MeshFilter mf = GetComponent<MeshFilter>();
      if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
      Bounds local = mf.sharedMesh.bounds;
      Vector3 c = local.center, e = local.extents;
      Bounds world = new Bounds(transform.TransformPoint(c), Vector3.zero);
      for (int i = 0; i < 8; i++) {
        Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
        world.Encapsulate(transform.TransformPoint(c + corner));
      }
      return world;
    }
  }
}

public class MeshRenderer : Renderer { }
