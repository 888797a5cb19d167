// Stand-in for Unity's Random (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public static class Random {
  private static System.Random rng = new System.Random();

  // Starts the sequence again from the seed: the same seed gives the same numbers.
  public static void InitState(int seed) => rng = new System.Random(seed);

  // Inclusive of both ends.
  public static float Range(float min, float max) => min + (max - min) * value;
  // max is exclusive; min is returned when the range is empty.
  public static int Range(int min, int max) {
    if(max <= min)
      return min;
    return (int)(min + (long)((double)((long)max - min) * rng.NextDouble()));
  }

  public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);
}
