using UnityEngine;

// The missions of the MISSIONS tab: the basic training (the cargo aircraft in flight, the training
// module with its tutorial boxes and checkpoints) and the cargo mission, with the player driving the
// loader or with an AI loader (the cargo director with its checkpoints and paths). Their prefabs and
// the package (also free flight's PACKAGES) are registered with Resources under these names.
public static class SceneMissions {
  public const string Training = "Basic Training";
  public const string TrainingModule = "BasicTraining";
  public const string Package = "Package";
  public const string Cargo = "Cargo Transfer";
  public const string CargoLoader = "Cargo Loader";
  public const string CargoModule = "CargoDirector";

  public static Mission[] Build(Transform missions) {
    Resources.Register(TrainingModule, BuildTrainingModule());
    Resources.Register(Package, BuildPackage());
    Resources.Register(CargoModule, BuildCargoModule());
    return new Mission[] { BuildTraining(missions), BuildCargo(missions, false), BuildCargo(missions, true) };
  }

  // The cargo aircraft at MainAirport's stand, its flat door closed, a package in its hold; the
  // flatbed 26 m behind it (a short reverse from the hold, as free flight's vehicles), two packages on
  // it; the person by the flatbed's cab, looking at it. The director (in the aircraft's frame) reads
  // its lines: the player drives; the main vehicle, the loader; the start trigger and those of each
  // step; the items: id, from, to, place there (longitude, latitude, direction: -1 as it faces), place
  // here. With AI loaders: the flatbed parked beside the aircraft drives the director's path, the
  // transfer is final, and it leaves towards the airport's west.
  static Mission BuildCargo(Transform missions, bool ai) {
    Mission m = Scene.Add<Mission>(missions, ai ? "CargoLoader" : "Cargo");
    m.Name = ai ? CargoLoader : Cargo;
    m.Reward = 200;
    m.EndWhenAllCollected = true;
    Vector3 stand, euler;
    SceneWorld.Airport.GetSpecialPosition(0, out stand, out euler);
    Quaternion rot = Quaternion.Euler(euler);
    Vector3 leave = stand + rot * new Vector3(0f, 0f, -200f);
    if (ai) {
      m.Objects = new Mission.MsObj[] {
        Obj(0, ScenePrefabs.CargoAircraft, stand, euler),
        Obj(1, ScenePrefabs.Flatbed, stand + rot * new Vector3(20f, 0f, -10f), euler + new Vector3(0f, 180f, 0f)),
        Obj(3, CargoModule, stand, euler, Param(Mission.MsTypeParam.ModMissionData, string.Format(System.Globalization.CultureInfo.InvariantCulture,
          "Main 0\nLoader 1\nTrigger 20 21 22 23 24 25 26 27\nLeave {0} {1} {2}\nFinal\nItem 10 1 0 1.5 0 -1 5 0\nItem 11 1 0 -1.5 0 -1 2.5 0", leave.x, leave.y, leave.z))),
        Obj(10, Package, stand, euler), Obj(11, Package, stand, euler)
      };
      return m;
    }
    m.Objects = new Mission.MsObj[] {
      Obj(0, ScenePrefabs.CargoAircraft, stand, euler),
      Obj(1, ScenePrefabs.Flatbed, stand + rot * new Vector3(0f, 0f, -26f), euler + new Vector3(0f, 180f, 0f)),
      Obj(2, ScenePrefabs.Person, stand + rot * new Vector3(4f, PersonPhysics.HumanRadius - ScenePrefabs.StandHeight, -29f), euler + new Vector3(0f, -90f, 0f)),
      Obj(3, CargoModule, stand, euler, Param(Mission.MsTypeParam.ModMissionData,
        "Player\nMain 0\nLoader 1\nTrigger 20 21 22 23 24 25 26 27\nItem 10 1 0 1.5 0 -1 5 0\nItem 11 1 0 -1.5 0 -1 2.5 0\nItem 12 0 1 -3 0 -1 0 0")),
      Obj(10, Package, stand, euler), Obj(11, Package, stand, euler), Obj(12, Package, stand, euler)
    };
    return m;
  }

  // The start trigger around the stand (the aircraft stands in it), the step triggers, and the
  // final checkpoint for the emptied flatbed, 70 m behind the aircraft. The loader's path: from beside
  // the aircraft away behind it, where it waits for the door, then in reverse up to the hold (the
  // route's stop and arrival). The leave path runs from the aircraft towards the leave place.
  static GameObject BuildCargoModule() {
    GameObject go = Prefab(CargoModule);
    ModCargoDirector director = go.AddComponent<ModCargoDirector>();
    director.SpiderPath = NewPath(go.transform, "SpiderPath", new Vector3(20f, 0f, -10f), new Vector3(20f, 0f, -20f),
      new Vector3(0f, 0f, -50f), new Vector3(0f, 0f, -60f), new Vector3(0f, 0f, -15f));
    PathSegment last = director.SpiderPath.FirstPoint.SegmentsOut[0].PointEnd.SegmentsOut[0].PointEnd.SegmentsOut[0].PointEnd.SegmentsOut[0];
    last.Params = new[] { new PathSegment.Param(PathSegment.ParamKind.ForwardReverse, "-1") };
    director.LoaderPoints = new[] { new ChasePoint.RoutePoint { PointId = 2, Message = "OnLoaderStopWait", StopAndWait = true },
      new ChasePoint.RoutePoint { PointId = 4, Message = "OnLoaderArrived" } };
    director.LeavePath = NewPath(go.transform, "LeavePath", Vector3.zero, new Vector3(0f, 0f, 200f));
    for (int id = 20; id <= 28; id++) {
      Checkpoint cp = id == 28 ? Scene.Add<CheckpointFree>(go.transform, "CP" + id) : (Checkpoint)Scene.Add<CheckpointTrigger>(go.transform, "CP" + id);
      cp.Id = id;
      cp.Order = id - 20;
      if (id != 20 && id != 28) continue;
      cp.Radius = id == 20 ? 30f : 5f;
      cp.gameObject.layer = 2;		// no raycast meets it
      BoxCollider box = cp.gameObject.AddComponent<BoxCollider>();
      box.isTrigger = true;
      box.size = Vector3.one * cp.Radius * 2f;
    }
    Checkpoint final = go.transform.Find("CP28").GetComponent<Checkpoint>();
    final.transform.localPosition = new Vector3(0f, 0f, -70f);
    final.UsableBy = new[] { PhysTypeSystem.Vehicle };
    return go;
  }

  // The aircraft flies north at 3000 m and 600 km/h; the module's data lines are its two series of
  // checkpoints: two silent triggers, then the visible ones.
  static Mission BuildTraining(Transform missions) {
    Mission m = Scene.Add<Mission>(missions, "Training");
    m.Name = Training;
    m.Reward = 100;
    m.Objects = new Mission.MsObj[] {
      Obj(0, ScenePrefabs.CargoAircraft, new Vector3(1500f, 3000f, -6000f), Vector3.zero, Param(Mission.MsTypeParam.InFlightSpeed, "600")),
      Obj(1, TrainingModule, Vector3.zero, Vector3.zero, Param(Mission.MsTypeParam.ModMissionData, "11 12 13 14 15\n21 22 23 24"))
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
        cp.gameObject.layer = 2;		// no raycast meets it
        BoxCollider box = cp.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * cp.Radius * 2f;
      }
    return go;
  }

  // A package (1.6 m long, 1.2 m wide) with its parachute, that the person can airdrop from a bay; its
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

  // An inactive path of straight segments through the points (in its parent's frame).
  static Path NewPath(Transform parent, string name, params Vector3[] points) {
    Path path = Scene.Add<Path>(parent, name);
    PathPoint prev = null;
    foreach (Vector3 at in points) {
      PathPoint pt = SceneWorld.Point(path, at, prev == null ? points[1] - at : at - prev.Position);
      if (prev == null) path.FirstPoint = pt;
      else SceneWorld.Link(path, prev, pt, false);
      prev = pt;
    }
    path.gameObject.SetActive(false);
    return path;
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

  static Mission.MsObj Obj(int id, string prefab, Vector3 pos, Vector3 euler, params Mission.MsParam[] prms) {
    return new Mission.MsObj { UniqueId = id, PrefabName = prefab, Position = pos, Euler = euler, Params = prms };
  }

  static Mission.MsParam Param(Mission.MsTypeParam type, string value) {
    return new Mission.MsParam(type, value);
  }
}
