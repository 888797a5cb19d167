// Stand-in for Unity's PlayerPrefs (headless, for running the game's scripts outside the engine).
// A key/value store, in memory or kept in a text file the host chooses with Open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine;

public static class PlayerPrefs {
  static readonly Dictionary<string, object> s_values = new();
  static string s_path;

  public static void Open(string path) {
    s_values.Clear();
    s_path = path;
    if (path == null || !File.Exists(path)) return;
    foreach (var line in File.ReadAllLines(path, Encoding.UTF8)) {
      var parts = line.Split('\t');
      if (parts.Length != 3) continue;
      string key = Unescape(parts[1]), val = Unescape(parts[2]);
      var inv = CultureInfo.InvariantCulture;
      switch (parts[0]) {
        case "i": if (int.TryParse(val, NumberStyles.Integer, inv, out int i)) s_values[key] = i; break;
        case "f": if (float.TryParse(val, NumberStyles.Float, inv, out float f)) s_values[key] = f; break;
        case "s": s_values[key] = val; break;
      }
    }
  }

  public static void Save() {
    // Before Open has set a path, Save writes nothing and the values live only in memory, unlike
    // Unity, which writes prefs to the platform's own storage.
    if (s_path == null) return;
    var sb = new StringBuilder();
    foreach (var kv in s_values) {
      string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
      string val = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
        : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
      sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
    }
    var dir = Path.GetDirectoryName(Path.GetFullPath(s_path));
    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
    File.WriteAllText(s_path, sb.ToString(), new UTF8Encoding(false));
  }

  static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
  static string Unescape(string s) {
    var sb = new StringBuilder();
    for (int i = 0; i < s.Length; i++) {
      char c = s[i];
      if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
      c = s[++i];
      sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
    }
    return sb.ToString();
  }

  public static void SetInt(string key, int value) => s_values[key] = value;
  public static void SetFloat(string key, float value) => s_values[key] = value;
  public static void SetString(string key, string value) => s_values[key] = value ?? "";
  public static int GetInt(string key) => GetInt(key, 0);
  public static int GetInt(string key, int defaultValue) => s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
  public static float GetFloat(string key) => GetFloat(key, 0f);
  public static float GetFloat(string key, float defaultValue) => s_values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
  public static string GetString(string key) => GetString(key, "");
  public static string GetString(string key, string defaultValue) => s_values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
  public static bool HasKey(string key) => s_values.ContainsKey(key);
  public static void DeleteKey(string key) => s_values.Remove(key);
  public static void DeleteAll() => s_values.Clear();
}
