/*
 * Renders a navigation screen: a rotating heading scale with numbered labels, and a set of map
 * markers placed around the aircraft. ExplicitInit gathers the markers once, from aircraft and
 * vehicle systems, mission checkpoints, the mission marker checkpoint and every airport runway,
 * then draws the first frame. Each Update redraws the heading and repositions the markers. Two
 * static checkpoint counters are compared with the last values seen, so checkpoint markers are
 * refreshed only after a remove or set operation.
 */
using UnityEngine;

public class ScreenNAV : ScreenCockpit {
	[Space( 5f )]
	public Transform HeadingScale;
	public Transform HeadingDashedLines;
	public UILabel[] HeadingValLabels;
	public float HeadingScaleMaxMoveIntervals = 1f;
	public int HeadingScaleValPerInterval = 1;
	[Space( 5f )]
	public UILabel CrtHeadingLabel;
	[Space( 5f )]
	public float ItemsScale;
	public float ItemsOffsetY;
	public GameObject PrefabAircraft;
	public GameObject PrefabVehicle;
	public GameObject PrefabCheckpoint;
	public GameObject PrefabRunway;

	/// <summary>
	/// Labels count tens of degrees, so the heading is multiplied by the inverse before it drives
	/// the scale.
	/// </summary>
	private const float AngleMultipleOf = 10f;
	private const float AngleMultipleOfInv = .1f;
	private float maxValHeadingTape;
	private float factorHeadingTape;
	private Mission mission;
	private ArrayR<MapItem> items;
	private int prevOperationRefreshRemCP;
	private int prevOperationRefreshSetCP;
	private float crtZoom = 1f;


	public ScreenNAV() {
	}

	public override void ExplicitInit( AircraftPhysics aircraft ) {
		base.ExplicitInit( aircraft );

		// headings
		maxValHeadingTape = HeadingScaleValPerInterval * HeadingScaleMaxMoveIntervals;
		// This reduces to AngleMultipleOf, that is 10, because the same product appears above and
		// below the division; that holds as long as the product is not zero.
		factorHeadingTape = AngleMultipleOf * HeadingScaleValPerInterval * HeadingScaleMaxMoveIntervals / maxValHeadingTape;

		// elements
		mission = Useful.UseCrtMission;
		items = new ArrayR<MapItem>( initSize: 0, enlargeStep: 8 );

		// phys systems
		PhysSystem[] systems = mission.GetComponentsOfMissionObjects<PhysSystem>();
		foreach ( var sys in systems ) {
			GameObject markerPrefab;
			if ( sys.TypeSystem == PhysTypeSystem.Aircraft ) {
				markerPrefab = PrefabAircraft;
			}
			else if ( sys.TypeSystem == PhysTypeSystem.Vehicle ) {
				markerPrefab = PrefabVehicle;
			}
			else {
				markerPrefab = null;
				continue;
			}
			// Markers for systems are created with a 0.5 scale argument; systems that are neither
			// aircraft nor vehicles get none.
			items.Add( MapItem.Create( sys, markerPrefab, transform, .5f ) );
		}

		// STD checkpoints
		MapItemCheckpoint.Refresh( items, mission, PrefabCheckpoint, transform, .5f );
		// Records the counters current at creation, so UpdateItems refreshes only after later
		// operations.
		prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
		prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;

		// marker checkpoint
		var crtMarker = mission.MissionsMng.MarkerCP;
		// The last argument depends on whether the marker checkpoint is visible at creation time.
		var markerCP = new MapItemCheckpoint( crtMarker, PrefabCheckpoint, transform, crtMarker.IsVisibleNow ? 1 : 0 );
		markerCP.Marker.color = Useful.UseUIManager.WarningColor;
		markerCP.SetVisible = 10;
		items.Add( markerCP );

		// runways
		var worldContainer = Useful.UseWorldContainer;
		foreach ( var aip in worldContainer.Airports ) {
			foreach ( var rwy in aip.Runways ) {
				items.Add( new MapItemRunway( rwy, PrefabRunway, transform, ItemsScale ) );
			}
		}

		UpdateHeading();
		UpdateItems();
	}

	private void Update() {
		UpdateHeading();
		UpdateItems();
	}


	private void UpdateHeading() {
		float heading = aircraft.Heading;
		CrtHeadingLabel.text = heading.ToString( "F1" );

		heading *= AngleMultipleOfInv;

		// Example with the default settings (1 value per interval, 1 interval): heading 347
		// becomes 34.7, the remainder is 0.7 and the scale turns by 7 degrees.
		float remainder = heading % maxValHeadingTape;
		float disp = remainder * factorHeadingTape;
		Useful.ChangeTransformLocalEulers( HeadingScale, Useful.ElemName.Z, disp );

		int basedValue = (int) ( heading - remainder );
		int iLabel = 0;
		int numLabels = HeadingValLabels.Length;
		int midLabel = numLabels / 2;
		for ( ; iLabel < numLabels; iLabel++ ) {
			// Continuing the example with five labels: the base is 34, so the labels read 32, 33,
			// 34, 35, and 36 wraps to 00. A single wrap by 36 suffices only while the offsets stay
			// under 36.
			int val = basedValue + ( iLabel - midLabel ) * HeadingScaleValPerInterval;
			if ( val < 0 )
				val += 36;
			else if ( val >= 36 )
				val -= 36;
			HeadingValLabels[iLabel].text = val.ToString( "00" );
		}
	}

	private void UpdateItems() {
		if ( prevOperationRefreshRemCP < MapItemCheckpoint.OperationRefreshRemCP ) {
			// Refreshes after removals; no prefab or parent is passed.
			MapItemCheckpoint.Refresh( items, mission, null, null, .5f );
			prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
		}
		if ( prevOperationRefreshSetCP < MapItemCheckpoint.OperationRefreshSetCP ) {
			MapItemCheckpoint.Refresh( items, mission, PrefabCheckpoint, transform, 1f );
			prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
		}

		Vector3 planarForward = aircraft.FlatForward;
		// When the flattened forward vector points mostly upward, marker positions and zoom are
		// left unchanged for this frame.
		if ( planarForward.y > .5f ) return;

		Vector3 planarRight = aircraft.FlatRight;
		Vector3 acPos = aircraft.Position;
		float crtRotHor = aircraft.Heading;

		float newZoom;
		// Converts to km/h, treating ForwardSpeed as m/s. Below 100 the zoom is 4, below 200 it is
		// 2, below 300 it is 1.333, and otherwise it is 1.
		float spd = aircraft.ForwardSpeed * 3.6f;
		if ( spd < 100f )
			newZoom = 4f;
		else if ( spd < 200f )
			newZoom = 2f;
		else if ( spd < 300f )
			newZoom = 4f / 3f;
		else
			newZoom = 1f;

		if ( crtZoom != newZoom ) {
			crtZoom = newZoom;
			HeadingDashedLines.localScale = new Vector3( newZoom, newZoom, newZoom );
			// The dashed lines are hidden only at the closest zoom.
			HeadingDashedLines.gameObject.SetActive( newZoom != 4f );
		}

		float itemScale = crtZoom * ItemsScale;
		// Walks backward because ReplaceWithLast moves the last item into the removed slot, and
		// that item has already been updated.
		for ( int iItem = items.Count - 1; iItem >= 0; iItem-- ) {
			if ( !items[iItem].UpdatePosRelative( acPos, planarForward, planarRight, crtRotHor, itemScale, ItemsOffsetY ) ) {
				items[iItem].DestroyMarker();
				items.ReplaceWithLast( iItem );
			}
		}
	}
}
