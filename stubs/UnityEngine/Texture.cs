// Stand-in for Unity's Texture and Texture2D (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public class Texture : Object {
}

public class Texture2D : Texture {
  public Texture2D(int width, int height) { }
}
