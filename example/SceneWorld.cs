using UnityEngine;

// Managers, the world (one island, one airport whose runway is a Path, water), cameras and missions.
// The island holds a second airport, locked, for the unlock job. Runways lie along the airports' z.
// The ground and runways lie ScenePrefabs.StandHeight below the airports' TarmacHeight, where
// missions place the prefabs' origins.
public static class SceneWorld {
  public const string LockedAirportId = "AirportNorth";
  public const float TarmacHeight = 2f;
  const float Surface = TarmacHeight - ScenePrefabs.StandHeight;

  public static FollowCams Cams;
  public static WorldContainer World;
  public static Airport Airport;
  public static Airport LockedAirport;
  public static Mission MenuMission;
  public static Mission FreeFlightMission;
  public static Mission[] Missions = new Mission[0];
  public static Transform TempMissionContainer;

  public static void Build(Transform root) {
    World = Scene.Add<WorldContainer>(root, "World");
    PathsManager paths = Scene.Add<PathsManager>(World.transform, "Paths");
    IslandGrid island = Scene.Add<IslandGrid>(World.transform, "Island");
    BoxCollider ground = Scene.Add<BoxCollider>(island.transform, "Ground");
    ground.gameObject.layer = Useful.TerrainsLayer;
    ground.center = new Vector3(0f, Surface - 10f, 0f);
    ground.size = new Vector3(12000f, 20f, 12000f);
    // Its terrain's renderer and two blank materials, which the terrain bump setting swaps.
    island.TerrainRenderers = new Renderer[] { ground.gameObject.AddComponent<MeshRenderer>() };
    island.HighQualityMaterial = new Material(Shader.Find("TerrainBump"));
    island.LowQualityMaterial = new Material(Shader.Find("Terrain"));
    Airport = BuildAirport(island.transform, "MainAirport", new Vector3(1500f, 0f, 1000f), "", 1, true);
    OffsetApproach(Airport.Runways[0].MainDir);
    paths.ScenePaths = new[] { TakeOffPath(Airport.Runways[0]) };
    LockedAirport = BuildAirport(island.transform, "NorthAirport", new Vector3(-1500f, 0f, 4000f), LockedAirportId, 3, false);
    // A hangar over runway 36's start, its door towards the runway: a trigger tagged "Occ" whose
    // name holds its darkness level (5) at index 4, on the engine's Ignore Raycast layer (2).
    Transform hangar = Scene.Child(Airport.transform, "Hangar").transform;
    hangar.localPosition = new Vector3(0f, TarmacHeight + 8f, -1150f);
    hangar.localEulerAngles = new Vector3(0f, 180f, 0f);
    BoxCollider occ = Scene.Add<BoxCollider>(hangar, "Occ_5");
    occ.isTrigger = true;
    occ.size = new Vector3(60f, 20f, 60f);
    occ.gameObject.tag = "Occ";
    occ.gameObject.layer = 2;
    island.Objects = new IslandGrid.GridObject[] { GridObject(Airport), GridObject(LockedAirport) };
    World.Airports = new Airport[] { Airport, LockedAirport };

    Scene.Add<HeightGrid>(root, "HeightGrid").Layers = (1 << Useful.TerrainsLayer) | (1 << Useful.StructuresLayer) | (1 << Useful.RunwayLayer);
    TimeWeatherManager tw = BuildTimeWeather(root);
    GameObject wreckCollider = new GameObject("WreckHitCollider");
    wreckCollider.layer = Useful.WrecksLayer;
    wreckCollider.AddComponent<BoxCollider>().size = new Vector3(8f, 3f, 8f);
    Resources.Register("WreckHitCollider", wreckCollider);
    Scene.Add<DamagedPartsManager>(root, "DamagedParts").PrefabWreckHitColloder = wreckCollider;
    Scene.Add<CommonMatManager>(root, "CommonMats");
    Scene.Add<SFXManager>(root, "SFX");
    Scene.Add<AmmoTargetsManager>(root, "AmmoTargets");

    Cams = Scene.Add<FollowCams>(root, "Cams");
    Cams.gameObject.tag = "MainCamera";
    Cams.MainCamera = Cams.gameObject.AddComponent<Camera>();
    Cams.MainCamMovedReceivers = new[] { new Useful.EventReceivers(tw.gameObject, "OnMainCameraMoved") };

    Transform missions = Scene.Child(root, "Missions").transform;
    MenuMission = Scene.Add<Mission>(missions, "Menu");
    MenuMission.Name = "Menu";
    MenuMission.TypeOfMission = Mission.TypeGameplay.Menu;
    Mission.MsObj parked = new Mission.MsObj { PrefabName = ScenePrefabs.CargoAircraft };
    Airport.GetSpecialPosition(0, out parked.Position, out parked.Euler);
    MenuMission.Objects = new Mission.MsObj[] { parked };
    FreeFlightMission = Scene.Add<Mission>(missions, "FreeFlight");
    FreeFlightMission.Name = "Free Flight";
    FreeFlightMission.TypeOfMission = Mission.TypeGameplay.FreeFlight;
    // With IN PERSON the person rides in the cargo aircraft's hold in flight: on its floor (0.5
    // above the origin), its origin a body radius above it, 2 m ahead of the hold's middle.
    FreeFlightMission.FreeFlightPerson = ScenePrefabs.Person;
    FreeFlightMission.FreeFlightPersonPos = new Vector3(0f, 0.5f + PersonPhysics.HumanRadius, 2f);
    // On the ground the person stands beside the aircraft, on its left, level with the ramp.
    FreeFlightMission.FreeFlightPersonPosGround = new Vector3(-5f, PersonPhysics.HumanRadius - ScenePrefabs.StandHeight, -10f);
    // PACKAGES: three in a row in the hold's middle (longitude, latitude).
    FreeFlightMission.FreeFlightPackage = SceneMissions.Package;
    FreeFlightMission.FreeFlightPackages = new[] { new Vector2(2f, 0f), new Vector2(0f, 0f), new Vector2(-2f, 0f) };
    Missions = SceneMissions.Build(missions);
    TempMissionContainer = Scene.Child(root, "TempMission").transform;
  }

  static IslandGrid.GridObject GridObject(Airport airport) {
    return new IslandGrid.GridObject { Name = airport.NameAsIslandGrid, Trans = airport.transform };
  }

  // An airport with one runway through its origin, 2400 m long; stands (special position 0) and the
  // vehicles' place (1) 26 m behind it, facing away, lined up with the hold (a short reverse to load).
  static Airport BuildAirport(Transform island, string name, Vector3 localPos, string unlockId, int pathId, bool withBackDir) {
    Airport airport = Scene.Add<Airport>(island, name);
    airport.transform.localPosition = localPos;
    airport.NameForUI = airport.NameAsIslandGrid = name;
    airport.UnlockId = unlockId;
    airport.PosLightTower = new Vector3(150f, 30f, 0f);
    airport.SpecialPosXZRotY = new Vector3[] { new Vector3(120f, -300f, 90f), new Vector3(94f, -300f, 270f) };

    Runway runway = Scene.Add<Runway>(airport.transform, "Runway");
    runway.transform.localPosition = new Vector3(0f, TarmacHeight + 0.8f, 0f);
    runway.gameObject.layer = Useful.RunwayLayer;
    BoxCollider surface = runway.gameObject.AddComponent<BoxCollider>();
    // Its top stands 2 cm above the ground around, so that a wheel on it finds the runway.
    surface.center = new Vector3(0f, -1.29f - ScenePrefabs.StandHeight, 0f);
    surface.size = new Vector3(runway.Width, 1.02f, 2400f);
    runway.MainDir = RunwayPath(runway, "MainDir", pathId, 1f);
    runway.MainName = "36";
    if (withBackDir) {
      runway.BackDir = RunwayPath(runway, "BackDir", pathId + 1, -1f);
      runway.BackName = "18";
    }
    airport.Runways = new Runway[] { runway };
    return airport;
  }

  // A runway direction (dir +1 along the runway's z, -1 against it): the take-off run from its
  // start, with the touchdown point 500 m along it, where an approach of two segments arrives.
  static Path RunwayPath(Runway runway, string name, int pathId, float dir) {
    Path path = Scene.Add<Path>(runway.transform, name);
    path.PathId = pathId;
    Transform rw = runway.transform;
    PathPoint start = Point(path, rw.TransformPoint(0f, 0f, -1200f * dir), rw.forward * dir);
    PathPoint touchdown = Point(path, rw.TransformPoint(0f, 0f, -700f * dir), rw.forward * dir);
    PathPoint end = Point(path, rw.TransformPoint(0f, 0f, 1200f * dir), rw.forward * dir);
    Vector3 app1 = rw.TransformPoint(0f, 150f, -4000f * dir);
    Vector3 app0 = rw.TransformPoint(0f, 300f, -9000f * dir);
    PathPoint appStart = Point(path, app0, app1 - app0);
    PathPoint appFinal = Point(path, app1, touchdown.Position - app1);
    path.FirstPoint = start;
    Link(path, start, touchdown, true);
    Link(path, touchdown, end, true);
    Link(path, appStart, appFinal, false);
    Link(path, appFinal, touchdown, false);
    return path;
  }

  // A second approach into 36: from 2600 m east of the straight-in's line and 3000 m further out,
  // along the runway, then onto the line 4000 m before the touchdown.
  static void OffsetApproach(Path path) {
    Transform rw = path.transform.parent;
    Vector3 p1 = rw.TransformPoint(2600f, 250f, -8000f), p2 = rw.TransformPoint(0f, 150f, -4000f);
    PathPoint start = Point(path, rw.TransformPoint(2600f, 300f, -12000f), rw.forward);
    PathPoint turn = Point(path, p1, p2 - p1), final = Point(path, p2, rw.forward);
    Link(path, start, turn, false);
    Link(path, turn, final, false);
    Link(path, final, path.FirstPoint.SegmentsOut[0].PointEnd, false);
  }

  // The AI's take-off from 36: along the runway's first half (the take-off starts at once), then a
  // climb-out to 600 m, 5000 m on, that grows on as the aircraft nears its end.
  public const int TakeOffPathId = 5;
  static Path TakeOffPath(Runway runway) {
    Path path = Scene.Add<Path>(runway.transform, "TakeOff");
    path.PathId = TakeOffPathId;
    Transform rw = runway.transform;
    PathPoint start = Point(path, rw.TransformPoint(0f, 0f, -1200f), rw.forward);
    PathPoint end = Point(path, rw.TransformPoint(0f, 0f, 0f), rw.forward);
    PathPoint climb = Point(path, rw.TransformPoint(0f, 600f, 5000f), rw.forward);
    path.FirstPoint = start;
    Link(path, start, end, true);
    start.SegmentsOut[0].AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.StartTakeOff, ""), true);
    Link(path, end, climb, false);
    end.SegmentsOut[0].Params = new[] { new PathSegment.Param(PathSegment.ParamKind.ExtendPath, "5000") };
    return path;
  }

  internal static PathPoint Point(Path path, Vector3 pos, Vector3 fwd) {
    PathPoint p = PathPoint.Create(path, pos, Quaternion.LookRotation(fwd), null);
    path.NextPointId++;
    path.NumPoints++;
    return p;
  }

  internal static void Link(Path path, PathPoint from, PathPoint to, bool runway) {
    PathSegment seg = from.LinkToPoint(to, 0f, null);
    path.NextSegmentId++;
    if (runway)
      seg.Params = new PathSegment.Param[] { new PathSegment.Param(PathSegment.ParamKind.Runway, "") };
  }

  // The light, sky dome, water and wind that TimeWeatherManager reads, a day and a night preset
  // with their placeholder dome textures, and a clear and a foggy weather.
  static TimeWeatherManager BuildTimeWeather(Transform root) {
    TimeWeatherManager tw = Scene.Add<TimeWeatherManager>(root, "TimeWeather");
    Transform lights = Scene.Child(tw.transform, "Lights").transform;
    tw.MainLight = Scene.Add<Light>(lights, "MainLight");
    tw.LimitedLightDir = Scene.Child(lights, "LimitedLightDir").transform;
    tw.DomeMesh = Mesh(Scene.Child(tw.transform, "DomeAndWater").transform, "Dome", new Material(Shader.Find("Dome")));
    tw.WaterMaterial = new Material(Shader.Find("Water"));
    tw.WaterMaterial.SetVector("WaveSpeed", new Vector4(19f, 9f, -16f, -7f));
    tw.WaterMaterial.SetFloat("_WaveScale", 0.063f);
    tw.WaterMesh = Mesh(tw.DomeMesh.transform.parent, "Water", tw.WaterMaterial);
    tw.ShadowOnWaterMaterial = new Material(Shader.Find("ShadowOnWater"));
    tw.EditorWaterCollider = Scene.Child(tw.transform, "EditorWaterCollider");
    tw.Underwater = Scene.Child(tw.transform, "Underwater").transform;
    tw.UnderwaterMaterial = new Material(Shader.Find("Underwater"));
    tw.UnderwaterCapMaterial = new Material(Shader.Find("UnderwaterCap"));
    tw.DefaultUnderwaterColor = new Color(0.1f, 0.3f, 0.4f);
    tw.Wind = Scene.Child(tw.transform, "Wind").transform;
    tw.WindySoundClip = AudioClip.Create("Windy", 44100, 1, 44100, false);
    tw.WindySoundMaxVolume = 0.5f;
    tw.TimeOfDayPresets.Add(Preset(0, "Day", 170f, 55f, true, new Color(1f, 0.96f, 0.9f), 1f));
    tw.TimeOfDayPresets.Add(Preset(1, "Night", 60f, 20f, false, new Color(0.3f, 0.35f, 0.5f), 0.3f));
    tw.WeatherPresets.Add(new TimeWeatherManager.WeatherPreset(0, "Clear") { FogDensity = 0.00005f, WindForce = new Vector3(0f, 0f, 3f) });
    tw.WeatherPresets.Add(new TimeWeatherManager.WeatherPreset(1, "Fog") { FogDensity = 0.004f, WindForce = new Vector3(2f, 0f, 0f) });
    return tw;
  }

  static MeshFilter Mesh(Transform parent, string name, Material mat) {
    MeshFilter mf = Scene.Add<MeshFilter>(parent, name);
    mf.sharedMesh = new Mesh();
    mf.gameObject.AddComponent<MeshRenderer>().sharedMaterial = mat;
    return mf;
  }

  static TimeWeatherManager.TimeOfDayPreset Preset(int id, string name, float azimuth, float elevation, bool perPixel, Color light, float intensity) {
    foreach (string tex in new string[] { name, name + "L" })
      Resources.Register("DomeTextures/" + tex, new Texture2D(1, 1) { name = tex });
    return new TimeWeatherManager.TimeOfDayPreset(id, name) {
      DomeTexName = name, FogColor = light * 0.8f, AmbientLightColor = light * 0.5f, AmbientEquatorLightColor = light * 0.4f,
      AmbientGroundLightColor = light * 0.3f, AmbientLightIntensity = intensity, LightContainerAzimuth = azimuth,
      MainLightElevation = elevation, MainLightColor = light, MainLightIntensity = intensity, MainLightShadow = 0.8f,
      MainLightPerPixel = perPixel, WaterHorizonColor = light * 0.6f, WaterReflectiveRadius = 0.5f,
      WaterShadowColor = Color.black, WaterShadowIntensity = 0.5f
    };
  }
}
