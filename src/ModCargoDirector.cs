/*
 * Runs a cargo-loading sequence between a main aircraft and loader vehicles, either driven by the
 * player or by AI, as a phase state machine advanced in Update. PrepareBeforeMission parses the
 * mission data into the main vehicle, loaders, trigger ids and an ordered list of item transfers,
 * and registers for checkpoint events. Collecting the start checkpoint moves the phase out of
 * NotStarted. After that, door state, truck alignment, AI route callbacks and per-frame item moves
 * advance it until Ended. The item transfer list is consumed from the front in batches that share
 * the same start and destination vehicles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModCargoDirector : ModMission
{
    /// <summary>
    /// Start longitude or latitude at or above this value means the item is not added to the start
    /// bay when it is parsed.
    /// </summary>
    const float DontAddCargoParam = 999;
    /// <summary>
    /// Passed to ExecuteTransfer in place of a distance step to begin an item's transfer rather
    /// than advance it.
    /// </summary>
    const float StartTransferFlag = -1000f;

    class CargoVehicle
    {
        public int Id;
        public CargoBay CargoBay = null;
        public Controllable UserInput = null;
        public VehicleAIInput AIInput = null;

        /// <summary>
        /// Every vehicle's bay is switched to director-handled transfers. Only loaders look up an
        /// AI input component.
        /// </summary>
        public CargoVehicle(int id, Mission mission, bool isLoader)
        {
            Id = id;
            CargoBay = mission.GetComponentOfMissionObject<CargoBay>(id);
            CargoBay.HandleTransfer = global::CargoBay.TransferMode.CargoDirector;
            UserInput = CargoBay.GetComponent<Controllable>();

            if (isLoader)
                AIInput = CargoBay.GetComponent<VehicleAIInput>();
        }

        public Transform Trans { get { return CargoBay.transform; } }

		public T GetComponent<T>() where T : MonoBehaviour
		{
			return CargoBay.GetComponent<T>();
		}
    }

    class CargoTransfer
    {
        public CargoItem CargoItem = null;
        public CargoVehicle StartVehicle = null;
        public CargoVehicle DestVehicle = null;
        public CargoVehicle MovingVehicle = null;
        public float DestLongitude;
        public float DestLatitude;

        /// <summary>
        /// prms layout: [1] item id, [2] start vehicle id, [3] destination vehicle id, optional
        /// [4],[5] start lon/lat, [6] start runway, and [7],[8] destination lon/lat. Missing values
        /// default to 0, with runway -1.
        /// </summary>
        public CargoTransfer(int id, string[] prms, ModCargoDirector director)
        {
            CargoItem = director.mission.GetComponentOfMissionObject<CargoItem>(id);

            int idStart = Useful.TryParseInt(prms[2]);
            int idDest = Useful.TryParseInt(prms[3]);
            float startLon = 0;
            float startLat = 0;
            float startRwy = -1;
            float destLon = 0;
            float destLat = 0;

            if (prms.Length >= 6)
            {
                startLon = Useful.TryParseFloat(prms[4]);
                startLat = Useful.TryParseFloat(prms[5]);

                if (prms.Length >= 7)
                    startRwy = Useful.TryParseFloat(prms[6]);

                if (prms.Length >= 9)
                {
                    destLon = Useful.TryParseFloat(prms[7]);
                    destLat = Useful.TryParseFloat(prms[8]);
                }
            }

            // Both ids are looked up first in main and then in loaders, so Main and Loader lines
            // must come before Item lines in the data. Whichever non-main vehicle is processed
            // last becomes MovingVehicle.
            for (int i = 0 ; i < 2 ; i++)
            {
                int idVeh = i == 0 ? idStart : idDest;
                
                CargoVehicle cv = (director.main.Id == idVeh) ? director.main :
                                   Array.Find<CargoVehicle>(director.loaders, delegate(CargoVehicle lv) { return lv.Id == idVeh; } );

                if (cv != null)
                {
                    if (i == 0)
                    {
                        StartVehicle = cv;
	                    if (startLon < DontAddCargoParam && startLat < DontAddCargoParam)
	                        cv.CargoBay.AddCargoItem(CargoItem, startLon, startLat, startRwy);
                    }
                    else
                    {
                        DestVehicle = cv;
                        DestLongitude = destLon;
                        DestLatitude = destLat;
                    }

                    if (cv != director.main)
                        MovingVehicle = cv;
                }
                else
                    Debug.LogFormat("Invalid item {0} prms ModCargoDir", id);
			}
        }

        /// <summary>
        /// A StartTransferFlag call removes the item from the start bay, starts its move to the
        /// destination bay position, and returns false. Any other call advances the move by
        /// maxDistDelta and returns true only when the item arrives and has been added to the
        /// destination bay.
        /// </summary>
        public bool ExecuteTransfer(float maxDistDelta)
        {
            if (maxDistDelta == StartTransferFlag)
            {
                StartVehicle.CargoBay.RemoveCargoItem(CargoItem);
                CargoBay db = DestVehicle.CargoBay;
                CargoItem.StartTransfer(db.GetInsideBayPositionWS(DestLongitude, DestLatitude), db.GetInsideBayDirection(CargoItem));
            }
            else if (CargoItem.UpdateTransfer(maxDistDelta))
            {
                DestVehicle.CargoBay.AddCargoItem(CargoItem, DestLongitude, DestLatitude);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Consecutive items that share both vehicles are transferred as one batch.
        /// </summary>
        public bool CheckSameTransferVehicles(CargoTransfer otherTransfer)
        {
            return StartVehicle == otherTransfer.StartVehicle && DestVehicle == otherTransfer.DestVehicle;
        }
    }

    CargoVehicle main;
    CargoVehicle[] loaders;
    List<CargoTransfer> itemTransfers;
    int triggerStartCargoId;
    List<int> triggerOperationIds;
    Vector3 leaveDestination;

    enum Phase : int
    {
        NotStarted = 0,
        SendLoader = 10,
        WaitArrive = 40,
        WaitOpen = 80,
        WaitStartTransfer = 110,
        /// <summary>
        /// Transfer phases encode the index into itemTransfers: phase minus TransferItem0 is the
        /// item being moved, so at most 41 items fit before TransferItemN.
        /// </summary>
        TransferItem0 = 120,  // TransferItemN = 120 + i
        TransferItemN = 160,
        LeaveLoader = 200,
        Ended = 250
    }

    private Mission mission;
    private PanelGame gamePanel;

    Phase phase = Phase.NotStarted;
    /// <summary>
    /// Multi-use counter: a prompt flag in player mode, a countdown before the first transfer in AI
    /// mode, and elapsed leave time in LeaveLoader.
    /// </summary>
    float phaseAnim = 0f;
    bool isFinal = false;
    bool isHandled = false;

    public ChasePoint.RoutePoint[] LoaderPoints;
    public Path SpiderPath;
	[Space(5f)] public Path LeavePath;
	public float LeaveTimeFollow = 5f;

    /// <summary>
    /// Without mod data the component disables itself and main stays null, so OnDestroy skips
    /// cleanup. Type keywords are compared case-insensitively.
    /// </summary>
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        this.mission = mission;
        gamePanel = Useful.UseGamePanel;

        int idx = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idx < 0)
        {
            enabled = false;
            return;
        }

		Mission.MsParam prm = mo.Params[idx];
		List<string> paramLines = prm.SplitMultilineValues();
		itemTransfers = new List<CargoTransfer>();

        foreach (string line in paramLines)
		{
			string[] data = prm.SplitValues(line);
			string type = data[0];

			if (String.Compare(type, "Final", true) == 0)
			{
                isFinal = true;
			}
			else if (String.Compare(type, "Player", true) == 0)
			{
                isHandled = true;
            }
            else if (String.Compare(type, "Loader", true) == 0)
			{
				// A later Loader line replaces the whole loaders array rather than appending to
				// it.
				int len = data.Length - 1;
                loaders = new CargoVehicle[len];
                for (int i = 1; i <= len; i++)
	                loaders[i - 1] = new CargoVehicle(Useful.TryParseInt(data[i]), mission, true);
			}
			else if (String.Compare(type, "Leave", true) == 0)
			{
			    if (data.Length == 4)
			    {
					leaveDestination = new Vector3(Useful.TryParseFloat(data[1]),
					Useful.TryParseFloat(data[2]), Useful.TryParseFloat(data[3]));
				}
				else
					Debug.LogFormat("Invalid leave dest prms ModCargoDir {0}", mo.UniqueId);
			}
			else
	        {
				int objId = Useful.TryParseInt(data[1]);

                if (String.Compare(type, "Main", true) == 0)
	                main = new CargoVehicle(objId, mission, false);

                else if (String.Compare(type, "Trigger", true) == 0)
		        {
                    // data[1] is the checkpoint that starts the cargo operation. The remaining ids
                    // are fired in order, one at each step in player mode or all at once at the
                    // end in AI mode.
                    triggerStartCargoId = objId;
			        int len = data.Length - 2;
                    triggerOperationIds = new List<int>(len);
			        for (int i = 0 ; i < len ; i++)
				        triggerOperationIds.Add(Useful.TryParseInt(data[i + 2]));
		        }
		        else if (String.Compare(type, "Item", true) == 0)
		        {
		            if (data.Length >= 4)
		                itemTransfers.Add(new CargoTransfer(objId, data, this));
                    else
						Debug.LogFormat("Invalid item prms ModCargoDir {0}", mo.UniqueId);
		        }
            }	
		}

        mission.AddCheckpointListener(new CheckpointEventHandler(ChangedChekpointNotification));
    }

    /// <summary>
    /// On app quit, other objects may already be destroyed, so the OnDestroy cleanup is skipped; so
    /// is it when PrepareBeforeMission found no data and set up nothing.
    /// </summary>
    private bool suppressDestroyOnAppQuit = false; 

    private void OnApplicationQuit()
    {
        suppressDestroyOnAppQuit = true;
    }

	private void OnDestroy()
	{
        if (suppressDestroyOnAppQuit || main == null)
            return;

        EnableDisableAircraftControls(true, true);
        mission.RemoveCheckpointListener(new CheckpointEventHandler(ChangedChekpointNotification));
        Useful.UsePathsManager.RegisterUnregisterPrefabPath(SpiderPath, false);
		Useful.UsePathsManager.RegisterUnregisterPrefabPath(LeavePath, false);

	}

	private void Update()
	{
        // The phase leaves NotStarted only when the start checkpoint is collected, so nothing runs
        // before that.
        if (phase == Phase.NotStarted || phase == Phase.Ended) return;

		if (isHandled)
		    UpdateHandled();
		else
            UpdateWithAI();
    }

    /// <summary>
    /// Player flow: WaitOpen → WaitArrive (board and align the truck) → WaitStartTransfer →
    /// TransferItem phases → LeaveLoader → back to WaitArrive for the next batch, or Ended once no
    /// items remain.
    /// </summary>
    private void UpdateHandled()
    {
        if (phase == Phase.WaitOpen)
        {
            Interior.DoorOperation doorStatus = main.CargoBay.GetFlatDoorStatus();

            if (doorStatus.CrtDoorState == Interior.DoorState.Open)
	        {
                // The door is jammed open so it cannot be closed during the operation. The success
                // sound plays only if the prompt was shown first (phaseAnim 1).
                doorStatus.CrtDoorState = Interior.DoorState.JammedOpen;
                if (phaseAnim == 1f)
                    PlaySuccessSound();
                NextTriggerInHandledUpdate();
                phaseAnim = 0;
                phase = Phase.WaitArrive;
            }
            else if(phaseAnim == 0f)
            {
                ShowMessage("OPEN CARGO DOOR", "Open the airplane's cargo door\nin the FLAT position.", DefAutoHide);
                phaseAnim = 1f;
            }
        }
        else if (phase == Phase.WaitArrive)
        {
            // The front item's moving vehicle is the truck for the current batch, so after a batch
            // is removed this points at the next truck.
            CargoVehicle loader = itemTransfers[0].MovingVehicle;
            if (loader.UserInput != mission.CrtControllable)
            {
                // The prompt counter rises to 1 once, and from 2 to 3 when the player gets out of
                // the truck again, so the prompt shows once each time.
                if (phaseAnim != 1f && phaseAnim != 3f)
                {
                    ShowMessage("DRIVE THE TRUCK", "Board and drive the truck.", DefAutoHide);
                    phaseAnim++;
                }
            }
            else
            {
                if (phaseAnim != 2f)
                {
                    // Only the first boarding (counter below 2) fires a trigger. Re-boarding from
                    // 3 only reshows the positioning prompt.
                    if (phaseAnim < 2f)
                        NextTriggerInHandledUpdate();
                    ShowMessage("POSITION THE TRUCK", "Align the back of the truck with\nthe airplane's cargo bay door", DefAutoHide);
                    phaseAnim = 2f;
                }

                if (loader.CargoBay.CheckAlignedWith(main.CargoBay))
                {
                    ShowMessage("TRANSFER CARGO", "Start transfering the cargo.", DefAutoHide);
                    PlaySuccessSound();
                    // The truck is locked once it is aligned and unlocked again when its batch
                    // finishes.
                    loader.UserInput.Limited = LimitedControl.ForceStop;
                    NextTriggerInHandledUpdate();
                    phase = Phase.WaitStartTransfer;
	            }
            }
        }
        else if (phase == Phase.WaitStartTransfer)
		{
	        GameObject buttonTransfer = gamePanel.UIBlocks[(int)PanelGame.UIBlock.TransferCargo];
			if (!buttonTransfer.activeSelf)
				buttonTransfer.SetActive(true);

			CargoBay cb = itemTransfers[0].MovingVehicle.CargoBay;
            // The transfer order comes from the truck's bay, not the aircraft's. The button is
            // hidden again and the front item starts moving.
            if (cb.IsTransferOrdered)
			{
				ShowMessage("WAIT", "Wait until the cargo operation is completed.", DefAutoHide);
				buttonTransfer.SetActive(false);
                phase = Phase.TransferItem0;
                BeginBatchItemsTransfer();
			}
		}
        else if (phase >= Phase.TransferItem0 && phase <= Phase.TransferItemN)
        {
			CargoVehicle loader = CompleteBatchItemsTransfer();
			if (loader != null)
			{
                PlaySuccessSound();
                loader.UserInput.Limited = LimitedControl.Unlimited;

                // A count above zero means another batch with different vehicles remains.
                if (itemTransfers.Count > 0)
				{
                    ShowMessage("REPEAT", "Drive the truck away from the cargo door\nand repeat the operation with the other truck.", DefAutoHide);
                    phase = Phase.LeaveLoader;
                }
                else
				{
                    NextTriggerInHandledUpdate();
                    ShowMessage("CARGO OPERATION COMPLETED", string.Empty, 5);
                    EnableDisableAircraftControls(true);
                    Interior.DoorOperation doorStatus = main.CargoBay.GetFlatDoorStatus();
                    // The door is set back from JammedOpen to Open, so it can be closed again.
                    doorStatus.CrtDoorState = Interior.DoorState.Open;
                    phase = Phase.Ended;
                }
			}
    	}
        else if (phase == Phase.LeaveLoader && mission.CrtControllable is PersonUserInput)
        {
            NextTriggerInHandledUpdate();
            phaseAnim = 0;
            phase = Phase.WaitArrive;
        }
    }

    /// <summary>
    /// Fires the next queued trigger and removes it from the queue. When the queue is empty nothing
    /// happens, so extra calls are harmless.
    /// </summary>
    private void NextTriggerInHandledUpdate()
    {
        if (triggerOperationIds.Count > 0)
        {
			int idx = triggerOperationIds[0];
			CheckpointTrigger trigger = mission.GetCheckpoint(idx) as CheckpointTrigger;
			if (trigger != null)
				trigger.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
			else
		        Debug.LogWarning("Invalid operation cargo trigger.");
	
			triggerOperationIds.RemoveAt(0);
		}
    }

    /// <summary>
    /// AI flow: SendLoader → WaitArrive → (OnLoaderStopWait) WaitOpen → WaitArrive →
    /// (OnLoaderArrived) transfer with a 2 s countdown → LeaveLoader → Ended.
    /// </summary>
    private void UpdateWithAI()
    {
		if (phase == Phase.SendLoader)
		{
		    VehicleAIInput ai = itemTransfers[0].MovingVehicle.AIInput;
		    if (ai != null)
		    {
			    List<ChasePoint.RoutePoint> route = ai.Route;
			    route.Clear();
				foreach (ChasePoint.RoutePoint pt in LoaderPoints)
				{
					// Every loader route point is tied to SpiderPath, which the checkpoint handler
					// has just placed at the aircraft.
					pt.PathId = SpiderPath.PathId;
					route.Add(pt);
				}
		
	            ai.SetRouteEventsReceiver(gameObject);
		        ai.ResetRouteAndPath();
	            ShowMessage("OPEN CARGO DOOR", "Open the airplane's cargo door\nin the FLAT position.", DefAutoHide);
		    }

		    phase = Phase.WaitArrive;
		}
        else if (phase == Phase.WaitArrive)
		{
		}
		else if (phase == Phase.WaitOpen)
		{
            Interior.DoorOperation doorStatus = main.CargoBay.GetFlatDoorStatus();

            if (doorStatus.CrtDoorState == Interior.DoorState.Open)
	        {
	            doorStatus.CrtDoorState = Interior.DoorState.JammedOpen;
	            ShowMessage("WAIT", "Wait until the cargo operation is completed.", DefAutoHide);
                PlaySuccessSound();
			    VehicleAIInput ai = itemTransfers[0].MovingVehicle.AIInput;
			    if (ai != null)
                    ai.ResumeAfterWait();
                phase = Phase.WaitArrive;
            }
	    }
		else if (phase >= Phase.TransferItem0 && phase <= Phase.TransferItemN)
    	{
			// OnLoaderArrived sets phaseAnim to 2, so about 2 seconds of deltaTime pass before the
			// first item starts; from then on, each frame advances the batch.
			if (phaseAnim <= 0)
			{
				CargoVehicle loaderFinal = CompleteBatchItemsTransfer();
				if (loaderFinal != null)
				{
	                VehicleAIInput ai = loaderFinal.AIInput;
				    if (ai != null)
				    { 
						// A negative PathId means the leave path has not been placed yet. It is
						// set up once at the aircraft, aimed horizontally toward leaveDestination
						// converted to world space, and given id 8000 plus the loader's id.
						if (LeavePath.PathId < 0)
						{
							Vector3 posBase = main.Trans.position;
                            Vector3 hdgVector = Useful.GetPlanarVector(Useful.UseWorldContainer.ConvertToWorldSpace(leaveDestination) - posBase);

							LeavePath.PathId = 8000 + loaderFinal.Id;
							LeavePath.transform.position = posBase;
							LeavePath.transform.rotation = Quaternion.LookRotation(hdgVector);
							LeavePath.gameObject.SetActive(true);
							Useful.UsePathsManager.RegisterUnregisterPrefabPath(LeavePath, true);
						}

						ai.Route.Clear();
				        ai.OnForwardReverse(1);
				        ai.SetNewPath(LeavePath);
				    }

					string info;
					// In a non-final operation the door is unjammed and the player is asked to
					// close it. A final operation leaves it jammed open with no text.
					if (!isFinal)
					{
			            Interior.DoorOperation doorStatus = main.CargoBay.GetFlatDoorStatus();
	                    doorStatus.CrtDoorState = Interior.DoorState.Open;
						info = "Close the cargo door.";
	                }
	                else
						info = string.Empty;

	                ShowMessage("CARGO OPERATION COMPLETED", info, DefAutoHide);
	                PlaySuccessSound();
	                phase = Phase.LeaveLoader;
	                phaseAnim = 0f;
				}
			}
			else
			{
                phaseAnim -= Time.deltaTime;

                if (phaseAnim <= 0f)
                {
                    BeginBatchItemsTransfer();
                }
			}
		}
        else if(phase == Phase.LeaveLoader)
		{
            phaseAnim += Time.deltaTime;

            // Example: with LeaveTimeFollow 5, the message is hidden and control restored once 5
            // seconds of deltaTime have built up; every remaining trigger then fires at once.
            if (phaseAnim > LeaveTimeFollow)
			{
                ShowMessage(null, null, DefAutoHide);
                EnableDisableAircraftControls(true);

				foreach (int idx in triggerOperationIds)
				{
				    CheckpointTrigger trigger = mission.GetCheckpoint(idx) as CheckpointTrigger;
				    if (trigger != null)
				        trigger.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
				    else
					    Debug.LogWarning("Invalid end cargo trigger.");
				}

                phase = Phase.Ended;
            }
		}
    }

    private void BeginBatchItemsTransfer()
    {
        itemTransfers[0].ExecuteTransfer(StartTransferFlag);
    }

    /// <summary>
    /// Moves the current item by a step of 3 × deltaTime, for example 0.05 at 60 fps. Example with
    /// three items where items 0 and 1 share vehicles: item 0 arrives, phase becomes 121 and item 1
    /// starts; when item 1 arrives, item 2 differs, so items 0–1 are removed and item 0's moving
    /// vehicle is returned.
    /// </summary>
    private CargoVehicle CompleteBatchItemsTransfer()
    {
        bool isTransferComplete = false;
        int phaseTransfer = phase - Phase.TransferItem0;

        if (itemTransfers[phaseTransfer].ExecuteTransfer(3f * Time.deltaTime))
        {
            phaseTransfer++;
            if (phaseTransfer < itemTransfers.Count)
	        {
	            if (itemTransfers[phaseTransfer].CheckSameTransferVehicles(itemTransfers[phaseTransfer - 1]))
	            {
                    phase = Phase.TransferItem0 + phaseTransfer;
                    itemTransfers[phaseTransfer].ExecuteTransfer(StartTransferFlag);
	            }
	            else
                    isTransferComplete = true;
            }
            else
                isTransferComplete = true;
        }

        if (isTransferComplete)
		{
            CargoVehicle loaderFin = itemTransfers[0].MovingVehicle;
            // phaseTransfer is the number of items finished in this batch, so only that batch is
            // removed from the front and the next batch starts at index 0.
            itemTransfers.RemoveRange(0, phaseTransfer);
            return loaderFin;
        }

        return null;
	}
    
    /// <summary>
    /// Reacts only to the start checkpoint being collected. AI mode places SpiderPath on the
    /// aircraft with id 6000 plus the first loader's id; player mode waits for the door.
    /// </summary>
    private void ChangedChekpointNotification(Checkpoint cp)
    {
        if (cp.Id == triggerStartCargoId && cp.IsCollected == Checkpoint.Collected.Yes)
        {
            if (!isHandled)
			{
				Transform t = main.Trans;
				SpiderPath.PathId = 6000 + loaders[0].Id;
                SpiderPath.transform.position = t.position;
				SpiderPath.transform.rotation = t.rotation;
				SpiderPath.gameObject.SetActive(true);
				Useful.UsePathsManager.RegisterUnregisterPrefabPath(SpiderPath, true);

	            phase = Phase.SendLoader;
			}
			else
            {
                phase = Phase.WaitOpen;
                phaseAnim = 0;
            }

            EnableDisableAircraftControls(false);
        }
    }

	/// <summary>
	/// With onDestroy set, only the UI state is restored; the full stop and camera changes are
	/// skipped.
	/// </summary>
	private void EnableDisableAircraftControls(bool enable, bool onDestroy = false)
	{
        if (!onDestroy)
        {
		    ((AircraftUserInput)main.UserInput).FullStop(!enable);

            if (!isHandled)
			{
                if (!enable)
		        {
					// In AI mode the cargo camera pivot is re-parented to the current truck with
					// the same local offset, then the camera keeps tracking the aircraft. Enabling
					// again resets the camera views.
					CamViews aircraftViews = main.GetComponent<CamViews>();
					CamPivot viewsPivot = aircraftViews.FindCamPivotByFlavour(CamPivot.Flavour.Cargo_Load);
	
		            Vector3 pivotLocalPos = viewsPivot.transform.localPosition;
		            CargoVehicle truck = itemTransfers[0].MovingVehicle;
		            viewsPivot.transform.parent = truck.Trans;
		            viewsPivot.transform.localPosition = pivotLocalPos;
	
					gamePanel.Cams.ResetCamViews(aircraftViews, CamPivot.Flavour.Cargo_Load, CamPivot.Category.CargoTransfer);
					gamePanel.Cams.SetTrackOther(main.Trans, 0f, true);
		        }
		        else
					gamePanel.ResetCamViews(null, CamPivot.Flavour.Invalid, CamPivot.Category.Undefined);
            }
        }

	    ControlStatusUI cst = enable ? ControlStatusUI.Enabled : ControlStatusUI.DisabledGlass;
		main.UserInput.StateUI = cst;
		gamePanel.EnableDisableAircraftUI(cst);
	}

    const float DefAutoHide = 100;

	/// <summary>
	/// A null title hides the current message instead of showing one.
	/// </summary>
	private void ShowMessage(string title, string msg, float time = DefAutoHide)
	{
	    if (title == null)
	        gamePanel.MsgDisplay.HideMessage();
	    else
	    	gamePanel.MsgDisplay.ShowMessage(title, msg, time);
	}

	private void PlaySuccessSound()
	{
        gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.Success);
	}

    /// <summary>
    /// Sets WaitOpen, after which the AI flow waits for the player to open the cargo door.
    /// </summary>
    private void OnLoaderStopWait()
    {
        phase = Phase.WaitOpen;
    }

    /// <summary>
    /// Starts the first transfer phase with a 2-second countdown before the first item moves.
    /// </summary>
    private void OnLoaderArrived()
    {
        phaseAnim = 2f;
        phase = Phase.TransferItem0;
    }
}
