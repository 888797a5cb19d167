using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's camera rig: this transform is the main camera's. It follows the current pivot of the
/// current views (CamViews of the controlled object) and keeps the player's order of camera
/// flavours (CamFlavours; those after the first Invalid are not cycled).
/// </summary>
public class FollowCams : MonoBehaviour
{
	// Event receivers slots
	public const int SlotBeforeCamMove = 0;
	public const int SlotMainCamMoved = 1;
	private const int NumSlots = 2;

	public Camera MainCamera;
	public Camera NearCamera;
	public Useful.EventReceivers[] MainCamMovedReceivers;	// the scene's own receivers of slot 1 (the water)
	[Space(5)]
	public CamPivot.Flavour[] DefaultFlavours =
	{
		CamPivot.Flavour.AttackPrimaryA, CamPivot.Flavour.Forward_Floating,
		CamPivot.Flavour.Cockpit_Captain, CamPivot.Flavour.Cockpit_Close_Captain,
		CamPivot.Flavour.Cockpit_Copilot, CamPivot.Flavour.Cockpit_Close_Copilot,
		CamPivot.Flavour.Cockpit_Center, CamPivot.Flavour.Cockpit_Instruments,
		CamPivot.Flavour.Invalid
	};
	[Space(5)]
	public float FollowSharpness = 12f;		// [1/s] how fast the camera catches up with its place
	public float PanDegreesPerScreen = 180f;	// [deg] per drag of the screen's height (AxSimpleDrag's unit)
	public float MaxOrbitPitch = 80f;
	public float AutoRotateSpeed = 10f;		// [deg/s]
	[Space(5)]
	public float NearClipNormal = 0.3f;
	public float NearClipClose = 0.05f;
	public float FarClipNormal = 20000f;
	public float FarClipShort = 2000f;

	private CamPivot.Flavour[] camFlavours;
	private CamViews crtViews;
	private CamPivot crtPivot;
	private float orbitYaw;
	private float orbitPitch;
	private bool snapNextMove = true;
	private Transform trackOther;
	private float trackOtherLerp;
	private List<Useful.EventReceivers>[] eventReceivers;
	private List<Action> fixedUpdateCallbacks = new List<Action>();
	private List<ParticleSystem> reposParticles = new List<ParticleSystem>();


	//
	// Accessors
	//

	public CamPivot CrtCamPivot
	{
		get { return crtPivot; }
	}

	public CamPivot.Category CrtCamGategory
	{
		get { return crtPivot != null ? crtPivot.Categ : CamPivot.Category.Undefined; }
	}

	/// <summary>
	/// A pivot outside the player's flavours: of a special category (aiming, cargo) or of a
	/// flavour not in the list (a special view such as the person's).
	/// </summary>
	public bool IsCrtPivotSpecial
	{
		get
		{
			if (crtPivot == null)
			{
				return false;
			}
			CamPivot.Category categ = crtPivot.Categ;
			return (categ != CamPivot.Category.Undefined && categ != CamPivot.Category.Interior)
				|| Array.IndexOf(CamFlavours, crtPivot.Flavo) < 0;
		}
	}

	public string CrtCamString
	{
		get { return crtPivot != null ? crtPivot.GetDisplayName() : string.Empty; }
	}

	public bool AutoRotateAroundTarget { get; set; }

	public CamPivot.Flavour[] CamFlavours
	{
		get
		{
			if (camFlavours == null)
			{
				camFlavours = (CamPivot.Flavour[]) DefaultFlavours.Clone();
			}
			return camFlavours;
		}
	}

	/// <summary>
	/// Number of flavours before the first Invalid one.
	/// </summary>
	public int NumActiveFlavours
	{
		get
		{
			int idx = Array.IndexOf(CamFlavours, CamPivot.Flavour.Invalid);
			return idx < 0 ? CamFlavours.Length : idx;
		}
	}


	//
	// Methods
	//

	private void Awake()
	{
		Useful.UseFollowCams = this;

		eventReceivers = new List<Useful.EventReceivers>[NumSlots];
		for (int i = 0; i < NumSlots; i++)
		{
			eventReceivers[i] = new List<Useful.EventReceivers>();
		}
		eventReceivers[SlotMainCamMoved].AddRange(MainCamMovedReceivers);

		if (MainCamera == null)
		{
			MainCamera = GetComponent<Camera>();
		}
	}


	public int[] GetFlavours()
	{
		CamPivot.Flavour[] flavours = CamFlavours;
		int[] vals = new int[flavours.Length];
		for (int i = 0; i < vals.Length; i++)
		{
			vals[i] = (int) flavours[i];
		}
		return vals;
	}


	public void SetFlavours(int[] vals, bool atStart)
	{
		CamPivot.Flavour[] flavours = new CamPivot.Flavour[vals.Length];
		for (int i = 0; i < vals.Length; i++)
		{
			flavours[i] = (CamPivot.Flavour) vals[i];
		}
		// The current view stays (the settings are set from the main menu, whose view the panel
		// chooses); the new order counts from the next camera change.
		camFlavours = flavours;
	}


	/// <summary>
	/// Changes the views followed (null keeps the current ones) and selects the pivot of the given
	/// category (preferring the flavour) or, for Undefined, the pivot of the flavour.
	/// </summary>
	public void ResetCamViews(CamViews views, CamPivot.Flavour flavour, CamPivot.Category category = CamPivot.Category.Undefined)
	{
		if (views != null)
		{
			crtViews = views;
		}
		trackOther = null;
		snapNextMove = true;

		if (category != CamPivot.Category.Undefined && crtViews != null)
		{
			CamPivot pivot = crtViews.FindCamPivotByCategory(category, flavour);
			if (pivot != null)
			{
				SetCrtPivot(pivot);
				return;
			}
		}
		SelectCamPivot(flavour, true);
	}


	/// <summary>
	/// Selects the current views' pivot of that flavour. Without one, the first active flavour
	/// the views have is used, else their first pivot.
	/// </summary>
	public void SelectCamPivot(CamPivot.Flavour flavour, bool instant)
	{
		if (crtViews == null)
		{
			return;
		}

		// Invalid names no view (the special pivots, e.g. aiming, carry it): it asks for the first active.
		CamPivot pivot = flavour != CamPivot.Flavour.Invalid ? crtViews.FindCamPivotByFlavour(flavour) : null;
		if (pivot == null)
		{
			int numActive = NumActiveFlavours;
			for (int i = 0; i < numActive && pivot == null; i++)
			{
				pivot = crtViews.FindCamPivotByFlavour(CamFlavours[i]);
			}
		}
		if (pivot == null && crtViews.Pivots.Length > 0)
		{
			pivot = crtViews.Pivots[0];
		}

		SetCrtPivot(pivot);
		if (instant)
		{
			snapNextMove = true;
		}
	}


	/// <summary>
	/// Goes to the next active flavour (in the player's order) that the current views have, and
	/// returns the flavour selected.
	/// </summary>
	public CamPivot.Flavour SelectNextCamPivot(bool instant)
	{
		if (crtViews == null)
		{
			return crtPivot != null ? crtPivot.Flavo : CamPivot.Flavour.Invalid;
		}

		int numActive = NumActiveFlavours;
		int idxCrt = crtPivot != null ? Array.IndexOf(CamFlavours, crtPivot.Flavo) : -1;
		if (idxCrt >= numActive)
		{
			idxCrt = -1;
		}
		for (int i = 1; i <= numActive; i++)
		{
			CamPivot.Flavour flavour = CamFlavours[(idxCrt + i + numActive) % numActive];
			CamPivot pivot = crtViews.FindCamPivotByFlavour(flavour);
			if (pivot != null)
			{
				SetCrtPivot(pivot);
				snapNextMove = true;
				return flavour;
			}
		}

		if (crtPivot == null)
		{
			SelectCamPivot(CamPivot.Flavour.Invalid, instant);
		}
		return crtPivot != null ? crtPivot.Flavo : CamPivot.Flavour.Invalid;
	}


	private void SetCrtPivot(CamPivot pivot)
	{
		if (pivot != crtPivot)
		{
			orbitYaw = 0f;
			orbitPitch = 0f;
		}
		crtPivot = pivot;
		if (pivot != null)
		{
			SetCamerasFOV(pivot.FieldOfView);
		}
	}


	/// <summary>
	/// Back to the pivot's own view: no orbit from panning, the pivot's field of view.
	/// </summary>
	public void ResetOutsideFOVParam()
	{
		orbitYaw = 0f;
		orbitPitch = 0f;
		if (crtPivot != null)
		{
			SetCamerasFOV(crtPivot.FieldOfView);
		}
	}


	public void SetCamerasFOV(float fov)
	{
		if (MainCamera != null)
		{
			MainCamera.fieldOfView = fov;
		}
		if (NearCamera != null)
		{
			NearCamera.fieldOfView = fov;
		}
	}


	/// <summary>
	/// Makes the camera look at another object (null stops it); lerp eases the turn towards it
	/// (0 turns at once), snap places the camera at once.
	/// </summary>
	public void SetTrackOther(Transform other, float lerp, bool snap)
	{
		trackOther = other;
		trackOtherLerp = Mathf.Clamp01(lerp);
		if (snap)
		{
			snapNextMove = true;
		}
	}


	public void EnableDisableNearCamera(bool enable)
	{
		if (NearCamera != null)
		{
			NearCamera.enabled = enable;
		}
	}


	/// <summary>
	/// normalNear: the usual near plane, else a close one (views inside a body); shortFar: a far
	/// plane that ends at FarClipShort.
	/// </summary>
	public void SetClipPlanes(bool normalNear, bool shortFar)
	{
		if (MainCamera != null)
		{
			MainCamera.nearClipPlane = normalNear ? NearClipNormal : NearClipClose;
			MainCamera.farClipPlane = shortFar ? FarClipShort : FarClipNormal;
		}
	}


	// The particle systems that follow the world's origin shifts with the cameras; null is ignored.
	public void AddReposParticles(ParticleSystem particles)
	{
		if (particles != null && !reposParticles.Contains(particles))
		{
			reposParticles.Add(particles);
		}
	}

	public void RemoveReposParticles(ParticleSystem particles)
	{
		if (particles != null)
		{
			reposParticles.Remove(particles);
		}
	}


	public void AddFixedUpdateCallback(Action callback)
	{
		if (callback != null)
		{
			fixedUpdateCallbacks.Add(callback);
		}
	}


	/// <summary>
	/// functionName(Camera) is sent to the receiver: slot 0 before the cameras move, slot 1 after
	/// the main camera moved.
	/// </summary>
	public Useful.EventReceivers AddEventReceiver(int slot, GameObject receiver, string functionName)
	{
		Useful.EventReceivers evReceiver = new Useful.EventReceivers(receiver, functionName);
		eventReceivers[slot].Add(evReceiver);
		return evReceiver;
	}

	public void RemoveEventReceiver(int slot, Useful.EventReceivers evReceiver)
	{
		if (evReceiver != null)
		{
			eventReceivers[slot].Remove(evReceiver);
		}
	}


	private void SendCamEvents(int slot)
	{
		List<Useful.EventReceivers> receivers = eventReceivers[slot];
		// Backwards, so a receiver may remove itself.
		for (int i = receivers.Count - 1; i >= 0; i--)
		{
			if (i < receivers.Count)
			{
				receivers[i].SendMessage(MainCamera, gameObject);
			}
		}
	}


	private void FixedUpdate()
	{
		for (int i = 0; i < fixedUpdateCallbacks.Count; i++)
		{
			fixedUpdateCallbacks[i]();
		}
	}


	private void LateUpdate()
	{
		SendCamEvents(SlotBeforeCamMove);
		MoveToCrtPivot(Time.deltaTime);
		SendCamEvents(SlotMainCamMoved);
	}


	/// <summary>
	/// Plain following: floating views orbit their pivot (panning, auto-rotation) and look at it,
	/// the others take the pivot's place and rotation.
	/// </summary>
	private void MoveToCrtPivot(float dt)
	{
		if (crtPivot == null)
		{
			return;
		}

		if (AutoRotateAroundTarget)
		{
			orbitYaw = Mathf.Repeat(orbitYaw + AutoRotateSpeed * Useful.RealDT, 360f);
		}

		Vector3 pivotPos = crtPivot.Position;
		Vector3 wantedPos;
		Quaternion wantedRot;
		if (crtPivot.IsFloating)
		{
			Quaternion orbit = Quaternion.AngleAxis(orbitYaw, Vector3.up) * Quaternion.AngleAxis(orbitPitch, crtPivot.transform.right);
			wantedPos = pivotPos + orbit * (crtPivot.GetPositionWithDistHeight() - pivotPos);
			Vector3 lookDir = pivotPos - wantedPos;
			wantedRot = lookDir.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(lookDir, Vector3.up) : crtPivot.Rotation;
		}
		else
		{
			wantedPos = crtPivot.GetPositionWithDistHeight();
			wantedRot = crtPivot.Rotation * Quaternion.Euler(-orbitPitch, orbitYaw, 0f);
		}

		if (trackOther != null)
		{
			Vector3 toOther = trackOther.position - wantedPos;
			if (toOther.sqrMagnitude > 1e-6f)
			{
				Quaternion lookOther = Quaternion.LookRotation(toOther, Vector3.up);
				wantedRot = trackOtherLerp > 0f ? Quaternion.Slerp(transform.rotation, lookOther, 1f - trackOtherLerp) : lookOther;
			}
		}

		if (snapNextMove || !crtPivot.IsFloating || dt <= 0f)
		{
			transform.position = wantedPos;
			transform.rotation = wantedRot;
			snapNextMove = false;
		}
		else
		{
			float lerp = 1f - Mathf.Exp(-FollowSharpness * dt);
			transform.position = Vector3.Lerp(transform.position, wantedPos, lerp);
			transform.rotation = Quaternion.Slerp(transform.rotation, wantedRot, lerp);
		}
	}


	//
	// Callbacks
	//

	/// <summary>
	/// Panning orbits the view around its pivot; a reset drag returns to the pivot's view.
	/// </summary>
	private void OnPaning(AxSimpleDrag.DragData dragData)
	{
		if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
		{
			orbitYaw = Mathf.Repeat(orbitYaw + dragData.DeltaX * PanDegreesPerScreen, 360f);
			orbitPitch = Mathf.Clamp(orbitPitch - dragData.DeltaY * PanDegreesPerScreen, -MaxOrbitPitch, MaxOrbitPitch);
		}
		else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
		{
			orbitYaw = 0f;
			orbitPitch = 0f;
		}
	}
}
