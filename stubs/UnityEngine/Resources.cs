// Stand-in for Unity's Resources (headless, for running the game's scripts outside the engine).
// Holds the assets the host registered under a path.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Resources {
  static readonly Dictionary<string, Object> s_assets = new(StringComparer.OrdinalIgnoreCase);

  public static Object Load(string path) => path != null && s_assets.TryGetValue(path, out var o) && o ? o : null;
  public static T Load<T>(string path) where T : Object => Load(path) as T;
  public static Object Load(string path, Type systemTypeInstance) {
    var o = Load(path);
    return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
  }

  // A GameObject registered here becomes an asset (a prefab): counted as active, but never awakened or updated.
  public static void Register(string path, Object asset) {
    s_assets[path] = asset;
    if (asset is GameObject go) { go.m_isAsset = true; go.m_activeSelf = true; EngineLoop.s_hierarchyVersion++; }
  }

  public static void Clear() => s_assets.Clear();
}
