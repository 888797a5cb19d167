using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The static hub of the game: constants (layers, gravity), the settings that the menus change,
/// the Use* singletons that each manager sets in its Awake, and small helpers (vectors,
/// transforms, units, parsing, sounds, tilt controls).
/// </summary>
public static class Useful
{
#region Nested types

	/// <summary>
	/// One receiver of an event: the message FunctionName sent to ReceiverObject. Name tells the
	/// slots of an inspector array apart (see FindAndSetReceiver).
	/// </summary>
	[Serializable]
	public class EventReceivers
	{
		public string Name = string.Empty;
		public GameObject ReceiverObject;
		public string FunctionName = string.Empty;

		public EventReceivers()
		{
		}

		public EventReceivers(GameObject receiverObject, string functionName)
		{
			ReceiverObject = receiverObject;
			FunctionName = functionName;
		}

		public EventReceivers(string name, GameObject receiverObject, string functionName)
		{
			Name = name;
			ReceiverObject = receiverObject;
			FunctionName = functionName;
		}

		/// <summary>
		/// Sends FunctionName to the receiver, with value as its argument (no argument when value
		/// is null). Nothing happens without a receiver or a function name. sender is the object
		/// the event comes from.
		/// </summary>
		public void SendMessage(object value, GameObject sender)
		{
			if (ReceiverObject == null || string.IsNullOrEmpty(FunctionName))
			{
				return;
			}
			if (value == null)
			{
				ReceiverObject.SendMessage(FunctionName, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				ReceiverObject.SendMessage(FunctionName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Which elements of a vector (position, euler angles, scale) a Change* helper sets; the values
	/// are given in the order of the name (XZ: x then z).
	/// </summary>
	public enum ElemName
	{
		X,
		Y,
		Z,
		XY,
		XZ
	}

	public enum ColorElemName
	{
		A
	}

	/// <summary>
	/// Units shown to the player. None (outside 0..2) stands for "the current standard" where a
	/// standard is asked for.
	/// </summary>
	public enum UnitsStandard
	{
		Metric = 0,
		Aviation = 1,
		Imperial = 2,
		None = 3
	}

	/// <summary>
	/// Touch control methods, as flags. As an input: Tilt (the device's tilt) or a joystick
	/// (Joystick: a plain lever, Circular: a circular one). As an output: a lever value (Joystick),
	/// an absolute angle (Circular), an averaged elevation angle (Elevation).
	/// </summary>
	[Flags]
	public enum MobileControlMethod
	{
		Joystick = 0,
		Tilt = 1,
		Circular = 2,
		TiltAndCircular = Tilt | Circular,
		Elevation = 4
	}

	public class Averager
	{
		double sum;
		int count;

		public float CrtAverage
		{
			get { return (count > 0) ? (float) (sum / count) : 0f; }
		}

		public void AddDataPoint(float value)
		{
			sum += value;
			count++;
		}
	}

#endregion

#region Constants

	public const float RadToDeg = Mathf.Rad2Deg;
	public const float DegToRad = Mathf.Deg2Rad;
	public const float KmhToMs = 0.2777778f;

	/// <summary>Gravity acceleration (m/s²), positive.</summary>
	public const float Gravity = 9.81f;

	// Layers: the names and numbers must match the project's layer table.
	public const string DefaultLayerName = "Default";
	public const string WaterLayerName = "Water";
	public const string TerrainsLayerName = "Terrains";
	public const string StructuresLayerName = "Structures";
	public const string RunwayLayerName = "Runway";
	public const string AircraftLayerName = "Aircraft";
	public const string WrecksLayerName = "Wrecks";
	public const string VehiclesLayerName = "Vehicles";
	public const string PersonsLayerName = "Persons";
	public const string ProxyCollidersLayerName = "ProxyColliders";

	public const int DefaultLayer = 0;
	public const int WaterLayer = 4;
	public const int TerrainsLayer = 8;
	public const int StructuresLayer = 9;
	public const int RunwayLayer = 10;
	public const int AircraftLayer = 11;
	public const int WrecksLayer = 12;
	public const int VehiclesLayer = 13;
	public const int PersonsLayer = 14;
	public const int ProxyCollidersLayer = 15;

	/// <summary>The environment the AI pilot must not fly into: ground, water, structures, runways.</summary>
	public const int MaskEnviro = (1 << DefaultLayer) | (1 << WaterLayer) | (1 << TerrainsLayer)
		| (1 << StructuresLayer) | (1 << RunwayLayer);

	/// <summary>Separators of the values in the game's parameter strings.</summary>
	public static readonly char[] SeparatorChars = { ' ', ',', ';', '\t' };

	/// <summary>A shared builder for short-lived strings (clear it before use).</summary>
	public static readonly StringBuilder StrBuilder = new StringBuilder(256);

#endregion

#region Singletons (each manager sets its own in Awake)

	public static UIManager UseUIManager;
	public static Mission UseCrtMission;
	public static PanelGame UseGamePanel;
	public static MenuFreeFlight UseFreeFlightMenu;
	public static FollowCams UseFollowCams;
	public static WorldContainer UseWorldContainer;
	public static PathsManager UsePathsManager;
	public static TimeWeatherManager UseTimeWeatherMng;
	public static DamagedPartsManager UseDamagedPartsMng;
	public static HeightGrid UseHeightGrid;
	public static CommonMatManager UseMatManager;
	public static SFXManager UseSFXManager;
	public static AmmoTargetsManager UseAmmoTargetsMng;
	/// <summary>Parent of the objects a mission spawns, destroyed with the mission.</summary>
	public static Transform UseTempMissionTransform;

	/// <summary>World y of altitude 0 (world y = UseOriginY + altitude).</summary>
	public static float UseOriginY;

	public static Controllable UseCrtControllable
	{
		get { return (UseCrtMission != null) ? UseCrtMission.CrtControllable : null; }
	}

#endregion

#region Settings

	public static bool IsDesktopApp = true;
	public static bool UseTouchControls = !IsDesktopApp;

	public static UnitsStandard UnitsMeasureStandard = UnitsStandard.Metric;

	/// <summary>Seconds ahead of a collision at which it is warned about.</summary>
	public static float CollisionWarnTime = 3.5f;

	public static bool TerrainBump = true;
	public static bool BlobSahdows = true;

	public static bool PitchInvert = false;

	// Sensitivities: 0 is neutral, an input is scaled by (1 + sensitivity).
	public static float RollSensitivity = 0f;
	public static float PitchSensitivity = 0f;
	public static float MoveSensitivity = 0f;
	public static float RotateSensitivity = 0f;

	public static MobileControlMethod RollInputType = MobileControlMethod.Tilt;
	public static MobileControlMethod PitchInputType = MobileControlMethod.Joystick;
	public static MobileControlMethod RollOutputType = MobileControlMethod.Circular;
	public static MobileControlMethod PitchOutputType = MobileControlMethod.Elevation;
	public static MobileControlMethod SteerInputType = MobileControlMethod.Tilt;

	/// <summary>Tilt (degrees) that gives a full roll or pitch input.</summary>
	public static float TiltRollMaxAngle = 30f;
	public static float TiltPitchMaxAngle = 25f;
	/// <summary>Angle (degrees) asked for by a full input with an angle output.</summary>
	public static float RollOutputMaxAngle = 60f;
	public static float PitchOutputMaxAngle = 30f;

	/// <summary>Turn of the on-screen steering wheel at full steer (degrees).</summary>
	public static float SteeringWheelMaxAngle = 120f;
	public static float SteeringWheelMaxAngleTilt = 45f;

#endregion

#region Time

	/// <summary>Frequency of the warning lights' flicker (flashes per second).</summary>
	public static float FlickerFrequency = 2f;

	/// <summary>Time since the last frame, unaffected by the time scale (runs while paused).</summary>
	public static float RealDT
	{
		get { return Time.unscaledDeltaTime; }
	}

	/// <summary>On for the first half of each flicker period.</summary>
	public static bool FlickerOn
	{
		get { return Mathf.Repeat(Time.unscaledTime * FlickerFrequency, 1f) < 0.5f; }
	}

	/// <summary>Goes smoothly from 1 to 0 and back once per flicker period.</summary>
	public static float FlickerAnim
	{
		get { return 0.5f + 0.5f * Mathf.Cos(Time.unscaledTime * FlickerFrequency * 2f * Mathf.PI); }
	}

#endregion

#region Vectors and angles

	/// <summary>
	/// The vector flattened on the horizontal plane, normalised when asked (zero stays zero).
	/// </summary>
	public static Vector3 GetPlanarVector(Vector3 v, bool normalize = true)
	{
		v.y = 0f;
		if (normalize)
		{
			float mag = v.magnitude;
			v = (mag > 1e-6f) ? v / mag : Vector3.zero;
		}
		return v;
	}

	/// <summary>
	/// The vector turned around the vertical by deg degrees, clockwise seen from above (+90 turns
	/// forward into right).
	/// </summary>
	public static Vector3 RotateVectorInPlane(Vector3 v, float deg)
	{
		return Quaternion.AngleAxis(deg, Vector3.up) * v;
	}

	/// <summary>
	/// The vector turned exactly 90 degrees to the right (sign &gt; 0) or left (sign &lt; 0) around the
	/// vertical; unchanged when sign is 0. Not normalised.
	/// </summary>
	public static Vector3 RotateVectorInPlane90(Vector3 v, float sign = 1f)
	{
		if (sign > 0f)
		{
			return new Vector3(v.z, v.y, -v.x);
		}
		if (sign < 0f)
		{
			return new Vector3(-v.z, v.y, v.x);
		}
		return v;
	}

	/// <summary>
	/// A 2D vector turned clockwise, compass-style: up turned by h gives (sin h, cos h).
	/// </summary>
	public static Vector2 RotateVector2D(Vector2 v, float deg)
	{
		float rad = deg * DegToRad;
		float sin = Mathf.Sin(rad);
		float cos = Mathf.Cos(rad);
		return new Vector2(v.x * cos + v.y * sin, -v.x * sin + v.y * cos);
	}

	/// <summary>
	/// Compass heading of the vector's horizontal part, 0..360 degrees (0 along +z, 90 along +x).
	/// </summary>
	public static float GetVectorHeading(Vector3 v)
	{
		return ClampAngle(Mathf.Atan2(v.x, v.z) * RadToDeg);
	}

	/// <summary>
	/// The vertical part of Cross(a, b): positive when b is to the right of a. With a of unit
	/// length, it is b's signed distance from a's line (right positive).
	/// </summary>
	public static float CrossInPlane(Vector3 a, Vector3 b)
	{
		return a.z * b.x - a.x * b.z;
	}

	/// <summary>
	/// The angle wrapped into [min, min + 360).
	/// </summary>
	public static float ClampAngle(float angle, float min = 0f)
	{
		float wrapped = angle - 360f * Mathf.Floor((angle - min) / 360f);
		// Rounding may land exactly on the upper bound.
		return (wrapped >= min + 360f) ? min : wrapped;
	}

	/// <summary>
	/// The angle wrapped into [-180, 180).
	/// </summary>
	public static float ClampAngle180(float angle)
	{
		return ClampAngle(angle, -180f);
	}

	/// <summary>
	/// Traverse of the camera in its parent's frame: the heading of its forward, in degrees
	/// (-180..180, positive to the right).
	/// </summary>
	public static float GetTraverseAngle(Transform cam, Transform parent)
	{
		Vector3 fwd = (parent != null) ? parent.InverseTransformDirection(cam.forward) : cam.forward;
		return Mathf.Atan2(fwd.x, fwd.z) * RadToDeg;
	}

	/// <summary>
	/// Elevation of the camera in its parent's frame: the angle of its forward above the parent's
	/// horizontal plane, in degrees (positive up).
	/// </summary>
	public static float GetElevationAngle(Transform cam, Transform parent)
	{
		Vector3 fwd = (parent != null) ? parent.InverseTransformDirection(cam.forward) : cam.forward;
		fwd.Normalize();
		return Mathf.Asin(Mathf.Clamp(fwd.y, -1f, 1f)) * RadToDeg;
	}

	public static int Sign(int value)
	{
		return (value > 0) ? 1 : (value < 0) ? -1 : 0;
	}

	/// <summary>
	/// Output of a graph of points (x ascending) at x: linear between the points, the first or
	/// last y outside them, 0 for an empty graph.
	/// </summary>
	public static float GetOutputFromGraph(float x, Vector2[] graph)
	{
		if (graph == null || graph.Length == 0)
		{
			return 0f;
		}
		if (x <= graph[0].x)
		{
			return graph[0].y;
		}
		for (int i = 1; i < graph.Length; i++)
		{
			Vector2 p1 = graph[i];
			if (x <= p1.x)
			{
				Vector2 p0 = graph[i - 1];
				float t = (p1.x > p0.x) ? (x - p0.x) / (p1.x - p0.x) : 1f;
				return Mathf.Lerp(p0.y, p1.y, t);
			}
		}
		return graph[graph.Length - 1].y;
	}

	/// <summary>
	/// Solves a1·x + b1·y = c1, a2·x + b2·y = c2; (0, 0) when the system has no single solution.
	/// </summary>
	public static Vector2 SolveTwoEquationsTwoUnknowns(float a1, float b1, float c1, float a2, float b2, float c2)
	{
		double det = (double) a1 * b2 - (double) a2 * b1;
		if (Math.Abs(det) < 1e-12)
		{
			return Vector2.zero;
		}
		double x = ((double) c1 * b2 - (double) c2 * b1) / det;
		double y = ((double) a1 * c2 - (double) a2 * c1) / det;
		return new Vector2((float) x, (float) y);
	}

#endregion

#region Vector, colour and transform elements

	static float ElemValue(float[] values, int idx)
	{
		return values[Math.Min(idx, values.Length - 1)];
	}

	/// <summary>
	/// The vector with the named elements set to the values (in the order of the name; a missing
	/// value repeats the last one given).
	/// </summary>
	public static Vector3 ChangeVector3(Vector3 v, ElemName elem, params float[] values)
	{
		if (values == null || values.Length == 0)
		{
			return v;
		}
		switch (elem)
		{
		case ElemName.X:
			v.x = values[0];
			break;
		case ElemName.Y:
			v.y = values[0];
			break;
		case ElemName.Z:
			v.z = values[0];
			break;
		case ElemName.XY:
			v.x = values[0];
			v.y = ElemValue(values, 1);
			break;
		case ElemName.XZ:
			v.x = values[0];
			v.z = ElemValue(values, 1);
			break;
		}
		return v;
	}

	/// <summary>
	/// The 2D vector with the named elements set (elements other than x and y are ignored).
	/// </summary>
	public static Vector2 ChangeVector2(Vector2 v, ElemName elem, params float[] values)
	{
		Vector3 v3 = ChangeVector3(new Vector3(v.x, v.y, 0f), elem, values);
		return new Vector2(v3.x, v3.y);
	}

	public static Color ChangeColorElements(Color c, ColorElemName elem, params float[] values)
	{
		if (values == null || values.Length == 0)
		{
			return c;
		}
		switch (elem)
		{
		case ColorElemName.A:
			c.a = values[0];
			break;
		}
		return c;
	}

	public static void ChangeTransformLocalPos(Transform t, ElemName elem, params float[] values)
	{
		t.localPosition = ChangeVector3(t.localPosition, elem, values);
	}

	public static void ChangeTransformPos(Transform t, ElemName elem, params float[] values)
	{
		t.position = ChangeVector3(t.position, elem, values);
	}

	public static void ChangeTransformLocalEulers(Transform t, ElemName elem, params float[] values)
	{
		t.localEulerAngles = ChangeVector3(t.localEulerAngles, elem, values);
	}

	public static void ChangeTransformEulers(Transform t, ElemName elem, params float[] values)
	{
		t.eulerAngles = ChangeVector3(t.eulerAngles, elem, values);
	}

	public static void ChangeTransformLocalScale(Transform t, ElemName elem, params float[] values)
	{
		t.localScale = ChangeVector3(t.localScale, elem, values);
	}

#endregion

#region Units

	const float MsToKmh = 3.6f;
	const float MsToKnots = 1.943844f;
	const float MsToMph = 2.236936f;
	const float MToFeet = 3.280840f;
	const float MToKm = 0.001f;
	const float MToNauticalMiles = 1f / 1852f;
	const float MToMiles = 1f / 1609.344f;

	static UnitsStandard ResolveUnits(UnitsStandard units)
	{
		if (units < UnitsStandard.Metric || units > UnitsStandard.Imperial)
		{
			units = UnitsMeasureStandard;
		}
		return (units < UnitsStandard.Metric || units > UnitsStandard.Imperial) ? UnitsStandard.Metric : units;
	}

	/// <summary>
	/// Factor from m/s to the speed unit: km/h (metric), knots (aviation), mph (imperial).
	/// </summary>
	public static float GetSpeedConversion(UnitsStandard units = UnitsStandard.None)
	{
		switch (ResolveUnits(units))
		{
		case UnitsStandard.Aviation:
			return MsToKnots;
		case UnitsStandard.Imperial:
			return MsToMph;
		default:
			return MsToKmh;
		}
	}

	/// <summary>
	/// Factor from metres to the altitude unit: metres (metric), feet (aviation, imperial).
	/// </summary>
	public static float GetAltitudeConversion(UnitsStandard units = UnitsStandard.None)
	{
		return (ResolveUnits(units) == UnitsStandard.Metric) ? 1f : MToFeet;
	}

	/// <summary>
	/// Factor from metres to the long distance unit: km, nautical miles, miles.
	/// </summary>
	static float GetFarDistanceConversion(UnitsStandard units = UnitsStandard.None)
	{
		switch (ResolveUnits(units))
		{
		case UnitsStandard.Aviation:
			return MToNauticalMiles;
		case UnitsStandard.Imperial:
			return MToMiles;
		default:
			return MToKm;
		}
	}

	public static string GetSpeedUnitString(UnitsStandard units = UnitsStandard.None)
	{
		switch (ResolveUnits(units))
		{
		case UnitsStandard.Aviation:
			return "kt";
		case UnitsStandard.Imperial:
			return "mph";
		default:
			return "km/h";
		}
	}

	public static string GetAltitudeUnitString(UnitsStandard units = UnitsStandard.None)
	{
		return (ResolveUnits(units) == UnitsStandard.Metric) ? "m" : "ft";
	}

	/// <summary>
	/// Unit of short distances (m, ft) or of long ones (km, nm, mi).
	/// </summary>
	public static string GetDistanceUnitString(bool shortDist, UnitsStandard units = UnitsStandard.None)
	{
		UnitsStandard u = ResolveUnits(units);
		if (shortDist)
		{
			return (u == UnitsStandard.Metric) ? "m" : "ft";
		}
		switch (u)
		{
		case UnitsStandard.Aviation:
			return "nm";
		case UnitsStandard.Imperial:
			return "mi";
		default:
			return "km";
		}
	}

	static readonly Regex speedToken = new Regex(@"\{S:\s*([-+0-9.]+)\s*\}");
	static readonly Regex farDistToken = new Regex(@"\{D:\s*([-+0-9.]+)\s*\}");

	/// <summary>
	/// The text with its speeds and long distances shown in the current units: "{S:650}" (a speed
	/// in km/h) becomes e.g. "351 kt", "{D:3000}" (a distance in km) becomes e.g. "1620 nm".
	/// </summary>
	public static string ReplaceSpeedAndFarDist(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		text = speedToken.Replace(text, m => {
			float kmh = TryParseFloat(m.Groups[1].Value);
			float val = kmh / MsToKmh * GetSpeedConversion();
			return Mathf.RoundToInt(val).ToString(CultureInfo.InvariantCulture) + " " + GetSpeedUnitString();
		});
		text = farDistToken.Replace(text, m => {
			float km = TryParseFloat(m.Groups[1].Value);
			float val = km / MToKm * GetFarDistanceConversion();
			return Mathf.RoundToInt(val).ToString(CultureInfo.InvariantCulture) + " " + GetDistanceUnitString(false);
		});
		return text;
	}

	static readonly string[] headingNames = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

	/// <summary>
	/// Compass point of a heading in degrees: N, NE, E, SE, S, SW, W or NW.
	/// </summary>
	public static string HeadingString(float heading)
	{
		int idx = (int) ((ClampAngle(heading) + 22.5f) / 45f) % 8;
		return headingNames[idx];
	}

#endregion

#region Parsing

	public static int TryParseInt(string s, int defaultVal = 0)
	{
		int val;
		if (s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
		{
			return val;
		}
		return defaultVal;
	}

	/// <summary>
	/// The number in the string ('.' as the decimal point, ',' also accepted), or defaultVal when
	/// it holds none.
	/// </summary>
	public static float TryParseFloat(string s, float defaultVal = 0f)
	{
		if (s == null)
		{
			return defaultVal;
		}
		s = s.Trim();
		float val;
		if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
		{
			return val;
		}
		if (s.IndexOf(',') >= 0 && s.IndexOf('.') < 0
		    && float.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
		{
			return val;
		}
		return defaultVal;
	}

#endregion

#region Events and UI

	/// <summary>
	/// Points the receiver slot named slotName at func on receiver; false when there is no such
	/// slot.
	/// </summary>
	public static bool FindAndSetReceiver(EventReceivers[] receivers, string slotName, GameObject receiver, string func)
	{
		if (receivers == null)
		{
			return false;
		}
		foreach (EventReceivers er in receivers)
		{
			if (er != null && er.Name == slotName)
			{
				er.ReceiverObject = receiver;
				er.FunctionName = func;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows a warning on the game panel's warnings display (nothing without one).
	/// </summary>
	public static void UseWarningMessage(WarningsDisplay.WarnType warnType)
	{
		if (UseGamePanel != null && UseGamePanel.WarnDisplay != null)
		{
			UseGamePanel.WarnDisplay.OnDisplayWarning(warnType);
		}
	}

	/// <summary>
	/// Turn of the on-screen steering wheel at full steer: smaller when steering by tilt, so that
	/// the wheel follows the device.
	/// </summary>
	public static float GetMaxSteeringWheelAngle()
	{
		bool tilt = UseTouchControls && (SteerInputType & MobileControlMethod.Tilt) != 0;
		return tilt ? SteeringWheelMaxAngleTilt : SteeringWheelMaxAngle;
	}

#endregion

#region Sounds

	/// <summary>Path of the button click clip under Resources (used when ClickButtonClip is unset).</summary>
	public static string ClickButtonClipPath = "Sounds/ClickButton";
	public static AudioClip ClickButtonClip;
	public static float ClickButtonVolume = 1f;

	static float soundMasterVolume = 1f;
	// Each source's own volume, before the master volume.
	static readonly Dictionary<AudioSource, float> soundSourcesVolume = new Dictionary<AudioSource, float>();
	static readonly List<AudioSource> tmpSoundSources = new List<AudioSource>();
	static bool clickClipLookedUp;
	static AudioSource clickSource;

	public static float SoundMasterVolume
	{
		get { return soundMasterVolume; }
	}

	/// <summary>
	/// Sets the master volume (0..1) and applies it to every sound source.
	/// </summary>
	public static void ChangeSoundMasterVolume(float volume)
	{
		soundMasterVolume = Mathf.Clamp01(volume);
		RemoveDestroyedSoundSources();
		foreach (KeyValuePair<AudioSource, float> item in soundSourcesVolume)
		{
			item.Key.volume = item.Value * soundMasterVolume;
		}
	}

	static void RemoveDestroyedSoundSources()
	{
		tmpSoundSources.Clear();
		foreach (AudioSource src in soundSourcesVolume.Keys)
		{
			if (src == null)
			{
				tmpSoundSources.Add(src);
			}
		}
		foreach (AudioSource src in tmpSoundSources)
		{
			soundSourcesVolume.Remove(src);
		}
		tmpSoundSources.Clear();
	}

	/// <summary>
	/// Adds a sound source for clip to go. Its own volume is vol (the master volume applies on
	/// top). A dopplerLevel below 0 keeps the default; pitchRandom varies the pitch by up to that
	/// much either way. With minDist and maxDist (0 &lt; minDist &lt; maxDist) the sound is 3D and fades
	/// linearly between them, else it is 2D. playNow starts it at once.
	/// </summary>
	public static AudioSource AddSoundEffect(GameObject go, AudioClip clip, bool loop, float vol,
	                                         float pitch = 1f, bool playNow = false, float dopplerLevel = -99f,
	                                         float pitchRandom = 0f, float minDist = -1f, float maxDist = -1f)
	{
		AudioSource src = go.AddComponent<AudioSource>();
		src.playOnAwake = false;
		src.clip = clip;
		src.loop = loop;
		src.pitch = (pitchRandom > 0f) ? pitch + UnityEngine.Random.Range(-pitchRandom, pitchRandom) : pitch;
		if (dopplerLevel >= 0f)
		{
			src.dopplerLevel = dopplerLevel;
		}
		if (minDist > 0f && maxDist > minDist)
		{
			src.spatialBlend = 1f;
			src.minDistance = minDist;
			src.maxDistance = maxDist;
			src.rolloffMode = AudioRolloffMode.Linear;
		}
		else
		{
			src.spatialBlend = 0f;
		}
		soundSourcesVolume[src] = vol;
		src.volume = vol * soundMasterVolume;
		if (playNow)
		{
			src.Play();
		}
		return src;
	}

	/// <summary>
	/// Plays clip once from a new object placed at localPos under parent (in the world without a
	/// parent), destroyed when the clip ends. Same parameters as AddSoundEffect.
	/// </summary>
	public static AudioSource PlayOneSoundEffect(AudioClip clip, GameObject parent, Vector3 localPos,
	                                             float vol = 1f, float pitch = 1f, float dopplerLevel = -99f,
	                                             float pitchRandom = 0f, float minDist = -1f, float maxDist = -1f)
	{
		if (clip == null)
		{
			return null;
		}
		GameObject go = new GameObject("SFX_" + clip.name);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
			go.transform.localPosition = localPos;
		}
		else
		{
			go.transform.position = localPos;
		}
		AudioSource src = AddSoundEffect(go, clip, false, vol, pitch, true, dopplerLevel, pitchRandom, minDist, maxDist);
		float duration = clip.length / Mathf.Max(0.01f, Mathf.Abs(src.pitch));
		UnityEngine.Object.Destroy(go, duration + 0.1f);
		return src;
	}

	/// <summary>
	/// Stops and removes a sound source; without one, the source playing clip is removed.
	/// </summary>
	public static void RemoveSoundSource(AudioSource src, AudioClip clip = null)
	{
		if (src == null && clip != null)
		{
			src = FindSoundSourceByClip(clip);
		}
		if (src == null)
		{
			return;
		}
		soundSourcesVolume.Remove(src);
		src.Stop();
		UnityEngine.Object.Destroy(src);
	}

	public static AudioSource FindSoundSourceByClip(AudioClip clip)
	{
		if (clip == null)
		{
			return null;
		}
		foreach (AudioSource src in soundSourcesVolume.Keys)
		{
			if (src != null && src.clip == clip)
			{
				return src;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets a source's own volume (the master volume applies on top).
	/// </summary>
	public static void ChangeSoundSourceVolumeSelf(AudioSource src, float vol)
	{
		if (src == null)
		{
			return;
		}
		soundSourcesVolume[src] = vol;
		src.volume = vol * soundMasterVolume;
	}

	/// <summary>
	/// A source's own volume (before the master volume).
	/// </summary>
	public static float GetSoundSourceVolumeSelf(AudioSource src)
	{
		if (src == null)
		{
			return 0f;
		}
		float vol;
		if (soundSourcesVolume.TryGetValue(src, out vol))
		{
			return vol;
		}
		return (soundMasterVolume > 0f) ? src.volume / soundMasterVolume : src.volume;
	}

	/// <summary>
	/// One frame of a fade out: the source's own volume moves towards 0 by fraction (the part lost
	/// per 1/60 s); the source stops once it is almost silent.
	/// </summary>
	public static void FadeOutSoundSourceVolumeSelf(AudioSource src, float fraction)
	{
		if (src == null)
		{
			return;
		}
		float keep = Mathf.Pow(1f - Mathf.Clamp01(fraction), Time.deltaTime * 60f);
		float vol = GetSoundSourceVolumeSelf(src) * keep;
		if (vol < 0.01f)
		{
			vol = 0f;
			src.Stop();
		}
		ChangeSoundSourceVolumeSelf(src, vol);
	}

	/// <summary>
	/// Plays the button click: ClickButtonClip, else the clip at ClickButtonClipPath under
	/// Resources; nothing when there is none.
	/// </summary>
	public static void PlayClickButtonSound()
	{
		if (ClickButtonClip == null && !clickClipLookedUp)
		{
			clickClipLookedUp = true;
			ClickButtonClip = Resources.Load<AudioClip>(ClickButtonClipPath);
		}
		if (ClickButtonClip == null)
		{
			return;
		}
		if (clickSource == null)
		{
			GameObject go = new GameObject("UsefulClickSound");
			UnityEngine.Object.DontDestroyOnLoad(go);
			clickSource = AddSoundEffect(go, ClickButtonClip, false, ClickButtonVolume);
		}
		clickSource.clip = ClickButtonClip;
		ChangeSoundSourceVolumeSelf(clickSource, ClickButtonVolume);
		clickSource.Play();
	}

#endregion

#region Tilt and touch controls

	const string TiltNeutralKey = "TiltNeutral";

	static bool tiltLoaded;
	static bool tiltBasisSet;
	static Vector3 tiltNeutral;
	static bool elevationReset = true;
	static float elevationAverage;

	/// <summary>
	/// True when the device's tilt can be read (it has an accelerometer).
	/// </summary>
	public static bool IsTiltCalibrated
	{
		get { return Input.acceleration.sqrMagnitude > 0.01f; }
	}

	static void LoadTiltCalibration()
	{
		if (tiltLoaded)
		{
			return;
		}
		tiltLoaded = true;
		if (PlayerPrefs.HasKey(TiltNeutralKey + "Y"))
		{
			Vector3 n = new Vector3(PlayerPrefs.GetFloat(TiltNeutralKey + "X", 0f),
			                        PlayerPrefs.GetFloat(TiltNeutralKey + "Y", 0f),
			                        PlayerPrefs.GetFloat(TiltNeutralKey + "Z", 0f));
			if (n.sqrMagnitude > 0.01f)
			{
				tiltNeutral = n.normalized;
				tiltBasisSet = true;
			}
		}
	}

	/// <summary>
	/// Takes the device's present attitude as the neutral one (no roll, no pitch) and stores it.
	/// Nothing happens without an accelerometer.
	/// </summary>
	public static void CalibrateTiltControl()
	{
		tiltLoaded = true;
		Vector3 acc = Input.acceleration;
		if (acc.sqrMagnitude <= 0.01f)
		{
			return;
		}
		tiltNeutral = acc.normalized;
		tiltBasisSet = true;
		PlayerPrefs.SetFloat(TiltNeutralKey + "X", tiltNeutral.x);
		PlayerPrefs.SetFloat(TiltNeutralKey + "Y", tiltNeutral.y);
		PlayerPrefs.SetFloat(TiltNeutralKey + "Z", tiltNeutral.z);
	}

	// Angle of the screen from flat (degrees, 0 flat face up, -90 upright), from the gravity
	// direction in device space.
	static float TiltPitchAngle(Vector3 acc)
	{
		return -Mathf.Atan2(-acc.y, -acc.z) * RadToDeg;
	}

	static float TiltRollAngle(Vector3 acc)
	{
		return Mathf.Asin(Mathf.Clamp(acc.x, -1f, 1f)) * RadToDeg;
	}

	/// <summary>
	/// After a calibration (isBasisSet set to true): the tilt from the neutral attitude in
	/// degrees, pitch in x and roll in z. Without one (isBasisSet set to false): the raw
	/// acceleration, to be read as the direction of gravity in device space.
	/// </summary>
	public static Vector3 GetCalibratedTilt(ref bool isBasisSet)
	{
		LoadTiltCalibration();
		Vector3 acc = Input.acceleration;
		if (!tiltBasisSet || acc.sqrMagnitude <= 0.01f)
		{
			isBasisSet = false;
			return acc;
		}
		isBasisSet = true;
		acc.Normalize();
		float pitch = ClampAngle180(TiltPitchAngle(acc) - TiltPitchAngle(tiltNeutral));
		float roll = TiltRollAngle(acc) - TiltRollAngle(tiltNeutral);
		return new Vector3(pitch, 0f, roll);
	}

	/// <summary>
	/// Roll demand from a touch input: a tilt in degrees (tilt input) or a joystick value (-1..1),
	/// scaled by the sensitivity; an angle in degrees for a Circular output, else a lever value
	/// (-1..1).
	/// </summary>
	public static float GetRollOutput(float input)
	{
		float n = (RollInputType == MobileControlMethod.Tilt) ? input / TiltRollMaxAngle : input;
		n = Mathf.Clamp(n * (1f + RollSensitivity), -1f, 1f);
		return (RollOutputType == MobileControlMethod.Circular) ? n * RollOutputMaxAngle : n;
	}

	/// <summary>
	/// Pitch demand from a touch input, as GetRollOutput (PitchInvert flips it); an angle in
	/// degrees for a Circular or Elevation output, else a lever value.
	/// </summary>
	public static float GetPitchOutput(float input)
	{
		float n = (PitchInputType == MobileControlMethod.Tilt) ? input / TiltPitchMaxAngle : input;
		n = Mathf.Clamp(n * (1f + PitchSensitivity), -1f, 1f);
		if (PitchInvert)
		{
			n = -n;
		}
		bool angle = PitchOutputType == MobileControlMethod.Circular || PitchOutputType == MobileControlMethod.Elevation;
		return angle ? n * PitchOutputMaxAngle : n;
	}

	/// <summary>
	/// The running elevation demand: moves towards value by lerp each call, starting at value
	/// after a reset.
	/// </summary>
	public static float GetAverageElevationInput(float value, float lerp)
	{
		if (elevationReset)
		{
			elevationReset = false;
			elevationAverage = value;
		}
		else
		{
			elevationAverage = Mathf.Lerp(elevationAverage, value, lerp);
		}
		return elevationAverage;
	}

	public static void ResetAverageElevationInput()
	{
		elevationReset = true;
	}

#endregion
}
