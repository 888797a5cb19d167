using System.Collections.Generic;
using UnityEngine;

// The prefabs that missions spawn, registered with Resources under these names. Each is built as an
// inactive object with the inspector values its scripts read; art is left out (transforms the code
// turns, a mesh whose bounds give the aircraft's length and span). Lengths are metres, masses
// tonnes: a floater's buoyancy counts a cubic metre of water as one unit of mass.
// Every prefab stands with its origin StandHeight above the ground (an aircraft's GroundClearance, a
// vehicle's), as a mission places it: at Airport.TarmacHeight, or 0.8 below a runway path, so the
// surface lies StandHeight below those heights. A cargo bay's pivot lies as high above its floor.
public static class ScenePrefabs {
  public const string CargoAircraft = "CargoAircraft";
  public const string Gunship = "Gunship";
  public const string Vehicle4x4 = "Vehicle4x4";
  public const string Flatbed = "Flatbed";
  public const string APC = "APC";
  public const string Person = "Person";
  public const string AircraftProxy = "CargoAircraftProxy";

  public const float StandHeight = 1f;
  public const string GearClipName = "Gear";
  const float HoldFloorY = 0.5f;		// the cargo aircraft's hold floor, above its origin

  static AudioClip engineClip, engineStartClip, gearClip, tireSkidClip, groundRollClip;
  static GameObject shadowSurf;

  public static void Register() {
    shadowSurf = null;
    engineClip = Clip("EngineLoop");
    engineStartClip = Clip("EngineStart");
    gearClip = Clip("Gear");
    tireSkidClip = Clip("TireSkid");
    groundRollClip = Clip("GroundRoll");
    Resources.Register(AircraftProxy, BuildAircraftProxy());
    Resources.Register(CargoAircraft, BuildAircraft(CargoAircraft, false));
    Resources.Register(Gunship, BuildAircraft(Gunship, true));
    Resources.Register(Vehicle4x4, BuildVehicle(Vehicle4x4, "4X4", new Vector3(2f, 1.9f, 4.2f), 2.5f, 120f, 4f, 2.7f, true, false));
    Resources.Register(Flatbed, BuildVehicle(Flatbed, "FLATBED", new Vector3(2.5f, 3f, 9f), 8f, 90f, 2.5f, 5.5f, false, true));
    Resources.Register(APC, BuildVehicle(APC, "APC", new Vector3(2.6f, 2.4f, 6f), 14f, 80f, 2f, 3.6f, false, false));
    Resources.Register(Person, BuildPerson());
  }


  // A four-engined transport (an A400M's sizes) on a nose wheel and two main gears; the gunship is
  // the same airframe with side guns and a forward gun instead of the cargo bay.
  static GameObject BuildAircraft(string name, bool gunship) {
    GameObject go = NewPrefab(name);
    Transform t = go.transform;
    Rigidbody rigid = go.AddComponent<Rigidbody>();
    rigid.mass = 80f;
    rigid.drag = 0.002f;

    BoxCollider fuselage = Box(t, "Fuselage", new Vector3(0f, 2.6f, 0f), new Vector3(5.4f, 5f, 38f));
    MeshFilter mesh = fuselage.gameObject.AddComponent<MeshFilter>();
    mesh.sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, 6.35f, -1f), new Vector3(42.4f, 14.7f, 45.1f)) };
    BoxCollider wingL = Box(t, "WingL", new Vector3(-11.7f, 5.3f, 1f), new Vector3(19f, 0.8f, 4.5f));
    BoxCollider wingR = Box(t, "WingR", new Vector3(11.7f, 5.3f, 1f), new Vector3(19f, 0.8f, 4.5f));
    BoxCollider fin = Box(t, "Fin", new Vector3(0f, 9f, -18f), new Vector3(0.8f, 8f, 5f));

    // Wheel colliders, and the gear legs (hidden once retracted) with their tyres.
    Transform wheels = Scene.Child(t, "Wheels").transform;
    WheelCollider nose = Wheel(wheels, "Nose", new Vector3(0f, -0.25f, 12f), 0.55f);
    WheelCollider mainL = Wheel(wheels, "MainL", new Vector3(-2.2f, -0.1f, -1f), 0.7f);
    WheelCollider mainR = Wheel(wheels, "MainR", new Vector3(2.2f, -0.1f, -1f), 0.7f);
    var noseModel = GearLeg(t, "NoseGear", nose, AircraftPhysics.GearWheelsModels.Longitudinal.Steer,
      AircraftPhysics.GearWheelsModels.Transversal.Center, false);
    var leftModel = GearLeg(t, "MainGearL", mainL, AircraftPhysics.GearWheelsModels.Longitudinal.Aft,
      AircraftPhysics.GearWheelsModels.Transversal.Left, true);
    var rightModel = GearLeg(t, "MainGearR", mainR, AircraftPhysics.GearWheelsModels.Longitudinal.Aft,
      AircraftPhysics.GearWheelsModels.Transversal.Right, true);

    // The gear clip: retracting (played forward) the wheels leave at 1.5 s and the legs hide at the
    // end; extending (backward) the wheels are down from 0.3 s before the end.
    Animation anim = go.AddComponent<Animation>();
    anim.playAutomatically = false;
    AnimationClip clip = new AnimationClip { name = GearClipName, length = 6f };
    clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "Gear", floatParameter = 1f });
    clip.AddEvent(new AnimationEvent { time = 1.5f, functionName = "Gear", floatParameter = 0f });
    clip.AddEvent(new AnimationEvent { time = 6f, functionName = "GearRetractionComplete" });
    anim.clip = clip;

    AircraftPhysics ap = go.AddComponent<AircraftPhysics>();
    ap.IdxFlapsTakeOff = 1;
    ap.IdxFlapsLanding = 2;
    ap.IdxFlapsFull = 3;
    Transform surfaces = Scene.Child(t, "Surfaces").transform;
    ap.ControlSurfaces = new[] {
      Surface(surfaces, "FlapL", AircraftPhysics.ControlSurface.TypeSurf.Flaps, new Vector3(-8f, 5f, -1.5f), 35f),
      Surface(surfaces, "FlapR", AircraftPhysics.ControlSurface.TypeSurf.Flaps, new Vector3(8f, 5f, -1.5f), 35f),
      Surface(surfaces, "AileronL", AircraftPhysics.ControlSurface.TypeSurf.Aileron, new Vector3(-17f, 5f, -1f), 20f),
      Surface(surfaces, "AileronR", AircraftPhysics.ControlSurface.TypeSurf.Aileron, new Vector3(17f, 5f, -1f), -20f),
      Surface(surfaces, "SpoilerL", AircraftPhysics.ControlSurface.TypeSurf.Spoiler, new Vector3(-10f, 5.7f, 0f), -50f),
      Surface(surfaces, "SpoilerR", AircraftPhysics.ControlSurface.TypeSurf.Spoiler, new Vector3(10f, 5.7f, 0f), -50f),
      Surface(surfaces, "Elevator", AircraftPhysics.ControlSurface.TypeSurf.Elevator, new Vector3(0f, 11f, -21f), 20f),
      Surface(surfaces, "Rudder", AircraftPhysics.ControlSurface.TypeSurf.Rudder, new Vector3(0f, 9f, -20.5f), 25f,
        AircraftPhysics.ControlSurface.TypeAxis.Y)
    };
    // Brake torque per wheel by speed [km/h]: about 3 m/s² of braking at full load.
    ap.GearSpeedBrakesEffect = new[] { new Vector2(0f, 50f), new Vector2(200f, 60f), new Vector2(350f, 40f) };
    ap.GearEventReceivers = new[] { Receiver("Sound", go, "PlayGearSound"), Receiver(WarningsDisplay.ReceiverSlotName) };
    ap.GearParentObjects = new[] { noseModel.Trans[0].parent.parent.gameObject, leftModel.Trans[0].parent.parent.gameObject,
      rightModel.Trans[0].parent.parent.gameObject };
    ap.GearAnimClipName = GearClipName;
    ap.SteerableWheel = nose;
    ap.SideStiffnessSteerWheel = new Vector3(1f, 0.5f, 100f);
    ap.WheelsModels = new[] { noseModel, leftModel, rightModel };
    ap.GroundClearance = StandHeight;
    ap.TireSkidCallbackFunction = "PlayTireSkidSound";
    ap.GroundRollCallbackFunction = "ToggleGroundRollSound";
    ap.MainFuselageMeshes = new[] { mesh };
    ap.PersonExit = Node(t, "PersonExit", new Vector3(-5f, PersonPhysics.HumanRadius - StandHeight, -10f));
    Transform engines = Scene.Child(t, "Engines").transform;
    ap.Engines = new[] {
      MakeEngine(engines, "Engine1", new Vector3(-14.5f, 5f, 4f), AircraftPhysics.EnginePropFan.Spin.CCW, AircraftPhysics.EnginePropFan.Location.LeftWing),
      MakeEngine(engines, "Engine2", new Vector3(-7.8f, 5f, 4.8f), AircraftPhysics.EnginePropFan.Spin.CW, AircraftPhysics.EnginePropFan.Location.LeftWing),
      MakeEngine(engines, "Engine3", new Vector3(7.8f, 5f, 4.8f), AircraftPhysics.EnginePropFan.Spin.CCW, AircraftPhysics.EnginePropFan.Location.RightWing),
      MakeEngine(engines, "Engine4", new Vector3(14.5f, 5f, 4f), AircraftPhysics.EnginePropFan.Spin.CW, AircraftPhysics.EnginePropFan.Location.RightWing)
    };
    ap.EngineIdleRPM = 300f;
    ap.EngineFullRPM = 860f;
    ap.WarningEventReceivers = new[] { Receiver(WarningsDisplay.ReceiverSlotName) };
    // Impact look-out points (xyz) and sphere radii (w): the nose and the wing tips.
    ap.LocatorsCheckImpacts = new[] { new Vector4(0f, 2.6f, 20.5f, 3f), new Vector4(-21f, 5.3f, 1f, 2f), new Vector4(21f, 5.3f, 1f, 2f) };
    ap.ProxyCollidersName = gunship ? "" : AircraftProxy;
    // Floaters: the fuselage, and a float under each wing that keeps it level.
    Transform floaters = Scene.Child(t, "Floaters").transform;
    ap.Floaters = new[] {
      MakeFloater(floaters, "Fuselage", new Vector3(0f, 2.4f, 0f), new Vector3(5f, 4.6f, 36f), 0.005f, Damageable.DamageType.Body),
      MakeFloater(floaters, "WingL", new Vector3(-12f, 5.3f, 1f), new Vector3(12f, 0.8f, 4f), 0.02f, Damageable.DamageType.LeftWingTip),
      MakeFloater(floaters, "WingR", new Vector3(12f, 5.3f, 1f), new Vector3(12f, 0.8f, 4f), 0.02f, Damageable.DamageType.RightWingTip)
    };

    Damageable damageable = go.AddComponent<Damageable>();
    damageable.Parts = new[] {
      Part(Damageable.DamageType.Body, 5f, WarningsDisplay.WarnType.NoWarn, fuselage),
      Part(Damageable.DamageType.LeftWing, 100f, WarningsDisplay.WarnType.SystemsDamaged, wingL),
      Part(Damageable.DamageType.RightWing, 100f, WarningsDisplay.WarnType.SystemsDamaged, wingR),
      Part(Damageable.DamageType.LeftWingTip, 20f, WarningsDisplay.WarnType.SystemsDamaged),
      Part(Damageable.DamageType.RightWingTip, 20f, WarningsDisplay.WarnType.SystemsDamaged),
      Part(Damageable.DamageType.Back, 100f, WarningsDisplay.WarnType.SystemsDamaged),
      Part(Damageable.DamageType.Tail, 30f, WarningsDisplay.WarnType.SystemsDamaged, fin),
      Part(Damageable.DamageType.NoseGear, 20f, WarningsDisplay.WarnType.GearInoperable, nose),
      Part(Damageable.DamageType.WheelsFrontLeftLarge, 20f, WarningsDisplay.WarnType.GearInoperable, mainL),
      Part(Damageable.DamageType.WheelsRearMidTire, 20f, WarningsDisplay.WarnType.GearInoperable, mainR),
      Part(Damageable.DamageType.AllLandingGear, 30f, WarningsDisplay.WarnType.GearInoperable),
      Part(Damageable.DamageType.Engine1, 15f, WarningsDisplay.WarnType.EngineDefective),
      Part(Damageable.DamageType.Engine2, 15f, WarningsDisplay.WarnType.EngineDefective),
      Part(Damageable.DamageType.Engine3, 15f, WarningsDisplay.WarnType.EngineDefective),
      Part(Damageable.DamageType.Engine4, 15f, WarningsDisplay.WarnType.EngineDefective),
      Part(Damageable.DamageType.AllEngines, 40f, WarningsDisplay.WarnType.EngineDefective)
    };
    damageable.DamageEventReceivers = new[] { Receiver(WarningsDisplay.ReceiverSlotName) };

    AircraftUserInput input = go.AddComponent<AircraftUserInput>();
    input.AuxCommands = new[] { Aux("Engine1", KeyCode.Alpha1), Aux("Engine2", KeyCode.Alpha2), Aux("Engine3", KeyCode.Alpha3),
      Aux("Engine4", KeyCode.Alpha4), Aux("Gear", KeyCode.G), Aux("AutoBrakes", KeyCode.B), Aux("Reversers", KeyCode.R) };

    AircraftAIInput ai = go.AddComponent<AircraftAIInput>();
    ai.PathPivot = Node(t, "PathPivot", new Vector3(0f, -StandHeight, 0f));
    // Handed to the AI on 36 (the panel's testing key starts this route there), it takes off along the take-off path.
    ai.Route = new List<ChasePoint.RoutePoint> { new ChasePoint.RoutePoint { PathId = SceneWorld.TakeOffPathId, PointId = 2 } };
    // Deceleration [m/s², negative] by speed [km/h].
    ai.SpeedDecel = new[] { new Vector2(0f, -3f), new Vector2(200f, -2.5f), new Vector2(400f, -2f) };
    // Row 0: minimum AI speed [km/h] and braking distance [m]; then turn radius [m], speed [km/h],
    // distance to stop [m] (0: from the deceleration).
    ai.TurnRadSpeedDist = new[] { new Vector3(0f, 20f, 60f), new Vector3(25f, 25f, 40f), new Vector3(80f, 50f, 80f),
      new Vector3(400f, 360f, 0f), new Vector3(1500f, 600f, 0f) };
    // The generated paths' turns: the airframe, whose lift never passes 1 g, holds its height in
    // turns no tighter than this at cruise speed.
    ai.APTurnRadius = 800f;

    AircraftSounds sounds = go.AddComponent<AircraftSounds>();
    sounds.EngineClip = engineClip;
    sounds.EngineClip2 = engineStartClip;
    sounds.GearClip = gearClip;
    sounds.TireSkidClip = tireSkidClip;
    sounds.GroundRollClip = groundRollClip;

    // Springs from each wheel's share of the mass; the travel stays as set on the wheels (a
    // retracted wheel carries no mass, and the travel EasySuspension computes from it is no number).
    EasySuspension suspension = go.AddComponent<EasySuspension>();
    suspension.naturalFrequency = 7f;
    suspension.setSuspensionDistance = false;

    // The cockpit: its HUD glass and two screen slots, whose screens two presets swap.
    Cockpit cockpit = go.AddComponent<Cockpit>();
    Transform cockpitT = Node(t, "Cockpit", new Vector3(0f, 4f, 18f));
    cockpit.HUDObjects = new[] { Scene.Child(cockpitT, "HUD") };
    cockpit.ScreenSlots = new[] {
      new Cockpit.ScreenSlot { Screens = new[] { CockpitScreen(cockpitT, "PFD"), CockpitScreen(cockpitT, "NAV") } },
      new Cockpit.ScreenSlot { Screens = new[] { CockpitScreen(cockpitT, "NAV2", "NAV"), CockpitScreen(cockpitT, "DMG") } }
    };
    cockpit.ScreensPresets = new[] { new Cockpit.ScreensPreset { IdxScreens = new[] { 0, 0 } },
      new Cockpit.ScreensPreset { IdxScreens = new[] { 1, 1 } } };

    Transform cams = Scene.Child(t, "CamPivots").transform;
    List<CamPivot> pivots = new List<CamPivot> {
      Cam(cams, CamPivot.Flavour.Forward_Floating, new Vector3(0f, 3f, 0f), Vector3.zero, 60f, 12f),
      Cam(cams, CamPivot.Flavour.Cockpit_Captain, new Vector3(-0.6f, 4.1f, 18f), Vector3.zero),
      Cam(cams, CamPivot.Flavour.Cockpit_Close_Captain, new Vector3(-0.6f, 4f, 18.5f), new Vector3(8f, 0f, 0f), 0f, 0f, 50f),
      Cam(cams, CamPivot.Flavour.Cockpit_Copilot, new Vector3(0.6f, 4.1f, 18f), Vector3.zero),
      Cam(cams, CamPivot.Flavour.Cockpit_Close_Copilot, new Vector3(0.6f, 4f, 18.5f), new Vector3(8f, 0f, 0f), 0f, 0f, 50f),
      Cam(cams, CamPivot.Flavour.Cockpit_Center, new Vector3(0f, 4.3f, 17f), new Vector3(5f, 0f, 0f)),
      Cam(cams, CamPivot.Flavour.Cockpit_Instruments, new Vector3(0f, 3.8f, 18.3f), new Vector3(35f, 0f, 0f), 0f, 0f, 45f)
    };

    ObjectLights lights = go.AddComponent<ObjectLights>();
    lights.Groups = new[] { new ObjectLights.LightGroup { Name = "LANDING LIGHTS", Lights = new[] { Scene.Add<Light>(t, "LandingLight") } } };

    if (gunship)
      AddGunship(go, pivots);
    else
      AddCargoBay(go, ap, pivots);
    go.AddComponent<CamViews>().Pivots = pivots.ToArray();
    Shadow(go, fuselage.gameObject, new Vector3(42.4f, 14.7f, 45.1f));
    SetLayer(go, Useful.AircraftLayer);
    return go;
  }


  // The hold (17 m by 4 m, the pivot at its middle) behind the ramp: a flat door (the ramp held
  // level, for airdrops) and the ramp lowered to the ground (for driving in and out).
  static void AddCargoBay(GameObject go, AircraftPhysics ap, List<CamPivot> pivots) {
    Transform t = go.transform;
    Interior interior = go.AddComponent<Interior>();
    Transform ramp = Node(t, "Ramp", new Vector3(0f, HoldFloorY, -8.5f));
    interior.Doors = new[] {
      new Interior.DoorOperation { Name = Interior.StandardFlatDoorName, Leaf = Node(t, "UpperDoor", new Vector3(0f, 4.8f, -8.5f)),
        OpenLocalEuler = new Vector3(-80f, 0f, 0f) },
      new Interior.DoorOperation { Name = Interior.StandardRampDoorName, Leaf = ramp, OpenLocalEuler = new Vector3(15f, 0f, 0f) }
    };
    CargoBay bay = go.AddComponent<CargoBay>();
    bay.Pivot = Node(t, "CargoBayPivot", new Vector3(0f, HoldFloorY + StandHeight, 0f));
    bay.DistFront = 8.5f;
    bay.DistBack = 8.5f;
    bay.Width = 4f;
    bay.LengthFlat = 2.5f;
    bay.LengthRamp = 5.4f;
    bay.Entry = CargoBay.Entrance.Back;
    bay.PhysSystem = ap;
    bay.Interior = interior;
    pivots.Add(Cam(t.Find("CamPivots"), CamPivot.Flavour.Cargo_Load, new Vector3(9f, 5f, -32f), new Vector3(10f, -20f, 0f), 0f, 0f, 60f,
      CamPivot.Category.CargoTransfer));
  }


  // Two side guns aimed from the left (gunship aim) and a forward gun (weapon aim), with their
  // views; the aim point leaves the aircraft when the controller starts.
  static void AddGunship(GameObject go, List<CamPivot> pivots) {
    Transform t = go.transform;
    Transform cams = t.Find("CamPivots");
    pivots.Add(Cam(cams, CamPivot.Flavour.AttackPrimaryA, new Vector3(0f, 3f, 0f), new Vector3(20f, -60f, 0f), 90f, 10f));
    CamPivot sideAim = Cam(Node(cams, "SideAimBase", new Vector3(-2.8f, 2.5f, 6f), new Vector3(0f, -90f, 0f)), CamPivot.Flavour.Invalid,
      Vector3.zero, new Vector3(45f, 0f, 0f), 0f, 0f, 40f, CamPivot.Category.GunshipAim, "GUNSHIP AIM");
    CamPivot fwdAim = Cam(Node(cams, "FwdAimBase", new Vector3(0f, 1.5f, 19.5f)), CamPivot.Flavour.Invalid,
      Vector3.zero, new Vector3(10f, 0f, 0f), 0f, 0f, 40f, CamPivot.Category.Weapon, "FORWARD GUN");
    pivots.Add(sideAim);
    pivots.Add(fwdAim);

    GunshipFireCtrl fire = go.AddComponent<GunshipFireCtrl>();
    // Zoom rotation factors: degrees turned per drag of the screen's height, unzoomed and fully zoomed.
    // The side view looks up to 60 degrees above the wings: banked in an orbit, the target lies there.
    fire.Modes = new[] {
      new AimController.Mode { Pivots = new[] { sideAim }, MinTraverseAngle = -60f, MaxTraverseAngle = 60f, MinElevationAngle = -80f,
        MaxElevationAngle = 60f, DefaultElevationAngle = -45f, MaxMagnification = 8f, MinZoomRotFactor = 40f, MaxZoomRotFactor = 5f },
      new AimController.Mode { Pivots = new[] { fwdAim }, MinTraverseAngle = -15f, MaxTraverseAngle = 15f, MinElevationAngle = -30f,
        MaxElevationAngle = 5f, DefaultElevationAngle = -10f, MaxMagnification = 4f, MinZoomRotFactor = 40f, MaxZoomRotFactor = 10f }
    };
    fire.AimPoint = Scene.Add<AimPoint>(t, "AimPoint");
    fire.WeaponsData = new List<GunshipFireCtrl.WeaponData> {
      new GunshipFireCtrl.WeaponData { Turret = MakeTurret(t, "Howitzer", new Vector3(-2.7f, 1.8f, -4f), -90f, "105MM", 40, 3f) },
      new GunshipFireCtrl.WeaponData { Turret = MakeTurret(t, "Bofors", new Vector3(-2.7f, 1.8f, 2f), -90f, "40MM", 200, 0.5f) }
    };
    fire.GunFwdTransition.TurretForward = MakeTurret(t, "Gatling", new Vector3(0f, 1f, 19f), 0f, "25MM", 1500, 0.05f);
    fire.OrbitParams.SpeedLimit = 350f;		// [km/h] the orbit's speed, well above the stall
  }


  // The hold's walkable inside, which follows the cargo aircraft: floor, level ramp, walls and roof.
  static GameObject BuildAircraftProxy() {
    GameObject go = NewPrefab(AircraftProxy);
    go.AddComponent<Rigidbody>().isKinematic = true;
    Transform t = go.transform;
    Box(t, "Floor", new Vector3(0f, HoldFloorY - 0.1f, 0f), new Vector3(4f, 0.2f, 17f));
    // the ramp lowered to the ground
    Box(Node(t, "RampLowered", new Vector3(0f, HoldFloorY, -8.5f), new Vector3(-15f, 0f, 0f)), "Ramp", new Vector3(0f, -0.1f, -2.7f), new Vector3(4f, 0.2f, 5.4f));
    Box(t, "WallL", new Vector3(-2.1f, 2.4f, 0f), new Vector3(0.2f, 3.8f, 17f));
    Box(t, "WallR", new Vector3(2.1f, 2.4f, 0f), new Vector3(0.2f, 3.8f, 17f));
    Box(t, "Roof", new Vector3(0f, 4.4f, 0f), new Vector3(4f, 0.2f, 17f));
    go.AddComponent<ProxyColliders>();
    SetLayer(go, Useful.ProxyCollidersLayer);
    return go;
  }


  // A vehicle on the plain model (no wheel colliders): size is width, height, length; its origin
  // StandHeight above the ground. It can be carried (and, with airdrop, dropped under its
  // parachute), driven and left by the person; the flatbed carries cargo of its own.
  static GameObject BuildVehicle(string name, string title, Vector3 size, float mass, float maxSpeed, float acceleration,
      float wheelBase, bool airdrop, bool cargoBay) {
    GameObject go = NewPrefab(name);
    Transform t = go.transform;
    go.AddComponent<Rigidbody>().mass = mass;
    BoxCollider body = Box(t, "Body", new Vector3(0f, size.y * 0.5f - StandHeight, 0f), size);

    VehiclePhysics vehicle = go.AddComponent<VehiclePhysics>();
    vehicle.Size = size;
    vehicle.CenterOfMass = new Vector3(0f, size.y * 0.35f - StandHeight, 0f);
    vehicle.WheelBase = wheelBase;
    vehicle.GroundClearance = StandHeight;
    vehicle.MaxSpeed = maxSpeed;
    vehicle.MaxAcceleration = acceleration;
    vehicle.WarningEventReceivers = new[] { Receiver(WarningsDisplay.ReceiverSlotName) };

    go.AddComponent<VehicleUserInput>().AuxCommands = new[] { Aux("AutoBrakes", KeyCode.B), Aux("Reversers", KeyCode.R) };
    go.AddComponent<VehicleAIInput>();

    Parachute parachute = go.AddComponent<Parachute>();
    parachute.Canopy = Node(t, "Canopy", new Vector3(0f, size.y + 6f, 0f)).gameObject;
    parachute.Steerable = false;
    parachute.DescentSpeed = 6f;
    CargoItemVehicle item = go.AddComponent<CargoItemVehicle>();
    item.HalfLength = size.z * 0.5f;
    item.HalfWidth = size.x * 0.5f;
    item.CanBeAirdropped = airdrop;
    item.Vehicle = vehicle;
    item.Parachute = parachute;

    PersonVehicleInteract interact = go.AddComponent<PersonVehicleInteract>();
    float sphereZ = size.z * 0.25f, radius = Mathf.Max(size.x, size.z * 0.5f) * 0.6f;
    interact.Items = new[] { new PersonInteraction.InteractiveItem { Params = title, ItemType = PersonInteraction.TypeItem.Vehicle, Container = t,
      Spheres = new[] { new Vector4(0f, 0f, sphereZ, radius), new Vector4(0f, 0f, -sphereZ, radius) } } };
    float exitX = size.x * 0.5f + 0.8f, exitY = 0.2f - StandHeight;
    interact.ExitLocations = new[] { Node(t, "ExitLeft", new Vector3(-exitX, exitY, size.z * 0.15f), new Vector3(0f, -90f, 0f)),
      Node(t, "ExitRight", new Vector3(exitX, exitY, size.z * 0.15f), new Vector3(0f, 90f, 0f)) };

    if (cargoBay) {
      CargoBay bay = go.AddComponent<CargoBay>();
      float deckY = 1.3f - StandHeight, deckZ = -size.z * 0.15f;
      bay.Pivot = Node(t, "CargoBayPivot", new Vector3(0f, deckY + StandHeight, deckZ));
      bay.DistFront = bay.DistBack = size.z * 0.35f;
      bay.Width = size.x;
      bay.LengthFlat = 0.5f;
      bay.Entry = CargoBay.Entrance.Back;
      bay.PhysSystem = vehicle;
    }

    Transform cams = Scene.Child(t, "CamPivots").transform;
    go.AddComponent<CamViews>().Pivots = new[] {
      Cam(cams, CamPivot.Flavour.Forward_Floating, new Vector3(0f, size.y - StandHeight, 0f), Vector3.zero, size.z + 8f, 3f),
      Cam(cams, CamPivot.Flavour.Cockpit_Captain, new Vector3(-size.x * 0.2f, size.y * 0.75f - StandHeight, size.z * 0.2f), Vector3.zero)
    };
    go.AddComponent<ObjectLights>().Groups = new[] { new ObjectLights.LightGroup { Name = "LIGHTS",
      Lights = new[] { Scene.Add<Light>(t, "Headlights") } } };
    Shadow(go, body.gameObject, size);
    SetLayer(go, Useful.VehiclesLayer);
    return go;
  }


  // The person on foot: its origin a body radius above its feet, the view at its eyes.
  static GameObject BuildPerson() {
    GameObject go = NewPrefab(Person);
    Transform t = go.transform;
    go.AddComponent<Rigidbody>().mass = 0.08f;
    CapsuleCollider body = go.AddComponent<CapsuleCollider>();
    body.center = new Vector3(0f, 0.7f, 0f);
    body.radius = 0.25f;
    body.height = 1.8f;
    PersonPhysics person = go.AddComponent<PersonPhysics>();
    person.CheckMask = (1 << Useful.StructuresLayer) | (1 << Useful.AircraftLayer) | (1 << Useful.VehiclesLayer) | (1 << Useful.WrecksLayer);
    Parachute parachute = go.AddComponent<Parachute>();
    parachute.Canopy = Node(t, "Canopy", new Vector3(0f, 5f, 0f)).gameObject;
    PersonUserInput input = go.AddComponent<PersonUserInput>();
    input.Parachute = parachute;
    input.AuxCommands = new[] { Aux("Jump", KeyCode.Space) };
    go.AddComponent<CamViews>().Pivots = new[] { Cam(t, CamPivot.Flavour.Forward_Floating, new Vector3(0f, 1.5f, 0f), Vector3.zero,
      0f, 0f, 60f, CamPivot.Category.Undefined, "IN PERSON") };
    SetLayer(go, Useful.PersonsLayer);
    return go;
  }


  //
  // Parts
  //

  static GameObject NewPrefab(string name) {
    GameObject go = new GameObject(name);
    go.SetActive(false);
    return go;
  }

  static Transform Node(Transform parent, string name, Vector3 pos, Vector3 euler = default(Vector3)) {
    Transform t = Scene.Child(parent, name).transform;
    t.localPosition = pos;
    t.localEulerAngles = euler;
    return t;
  }

  static BoxCollider Box(Transform parent, string name, Vector3 center, Vector3 size) {
    BoxCollider box = Scene.Add<BoxCollider>(parent, name);
    box.center = center;
    box.size = size;
    return box;
  }

  static void SetLayer(GameObject go, int layer) {
    go.layer = layer;
    foreach (Transform child in go.transform)
      SetLayer(child.gameObject, layer);
  }

  // The blob shadow (a quad that the height grid lays under the object along the light, mapped by a
  // slice lying flat under it, as big as its footprint) and the body part that hangars darken.
  static void Shadow(GameObject go, GameObject part, Vector3 size) {
    if (shadowSurf == null) {
      shadowSurf = NewPrefab("ShadowSurf");
      shadowSurf.AddComponent<MeshFilter>();
      shadowSurf.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("BlobShadow"));
    }
    MeshRenderer body = part.AddComponent<MeshRenderer>();
    body.sharedMaterial = new Material(Shader.Find("Body")) { name = go.name, color = Color.white };
    MatIllumOcc occ = go.AddComponent<MatIllumOcc>();
    occ.PrefabShadowSurf = shadowSurf;
    Transform slice = Node(go.transform, "ShadowSlice", Vector3.zero, new Vector3(90f, 0f, 0f));
    slice.localScale = new Vector3(size.x, size.z, 1f);
    occ.ShadowSlices = new[] { new MatIllumOcc.ShadowSlice { Trans = slice } };
    occ.RadiusProj = 0.6f * Mathf.Max(size.x, size.z);
    occ.HalfLengthOcc = 0.5f * size.z;
    occ.OccludedParts = new List<MatIllumOcc.Occluded> {
      new MatIllumOcc.Occluded { SharedMaterial = body.sharedMaterial, CanCreateCommonMaterial = true, AffectedRenderers = new Renderer[] { body } } };
  }

  static AudioClip Clip(string name) {
    return AudioClip.Create(name, 44100, 1, 44100, false);
  }

  static Useful.EventReceivers Receiver(string slot, GameObject receiver = null, string function = "") {
    return new Useful.EventReceivers(slot, receiver, function);
  }

  static Controllable.AuxCommand Aux(string name, KeyCode key) {
    return new Controllable.AuxCommand { Name = name, Key = key };
  }

  // A wheel whose suspension (set by EasySuspension) holds it radius + 0.2 above the ground.
  static WheelCollider Wheel(Transform parent, string name, Vector3 pos, float radius) {
    WheelCollider wheel = Node(parent, name, pos).gameObject.AddComponent<WheelCollider>();
    wheel.radius = radius;
    wheel.suspensionDistance = 0.4f;
    return wheel;
  }

  // The leg of a wheel (what retracting hides), its strut (what the suspension moves) and tyre.
  static AircraftPhysics.GearWheelsModels GearLeg(Transform parent, string name, WheelCollider wheel,
      AircraftPhysics.GearWheelsModels.Longitudinal lon, AircraftPhysics.GearWheelsModels.Transversal trans, bool smoke) {
    Transform leg = Node(parent, name, wheel.transform.localPosition);
    Transform strut = Scene.Child(leg, "Strut").transform;
    var model = new AircraftPhysics.GearWheelsModels { Trans = new[] { Scene.Child(strut, "Tyre").transform }, Radius = wheel.radius,
      LongitudinalPos = lon, TransversalPos = trans };
    if (smoke) {
      model.TiresSmoke = Scene.Add<ParticleSystem>(leg, "TyreSmoke");
      ParticleSystem.MainModule main = model.TiresSmoke.main;
      main.loop = false;
      main.duration = 0.5f;
      main.startLifetime = 1f;
    }
    return model;
  }

  static AircraftPhysics.ControlSurface Surface(Transform parent, string name, AircraftPhysics.ControlSurface.TypeSurf type, Vector3 pos,
      float angle, AircraftPhysics.ControlSurface.TypeAxis axis = AircraftPhysics.ControlSurface.TypeAxis.X) {
    return new AircraftPhysics.ControlSurface { Surface = type, Trans = Node(parent, name, pos), Axis = axis, Angle = angle };
  }

  static AircraftPhysics.EnginePropFan MakeEngine(Transform parent, string name, Vector3 pos, AircraftPhysics.EnginePropFan.Spin spin,
      AircraftPhysics.EnginePropFan.Location loc) {
    return new AircraftPhysics.EnginePropFan { Trans = Node(parent, name, pos), SpinDir = spin, Loc = loc };
  }

  // A floater box: its transform's scale is the box's size.
  static Floatable.Floater MakeFloater(Transform parent, string name, Vector3 pos, Vector3 size, float sinkRate, Damageable.DamageType damage) {
    Transform t = Node(parent, name, pos);
    t.localScale = size;
    return new Floatable.Floater { Trans = t, SinkRate = sinkRate, DamageType = damage };
  }

  static Damageable.PartInfo Part(Damageable.DamageType type, float hpCost, WarningsDisplay.WarnType warning, params Collider[] colliders) {
    return new Damageable.PartInfo { Type = type, HPCost = hpCost, Warning = warning, Colliders = colliders };
  }

  static ScreenCockpit CockpitScreen(Transform parent, string name, string title = null) {
    ScreenCockpit screen = Scene.Add<ScreenCockpit>(parent, name);
    screen.Title = title ?? name;
    return screen;
  }

  static CamPivot Cam(Transform parent, CamPivot.Flavour flavour, Vector3 pos, Vector3 euler, float distance = 0f, float height = 0f,
      float fov = 60f, CamPivot.Category category = CamPivot.Category.Undefined, string displayName = "") {
    CamPivot pivot = Node(parent, flavour == CamPivot.Flavour.Invalid ? displayName : flavour.ToString(), pos, euler).gameObject.AddComponent<CamPivot>();
    pivot.Flavo = flavour;
    pivot.Categ = category;
    pivot.DisplayName = displayName;
    pivot.Distance = distance;
    pivot.Height = height;
    pivot.FieldOfView = fov;
    return pivot;
  }

  // A gun mount turned toward the side (yaw) with one gun of that ammunition.
  static Turret MakeTurret(Transform parent, string name, Vector3 pos, float yaw, string gunName, int ammo, float fireInterval) {
    Turret turret = Node(parent, name, pos, new Vector3(0f, yaw, 0f)).gameObject.AddComponent<Turret>();
    turret.TraversePart = Scene.Child(turret.transform, "Traverse").transform;
    turret.ElevationPart = Scene.Child(turret.TraversePart, "Elevation").transform;
    turret.MinTraverseAngle = -60f;
    turret.MaxTraverseAngle = 60f;
    turret.MinElevationAngle = -80f;
    turret.MaxElevationAngle = 60f;		// as the side view: up to where an orbit's target lies
    turret.Guns = new[] { new Turret.Gun { Name = gunName, Muzzle = Node(turret.ElevationPart, "Muzzle", new Vector3(0f, 0f, 1.5f)),
      AmmoCount = ammo, FireInterval = fireInterval } };
    return turret;
  }
}
