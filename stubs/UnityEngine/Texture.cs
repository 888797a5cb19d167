// Stand-in for Unity's Texture and Texture2D (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine;

public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

public class Texture : Object {
  public virtual int width { get; set; }
  public virtual int height { get; set; }
}

public class Texture2D : Texture {
  readonly int w, h;
  Color[] pixels;

  public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

  public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
    w = width;
    h = height;
    pixels = new Color[w * h];
    Array.Fill(pixels, Color.white);
  }

  public override int width { get => w; set => throw new Exception("Can't set the width of a Texture2D."); }
  public override int height { get => h; set => throw new Exception("Can't set the height of a Texture2D."); }

  static int Wrap(int v, int size) => ((v % size) + size) % size;

  public Color GetPixel(int x, int y) => pixels[Wrap(y, h) * w + Wrap(x, w)];
  public void SetPixel(int x, int y, Color color) {
    if (x >= 0 && x < w && y >= 0 && y < h) pixels[y * w + x] = color;
  }

  public Color[] GetPixels() => (Color[])pixels.Clone();
  public void SetPixels(Color[] colors) {
    if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size doesn't match the texture size.");
    Array.Copy(colors, pixels, pixels.Length);
  }

  public void Apply() { }
}
