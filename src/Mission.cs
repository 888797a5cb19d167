using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A mission: the objects it spawns from Resources prefabs (aircraft, vehicles, persons,
/// checkpoints, mission modules), the controllables among them and the progress of its
/// checkpoints. The MissionsManager starts and ends it.
/// </summary>
public class Mission : MonoBehaviour
{
	public enum TypeGameplay
	{
		Menu,
		Viewer,
		FreeFlight,
		Standard
	}

	public enum MsTypeParam
	{
		None,
		// Data for the object's ModMission, read in PrepareBeforeMission.
		ModMissionData,
		// The aircraft starts in flight at this speed [km/h].
		InFlightSpeed,
		// The object starts as cargo in another object's bay: "bayObjectId longitude [latitude]".
		InCargoBayOf,
		// A free flight menu parameter kept for the object: "FFParamType value".
		FreeFlightItem
	}

	[Serializable]
	public class MsParam
	{
		public MsTypeParam PType;
		[TextArea(1, 6)]
		public string Value = string.Empty;

		public MsParam()
		{
		}

		public MsParam(MsTypeParam type, string value)
		{
			PType = type;
			Value = value ?? string.Empty;
		}

		/// <summary>
		/// The value's lines, trimmed, without the empty ones.
		/// </summary>
		public List<string> SplitMultilineValues()
		{
			List<string> lines = new List<string>();
			if (string.IsNullOrEmpty(Value))
			{
				return lines;
			}
			foreach (string line in Value.Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries))
			{
				string trimmed = line.Trim();
				if (trimmed.Length > 0)
				{
					lines.Add(trimmed);
				}
			}
			return lines;
		}

		/// <summary>
		/// The values of one line, split at Useful.SeparatorChars.
		/// </summary>
		public string[] SplitValues(string line)
		{
			return (line ?? string.Empty).Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// The values of one line read as integers (0 for a value that is not one).
		/// </summary>
		public int[] ParseMultipleIntValues(string line)
		{
			string[] values = SplitValues(line);
			int[] ints = new int[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				ints[i] = Useful.TryParseInt(values[i]);
			}
			return ints;
		}
	}

	/// <summary>
	/// One object of the mission: the prefab (path under Resources) spawned at a world place, and
	/// its parameters. UniqueId names it in the mission's data (checkpoints take it as their Id).
	/// </summary>
	[Serializable]
	public class MsObj
	{
		public int UniqueId;
		public string PrefabName;
		public Vector3 Position;
		public Vector3 Euler;
		public MsParam[] Params = new MsParam[0];

		public int FindParam(MsTypeParam typeParam)
		{
			return Array.FindIndex(Params, (MsParam p) => p.PType == typeParam);
		}
	}

	private struct SpawnedObject
	{
		public int UniqueId;
		public GameObject Object;
	}

	private static readonly char[] LineSeparators = { '\n', '\r' };


	public string Name;
	[TextArea(2, 6)]
	public string Description;
	public TypeGameplay TypeOfMission = TypeGameplay.Standard;
	[Space(5)]
	public int Reward;							// wings earned on success
	public bool EndWhenAllCollected;			// success once the last checkpoint is collected
	public float FreeFlightInFlightSpeed = 400f;	// [km/h] start speed of a free flight aircraft in the air
	public string FreeFlightPerson;				// with the IN PERSON item: the person's prefab, riding in
	public Vector3 FreeFlightPersonPos;			// the aircraft at this place of its frame (its hold)
	public Vector3 FreeFlightPersonPosGround;	// or, when it starts on the ground, beside it at this place
	public string FreeFlightPackage;			// with the PACKAGES item: this prefab in the aircraft's bay,
	public Vector2[] FreeFlightPackages = new Vector2[0];	// at each of these longitudes and latitudes
	[Space(5)]
	public MsObj[] Objects = new MsObj[0];
	public int IdxStartControllable;

	[HideInInspector]
	public MissionsManager MissionsMng;

	private ArrayR<Controllable> controllables = new ArrayR<Controllable>(0, 4);
	private ArrayR<SpawnedObject> spawned = new ArrayR<SpawnedObject>(0, 8);
	private List<Checkpoint> checkpoints = new List<Checkpoint>();
	private HashSet<Checkpoint> shownCheckpoints = new HashSet<Checkpoint>();
	private CheckpointEventHandler checkpointListeners;
	private Checkpoint route;
	private Controllable crtControllable;
	private int idxCrtControllable = -1;
	private float timeStarted;
	private MenuFreeFlight.TimeOfDayItem freeFlightTimeOfDay;


	//
	// Accessors
	//

	public ArrayR<Controllable> Controllables
	{
		get { return controllables; }
	}

	public Controllable CrtControllable
	{
		get { return crtControllable; }
		set
		{
			crtControllable = value;
			idxCrtControllable = controllables.FindByValue(value);
		}
	}

	public int IdxCrtControllable
	{
		get { return idxCrtControllable; }
	}

	public IEnumerable<Checkpoint> Checkpoints
	{
		get { return checkpoints; }
	}

	/// <summary>
	/// The first current checkpoint that is not a trigger (checkpoints go by Order, then Id), or
	/// null.
	/// </summary>
	public Checkpoint FirstCrtCheckpoint
	{
		get
		{
			foreach (Checkpoint cp in checkpoints)
			{
				if (cp.IsCurrent && cp.TypeCheckpoint != Checkpoint.CheckType.Trigger && cp.IsCollected == Checkpoint.Collected.No)
				{
					return cp;
				}
			}
			return null;
		}
	}

	// Checkpoints shown to the player (not triggers)
	public int NumCheckpoints
	{
		get { return checkpoints.FindAll((Checkpoint cp) => cp.TypeCheckpoint != Checkpoint.CheckType.Trigger).Count; }
	}

	public int NumCollectedCheckpoints
	{
		get
		{
			return checkpoints.FindAll((Checkpoint cp) => cp.TypeCheckpoint != Checkpoint.CheckType.Trigger
				&& cp.IsCollected == Checkpoint.Collected.Yes).Count;
		}
	}

	public float ElapsedTime
	{
		get { return Time.time - timeStarted; }
	}


	//
	// Objects
	//

	public T GetComponentOfMissionObject<T>(int uniqueId) where T : Component
	{
		foreach (SpawnedObject so in spawned)
		{
			if (so.UniqueId == uniqueId && so.Object != null)
			{
				return so.Object.GetComponent<T>();
			}
		}
		return null;
	}


	public T[] GetComponentsOfMissionObjects<T>() where T : Component
	{
		List<T> found = new List<T>();
		foreach (SpawnedObject so in spawned)
		{
			if (so.Object != null)
			{
				T component = so.Object.GetComponent<T>();
				if (component != null)
				{
					found.Add(component);
				}
			}
		}
		return found.ToArray();
	}


	/// <summary>
	/// Makes this free flight mission's objects from the menu's choices: the aircraft (object 0)
	/// at the place its location parameter holds, in the air for LocationInFlight, then each used
	/// vehicle at its airport place or in the aircraft's bay. The time of day and weather presets
	/// are applied when the mission starts.
	/// </summary>
	public void CustomizeFreeFlightMission(MenuFreeFlight.TimeOfDayItem timeOfDay, MenuFreeFlight.AircraftItem aircraft, MenuFreeFlight.VehicleItem[] vehicles)
	{
		freeFlightTimeOfDay = timeOfDay;

		List<MsObj> objects = new List<MsObj>();
		MsObj aircraftObj = NewFreeFlightObject(0, aircraft);
		if (aircraft.Params[0].PType == FFParamType.LocationInFlight)
		{
			AddParam(aircraftObj, MsTypeParam.InFlightSpeed, FreeFlightInFlightSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
		objects.Add(aircraftObj);

		foreach (MenuFreeFlight.VehicleItem vehicle in vehicles)
		{
			FFParam location = vehicle.Params[0];
			if (!vehicle.IsUsed || (location.PType != FFParamType.LocationAirport && location.PType != FFParamType.LocationTransported))
			{
				continue;
			}

			MsObj vehicleObj = NewFreeFlightObject(objects.Count, vehicle);
			if (location.PType == FFParamType.LocationTransported)
			{
				vehicleObj.Position = aircraftObj.Position;
				vehicleObj.Euler = aircraftObj.Euler;
				AddParam(vehicleObj, MsTypeParam.InCargoBayOf, string.Format(System.Globalization.CultureInfo.InvariantCulture,
					"{0} {1}", aircraftObj.UniqueId, location.GetFloatValue()));
			}
			objects.Add(vehicleObj);
		}

		if (!string.IsNullOrEmpty(FreeFlightPackage) && Array.Exists(aircraft.Params, (FFParam p) => p.PType == FFParamType.ItemPlanePackages && p.HasValue))
		{
			foreach (Vector2 lonLat in FreeFlightPackages)
			{
				MsObj packageObj = new MsObj { UniqueId = objects.Count, PrefabName = FreeFlightPackage, Position = aircraftObj.Position, Euler = aircraftObj.Euler };
				AddParam(packageObj, MsTypeParam.InCargoBayOf, string.Format(System.Globalization.CultureInfo.InvariantCulture,
					"{0} {1} {2}", aircraftObj.UniqueId, lonLat.x, lonLat.y));
				objects.Add(packageObj);
			}
		}

		if (!string.IsNullOrEmpty(FreeFlightPerson) && Array.Exists(aircraft.Params, (FFParam p) => p.PType == FFParamType.ItemInPerson && p.HasValue))
		{
			MsObj personObj = new MsObj { UniqueId = objects.Count, PrefabName = FreeFlightPerson, Euler = aircraftObj.Euler };
			Vector3 personPos = aircraft.Params[0].PType == FFParamType.LocationInFlight ? FreeFlightPersonPos : FreeFlightPersonPosGround;
			personObj.Position = aircraftObj.Position + Quaternion.Euler(aircraftObj.Euler) * personPos;
			objects.Add(personObj);
		}

		Objects = objects.ToArray();
		IdxStartControllable = 0;
	}


	private static MsObj NewFreeFlightObject(int uniqueId, MenuFreeFlight.ConfigurableItem item)
	{
		MsObj obj = new MsObj();
		obj.UniqueId = uniqueId;
		obj.PrefabName = item.ReliablePrefabName;
		item.Params[0].TryGetLocation(out obj.Position, out obj.Euler);
		for (int i = 1; i < item.Params.Length; i++)
		{
			FFParam prm = item.Params[i];
			if (prm.HasValue)
			{
				AddParam(obj, MsTypeParam.FreeFlightItem, prm.PType + " " + prm.PValue);
			}
		}
		return obj;
	}


	private static void AddParam(MsObj obj, MsTypeParam type, string value)
	{
		Array.Resize(ref obj.Params, obj.Params.Length + 1);
		obj.Params[obj.Params.Length - 1] = new MsParam(type, value);
	}


	/// <summary>
	/// Spawns the objects under Useful.UseTempMissionTransform, initialises their
	/// ExplicitInitBehaviours in ComparisonFunc order, collects the controllables (those at the
	/// objects' roots, in object order) and checkpoints, makes the start controllable current,
	/// then lets the mission modules prepare.
	/// </summary>
	public void StartMission()
	{
		EndMission();
		crtControllable = null;
		idxCrtControllable = -1;
		timeStarted = Time.time;

		if (freeFlightTimeOfDay != null && TypeOfMission == TypeGameplay.FreeFlight && Useful.UseTimeWeatherMng != null)
		{
			Useful.UseTimeWeatherMng.ApplyTimeOfDayPreset(freeFlightTimeOfDay.TimeOfDayUniqueId);
			Useful.UseTimeWeatherMng.ApplyWeatherPreset(freeFlightTimeOfDay.WeatherUniqueId, true);
		}

		Transform container = Useful.UseTempMissionTransform;
		foreach (MsObj mo in Objects)
		{
			GameObject prefab = Resources.Load<GameObject>(mo.PrefabName);
			if (prefab == null)
			{
				Debug.LogWarning(string.Format("Mission {0}: no prefab '{1}' for object {2}", Name, mo.PrefabName, mo.UniqueId));
				continue;
			}

			GameObject go = (GameObject) Instantiate(prefab, mo.Position, Quaternion.Euler(mo.Euler), container);
			go.name = prefab.name;
			spawned.Add(new SpawnedObject { UniqueId = mo.UniqueId, Object = go });

			Controllable controllable = go.GetComponent<Controllable>();
			if (controllable != null)
			{
				controllables.Add(controllable);
			}

			foreach (Checkpoint cp in go.GetComponentsInChildren<Checkpoint>(true))
			{
				if (cp.Id < 0)
				{
					cp.Id = mo.UniqueId;
				}
				checkpoints.Add(cp);
			}

			int idxSpeed = mo.FindParam(MsTypeParam.InFlightSpeed);
			AircraftPhysics aircraft = go.GetComponent<AircraftPhysics>();
			if (idxSpeed >= 0 && aircraft != null)
			{
				aircraft.SetInFlight(Useful.TryParseFloat(mo.Params[idxSpeed].Value));
			}
		}

		InitExplicitBehaviours();

		foreach (Checkpoint cp in GetComponentsInChildren<Checkpoint>(true))
		{
			if (!checkpoints.Contains(cp))
			{
				checkpoints.Add(cp);
			}
		}
		// By Order, then as found (OrderBy is stable)
		checkpoints = checkpoints.OrderBy((Checkpoint cp) => cp.Order).ToList();
		foreach (Checkpoint cp in checkpoints)
		{
			cp.LinkToMission(this);
		}

		LoadCargo();

		if (controllables.Count > 0)
		{
			CrtControllable = controllables[Mathf.Clamp(IdxStartControllable, 0, controllables.Count - 1)];
		}

		foreach (SpawnedObject so in spawned)
		{
			ModMission[] modules = so.Object.GetComponents<ModMission>();
			foreach (ModMission module in modules)
			{
				module.PrepareBeforeMission(this, Array.Find(Objects, (MsObj o) => o.UniqueId == so.UniqueId));
			}
		}

		RefreshCurrentCheckpoints();
	}


	private void InitExplicitBehaviours()
	{
		List<ExplicitInitBehaviour> inits = new List<ExplicitInitBehaviour>();
		foreach (SpawnedObject so in spawned)
		{
			inits.AddRange(so.Object.GetComponentsInChildren<ExplicitInitBehaviour>(true));
		}

		// Stable insertion sort, so behaviours of the same order keep the objects' order.
		for (int i = 1; i < inits.Count; i++)
		{
			ExplicitInitBehaviour item = inits[i];
			int j = i - 1;
			while (j >= 0 && ExplicitInitBehaviour.ComparisonFunc(inits[j], item) > 0)
			{
				inits[j + 1] = inits[j];
				j--;
			}
			inits[j + 1] = item;
		}

		foreach (ExplicitInitBehaviour behaviour in inits)
		{
			behaviour.ExplicitInit();
		}
	}


	private void LoadCargo()
	{
		foreach (MsObj mo in Objects)
		{
			int idx = mo.FindParam(MsTypeParam.InCargoBayOf);
			CargoItem item = GetComponentOfMissionObject<CargoItem>(mo.UniqueId);
			if (idx < 0 || item == null)
			{
				continue;
			}

			MsParam prm = mo.Params[idx];
			string[] values = prm.SplitValues(prm.Value);
			CargoBay bay = values.Length > 0 ? GetComponentOfMissionObject<CargoBay>(Useful.TryParseInt(values[0])) : null;
			if (bay == null)
			{
				Debug.LogWarning(string.Format("Mission {0}: no cargo bay for object {1}", Name, mo.UniqueId));
				continue;
			}

			float longitude = values.Length > 1 ? Useful.TryParseFloat(values[1]) : 0f;
			float latitude = values.Length > 2 ? Useful.TryParseFloat(values[2]) : 0f;
			CargoItemVehicle vehicleItem = item as CargoItemVehicle;
			if (vehicleItem != null)
			{
				// Vehicles stand in the bay by themselves; the bay reads their place.
				item.transform.position = bay.GetInsideBayPositionWS(longitude, latitude);
				item.transform.rotation = Quaternion.LookRotation(bay.GetInsideBayDirection(item), bay.transform.up);
				bay.AddCargoItem(vehicleItem);
			}
			else
			{
				bay.AddCargoItem(item, longitude, latitude);
			}
		}
	}


	/// <summary>
	/// Destroys the spawned objects and the rest of the mission's container, and forgets the
	/// controllables and checkpoints. The current
	/// controllable is kept until the next start, for the objects that run until the end of the
	/// frame.
	/// </summary>
	public void EndMission()
	{
		foreach (Checkpoint cp in checkpoints)
		{
			if (cp != null)
			{
				SetCheckpointCurrent(cp, false);
			}
		}
		checkpoints.Clear();
		shownCheckpoints.Clear();
		checkpointListeners = null;
		if (route != null)
		{
			route.gameObject.SetActive(false);
			route = null;
		}

		foreach (SpawnedObject so in spawned)
		{
			if (so.Object != null)
			{
				DestroyImmediate(so.Object);
			}
		}
		// What the objects left in the mission's container (their shadows, the aim point) goes too.
		if (Useful.UseTempMissionTransform != null)
		{
			foreach (Transform child in Useful.UseTempMissionTransform)
			{
				DestroyImmediate(child.gameObject);
			}
		}
		spawned.Clear(true, false);
		controllables.Clear(true, false);
	}


	//
	// Checkpoints
	//

	public Checkpoint GetCheckpoint(int id)
	{
		return checkpoints.Find((Checkpoint cp) => cp.Id == id);
	}


	/// <summary>
	/// Makes cp the route the player set (free flight, from the pause menu): a checkpoint of the
	/// mission, current until collected, in place of the route set before.
	/// </summary>
	public void SetRoute(Checkpoint cp)
	{
		if (route != null)
		{
			SetCheckpointCurrent(route, false);
			checkpoints.Remove(route);
		}
		route = cp;
		cp.gameObject.SetActive(true);
		cp.LinkToMission(this);
		checkpoints.Add(cp);
		RefreshCurrentCheckpoints();
	}


	public void AddCheckpointListener(CheckpointEventHandler listener)
	{
		checkpointListeners += listener;
	}


	public void RemoveCheckpointListener(CheckpointEventHandler listener)
	{
		checkpointListeners -= listener;
	}


	/// <summary>
	/// The nearest shown checkpoint ahead that the line from pos along dir (normalised) passes
	/// within its radius, or null; when found, dist becomes its distance along the line.
	/// </summary>
	public Checkpoint DirectionOverCheckpoint(Vector3 pos, Vector3 dir, ref float dist)
	{
		Checkpoint found = null;
		float foundDist = float.MaxValue;
		foreach (Checkpoint cp in checkpoints)
		{
			if (!cp.IsVisibleNow)
			{
				continue;
			}
			Vector3 diff = cp.Position - pos;
			float along = Vector3.Dot(diff, dir);
			if (along <= 0f || along >= foundDist || diff.sqrMagnitude - along * along > cp.Radius * cp.Radius)
			{
				continue;
			}
			found = cp;
			foundDist = along;
		}

		if (found != null)
		{
			dist = foundDist;
		}
		return found;
	}


	/// <summary>
	/// Told by a checkpoint of this mission when it is collected (or reset): the current
	/// checkpoints move on, the listeners hear of it, and the mission may end.
	/// </summary>
	public void OnCheckpointChanged(Checkpoint checkpoint)
	{
		RefreshCurrentCheckpoints();

		if (checkpointListeners != null)
		{
			checkpointListeners(checkpoint);
		}

		if (EndWhenAllCollected && MissionsMng != null && MissionsMng.MissionOver == 0
			&& NumCheckpoints > 0 && NumCollectedCheckpoints == NumCheckpoints)
		{
			MissionsMng.OnMissionOver(true);
		}
	}


	/// <summary>
	/// The checkpoints not collected of the lowest Order become current, the others stop being.
	/// </summary>
	private void RefreshCurrentCheckpoints()
	{
		int minOrder = int.MaxValue;
		foreach (Checkpoint cp in checkpoints)
		{
			if (cp.IsCollected == Checkpoint.Collected.No && cp.Order < minOrder)
			{
				minOrder = cp.Order;
			}
		}

		foreach (Checkpoint cp in checkpoints)
		{
			SetCheckpointCurrent(cp, cp.IsCollected == Checkpoint.Collected.No && cp.Order == minOrder);
		}
	}


	private void SetCheckpointCurrent(Checkpoint cp, bool current)
	{
		cp.SetCurrent(current);
		bool visible = cp.IsVisibleNow;
		if (visible == shownCheckpoints.Contains(cp))
		{
			return;
		}

		MarkersDisplay markers = Useful.UseGamePanel != null ? Useful.UseGamePanel.MarkDisplay : null;
		if (visible)
		{
			shownCheckpoints.Add(cp);
			MapItemCheckpoint.OperationRefreshSetCP++;
			if (markers != null)
			{
				markers.AddMarker(cp);
			}
		}
		else
		{
			shownCheckpoints.Remove(cp);
			MapItemCheckpoint.OperationRefreshRemCP++;
			if (markers != null)
			{
				markers.RemoveMarker(cp);
			}
		}
	}
}
