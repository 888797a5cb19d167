/*
 * Keeps a vehicle's cargo items in a list ordered from front to back by longitude along
 * Pivot.forward, with latitude along Pivot.right. It drives three movements: airdrop slide-out
 * through the rear, transfer between two aligned bays, and removal. BeginCargoDrop starts drops
 * from the rear of the list, and LateUpdate then advances every dropping item each frame, starts
 * items behind it in the same row, and sets the flat door state. A transfer order either sets a
 * flag for a mission-specific director or starts a coroutine that moves all items from the fuller
 * bay into the other. cleanRigidParams is 1 when the pivot came from the proxy colliders, -1 when
 * a rigidbody reset is due in the next LateUpdate, and 0 otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class CargoBay : ExplicitInitBehaviour
{
	#region Types
	public enum Entrance : int
	{
		Front = 0,
		Back,
		Both
	}

	public enum TransferMode : int
	{
		Unplanned = 0,
		/// <summary>
		/// Also makes LateUpdate skip drop processing while the transfer coroutine is moving items.
		/// </summary>
		UnplannedNow,		// active only during instantaneous transfer
		CargoDirector = 10	// wait for order from some mission-specific entity
	}
	#endregion

	#region Constants
	public const float SpeedTransfer = 3f;					// [meters per second]
	/// <summary>
	/// Marks that no dropping item has been seen yet in a LateUpdate pass; real rows are -1, 0 or
	/// 1.
	/// </summary>
	private const int FlagUnknownRowDrop = 10;
	#endregion

	#region Fields
	public Transform Pivot;									// place where to align cargo axis
	public float DistFront;									// [proxy units]
	public float DistBack;									// [proxy units]
	public float Width;										// [proxy units]
	public float LengthRamp;								// [proxy units]
	public float LengthFlat;								// [proxy units]
	public Entrance Entry;
	[Space(5f)]
	public TransferMode HandleTransfer;
	[Space(5f)]
	public PhysSystem PhysSystem;							// physical instance tied with bay
	public Interior Interior;								// for better integration with vehicle interior
	[Space(5f)]
	public List<CargoItem> Items;
	/// <summary>
	/// -1 until the first refresh, which then takes every item.
	/// </summary>
	private int numItemsToDrop = -1;
	private int cleanRigidParams;
	/// <summary>
	/// Set by an order in CargoDirector mode; read and cleared through IsTransferOrdered.
	/// </summary>
	private bool transferOrder;
	#endregion



	#region API Properties
	public float DistTotal { get { return DistFront + DistBack; } }
	public string RouteFlag { get { return Entry==Entrance.Back ? "Reverse" : "Forward"; } }
	public Vector3 DropOutFullVelocity
	{
		// Vehicle velocity plus SpeedDropOut pointing out of the rear of the bay.
		get { return PhysSystem.Velocity - Pivot.forward*(CargoItem.SpeedDropOut); }
	}
	public int NumItemsToDrop { get { return numItemsToDrop; } }
	/// <summary>
	/// Reading clears the flag, so each order is reported true only once.
	/// </summary>
	public bool IsTransferOrdered
	{
		get
		{
			if(transferOrder)
			{
				transferOrder = false;
				return true;
			}
			return false;
		}
	}
	#endregion



	public override void ExplicitInit()
	{
		if(initialized)
			return;

		// Without an assigned pivot, the cargo-bay extra pivot of the proxy colliders is used, and
		// the bay then syncs that pivot's visibility with the interior in LateUpdate.
		if(Pivot == null)
		{
			ProxyColliders proxyColl = PhysSystem.ProxyColl;

			if(proxyColl != null)
			{
				Pivot = proxyColl.FindExtraPivot(ProxyColliders.ExtraPivotType.CargoBay);
				cleanRigidParams = 1;
			}
		}

		// The list is recreated here, so any items assigned beforehand are dropped.
		Items = new List<CargoItem>();

		initialized = true;
	}

	private void Awake()
	{
		ExplicitInit();
	}

	private void LateUpdate()
	{
		// An add or remove on a bay in state 0 requests one rigidbody reset here, then returns to
		// 0.
		if(cleanRigidParams < 0)
		{
			PhysSystem.ResetRigidbodyParams();
			cleanRigidParams = 0;
		}
		else if(cleanRigidParams == 1)
		{
			bool newVisible = Interior.IsInteriorVisible;

			if(newVisible != Pivot.gameObject.activeSelf)
				Pivot.gameObject.SetActive(newVisible);
		}


		if(HandleTransfer == TransferMode.UnplannedNow)
			return;

		float dt = Time.deltaTime;
		int changedDrops = 0;
		// Holds the sentinel, the row shared by all dropping items seen so far, or 0 once rows
		// differ or one is centred; 0 makes every later item start dropping.
		float commonRow = FlagUnknownRowDrop;

		// Index 0 is the front. Items behind a dropping one start too if they share its row; for
		// example, rows [1 dropping, 1, -1, 0] start the second item, skip the third, and the
		// centred fourth sets 0 so everything after it starts.
		for(int i=0; i<Items.Count; i++)
		{
			CargoItem item = Items[i];

			if(item.InDropOut)
			{
				if(item.UpdateDropOut(dt, -Pivot.forward))
					changedDrops = Mathf.Max(1, changedDrops);
				else
					changedDrops = 2;

				float row = item.CrtRow;

				if(commonRow == FlagUnknownRowDrop)
					commonRow = row;
				else if(commonRow != row)
					commonRow = 0;
			}
			else if(commonRow != FlagUnknownRowDrop)
			{
				float row = item.CrtRow;

				if(row == 0)
					commonRow = 0;

				if(row == commonRow || commonRow == 0)
				{
					item.StartDropOut();

					if(item.UpdateDropOut(dt, -Pivot.forward))
						changedDrops = Mathf.Max(1, changedDrops);
					else
						changedDrops = 2;
				}
			}
		}

		// UpdateDropOut returns true when an item finished, giving 1; any item still sliding gives
		// 2, so the door stays jammed open until every updated item is out, then is set to Open.
		if(changedDrops > 0)
		{
			Interior.DoorOperation doorOp = GetFlatDoorStatus();

			if(changedDrops == 1)
				doorOp.CrtDoorState = Interior.DoorState.Open;
			else if(doorOp.CrtDoorState != Interior.DoorState.JammedOpen)
				doorOp.CrtDoorState = Interior.DoorState.JammedOpen;
		}
	}

	/// <summary>
	/// Registers the item in this bay and inserts it so Items stays in descending longitude.
	/// </summary>
	private void SetCargoItemInside(CargoItem item, float longitude, float latitude, bool asChild)
	{
		item.InsideCargoBay = this;

		item.CrtLongitude = longitude;
		item.CrtLatitude = latitude;

		int i = 0;
		int numElts = Items.Count;

		// Inserted before the first item with equal or smaller longitude; longitudes [5, 2] plus 3
		// give [5, 3, 2], and 1 is appended.
		for(; i < numElts; i++)
		{
			if(longitude >= Items[i].CrtLongitude)
			{
				Items.Insert(i, item);
				break;
			}
		}

		if(i == numElts)
			Items.Add(item);

		if(asChild)
		{
			item.transform.parent = Pivot;
			// Local X is latitude and local Z is longitude, on the pivot's plane.
			item.transform.localPosition = new Vector3(latitude, 0f, longitude);
		}
	}
			
	public void AddCargoItem(CargoItem item, float longitude, float latitude, float direction=-1)
	{
		SetCargoItemInside(item, longitude, latitude, true);

		// A negative direction keeps the item's facing, snapped to 0 or 180 degrees depending on
		// whether it points with or against the pivot.
		if(direction < 0)
		{
			if(Vector3.Dot(item.transform.forward, Pivot.forward) > 0)
				item.transform.localEulerAngles = Vector3.zero;
			else
				item.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
		}
		else
		{
			item.transform.localEulerAngles = new Vector3(0f, direction, 0f);
		}

		// Bays whose pivot came from the proxy colliders (state 1) never request the reset.
		if(cleanRigidParams == 0)
			cleanRigidParams = -1;
	}

	public void AddCargoItem(CargoItemVehicle item)
	{
		// Vehicle items are not parented; their coordinates are the projections of the vehicle's
		// proxy position onto the pivot's forward and right axes.
		Vector3 worldPos = item.Vehicle.GetPosOnProxy(true);
		Vector3 deltaPos = worldPos - Pivot.position;

		SetCargoItemInside(item, Vector3.Dot(Pivot.forward, deltaPos), Vector3.Dot(Pivot.right, deltaPos), false);
	}

	public void RemoveCargoItem(CargoItem item)
	{
		if(Items.Remove(item))
		{
			// Only items parented to the pivot are moved to the temporary mission transform;
			// vehicle items keep their parent.
			if(item.transform.parent == Pivot)
				item.transform.parent = Useful.UseTempMissionTransform;

			item.InsideCargoBay = null;
		}

		if(cleanRigidParams == 0)
			cleanRigidParams = -1;
	}

	public Vector3 GetInsideBayPositionWS(float longitude, float latitude)
	{
		return Pivot.TransformPoint(latitude, 0f, longitude);
	}

	public Vector3 GetInsideBayDirection(CargoItem item)
	{
		Vector3 dir = Pivot.forward;

		return Vector3.Dot(item.transform.forward, dir) > 0 ? dir : -dir;
	}

	public float GetDropOutDistance(CargoItem item)
	{
		// Slide length before tilting starts: longitude 1, DistBack 3 and LengthFlat 2 give 6.
		return item.CrtLongitude + DistBack + LengthFlat;
	}

	public Interior.DoorOperation GetFlatDoorStatus()
	{
		if(Interior == null)
			return null;

		return Interior.FindDoor(Interior.StandardFlatDoorName);
	}

	public Interior.DoorOperation GetRampDoorStatus()
	{
		if(Interior == null)
			return null;

		return Interior.FindDoor(Interior.StandardRampDoorName);
	}

	/// <summary>
	/// The flat door is checked first and counts as open when missing; a missing ramp door counts
	/// as closed. Open, jammed open, or opening when includeOpeningNow is set, all count as open.
	/// </summary>
	public bool IsRampOrFlatDoorOpen(bool includeOpeningNow, bool checkRamp=true, bool checkFlat=true)
	{
		if(checkFlat)
		{
			Interior.DoorOperation doorOp = GetFlatDoorStatus();

			if(doorOp == null)
				return true;

			if(doorOp.CrtDoorState == Interior.DoorState.Open
			|| doorOp.CrtDoorState == Interior.DoorState.JammedOpen
			|| (includeOpeningNow && doorOp.CrtDoorState == Interior.DoorState.Opening) )
				return true;
		}

		if(checkRamp)
		{
			Interior.DoorOperation doorOp = GetRampDoorStatus();

			if(doorOp == null)
				return false;

			return doorOp.CrtDoorState == Interior.DoorState.Open
						|| doorOp.CrtDoorState == Interior.DoorState.JammedOpen
						|| (includeOpeningNow && doorOp.CrtDoorState == Interior.DoorState.Opening);
		}

		return false;
	}

	/// <summary>
	/// Treats the other system as a circle with radius half its Z dimension and tests overlap with
	/// the ramp zone: within half Width sideways and between DistBack and DistBack + LengthRamp
	/// behind the pivot.
	/// </summary>
	public bool CheckObstructingEntrance(PhysSystem physSystem)
	{
		// check Lateral (dimension OZ)

		Vector3 otherPos = physSystem.Position;
		float otherRad = 0.5f*physSystem.Dimensions.z;

		// For example, Width 4, radius 1 and lateral distance 2.5 give 1.5, not above 2, so the
		// longitudinal test still runs.
		float lateralDist = Mathf.Abs(Vector3.Dot(Pivot.right, otherPos - Pivot.position));

		if(lateralDist - otherRad > Width*0.5f)
			return false;

		// check Longitudinal (dimension OX)

		float longitudinalDist = -Vector3.Dot(Pivot.forward, otherPos-Pivot.position);

		if(longitudinalDist + otherRad < DistBack || longitudinalDist - otherRad > DistBack+LengthRamp)
			return false;

		return true;
	}

	/// <summary>
	/// Force-stops both vehicles and jams both flat doors open for the transfer. Every item then
	/// moves to the mirrored spot in the other bay, its longitude and latitude negated. Afterwards
	/// both bays are ready to drop all droppable items, doors are set Open and controls are
	/// released.
	/// </summary>
	private System.Collections.IEnumerator ExecuteUnplannedTransfer(CargoBay otherCargoBay)
	{
		HandleTransfer = TransferMode.UnplannedNow;

		// stop vehicles and open doors
		Controllable thisControllable = GetComponent<Controllable>();
		Controllable otherControllable = otherCargoBay.GetComponent<Controllable>();

		thisControllable.Limited = LimitedControl.ForceStop;
		otherControllable.Limited = LimitedControl.ForceStop;

		Interior.DoorOperation doorOpThis = GetFlatDoorStatus();

		if(doorOpThis != null)
			doorOpThis.CrtDoorState = Interior.DoorState.JammedOpen;

		Interior.DoorOperation doorOpOther = otherCargoBay.GetFlatDoorStatus();

		if(doorOpOther != null)
			doorOpOther.CrtDoorState = Interior.DoorState.JammedOpen;

		// realize transfer process

		CargoBay fromCargoBay, toCargoBay;

		// On equal counts the other bay is the source.
		if(Items.Count > otherCargoBay.Items.Count)
		{
			fromCargoBay = this;
			toCargoBay = otherCargoBay;
		}
		else
		{
			fromCargoBay = otherCargoBay;
			toCargoBay = this;
		}

		List<CargoItem> transferItems = new List<CargoItem>(fromCargoBay.Items.Count);

		// Walking backwards keeps removal from shifting indices not yet visited.
		for(int i = fromCargoBay.Items.Count-1; i >= 0; i--)
		{
			CargoItem item = fromCargoBay.Items[i];

			fromCargoBay.RemoveCargoItem(item);

			item.StartTransfer
			(	toCargoBay.GetInsideBayPositionWS(-item.CrtLongitude, -item.CrtLatitude),
				toCargoBay.GetInsideBayDirection(item)
			);

			transferItems.Add(item);
		}

		// stay-loop until all items are transferred

		do
		{
			// complete each frame
			yield return 0;

			// Runs after each frame's wait; at 3 per second and a 0.02 s frame every item moves up
			// to 0.06.
			float distDelta = SpeedTransfer * Time.deltaTime;

			for(int i = transferItems.Count-1; i >= 0; i--)
			{
				CargoItem item = transferItems[i];

				if(item.UpdateTransfer(distDelta))
				{
					// CrtLongitude and CrtLatitude still hold the source coordinates, so negating
					// them again matches the destination given to StartTransfer.
					toCargoBay.AddCargoItem(item, -item.CrtLongitude, -item.CrtLatitude);
					transferItems.RemoveAt(i);
				}
			}
		}
		while(transferItems.Count > 0);

		// int.MaxValue is clamped to the item count, then capped by the items that can drop.
		fromCargoBay.RefreshNumItemsCanDrop(int.MaxValue);
		toCargoBay.RefreshNumItemsCanDrop(int.MaxValue);

		// close and go free

		if(doorOpThis != null)
			doorOpThis.CrtDoorState = Interior.DoorState.Open;

		if(doorOpOther != null)
			doorOpOther.CrtDoorState = Interior.DoorState.Open;

		thisControllable.Limited = LimitedControl.Unlimited;
		otherControllable.Limited = LimitedControl.Unlimited;

		HandleTransfer = TransferMode.Unplanned;
	}

	public bool CheckAlignedWith(CargoBay otherCargoBay, float deviationLimit=1f)
	{
		// check Lateral (dimension OZ)

		Vector3 edgeToEdgeVector = Pivot.position - otherCargoBay.Pivot.position;
		float dist = Vector3.Dot(Pivot.right, edgeToEdgeVector);

		// Pivots must lie within deviationLimit of each other sideways, 1 by default.
		if(dist < -deviationLimit || dist > deviationLimit)
			return false;

		// check Longitudinal (dimension OX)

		dist = Vector3.Dot(Pivot.forward, edgeToEdgeVector);

		// This pivot must be ahead of the other's along this forward axis, by at most both bays'
		// DistBack + LengthFlat plus 0.2; with 3 and 2 on each side the limit is 10.2.
		if(dist < 0 || dist > DistBack+LengthFlat+otherCargoBay.DistBack+otherCargoBay.LengthFlat+0.2f)
			return false;

		// the bays are aligned

		return true;
	}

	/// <summary>
	/// In Unplanned mode, searches aircraft and vehicle colliders within 10 of the point DistBack +
	/// LengthFlat behind the pivot. A candidate qualifies only when exactly one of the two bays
	/// holds items, none of them a vehicle, the bays are aligned and its flat door is open. The
	/// first candidate that qualifies starts the transfer.
	/// </summary>
	private void OnReceiveCargoTransferOrder()
	{
		if(HandleTransfer == TransferMode.CargoDirector)
		{
			transferOrder = true;
			Useful.PlayClickButtonSound();
			return;
		}

		if(HandleTransfer != TransferMode.Unplanned)
			return;

		WarningsDisplay.WarnType mainError = WarningsDisplay.WarnType.CantTransferNoOther;

		// Passing false for checkRamp limits the test to the flat door.
		if(IsRampOrFlatDoorOpen(false, false))
		{
			Collider[] otherColliders = Physics.OverlapSphere(Pivot.position - Pivot.forward*(DistBack+LengthFlat), 10f,
																	1 << Useful.AircraftLayer | 1 << Useful.VehiclesLayer);

			// Each rejected candidate overwrites mainError, so the warning shown comes from the
			// last candidate checked.
			for(int i = otherColliders.Length-1; i >= 0; i--)
			{
				CargoBay other = otherColliders[i].GetComponentInParent<CargoBay>();

				if(other == null || other == this)
					continue;

				// cannot transfer to full cargo

				if(Items.Count>0)
				{
					if(other.Items.Count > 0)
					{
						mainError = WarningsDisplay.WarnType.CantTransferNoSpace;
						continue;
					}
					else if(Items.Find((item)=>item is CargoItemVehicle) != null)	// only single vehicle at once
					{
						mainError = WarningsDisplay.WarnType.CantTransferNoSpace;
						continue;
					}
				}
				else
				{
					if(other.Items.Count > 0)
					{
						if(other.Items.Find((item)=>item is CargoItemVehicle) != null)	// only single vehicle at once
						{
							mainError = WarningsDisplay.WarnType.CantTransferNoSpace;
							continue;
						}
					}
					else
						continue;
				}

				// check angle and distance

				if(CheckAlignedWith(other))
				{
					// check flat door

					if(other.IsRampOrFlatDoorOpen(false, false))
					{
						Useful.PlayClickButtonSound();
						StartCoroutine(ExecuteUnplannedTransfer(other));
						return;
					}
					else
						mainError = WarningsDisplay.WarnType.CantTransferFlatClosed;
				}
				else
					mainError = WarningsDisplay.WarnType.CantTransferNotAligned;
			}
		}
		else
			mainError = WarningsDisplay.WarnType.CantTransferFlatClosed;

		Useful.UseWarningMessage(mainError);
	}

	/// <summary>
	/// An explicit count is clamped to 0..Count; the default keeps the previous value, or takes all
	/// items while it is still -1. The result is then capped by the items that can be airdropped
	/// and are not dropping or transferring; preferring 5 with 3 items, 2 of them idle and
	/// droppable, gives 2.
	/// </summary>
	public void RefreshNumItemsCanDrop(int preferredNumItems = int.MinValue)
	{
		if(preferredNumItems != int.MinValue)
			numItemsToDrop = Mathf.Clamp(preferredNumItems, 0, Items.Count);
		else if(numItemsToDrop < 0)
			numItemsToDrop = Items.Count;

		int numItemsCanDrop = 0;

		foreach(CargoItem item in Items)
		{
			if(!item.CanBeAirdropped | item.InDropOut || item.InTransfer)
				continue;

			numItemsCanDrop++;
		}

		numItemsToDrop = Mathf.Min(numItemsToDrop, numItemsCanDrop);
	}

	/// <summary>
	/// Needs at least 2 of ground distance and an open flat door. Walking from the rear, a
	/// non-droppable item blocks its side, or both sides and the rest of the scan when centred. A
	/// droppable side item is skipped while its side is blocked, and a droppable centred item stops
	/// the scan if either side is blocked.
	/// </summary>
	public bool BeginCargoDrop()
	{
		if(PhysSystem.GroundDist < 2f)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
			return false;
		}

		if(! IsRampOrFlatDoorOpen(false, false))
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
			return false;
		}

		// start drop process (by invocating CargoItem methods) from back to front

		int numDrops = 0;
		bool noMovingLeft = true;	// no readyToFall items on left
		bool noMovingRight = true;	// no readyToFall items on right

		// Rear to front: [right non-droppable, left droppable, centred droppable] starts the left
		// item, then the centred one stops the scan because the right is blocked.
		for(int i = Items.Count-1; i >= 0 && numDrops < numItemsToDrop; i--)
		{
			CargoItem item = Items[i];

			if(item.InDropOut)
				continue;

			float row = item.CrtRow;

			if(item.CanBeAirdropped)
			{
				if(row == 0f)
				{
					if(!noMovingLeft || !noMovingRight)
						break;
				}
				else if( row < 0f ? !noMovingLeft : !noMovingRight)
					continue;

				item.StartDropOut(false);
				numDrops++;
			}
			else if(row == 0f)
			{
				noMovingLeft = false;
				noMovingRight = false;
				break;
			}
			else if(row < 0f)
				noMovingLeft = false;
			else
				noMovingRight = false;
		}

		// A warning is given only when drops were requested but none could start.
		if(numDrops == 0)
		{
			if(numItemsToDrop>0)
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);

			return false;
		}

		// The items just started are now dropping, so the refresh lowers the count to what is
		// still droppable.
		RefreshNumItemsCanDrop();
		return true;
	}

	/// <summary>
	/// Applies the same side-blocking rules to one item, scanning only the items behind it.
	/// Droppable or dropping items never block, and a centred item needs both sides clear.
	/// </summary>
	public bool CanItemBeDroppedNow(CargoItem itemToDrop)
	{
		if(PhysSystem.GroundDist < 2f)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
			return false;
		}

		if(! IsRampOrFlatDoorOpen(false, false))
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
			return false;
		}

		bool noMovingLeft = true;
		bool noMovingRight = true;

		for(int i = Items.Count-1; i >= 0; i--)
		{
			CargoItem item = Items[i];

			if(item == itemToDrop)
				break;

			if(item.CanBeAirdropped | item.InDropOut)
				continue;

			float row = item.CrtRow;

			if(row == 0f)
			{
				noMovingLeft = false;
				noMovingRight = false;
				break;
			}
			else if(row < 0f)
				noMovingLeft = false;
			else
				noMovingRight = false;
		}

		bool ret;
		float rowSelf = itemToDrop.CrtRow;

		if(rowSelf < 0f)
			ret = noMovingLeft;
		else if(rowSelf > 0f)
			ret = noMovingRight;
		else
			ret = noMovingLeft && noMovingRight;

		if(!ret)
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);
		
		return ret;
	}
}
