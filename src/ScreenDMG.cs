/*
 * Keeps a newest-first list of damage types without repeats, the last reported hit points and the
 * last warning, and rewrites three labels from them. ExplicitInit clears this state only when
 * given a different aircraft than before, then redraws. Every SetViewOfDamage call updates the
 * state and redraws.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Damage screen: lists the parts damaged so far (latest first), the hit points left and the last
/// warning. The panel feeds it every damage through SetViewOfDamage.
/// </summary>
public class ScreenDMG : ScreenCockpit {
	[Space( 5f )]
	public UILabel PartsLabel;
	public UILabel HPLabel;
	public UILabel WarningLabel;
	public int MaxPartsLines = 8;

	private readonly List<Damageable.DamageType> damagedParts = new List<Damageable.DamageType>();
	/// <summary>
	/// -1 means no hit points have been reported yet, shown as "HP --".
	/// </summary>
	private float hpRemaining = -1f;
	private WarningsDisplay.WarnType lastWarning = WarningsDisplay.WarnType.NoWarn;


	public override void ExplicitInit( AircraftPhysics aircraft ) {
		// Another aircraft starts with a clean list.
		if ( aircraft != this.aircraft ) {
			damagedParts.Clear();
			hpRemaining = -1f;
			lastWarning = WarningsDisplay.WarnType.NoWarn;
		}
		base.ExplicitInit( aircraft );
		RefreshView();
	}

	public void SetViewOfDamage( Damageable.DamageData dmgData ) {
		if ( dmgData == null )
			return;

		Damageable.DamageType type = dmgData.DamageType;
		if ( type != Damageable.DamageType.None && type != Damageable.DamageType.OutRunway && type != Damageable.DamageType.NoDamage ) {
			// Removing and reinserting moves a repeated type to the top: list [A, B] hit on B
			// becomes [B, A].
			damagedParts.Remove( type );
			damagedParts.Insert( 0, type );
		}
		hpRemaining = dmgData.HPRemaining;
		// The shown warning stays until another report carries a warning other than None.
		if ( dmgData.WarnType != Damageable.WarningType.None )
			lastWarning = dmgData.WarnType;

		RefreshView();
	}

	private void RefreshView() {
		// sb is created on first use and reused across redraws.
		if ( sb == null )
			sb = new System.Text.StringBuilder( 256 );

		if ( PartsLabel != null ) {
			sb.Remove( 0, sb.Length );
			if ( damagedParts.Count == 0 )
				sb.Append( "NO DAMAGE" );
			// Only the newest MaxPartsLines entries are shown; older ones stay in the list.
			for ( int i = 0; i < damagedParts.Count && i < MaxPartsLines; i++ ) {
				if ( i > 0 )
					sb.AppendLine();
				sb.Append( ReadableName( damagedParts[i].ToString() ) );
			}
			PartsLabel.text = sb.ToString();
		}
		if ( HPLabel != null )
			HPLabel.text = hpRemaining < 0f ? "HP --" : "HP " + hpRemaining.ToString( "F0" );
		if ( WarningLabel != null )
			WarningLabel.text = lastWarning == WarningsDisplay.WarnType.NoWarn ? string.Empty : ReadableName( lastWarning.ToString() );
	}

	/// <summary>
	/// "LeftWingTip" reads "LEFT WING TIP", "Engine1" reads "ENGINE 1".
	/// </summary>
	public static string ReadableName( string name ) {
		var text = new System.Text.StringBuilder( name.Length + 4 );
		for ( int i = 0; i < name.Length; i++ ) {
			char c = name[i];
			// A space goes before each uppercase letter after the first character, and before the
			// first digit of a run. So "Engine12" gives "ENGINE 12", not "ENGINE 1 2".
			if ( i > 0 && ( char.IsUpper( c ) || ( char.IsDigit( c ) && !char.IsDigit( name[i - 1] ) ) ) )
				text.Append( ' ' );
			text.Append( char.ToUpperInvariant( c ) );
		}
		return text.ToString();
	}
}
