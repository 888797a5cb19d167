/*
 * Turns a compass with the heading and, while the current first checkpoint is a landing checkpoint
 * usable by aircraft, shows a course-alignment and path-deviation indicator toward it.
 */
using UnityEngine;

public class ScreenPFDCompass : ScreenPFD {
	[Space( 5f )]
	public Transform Compass;
	public Transform PathContainer;
	public Transform PathAlignment;
	public Transform PathDeviation;
	public float PathDevPointsPerDeg = 1f;
	public float MaxPathDevPoints = 20f;


	protected override void UpdateHeadingDisplay() {
		Useful.ChangeTransformLocalEulers( Compass, Useful.ElemName.Z, aircraft.Heading );

		Checkpoint checkpoint = Useful.UseCrtMission.FirstCrtCheckpoint;
		if ( checkpoint != null && checkpoint.TypeCheckpoint == Checkpoint.CheckType.Landing && 
			 checkpoint.IsUsableBy( PhysTypeSystem.Aircraft ) ) {
			PathContainer.gameObject.SetActive( true );
				
			var planarCPtForward = Useful.GetPlanarVector( checkpoint.transform.forward, false );
			var planarAcForward = Useful.GetPlanarVector( aircraft.Forward, false );
			float angAlignment = Vector3.Angle( planarAcForward, planarCPtForward );
			// Near 0 or 180 degrees the cross product gives no reliable side, so the sign is fixed
			// to +1.
			float sign = angAlignment > .1f && angAlignment < 179.9f ? Mathf.Sign( Vector3.Cross( planarCPtForward, planarAcForward ).y ) : +1f;
			Useful.ChangeTransformLocalEulers( PathContainer, Useful.ElemName.Z, angAlignment * sign );

			// Reuses the variable for the flat direction from the aircraft to the checkpoint.
			planarAcForward = Useful.GetPlanarVector( checkpoint.transform.position - aircraft.Position, false );

			angAlignment = Vector3.Angle( planarAcForward, planarCPtForward );
			// A direction against the checkpoint's forward is folded back below 90 degrees, and
			// the alignment marker is flipped by 180.
			if ( angAlignment > 90f ) {
				angAlignment = 180f - angAlignment;
				Useful.ChangeTransformLocalEulers( PathAlignment, Useful.ElemName.Z, 180f );
			}
			else {
				Useful.ChangeTransformLocalEulers( PathAlignment, Useful.ElemName.Z, 0f );
			}
			sign = angAlignment > .1f ? Mathf.Sign( Vector3.Cross( planarCPtForward, planarAcForward ).y ) : +1f;
			// Example: 30 degrees at 1 point per degree would give 30, which is capped at
			// MaxPathDevPoints, 20.
			float displacement = sign * Mathf.Min( angAlignment * PathDevPointsPerDeg, MaxPathDevPoints );
			Useful.ChangeTransformLocalPos( PathDeviation, Useful.ElemName.X, displacement );
		}
		else
			PathContainer.gameObject.SetActive( false );
	}
}
