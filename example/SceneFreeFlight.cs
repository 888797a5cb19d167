/*
 * Builds the free-flight menu, inactive, under the UI root and fills MenuFreeFlight's fields.
 * These include the aircraft, vehicle and time-of-day buttons, the parameters panel with the
 * vehicle location buttons and custom items, the hidden templates of the airports table, and the
 * FLY button. Build stores the menu in the static Menu before anything else, because Item, Custom
 * and Location aim their buttons' click messages at Menu.gameObject. Those helpers are called only
 * from Build, after that assignment. FLY instead targets SceneMenus.UI, which must already exist
 * when Build runs.
 */
using UnityEngine;

// The free-flight menu with its aircraft, vehicle, time-of-day, airport and custom items. An item's
// Name is its prefab's (ReliablePrefabName) unless it has an UnlockId, which then names the prefab.
public static class SceneFreeFlight {
  public static MenuFreeFlight Menu;

  public static MenuFreeFlight Build(Transform uiRoot) {
    Menu = Scene.Add<MenuFreeFlight>(uiRoot, "FreeFlight");
    // The menu starts hidden; everything built under it is inactive in the hierarchy until the
    // menu is activated.
    Menu.gameObject.SetActive(false);
    Transform mt = Menu.transform;
    GameObject go = Menu.gameObject;

    Transform t = Scene.Child(mt, "Aircraft").transform;
    // Params hold one slot for the location plus one per listed type. The cargo aircraft gets 1 +
    // 5 = 6 and the locked gunship 1 + 3 = 4.
    Menu.AircraftItems = new MenuFreeFlight.AircraftItem[] {
      Item(new MenuFreeFlight.AircraftItem { Name = ScenePrefabs.CargoAircraft, Stats = "{S:450}\n{D:3000}" }, t, "OnSelectAircraft",
        FFParamType.ItemPlanePackages, FFParamType.ItemSlipperyRunways, FFParamType.ItemAutoReturn, FFParamType.ItemAutoPilot,
        FFParamType.ItemInPerson),
      Item(new MenuFreeFlight.AircraftItem { Name = "Gunship", UnlockId = SceneMenus.LockedAircraftId, Stats = "{S:500}\n{D:2500}" }, t,
        "OnSelectAircraft", FFParamType.ItemSlipperyRunways, FFParamType.ItemAutoReturn, FFParamType.ItemAutoPilot) };
    // Aircraft share one highlight transform, as time-of-day items do. Vehicles, below, each get
    // their own.
    Menu.HighlightAircraft = Scene.Child(t, "Highlight").transform;

    // In the order the menu's code indexes them: 4x4, flatbed, APC.
    t = Scene.Child(mt, "Vehicles").transform;
    Menu.VehicleItems = new MenuFreeFlight.VehicleItem[] {
      Item(new MenuFreeFlight.VehicleItem { Name = ScenePrefabs.Vehicle4x4, Stats = "{S:120}" }, t, "OnSelectVehicle", FFParamType.Item4x4Parachute),
      Item(new MenuFreeFlight.VehicleItem { Name = ScenePrefabs.Flatbed, Stats = "{S:90}" }, t, "OnSelectVehicle"),
      Item(new MenuFreeFlight.VehicleItem { Name = "APC", UnlockId = SceneMenus.LockedVehicleId, Stats = "{S:80}" }, t, "OnSelectVehicle") };
    // Each vehicle's highlight is a child of its button, hidden until the menu shows it.
    foreach (MenuFreeFlight.VehicleItem v in Menu.VehicleItems) {
      v.Highlight = Scene.Child(v.Button.transform, "Highlight");
      v.Highlight.SetActive(false);
    }

    // Presets of TimeWeatherManager: day, night, day with fog.
    t = Scene.Child(mt, "TimeOfDay").transform;
    Menu.TimeOfDayItems = new MenuFreeFlight.TimeOfDayItem[] {
      Item(new MenuFreeFlight.TimeOfDayItem { Name = "DAY" }, t, "OnSelectTimeOfDay"),
      Item(new MenuFreeFlight.TimeOfDayItem { Name = "NIGHT", TimeOfDayUniqueId = 1 }, t, "OnSelectTimeOfDay"),
      Item(new MenuFreeFlight.TimeOfDayItem { Name = "FOG", WeatherUniqueId = 1 }, t, "OnSelectTimeOfDay") };
    Menu.HighlightTimeOfDay = Scene.Child(t, "Highlight").transform;

    // The selected item's parameters: its name, stats and custom items.
    t = Scene.Child(mt, "Params").transform;
    Menu.ParamsCrtName = Scene.Label(t, "Name");
    // Containers by index: 0 aircraft, 1 vehicle, 2 preset. Only the first two get a Stats label
    // (i < 2), so the preset's StatsValues stays null.
    Menu.ParamsContainers = new MenuFreeFlight.ParamsContainer[3];
    string[] containers = { "AircraftStats", "VehicleStats", "PresetStats" };
    for (int i = 0; i < 3; i++) {
      GameObject c = Scene.Child(t, containers[i]);
      Menu.ParamsContainers[i] = new MenuFreeFlight.ParamsContainer { Container = c, StatsValues = i < 2 ? Scene.Label(c.transform, "Stats") : null };
    }
    // The selected vehicle's placement, with its parameters.
    Transform vt = Menu.ParamsContainers[1].Container.transform;
    // Placed inside the vehicle container, these buttons show and hide with it.
    Menu.VehicleLocAtAirport = Location(vt, "AtAirport", "AT AIRPORT");
    Menu.VehicleLocInTransport = Location(vt, "InTransport", "IN TRANSPORT");
    Menu.VehicleNotUsed = Location(vt, "NotUsed", "NOT USED");
    Menu.HighlightVehicleLoc = Scene.Child(vt, "LocHighlight").transform;
    // Only AUTOPILOT and IN PERSON are on by default (byDefault true).
    Menu.CustomItems = new MenuFreeFlight.CustomItem[] {
      Custom(t, "PARACHUTE", "Parachute", FFParamType.Item4x4Parachute, false),
      Custom(t, "PACKAGES", "Packages", FFParamType.ItemPlanePackages, false),
      Custom(t, "SLIPPERY RUNWAYS", "Slippery", FFParamType.ItemSlipperyRunways, false),
      Custom(t, "AUTO RETURN", "AutoReturn", FFParamType.ItemAutoReturn, false),
      Custom(t, "AUTOPILOT", "AutoPilot", FFParamType.ItemAutoPilot, true),
      Custom(t, "IN PERSON", SceneMenus.InPersonId, FFParamType.ItemInPerson, true) };
    // IN PERSON (the person riding in the hold, to walk and drive) is locked until bought.
    MenuFreeFlight.CustomItem inPerson = Menu.CustomItems[Menu.CustomItems.Length - 1];
    // This relies on IN PERSON staying the last custom item. Custom sets UnlockId only after Item
    // has run, so Item's lock check never sees it, and this lock is the only one among the custom
    // items.
    inPerson.Lock = Scene.Label(inPerson.Button.transform, "Lock", "LOCKED").gameObject;
    // Until then the vehicles can't be bought, as the menu's note tells.
    Menu.InPersonNote = Scene.Label(mt, "InPersonNote", "UNLOCK IN PERSON TO UNLOCK THE VEHICLES").gameObject;

    // The airports' table: each airport expands into its locations (collapsed at the start), its
    // button toggling them through a blank tween.
    Menu.LocationsTable = Scene.Add<UITable>(mt, "Locations");
    // The stride between table items: x 120, y -60.
    Menu.StrideLocTableItems = new Vector2(120f, -60f);
    Menu.HighlightLoc = Scene.Child(mt, "LocHighlight").transform;
    GameObject templates = Scene.Child(mt, "Templates");
    // Under this inactive parent, the template objects never show themselves.
    templates.SetActive(false);
    ButtonTableItem airport = TableItem(templates.transform, "AirportItem", go);
    // With NGUI's UIButtonTween, a click toggles the tween on Expand. EnableThenPlay activates the
    // inactive Expand before playing, and DisableAfterReverse deactivates it once the reverse
    // finishes, so the item opens and closes from a collapsed start.
    airport.BttnTween = airport.gameObject.AddComponent<UIButtonTween>();
    airport.Expandable = Scene.Child(airport.transform, "Expand").transform;
    airport.BttnTween.tweenTarget = airport.Expandable.gameObject;
    airport.BttnTween.playDirection = AnimationOrTween.Direction.Toggle;
    airport.BttnTween.ifDisabledOnPlay = AnimationOrTween.EnableCondition.EnableThenPlay;
    airport.BttnTween.disableWhenFinished = AnimationOrTween.DisableCondition.DisableAfterReverse;
    // The tween the button plays on Expand.
    airport.Expandable.gameObject.AddComponent<TweenPosition>();
    airport.Expandable.gameObject.SetActive(false);
    // Every airport item made from this template carries the LOCKED label.
    Scene.Label(airport.transform, "Lock", "LOCKED");
    Menu.PrefabAirportItem = airport.gameObject;
    Menu.PrefabLocationItem = TableItem(templates.transform, "LocationItem", go).gameObject;
    // The terminator gets no label and no button message, unlike the other two templates.
    Menu.PrefabTerminator = Scene.Add<ButtonTableItem>(templates.transform, "Terminator").gameObject;

    // FLY sends OnFly to the UIManager's object rather than to this menu.
    Scene.Label(Scene.Button(mt, "Fly", SceneMenus.UI.gameObject, "OnFly").transform, "Label", "FLY");
    return Menu;
  }

  // An item's button (named as the item) sending `function` to the menu; a locked item gets a
  // lock. Params[0] is the location; one more parameter for each custom item type.
  static T Item<T>(T item, Transform parent, string function, params FFParamType[] custom) where T : MenuFreeFlight.BaseItem {
    // The button, and so its GameObject, is named after item.Name. The same text becomes its
    // label.
    item.Button = Scene.Button(parent, item.Name, Menu.gameObject, function);
    Scene.Label(item.Button.transform, "Label", item.Name);
    if (!string.IsNullOrEmpty(item.UnlockId))
      item.Lock = Scene.Label(item.Button.transform, "Lock", "LOCKED").gameObject;
    MenuFreeFlight.ConfigurableItem configurable = item as MenuFreeFlight.ConfigurableItem;
    if (configurable != null) {
      // Time-of-day items get no params. Others get custom.Length + 1, with Params[0] always
      // LocationOff. For example, the 4x4 becomes [LocationOff, Item4x4Parachute], and the flatbed
      // just [LocationOff].
      configurable.Params = new FFParam[item is MenuFreeFlight.TimeOfDayItem ? 0 : custom.Length + 1];
      for (int i = 0; i < configurable.Params.Length; i++)
        configurable.Params[i] = new FFParam(i == 0 ? FFParamType.LocationOff : custom[i - 1]);
    }
    return item;
  }

  static MenuFreeFlight.CustomItem Custom(Transform parent, string name, string id, FFParamType type, bool byDefault) {
    // Custom items pass no extra types to Item and all send OnSelectCustomItem; the menu reads
    // ItemType to tell them apart.
    MenuFreeFlight.CustomItem item = Item(new MenuFreeFlight.CustomItem { Name = name, ItemType = type, ToUseByDefault = byDefault }, parent, "OnSelectCustomItem");
    item.UnlockId = id;
    item.Highlight = Scene.Child(item.Button.transform, "Highlight");
    item.Highlight.SetActive(false);
    return item;
  }

  static UIButton Location(Transform parent, string name, string text) {
    // All three location buttons send the same OnVehicleLocation message to the menu.
    UIButtonMessage bttn = Scene.Button(parent, name, Menu.gameObject, "OnVehicleLocation");
    Scene.Label(bttn.transform, "Label", text);
    // The UIButton sits beside the UIButtonMessage on the same object, and the menu keeps it.
    return bttn.gameObject.AddComponent<UIButton>();
  }

  static ButtonTableItem TableItem(Transform parent, string name, GameObject menu) {
    ButtonTableItem item = Scene.Add<ButtonTableItem>(parent, name);
    item.Label = Scene.Label(item.transform, "Label");
    item.BttnMessage = item.gameObject.AddComponent<UIButtonMessage>();
    // The item's click message goes to the menu object passed in.
    item.BttnMessage.target = menu;
    return item;
  }
}
