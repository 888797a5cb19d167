using UnityEngine;
using System;

/// <summary>
/// Runs one mission at a time (the main menu's background mission, free flight, the missions),
/// keeps the wings (the game's coins: current, total earned, purchased) and the unlocks bought
/// with them.
/// </summary>
public class MissionsManager : MonoBehaviour
{
	/// <summary>
	/// Sizes the free flight menu needs to load a vehicle into an aircraft's bay [m].
	/// </summary>
	[Serializable]
	public class VehiclePrepPrms
	{
		public string Name;					// prefab name (the menu item's ReliablePrefabName)
		public float Length;
		public float CargoSpace;				// length of the bay (0: no bay)
		public float CargoMinLongitude;
		public float CargoMaxLongitude;
	}

	[Serializable]
	public class UnlockItem
	{
		public string Id;
		public int Price;
	}

	static readonly string UnlockKeyPrefix = "Unlocked_";

	public Mission MenuMission;
	public Mission FreeFlightMission;
	public Mission[] Missions;
	public Transform TempMissionContainer;
	public CheckpointFree MarkerCP;
	[Space(5)]
	public VehiclePrepPrms[] VehiclePreps;
	public UnlockItem[] Unlocks;
	public string InPersonUnlockId;
	[Space(5)]
	public bool ResetFunds;					// testing: start from DefaultStartFunds
	public int DefaultStartFunds = 500;

	private UIManager manager;


	public Mission CrtMission { get; private set; }

	/// <summary>
	/// 0 while the mission runs, positive once won, negative once lost.
	/// </summary>
	public int MissionOver { get; private set; }

	public int LatestEarningsTotal { get; private set; }

	// Wings
	public int CrtW { get; private set; }
	public int TotalW { get; private set; }
	public int PurchasedW { get; private set; }


	private void Awake()
	{
		if (TempMissionContainer == null)
		{
			TempMissionContainer = new GameObject("TempMission").transform;
			TempMissionContainer.parent = transform;
		}
		Useful.UseTempMissionTransform = TempMissionContainer;
	}


	public void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
		if (MarkerCP != null)
		{
			MarkerCP.gameObject.SetActive(false);
		}
	}


	//
	// Wings
	//

	public void ResetInitialW(int crt, int total, int purchased)
	{
		CrtW = crt;
		TotalW = total;
		PurchasedW = purchased;
		if (manager != null)
		{
			manager.RefreshWings();
		}
	}


	/// <summary>
	/// Adds (or, negative, spends) wings and saves them; earnings add to the total, purchases to
	/// the purchased wings.
	/// </summary>
	public void AddW(int amount, bool purchased)
	{
		CrtW += amount;
		AdsSystem ads = manager.AdsSystem;
		ads.SaveCrtVal(CrtW);
		if (amount > 0)
		{
			TotalW += amount;
			ads.SaveTotVal(TotalW);
			if (purchased)
			{
				PurchasedW += amount;
				ads.SavePurVal(PurchasedW);
			}
		}
		manager.RefreshWings();
	}


	//
	// Unlocks
	//

	public VehiclePrepPrms FindVehiclePrep(string prefabName)
	{
		return Array.Find(VehiclePreps, (VehiclePrepPrms v) => v.Name == prefabName);
	}


	/// <summary>
	/// Index of the unlock in Unlocks (and its price), or -1 (price 0).
	/// </summary>
	public int FindUnlock(string unlockId, out int price)
	{
		int idx = Array.FindIndex(Unlocks, (UnlockItem u) => u.Id == unlockId);
		price = idx >= 0 ? Unlocks[idx].Price : 0;
		return idx;
	}


	/// <summary>
	/// Unlocked for an item without unlock (empty id), one bought before or one that costs nothing.
	/// With doUnlock, a locked item is bought when the wings suffice: ToUnlock then tells the
	/// purchase went through.
	/// </summary>
	public ActionUnlock CheckSavedUnlockStatus(string unlockId, bool doUnlock)
	{
		if (string.IsNullOrEmpty(unlockId) || PlayerPrefs.GetInt(UnlockKeyPrefix + unlockId, 0) > 0)
		{
			return ActionUnlock.Unlocked;
		}

		int price;
		if (FindUnlock(unlockId, out price) >= 0 && price <= 0)
		{
			return ActionUnlock.Unlocked;
		}

		if (doUnlock && price > 0 && CrtW >= price)
		{
			AddW(-price, false);
			PlayerPrefs.SetInt(UnlockKeyPrefix + unlockId, 1);
			return ActionUnlock.ToUnlock;
		}

		return ActionUnlock.Locked;
	}


	//
	// Missions
	//

	public Mission FindMission(string missionName)
	{
		return Array.Find(Missions, (Mission m) => m.Name == missionName);
	}


	/// <summary>
	/// Ends the current mission and starts the given one (it becomes Useful.UseCrtMission).
	/// </summary>
	public void StartMission(Mission mission)
	{
		EndCrtMission();

		CrtMission = mission;
		MissionOver = 0;
		LatestEarningsTotal = 0;
		mission.MissionsMng = this;
		Useful.UseCrtMission = mission;
		mission.StartMission();
	}


	/// <summary>
	/// Destroys the current mission's objects. The mission stays Useful.UseCrtMission until the
	/// next one starts, for the objects that run until the end of the frame.
	/// </summary>
	public void EndCrtMission()
	{
		if (CrtMission != null)
		{
			CrtMission.EndMission();
		}
		if (MarkerCP != null)
		{
			MarkerCP.gameObject.SetActive(false);
		}
		Useful.RemoveSoundSource(null, Useful.UseTimeWeatherMng.WindySoundClip);
	}


	/// <summary>
	/// Ends the running mission as won (earning its reward) or lost, once; its controllables are
	/// disabled and the UI shows the end.
	/// </summary>
	public void OnMissionOver(bool success)
	{
		if (CrtMission == null || MissionOver != 0)
		{
			return;
		}

		MissionOver = success ? 1 : -1;
		LatestEarningsTotal = success ? CrtMission.Reward : 0;
		if (LatestEarningsTotal > 0)
		{
			AddW(LatestEarningsTotal, false);
		}

		foreach (Controllable controllable in CrtMission.Controllables)
		{
			if (controllable != null)
			{
				controllable.DisableOnMissionEnded();
			}
		}

		manager.OnMissionOver(success);
	}
}
