using System.Linq;
using UnityEngine;
using Xunit;

// Time of day and weather, blob shadows and hangar darkness, airport lights: from the free-flight menu.
public class WorldTests : SceneTest {
  static TimeWeatherManager TW { get { return Useful.UseTimeWeatherMng; } }

  // FLY from runway 36 with the time-of-day item at that index (0 day, 1 night, 2 day with fog).
  static void Fly(int timeOfDay) {
    Fly("36", 0.1f, Menu.TimeOfDayItems[timeOfDay].Button);
  }

  static void AssertNear(Vector3 a, Vector3 b, float tol = 0.01f) {
    Assert.True((a - b).magnitude < tol, a + " vs " + b);
  }

  [Fact]
  public void NightPresetSetsLightSkyAndWater() {
    Fly(1);
    TimeWeatherManager.TimeOfDayPreset night = TW.TimeOfDayPresets[1];
    Transform light = TW.MainLight.transform;
    Assert.Equal(60f, light.parent.eulerAngles.y, 2);
    Assert.Equal(20f, light.localEulerAngles.x, 2);
    AssertNear(light.parent.position - light.forward * 28000f, light.position, 0.5f);
    Assert.Equal(night.MainLightColor, TW.MainLight.color);
    Assert.Equal(LightRenderMode.ForceVertex, TW.MainLight.renderMode);
    Assert.Equal(25f, TW.LimitedLightDir.localEulerAngles.x, 2);
    Assert.Equal(night.AmbientLightColor, RenderSettings.ambientSkyColor);
    Assert.Equal(night.FogColor, RenderSettings.fogColor);
    Assert.Equal("Night", TW.DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture.name);
    Assert.Equal("NightL", TW.WaterMaterial.GetTexture("_ReflectiveLum").name);
    Assert.Equal(night.WaterHorizonColor, TW.WaterMaterial.GetColor("_Color"));
    Assert.True(TW.IsNight);
    Assert.Equal(TimeWeatherManager.TimeOfDayDescr.Night, TW.GetTimeOfDayDescription(null));

    // The dome: the zenith, a ring 45 degrees up, a ring 100 below the horizon, all facing inwards;
    // the water: a disc out to the dome's radius, facing up.
    Vector3[] dome = TW.DomeMesh.sharedMesh.vertices, water = TW.WaterMesh.sharedMesh.vertices;
    Assert.Equal(73, dome.Length);
    Assert.Equal(73, dome.Select(v => v.ToString()).Distinct().Count());
    for (int i = 1; i <= 36; i++) {
      Assert.Equal(28000f, dome[i].magnitude, 0);
      Assert.Equal(45f, Vector3.Angle(dome[i], new Vector3(dome[i].x, 0f, dome[i].z)), 1);
      Assert.Equal(-100f, dome[i + 36].y, 2);
      Assert.Equal(2000f, water[i].magnitude, 0);
      Assert.Equal(28000f, water[i + 36].magnitude, 0);
    }
    AssertFacing(TW.DomeMesh.sharedMesh, (n, centre) => Vector3.Dot(n, centre) < 0f);
    AssertFacing(TW.WaterMesh.sharedMesh, (n, centre) => n.y > 0.99f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Each triangle's face normal (clockwise side) passes the test, given the triangle's centre.
  static void AssertFacing(Mesh mesh, System.Func<Vector3, Vector3, bool> ok) {
    Vector3[] v = mesh.vertices;
    int[] t = mesh.triangles;
    for (int i = 0; i < t.Length; i += 3) {
      Vector3 n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).normalized;
      Vector3 centroid = (v[t[i]] + v[t[i + 1]] + v[t[i + 2]]) / 3f;
      Assert.True(ok(n, centroid), "triangle " + i / 3 + " " + n);
    }
  }

  [Fact]
  public void FogPresetSetsFogWindLowLightAndSound() {
    Fly(2);
    Assert.Equal(0.004f, RenderSettings.fogDensity);
    Assert.True(TW.IsFoggy && TW.LowLighting && !TW.IsNight);
    Assert.Equal(TimeWeatherManager.VisibilityDescr.Low, TW.GetVisibilityDescription(null));
    AssertNear(Vector3.right, TW.WindDirection);
    Assert.Equal(1f, TW.WindStrength, 4);
    AudioSource wind = Useful.FindSoundSourceByClip(TW.WindySoundClip);
    Assert.True(wind != null && wind.loop && wind.isPlaying);
    Assert.Equal(0.1f * TW.WindySoundMaxVolume, Useful.GetSoundSourceVolumeSelf(wind), 4);

    // The waves move with time; the water keeps under the camera.
    Vector4 offset = TW.WaterMaterial.GetVector("_WaveOffset");
    Seconds(0.5f);
    Assert.NotEqual(offset, TW.WaterMaterial.GetVector("_WaveOffset"));
    Vector3 cam = Camera.main.transform.position;
    Assert.Equal(cam.x, TW.transform.position.x, 3);
    Assert.Equal(cam.z, TW.transform.position.z, 3);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // Quitting a windy flight to the main menu removes the wind's looping sound.
  [Fact]
  public void TheWindStopsInTheMainMenu() {
    Fly(2);
    AudioSource wind = Useful.FindSoundSourceByClip(TW.WindySoundClip);
    Program.Click(Program.Find("Scene/Panel/Sub/Pause"));
    Program.Click(Program.Find("Scene/UI/PauseMenu/Quit"));
    Seconds(0.1f);
    Assert.True(wind == null && Useful.FindSoundSourceByClip(TW.WindySoundClip) == null);
  }

  // The aircraft, parked in the hangar over the runway's start, and the 4x4 at the airport: each
  // shadow quad lies on the ground along the light from its object; the hangar darkens the aircraft's
  // body by its level until it rolls out; the shadow goes with the destroyed aircraft.
  [Fact]
  public void ShadowsLieUnderAlongTheLightAndHangarDarkens() {
    Seconds(0.1f);
    Program.Click(SceneFreeFlight.Menu.VehicleItems[0].Button.gameObject);
    Fly(0);
    Mission mission = SceneWorld.FreeFlightMission;
    MatIllumOcc aircraft = mission.GetComponentOfMissionObject<MatIllumOcc>(0), car = mission.GetComponentOfMissionObject<MatIllumOcc>(1);
    Vector3 light = TW.LimitedLightDir.forward;
    // One shadow each: the menu's parked aircraft took its own along at the end of its mission.
    Assert.Equal(2, SceneWorld.TempMissionContainer.GetComponentsInChildren<MeshFilter>(true).Count(m => m.name.StartsWith("ShadowSurf")));
    foreach (MatIllumOcc o in new[] { aircraft, car }) {
      Mesh quad = Shadow(o).sharedMesh;
      Vector3 c = quad.vertices.Aggregate(Vector3.zero, (a, v) => a + v) / 4f, p = o.transform.position;
      // Lifted off the ground a little (more the higher the object), where the light from it meets it.
      float lift = c.y - (SceneWorld.TarmacHeight - ScenePrefabs.StandHeight);
      Assert.InRange(lift, o.YOffsetMin - 0.001f, o.YOffsetMin + 0.1f);
      AssertNear(p + light * ((c.y - lift - p.y) / light.y), c - Vector3.up * lift, 0.05f);
      Assert.Equal(2f * o.RadiusProj * Mathf.Sqrt(2f), (quad.vertices[0] - quad.vertices[2]).magnitude, 2);
      // The slice under the object maps the quad's centre to the middle of the blob (but for the lift).
      Vector2 uv = quad.uv.Aggregate(Vector2.zero, (a, v) => a + v) / 4f;
      Assert.True((uv - new Vector2(0.5f, 0.5f)).magnitude < 0.03f, o.name + " uv " + uv);
    }

    Renderer body = aircraft.OccludedParts[0].AffectedRenderers[0];
    Material shared = aircraft.OccludedParts[0].SharedMaterial;
    Assert.Equal(5, aircraft.LevelOcclusionOnChildren);
    Assert.NotSame(shared, body.sharedMaterial);
    Assert.InRange(body.sharedMaterial.GetFloat(CommonMatManager.AmbientOccProperty), 0.7f, 0.99f);
    Assert.True(body.sharedMaterial.color.r < shared.color.r);
    Input.SetAxis("Throttle", 1f);
    Seconds(10f);
    Input.SetAxis("Throttle", 0f);
    Assert.Equal(0, aircraft.LevelOcclusionOnChildren);
    Assert.Same(shared, body.sharedMaterial);

    aircraft.GetComponent<Damageable>().ApplyDamage(Damageable.DamageType.Full, Damageable.DamageMsgParam.______, false);
    Seconds(0.1f);
    Assert.False(Shadow(aircraft).gameObject.activeSelf);
    Assert.True(Shadow(car).gameObject.activeSelf);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // With BLOB SHADOWS off in the settings, no object gets a shadow.
  [Fact]
  public void NoShadowsWithBlobShadowsOff() {
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/UI/MainMenu/Settings"));
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/UI/Settings/BlobShadow"));
    Fly(0);
    Assert.DoesNotContain(SceneWorld.TempMissionContainer.GetComponentsInChildren<MeshFilter>(true), m => m.name.StartsWith("ShadowSurf"));
  }

  // The shadow quad of that object: the one whose centre is nearest below it.
  static MeshFilter Shadow(MatIllumOcc o) {
    return SceneWorld.TempMissionContainer.GetComponentsInChildren<MeshFilter>(true).Where(m => m.name.StartsWith("ShadowSurf"))
      .OrderBy(m => Vector3.Distance(m.sharedMesh.vertices.Aggregate(Vector3.zero, (a, v) => a + v) / 4f, o.transform.position)).First();
  }
}
