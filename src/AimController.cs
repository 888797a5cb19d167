/*
 * Drives an aiming camera pivot that follows a movable aim point, for whichever camera category is
 * currently active. SetCurrentAimMode picks a Mode by category, resets the angles and zoom to that
 * mode's defaults and registers the aim point's marker. Each Update re-aims the pivot at the aim
 * point, smooths the traverse and elevation angles toward their targets, and writes the aim point
 * back in front of the pivot. Drag input (OnPaning), scroll input and ReceiveZoomCamInput change
 * only the "next" targets, which the per-frame step then eases toward.
 */
using UnityEngine;

public class AimController : ExplicitInitBehaviour {
	[System.Serializable()]
	public sealed class Mode {
		public CamPivot[] Pivots;

		public float MinTraverseAngle;
		public float MaxTraverseAngle;
		public float DefaultTraverseAngle;

		public float MinElevationAngle;
		public float MaxElevationAngle;
		public float DefaultElevationAngle;

		public float MaxMagnification;
		public float MinZoomRotFactor;
		public float MaxZoomRotFactor;
		public float DefaultZoomLevel;

		public CamPivot.Category Category { get { return Pivots[0].Categ; } }
	}

	[Space( 5f )]
	public AimController.Mode[] Modes;
	[Space( 5f )]
	public AimPoint AimPoint;
	/// <summary>
	/// Null means aiming is off; every per-frame and input path checks this first.
	/// </summary>
	protected AimController.Mode crtMode;
	protected FollowCams cams;
	protected CamViews views;
	protected MarkersDisplay markersDisplay;
	protected float crtZoomLevel;
	protected float nextZoomLevel;
	protected float crtTraverseAngle;
	protected float nextTraverseAngle;
	protected float crtElevationAngle;
	protected float nextElevationAngle;
	public float ZoomRateMouse = 60f;


	public bool IsOn { get { return crtMode != null; } }
	public float NextZoomLevel { get { return nextZoomLevel; } }
	/// <summary>
	/// Maps the target traverse into 0..1 across the mode's range, for example -30 in a -60..60
	/// range gives 0.25. Returns 0 while aiming is off.
	/// </summary>
	public float NextTraverseNormalized {
		get { return crtMode == null ? 0f :
					Mathf.InverseLerp(crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle, nextTraverseAngle); }
	}
	public float NextElevationNormalized {
		get {
			return crtMode == null ? 0f :
				Mathf.InverseLerp(crtMode.MinElevationAngle, crtMode.MaxElevationAngle, nextElevationAngle);
		} }


	/// <summary>
	/// Runs once; the inherited initialized flag makes the later call from Start a no-op if another
	/// caller already initialized it.
	/// </summary>
	public override void ExplicitInit() {
		if ( initialized )
			return;

		cams = Useful.UseFollowCams;
		views = GetComponent<CamViews>();
		// Moves the aim point under the mission's temporary transform, so it no longer moves with
		// this object.
		AimPoint.transform.parent = Useful.UseTempMissionTransform;

		initialized = true;
	}

	protected virtual void Start() {
		ExplicitInit();
	}

	protected virtual void OnDestroy() {
		RemoveAimPointMarkers();
	}


	// public interface
	//
	public virtual void SetCurrentAimMode( CamPivot.Category modeCategory, MarkersDisplay markersDisplay ) {
		// Any previous mode's marker is removed before crtMode is replaced, so the marker is not
		// left registered.
		FinishCurrentAimMode();

		// Takes the first mode whose first pivot matches the category. If none matches, crtMode
		// stays null and aiming remains off.
		crtMode = System.Array.Find( Modes, ( AimController.Mode mode ) => mode.Category == modeCategory );
		if ( crtMode != null ) {
			cams.ResetCamViews( views, crtMode.Pivots[0].Flavo, crtMode.Category );

			// Current and target values start equal, so nothing eases in on the first frame.
			crtTraverseAngle = nextTraverseAngle = crtMode.DefaultTraverseAngle;
			crtElevationAngle = nextElevationAngle = crtMode.DefaultElevationAngle;
			crtZoomLevel = nextZoomLevel = crtMode.DefaultZoomLevel;

			// The reset pass sets the pivot angles directly instead of reading them from the aim
			// point, which has not been placed for this mode yet.
			SetCrtPivotAimZoom( true );
			AddAimPointMarkers( markersDisplay );
		}
	}

	protected virtual void FinishCurrentAimMode() {
		RemoveAimPointMarkers();
		crtMode = null;
	}

	protected virtual void Update() {
		if ( crtMode == null )
			return;
		// Leaves aiming as soon as the cameras have switched to another category.
		if ( cams.CrtCamGategory != crtMode.Category ) {
			FinishCurrentAimMode();
			return;
		}

		SetCrtPivotAimZoom();
	}

	protected virtual void SetCrtPivotAimZoom( bool reset = false ) {
		CamPivot crtPivot = cams.CrtCamPivot;
		if ( !reset ) {
			Transform crtCamTransform = crtPivot.transform;
			Transform parTransform = crtCamTransform.parent;

			// Aims at the aim point shifted back by the pivot's distance and height offset, so the
			// pivot's own orientation ends up pointing at the target.
			Vector3 aimVect = AimPoint.transform.position - ( crtPivot.GetPositionWithDistHeight() - crtPivot.Position );
			crtCamTransform.LookAt( aimVect, parTransform.up );
			float trvAngle = Useful.GetTraverseAngle( crtCamTransform, parTransform );
			float elvAngle = Useful.GetElevationAngle( crtCamTransform, parTransform );

			trvAngle = Mathf.Clamp( trvAngle, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle );
			elvAngle = Mathf.Clamp( elvAngle, crtMode.MinElevationAngle, crtMode.MaxElevationAngle );

			// Any change in the measured angle since the last frame, for example from the parent
			// turning, is added to the target as well, so the target follows it.
			float deltaAngle = trvAngle - crtTraverseAngle;
			nextTraverseAngle = Mathf.Clamp( nextTraverseAngle + deltaAngle, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle );

			deltaAngle = elvAngle - crtElevationAngle;
			nextElevationAngle = Mathf.Clamp( nextElevationAngle + deltaAngle, crtMode.MinElevationAngle, crtMode.MaxElevationAngle );

			// Frame-rate independent smoothing. At 60 fps the factor is 1 - 0.9 = 0.1. At 30 fps
			// it is 1 - 0.81 = 0.19.
			float lerpFactor = 1f - Mathf.Pow( .9f, Time.deltaTime * 60f );
			crtTraverseAngle = Mathf.Lerp( trvAngle, nextTraverseAngle, lerpFactor );
			crtElevationAngle = Mathf.Lerp( elvAngle, nextElevationAngle, lerpFactor );

			crtCamTransform.localEulerAngles = new Vector3( -crtElevationAngle, crtTraverseAngle, 0f );

			if ( !Useful.UseTouchControls ) {
				float mouse = Input.GetAxis( "Mouse ScrollWheel" );
				// With ZoomRateMouse 60 at 60 fps, a wheel delta of 0.1 moves the zoom target by
				// 0.1, kept within 0..1.
				nextZoomLevel = Mathf.Clamp01( nextZoomLevel + mouse * ZoomRateMouse * Time.deltaTime );
			}
			// Eases the zoom by a fixed 10% of the gap each frame, not scaled by frame time.
			crtZoomLevel = Mathf.Lerp( crtZoomLevel, nextZoomLevel, .1f );
		}
		else
			crtPivot.transform.localEulerAngles = new Vector3( -crtElevationAngle, crtTraverseAngle, 0f );

		// The aim point is put back at the pivot's distance and height position, so the next
		// frame's LookAt starts from the smoothed orientation.
		AimPoint.transform.rotation = crtPivot.Rotation;
		AimPoint.transform.position = crtPivot.GetPositionWithDistHeight();

		float fov = crtPivot.FieldOfView;
		// Zoom acts quadratically. With MaxMagnification 4 and zoom 0.5, the divisor is 1 + 3 ×
		// 0.25 = 1.75.
		cams.SetCamerasFOV( fov / Mathf.Lerp( 1f, crtMode.MaxMagnification, crtZoomLevel * crtZoomLevel ) );
	}

	protected virtual void AddAimPointMarkers( MarkersDisplay markersDisplay ) {
		// Stores the display so that a later removal unregisters from the same one.
		this.markersDisplay = markersDisplay;
		AimPoint.AddMarker( markersDisplay );
	}

	protected virtual void RemoveAimPointMarkers() {
		AimPoint.RemMarker( markersDisplay );
	}


	private void OnPaning( AxSimpleDrag.DragData dragData ) {
		if ( crtMode != null ) {
			if ( dragData.Flag == AxSimpleDrag.DragFlag.Normal ) {
				// Drag sensitivity scales with zoom, moving from MinZoomRotFactor at zoom 0 to
				// MaxZoomRotFactor at zoom 1.
				float rotFact = Mathf.Lerp( crtMode.MinZoomRotFactor, crtMode.MaxZoomRotFactor, crtZoomLevel );
				nextTraverseAngle = Mathf.Clamp( nextTraverseAngle + rotFact * dragData.DeltaX,
											 crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle );
				nextElevationAngle = Mathf.Clamp( nextElevationAngle + rotFact * dragData.DeltaY,
											  crtMode.MinElevationAngle, crtMode.MaxElevationAngle );

			}
			else if ( dragData.Flag == AxSimpleDrag.DragFlag.EndedReset ) {
				// A reset drag returns only the targets to their defaults; the per-frame step then
				// eases the camera back.
				nextTraverseAngle = crtMode.DefaultTraverseAngle;
				nextElevationAngle = crtMode.DefaultElevationAngle;
			}
		}
	}

	private void ReceiveZoomCamInput( Vector2 input ) {
		// Sets the zoom target straight from the input's y value; no clamping happens here.
		nextZoomLevel = input.y;
	}
}
