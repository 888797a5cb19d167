// Stand-in for NGUI's UISprite (headless, for running the game's scripts outside the engine).
public class UISprite : UIWidget {
  public string spriteName = "";
}
