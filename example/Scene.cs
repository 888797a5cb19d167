using UnityEngine;

// The plainest scene that the game's root classes need: built under an inactive root, its fields
// set, then activated, as the engine loads a scene. Art is left out.
public static class Scene {
  public static GameObject Root;
  public static MessageDisplay Messages;

  public static GameObject Build() {
    EngineLoop.Reset();
    Root = new GameObject("Scene");
    Root.SetActive(false);
    Messages = BuildMessageDisplay(Root.transform);
    Root.SetActive(true);
    Messages.OneTimeInit();
    return Root;
  }

  public static GameObject Child(Transform parent, string name) {
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent, false);
    return go;
  }

  public static T Add<T>(Transform parent, string name) where T : Component {
    return Child(parent, name).AddComponent<T>();
  }

  static MessageDisplay BuildMessageDisplay(Transform parent) {
    MessageDisplay display = Add<MessageDisplay>(parent, "Messages");
    display.Container = Child(display.transform, "Container");
    Transform box = display.Container.transform;
    display.Title = Add<UILabel>(box, "Title");
    display.Msg = Add<UILabel>(box, "Msg");
    display.Back = Add<UISprite>(box, "Back");
    display.Back.alpha = 0.8f;
    display.Frame = Add<UISprite>(box, "Frame");
    display.Shadow = Add<UISprite>(box, "Shadow");
    display.Container.SetActive(false);
    return display;
  }
}
