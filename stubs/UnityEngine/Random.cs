// Stand-in for Unity's Random (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine;

public static class Random {
  private static System.Random rng = new System.Random();

  public static void InitState(int seed) { rng = new System.Random(seed); }

  // Inclusive of both ends.
  public static float Range(float min, float max) => min + (max - min) * value;
  // max is exclusive; min is returned when the range is empty.
  public static int Range(int min, int max) {
    if(max <= min)
      return min;
    return (int)(min + (long)((double)((long)max - min) * rng.NextDouble()));
  }

  public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

  public static Vector3 onUnitSphere {
    get {
      // Direction from a standard normal sample is uniform over the sphere.
      while(true) {
        Vector3 v = new Vector3(Gauss(), Gauss(), Gauss());
        float m = v.magnitude;
        if(m > 1e-6f)
          return v / m;
      }
    }
  }
  public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0);
  public static Vector2 insideUnitCircle {
    get {
      double a = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(rng.NextDouble());
      return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
    }
  }
  public static Quaternion rotation {
    get {
      Quaternion q = new Quaternion(Gauss(), Gauss(), Gauss(), Gauss());
      return q.normalized;
    }
  }

  private static float Gauss() {
    double u1 = 1.0 - rng.NextDouble(), u2 = rng.NextDouble();
    return (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2));
  }
}
