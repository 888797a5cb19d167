using UnityEngine;

// The missions of the MISSIONS tab: the basic training (the cargo aircraft in flight, the training
// module with its tutorial boxes and checkpoints) and the cargo mission. Their prefabs are
// registered with Resources under these names.
public static class SceneMissions {
  public const string Training = "Basic Training";
  public const string TrainingModule = "BasicTraining";
  public const string Checkpoint = "Checkpoint";
  public const string TrainingAltitude = "3000";

  public const string Package = "Package";

  public static Mission[] Build(Transform missions) {
    Resources.Register(TrainingModule, BuildTrainingModule());
    Resources.Register(Package, BuildPackage());
    // Free flight's PACKAGES: three in the hold's middle, in a row.
    SceneWorld.FreeFlightMission.FreeFlightPackage = Package;
    SceneWorld.FreeFlightMission.FreeFlightPackages = new[] { new Vector2(2f, 0f), new Vector2(0f, 0f), new Vector2(-2f, 0f) };
    return new Mission[] { BuildTraining(missions) };
  }

  // The aircraft flies north at 3000 m and 600 km/h; the module's data lines are its two series of
  // checkpoints: two silent triggers, then the visible ones.
  static Mission BuildTraining(Transform missions) {
    Mission m = Scene.Add<Mission>(missions, "Training");
    m.Name = Training;
    m.Reward = 100;
    m.Objects = new Mission.MsObj[] {
      Obj(0, ScenePrefabs.CargoAircraft, new Vector3(1500f, 3000f, -6000f), Param(Mission.MsTypeParam.InFlightSpeed, "600")),
      Obj(1, TrainingModule, Vector3.zero, Param(Mission.MsTypeParam.ModMissionData, "11 12 13 14 15\n21 22 23 24"))
    };
    return m;
  }

  // The lessons, one box each: units, pitch (with the sensitivity slider and the markers' animation),
  // roll, yaw, full control with the first series, the control methods, the final series, the end.
  static GameObject BuildTrainingModule() {
    GameObject go = Prefab(TrainingModule);
    go.AddComponent<ModBasicTraining>();
    Tutorial tut = Scene.Add<Tutorial>(go.transform, "Tutorial");
    Transform t = tut.transform;
    tut.gameObject.SetActive(false);
    GameObject sense = Scene.Child(t, "Sensitivity");
    Scene.Add<UISlider>(sense.transform, "Slider").functionName = "OnSensitivity";
    sense.SetActive(false);
    tut.Boxes = new Tutorial.Box[] {
      Box(tut, "Units", "Choose the units.", -1, null, Bttn("METRIC", 1, false), Bttn("MIXED", 2, false), Bttn("IMPERIAL", 3, false), Bttn("NEXT", 4)),
      Box(tut, "Pitch", "[FFFFFF]1[-] UP  [FFFFFF]2[-] LEVEL  [FFFFFF]3[-] DOWN", -1, new[] { "OnEnablePitchControl" },
        Bttn("INVERT", 5, false), Bttn("NORMAL", 6, false), Bttn("NEXT", 0)),
      Box(tut, "Roll", "Roll with the stick.", -1, new[] { "OnEnableRollControl" }, Bttn("NEXT", 0)),
      Box(tut, "Yaw", "Yaw with the rudder.", -1, new[] { "OnEnableYawControl" }, Bttn("NEXT", 0)),
      Box(tut, "Checkpoints", "Fly through the checkpoints.", 15, new[] { "OnEnableFullControl", "OnEnableCheckpoints" }),
      Box(tut, "Method", "Tilt or the mixed method.", -1, new[] { "OnSetMixedControlMethod" },
        Bttn("TILT", 7, false), Bttn("MIXED", 8, false), Bttn("NEXT", 0)),
      Box(tut, "Final", "Fly through the last checkpoints.", 24, new[] { "OnEnableFinalCheckpoints" }),
      Box(tut, "End", "Training complete.", -1, new[] { "OnDisableAllControls" }, Bttn("FINISH", 1000))
    };
    tut.Boxes[1].Animation = "Markers";
    Animation anim = tut.gameObject.AddComponent<Animation>();
    anim.playAutomatically = false;
    AnimationClip clip = new AnimationClip { name = "Markers", length = 4f, wrapMode = WrapMode.Loop };
    for (int i = 0; i < 4; i++)
      clip.AddEvent(new AnimationEvent { time = i, functionName = "OnAnimationEvent", intParameter = (i + 1) % 4 });
    anim.AddClip(clip, clip.name);

    // Series 0 and 1: the silent triggers first; the visible ones 600 m apart along z.
    int order = 0;
    foreach (int[] ids in new[] { new[] { 11, 12, 13, 14, 15 }, new[] { 21, 22, 23, 24 } })
      for (int i = 0; i < ids.Length; i++) {
        Checkpoint cp = i < 2 ? Scene.Add<CheckpointTrigger>(go.transform, "CP" + ids[i]) : (Checkpoint)Scene.Add<CheckpointFree>(go.transform, "CP" + ids[i]);
        cp.Id = ids[i];
        cp.Order = order++;
        cp.transform.localPosition = new Vector3(0f, 0f, 600f * i);
        if (i < 2) continue;
        BoxCollider box = cp.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * cp.Radius * 2f;
      }
    return go;
  }

  // A package (1.2 by 1.2 by 1.6 m) under its parachute, that the person can airdrop from a bay; its
  // origin StandHeight above its bottom, as a bay carries it.
  static GameObject BuildPackage() {
    GameObject go = Prefab(Package);
    Transform t = go.transform;
    Parachute parachute = go.AddComponent<Parachute>();
    parachute.Canopy = Scene.Child(t, "Canopy");
    parachute.Steerable = false;
    CargoItemParachute item = go.AddComponent<CargoItemParachute>();
    item.HalfLength = 0.8f;
    item.HalfWidth = 0.6f;
    item.CanBeAirdropped = true;
    item.Parachute = parachute;
    go.AddComponent<PersonCargoInteract>().Items = new[] { new PersonInteraction.InteractiveItem { Params = "PACKAGE",
      ItemType = PersonInteraction.TypeItem.Cargo, Container = t, Spheres = new[] { new Vector4(0f, 0f, 0f, 1f) } } };
    return go;
  }

  static Tutorial.Box Box(Tutorial tut, string name, string text, int advanceOn, string[] enter, params System.Tuple<string, int, bool>[] bttns) {
    Tutorial.Box box = new Tutorial.Box { Container = Scene.Child(tut.transform, name), AdvanceOnCheckpointId = advanceOn, EnterMessages = enter ?? new string[0] };
    box.Message = Scene.Label(box.Container.transform, "Message", text);
    box.Buttons = new Tutorial.BoxButton[bttns.Length];
    for (int i = 0; i < bttns.Length; i++) {
      UIButtonMessage b = Scene.Button(box.Container.transform, bttns[i].Item1, tut.gameObject, "OnTutorialButton");
      box.Buttons[i] = new Tutorial.BoxButton { Button = b.gameObject, Event = bttns[i].Item2, Next = bttns[i].Item3 };
    }
    box.Container.SetActive(false);
    return box;
  }

  static System.Tuple<string, int, bool> Bttn(string name, int evt, bool next = true) {
    return System.Tuple.Create(name, evt, next);
  }

  static GameObject Prefab(string name) {
    GameObject go = new GameObject(name);
    go.SetActive(false);
    return go;
  }

  static Mission.MsObj Obj(int id, string prefab, Vector3 pos, params Mission.MsParam[] prms) {
    return new Mission.MsObj { UniqueId = id, PrefabName = prefab, Position = pos, Params = prms };
  }

  static Mission.MsParam Param(Mission.MsTypeParam type, string value) {
    return new Mission.MsParam(type, value);
  }
}
