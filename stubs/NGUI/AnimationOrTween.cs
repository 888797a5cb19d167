// Stand-in for NGUI's AnimationOrTween enums (headless, for running the game's scripts outside the engine).
namespace AnimationOrTween {
  public enum Trigger { OnClick, OnHover, OnPress, OnHoverTrue, OnHoverFalse, OnPressTrue, OnPressFalse, OnDoubleClick }

  public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}
