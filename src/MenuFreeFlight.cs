/*
 * Drives the free-flight setup menu, where the player picks an aircraft, up to three ground
 * vehicles and where each one starts, a time-of-day preset, system items, optional add-ons and a
 * start location from a table of airports. Button clicks arrive at the OnSelect handlers by
 * function name. Each handler either stores the choice and moves a shared highlight under the
 * clicked button, or, for a locked entry, shows an unlock offer and keeps the entry in
 * crtItemForUnlock until UnlockCurrentItem is called. OneTimeInit must run before the first
 * OnEnable, which builds the location table once. PrepareFreeFlightMission turns the stored
 * selections into positions inside the items' FFParams and passes them to the mission.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuFreeFlight : MenuBaseMain
{
	/// <summary>
	/// An entry set up in the inspector. A non-null Lock is the only test this menu uses to decide
	/// that an entry is still locked.
	/// </summary>
	[Serializable]
	public class BaseItem
	{
		public string Name;

		public string UnlockId;

		public UIButtonMessage Button;

		public GameObject Lock;

		/// <summary>
		/// Returns UnlockId unless it is null or empty, and Name otherwise. For example, an empty
		/// UnlockId with Name "A" gives "A". This value is the key for FindVehiclePrep and for
		/// vehicleInCargo.
		/// </summary>
		public string ReliablePrefabName
		{
			get
			{
				string result;
				if (!string.IsNullOrEmpty(this.UnlockId))
				{
					result = this.UnlockId;
				}
				else
				{
					result = this.Name;
				}
				return result;
			}
		}

		/// <summary>
		/// Destroys the overlay and nulls the field, so every later Lock check treats the entry as
		/// unlocked. A second call finds null and does nothing.
		/// </summary>
		public void RemoveLock()
		{
			if (this.Lock != null)
			{
				UnityEngine.Object.Destroy(this.Lock);
				this.Lock = null;
			}
		}
	}

	[Serializable]
	public class ConfigurableItem : MenuFreeFlight.BaseItem
	{
		/// <summary>
		/// For aircraft and vehicles, Params[0] is read and written as the location parameter
		/// (PType and StoreLocation). Other entries are matched by PType.
		/// </summary>
		public FFParam[] Params;

		public ConfigurableItem()
		{
		}
	}

	[Serializable]
	public sealed class AircraftItem : MenuFreeFlight.ConfigurableItem
	{
		[TextArea(2, 7)]
		public string Stats;

		public AircraftItem()
		{
		}
	}

	[Serializable]
	public sealed class VehicleItem : MenuFreeFlight.ConfigurableItem
	{
		[TextArea(2, 7)]
		public string Stats;

		public GameObject Highlight;

		/// <summary>
		/// The Highlight's active flag is the only record of whether the vehicle takes part, so
		/// Highlight must be assigned.
		/// </summary>
		public bool IsUsed
		{
			get
			{
				return this.Highlight.activeSelf;
			}
			set
			{
				this.Highlight.SetActive(value);
			}
		}

		public VehicleItem()
		{
		}
	}

	[Serializable]
	public sealed class TimeOfDayItem : MenuFreeFlight.ConfigurableItem
	{
		public int TimeOfDayUniqueId;

		public int WeatherUniqueId;

		public TimeOfDayItem()
		{
		}
	}

	[Serializable]
	public sealed class CustomItem : MenuFreeFlight.BaseItem
	{
		public GameObject Highlight;

		public FFParamType ItemType;

		public bool ToUseByDefault;

		/// <summary>
		/// Reports true only while the Highlight is active and parented under this item's button.
		/// If several items share one Highlight object, only the one it currently sits under reads
		/// as used.
		/// </summary>
		public bool IsUsed
		{
			get
			{
				return this.Highlight.activeSelf && this.Highlight.transform.parent == base.Button.transform;
			}
			set
			{
				// Setting the parent through transform.parent keeps the world scale and changes
				// the local one. The local scale is therefore saved and restored, and the position
				// is zeroed to centre the highlight on the button.
				this.Highlight.SetActive(value);
				if (value)
				{
					Transform transform = this.Highlight.transform;
					Vector3 localScale = transform.localScale;
					transform.parent = base.Button.transform;
					transform.localPosition = Vector3.zero;
					transform.localScale = localScale;
				}
			}
		}

		/// <summary>
		/// Hides or shows the whole button. ShowConfigurableParams uses this so that only the
		/// add-ons that apply to the current entry are visible.
		/// </summary>
		public void Show(bool show)
		{
			base.Button.gameObject.SetActive(show);
		}

		public CustomItem()
		{
		}
	}

	/// <summary>
	/// One detail panel per kind of entry. ShowConfigurableParams picks index 0 for aircraft, 1 for
	/// vehicles, 2 for time of day, and 3 plus the position in SystemItems for system items.
	/// </summary>
	[Serializable]
	public sealed class ParamsContainer
	{
		public GameObject Container;

		public UILabel StatsValues;

		public void Show(bool show, string stats)
		{
			this.Container.SetActive(show);
			// Text is written only to a shown container with a label and non-null stats, so a
			// hidden container keeps its old text.
			if (show && this.StatsValues != null && stats != null)
			{
				this.StatsValues.text = stats;
			}
		}

		public ParamsContainer()
		{
		}
	}

	/// <summary>
	/// PrepareFreeFlightMission relies on this order: values up to Approach carry a Path as the
	/// start location, and the others carry an Airport.
	/// </summary>
	private enum StartLocType
	{
		OnRunway = 1,
		Approach,
		Stands,
		Terminal,
		HighAbove = 10
	}

	/// <summary>
	/// Fixed indices into VehicleItems that the cargo logic depends on, so VehicleItems needs at
	/// least three entries in this order.
	/// </summary>
	private const int Idx4x4 = 0;

	private const int IdxFlatbed = 1;

	private const int IdxAPC = 2;

	/// <summary>
	/// Added to the height of the first point of the approach chain when starting on approach.
	/// </summary>
	[Space(3f)]
	public float ApproachAddedAltitude = 400f;

	/// <summary>
	/// Height above the airport's TarmacHeight for a high-above start.
	/// </summary>
	public float HighAboveDistGnd = 2900f;

	public UICheckbox MenuCheckbox;

	[Space(5f)]
	public UILabel ParamsCrtName;

	public MenuFreeFlight.ParamsContainer[] ParamsContainers;

	[Space(5f)]
	public MenuFreeFlight.AircraftItem[] AircraftItems;

	[Space(3f)]
	public Transform HighlightAircraft;

	[Space(5f)]
	public MenuFreeFlight.VehicleItem[] VehicleItems;

	[Space(3f)]
	public UIButton VehicleLocAtAirport;

	public UIButton VehicleLocInTransport;

	public UIButton VehicleNotUsed;

	/// <summary>
	/// Moved under the at-airport, in-transport or not-used button to show the selected vehicle's
	/// location.
	/// </summary>
	public Transform HighlightVehicleLoc;

	[Space(5f)]
	public MenuFreeFlight.TimeOfDayItem[] TimeOfDayItems;

	[Space(3f)]
	public Transform HighlightTimeOfDay;

	[Space(5f)]
	public MenuFreeFlight.ConfigurableItem[] SystemItems;

	[Space(5f)]
	public MenuFreeFlight.CustomItem[] CustomItems;

	[Space(5f)]
	public GameObject PrefabAirportItem;

	public GameObject PrefabLocationItem;

	public GameObject PrefabTerminator;

	public UITable LocationsTable;

	/// <summary>
	/// Step between the location buttons placed inside an airport's expandable area.
	/// </summary>
	public Vector2 StrideLocTableItems;

	public Transform HighlightLoc;

	[Space(5f)]
	public GameObject InPersonNote;

	/// <summary>
	/// Stays null until the first OnEnable, and also serves as the flag that the table and the
	/// defaults have been built.
	/// </summary>
	private Airport[] airports;

	private MissionsManager missionsMng;

	private UIManager uiManager;

	private MenuFreeFlight.AircraftItem selectedAircraft;

	private MenuFreeFlight.VehicleItem selectedVehicle;

	private MenuFreeFlight.TimeOfDayItem selectedTimeOfDay;

	private MenuFreeFlight.ConfigurableItem selectedConfigurable;

	/// <summary>
	/// Holds a Path for runway and approach starts and an Airport for stands and high-above starts.
	/// It must agree with selectedStartType, because PrepareFreeFlightMission casts it with "as".
	/// </summary>
	private MonoBehaviour selectedStartLoc;

	private MenuFreeFlight.StartLocType selectedStartType;

	/// <summary>
	/// The BaseItem or Airport whose unlock offer is on screen. It is cleared on enable and by
	/// every UnlockCurrentItem call.
	/// </summary>
	private object crtItemForUnlock;

	/// <summary>
	/// ReliablePrefabName of the vehicle most recently set to in-transport. In
	/// PrepareFreeFlightMission only the flatbed check reads it.
	/// </summary>
	private string vehicleInCargo;

	/// <summary>
	/// The four scales are taken before any reparenting. SetHighlight reapplies them because moving
	/// a highlight to a new parent alters its local scale.
	/// </summary>
	private Vector3 highlightAircraftLocalScale;

	private Vector3 highlightLocVehicleLocalScale;

	private Vector3 highlightTimeOfDayLocalScale;

	private Vector3 highlightLocationLocalScale;

	/// <summary>
	/// Must run before the menu is first enabled, because OnEnable calls missionsMng and
	/// SetHighlight with these cached scales.
	/// </summary>
	public void OneTimeInit(UIManager manager)
	{
		this.missionsMng = manager.MissionsMng;
		this.uiManager = manager;
		this.highlightAircraftLocalScale = this.HighlightAircraft.localScale;
		this.highlightLocVehicleLocalScale = this.HighlightVehicleLoc.localScale;
		this.highlightTimeOfDayLocalScale = this.HighlightTimeOfDay.localScale;
		this.highlightLocationLocalScale = this.HighlightLoc.localScale;
	}

	public bool IsCustomItemInUse(FFParamType itemType)
	{
		// Checks only the first custom item of that type. Returns false when there is none.
		MenuFreeFlight.CustomItem customItem = Array.Find<MenuFreeFlight.CustomItem>(this.CustomItems, (MenuFreeFlight.CustomItem c) => c.ItemType == itemType);
		return customItem != null && customItem.IsUsed;
	}

	/// <summary>
	/// Works in four steps. First it finds the aircraft's start position and heading. Then it
	/// decides which vehicles ride in the hold and where along it. Then it places the other used
	/// vehicles side by side at the airport. Finally it passes the choices to the mission.
	/// </summary>
	public void PrepareFreeFlightMission(Mission freeFlight)
	{
		Airport airport;
		Vector3 position;
		Vector3 rotation;
		FFParamType locationType = FFParamType.LocationAirport;
		if (this.selectedStartType <= MenuFreeFlight.StartLocType.Approach)
		{
			Path path = this.selectedStartLoc as Path;
			// The heading comes from the first outgoing segment of the path, for runway and
			// approach starts alike.
			PathSegment pathSegment = path.FirstPoint.SegmentsOut[0];
			rotation = pathSegment.transform.eulerAngles;
			if (this.selectedStartType == MenuFreeFlight.StartLocType.Approach)
			{
				locationType = FFParamType.LocationInFlight;
				// Takes the first segment entering the runway segment's end point that is not the
				// runway segment itself. It then walks back along first incoming segments to a
				// point with no incoming segments. If no other segment enters, the start falls
				// back to the runway segment's own start point.
				PathSegment[] segmentsIn = pathSegment.PointEnd.SegmentsIn;
				int i = 0;
				int count = segmentsIn.Length;
				while (i < count)
				{
					PathSegment otherSegment = segmentsIn[i];
					if (otherSegment != pathSegment)
					{
						pathSegment = otherSegment;
						while (pathSegment.PointStart.SegmentsIn.Length > 0)
						{
							pathSegment = pathSegment.PointStart.SegmentsIn[0];
						}
						break;
					}
					i++;
				}
				position = pathSegment.PointStart.Position + Vector3.up * this.ApproachAddedAltitude;
			}
			else
			{
				// GetPosition(0.1f) is taken on the first runway segment and then lowered by 0.8.
				position = pathSegment.GetPosition(0.1f) + Vector3.down * 0.8f;
			}
			// The first airport that owns the path, found by IsOwnRunway returning zero or more.
			// The vehicle placement below uses it.
			airport = Array.Find<Airport>(this.airports, (Airport ap) => ap.IsOwnRunway(path) >= 0);
		}
		else
		{
			airport = this.selectedStartLoc as Airport;
			if (this.selectedStartType == MenuFreeFlight.StartLocType.HighAbove)
			{
				locationType = FFParamType.LocationInFlight;
				position = airport.transform.position;
				position.y = airport.TarmacHeight + this.HighAboveDistGnd;
				// Negating the planar local position gives a direction from the airport toward its
				// parent's origin. Angle only returns 0 to 180, so a negative x is mapped to 360
				// minus the angle. For example, direction (-1,0,0) gives 90, then 270, before
				// ClampAngle180. The integer Random.Range adds -90 to 89 degrees.
				Vector3 planarVector = -Useful.GetPlanarVector(airport.transform.localPosition, true);
				float y = Vector3.Angle(Vector3.forward, planarVector);
				y = Useful.ClampAngle180((planarVector.x >= 0f) ? y : (360f - y));
				rotation = new Vector3(0f, y + UnityEngine.Random.Range(-90, 90), 0f);
			}
			else
			{
				locationType = FFParamType.LocationOff;
				// Stands use special position 0. Vehicles placed at the airport use special
				// position 1.
				airport.GetSpecialPosition(0, out position, out rotation);
			}
		}
		this.selectedAircraft.Params[0].StoreLocation(locationType, position, rotation);
		// cargoState encodes what goes into the hold: 0 nothing; 1 the APC alone; 2 the flatbed; 4
		// or 3 the 4x4 at the front (parachute) or at the back, with the APC or alone; negative
		// values mark the 4x4 placed so far, and are resolved when the APC is checked.
		int cargoState = 0;
		// Supplies CargoSpace and the hold's longitude limits that the vehicle lengths are checked
		// against.
		MissionsManager.VehiclePrepPrms aircraftPrep = this.missionsMng.FindVehiclePrep(this.selectedAircraft.ReliablePrefabName);
		for (int j = 0; j < 3; j++)
		{
			MenuFreeFlight.VehicleItem vehicleItem = this.VehicleItems[j];
			FFParam locParam = vehicleItem.Params[0];
			if (vehicleItem.IsUsed && locParam.PType == FFParamType.LocationTransported)
			{
				string reliablePrefabName = vehicleItem.ReliablePrefabName;
				MissionsManager.VehiclePrepPrms vehiclePrep = this.missionsMng.FindVehiclePrep(reliablePrefabName);
				// Half of the vehicle length plus 0.8. For example, length 4.2 gives 2.5, so with
				// CargoMinLongitude -6 a 4x4 with a parachute is stored at "-3.5".
				float halfLength = (vehiclePrep.Length + 0.8f) * 0.5f;
				// Vehicles longer than the hold leave cargoState unchanged and are resolved by the
				// second loop.
				if (aircraftPrep.CargoSpace >= vehiclePrep.Length)
				{
					if (j == Idx4x4)
					{
						FFParam parachuteParam = Array.Find<FFParam>(vehicleItem.Params, (FFParam p) => p.PType == FFParamType.Item4x4Parachute);
						if (parachuteParam != null && parachuteParam.HasValue)
						{
							cargoState = -4;
							locParam.PValue = (aircraftPrep.CargoMinLongitude + halfLength).ToString("F1");
						}
						else
						{
							cargoState = -3;
							locParam.PValue = (aircraftPrep.CargoMaxLongitude - halfLength).ToString("F1");
						}
					}
					else if (j == IdxFlatbed)
					{
						// The flatbed counts only when it was the last vehicle set to
						// in-transport. The break then skips the APC, so the flatbed fills the
						// hold alone.
						if (this.vehicleInCargo == reliablePrefabName)
						{
							cargoState = 2;
							break;
						}
					}
					else if (j == IdxAPC)
					{
						// An APC loaded after the 4x4 takes the opposite end: the front when the
						// 4x4 is at the back (3), and the back when the 4x4 has a parachute (4).
						if (cargoState < 0)
						{
							cargoState = -cargoState;
							if (cargoState == 3)
							{
								locParam.PValue = (aircraftPrep.CargoMinLongitude + halfLength).ToString("F1");
							}
							else
							{
								locParam.PValue = (aircraftPrep.CargoMaxLongitude - halfLength).ToString("F1");
							}
						}
						else
						{
							cargoState = 1;
						}
					}
				}
			}
		}
		// Only the 4x4 was loaded, so its stored longitude stands, as in the APC branch.
		if (cargoState < 0)
		{
			cargoState = -cargoState;
		}
		// Each vehicle placed at the airport moves 5 further sideways, so successive vehicles get
		// offsets 0, 5 and 10.
		float sideOffset = 0f;
		for (int k = 0; k < 3; k++)
		{
			MenuFreeFlight.VehicleItem vehicleItem = this.VehicleItems[k];
			if (vehicleItem.IsUsed)
			{
				FFParam locParam = vehicleItem.Params[0];
				if (locParam.PType == FFParamType.LocationTransported)
				{
					// With nothing loaded, every vehicle set to in-transport is moved to the
					// airport.
					if (cargoState == 0)
					{
						locParam.PType = FFParamType.LocationAirport;
					}
					else if (k != IdxFlatbed)
					{
						if (cargoState == 1)
						{
							// Clears the longitude only when the 4x4 is not in the hold.
							locParam.PValue = string.Empty;
						}
						else if (cargoState == 2)
						{
							// The flatbed alone fills the hold, so the other vehicles go to the
							// airport.
							locParam.PType = FFParamType.LocationAirport;
						}
					}
					else if (cargoState != 2)
					{
						// A flatbed that is not the loaded vehicle is parked at the airport.
						locParam.PType = FFParamType.LocationAirport;
					}
				}
				if (locParam.PType == FFParamType.LocationAirport)
				{
					airport.GetSpecialPosition(1, out position, out rotation);
					// Rotating Vector2.up by the yaw plus 90 gives a direction perpendicular to
					// the parking heading, in x and z.
					Vector2 sideDir = Useful.RotateVector2D(Vector2.up, rotation.y + 90f);
					position.x += sideDir.x * sideOffset;
					position.z += sideDir.y * sideOffset;
					sideOffset += 5f;
					locParam.StoreLocation(position, rotation);
				}
			}
		}
		// Passes every vehicle entry, used or not, so the mission has to check each one itself.
		freeFlight.CustomizeFreeFlightMission(this.selectedTimeOfDay, this.selectedAircraft, this.VehicleItems);
	}

	private void OnEnable()
	{
		// Only the first enable builds the entries, defaults and location table. Later enables
		// just refresh the in-person note and hide the panel.
		if (this.airports == null)
		{
			// Gathers the aircraft, vehicles, time-of-day presets and system items, so that
			// default add-ons can write into each of their matching parameters.
			ArrayR<MenuFreeFlight.ConfigurableItem> configurableItems = new ArrayR<MenuFreeFlight.ConfigurableItem>(0, 64);
			foreach (MenuFreeFlight.AircraftItem aircraftItem in this.AircraftItems)
			{
				if (aircraftItem.Lock != null && this.missionsMng.CheckSavedUnlockStatus(aircraftItem.UnlockId, false) == ActionUnlock.Unlocked)
				{
					aircraftItem.RemoveLock();
				}
				configurableItems.Add(aircraftItem);
			}
			// The first aircraft and first preset are the defaults. No vehicle is selected by
			// default.
			this.selectedAircraft = this.AircraftItems[0];
			this.SetHighlight(this.selectedAircraft.Button.transform, this.HighlightAircraft, this.highlightAircraftLocalScale);
			foreach (MenuFreeFlight.VehicleItem vehicleItem in this.VehicleItems)
			{
				if (vehicleItem.Lock != null && this.missionsMng.CheckSavedUnlockStatus(vehicleItem.UnlockId, false) == ActionUnlock.Unlocked)
				{
					vehicleItem.RemoveLock();
				}
				configurableItems.Add(vehicleItem);
			}
			foreach (MenuFreeFlight.TimeOfDayItem timeOfDayItem in this.TimeOfDayItems)
			{
				if (timeOfDayItem.Lock != null && this.missionsMng.CheckSavedUnlockStatus(timeOfDayItem.UnlockId, false) == ActionUnlock.Unlocked)
				{
					timeOfDayItem.RemoveLock();
				}
				configurableItems.Add(timeOfDayItem);
			}
			this.selectedTimeOfDay = this.TimeOfDayItems[0];
			this.SetHighlight(this.selectedTimeOfDay.Button.transform, this.HighlightTimeOfDay, this.highlightTimeOfDayLocalScale);
			foreach (MenuFreeFlight.ConfigurableItem configurableItem in this.SystemItems)
			{
				configurableItems.Add(configurableItem);
			}
			foreach (MenuFreeFlight.CustomItem customItem in this.CustomItems)
			{
				if (customItem.Lock != null && this.missionsMng.CheckSavedUnlockStatus(customItem.UnlockId, false) == ActionUnlock.Unlocked)
				{
					customItem.RemoveLock();
				}
				// An add-on is on by default only when it is unlocked. Its UnlockId is written
				// into every gathered entry that has a parameter of its type, so the default
				// applies across all of them.
				if (customItem.Lock == null && customItem.ToUseByDefault)
				{
					customItem.IsUsed = true;
					foreach (MenuFreeFlight.ConfigurableItem configurableItem in configurableItems)
					{
						FFParam itemParam = Array.Find<FFParam>(configurableItem.Params, (FFParam p) => p.PType == customItem.ItemType);
						if (itemParam != null)
						{
							itemParam.PValue = customItem.UnlockId;
						}
					}
				}
				else
				{
					customItem.IsUsed = false;
				}
			}
			ButtonTableItem defaultLocItem = null;
			this.airports = Useful.UseWorldContainer.Airports;
			foreach (Airport airport in this.airports)
			{
				GameObject airportGo = UnityEngine.Object.Instantiate<GameObject>(this.PrefabAirportItem);
				ButtonTableItem airportItem = airportGo.GetComponent<ButtonTableItem>();
				airportItem.Init(airport.NameForUI, airport, this.LocationsTable.transform, base.gameObject, null);
				airportItem.SetImage(airport.NameIconUI, true);
				this.ShowLockedUnlockedAirport(airportItem, this.missionsMng.CheckSavedUnlockStatus(airport.UnlockId, false) == ActionUnlock.Locked);
				int currentItemIndex = 0;
				Vector2 crtLocalPosition = new Vector2(0f, 0f);
				// Each runway gives up to four buttons: 0 runway and 1 approach in the main
				// direction, then 2 runway and 3 approach in the back direction. The break leaves
				// only the two main buttons when there is no back direction.
				foreach (Runway runway in airport.Runways)
				{
					for (int dirIdx = 0; dirIdx < 4; dirIdx++)
					{
						Path path;
						string label;
						if (dirIdx < 2)
						{
							path = runway.MainDir;
							label = runway.MainName;
						}
						else
						{
							path = runway.BackDir;
							label = runway.BackName;
							if (path == null)
							{
								break;
							}
						}
						GameObject locGo = UnityEngine.Object.Instantiate<GameObject>(this.PrefabLocationItem);
						ButtonTableItem locItem = locGo.GetComponent<ButtonTableItem>();
						string functionName;
						if (dirIdx == 0 || dirIdx == 2)
						{
							functionName = "OnSelectRunway";
						}
						else
						{
							label = "Approach\n" + label;
							functionName = "OnSelectApproach";
							// The first approach button built becomes the default start, so the
							// build needs at least one runway in the world.
							if (defaultLocItem == null)
							{
								defaultLocItem = locItem;
							}
						}
						locItem.Init(label, path, airportItem.Expandable, base.gameObject, functionName);
						locItem.SetLocalPosition(ref crtLocalPosition, this.StrideLocTableItems, ref currentItemIndex, 2);
					}
				}
				// After the runways, two buttons carry the Airport itself as their attachment, for
				// a parked start and a high-above start.
				for (int i = 0; i < 2; i++)
				{
					string label;
					string functionName;
					if (i == 0)
					{
						label = "Turned\nOFF";
						functionName = "OnSelectStands";
					}
					else
					{
						label = "High\nAbove";
						functionName = "OnSelectHighAbove";
					}
					GameObject locGo = UnityEngine.Object.Instantiate<GameObject>(this.PrefabLocationItem);
					ButtonTableItem locItem = locGo.GetComponent<ButtonTableItem>();
					locItem.Init(label, airport, airportItem.Expandable, base.gameObject, functionName);
					locItem.SetLocalPosition(ref crtLocalPosition, this.StrideLocTableItems, ref currentItemIndex, 2);
				}
			}
			// The terminator goes last, after every airport, and before the table is repositioned.
			GameObject terminatorGo = UnityEngine.Object.Instantiate<GameObject>(this.PrefabTerminator);
			ButtonTableItem terminator = terminatorGo.GetComponent<ButtonTableItem>();
			terminator.Init(null, null, this.LocationsTable.transform, null, null);
			this.LocationsTable.Reposition();
			this.selectedStartLoc = defaultLocItem.Attachement;
			this.selectedStartType = MenuFreeFlight.StartLocType.Approach;
			this.SetHighlight(defaultLocItem.transform, this.HighlightLoc, this.highlightLocationLocalScale);
			base.StartCoroutine(this.ExpandDefaultAirport());
		}
		// The note is destroyed once the status reaches ToUnlock. While it exists, OnSelectVehicle
		// refuses to offer vehicle unlocks.
		if (this.InPersonNote != null && this.missionsMng.CheckSavedUnlockStatus(this.missionsMng.InPersonUnlockId, false) >= ActionUnlock.ToUnlock)
		{
			UnityEngine.Object.Destroy(this.InPersonNote);
			this.InPersonNote = null;
		}
		this.ShowConfigurableParams(null);
		this.crtItemForUnlock = null;
	}

	private IEnumerator ExpandDefaultAirport()
	{
		// Waits two frames after the table is built and repositioned, then plays the tween of the
		// table's first child.
		yield return 0;
		yield return 0;
		ButtonTableItem bttnDefaultAirport = this.LocationsTable.children[0].GetComponent<ButtonTableItem>();
		bttnDefaultAirport.BttnTween.Play(true);
	}

	private void ShowLockedUnlockedAirport(ButtonTableItem item, bool locked)
	{
		// A locked airport gets its tween disabled, and its click is routed to
		// OnSelectLockedAirport, which offers the unlock instead.
		if (locked)
		{
			item.BttnTween.enabled = false;
			item.BttnMessage.functionName = "OnSelectLockedAirport";
		}
		else
		{
			Transform lockTransform = item.transform.FindChild("Lock");
			if (lockTransform != null)
			{
				UnityEngine.Object.Destroy(lockTransform.gameObject);
			}
			else
			{
				Debug.LogWarning("No lock found!");
			}
			item.BttnTween.enabled = true;
			item.BttnMessage.functionName = "OnSelectAirport";
		}
	}

	/// <summary>
	/// Returns true when there is nothing valid to unlock or the saved status reaches ToUnlock, and
	/// false when that check fails. After a successful unlock the entry is selected again through
	/// its own handler. Its lock is already gone, so the handler takes the selection path. The
	/// pending entry is cleared in every case.
	/// </summary>
	public bool UnlockCurrentItem()
	{
		if (this.crtItemForUnlock == null)
		{
			Debug.LogWarning("No item to unlock!?");
			return true;
		}
		bool result = false;
		MenuFreeFlight.BaseItem baseItem = this.crtItemForUnlock as MenuFreeFlight.BaseItem;
		if (baseItem != null)
		{
			if (this.missionsMng.CheckSavedUnlockStatus(baseItem.UnlockId, true) >= ActionUnlock.ToUnlock)
			{
				baseItem.RemoveLock();
				GameObject sender = baseItem.Button.gameObject;
				if (baseItem is MenuFreeFlight.AircraftItem)
				{
					this.OnSelectAircraft(sender);
				}
				else if (baseItem is MenuFreeFlight.VehicleItem)
				{
					this.OnSelectVehicle(sender);
				}
				else if (baseItem is MenuFreeFlight.TimeOfDayItem)
				{
					this.OnSelectTimeOfDay(sender);
				}
				else if (baseItem is MenuFreeFlight.CustomItem)
				{
					this.OnSelectCustomItem(sender);
				}
				result = true;
			}
		}
		else
		{
			Airport airport = this.crtItemForUnlock as Airport;
			if (airport != null)
			{
				if (this.missionsMng.CheckSavedUnlockStatus(airport.UnlockId, true) >= ActionUnlock.ToUnlock)
				{
					// Looks for the airport's button among the table's direct children, turns it
					// to the unlocked form and expands it.
					foreach (Transform transform in this.LocationsTable.transform)
					{
						ButtonTableItem component = transform.GetComponent<ButtonTableItem>();
						if (component != null && component.Attachement == airport)
						{
							this.ShowLockedUnlockedAirport(component, false);
							component.BttnTween.Play(true);
							this.OnSelectAirport(component.gameObject);
							result = true;
							break;
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("Unlock item not valid!");
				result = true;
			}
		}
		this.crtItemForUnlock = null;
		return result;
	}

	private void OnSelectAircraft(GameObject sender)
	{
		UIButtonMessage button = sender.GetComponent<UIButtonMessage>();
		MenuFreeFlight.AircraftItem aircraftItem = Array.Find<MenuFreeFlight.AircraftItem>(this.AircraftItems, (MenuFreeFlight.AircraftItem a) => a.Button == button);
		if (aircraftItem != null)
		{
			// A locked aircraft is only offered for unlocking and hides the panel. The current
			// selection stays as it was.
			if (aircraftItem.Lock != null)
			{
				int unlockPriceCoins;
				this.missionsMng.FindUnlock(aircraftItem.UnlockId, out unlockPriceCoins);
				this.uiManager.ShowMessageUnlock("AIRCRAFT", aircraftItem.Name, unlockPriceCoins);
				this.crtItemForUnlock = aircraftItem;
				this.ShowConfigurableParams(null);
			}
			else
			{
				this.selectedAircraft = aircraftItem;
				this.SetHighlight(sender.transform, this.HighlightAircraft, this.highlightAircraftLocalScale);
				this.ShowConfigurableParams(aircraftItem);
			}
			Useful.PlayClickButtonSound();
		}
	}

	private void OnSelectVehicle(GameObject sender)
	{
		UIButtonMessage button = sender.GetComponent<UIButtonMessage>();
		MenuFreeFlight.VehicleItem vehicleItem = Array.Find<MenuFreeFlight.VehicleItem>(this.VehicleItems, (MenuFreeFlight.VehicleItem v) => v.Button == button);
		if (vehicleItem != null)
		{
			if (vehicleItem.Lock != null)
			{
				// While the in-person note exists, locked vehicles cannot be offered for
				// unlocking.
				if (null == this.InPersonNote)
				{
					int unlockPriceCoins;
					this.missionsMng.FindUnlock(vehicleItem.UnlockId, out unlockPriceCoins);
					this.uiManager.ShowMessageUnlock("VEHICLE", vehicleItem.Name, unlockPriceCoins);
					this.crtItemForUnlock = vehicleItem;
					this.ShowConfigurableParams(null);
				}
				else
				{
					this.uiManager.ShowMessageCantUnlock();
				}
			}
			else
			{
				this.selectedVehicle = vehicleItem;
				// The first click on an unused vehicle turns it on and sets it to at-airport. A
				// click on a vehicle already in use only moves the location highlight to match its
				// stored PType.
				if (!vehicleItem.IsUsed)
				{
					vehicleItem.IsUsed = true;
					this.OnVehicleLocation(this.VehicleLocAtAirport.gameObject);
				}
				else
				{
					FFParam locParam = this.selectedVehicle.Params[0];
					UIButton highlight;
					if (locParam.PType == FFParamType.LocationAirport)
					{
						highlight = this.VehicleLocAtAirport;
					}
					else if (locParam.PType == FFParamType.LocationTransported)
					{
						highlight = this.VehicleLocInTransport;
					}
					else
					{
						highlight = this.VehicleNotUsed;
					}
					this.SetHighlight(highlight.transform, this.HighlightVehicleLoc, this.highlightLocVehicleLocalScale);
				}
				this.ShowConfigurableParams(vehicleItem);
			}
			Useful.PlayClickButtonSound();
		}
	}

	private void OnVehicleLocation(GameObject sender)
	{
		// Acts on selectedVehicle, so a vehicle must have been picked first.
		FFParam locParam = this.selectedVehicle.Params[0];
		if (sender == this.VehicleLocAtAirport.gameObject)
		{
			locParam.PType = FFParamType.LocationAirport;
		}
		else if (sender == this.VehicleLocInTransport.gameObject)
		{
			locParam.PType = FFParamType.LocationTransported;
			// The hold takes either a vehicle or packages, so choosing transport clears the
			// packages and records this vehicle as the one in the hold.
			this.ClearCargoForItem(this.selectedVehicle);
		}
		else
		{
			locParam.PType = FFParamType.LocationOff;
			this.selectedVehicle.IsUsed = false;
			this.ShowConfigurableParams(null);
		}
		this.SetHighlight(sender.transform, this.HighlightVehicleLoc, this.highlightLocVehicleLocalScale);
		Useful.PlayClickButtonSound();
	}

	private void OnSelectTimeOfDay(GameObject sender)
	{
		UIButtonMessage button = sender.GetComponent<UIButtonMessage>();
		MenuFreeFlight.TimeOfDayItem timeOfDayItem = Array.Find<MenuFreeFlight.TimeOfDayItem>(this.TimeOfDayItems, (MenuFreeFlight.TimeOfDayItem t) => t.Button == button);
		if (timeOfDayItem != null)
		{
			if (timeOfDayItem.Lock != null)
			{
				int unlockPriceCoins;
				this.missionsMng.FindUnlock(timeOfDayItem.UnlockId, out unlockPriceCoins);
				this.uiManager.ShowMessageUnlock("PRESET", timeOfDayItem.Name, unlockPriceCoins);
				this.crtItemForUnlock = timeOfDayItem;
				this.ShowConfigurableParams(null);
			}
			else
			{
				this.selectedTimeOfDay = timeOfDayItem;
				this.SetHighlight(sender.transform, this.HighlightTimeOfDay, this.highlightTimeOfDayLocalScale);
				this.ShowConfigurableParams(timeOfDayItem);
			}
			Useful.PlayClickButtonSound();
		}
	}

	private void OnSelectCustomItem(GameObject sender)
	{
		UIButtonMessage button = sender.GetComponent<UIButtonMessage>();
		MenuFreeFlight.CustomItem item = Array.Find<MenuFreeFlight.CustomItem>(this.CustomItems, (MenuFreeFlight.CustomItem c) => c.Button == button);
		if (item != null)
		{
			if (item.Lock != null)
			{
				int unlockPriceCoins;
				this.missionsMng.FindUnlock(item.UnlockId, out unlockPriceCoins);
				string gender;
				// Depends on enum order: every type up to ItemSlipperyRunways is labelled "ITEM",
				// and the rest get an empty label.
				if (item.ItemType <= FFParamType.ItemSlipperyRunways)
				{
					gender = "ITEM";
				}
				else
				{
					gender = string.Empty;
				}
				this.uiManager.ShowMessageUnlock(gender, item.Name, unlockPriceCoins);
				this.crtItemForUnlock = item;
			}
			else
			{
				bool isUsed = !item.IsUsed;
				item.IsUsed = isUsed;
				// Only the entry whose panel is open gets the value. ShowConfigurableParams shows
				// only the add-ons whose type matches one of that entry's parameters, so a visible
				// button always finds one.
				FFParam itemParam = Array.Find<FFParam>(this.selectedConfigurable.Params, (FFParam p) => p.PType == item.ItemType);
				itemParam.PValue = ((!isUsed) ? string.Empty : item.UnlockId);
				if (isUsed)
				{
					// Turning on packages moves every vehicle that was set to in-transport to the
					// airport.
					this.ClearCargoForItem(item);
				}
			}
			Useful.PlayClickButtonSound();
		}
	}

	private void OnSelectAirport(GameObject sender)
	{
		this.ShowConfigurableParams(null);
		Useful.PlayClickButtonSound();
	}

	private void OnSelectLockedAirport(GameObject sender)
	{
		// Passing false leaves the highlight where it was, because a locked airport is not
		// selected.
		Airport airport = this.SelectTableItem(sender, false) as Airport;
		int unlockPriceCoins;
		this.missionsMng.FindUnlock(airport.UnlockId, out unlockPriceCoins);
		this.uiManager.ShowMessageUnlock("AIRPORT", airport.NameForUI, unlockPriceCoins);
		this.crtItemForUnlock = airport;
		this.ShowConfigurableParams(null);
		Useful.PlayClickButtonSound();
	}

	private void OnSelectRunway(GameObject sender)
	{
		this.OnSelectStartLoc(sender, MenuFreeFlight.StartLocType.OnRunway);
	}

	private void OnSelectApproach(GameObject sender)
	{
		this.OnSelectStartLoc(sender, MenuFreeFlight.StartLocType.Approach);
	}

	private void OnSelectStands(GameObject sender)
	{
		this.OnSelectStartLoc(sender, MenuFreeFlight.StartLocType.Stands);
	}

	private void OnSelectHighAbove(GameObject sender)
	{
		this.OnSelectStartLoc(sender, MenuFreeFlight.StartLocType.HighAbove);
	}

	/// <summary>
	/// The four wrappers above fix the start type. The attachment is a Path for runway and approach
	/// buttons and an Airport for the other two, matching how OnEnable built them.
	/// </summary>
	private void OnSelectStartLoc(GameObject sender, MenuFreeFlight.StartLocType locType)
	{
		this.selectedStartLoc = this.SelectTableItem(sender, true);
		this.selectedStartType = locType;
		this.ShowConfigurableParams(null);
		Useful.PlayClickButtonSound();
	}

	private MonoBehaviour SelectTableItem(GameObject sender, bool highlight = true)
	{
		// Searches parents, so a click on a child of the table item still finds the item.
		ButtonTableItem tableItem = sender.GetComponentInParent<ButtonTableItem>();
		if (highlight)
		{
			this.SetHighlight(tableItem.transform, this.HighlightLoc, this.highlightLocationLocalScale);
		}
		return tableItem.Attachement;
	}

	/// <summary>
	/// System items have no lock handling and only open their panel.
	/// </summary>
	private void OnSelectAutoSys(GameObject sender)
	{
		UIButtonMessage button = sender.GetComponent<UIButtonMessage>();
		MenuFreeFlight.ConfigurableItem item = Array.Find<MenuFreeFlight.ConfigurableItem>(this.SystemItems, (MenuFreeFlight.ConfigurableItem c) => c.Button == button);
		if (item != null)
		{
			this.ShowConfigurableParams(item);
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Keeps the highlight's local offset the same under each new parent. The scale is reapplied
	/// unless the zero default is passed.
	/// </summary>
	private void SetHighlight(Transform itemTransform, Transform highlight, Vector3 highlightLocalScale = default(Vector3))
	{
		Vector3 localPosition = highlight.localPosition;
		highlight.parent = itemTransform;
		highlight.localPosition = localPosition;
		if (highlightLocalScale != default(Vector3))
		{
			highlight.localScale = highlightLocalScale;
		}
	}

	/// <summary>
	/// A null entry hides the panel and shows the in-person note. Otherwise it picks the panel by
	/// kind, hides all add-ons, and shows only those that match the entry's parameters.
	/// </summary>
	private void ShowConfigurableParams(MenuFreeFlight.ConfigurableItem item)
	{
		if (this.InPersonNote != null)
		{
			this.InPersonNote.SetActive(item == null);
		}
		GameObject paramsPanel = this.ParamsCrtName.transform.parent.gameObject;
		this.selectedConfigurable = item;
		if (item != null)
		{
			paramsPanel.SetActive(true);
			int containerIdx = -1;
			string kind = null;
			string stats = null;
			// The subclasses are tested before ConfigurableItem because they all derive from it.
			if (item is MenuFreeFlight.AircraftItem)
			{
				containerIdx = 0;
				kind = "AIRCRAFT";
				stats = Useful.ReplaceSpeedAndFarDist(((MenuFreeFlight.AircraftItem)item).Stats);
			}
			else if (item is MenuFreeFlight.VehicleItem)
			{
				containerIdx = 1;
				kind = "VEHICLE";
				stats = Useful.ReplaceSpeedAndFarDist(((MenuFreeFlight.VehicleItem)item).Stats);
			}
			else if (item is MenuFreeFlight.TimeOfDayItem)
			{
				containerIdx = 2;
				kind = "CONDITIONS PRESET";
			}
			else if (item is MenuFreeFlight.ConfigurableItem)
			{
				// An entry missing from SystemItems gives 3 plus -1, which is 2.
				containerIdx = 3 + Array.FindIndex<MenuFreeFlight.ConfigurableItem>(this.SystemItems, (MenuFreeFlight.ConfigurableItem c) => object.ReferenceEquals(c, item));
			}
			foreach (MenuFreeFlight.CustomItem customItem in this.CustomItems)
			{
				customItem.Show(false);
			}
			foreach (FFParam param in item.Params)
			{
				MenuFreeFlight.CustomItem[] matching = Array.FindAll<MenuFreeFlight.CustomItem>(this.CustomItems, (MenuFreeFlight.CustomItem c) => c.ItemType == param.PType);
				if (matching.Length > 0)
				{
					if (matching.Length == 1)
					{
						matching[0].Show(true);
						matching[0].IsUsed = param.HasValue;
					}
					else
					{
						// When several add-ons share a type, only those whose Name contains the
						// entry's Name are shown. An add-on is turned off on an empty value and
						// turned on only when the value equals its UnlockId, so the others keep
						// their previous state.
						foreach (MenuFreeFlight.CustomItem customItem in matching)
						{
							if (customItem.Name.Contains(item.Name))
							{
								customItem.Show(true);
								if (!param.HasValue)
								{
									customItem.IsUsed = false;
								}
								else if (customItem.UnlockId == param.PValue)
								{
									customItem.IsUsed = true;
								}
							}
						}
					}
				}
			}
			if (kind != null)
			{
				this.ParamsCrtName.text = string.Format("'{0}' {1}", item.Name, kind);
			}
			else
			{
				this.ParamsCrtName.text = item.Name;
			}
			// Every container is updated, so exactly the one at containerIdx is shown.
			for (int l = 0; l < this.ParamsContainers.Length; l++)
			{
				this.ParamsContainers[l].Show(l == containerIdx, stats);
			}
		}
		else
		{
			paramsPanel.SetActive(false);
		}
	}

	private void ClearCargoForItem(MenuFreeFlight.BaseItem item)
	{
		// Keeps the hold to either a vehicle or packages. A vehicle clears the packages parameter
		// and its toggle, and records itself in vehicleInCargo. Packages move every vehicle set to
		// in-transport to the airport.
		if (item is MenuFreeFlight.VehicleItem)
		{
			FFParam packagesParam = Array.Find<FFParam>(this.selectedAircraft.Params, (FFParam p) => p.PType == FFParamType.ItemPlanePackages);
			if (packagesParam != null)
			{
				packagesParam.PValue = string.Empty;
				MenuFreeFlight.CustomItem customItem = Array.Find<MenuFreeFlight.CustomItem>(this.CustomItems, (MenuFreeFlight.CustomItem c) => c.ItemType == FFParamType.ItemPlanePackages);
				customItem.IsUsed = false;
			}
			this.vehicleInCargo = item.ReliablePrefabName;
		}
		else if (item is MenuFreeFlight.CustomItem && ((MenuFreeFlight.CustomItem)item).ItemType == FFParamType.ItemPlanePackages)
		{
			foreach (MenuFreeFlight.VehicleItem vehicleItem in this.VehicleItems)
			{
				FFParam locParam = vehicleItem.Params[0];
				if (locParam.PType == FFParamType.LocationTransported)
				{
					locParam.PType = FFParamType.LocationAirport;
				}
			}
		}
	}

	public override UICheckbox GetMenuCheckbox()
	{
		return this.MenuCheckbox;
	}
}
