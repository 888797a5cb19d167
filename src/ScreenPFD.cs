/*
 * Drives a primary flight display. It scrolls numbered text tapes for speed, altitude and pitch,
 * shows the ground distance, rotates the horizon for roll, and places a flight-path icon.
 * ExplicitInit must run first: it derives each tape's wrap range and its value-to-offset factor,
 * and builds the fixed gyro text pieces from the first character of the altitude tape. Update
 * redraws every tape each frame and then calls UpdateHeadingDisplay, which subclasses override.
 */
using UnityEngine;

public class ScreenPFD : ScreenCockpit {
	[Space( 5f )]
	public UILabel SpeedLabel;
	public UILabel SpeedUnitLabel;
	public UILabel SpeedTape;
	public float SpeedTapeMaxMoveIntervals = 6f;
	public int SpeedTapeValPerInterval = 25;
	public int SpeedTapeTextMidLineIdx = 12;

	[Space( 5f )]
	public UILabel AltLabel;
	public UILabel AltUnitLabel;
	public UILabel AltTape;
	public float AltTapeMaxMoveIntervals = 6f;
	public int AltTapeValPerInterval = 50;
	public int AltTapeTextMidLineIdx = 12;

	[Space( 5f )]
	public UILabel DistGndLabel;

	[Space( 5f )]
	public Transform Gyro;
	public UILabel GyroTape;
	public Transform GyroGround;
	public float GyroTapeMaxMoveIntervals = 3f;
	public int GyroTapeValPerInterval = 5;
	public int GyroTapeTextMidLineIdx = 5;
	public int GyroSpaceEmptyLines = 1;

	[Space( 5f )]
	public UIWidget PitchAngIcon;
	public Transform VectorIcon;


	private string specialCharTape;
	private float maxValSpeedTape;
	private float factorSpeedTape;
	private float prevSpeedConversionFactor;
	private float maxValAltTape;
	private float factorAltTape;
	private float prevAltConversionFactor;

	private float maxValGyroTape;
	private float factorGyroTape;
	private float maxDispGyroGround;
	private string charSequenceGyroTapePlus;
	private string charSequenceGyroTapeMinus;
	private string charSequenceGyroHorizon;


	public override void ExplicitInit( AircraftPhysics aircraft ) {
		base.ExplicitInit( aircraft );

		// speed tape
		specialCharTape = AltTape.text[0].ToString();

		// With the defaults, the speed tape repeats every 25 × 6 = 150 units and the altitude tape
		// every 50 × 6 = 300.
		maxValSpeedTape = SpeedTapeValPerInterval * SpeedTapeMaxMoveIntervals;
		factorSpeedTape = ( SpeedTape.transform.localScale.y * SpeedTapeMaxMoveIntervals - 1f ) / maxValSpeedTape;

		// alt tape
		maxValAltTape = AltTapeValPerInterval * AltTapeMaxMoveIntervals;
		factorAltTape = ( AltTape.transform.localScale.y * AltTapeMaxMoveIntervals - 1f ) / maxValAltTape;

		// gyro tape
		maxValGyroTape = GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
		// The gyro factor counts the blank spacer lines, because each value line in the gyro text
		// is followed by GyroSpaceEmptyLines empty lines.
		factorGyroTape = ( GyroTape.transform.localScale.y *
						   GyroTapeMaxMoveIntervals *
						   ( GyroSpaceEmptyLines + 1 ) - 1f ) / maxValGyroTape;
		maxDispGyroGround = GyroGround.localScale.y * .5f;

		// Builds the text placed after a positive pitch value, and the dashed version used for
		// negative values.
		sb.Remove( 0, sb.Length );
		sb.Append( specialCharTape );
		sb.Append( "      " );
		sb.Append( specialCharTape );
		charSequenceGyroTapePlus = sb.ToString();

		sb.Remove( 0, sb.Length );
		sb.Append( "--" );
		sb.Append( "      " );
		sb.Append( "--" );
		charSequenceGyroTapeMinus = sb.ToString();

		// The zero-pitch line is ten copies of the tape character.
		sb.Remove( 0, sb.Length );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		sb.Append( specialCharTape );
		charSequenceGyroHorizon = sb.ToString();
	}

	private void Update() {
		UpdateSpeedDisplay();
		UpdateAltDisplay();
		UpdateGyroDisplay();
		UpdateHeadingDisplay();

		// force some UI buffers to be rebuilt...
		if ( PitchAngIcon.depth < 1 )
			PitchAngIcon.depth++;
	}


	private void UpdateSpeedDisplay() {
		float newFactor = Useful.GetSpeedConversion();

		float spd = aircraft.FwdAndBackSpeed * newFactor;

		SpeedLabel.text = spd.ToString( "F0" );

		// Negative speeds are shown in the label but drawn on the tape as zero.
		spd = Mathf.Max( 0f, spd );
		// Example: speed 170 with a 150 range gives remainder 20 and base 150. The tape shifts
		// down by 20 × factor, and lines run from 150 + 12 × 25 = 450 downward.
		float remainder = spd % maxValSpeedTape;
		float disp = remainder * factorSpeedTape;
		Useful.ChangeTransformLocalPos( SpeedTape.transform, Useful.ElemName.Y, -disp );

		sb.Remove( 0, sb.Length );
		bool wasAdded = true;
		int basedValue = (int) ( spd - remainder );
		int iLine = 0;
		int numLines = SpeedTapeTextMidLineIdx * 2;
		for ( ; iLine < numLines; iLine++ ) {
			// Line values alternate between numbered and dash-only, so numbers appear every other
			// interval, and values below zero leave blank lines.
			int val = basedValue + ( SpeedTapeTextMidLineIdx - iLine ) * SpeedTapeValPerInterval;
			if ( val >= 0 ) {
				if ( wasAdded )
					sb.Append( val.ToString() );
				sb.AppendLine( "-" );
			}
			else
				sb.AppendLine();
			wasAdded = !wasAdded;
		}
		SpeedTape.text = sb.ToString();

		// The unit text is rewritten only when the conversion factor changes.
		if ( prevSpeedConversionFactor != newFactor ) {
			prevSpeedConversionFactor = newFactor;
			SpeedUnitLabel.text = Useful.GetSpeedUnitString();
		}
	}

	private void UpdateAltDisplay() {
		float newFactor = Useful.GetAltitudeConversion();

		float alt = aircraft.Altitude * newFactor;

		AltLabel.text = alt.ToString( "F0" );

		alt = Mathf.Max( 0f, alt );
		float remainder = alt % maxValAltTape;
		float disp = remainder * factorAltTape;
		Useful.ChangeTransformLocalPos( AltTape.transform, Useful.ElemName.Y, -disp );

		sb.Remove( 0, sb.Length );
		bool wasAdded = true;
		int basedValue = (int) ( alt - remainder );
		int iLine = 0;
		int numLines = AltTapeTextMidLineIdx * 2;
		for ( ; iLine < numLines; iLine++ ) {
			int val = basedValue + ( AltTapeTextMidLineIdx - iLine ) * AltTapeValPerInterval;
			if ( val >= 0 ) {
				// Altitude lines put the dash before the number, mirroring the speed tape's
				// layout.
				if ( wasAdded ) {
					sb.Append( '-' );
					sb.AppendLine( val.ToString() );
				}
				else
					sb.AppendLine( "--" );
			}
			else
				sb.AppendLine();
			wasAdded = !wasAdded;
		}
		AltTape.text = sb.ToString();

		if ( prevAltConversionFactor != newFactor ) {
			prevAltConversionFactor = newFactor;
			AltUnitLabel.text = Useful.GetAltitudeUnitString();
		}

		// The raw ground distance, before unit conversion, must be under 1500.5 for a value to be
		// shown; otherwise the label is cleared once.
		if ( aircraft.GroundDist < 1500.5f )
			DistGndLabel.text = ( Mathf.Max( 0f, aircraft.GroundDist ) * newFactor ).ToString( "F0" );
		else if ( DistGndLabel.text.Length > 0 )
			DistGndLabel.text = string.Empty;
	}

	private void UpdateGyroDisplay() {
		float pitch = -aircraft.PitchAngle * Mathf.Rad2Deg;
		float roll = aircraft.RollAngle * Mathf.Rad2Deg;

		float sign = Mathf.Sign( pitch );
		// Evaluates as (sign × pitch) % range, the remainder of the absolute pitch. Example: pitch
		// -17 with range 15 gives remainder -2 and base -15.
		float absRemainder = sign * pitch % maxValGyroTape;
		float remainder = sign * absRemainder;
		float disp = remainder * factorGyroTape;
		Useful.ChangeTransformLocalPos( GyroTape.transform, Useful.ElemName.Y, -disp );
		sb.Remove( 0, sb.Length );
		int basedValue = (int) ( pitch - remainder );
		for ( int iLine = 0, numLines = GyroTapeTextMidLineIdx * 2; iLine < numLines; iLine++ ) {
			// Writes 2 × GyroTapeTextMidLineIdx value lines from base + mid × interval downward;
			// the extra call below adds one final line with no line break.
			AppendGyroTextLine( basedValue + ( GyroTapeTextMidLineIdx - iLine ) * GyroTapeValPerInterval );
		}
		AppendGyroTextLine( basedValue + ( -GyroTapeTextMidLineIdx ) * GyroTapeValPerInterval, true );
		GyroTape.text = sb.ToString();

		Useful.ChangeTransformLocalPos( VectorIcon.transform,
								 Useful.ElemName.XY,
								 aircraft.AngleDeflection * factorGyroTape,
								 -aircraft.AngleOfAttack * factorGyroTape );

		Useful.ChangeTransformLocalEulers( Gyro, Useful.ElemName.Z, roll );
		disp = -pitch * factorGyroTape;
		// The ground plate follows pitch but stays within half of its own height.
		Useful.ChangeTransformLocalPos( GyroGround, Useful.ElemName.Y, Mathf.Clamp( disp, -maxDispGyroGround, maxDispGyroGround ) );
	}

	private void AppendGyroTextLine( int iVal, bool lastOne = false ) {
		string toPrint;

		if ( iVal != 0 ) {
			int sign = Useful.Sign( iVal );
			int val = iVal * sign;
			// Angles past 90 fold back while keeping their sign, for example 100 prints as 80.
			if ( val > 90 ) {
				val = 180 - val;
				iVal = sign * val;
			}

			toPrint = val.ToString();
			// Nonzero lines print the value, then the sign-specific piece, then the value again.
			sb.Append( toPrint );
			sb.Append( sign > 0 ? charSequenceGyroTapePlus : charSequenceGyroTapeMinus );
		}
		else
			toPrint = charSequenceGyroHorizon;

		if ( !lastOne ) {
			sb.AppendLine( toPrint );
			if ( GyroSpaceEmptyLines > 0 ) {
				for ( int crtGyroSpaceEmptyLines = GyroSpaceEmptyLines; crtGyroSpaceEmptyLines > 0; crtGyroSpaceEmptyLines-- ) {
					sb.AppendLine();
				}
			}
		}
		else
			sb.Append( toPrint );
	}

	// implemented by inheritor
	protected virtual void UpdateHeadingDisplay() { }
}
