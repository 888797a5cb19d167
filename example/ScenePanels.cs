/*
 * Builds the in-game UI: first the marker and map-item prefabs, then two panels. Each panel comes
 * from the shared frame in Panel<T> plus modules. The main panel holds flight controls, common
 * aircraft UI, screens, autopilot, aim, on-foot and vehicle modules, and its drawers. The gunship
 * panel holds only block-by-block flight controls, its switches and aim. Every module's containers
 * start inactive. Results leave through static fields: the panels, their pause buttons for
 * SceneMenus, the HUD material for the settings, and Scene.Messages.
 */
using UnityEngine;

// The game panels: the main one and the gunship one, built inactive (UIManager shows the one in use
// when a mission links it). Each module's UI sits under the panel's "Sub"; widgets are blank.
public static class ScenePanels {
  public static PanelMainGame MainPanel;
  public static PanelGunshipGame GunshipPanel;
  // Their pause buttons: SceneMenus points them at UIManager (OnPause).
  public static UIButtonMessage[] PauseButtons = new UIButtonMessage[0];
  // The material of the HUD's widgets, which the settings' HUD transparency fades.
  public static Material HUDMaterial;

  static readonly Vector2 Zero = Vector2.zero;
  /// <summary>
  /// Prefab objects, filled by Build before any panel exists. Panel&lt;T&gt; hands the two markers
  /// to MarkersDisplay and Screens hands the four nav items to ScreenNAV, so building a panel first
  /// would pass nulls.
  /// </summary>
  static GameObject aimMarker, checkpointMarker, navAircraft, navVehicle, navCheckpoint, navRunway;

  public static void Build(Transform root) {
    aimMarker = Prefab("AimMarker", false);
    checkpointMarker = Prefab("CheckpointMarker", true);
    navAircraft = Prefab("NavAircraft", false);
    navVehicle = Prefab("NavVehicle", false);
    navCheckpoint = Prefab("NavCheckpoint", false);
    navRunway = Prefab("NavRunway", false);
    MainPanel = BuildMain(root);
    GunshipPanel = BuildGunship(root);
    // Each pause button is found by its "Pause" name under the panel's Sub.
    PauseButtons = new UIButtonMessage[] { Pause(MainPanel), Pause(GunshipPanel) };
    // Messages go to the main panel's display, not the gunship panel's.
    Scene.Messages = MainPanel.MsgDisplay;
  }

  // UI prefabs (markers and map items): a sprite, the checkpoint marker with its arrow.
  static GameObject Prefab(string name, bool arrow) {
    // The prefab objects sit in the scene itself, outside any panel, and stay active.
    GameObject go = new GameObject(name);
    go.AddComponent<UISprite>();
    if (arrow)
      Sprite(go.transform, "Arrow");
    // Each prefab is registered under "UI/" plus its name, for example "UI/AimMarker".
    Resources.Register("UI/" + name, go);
    return go;
  }

  static PanelMainGame BuildMain(Transform root) {
    PanelMainGame panel = Panel<PanelMainGame>(root, "Panel");
    // The testing keys: Utilitary hands the aircraft to the AI pilot and back, Y pauses.
    panel.TestingWithKeysInput = true;
    // Modules sit under Sub, so hiding Sub would hide all of them while the displays under the
    // panel stay.
    Transform sub = panel.SubPanel.transform;
    GameObject pg = panel.gameObject;

    // Not by blocks: on the main panel the whole Flight module object hides at once.
    ModuleAircraftCtrlsUI ctrls = Ctrls<ModuleAircraftCtrlsUI>(sub, "Flight", false);
    ModuleAircraftCommonUI common = Common(panel, sub);
    ModuleAircraftScreensUI screens = Scene.Add<ModuleAircraftScreensUI>(sub, "ScreensModule");
    // The screens module shares the common module's HUD, screens display and in-person button
    // instead of having its own.
    screens.HUD = common.HUD;
    screens.ScreensDisplay = common.ScreensDisplay;
    screens.InPersonButton = common.InPersonButton;
    ModuleAutoPilotUI ap = AutoPilot(sub);
    ModulePersonUI person = Person(sub);
    ModuleVehicleUI vehicle = Vehicle(sub);
    // The aim module is built inline; the array order is the order in which the panel holds its
    // modules.
    panel.Modules = new ModuleGameUI[] { ctrls, common, screens, ap, Aim(sub), person, vehicle };

    // UIBlocks, by PanelGame.UIBlock: the aircraft's control blocks, cams, info, misc items, drawer,
    // and the cargo transfer button.
    Transform f = ctrls.transform;
    // One slot per UIBlock value up to TransferCargo, so that value sizes the array: if
    // TransferCargo were 13, there would be 14 slots.
    panel.UIBlocks = new GameObject[(int)PanelGame.UIBlock.TransferCargo + 1];
    string[] flight = { "RollPitch", "Yaw", "Throttle", "Brakes", "AutoBrakes", "Reverse", "Gear", "Flaps" };
    // Slots 0 to 7 are filled by position rather than by enum name, so this list must follow
    // UIBlock's first eight values. Each child was made by Ctrls, and renaming one makes Find
    // return null here.
    for (int i = 0; i < flight.Length; i++)
      panel.UIBlocks[i] = f.Find(flight[i]).gameObject;
    panel.UIBlocks[(int)PanelGame.UIBlock.AuxBrakes] = f.Find("AuxBrakes").gameObject;
    panel.UIBlocks[(int)PanelGame.UIBlock.Cams] = sub.Find("Cams").gameObject;
    // The Info block is the screens display's parent, the Info object made by Common, so hiding it
    // also hides the distance label.
    panel.UIBlocks[(int)PanelGame.UIBlock.Info] = common.ScreensDisplay.transform.parent.gameObject;
    panel.UIBlocks[(int)PanelGame.UIBlock.MiscItems] = common.MiscDrawer.gameObject;
    panel.UIBlocks[(int)PanelGame.UIBlock.MultiDrawer] = common.MultipurposeDrawer.gameObject;
    // The transfer button belongs to the vehicle module yet is a block of its own.
    panel.UIBlocks[(int)PanelGame.UIBlock.TransferCargo] = vehicle.CargoTransferButton.gameObject;

    // Modes drawer: a radio group of three mode and three sub-mode checkboxes.
    panel.ModesDrawer = Drawer(sub, "Modes", new Vector3(0f, 300f, 0f), new Vector3(0f, 200f, 0f), pg);
    // ModesArrows keeps the toggle's arrow sprite; the toggle's clicks go to the panel.
    panel.ModesArrows = new Transform[] { Toggle(panel.ModesDrawer.transform, pg, "OnExtendRetractModes") };
    Transform modes = Content(panel.ModesDrawer.transform);
    string[] nums = { "One", "Two", "Three" };
    panel.ModeButtons = new PanelMainGame.ModeButton[3];
    panel.SubModeButtons = new PanelMainGame.SubModeButton[3];
    // For i = 0 the pair is Mode1 with OnModeButtonOne and SubMode1 with OnSubModeButtonOne. All
    // six boxes share the modes root, so checking one clears the rest, and each label shows its
    // name in capitals, such as MODE1.
    for (int i = 0; i < 3; i++) {
      panel.ModeButtons[i] = new PanelMainGame.ModeButton();
      panel.ModeButtons[i].Checkbox = Check(modes, "Mode" + (i + 1), pg, "OnModeButton" + nums[i], false, modes, out panel.ModeButtons[i].Label);
      panel.SubModeButtons[i] = new PanelMainGame.SubModeButton();
      panel.SubModeButtons[i].Checkbox = Check(modes, "SubMode" + (i + 1), pg, "OnSubModeButton" + nums[i], false, modes, out panel.SubModeButtons[i].Label);
    }

    // Ctrls drawer: the screens and the autopilot share a place, so one hides the other.
    panel.CtrlsDrawer = Drawer(sub, "Ctrls", new Vector3(-400f, 0f, 0f), new Vector3(-300f, 0f, 0f), pg);
    panel.CtrlsArrows = new Transform[] { Toggle(panel.CtrlsDrawer.transform, pg, "OnExtendRetractCtrls") };
    Transform groups = Content(panel.CtrlsDrawer.transform);
    UILabel unused;
    // Two independent boxes, Screens checked and AutoPilot not, both send OnCtrlsGroup; each names
    // the container it governs.
    panel.CtrlsGroups = new PanelMainGame.CtrlsGroup[] {
      new PanelMainGame.CtrlsGroup { Checkbox = Check(groups, "Screens", pg, "OnCtrlsGroup", true, null, out unused),
        Container = common.ScreensDisplay.gameObject, MaskLocation = "000000110" },
      new PanelMainGame.CtrlsGroup { Checkbox = Check(groups, "AutoPilot", pg, "OnCtrlsGroup", false, null, out unused),
        Container = ap.gameObject, MaskLocation = "000000011" }
    };
    // The autopilot module starts hidden to match its unchecked box.
    ap.gameObject.SetActive(false);
    return panel;
  }

  static PanelGunshipGame BuildGunship(Transform root) {
    PanelGunshipGame panel = Panel<PanelGunshipGame>(root, "GunshipPanel");
    Transform sub = panel.SubPanel.transform;
    // By blocks: each child of the gunship's Flight object is a container, so the module object
    // itself stays active.
    ModuleAircraftCtrlsUIGG ctrls = Ctrls<ModuleAircraftCtrlsUIGG>(sub, "Flight", true);
    // The gunship's switches stay when the flight controls hide for aiming.
    GameObject mg = ctrls.gameObject;
    // Both switches sit under Sub, outside the Flight blocks, and tell the controls module. Each
    // carries two light sprites, and the second is attached after finding the button again by
    // name.
    ctrls.FlightModeLight = Sprite(Scene.Button(sub, "SwitchModes", mg, "OnSwitchModes").transform, "FlightLight");
    ctrls.GunshipModeLight = Sprite(sub.Find("SwitchModes"), "GunshipLight");
    ctrls.MainCtrlsLight = Sprite(Scene.Button(sub, "SwitchFwdGun", mg, "OnSwitchFwdGun").transform, "MainLight");
    ctrls.FwdGunLight = Sprite(sub.Find("SwitchFwdGun"), "GunLight");
    Transform fwdGun = Scene.Child(sub, "FwdGun").transform;
    // The forward gun's fire button and ammo label are grouped in FwdGun, which starts hidden.
    ctrls.FwdGunFireButton = Scene.Button(fwdGun, "Fire", null, "OnFireForwardGun");
    ctrls.FwdGunAmmoLabel = Scene.Label(fwdGun, "Ammo");
    fwdGun.gameObject.SetActive(false);

    panel.Modules = new ModuleGameUI[] { ctrls, Aim(sub) };
    return panel;
  }

  // Gunship aiming (also the main panel's gunship sub-mode): weapons (zoom, a fire button and ammo
  // count per weapon of the gunship) or orbit controls, switched by a button.
  static ModuleAimCtrlsUI Aim(Transform sub) {
    // The aim module keeps everything in one UI container: the switch with one light per mode, and
    // the Weapons and Orbit groups.
    ModuleAimCtrlsUI aim = Scene.Add<ModuleAimCtrlsUI>(sub, "Aim");
    Transform a = aim.transform;
    GameObject am = aim.gameObject;
    GameObject aimUI = Scene.Child(a, "UI");
    aim.UIContainers = new GameObject[] { aimUI };
    aim.AimCtrlsLight = Sprite(Scene.Button(aimUI.transform, "SwitchAim", am, "OnSwitchAimCtrls").transform, "AimLight");
    aim.APCtrlsLight = Sprite(aimUI.transform.Find("SwitchAim"), "APLight");
    aim.AimCtrlsContainer = Scene.Child(aimUI.transform, "Weapons");
    aim.APCtrlsContainer = Scene.Child(aimUI.transform, "Orbit");
    Transform w = aim.AimCtrlsContainer.transform, o = aim.APCtrlsContainer.transform;
    // The zoom stick runs from 0 to 1 on y only, does not recenter y and drives no levers.
    aim.ZoomCamJoystick = Stick(w, "Zoom", "ReceiveZoomCamInput", Zero, new Vector2(0f, 1f), false, false, 0);
    aim.FireButtons = new UIButtonMessage[2];
    aim.AmmoLabels = new UILabel[2];
    // Two weapons: Fire1 and Fire2 send OnFireWeapon1 and OnFireWeapon2, each with an Ammo label
    // inside its button.
    for (int i = 0; i < 2; i++) {
      aim.FireButtons[i] = Scene.Button(w, "Fire" + (i + 1), null, "OnFireWeapon" + (i + 1));
      aim.AmmoLabels[i] = Scene.Label(aim.FireButtons[i].transform, "Ammo");
    }
    // Linear and Orbit each carry a Light of their own, kept as InLineLight and InOrbitLight.
    aim.SetLinearButton = Scene.Button(o, "Linear", null, "OnSetLinear");
    aim.InLineLight = Sprite(aim.SetLinearButton.transform, "Light");
    aim.SetOrbitButton = Scene.Button(o, "Orbit", null, "OnSetOrbit");
    aim.InOrbitLight = Sprite(aim.SetOrbitButton.transform, "Light");
    aimUI.SetActive(false);
    return aim;
  }

  // What every game panel has: the play UI (Sub) with the panning area, cams, pause and FPS; the
  // end banner; the warnings, markers and messages displays.
  static T Panel<T>(Transform root, string name) where T : PanelGame {
    T panel = Scene.Add<T>(root, name);
    Transform p = panel.transform;
    // Both panels get the same colours: white for normal, green (0.4, 1, 0.4) for selected and red
    // (1, 0.3, 0.2) for warning.
    panel.ColorNormal = Color.white;
    panel.ColorSelected = new Color(0.4f, 1f, 0.4f);
    panel.ColorWarning = new Color(1f, 0.3f, 0.2f);
    panel.SubPanel = Scene.Child(p, "Sub");
    Transform sub = panel.SubPanel.transform;
    // The panning area reports OnPaning; its receiver object is not set here.
    panel.PaningArea = Scene.Add<AxSimpleDrag>(sub, "Pan");
    panel.PaningArea.Receiver.FunctionName = "OnPaning";
    Transform cams = Scene.Child(sub, "Cams").transform;
    // The next-camera button tells the panel itself, while Pause gets no target here.
    Scene.Button(cams, "Next", panel.gameObject, "OnNextCamera");
    panel.CamLabel = Scene.Label(cams, "Label");
    Scene.Button(sub, "Pause", null, "OnPause");
    panel.FPSLabel = Scene.Label(sub, "FPS");
    panel.EndContainer = Scene.Child(p, "End");
    // The end banner starts hidden with its caption already set.
    panel.FinishLabel = Scene.Label(panel.EndContainer.transform, "Label", "MISSION OVER");
    panel.EndContainer.SetActive(false);

    // The displays hang off the panel rather than Sub, so they stay when Sub hides.
    panel.WarnDisplay = Scene.Add<WarningsDisplay>(p, "Warnings");
    panel.WarnDisplay.WarningLabel = Scene.Label(panel.WarnDisplay.transform, "Label");
    panel.MarkDisplay = Scene.Add<MarkersDisplay>(p, "Markers");
    // The markers receive the prefabs that Build made first.
    panel.MarkDisplay.PrefabAimMarker = aimMarker;
    panel.MarkDisplay.PrefabCheckpointMarker = checkpointMarker;
    panel.MsgDisplay = Scene.Add<MessageDisplay>(p, "Messages");
    MessageDisplay msg = panel.MsgDisplay;
    msg.Container = Scene.Child(msg.transform, "Container");
    Transform box = msg.Container.transform;
    msg.Title = Scene.Label(box, "Title");
    msg.Msg = Scene.Label(box, "Msg");
    msg.Back = Sprite(box, "Back");
    // Back is drawn at 0.8 alpha, while frame and shadow keep their default.
    msg.Back.alpha = 0.8f;
    msg.Frame = Sprite(box, "Frame");
    msg.Shadow = Sprite(box, "Shadow");
    msg.Container.SetActive(false);
    // The panel is switched off last, after all its children exist.
    panel.gameObject.SetActive(false);
    return panel;
  }

  static UIButtonMessage Pause(PanelGame panel) {
    // Relies on the "Pause" name that Panel<T> gives; a rename makes Find return null and this
    // line throw.
    return panel.SubPanel.transform.Find("Pause").GetComponent<UIButtonMessage>();
  }

  // The flight controls; their buttons and joysticks are pointed at the aircraft on link. They hide
  // with the module's object, or block by block when its object must stay (the gunship's switches
  // talk to it while aiming).
  static T Ctrls<T>(Transform sub, string name, bool byBlocks) where T : ModuleAircraftCtrlsUI {
    T m = Scene.Add<T>(sub, name);
    Transform t = m.transform;
    GameObject mg = m.gameObject;

    Transform rp = Scene.Child(t, "RollPitch").transform;
    // Roll and pitch use a circular stick from -1 to 1 on both axes that recenters y; the stick
    // and yoke sprites ride on its thumb.
    m.RollPitchJoystick = Stick(rp, "Joystick", "ReceiveRollPitchInput", -Vector2.one, Vector2.one, true, true, 0);
    m.RollPitchStick = Sprite(m.RollPitchJoystick.thumb, "Stick");
    m.RollPitchYoke = Sprite(m.RollPitchJoystick.thumb, "Yoke");
    m.RollPitchLabel = Scene.Label(rp, "Label");
    m.HideShowRollPitchObj = m.RollPitchJoystick.gameObject;
    // The hide-show button sits next to the joystick, with its label inside the button.
    m.HideShowRollPitchLabel = Scene.Label(Scene.Button(rp, "HideShow", mg, "OnHideShowJoystick").transform, "Label");

    // Yaw runs on x only, from -1 to 1, and does not recenter y.
    m.YawJoystick = Stick(Scene.Child(t, "Yaw").transform, "Joystick", "ReceiveYawInput", new Vector2(-1f, 0f), new Vector2(1f, 0f), true, false, 0);

    // One throttle per engine count (1 to 4 engines), each with a lever per engine.
    Transform th = Scene.Child(t, "Throttle").transform;
    // Four throttles, one per engine count: Engines3 holds a stick with three levers. Each runs 0
    // to 1 on y and does not recenter, so the setting stays where it was left.
    m.ThrottleJoysticks = new AxJoystick[4];
    for (int i = 0; i < 4; i++)
      m.ThrottleJoysticks[i] = Stick(Scene.Child(th, "Engines" + (i + 1)).transform, "Joystick", "ReceiveThrottleInput", Zero, Vector2.up, false, false, i + 1);
    m.ThrottleLabel = Scene.Label(th, "Label");

    Transform gear = Scene.Child(t, "Gear").transform;
    m.GearButton = Scene.Button(gear, "Button", null, "ReceiveGearInput");
    // The gear lever's tween moves it between y -20 and 20.
    m.GearLever = Tween(gear, "Lever", new Vector3(0f, -20f, 0f), new Vector3(0f, 20f, 0f));
    m.GearDownSprite = Sprite(gear, "Down");
    m.GearUnlockSprite = Sprite(gear, "Unlock");

    // Brakes are held while pressed.
    m.BrakesButton = Scene.Button(t, "Brakes", null, "ReceiveBrakesInput");
    m.BrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
    // The auxiliary brakes send the same ReceiveBrakesInput as the main brakes.
    m.AuxBrakesButton = Scene.Button(t, "AuxBrakes", null, "ReceiveBrakesInput");
    m.AuxBrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
    m.AutoBrakesButton = Scene.Button(t, "AutoBrakes", null, "ReceiveAutoBrakesInput");
    m.AutoBrakesLight = Scene.Label(m.AutoBrakesButton.transform, "Light");
    m.ReversersButton = Scene.Button(t, "Reverse", null, "ReceiveReverserInput");
    m.ReversersLight = Sprite(m.ReversersButton.transform, "Light");

    Transform flaps = Scene.Child(t, "Flaps").transform;
    m.FlapsDecreaseButton = Scene.Button(flaps, "Decrease", null, "ReceiveFlapsDecreaseInput");
    // Each flaps button also gets a UIButton, so it can be disabled; Program's click then skips
    // it.
    m.FlapsDecreaseProps = m.FlapsDecreaseButton.gameObject.AddComponent<UIButton>();
    m.FlapsDecreaseLabel = Scene.Label(m.FlapsDecreaseButton.transform, "Label");
    m.FlapsIncreaseButton = Scene.Button(flaps, "Increase", null, "ReceiveFlapsIncreaseInput");
    m.FlapsIncreaseProps = m.FlapsIncreaseButton.gameObject.AddComponent<UIButton>();
    m.FlapsIncreaseLabel = Scene.Label(m.FlapsIncreaseButton.transform, "Label");
    m.FlapsLabel = Scene.Label(flaps, "Label");
    // By blocks, every child of the module at this point is a container: RollPitch, Yaw, Throttle,
    // Gear, Brakes, AuxBrakes, AutoBrakes, Reverse and Flaps, nine in all. Otherwise the single
    // container is the module's own object.
    m.UIContainers = new GameObject[byBlocks ? t.childCount : 1];
    for (int i = 0; i < m.UIContainers.Length; i++)
      m.UIContainers[i] = byBlocks ? t.GetChild(i).gameObject : mg;
    foreach (GameObject container in m.UIContainers)
      container.SetActive(false);
    return m;
  }

  // The aircraft's common UI: HUD, screens, misc items drawer, HUD and cockpit screens buttons, the
  // in-person button, the multipurpose drawer (cargo and modes shelves) and the cargo sub-module.
  static ModuleAircraftCommonUI Common(PanelGame panel, Transform sub) {
    ModuleAircraftCommonUI m = Scene.Add<ModuleAircraftCommonUI>(sub, "Aircraft");
    Transform t = m.transform;
    GameObject mg = m.gameObject;
    // Everything of the common module sits in its UI child, the module's one container.
    GameObject ui = Scene.Child(t, "UI");
    Transform u = ui.transform;
    m.UIContainers = new GameObject[] { ui };

    m.HUD = Scene.Add<HeadsUpDisplay>(u, "HUD");
    m.HUD.Container = Scene.Child(m.HUD.transform, "Container");
    Transform hud = m.HUD.Container.transform;
    m.HUD.SpeedLabel = Scene.Label(hud, "Speed");
    m.HUD.AltLabel = Scene.Label(hud, "Alt");
    m.HUD.HeadingLabel = Scene.Label(hud, "Heading");
    m.HUD.PitchLadder = Sprite(hud, "Ladder").transform;
    // One material, created here and stored as the static HUDMaterial, goes to every widget of the
    // HUD container, inactive ones included. Common runs for the main panel only, so the settings'
    // slider fades that panel's HUD.
    HUDMaterial = new Material(Shader.Find("HUD"));
    foreach (UIWidget w in hud.GetComponentsInChildren<UIWidget>(true))
      w.material = HUDMaterial;
    // The container is hidden only after the material has been set.
    m.HUD.Container.SetActive(false);

    Transform info = Scene.Child(u, "Info").transform;
    m.DistLabel = Scene.Label(info, "Dist", "0");
    m.ScreensDisplay = Screens(info);

    // The misc drawer reports the end of its tween to the panel, while its toggle tells this
    // module.
    m.MiscDrawer = Drawer(u, "Misc", new Vector3(0f, -400f, 0f), new Vector3(0f, -300f, 0f), panel.gameObject);
    Transform misc = m.MiscDrawer.transform;
    m.MiscArrows = new Transform[] { Toggle(misc, mg, "OnExtendRetractMisc") };
    // The items area is a draggable panel with a UIPanel of its own on the same object.
    m.MiscItemsPanel = Scene.Add<UIDraggablePanel>(Content(misc), "Items");
    m.MiscItemsPanel.gameObject.AddComponent<UIPanel>();
    Transform items = m.MiscItemsPanel.transform;
    // Hidden is a child of the module, outside UI, and stays inactive.
    m.HiddenMiscButtonsParent = Scene.Child(t, "Hidden").transform;
    m.HiddenMiscButtonsParent.gameObject.SetActive(false);
    // Four engine buttons, each with its own handler (the second sends ReceiveEngine2Input) and an
    // On and an Off light.
    m.EnginesButtons = new UIButtonMessage[4];
    m.EnginesLightsON = new UISprite[4];
    m.EnginesLightsOFF = new UISprite[4];
    for (int i = 0; i < 4; i++) {
      m.EnginesButtons[i] = Scene.Button(items, "Engine" + (i + 1), null, "ReceiveEngine" + (i + 1) + "Input");
      Scene.Label(m.EnginesButtons[i].transform, "Label", "ENGINE " + (i + 1));
      m.EnginesLightsON[i] = Sprite(m.EnginesButtons[i].transform, "On");
      m.EnginesLightsOFF[i] = Sprite(m.EnginesButtons[i].transform, "Off");
    }
    m.MiscButtons = new ButtonGeneric[4];
    // Four run-time buttons with empty handlers and a light each.
    for (int i = 0; i < 4; i++)
      m.MiscButtons[i] = Generic(items, "Item" + (i + 1), null, "", true);

    m.ToggleHUDButton = Scene.Button(u, "ToggleHUD", null, "OnToggleHUD");
    m.ToggleHUDLight = Sprite(m.ToggleHUDButton.transform, "Light");
    m.CycleScreensButton = Scene.Button(u, "CycleScreens", mg, "OnCycleCockpitScreens");
    m.CycleScreensLabel = Scene.Label(m.CycleScreensButton.transform, "Label");
    m.InPersonButton = Scene.Button(u, "InPerson", mg, "OnSwitchAircraftToInPerson").gameObject;
    // The AI-flying caption starts hidden.
    m.AIFlyingMessage = Scene.Label(u, "AIFlying", "AI FLYING").gameObject;
    m.AIFlyingMessage.SetActive(false);

    // Velocity and elevation icons are placed in the markers display's space.
    Transform marks = panel.MarkDisplay.transform;
    m.VectorIconSprite = Sprite(marks, "Vector");
    m.VectorIcon = m.VectorIconSprite.transform;
    m.ElevationIconSprite = Sprite(marks, "Elevation");
    m.ElevationIcon = m.ElevationIconSprite.transform;

    m.MultipurposeDrawer = Scene.Add<MultiDrawerShelves>(u, "Drawer");
    MultiDrawerShelves d = m.MultipurposeDrawer;
    d.BackShadow = Sprite(d.transform, "Shadow").transform;
    // The drawer's back shadow starts hidden; its two mode buttons are also listed in
    // GenericBttns.
    d.BackShadow.gameObject.SetActive(false);
    m.PilotModeButton = Generic(d.transform, "Pilot", null, "OnSwitchToPilotMode", true);
    m.AutoPilotModeButton = Generic(d.transform, "AutoPilot", null, "OnSwitchToAutoPilotMode", true);
    m.PilotModeButton.Label.text = "PILOT";
    m.AutoPilotModeButton.Label.text = "AUTOPILOT";
    d.GenericBttns = new ButtonGeneric[] { m.PilotModeButton, m.AutoPilotModeButton };
    // Two shelves: Cargo with one fixed button sending OnDropCargo, and Modes with none.
    d.Shelves = new MultiDrawerShelves.ShelfData[] {
      Shelf(d, MultiDrawerShelves.ShelfType.Cargo, 1, "OnDropCargo"),
      Shelf(d, MultiDrawerShelves.ShelfType.Modes, 0)
    };
    // The cargo sub-module is a component on the module's own object.
    m.SubModules = new SubModuleUI[] { mg.AddComponent<SubModuleCargoUI>() };
    ui.SetActive(false);
    return m;
  }

  // A shelf of the multipurpose drawer: its toggle, and its buttons' container with back and frame.
  // The cargo shelf's fixed button tells the aircraft module's object, where its cargo sub-module drops the cargo.
  static MultiDrawerShelves.ShelfData Shelf(MultiDrawerShelves d, MultiDrawerShelves.ShelfType type, int fixedCount, string function = "") {
    MultiDrawerShelves.ShelfData shelf = new MultiDrawerShelves.ShelfData();
    shelf.TypeShelf = type;
    // A shelf is a tween named after its type, "Cargo" or "Modes", moving x from -54 to -177.
    TweenPosition tw = Tween(d.transform, type.ToString(), new Vector3(-54f, 0f, 0f), new Vector3(-177f, 0f, 0f));
    shelf.Drawer = tw.gameObject.AddComponent<DrawerShelf>();
    // The shelf's toggle tells the drawer object, and its arrow sprite is kept on the shelf.
    shelf.Drawer.Arrows = new Transform[] { Sprite(Scene.Button(tw.transform, "Toggle", d.gameObject, "OnExtendRetractShelf").transform, "Arrow").transform };
    Transform bttns = Scene.Child(tw.transform, "Bttns").transform;
    shelf.ContainerBack = Sprite(bttns, "Back").transform;
    shelf.ContainerFrame = Sprite(bttns, "Frame").transform;
    shelf.FixedBttns = new ButtonGeneric[fixedCount];
    for (int i = 0; i < fixedCount; i++) {
      shelf.FixedBttns[i] = Generic(bttns, "Button" + (i + 1), null, function, false);
      // Fixed buttons carry their shelf's type in capitals, for example "CARGO".
      shelf.FixedBttns[i].Label.text = type.ToString().ToUpperInvariant();
    }
    shelf.DepthBttnsBack = 10;
    // Each shelf starts inactive.
    tw.gameObject.SetActive(false);
    return shelf;
  }

  // The cockpit screens over the panel: tape PFD, compass PFD, NAV map, PLAN and damage.
  static HUDScreensDisplay Screens(Transform parent) {
    HUDScreensDisplay sd = Scene.Add<HUDScreensDisplay>(parent, "Screens");
    Transform s = sd.transform;
    sd.TitleLabel = Scene.Label(s, "Title");
    // The Next button tells the display itself; the five screens are stored in the order they are
    // built.
    Scene.Button(s, "Next", sd.gameObject, "OnNextScreen");
    ScreenPFDTape tape = Pfd<ScreenPFDTape>(s, "PFD");
    // The heading tape is a label inside a HeadingTape child, and its value labels Heading1 to
    // Heading5 sit beside it in that child.
    tape.HeadingTape = Scene.Label(Scene.Child(tape.transform, "HeadingTape").transform, "Tape");
    tape.HeadingValLabels = Labels(tape.HeadingTape.transform.parent, "Heading", 5);
    ScreenPFDCompass compass = Pfd<ScreenPFDCompass>(s, "Compass");
    compass.Compass = Sprite(compass.transform, "Rose").transform;
    compass.PathContainer = Scene.Child(compass.transform, "Path").transform;
    compass.PathAlignment = Sprite(compass.PathContainer, "Alignment").transform;
    compass.PathDeviation = Sprite(compass.PathContainer, "Deviation").transform;
    // NAV gets its heading scale, dashes and labels plus the four map prefabs, which Build must
    // have made first.
    ScreenNAV nav = Scene.Add<ScreenNAV>(s, "NAV");
    nav.Title = "NAV";
    nav.HeadingScale = Scene.Child(nav.transform, "Scale").transform;
    nav.HeadingDashedLines = Sprite(nav.transform, "Dashes").transform;
    nav.HeadingValLabels = Labels(nav.HeadingScale, "Heading", 5);
    nav.CrtHeadingLabel = Scene.Label(nav.transform, "Heading");
    nav.ItemsScale = 0.05f;
    nav.PrefabAircraft = navAircraft;
    nav.PrefabVehicle = navVehicle;
    nav.PrefabCheckpoint = navCheckpoint;
    nav.PrefabRunway = navRunway;
    ScreenPLAN plan = Scene.Add<ScreenPLAN>(s, "PLAN");
    plan.Title = "PLAN";
    ScreenDMG dmg = Scene.Add<ScreenDMG>(s, "DMG");
    dmg.Title = "DMG";
    dmg.PartsLabel = Scene.Label(dmg.transform, "Parts");
    dmg.HPLabel = Scene.Label(dmg.transform, "HP");
    dmg.WarningLabel = Scene.Label(dmg.transform, "Warning");
    sd.Screens = new ScreenCockpit[] { tape, compass, nav, plan, dmg };
    // All five screens start inactive.
    foreach (ScreenCockpit screen in sd.Screens)
      screen.gameObject.SetActive(false);
    return sd;
  }

  // A PFD's speed and altitude tapes (the tapes' first character is their tick), ground distance
  // and attitude indicator.
  static T Pfd<T>(Transform parent, string name) where T : ScreenPFD {
    T pfd = Scene.Add<T>(parent, name);
    Transform p = pfd.transform;
    // Title is the given name, so the two PFDs are titled "PFD" and "Compass".
    pfd.Title = name;
    pfd.SpeedLabel = Scene.Label(p, "Speed");
    pfd.SpeedUnitLabel = Scene.Label(p, "SpeedUnit");
    pfd.SpeedTape = Scene.Label(p, "SpeedTape", "-");
    pfd.AltLabel = Scene.Label(p, "Alt");
    pfd.AltUnitLabel = Scene.Label(p, "AltUnit");
    pfd.AltTape = Scene.Label(p, "AltTape", "-");
    pfd.DistGndLabel = Scene.Label(p, "DistGnd");
    // The gyro holds its own tape and ground sprite.
    pfd.Gyro = Scene.Child(p, "Gyro").transform;
    pfd.GyroTape = Scene.Label(pfd.Gyro, "Tape", "-");
    pfd.GyroGround = Sprite(pfd.Gyro, "Ground").transform;
    pfd.PitchAngIcon = Sprite(p, "PitchAng");
    pfd.VectorIcon = Sprite(p, "Vector").transform;
    return pfd;
  }

  static UILabel[] Labels(Transform parent, string name, int count) {
    UILabel[] labels = new UILabel[count];
    for (int i = 0; i < count; i++)
      labels[i] = Scene.Label(parent, name + (i + 1));
    return labels;
  }

  // The autopilot: speed, altitude and heading set by dragging, and the path buttons.
  static ModuleAutoPilotUI AutoPilot(Transform sub) {
    ModuleAutoPilotUI m = Scene.Add<ModuleAutoPilotUI>(sub, "AutoPilot");
    GameObject mg = m.gameObject;
    GameObject ui = Scene.Child(m.transform, "UI");
    Transform u = ui.transform;
    m.UIContainers = new GameObject[] { ui };
    // The active green matches the panels' selected colour, and inactive is grey.
    m.ActiveColor = new Color(0.4f, 1f, 0.4f);
    m.InactiveColor = new Color(0.6f, 0.6f, 0.6f);
    // Speed, altitude and heading are drag areas, each with a value label and a light; every
    // button tells the module.
    Transform spd = Drag(u, "Speed", mg, "OnAPSpeed");
    m.SpeedValLabel = Scene.Label(spd, "Value");
    m.SpeedUnitLabel = Scene.Label(spd, "Unit");
    m.SpeedLightOn = Sprite(spd, "Light");
    Transform alt = Drag(u, "Alt", mg, "OnAPAltitude");
    m.AltValLabel = Scene.Label(alt, "Value");
    m.AltUnitLabel = Scene.Label(alt, "Unit");
    m.AltLightOn = Sprite(alt, "Light");
    Transform hdg = Drag(u, "Heading", mg, "OnAPHeading");
    m.HeadingNumericLabel = Scene.Label(hdg, "Value");
    m.HeadingCardinalLabel = Scene.Label(hdg, "Cardinal");
    m.HeadingLightOn = Sprite(hdg, "Light");
    Scene.Button(u, "Stabilize", mg, "OnAPStabilize");
    m.LoiterLightOn = Sprite(Scene.Button(u, "Loiter", mg, "OnAPToggleLoiter").transform, "Light");
    // SetRoute and FollowRoute are kept as their UIButton, which Program's click skips while
    // disabled.
    m.SetRouteButton = Scene.Button(u, "SetRoute", mg, "OnAPSetRoute").gameObject.AddComponent<UIButton>();
    m.FollowRouteButton = Scene.Button(u, "FollowRoute", mg, "OnAPFollowRoute").gameObject.AddComponent<UIButton>();
    m.FollowRouteLightOn = Sprite(m.FollowRouteButton.transform, "Light");
    m.LandNearLightOn = Sprite(Scene.Button(u, "LandNear", mg, "OnAPLandNear").transform, "Light");
    ui.SetActive(false);
    return m;
  }

  static Transform Drag(Transform parent, string name, GameObject receiver, string function) {
    AxSimpleDrag drag = Scene.Add<AxSimpleDrag>(parent, name);
    // Unlike the panning area, these drag areas name their receiver object.
    drag.Receiver.ReceiverObject = receiver;
    drag.Receiver.FunctionName = function;
    return drag.transform;
  }

  // On foot: move and turn joysticks, jump and parachute, and the interaction box.
  static ModulePersonUI Person(Transform sub) {
    ModulePersonUI m = Scene.Add<ModulePersonUI>(sub, "Person");
    GameObject ui = Scene.Child(m.transform, "UI");
    Transform u = ui.transform;
    m.UIContainers = new GameObject[] { ui };
    // Both joysticks float and report through their own handlers.
    m.MoveJoystick = Floating(u, "Move", "ReceiveMoveInput");
    m.RotateJoystick = Floating(u, "Rotate", "ReceiveRotateInput");
    m.JumpButton = Scene.Button(u, "Jump", null, "ReceiveJumpInput");
    m.ParachuteButton = Scene.Button(u, "Parachute", null, "ReceiveParaInput");
    Transform box = Scene.Child(u, "Interact").transform;
    m.InteractBack = Sprite(box, "Back").transform;
    m.InteractTitle = Scene.Label(box, "Title");
    m.InteractButtons = new ButtonGeneric[3];
    // Three run-time buttons with empty handlers and no light.
    for (int i = 0; i < 3; i++)
      m.InteractButtons[i] = Generic(box, "Button" + (i + 1), null, "", false);
    m.InteractSlider = Scene.Add<UISlider>(box, "Slider");
    // The slider's full size is 150 by 20.
    m.InteractSlider.fullSize = new Vector2(150f, 20f);
    m.InteractSliderLabel = Scene.Label(m.InteractSlider.transform, "Label");
    m.InteractLines = Sprite(box, "Lines").gameObject;
    ui.SetActive(false);
    return m;
  }

  static AxFloatingJoystick Floating(Transform parent, string name, string function) {
    AxFloatingJoystick j = Scene.Add<AxFloatingJoystick>(parent, name);
    j.functionName = function;
    j.spritePressPos = Sprite(j.transform, "Press");
    // The press sprite starts hidden.
    j.spritePressPos.gameObject.SetActive(false);
    return j;
  }

  // Driving: steering and throttle joysticks, brakes, auto-brakes, reverse, in-person, free look,
  // lights and the cargo transfer button.
  static ModuleVehicleUI Vehicle(Transform sub) {
    ModuleVehicleUI m = Scene.Add<ModuleVehicleUI>(sub, "Vehicle");
    GameObject mg = m.gameObject;
    GameObject ui = Scene.Child(m.transform, "UI");
    Transform u = ui.transform;
    m.UIContainers = new GameObject[] { ui };
    // Steering runs from -1 to 1 on x without recentering y; the wheel sprite is separate.
    m.SteerJoystick = Stick(u, "Steer", "ReceiveSteerInput", new Vector2(-1f, 0f), new Vector2(1f, 0f), true, false, 0);
    m.SteerLabel = Scene.Label(u, "SteerLabel");
    m.Steering = Sprite(u, "Wheel").transform;
    // Unlike the aircraft throttles, the vehicle throttle recenters y.
    m.ThrottleJoystick = Stick(u, "Throttle", "ReceiveThrottleInput", Zero, Vector2.up, false, true, 0);
    m.BrakesButton = Scene.Button(u, "Brakes", null, "ReceiveBrakesInput");
    m.BrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
    m.AutoBrakesButton = Scene.Button(u, "AutoBrakes", null, "ReceiveAutoBrakesInput");
    m.AutoBrakesLight = Sprite(m.AutoBrakesButton.transform, "Light");
    m.ReverseButton = Scene.Button(u, "Reverse", null, "ReceiveReverserInput");
    m.ReverseLight = Sprite(m.ReverseButton.transform, "Light");
    m.InPersonButton = Scene.Button(u, "InPerson", mg, "OnSwitchVehicleToInPerson").gameObject.AddComponent<UIButton>();
    // Free look starts unchecked and gets no receiver here.
    m.FreeLookCheckbox = Scene.Add<UICheckbox>(u, "FreeLook");
    m.FreeLookCheckbox.startsChecked = false;
    m.LightsButton = Generic(u, "Lights", null, "", true);
    m.LightsButton.Label.text = "LIGHTS";
    m.CargoTransferButton = Scene.Button(u, "Transfer", null, "OnReceiveCargoTransferOrder");
    Sprite(m.CargoTransferButton.transform, "Back");
    // The transfer button's colour tween ping-pongs towards (1, 0.8, 0.2) but starts disabled. The
    // button starts hidden and is the panel's TransferCargo block.
    m.CargoTransferTween = m.CargoTransferButton.gameObject.AddComponent<TweenColor>();
    m.CargoTransferTween.style = UITweener.Style.PingPong;
    m.CargoTransferTween.to = new Color(1f, 0.8f, 0.2f);
    m.CargoTransferTween.enabled = false;
    m.CargoTransferButton.gameObject.SetActive(false);
    ui.SetActive(false);
    return m;
  }


  //
  // Widgets
  //

  static UISprite Sprite(Transform parent, string name) {
    return Scene.Add<UISprite>(parent, name);
  }

  // A joystick with its thumb; its axes map the thumb's travel onto min..max (driven: one lever per
  // engine that follows the thumb).
  static AxJoystick Stick(Transform parent, string name, string function, Vector2 min, Vector2 max, bool circular, bool recenter, int driven) {
    AxJoystick j = Scene.Add<AxJoystick>(parent, name);
    j.functionName = function;
    // The thumb is a child sprite; with driven 3, the stick also gets Lever1 to Lever3 as driven
    // thumbs.
    j.thumb = Sprite(j.transform, "Thumb").transform;
    j.circular = circular;
    j.minValues = min;
    j.maxValues = max;
    j.recenterY = recenter;
    j.drivenThumbs = new AxJoystick.DrivenThumb[driven];
    for (int i = 0; i < driven; i++)
      j.drivenThumbs[i] = new AxJoystick.DrivenThumb { Thumb = Sprite(j.transform, "Lever" + (i + 1)).transform };
    return j;
  }

  // A button handed out at run time: back sprite (its scale is the button's size), label, and a
  // light as front sprite.
  static ButtonGeneric Generic(Transform parent, string name, GameObject target, string function, bool light) {
    ButtonGeneric b = Scene.Add<ButtonGeneric>(parent, name);
    // The message component is added here with its target and function.
    b.BttnMessage = b.gameObject.AddComponent<UIButtonMessage>();
    b.BttnMessage.target = target;
    b.BttnMessage.functionName = function;
    b.BackSprite = Sprite(b.transform, "Back");
    // The back sprite's 100 by 40 scale sets the button's size.
    b.BackSprite.transform.localScale = new Vector3(100f, 40f, 1f);
    b.Label = Scene.Label(b.transform, "Label");
    // Without a light, FrontSprites is an empty array rather than null.
    b.FrontSprites = light ? new UISprite[] { Sprite(b.transform, "Light") } : new UISprite[0];
    return b;
  }

  // A drawer's tween, still at load; its end tells the panel, which hides the drawer's non-button
  // children when it ends retracted.
  static TweenPosition Drawer(Transform parent, string name, Vector3 from, Vector3 to, GameObject panel) {
    TweenPosition tw = Tween(parent, name, from, to);
    // The tween's end calls OnDrawerTweenComplete on the panel object.
    tw.eventReceiver = panel;
    tw.callWhenFinished = "OnDrawerTweenComplete";
    return tw;
  }

  static TweenPosition Tween(Transform parent, string name, Vector3 from, Vector3 to) {
    TweenPosition tw = Scene.Add<TweenPosition>(parent, name);
    tw.from = from;
    tw.to = to;
    // Every tween lasts 0.3 s, starts at its from position and is disabled, so nothing moves until
    // it is played.
    tw.duration = 0.3f;
    tw.transform.localPosition = from;
    tw.enabled = false;
    return tw;
  }

  // A drawer's toggle button (a UIButton, so it stays when the drawer retracts); returns its arrow.
  static Transform Toggle(Transform drawer, GameObject target, string function) {
    UIButtonMessage b = Scene.Button(drawer, "Toggle", target, function);
    b.gameObject.AddComponent<UIButton>();
    return Sprite(b.transform, "Arrow").transform;
  }

  // A drawer's content: shown when it opens, hidden when it has retracted (as at load).
  static Transform Content(Transform drawer) {
    GameObject content = Scene.Child(drawer, "Content");
    // Content starts hidden, matching a drawer at its from position.
    content.SetActive(false);
    return content.transform;
  }

  // A checkbox with its label; a radio group when root is given.
  static UICheckbox Check(Transform parent, string name, GameObject receiver, string function, bool on, Transform root, out UILabel label) {
    UICheckbox c = Scene.Add<UICheckbox>(parent, name);
    // The check sprite is a child named Check, and the label shows the name in capitals, so
    // "AutoPilot" becomes "AUTOPILOT".
    c.checkSprite = Sprite(c.transform, "Check");
    c.eventReceiver = receiver;
    c.functionName = function;
    c.startsChecked = on;
    // A null root leaves the box independent of the others.
    c.radioButtonRoot = root;
    label = Scene.Label(c.transform, "Label", name.ToUpperInvariant());
    return c;
  }
}
