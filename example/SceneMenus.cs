/*
 * Creates the UIManager object and fills in its links. These cover a missions manager with vehicle
 * sizes and unlock prices, the ads system and the main menu with its tabs. They also cover the
 * settings, controls, pause and end menus, the rewarded-ads offer and the message box. Every
 * widget names its receiver object and handler by string, so a renamed handler or object goes
 * unnoticed while building. UI.AdsSystem is set before the main menu is built, because the wings
 * page reads it.
 */
using UnityEngine;

// UIManager with its managers and menus, linked to the world and panels built before. The menus are
// inactive at load: their OnEnable, checkboxes and sliders need UIManager.OneTimeInit first, which
// then shows the main menu. Locked for the unlock job: the gunship, the APC and the north airport;
// IN PERSON (a custom item of the cargo aircraft) costs more than the wings at the start.
public static class SceneMenus {
  /// <summary>
  /// Set by Build; both fields stay null until it has run.
  /// </summary>
  public static UIManager UI;
  public static MissionsManager MissionsMng;

  /// <summary>
  /// The locked ids are the prefab names themselves, so an unlock entry and the vehicle it frees
  /// share one string.
  /// </summary>
  public const string LockedAircraftId = ScenePrefabs.Gunship;
  public const string LockedVehicleId = ScenePrefabs.APC;
  /// <summary>
  /// Not a prefab: the same string serves as the unlock entry's id and as
  /// MissionsMng.InPersonUnlockId, so the two change together.
  /// </summary>
  public const string InPersonId = "InPerson";

  public static void Build(Transform root) {
    GameObject ui = Scene.Child(root, "UI");
    UI = ui.AddComponent<UIManager>();
    UI.GamePanel = ScenePanels.MainPanel;
    UI.Cams = SceneWorld.Cams;
    // Only the target is set here; the pause buttons' function name comes with them from the
    // panels.
    foreach (UIButtonMessage pause in ScenePanels.PauseButtons)
      pause.target = ui;

    MissionsMng = Scene.Add<MissionsManager>(ui.transform, "Missions");
    MissionsMng.MenuMission = SceneWorld.MenuMission;
    MissionsMng.FreeFlightMission = SceneWorld.FreeFlightMission;
    MissionsMng.Missions = SceneWorld.Missions;
    MissionsMng.TempMissionContainer = SceneWorld.TempMissionContainer;
    MissionsMng.MarkerCP = Scene.Add<CheckpointFree>(MissionsMng.transform, "MarkerCP");  // the missions' marker
    // Sizes for loading vehicles: the cargo aircraft's bay runs from -DistBack to DistFront (8.5 m);
    // the gunship has none.
    MissionsMng.VehiclePreps = new[] {
      Prep(ScenePrefabs.CargoAircraft, 0f, 17f, -8.5f, 8.5f), Prep(ScenePrefabs.Gunship, 0f),
      Prep(ScenePrefabs.Vehicle4x4, 4.2f), Prep(ScenePrefabs.Flatbed, 9f), Prep(ScenePrefabs.APC, 6f) };
    // Prices are 300 for the gunship, 1000 for the APC, 200 for the locked airport and 800 for IN
    // PERSON.
    MissionsMng.Unlocks = new[] {
      Unlock(LockedAircraftId, 300), Unlock(LockedVehicleId, 1000), Unlock(SceneWorld.LockedAirportId, 200), Unlock(InPersonId, 800) };
    MissionsMng.InPersonUnlockId = InPersonId;
    UI.MissionsMng = MissionsMng;

    // The ad networks' ids are placeholders: the stand-ins never fill.
    AdsSystem ads = UI.AdsSystem = Scene.Add<AdsSystem>(ui.transform, "Ads");
    ads.AllowChartboostVideo = 1;
    ads.AllowChartboostStaticInters = true;
    ads.UnityAdsAndroidId = ads.AdMobAndroidAppId = "stand-in";
    ads.AdMobAndroidStaticId = "stand-in-static";
    ads.AdMobAndroidVideoId = "stand-in-video";
    ads.AdMobAndroidRewardedId = "stand-in-rewarded";

    // The main menu comes first, then the pop-up menus; each menu starts inactive and is linked
    // here.
    BuildMainMenu(ui);
    UI.SettingsMenu = BuildSettings(ui);
    UI.ControlsMenu = BuildControls(ui);
    // The pause menu gets three progress rows of description and value labels.
    UI.PauseMenu = BuildPause<MenuPauseMission>(ui, "PauseMenu", 3);
    Button(UI.PauseMenu.transform, "Resume", "RESUME", ui, "OnResume");
    Button(UI.PauseMenu.transform, "Restart", "RESTART", ui, "OnRestartMission");
    Button(UI.PauseMenu.transform, "Quit", "QUIT", ui, "OnQuitMission");
    // The route (free flight): landing on a direction of the main airport's runway, where a landing
    // checkpoint (a trigger the aircraft stops in) is placed.
    Runway rw = SceneWorld.Airport.Runways[0];
    // Two route items: index 0 holds the runway's MainDir and MainName, index 1 its BackDir and
    // BackName. Each button is named "Route" plus that name and, unlike the other pause buttons,
    // tells the pause menu itself.
    UI.PauseMenu.RouteItems = new MenuPauseMission.RouteItem[2];
    for (int i = 0; i < 2; i++)
      UI.PauseMenu.RouteItems[i] = new MenuPauseMission.RouteItem { RunwayDir = i == 0 ? rw.MainDir : rw.BackDir,
        Button = Button(UI.PauseMenu.transform, "Route" + (i == 0 ? rw.MainName : rw.BackName), "ROUTE " + (i == 0 ? rw.MainName : rw.BackName),
        UI.PauseMenu.gameObject, "OnSetRoute").gameObject };
    // The route checkpoint lives under the world rather than the UI tree, since it is a physical
    // trigger.
    UI.PauseMenu.RouteCheckpoint = Scene.Add<Checkpoint>(SceneWorld.World.transform, "RouteCP");
    UI.PauseMenu.RouteCheckpoint.gameObject.layer = 2;		// no raycast meets it
    BoxCollider routeBox = UI.PauseMenu.RouteCheckpoint.gameObject.AddComponent<BoxCollider>();
    routeBox.isTrigger = true;
    // A cube whose side is twice the checkpoint's Radius encloses its sphere: a Radius of 10 gives
    // a 20-unit box.
    routeBox.size = Vector3.one * UI.PauseMenu.RouteCheckpoint.Radius * 2f;
    UI.PauseMenu.RouteCheckpoint.gameObject.SetActive(false);
    // BuildPause accepts any MenuPauseMission, so the end menu reuses it with five progress rows.
    MenuEndMission end = BuildPause<MenuEndMission>(ui, "EndMenu", 5);
    // NextLabel is the Continue button and CancelLabels the group holding Retry and Quit; Continue
    // and Quit both send OnQuitMission.
    end.NextLabel = Button(end.transform, "Next", "CONTINUE", ui, "OnQuitMission").gameObject;
    end.CancelLabels = Scene.Child(end.transform, "Cancel");
    Button(end.CancelLabels.transform, "Retry", "RETRY", ui, "OnRestartMission");
    Button(end.CancelLabels.transform, "Quit", "QUIT", ui, "OnQuitMission");
    UI.EndMenu = end;

    GameObject offer = Scene.Child(ui.transform, "RewardedAds");
    offer.SetActive(false);
    // RewardedAds is not created here: its fields are set on what UIManager already holds.
    UI.RewardedAds.Container = offer;
    UI.RewardedAds.InfoLabel = Scene.Label(offer.transform, "Info");
    // Both offer buttons go to the ads system rather than to UIManager.
    Button(offer.transform, "Watch", "WATCH", ads.gameObject, "OnWatchRewardedAd");
    UI.RewardedAds.VideoButton = Button(offer.transform, "Video", "VIDEO", ads.gameObject, "OnWatchVideoAd").gameObject;

    // The message box starts hidden. Cancel and OK both close it through OnMessageClose, and the
    // Unlock/Cancel pair sits in its own group, apart from OK.
    UI.MessageBox = Scene.Child(ui.transform, "MessageBox");
    UI.MessageBox.SetActive(false);
    UI.MessageTitle = Scene.Label(UI.MessageBox.transform, "Title");
    UI.MessageText = Scene.Label(UI.MessageBox.transform, "Text");
    UI.UnlockButtons = Scene.Child(UI.MessageBox.transform, "UnlockButtons");
    Button(UI.UnlockButtons.transform, "Unlock", "UNLOCK", ui, "OnUnlockConfirm");
    Button(UI.UnlockButtons.transform, "Cancel", "CANCEL", ui, "OnMessageClose");
    UI.OkButton = Button(UI.MessageBox.transform, "Ok", "OK", ui, "OnMessageClose").gameObject;
    UI.Fader = Scene.Add<UISprite>(ui.transform, "Fader");
  }

  static void BuildMainMenu(GameObject ui) {
    // The main menu root starts inactive; its three tab pages are its children and are kept in
    // UI.TabMenus in tab order.
    GameObject menu = UI.MainMenuRoot = Scene.Child(ui.transform, "MainMenu");
    menu.SetActive(false);
    Transform mt = menu.transform;
    Scene.Label(mt, "Title", "MAIN MENU");
    UI.WingsLabel = Scene.Label(mt, "Wings");
    Button(mt, "Settings", "SETTINGS", ui, "OnToggleSettings");
    Button(mt, "Controls", "CONTROLS", ui, "OnToggleControls");
    Transform tabs = Scene.Child(mt, "Tabs").transform;

    MenuFreeFlight freeFlight = UI.FreeFlightMenu = SceneFreeFlight.Build(mt);
    MenuEmpty missions = Scene.Add<MenuEmpty>(mt, "MissionsMenu");
    // One button per mission, with the mission's name as both object name and caption; all of them
    // send OnPlayMission to UIManager.
    foreach (Mission mission in SceneWorld.Missions)
      Button(missions.transform, mission.Name, mission.Name, ui, "OnPlayMission");
    MenuTestCoins coins = Scene.Add<MenuTestCoins>(mt, "WingsMenu");
    UI.CoinsMenu = coins;
    Transform ct = coins.transform;
    // The panel changes a label only when its state flips: they start as "not ready".
    coins.SystemReadyLabel = Scene.Label(ct, "SystemReady", "CHARTBOOST NOT INITIALIZED");
    coins.LocStaticAdLabel = Scene.Label(ct, "StaticAd", "STATIC AD");
    coins.LocVideoAdLabel = Scene.Label(ct, "VideoAd", "VIDEO AD");
    coins.LocRewardedAdLabel = Scene.Label(ct, "RewardedAd", "REWARDED AD");
    // The warning colour suits the not-ready captions these labels start with.
    foreach (UILabel label in new[] { coins.SystemReadyLabel, coins.LocStaticAdLabel, coins.LocVideoAdLabel, coins.LocRewardedAdLabel })
      label.color = UI.WarningColor;
    UI.AdsLogLabel = Scene.Label(ct, "AdsLog");
    GameObject ads = UI.AdsSystem.gameObject;
    // The watch buttons go to the ads system and the pack buttons to the wings page. Each pack
    // caption shows its wing count, so a count of 100 reads "PACK 100".
    Button(ct, "WatchStatic", "WATCH STATIC", ads, "OnWatchStaticAd");
    Button(ct, "WatchVideo", "WATCH VIDEO", ads, "OnWatchVideoAd");
    Button(ct, "PackSmall", "PACK " + AdsSystem.PackSmallNumWings, coins.gameObject, "OnAdsPackSmall");
    Button(ct, "PackMedium", "PACK " + AdsSystem.PackMediumNumWings, coins.gameObject, "OnAdsPackMedium");
    Button(ct, "PackLarge", "PACK " + AdsSystem.PackLargeNumWings, coins.gameObject, "OnAdsPackLarge");
    // Both boxes start from the ads system's current flags and carry no caption.
    Checkbox(ct, "AutoCache", ads, "OnToggleAutoCache").isChecked = UI.AdsSystem.AutoCacheChartboostAds;
    Checkbox(ct, "RefreshCache", ads, "OnToggleRefreshCache").isChecked = UI.AdsSystem.RefreshCacheAds;

    // The tabs: a radio group whose first box (free flight) is checked at the start.
    UI.TabMenus = new MenuBase[] { freeFlight, missions, coins };
    // Object names drop the spaces, so "FREE FLIGHT" becomes "FREEFLIGHT", while the caption keeps
    // them; index i matches UI.TabMenus[i].
    string[] names = { "FREE FLIGHT", "MISSIONS", "WINGS" };
    for (int i = 0; i < names.Length; i++) {
      UICheckbox tab = Checkbox(tabs, names[i].Replace(" ", ""), ui, "OnMainMenuTab", names[i]);
      // Sharing the Tabs root makes the three boxes one radio group.
      tab.radioButtonRoot = tabs;
      tab.isChecked = i == 0;
      MenuBase page = UI.TabMenus[i];
      // Every page starts inactive, including the first one whose box is checked.
      page.gameObject.SetActive(false);
      // The page's type decides which menu gets the box; MenuTestCoins falls to the last branch.
      if (page is MenuFreeFlight) freeFlight.MenuCheckbox = tab;
      else if (page is MenuEmpty) missions.MenuCheckbox = tab;
      else coins.MenuCheckbox = tab;
    }
  }

  static MenuSettings BuildSettings(GameObject ui) {
    // The settings menu starts inactive. Its sliders and boxes tell the menu's own object, while
    // Close tells UIManager.
    MenuSettings s = Scene.Add<MenuSettings>(ui.transform, "Settings");
    s.gameObject.SetActive(false);
    Transform t = s.transform;
    GameObject go = s.gameObject;
    s.MasterVolumeSlider = Slider(t, "MasterVolume", go, "OnMasterVolumeChanged");
    s.AlarmsVolumeSlider = Slider(t, "AlarmsVolume", go, "OnAlarmsVolumeChanged");
    s.CollisionWarnTimeSlider = Slider(t, "CollisionWarnTime", go, "OnCollisionWarnTimeChanged");
    s.HUDTransparencySlider = Slider(t, "HUDTransparency", go, "OnHUDTransparencyChange");
    s.HUDMaterial = ScenePanels.HUDMaterial;
    s.UnitsMeasureSlider = Slider(t, "UnitsMeasure", go, "OnUnitsMeasureChanged");
    // Three steps give the units slider the values 0, 0.5 and 1, one per unit standard.
    s.UnitsMeasureSlider.numberOfSteps = 3;
    s.UnitsStandardLabel = Scene.Label(t, "UnitsStandard");
    s.SpeedUnitLabel = Scene.Label(t, "SpeedUnit");
    s.AltitudeUnitLabel = Scene.Label(t, "AltitudeUnit");
    s.DistanceUnitLabel = Scene.Label(t, "DistanceUnit");
    // 30 and 40 FPS: a radio pair that may be left with none checked (no limit).
    s.FPSLimit30Checkbox = Checkbox(t, "FPSLimit30", go, "OnFPSLimit30Checked", "30 FPS");
    s.FPSLimit40Checkbox = Checkbox(t, "FPSLimit40", go, "OnFPSLimit40Checked", "40 FPS");
    // Only boxes sharing radioButtonRoot t group together, so terrain bump and blob shadows stay
    // independent under the same parent.
    s.FPSLimit30Checkbox.radioButtonRoot = s.FPSLimit40Checkbox.radioButtonRoot = t;
    s.FPSLimit30Checkbox.optionCanBeNone = s.FPSLimit40Checkbox.optionCanBeNone = true;
    s.TerrainBumpCheckbox = Checkbox(t, "TerrainBump", go, "OnTerrainBumpChecked", "TERRAIN BUMP");
    s.BlobShadowCheckbox = Checkbox(t, "BlobShadow", go, "OnBlobShadowChecked", "BLOB SHADOWS");
    foreach (UICheckbox cb in new[] { s.FPSLimit30Checkbox, s.FPSLimit40Checkbox, s.TerrainBumpCheckbox, s.BlobShadowCheckbox })
      cb.isChecked = false;
    // One slot per camera flavour, each with its move buttons.
    s.CamFlavoursPanel = Scene.Add<UIPanel>(t, "CamFlavours");
    // One item per default camera flavour, named Cam0, Cam1 and so on. Its Up and Down buttons
    // have no caption and tell the settings menu.
    for (int i = 0; i < SceneWorld.Cams.DefaultFlavours.Length; i++) {
      CamFlavourItem item = Scene.Add<CamFlavourItem>(s.CamFlavoursPanel.transform, "Cam" + i);
      item.Label = Scene.Label(item.transform, "Label");
      Scene.Button(item.transform, "Up", go, "OnCamFlavourMoveUp");
      Scene.Button(item.transform, "Down", go, "OnCamFlavourMoveDown");
    }
    Button(t, "Close", "CLOSE", ui, "OnToggleSettings");
    return s;
  }

  static MenuControls BuildControls(GameObject ui) {
    MenuControls c = Scene.Add<MenuControls>(ui.transform, "Controls");
    c.gameObject.SetActive(false);
    Transform t = c.transform;
    GameObject go = c.gameObject;
    Transform presets = Scene.Child(t, "Presets").transform;
    // c.Presets is read right after the component is added, so it must already hold the presets;
    // each preset's name serves as both object name and caption.
    c.PresetCheckboxes = new UICheckbox[c.Presets.Length];
    for (int i = 0; i < c.Presets.Length; i++) {
      UICheckbox cb = c.PresetCheckboxes[i] = Checkbox(presets, c.Presets[i].Name, go, "OnPresetChecked", c.Presets[i].Name);
      // The presets form a radio group under Presets, with none checked at start.
      cb.radioButtonRoot = presets;
      cb.isChecked = false;
    }
    c.PresetLabel = Scene.Label(t, "Preset");
    c.RollSensitivitySlider = Slider(t, "RollSensitivity", go, "OnRollSensitivityChanged");
    c.PitchSensitivitySlider = Slider(t, "PitchSensitivity", go, "OnPitchSensitivityChanged");
    c.PitchInvertCheckbox = Checkbox(t, "PitchInvert", go, "OnPitchInvertChecked", "INVERT PITCH");
    c.PitchInvertCheckbox.isChecked = false;
    Button(t, "Close", "CLOSE", ui, "OnToggleControls");
    return c;
  }

  static T BuildPause<T>(GameObject ui, string name, int rows) where T : MenuPauseMission {
    T menu = Scene.Add<T>(ui.transform, name);
    menu.gameObject.SetActive(false);
    menu.GeneralInfoLabel = Scene.Label(menu.transform, "Info");
    // Rows sizes both label arrays; row i gets Descr i and Val i, for example Descr0 and Val0.
    menu.ProgressDescrLabels = new UILabel[rows];
    menu.ProgressValLabels = new UILabel[rows];
    for (int i = 0; i < rows; i++) {
      menu.ProgressDescrLabels[i] = Scene.Label(menu.transform, "Descr" + i);
      menu.ProgressValLabels[i] = Scene.Label(menu.transform, "Val" + i);
    }
    return menu;
  }

  static MissionsManager.VehiclePrepPrms Prep(string name, float length, float space = 0f, float min = 0f, float max = 0f) {
    // Length and the cargo values default to 0. For the cargo aircraft, CargoSpace 17 is exactly
    // the span from -8.5 to 8.5.
    return new MissionsManager.VehiclePrepPrms { Name = name, Length = length, CargoSpace = space, CargoMinLongitude = min, CargoMaxLongitude = max };
  }

  static MissionsManager.UnlockItem Unlock(string id, int price) {
    return new MissionsManager.UnlockItem { Id = id, Price = price };
  }

  // A button with its caption.
  static UIButtonMessage Button(Transform parent, string name, string text, GameObject target, string function) {
    UIButtonMessage bttn = Scene.Button(parent, name, target, function);
    // The caption goes on a child named Label.
    Scene.Label(bttn.transform, "Label", text);
    return bttn;
  }

  static UICheckbox Checkbox(Transform parent, string name, GameObject receiver, string function, string text = null) {
    UICheckbox cb = Scene.Add<UICheckbox>(parent, name);
    cb.eventReceiver = receiver;
    cb.functionName = function;
    // A caption label is added only when text is given: AutoCache and RefreshCache have none.
    if (text != null) Scene.Label(cb.transform, "Label", text);
    return cb;
  }

  static UISlider Slider(Transform parent, string name, GameObject receiver, string function) {
    UISlider slider = Scene.Add<UISlider>(parent, name);
    // A slider gets only a receiver and a function name here; its steps keep their default unless
    // set afterwards, as the units slider's are.
    slider.eventReceiver = receiver;
    slider.functionName = function;
    return slider;
  }
}
