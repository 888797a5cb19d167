using UnityEngine;

// The plainest scene that the game's root classes need: built under an inactive root, its fields
// set, then activated, as the engine loads a scene. Art is left out: a blank placeholder at most.
// The parts: ScenePrefabs (what missions spawn, registered with Resources), SceneWorld (managers,
// world, cameras, missions), ScenePanels (the game panels), SceneMenus (UIManager and its menus).
public static class Scene {
  public static GameObject Root;
  public static MessageDisplay Messages;

  // touch: the phone build (touch controls); gunship: the gunship game's scene, its panel UIManager's.
  public static GameObject Build(bool touch = false, bool gunship = false) {
    EngineLoop.Reset();
    Useful.UseTouchControls = touch;
    DefineLayers();
    Root = new GameObject("Scene");
    Root.SetActive(false);
    ScenePrefabs.Register();
    SceneWorld.Build(Root.transform);
    ScenePanels.Build(Root.transform);
    SceneMenus.Build(Root.transform);
    if (gunship)
      SceneMenus.UI.GamePanel = ScenePanels.GunshipPanel;
    Root.SetActive(true);
    return Root;
  }

  // The project's layer table.
  static void DefineLayers() {
    LayerMask.DefineLayer(Useful.TerrainsLayer, Useful.TerrainsLayerName);
    LayerMask.DefineLayer(Useful.StructuresLayer, Useful.StructuresLayerName);
    LayerMask.DefineLayer(Useful.RunwayLayer, Useful.RunwayLayerName);
    LayerMask.DefineLayer(Useful.AircraftLayer, Useful.AircraftLayerName);
    LayerMask.DefineLayer(Useful.WrecksLayer, Useful.WrecksLayerName);
    LayerMask.DefineLayer(Useful.VehiclesLayer, Useful.VehiclesLayerName);
    LayerMask.DefineLayer(Useful.PersonsLayer, Useful.PersonsLayerName);
    LayerMask.DefineLayer(Useful.ProxyCollidersLayer, Useful.ProxyCollidersLayerName);
  }

  public static GameObject Child(Transform parent, string name) {
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent, false);
    return go;
  }

  public static T Add<T>(Transform parent, string name) where T : Component {
    return Child(parent, name).AddComponent<T>();
  }

  public static UILabel Label(Transform parent, string name, string text = "") {
    UILabel label = Add<UILabel>(parent, name);
    label.text = text;
    return label;
  }

  // A button that sends `function` to `target` when clicked.
  public static UIButtonMessage Button(Transform parent, string name, GameObject target, string function) {
    UIButtonMessage bttn = Add<UIButtonMessage>(parent, name);
    bttn.target = target;
    bttn.functionName = function;
    bttn.trigger = UIButtonMessage.Trigger.OnClick;
    return bttn;
  }
}
