// Stand-in for Unity's Color (headless, for running the game's scripts outside the engine).
using System;
using System.Globalization;

namespace UnityEngine;

[Serializable]
public struct Color : IEquatable<Color> {
  public float r, g, b, a;

  public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
  public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

  public static Color red => new Color(1f, 0f, 0f, 1f);
  public static Color green => new Color(0f, 1f, 0f, 1f);
  public static Color white => new Color(1f, 1f, 1f, 1f);
  public static Color black => new Color(0f, 0f, 0f, 1f);
  public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
  public static Color cyan => new Color(0f, 1f, 1f, 1f);

  public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
  public static Color LerpUnclamped(Color a, Color b, float t) =>
    new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

  public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);

  public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

  /// <summary>
  /// A channel holding NaN makes two colors unequal here, while Unity's Equals compares channels
  /// with float.Equals, under which NaN equals NaN.
  /// </summary>
  public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
  public override bool Equals(object other) => other is Color c && Equals(c);
  public override int GetHashCode() => ((Vector4)this).GetHashCode();

  public override string ToString() {
    CultureInfo c = CultureInfo.InvariantCulture;
    return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
  }
}
