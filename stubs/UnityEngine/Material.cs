// Stand-in for Unity's Material and Shader (headless, for running the game's scripts outside the engine).
using System.Collections.Generic;

namespace UnityEngine;

public class Shader : Object {
  static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

  /// <summary>
  /// Never null: an unknown name makes a new shader, where Unity returns null.
  /// </summary>
  public static Shader Find(string name) {
    if (!found.TryGetValue(name, out Shader s) || s == null) {
      s = new Shader();
      s.name = name;
      found[name] = s;
    }
    return s;
  }
}

public class Material : Object {
  readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
  readonly Dictionary<string, float> floats = new Dictionary<string, float>();
  readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
  int queue = -1;

  public Shader shader;

  public Material(Shader shader) {
    this.shader = shader;
  }

  public Material(Material source) {
    name = source.name;
    CopyFrom(source);
  }

  internal void CopyFrom(Material source) {
    shader = source.shader;
    queue = source.queue;
    vectors.Clear();
    floats.Clear();
    textures.Clear();
    foreach (var kv in source.vectors) vectors[kv.Key] = kv.Value;
    foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
    foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
  }

  public Color color {
    get => GetColor("_Color");
    set => SetColor("_Color", value);
  }

  public Texture mainTexture {
    get => GetTexture("_MainTex");
    set => SetTexture("_MainTex", value);
  }

  /// <summary>
  /// When unset this is a fixed 2000; Unity gives the shader's own queue.
  /// </summary>
  public int renderQueue {
    get => queue >= 0 ? queue : 2000;
    set => queue = value;
  }

  public void SetColor(string name, Color value) => vectors[name] = new Vector4(value.r, value.g, value.b, value.a);
  public Color GetColor(string name) {
    vectors.TryGetValue(name, out Vector4 v);
    return new Color(v.x, v.y, v.z, v.w);
  }

  public void SetVector(string name, Vector4 value) => vectors[name] = value;
  public Vector4 GetVector(string name) {
    vectors.TryGetValue(name, out Vector4 v);
    return v;
  }

  public void SetFloat(string name, float value) => floats[name] = value;
  public float GetFloat(string name) {
    floats.TryGetValue(name, out float f);
    return f;
  }

  public void SetInt(string name, int value) => floats[name] = value;
  public int GetInt(string name) => (int)GetFloat(name);

  public void SetTexture(string name, Texture value) => textures[name] = value;
  public Texture GetTexture(string name) {
    textures.TryGetValue(name, out Texture t);
    return t;
  }

  /// <summary>
  /// Counts only names set on this material; Unity asks the shader.
  /// </summary>
  public bool HasProperty(string name) => vectors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name);
}
