// Stand-in for NGUI's AnimationOrTween enums (headless, for running the game's scripts outside the engine).
namespace AnimationOrTween {
  public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }

  public enum EnableCondition { DoNothing, EnableThenPlay }

  public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0 }
}
