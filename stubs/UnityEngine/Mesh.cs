// Stand-in for Unity's Mesh and MeshFilter (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine;

public class Mesh : Object {
  Vector3[] verts = new Vector3[0];
  Vector3[] norms = new Vector3[0];
  Vector4[] tans = new Vector4[0];
  Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0], uv2_ = new Vector2[0], uv3_ = new Vector2[0];
  Color[] cols = new Color[0];
  int[] tris = new int[0];

  internal MeshFilter owner;

  internal Mesh Copy() {
    Mesh m = new Mesh();
    m.name = name;
    m.verts = verts; m.norms = norms; m.tans = tans;
    m.uv0 = uv0; m.uv1 = uv1; m.uv2_ = uv2_; m.uv3_ = uv3_;
    m.cols = cols; m.tris = tris; m.bounds = bounds;
    return m;
  }

  public Bounds bounds { get; set; }
  public int vertexCount => verts.Length;

  static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

  T[] Channel<T>(T[] value, T[] old, string what) {
    if (value == null || value.Length == 0) return new T[0];
    if (value.Length != verts.Length) {
      Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
      return old;
    }
    return Copy(value);
  }

  public Vector3[] vertices {
    get => Copy(verts);
    set {
      int n = value == null ? 0 : value.Length;
      if (n != verts.Length) {
        Resize(ref norms, n); Resize(ref tans, n);
        Resize(ref uv0, n); Resize(ref uv1, n); Resize(ref uv2_, n); Resize(ref uv3_, n);
        Resize(ref cols, n);
      }
      verts = Copy(value);
    }
  }

  static void Resize<T>(ref T[] a, int n) {
    if (a.Length > 0) Array.Resize(ref a, n);
  }

  public Vector3[] normals { get => Copy(norms); set => norms = Channel(value, norms, "normals"); }
  public Vector4[] tangents { get => Copy(tans); set => tans = Channel(value, tans, "tangents"); }
  public Vector2[] uv { get => Copy(uv0); set => uv0 = Channel(value, uv0, "uv"); }
  public Vector2[] uv2 { get => Copy(uv1); set => uv1 = Channel(value, uv1, "uv2"); }
  public Vector2[] uv3 { get => Copy(uv2_); set => uv2_ = Channel(value, uv2_, "uv3"); }
  public Vector2[] uv4 { get => Copy(uv3_); set => uv3_ = Channel(value, uv3_, "uv4"); }
  public Color[] colors { get => Copy(cols); set => cols = Channel(value, cols, "colors"); }

  public int[] triangles {
    get => Copy(tris);
    set {
      int[] t = Copy(value);
      if (t.Length % 3 != 0) {
        Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
        return;
      }
      foreach (int i in t) {
        if (i < 0 || i >= verts.Length) {
          Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
          return;
        }
      }
      tris = t;
      RecalculateBounds();
    }
  }

  public void Clear() {
    verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0];
    uv0 = new Vector2[0]; uv1 = new Vector2[0]; uv2_ = new Vector2[0]; uv3_ = new Vector2[0];
    cols = new Color[0]; tris = new int[0];
    bounds = new Bounds();
  }

  public void RecalculateBounds() {
    if (verts.Length == 0) {
      bounds = new Bounds();
      return;
    }
    Vector3 min = verts[0], max = verts[0];
    foreach (Vector3 v in verts) {
      min = Vector3.Min(min, v);
      max = Vector3.Max(max, v);
    }
    bounds = new Bounds((min + max) * 0.5f, max - min);
  }

  // Each vertex gets the normalized mean of the unit normals of the triangles that use it
  // (clockwise winding is the front face, as in the engine).
  public void RecalculateNormals() {
    Vector3[] n = new Vector3[verts.Length];
    for (int i = 0; i + 2 < tris.Length; i += 3) {
      int a = tris[i], b = tris[i + 1], c = tris[i + 2];
      if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
      Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]).normalized;
      n[a] += face; n[b] += face; n[c] += face;
    }
    for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
    norms = n;
  }
}

// As in the engine, mesh is the filter's own instance, cloned from sharedMesh on first access (a
// mesh assigned through mesh counts as its own).
public class MeshFilter : Component {
  public Mesh sharedMesh { get; set; }

  public Mesh mesh {
    get {
      Mesh m = sharedMesh;
      if (m == null) m = new Mesh();
      else if (m.owner != this) {
        m = m.Copy();
        m.name += " Instance";
      }
      m.owner = this;
      return sharedMesh = m;
    }
    set {
      sharedMesh = value;
      if (value != null && (object)value.owner == null) value.owner = this;
    }
  }
}
