/*
 * Tags an aim point with a type and keeps at most one registration in a MarkersDisplay, tracked by
 * MarkerUniqueId, where -1 means not registered.
 */
using UnityEngine;

public class AimPoint : MonoBehaviour {
	public enum TypeAim {
		View,
		Weapon01,
		Weapon02,
		Weapon03,
		Weapon04,
		Weapon05,
		Orbit,
	}


	public TypeAim TypeAimPoint = TypeAim.View;
	[HideInInspector] // add on needs
	public int MarkerUniqueId = -1;


	public void AddMarker( MarkersDisplay markersDisplay ) {
		// Does nothing when a marker is already registered or no display is given.
		if ( MarkerUniqueId < 0 && markersDisplay != null )
			MarkerUniqueId = markersDisplay.AddMarker( this );
	}

	public void RemMarker( MarkersDisplay markersDisplay ) {
		if ( MarkerUniqueId >= 0 && markersDisplay != null ) {
			markersDisplay.RemoveMarker( MarkerUniqueId );
			// Resetting the id allows a later AddMarker to register again.
			MarkerUniqueId = -1;
		}
	}
}
