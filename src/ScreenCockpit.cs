using System.Text;
using UnityEngine;

/// <summary>
/// Base of the cockpit screens (PFD, NAV, PLAN, DMG), shown in the cockpit (Cockpit) or over the
/// panel (HUDScreensDisplay). ExplicitInit gives the screen its aircraft; until then the screen's
/// updates are off, since they read the aircraft.
/// </summary>
public class ScreenCockpit : MonoBehaviour {
	public string Title = string.Empty;

	protected AircraftPhysics aircraft;
	protected StringBuilder sb;


	protected virtual void Awake() {
		if ( aircraft == null )
			enabled = false;
	}

	public virtual void ExplicitInit( AircraftPhysics aircraft ) {
		this.aircraft = aircraft;
		if ( sb == null )
			sb = new StringBuilder( 256 );
		enabled = aircraft != null;
	}
}
