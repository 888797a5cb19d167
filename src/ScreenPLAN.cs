/*
 * A cockpit screen type that adds nothing to ScreenCockpit's behaviour.
 */
using UnityEngine;

public class ScreenPLAN : ScreenCockpit {
	public ScreenPLAN() {
	}
}
