/*
 * Adds a horizontal heading tape to the flight display, shifting the tape's parent sideways and
 * relabeling values as tens of degrees.
 */
using UnityEngine;

public class ScreenPFDTape : ScreenPFD {
	[Space( 5f )]
	public UILabel HeadingTape;
	public UILabel[] HeadingValLabels;
	public float HeadingTapeMaxMoveIntervals = 1f;
	public int HeadingTapeValPerInterval = 1;

	private float maxValHeadingTape;
	private float factorHeadingTape;


	public override void ExplicitInit( AircraftPhysics aircraft ) {
		base.ExplicitInit( aircraft );

		// heading tape
		maxValHeadingTape = HeadingTapeValPerInterval * HeadingTapeMaxMoveIntervals;
		// Uses twice the interval count in this factor, where the vertical tapes use it once.
		factorHeadingTape = ( HeadingTape.transform.localScale.y * 2f * HeadingTapeMaxMoveIntervals - 1f ) / maxValHeadingTape;

	}

	protected override void UpdateHeadingDisplay() {
		// Example with the defaults: 253 degrees gives 25.3, the tape shifts by 0.3 × factor, and
		// the middle label reads 25.
		float heading = aircraft.Heading / 10f;
		
		float remainder = heading % maxValHeadingTape;
		float disp = remainder * factorHeadingTape;
		Useful.ChangeTransformLocalPos( HeadingTape.transform.parent, Useful.ElemName.X, -disp );

		int basedValue = (int) ( heading - remainder );
		int iLabel = 0;
		int numLabels = HeadingValLabels.Length;
		int midLabel = numLabels / 2;
		for ( ; iLabel < numLabels; iLabel++ ) {
			int val = basedValue + ( iLabel - midLabel ) * HeadingTapeValPerInterval;
			// Labels wrap to stay within 00..35.
			if ( val < 0 )
				val += 36;
			else if ( val >= 36 )
				val -= 36;
			HeadingValLabels[iLabel].text = val.ToString( "00" );
		}
	}
}
