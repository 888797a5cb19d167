using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gunship weapons: an aim controller whose side weapons (WeaponsData, one fire button each) follow
/// the aim point in gunship aim, and whose forward gun (GunFwdTransition.TurretForward) follows it in
/// weapon aim. While aiming, the autopilot flies either a straight line or an orbit around the aim
/// point (the panel's line and orbit buttons). A fire button fires once per click, or keeps firing
/// from press to release when its message is sent on press and release.
/// </summary>
public class GunshipFireCtrl : AimController {
	[Serializable]
	public sealed class WeaponData {
		public Turret Turret;

		public Turret.Gun Gun { get { return Turret != null ? Turret.CrtGun : null; } }
	}

	[Serializable]
	public sealed class FwdTransition {
		public Turret TurretForward;
	}

	[Space( 5f )]
	public List<WeaponData> WeaponsData = new List<WeaponData>();
	public FwdTransition GunFwdTransition = new FwdTransition();
	[Space( 5f )]
	public APOrbitParams OrbitParams = new APOrbitParams();
	public float MaxAimDistance = 6000f;		// [m] the aim point's farthest place along the view

	protected AircraftAIInput aiInput;
	protected bool isInOrbit;
	protected bool[] weaponTriggers = new bool[0];
	protected bool fwdGunTrigger;


	public bool IsInOrbit { get { return isInOrbit; } }

	/// <summary>True while the forward gun is the one aimed (weapon aim).</summary>
	public bool IsFwdGunMode { get { return crtMode != null && crtMode.Category == CamPivot.Category.Weapon; } }


	public override void ExplicitInit() {
		base.ExplicitInit();
		if ( aiInput == null )
			aiInput = GetComponent<AircraftAIInput>();
	}

	public override void SetCurrentAimMode( CamPivot.Category modeCategory, MarkersDisplay markersDisplay ) {
		ExplicitInit();
		base.SetCurrentAimMode( modeCategory, markersDisplay );
		ReleaseTriggers();
		if ( crtMode != null )
			ProjectAimPoint();
	}

	protected override void FinishCurrentAimMode() {
		base.FinishCurrentAimMode();
		ReleaseTriggers();
		foreach ( WeaponData weapon in WeaponsData ) {
			if ( weapon != null && weapon.Turret != null )
				weapon.Turret.StopAiming();
		}
		if ( GunFwdTransition.TurretForward != null )
			GunFwdTransition.TurretForward.StopAiming();
	}

	protected override void Update() {
		base.Update();
		if ( crtMode == null )
			return;

		ProjectAimPoint();
		Vector3 aimPos = AimPoint.transform.position;
		if ( IsFwdGunMode ) {
			Turret fwd = GunFwdTransition.TurretForward;
			if ( fwd != null ) {
				fwd.AimAt( aimPos );
				if ( fwdGunTrigger || ( !Useful.UseTouchControls && Input.GetButton( "Fire1" ) ) )
					fwd.Fire();
			}
		}
		else {
			for ( int i = 0; i < WeaponsData.Count; i++ ) {
				Turret turret = WeaponsData[i] != null ? WeaponsData[i].Turret : null;
				if ( turret == null )
					continue;
				turret.AimAt( aimPos );
				if ( i < weaponTriggers.Length && weaponTriggers[i] )
					turret.Fire();
			}
		}
	}

	/// <summary>
	/// The aim controller leaves the aim point at the camera, looking along the view; it goes out
	/// to what the view meets (ground, water, structures), else to sea level or MaxAimDistance. The
	/// next frame the view keeps looking at it, so the aim holds on the ground while the gunship flies.
	/// </summary>
	protected void ProjectAimPoint() {
		Transform aim = AimPoint.transform;
		Vector3 from = aim.position, dir = aim.forward;
		float dist = MaxAimDistance;
		RaycastHit hit;
		if ( Physics.Raycast( from, dir, out hit, MaxAimDistance, Useful.MaskEnviro, QueryTriggerInteraction.Ignore ) )
			dist = hit.distance;
		else if ( dir.y < 0f && from.y > Useful.UseOriginY )
			dist = Mathf.Min( dist, ( Useful.UseOriginY - from.y ) / dir.y );
		aim.position = from + dir * dist;
	}

	/// <summary>
	/// Fires weapon idx once (a plain click) or holds/releases its trigger (press/release).
	/// </summary>
	public void PullTrigger( int idxWeapon, GameObject button ) {
		if ( crtMode == null || idxWeapon < 0 || idxWeapon >= WeaponsData.Count )
			return;
		if ( weaponTriggers.Length != WeaponsData.Count )
			weaponTriggers = new bool[WeaponsData.Count];

		UIButtonMessage.Trigger op = UIButtonMessage.LatestRecordedOperation.GetLastOperation( button );
		if ( op == UIButtonMessage.Trigger.OnPress )
			weaponTriggers[idxWeapon] = true;
		else if ( op == UIButtonMessage.Trigger.OnRelease )
			weaponTriggers[idxWeapon] = false;
		else if ( WeaponsData[idxWeapon].Turret != null )
			WeaponsData[idxWeapon].Turret.Fire();
	}

	protected void ReleaseTriggers() {
		for ( int i = 0; i < weaponTriggers.Length; i++ )
			weaponTriggers[i] = false;
		fwdGunTrigger = false;
	}


	//
	// Callbacks
	//

	private void OnFireWeapon1( GameObject button ) { PullTrigger( 0, button ); }
	private void OnFireWeapon2( GameObject button ) { PullTrigger( 1, button ); }

	private void OnFireForwardGun( GameObject button ) {
		Turret fwd = GunFwdTransition.TurretForward;
		if ( fwd == null || !IsFwdGunMode )
			return;
		UIButtonMessage.Trigger op = UIButtonMessage.LatestRecordedOperation.GetLastOperation( button );
		if ( op == UIButtonMessage.Trigger.OnPress )
			fwdGunTrigger = true;
		else if ( op == UIButtonMessage.Trigger.OnRelease )
			fwdGunTrigger = false;
		else
			fwd.Fire();
	}

	private void OnSetOrbit() {
		ExplicitInit();
		if ( aiInput == null || crtMode == null )
			return;
		aiInput.SetOrbitPath( AimPoint.transform.position, OrbitParams );
		isInOrbit = true;
		Useful.PlayClickButtonSound();
	}

	/// <summary>
	/// Autopilot flies straight on (its heading, speed and altitude).
	/// </summary>
	private void OnSetLinear() {
		ExplicitInit();
		if ( aiInput == null )
			return;
		// From the current altitude (2.5 s ahead), heading and speed, as the autopilot's stabilize takes them.
		AircraftPhysics phys = aiInput.Aircraft;
		aiInput.APAltitude = Mathf.Max( 0f, phys.Altitude + phys.Velocity.y * 2.5f );
		aiInput.APHeading = phys.Heading;
		aiInput.APSpeed = Mathf.Clamp( phys.ForwardSpeed, phys.FullLiftSpeed, phys.MaxSpeed );
		aiInput.SetParametricPath();
		isInOrbit = false;
		Useful.PlayClickButtonSound();
	}
}
