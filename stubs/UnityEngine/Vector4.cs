// Stand-in for Unity's Vector4 (headless, for running the game's scripts outside the engine).
using System;
using System.Globalization;

namespace UnityEngine;

/// <summary>
/// Unlike Unity's Vector4, this stub has no ==, arithmetic, indexer or Vector3 conversions.
/// </summary>
[Serializable]
public struct Vector4 : IEquatable<Vector4> {
  public const float kEpsilon = 1e-5f;
  public float x, y, z, w;

  public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
  public Vector4(float x, float y, float z) { this.x = x; this.y = y; this.z = z; w = 0f; }

  public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);

  public bool Equals(Vector4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
  public override bool Equals(object other) => other is Vector4 v && Equals(v);
  public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

  public override string ToString() => ToString("F1");
  public string ToString(string format) {
    CultureInfo c = CultureInfo.InvariantCulture;
    return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ", " + z.ToString(format, c) + ", " + w.ToString(format, c) + ")";
  }
}
