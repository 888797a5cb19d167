using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so Update keeps animating the water waves while the scene is being
/// edited.
/// </summary>
[ExecuteInEditMode]
public class TimeWeatherManager : MonoBehaviour
{
	#region Internal constants
	/// <summary>
	/// This is the radius of the sky dome, the outer water ring and the main light's distance, so
	/// they all line up.
	/// </summary>
	private const float MaxRadius = 28000f;
	private const float WaterMinRadius = 2000f;
	private const float DownOffset = 100f;
	private const int NumDivisions = 36;
	private const int AngDivision = 10;
	private const float DirUVLengthFull = 0.495f;
	private const float DirUVLengthHalf = DirUVLengthFull / 2;
	private const float UnderwaterDepthMove = 50f;
	#endregion

	#region Static fields
	private static readonly Vector4 TangentWater = new Vector4(1f, 0f, 0f, 1f);
	private static readonly string SubFolderDomeTextures = "DomeTextures/";
	#endregion

	#region Inspector fields
	public Light MainLight;
	public Transform LimitedLightDir;
	public MeshFilter DomeMesh;
	public MeshFilter WaterMesh;
	public Material WaterMaterial;
	public Material ShadowOnWaterMaterial;
	public GameObject EditorWaterCollider;
	public Transform Underwater;
	public Material UnderwaterMaterial;
	public Material UnderwaterCapMaterial;
	public Color DefaultUnderwaterColor;
	public Transform Wind;
	public AudioClip WindySoundClip;
	public float WindySoundMaxVolume;

	[SerializeField]
	[HideInInspector]
	private TimeOfDayPreset crtTDPreset;
	public List<TimeOfDayPreset> TimeOfDayPresets;

	[SerializeField]
	[HideInInspector]
	private WeatherPreset crtWPreset;
	public List<WeatherPreset> WeatherPresets;

	// Local division rotation and directions.
	[SerializeField]
	[HideInInspector]
	private Quaternion rotDivision;
	[HideInInspector]
	[SerializeField]
	private Vector3 dir45H;
	[HideInInspector]
	[SerializeField]
	private Vector3 dir45Up;
	#endregion

	#region Properties
	// Wind strength (0 for calm, 1 for maximum (10)).
	public float WindStrength
	{
		// Wind's X scale holds the magnitude of the preset's WindForce, and strength is that minus
		// one. For example, a magnitude of 6 gives a strength of 5.
		get { return Wind.localScale.x - 1f; }
	}

	// Wind strength normalized between [0,10]->[0,1].
	public float WindStrengthNormalized
	{
		// Clamped to [0,1]. A strength of 5 gives 0.5, and anything at or above 10 gives 1.
		get { return Mathf.InverseLerp(0f, 10f, WindStrength); }
	}

	// Wind direction (unnormalized).
	public Vector3 WindDirection
	{
		get { return Wind.forward; }
	}

	// Wind force including strength in the given direction (unnormalized).
	public Vector3 WindForceVector
	{
		get { return WindDirection * WindStrength; }
	}

	// Perceived Light Intensity (including Main Light and full Ambient Light).
	public float PerceivedLightIntens
	{
		get
		{
			Color lDir = crtTDPreset.MainLightColor;
			float lDirInts = crtTDPreset.MainLightIntensity;
			Color ambient = crtTDPreset.AmbientLightColor;
			float ambiInts = crtTDPreset.AmbientLightIntensity;
			// Averages the six colour channels, each weighted by its intensity. A white main light
			// and white ambient light, both at intensity 1, give (3 + 3) / 6 = 1.
			return (lDirInts * (lDir.r + lDir.g + lDir.b) + ambiInts * (ambient.r + ambient.g + ambient.b)) / 6;
		}
	}

	// Determine whether is night TOD.
	public bool IsNight
	{
		// A preset counts as night exactly when its main light is not per-pixel.
		get { return !crtTDPreset.MainLightPerPixel; }
	}

	// Determine whether is foggy weather.
	public bool IsFoggy
	{
		// Same threshold as the lower bound of VisibilityDescr.Limited.
		get { return crtWPreset.FogDensity > 0.0004f; }
	}

	// Determine whether low lighting was determined.
	public bool LowLighting { get; private set; }
	#endregion

	#region Unity callbacks
	private void Awake()
	{
		// Assign yourself for use in Useful class.
		Useful.UseTimeWeatherMng = this;

		// Mesh constants: NumDivisions sectors of AngDivision degrees each (clockwise from above,
		// so the water faces up and the dome inwards), starting forward on the horizon and 45 up.
		rotDivision = Quaternion.AngleAxis(AngDivision, Vector3.up);
		dir45H = Vector3.forward;
		dir45Up = (Vector3.forward + Vector3.up).normalized;

		// In game, delete the water collider (the submarine gameplay is done in 2D).
		// I like to keep it in the inspector for easy access when working (both as map design and coding).
		if (Application.isPlaying)
		{
			// Destroy only takes effect at the end of the frame, so the collider is deactivated
			// first to hide it at once.
			EditorWaterCollider.SetActive(false);
			Destroy(EditorWaterCollider);
		}
	}

	private void Start()
	{
		// Apply TOD and weather presets.
		ApplyTimeOfDayPreset(0);
		// Id 0 is used directly if it exists; otherwise each list falls back to its first entry.
		ApplyWeatherPreset(0);
	}

	public TimeOfDayPreset GetTimeOfDayPreset(int uniqueId)
	{
		TimeOfDayPreset entry = TimeOfDayPresets.Find(p => p.UniqueId == uniqueId);
		if (entry == null)
		{
			// An unknown id falls back to the first preset. An empty list throws here.
			entry = TimeOfDayPresets[0];
		}
		return entry;
	}

	// Assign all the relevant data of the given time of day preset.
	public void ApplyTimeOfDayPreset(int uniqueId)
	{
		TimeOfDayPreset tDPreset = GetTimeOfDayPreset(uniqueId);
		// This must be stored before PerceivedLightIntens is read further down, because the
		// underwater colour depends on it.
		crtTDPreset = tDPreset;

		// Dome And Water Textures.
		Texture2D domeTex = Resources.Load<Texture2D>(SubFolderDomeTextures + tDPreset.DomeTexName);
		DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture = domeTex;

		// Dome And Water Rotation.
		Useful.ChangeTransformEulers(DomeMesh.transform.parent, Useful.ElemName.Y, tDPreset.DomeAndWaterRotation);

		// Fog Color.
		RenderSettings.fogColor = tDPreset.FogColor;

		// Ambient Lighting.
		RenderSettings.ambientSkyColor = tDPreset.AmbientLightColor;
		RenderSettings.ambientEquatorColor = tDPreset.AmbientEquatorLightColor;
		RenderSettings.ambientGroundColor = tDPreset.AmbientGroundLightColor;
		RenderSettings.ambientIntensity = tDPreset.AmbientLightIntensity;

		// Light Rotation.
		Transform mainLightTransf = MainLight.transform;

		// Azimuth and elevation.
		mainLightTransf.parent.rotation = Quaternion.Euler(0f, tDPreset.LightContainerAzimuth, 0f);
		// The parent gives the azimuth around Y, and the light itself pitches by the elevation
		// around its local X.
		mainLightTransf.localRotation = Quaternion.AngleAxis(tDPreset.MainLightElevation, Vector3.right);

		// Light is placed at max distance.
		mainLightTransf.position = mainLightTransf.parent.position - mainLightTransf.forward * MaxRadius;

		// Light Settings.
		MainLight.color = tDPreset.MainLightColor;
		MainLight.intensity = tDPreset.MainLightIntensity;
		MainLight.shadowStrength = tDPreset.MainLightShadow;
		MainLight.renderMode = tDPreset.MainLightPerPixel ? LightRenderMode.ForcePixel : LightRenderMode.ForceVertex;

		// LimitedLightDir section:
		this.LimitedLightDir.localRotation = Quaternion.AngleAxis(Mathf.Max(25f, tDPreset.MainLightElevation), Vector3.right);
		this.LimitedLightDir.position = mainLightTransf.parent.position - this.LimitedLightDir.forward * MaxRadius;

		// Water Settings:
		float radRotation = tDPreset.DomeAndWaterRotation * Mathf.Deg2Rad;
		// Sin and cos of the dome rotation let the water shader rotate its reflection lookup to
		// match the dome. The z component carries the reflective radius.
		Vector4 rot = new Vector4(Mathf.Sin(radRotation), Mathf.Cos(radRotation), tDPreset.WaterReflectiveRadius);
		// The water's luminance texture is the dome texture name with "L" appended.
		Texture2D domeTexL = Resources.Load<Texture2D>(SubFolderDomeTextures + tDPreset.DomeTexName + "L");
		WaterMaterial.SetColor("_Color", tDPreset.WaterHorizonColor);
		WaterMaterial.SetTexture("_ReflectiveTex", domeTex);
		WaterMaterial.SetTexture("_ReflectiveLum", domeTexL);
		WaterMaterial.SetVector("_ReflectSinCosRad", rot);
		ShadowOnWaterMaterial.SetColor("_ShadowColor", tDPreset.WaterShadowColor);
		ShadowOnWaterMaterial.SetFloat("_ShadowIntens", tDPreset.WaterShadowIntensity);

		// Underwater Section:
		Color waterColor = DefaultUnderwaterColor * PerceivedLightIntens;
		// Scaling by light intensity also scales alpha, so alpha is reset to fully opaque.
		waterColor = Useful.ChangeColorElements(waterColor, Useful.ColorElemName.A, 1f);
		UnderwaterMaterial.SetColor("_Color", waterColor);
		UnderwaterCapMaterial.SetColor("_Color", waterColor);

		// Assign meshes (through scripts for easier parameter editing).
		ConstructMeshes();
	}

	// Reassign given preset with the current data from the scene.
	public void EditorModifyTimeOfDayPreset(TimeOfDayPreset preset)
	{
		// Dome And Water Textures.
		preset.DomeTexName = DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture.name;

		// Dome And Water Rotation.
		preset.DomeAndWaterRotation = DomeMesh.transform.parent.eulerAngles.y;

		// Fog Color.
		preset.FogColor = RenderSettings.fogColor;

		// Ambient Lighting.
		preset.AmbientLightColor = RenderSettings.ambientSkyColor;
		preset.AmbientEquatorLightColor = RenderSettings.ambientEquatorColor;
		preset.AmbientGroundLightColor = RenderSettings.ambientGroundColor;
		preset.AmbientLightIntensity = RenderSettings.ambientIntensity;

		// Light Rotation.
		preset.LightContainerAzimuth = MainLight.transform.parent.eulerAngles.y;
		// localEulerAngles returns values in [0,360), so a negative elevation reads back as, for
		// example, 350 rather than -10.
		preset.MainLightElevation = MainLight.transform.localEulerAngles.x;

		// Light Settings.
		preset.MainLightColor = MainLight.color;
		preset.MainLightIntensity = MainLight.intensity;
		preset.MainLightShadow = MainLight.shadowStrength;
		preset.MainLightPerPixel = MainLight.renderMode == LightRenderMode.ForcePixel; // Otherwise it's Vertex.

		// Water Settings:
		preset.WaterHorizonColor = WaterMaterial.GetColor("_Color");
		preset.WaterReflectiveRadius = WaterMaterial.GetVector("_ReflectSinCosRad").z;
		preset.WaterShadowColor = ShadowOnWaterMaterial.GetColor("_ShadowColor");
		preset.WaterShadowIntensity = ShadowOnWaterMaterial.GetFloat("_ShadowIntens");
	}

	public WeatherPreset GetWeatherPreset(int uniqueId)
	{
		WeatherPreset entry = WeatherPresets.Find(p => p.UniqueId == uniqueId);
		if (entry == null)
		{
			entry = WeatherPresets[0];
		}
		return entry;
	}

	// Assign all the relevant data of the given weather preset.
	public void ApplyWeatherPreset(int uniqueId, bool isMission = false)
	{
		WeatherPreset wPreset = GetWeatherPreset(uniqueId);
		crtWPreset = wPreset;

		// Fog Density.
		RenderSettings.fogDensity = wPreset.FogDensity;

		// Wind force parameters ("Rain", "Snow" and "Lightning" not relevant for now).
		Wind.forward = wPreset.WindForce;
		Useful.ChangeTransformLocalScale(Wind, Useful.ElemName.X, wPreset.WindForce.magnitude);

		// LowLighting and the wind sound are only updated for missions; otherwise they keep their
		// earlier state.
		if (isMission)
		{
			// Low Lighting flag.
			LowLighting = IsNight || IsFoggy || PerceivedLightIntens < 0.5f;

			// Wind audio should sound only if in mission.
			float crtWindyVol = WindStrengthNormalized;
			// Any strength above zero plays the wind at a volume proportional to strength. For
			// example, 0.5 gives half of WindySoundMaxVolume.
			if (crtWindyVol > 0f)
			{
				// Wind strength is greater than 0 so there should be volume for the wind sound.
				AudioSource windAd = Useful.FindSoundSourceByClip(WindySoundClip);
				if (windAd == null)
				{
					// New sound component (cannot exist two sources, so add it to self).
					Useful.AddSoundEffect(gameObject, WindySoundClip, true, 
					        crtWindyVol * WindySoundMaxVolume).Play();
				}
				else
				{
					// Update and open preset wind volume.
					Useful.ChangeSoundSourceVolumeSelf(windAd, crtWindyVol * WindySoundMaxVolume);
				}
			}
			else
			{
				// No wind sound is being played so in case there is remove it.
				Useful.RemoveSoundSource(null, WindySoundClip);
			}
		}
	}

	// Reassign given preset with the current data from the scene.
	public void EditorModifyWeatherPreset(WeatherPreset preset)
	{
		// Fog Density.
		preset.FogDensity = RenderSettings.fogDensity;

		// Wind force parameters ("Rain", "Snow" and "Lightning" not relevant for now).
		preset.WindForce = Wind.forward * Wind.localScale.x;
	}

	public TimeOfDayDescr GetTimeOfDayDescription(TimeOfDayPreset preset)
	{
		if (preset == null) preset = crtTDPreset;
		if (!preset.MainLightPerPixel)
		{
			return TimeOfDayDescr.Night;
		}
		float lightAzimuth = preset.LightContainerAzimuth;
		// Checks run from the highest azimuth down, so the first threshold exceeded wins. For
		// example, 210 gives Morning.
		if (lightAzimuth > 250f)
		{
			return TimeOfDayDescr.Sunrise;
		}
		if (lightAzimuth > 200f)
		{
			return TimeOfDayDescr.Morning;
		}
		if (lightAzimuth > 160f)
		{
			return TimeOfDayDescr.Noon;
		}
		if (lightAzimuth > 120f)
		{
			return TimeOfDayDescr.Day;
		}
		// Azimuths of 120 or less split on elevation: above 16 degrees is Evening, and otherwise
		// Sunset.
		return (preset.MainLightElevation > 16f) ? TimeOfDayDescr.Evening : TimeOfDayDescr.Sunset;
	}

	public TimeOfDayDescr GetTimeOfDayDescription(int uniqueId)
	{
		return GetTimeOfDayDescription(GetTimeOfDayPreset(uniqueId));
	}

	public VisibilityDescr GetVisibilityDescription(WeatherPreset preset)
	{
		if (preset == null) preset = crtWPreset;
		float fogDensity = preset.FogDensity;
		// Boundaries are exclusive at the upper end, matching the ranges listed on
		// VisibilityDescr.
		if (fogDensity < 0.0001f)
		{
			return VisibilityDescr.Optimal;
		}
		if (fogDensity < 0.0004f)
		{
			return VisibilityDescr.Moderate;
		}
		if (fogDensity < 0.003f)
		{
			return VisibilityDescr.Limited;
		}
		return VisibilityDescr.Low;
	}

	public VisibilityDescr GetVisibilityDescription(int uniqueId)
	{
		return GetVisibilityDescription(GetWeatherPreset(uniqueId));
	}

	public WeatherDescr GetWeatherDescription(WeatherPreset preset)
	{
		return WeatherDescr.Clear;
	}

	public WeatherDescr GetWeatherDescription(int uniqueId)
	{
		return GetWeatherDescription(GetWeatherPreset(uniqueId));
	}

	// Get ambient light color, optionally with the possibility of scaling.
	public Color GetAmbientLightColorScaled(float factor = 1f)
	{
		Color ambientColor = crtTDPreset.AmbientLightColor;
		// The requested factor is multiplied by the preset's ambient intensity. The result always
		// has alpha 1.
		factor *= crtTDPreset.AmbientLightIntensity;
		return new Color(ambientColor.r * factor, ambientColor.g * factor, ambientColor.b * factor);
	}

	// Update every frame (due to possibility of prefab editing needing updates from Update).
	private void Update()
	{
		UpdateWaterWaves();
	}
	#endregion

	#region Logic
	private void UpdateWaterWaves()
	{
		Vector4 wSpeed = WaterMaterial.GetVector("WaveSpeed");
		float wScale = WaterMaterial.GetFloat("_WaveScale");

		// The third and fourth layers scroll at 0.4 and 0.45 of the base scale to vary the wave
		// pattern.
		Vector4 wScales = new Vector4(wScale, wScale, wScale * 0.4f, wScale * 0.45f);
		double elapsed = (Time.timeSinceLevelLoad / 20.0);

		// IEEERemainder keeps each offset in [-0.5, 0.5], so the value stays small and precise as
		// time since level load grows. For a tiling texture, a whole-unit wrap is invisible.
		Vector4 moveOffset = new Vector4(
			(float)System.Math.IEEERemainder(wSpeed.x * wScales.x * elapsed, 1.0),
			(float)System.Math.IEEERemainder(wSpeed.y * wScales.y * elapsed, 1.0),
			(float)System.Math.IEEERemainder(wSpeed.z * wScales.z * elapsed, 1.0),
			(float)System.Math.IEEERemainder(wSpeed.w * wScales.w * elapsed, 1.0));

		WaterMaterial.SetVector("_WaveOffset", moveOffset);
		WaterMaterial.SetVector("_WaveScale4", wScales);
	}

	private void OnWorldRepositioned(Vector3 deltaVector)
	{
		// The delta is ignored. The shader receives the world container's accumulated origin
		// instead.
		WaterMaterial.SetVector("_ReposOffset", Useful.UseWorldContainer.Origin4);
	}

	public void OnMainCameraMoved(Camera camera)
	{
		// Follow the camera horizontally, keeping own Y.
		Vector3 camPos = camera.transform.position;
		Vector3 selfPos = transform.position;
		Vector3 newPos = new Vector3(camPos.x, selfPos.y, camPos.z);
		transform.position = newPos;

		// Position Y underwater always RELATIVE to camera (when is camera above water can pass below it).
		float waterY = Useful.UseWorldContainer.GetWaterY(camPos);
		float relativeHeight = camPos.y - waterY;
		// Underwater is hidden when the camera is more than 5 units above the water.
		if (relativeHeight > 5f)
		{
			// Recommended is to disable underwater when camera is very high above water.
			Underwater.gameObject.SetActive(false);
		}
		else
		{
			// Recommended is to enable underwater when camera is just above water or under water.
			Underwater.gameObject.SetActive(true);
			if (relativeHeight < -UnderwaterDepthMove)
			{
				// When deeper than 50, underwater sits at the camera's Y plus UnderwaterDepthMove.
				// For example, a camera 200 below the water puts it 150 below the water.
				waterY += relativeHeight + UnderwaterDepthMove;
			}
			Useful.ChangeTransformPos(Underwater, Useful.ElemName.Y, waterY);
		}
	}
	#endregion

	#region Dome and Water helpers
	// Assign relevant data.
	private void ConstructMeshes()
	{
		// Dome Positions and UVs:
		float domeR = MaxRadius;

		// Top vertex plus two rings of vertices.
		const int NumDomeVertices = NumDivisions * 2 + 1;
		Vector3[] domeVertices = new Vector3[NumDomeVertices]; // Positions.
		Vector2[] domeUVs = new Vector2[NumDomeVertices]; // UVs.
		// 36 sectors times 9 indices gives 324 indices.
		const int NumDomeIndices = NumDivisions * 9; // Three triangles per sector.
		int[] domeIndices = new int[NumDomeIndices]; // From 0.

		// Center vertex is 0 position.
		domeVertices[0] = Vector3.up * domeR;
		domeUVs[0] = new Vector2(.5f, .5f);

		// Water Vertices, Normals and Tangents
		const int NumWaterVertices = NumDivisions * 2 + 1;
		Vector3[] waterVertices = new Vector3[NumWaterVertices];
		Vector3[] waterNormals = new Vector3[NumWaterVertices];
		Vector4[] waterTangents = new Vector4[NumWaterVertices];
		const int NumWaterIndices = NumDivisions * 9; // Same as dome.
		int[] waterIndices = new int[NumWaterIndices];

		// Same as dome parameters.
		waterVertices[0] = Vector3.zero;
		waterNormals[0] = Vector3.up;
		waterTangents[0] = TangentWater;

		// Starting first mid ring and bottom ring.
		Vector3 midDir = dir45H;
		Vector3 topDir = dir45Up;
		for (int i = 0; i < NumDivisions; i++)
		{
			// First vertex is on the mid ring.
			int i_plus = i + 1;
			domeVertices[i_plus] = topDir * domeR;
			// Upper-ring UVs use half the radial UV length, and the lower ring uses the full
			// 0.495, which stays just inside the texture edge.
			domeUVs[i_plus] = new Vector2(.5f + midDir.x * DirUVLengthHalf, .5f - midDir.z * DirUVLengthHalf);

			// Water.
			waterVertices[i_plus] = midDir * WaterMinRadius;
			waterNormals[i_plus] = Vector3.up;
			waterTangents[i_plus] = TangentWater;

			i_plus += NumDivisions;

			// Second vertex is on the bottom ring.
			domeVertices[i_plus] = midDir * domeR + Vector3.down * DownOffset;
			domeUVs[i_plus] = new Vector2(.5f + midDir.x * DirUVLengthFull, .5f - midDir.z * DirUVLengthFull);

			// Water.
			waterVertices[i_plus] = midDir * domeR;
			waterNormals[i_plus] = Vector3.up;
			waterTangents[i_plus] = TangentWater;

			// Rotate to next dir.
			midDir = rotDivision * midDir;
			topDir = rotDivision * topDir;
		}

		// Assignment of indices (really awesome to have perfect topology, yay!).
		int crtIndex = 0;
		int newIndex = 0;
		// Sector indices (the last sector, which closes the rings, is done after the loop).
		for (int i = 1; i < NumDivisions; i++)
		{
			// The dome part (9 indices):
			domeIndices[crtIndex + 0] = 0;
			domeIndices[crtIndex + 1] = i + 1;
			domeIndices[crtIndex + 2] = i;

			domeIndices[crtIndex + 3] = i;
			domeIndices[crtIndex + 4] = i + 1;
			domeIndices[crtIndex + 5] = i + NumDivisions;

			domeIndices[crtIndex + 6] = i + 1;
			domeIndices[crtIndex + 7] = i + NumDivisions + 1;
			domeIndices[crtIndex + 8] = i + NumDivisions;

			// The water part (9 indices, opposite winding):
			waterIndices[newIndex + 0] = 0;
			waterIndices[newIndex + 1] = i;
			waterIndices[newIndex + 2] = i + 1;

			waterIndices[newIndex + 3] = i;
			waterIndices[newIndex + 4] = i + NumDivisions;
			waterIndices[newIndex + 5] = i + 1;

			waterIndices[newIndex + 6] = i + 1;
			waterIndices[newIndex + 7] = i + NumDivisions;
			waterIndices[newIndex + 8] = i + NumDivisions + 1;
			
			// Increase determined indices in each for now:
			crtIndex += 9; // 9 indices each time.
			newIndex += 9;
		}

		// The dome part of the closing sector (9 indices):
		domeIndices[crtIndex + 0] = 0;
		domeIndices[crtIndex + 1] = 1;
		domeIndices[crtIndex + 2] = NumDivisions;
		
		// 72 is the last lower-ring vertex (2 * NumDivisions), and 37 is the first (NumDivisions +
		// 1). Both would need updating if NumDivisions changes.
		domeIndices[crtIndex + 3] = 72;
		domeIndices[crtIndex + 4] = NumDivisions;
		domeIndices[crtIndex + 5] = 1;
		
		domeIndices[crtIndex + 6] = 1;
		domeIndices[crtIndex + 7] = 37;
		domeIndices[crtIndex + 8] = 72;
		
		// The water part of the closing sector (9 indices):
		waterIndices[newIndex + 0] = 0;
		waterIndices[newIndex + 1] = NumDivisions;
		waterIndices[newIndex + 2] = 1;
		
		waterIndices[newIndex + 3] = 72;
		waterIndices[newIndex + 4] = 1;
		waterIndices[newIndex + 5] = NumDivisions;
		
		waterIndices[newIndex + 6] = 1;
		waterIndices[newIndex + 7] = 72;
		waterIndices[newIndex + 8] = 37;

		// Water and Dome mesh update, parts:
		Mesh domeMesh = DomeMesh.sharedMesh;
		// Clear comes before assigning new arrays, so the old triangles never reference vertices
		// that no longer exist.
		domeMesh.Clear();
		domeMesh.vertices = domeVertices;
		domeMesh.uv = domeUVs;
		domeMesh.triangles = domeIndices;

		Mesh waterMesh = WaterMesh.sharedMesh;
		waterMesh.Clear();
		waterMesh.vertices = waterVertices;
		waterMesh.normals = waterNormals;
		// Every water vertex uses the same up normal and the same +X tangent with w = 1, which
		// makes the water a flat plane for normal mapping.
		waterMesh.tangents = waterTangents;
		waterMesh.triangles = waterIndices;
	}
	#endregion

	#region Internal serializable types
	[Serializable]
	public sealed class TimeOfDayPreset
	{
		// Properties:
		public string Description;

		/// <summary>
		/// Presets are found by UniqueId, not by list position. A duplicate id resolves to the
		/// first match in the list.
		/// </summary>
		public int UniqueId;

		public string DomeTexName;

		public float DomeAndWaterRotation;

		public Color FogColor;

		public Color AmbientLightColor;

		public Color AmbientEquatorLightColor;

		public Color AmbientGroundLightColor;

		public float AmbientLightIntensity;

		public float LightContainerAzimuth;

		public float MainLightElevation;

		public Color MainLightColor;

		public float MainLightIntensity;

		public float MainLightShadow;

		public bool MainLightPerPixel;

		public Color WaterHorizonColor;

		public float WaterReflectiveRadius;

		public Color WaterShadowColor;

		public float WaterShadowIntensity;

		#region Constructors
		// By default.
		public TimeOfDayPreset()
		{
		}

		// Minimum (required) for recognition.
		public TimeOfDayPreset(int uniqueId, string description)
		{
			UniqueId = uniqueId;
			Description = description;
		}
		#endregion
	}

	[Serializable]
	public sealed class WeatherPreset
	{
		// Properties:
		public string Description;

		public int UniqueId;

		public float FogDensity;
		
		public float Rain;

		public float Snow;

		public float Lightning;
		
		/// <summary>
		/// The direction gives the wind's facing, and the magnitude becomes Wind's X scale.
		/// </summary>
		public Vector3 WindForce;

		#region Constructors
		// By default.
		public WeatherPreset()
		{
		}
		
		// Minimum (required) for recognition.
		public WeatherPreset(int uniqueId, string description)
		{
			UniqueId = uniqueId;
			Description = description;
		}
		#endregion
	}
	#endregion

	#region Public helper types
	// Time of day description.
	public enum TimeOfDayDescr
	{
		Sunrise,
		Morning,
		Noon,
		Day,
		Evening,
		Sunset,
		Night
	}
	
	// Visibility description.
	// Fog density ranges.
	public enum VisibilityDescr
	{
		// [0.003, +inf).
		Low,
		// [0.0004, 0.003).
		Limited,
		// [0.0001, 0.0004).
		Moderate,
		// [0.0000, 0.0001).
		Optimal
	}
	
	// Weather description (for placing mission occurring weather presets).
	[Flags]
	public enum WeatherDescr
	{
		// No rain, no snow, no lightning, low wind, little to no fog if any.
		Clear = 0x00,

		// Presence of rain.
		Rain = 0x01,

		// Presence of snow.
		Snow = 0x02,

		// Windy weather.
		Wind = 0x04,

		// Lightning.
		Lightning = 0x08,

		// Light intensity.
		Light = 0x10,

		// Heavy intensity.
		Heavy = 0x20,

		// Mild intensity.
		Mild = 0x40,

		// Strong intensity.
		Strong = 0x80
	}
	#endregion
}
