using UnityEngine;

/// <summary>
/// Head-up display over the panel: speed, altitude, heading and a pitch ladder that turns with the
/// roll. Shown only for a linked aircraft whose cockpit HUD is on (flickering while it switches)
/// and while the camera is in a pilot's seat.
/// </summary>
public class HeadsUpDisplay : MonoBehaviour
{
	public GameObject Container;
	[Space(5f)]
	public UILabel SpeedLabel;
	public UILabel AltLabel;
	public UILabel HeadingLabel;
	[Space(5f)]
	public Transform PitchLadder;
	public float PitchPointsPerDeg = 4f;
	public float MaxPitchPoints = 200f;

	protected AircraftPhysics aircraft;
	protected Cockpit cockpit;


	public void LinkToAircraft(AircraftPhysics aircraft)
	{
		this.aircraft = aircraft;
		cockpit = (aircraft != null) ? aircraft.GetComponent<Cockpit>() : null;
		RefreshVisibility();
	}

	/// <summary>
	/// True while the HUD should be seen: linked, cockpit HUD on (or lit during its flicker) and a
	/// pilot's camera.
	/// </summary>
	public bool IsShown
	{
		get
		{
			if (aircraft == null)
			{
				return false;
			}
			if (cockpit != null)
			{
				int state = cockpit.HUDCrtState;
				if (state == 0 || (state != 1 && !Useful.FlickerOn))
				{
					return false;
				}
			}
			FollowCams cams = Useful.UseFollowCams;
			if (cams != null && cams.CrtCamPivot != null)
			{
				CamPivot.Flavour flavo = cams.CrtCamPivot.Flavo;
				return flavo == CamPivot.Flavour.Cockpit_Captain || flavo == CamPivot.Flavour.Cockpit_Close_Captain
					|| flavo == CamPivot.Flavour.Cockpit_Copilot || flavo == CamPivot.Flavour.Cockpit_Close_Copilot;
			}
			return false;
		}
	}

	void LateUpdate()
	{
		if (RefreshVisibility())
		{
			RefreshValues();
		}
	}

	protected bool RefreshVisibility()
	{
		bool shown = IsShown;
		if (Container != null && Container.activeSelf != shown)
		{
			Container.SetActive(shown);
		}
		return shown;
	}

	protected void RefreshValues()
	{
		if (SpeedLabel != null)
		{
			SpeedLabel.text = (aircraft.FwdAndBackSpeed * Useful.GetSpeedConversion()).ToString("F0");
		}
		if (AltLabel != null)
		{
			AltLabel.text = (aircraft.Altitude * Useful.GetAltitudeConversion()).ToString("F0");
		}
		if (HeadingLabel != null)
		{
			HeadingLabel.text = ((int)Mathf.Repeat(Mathf.Round(aircraft.Heading), 360f)).ToString("000");
		}
		if (PitchLadder != null)
		{
			float pitch = -aircraft.PitchAngle * Mathf.Rad2Deg;
			float roll = aircraft.RollAngle * Mathf.Rad2Deg;
			Useful.ChangeTransformLocalEulers(PitchLadder, Useful.ElemName.Z, roll);
			Useful.ChangeTransformLocalPos(PitchLadder, Useful.ElemName.Y, Mathf.Clamp(-pitch * PitchPointsPerDeg, -MaxPitchPoints, MaxPitchPoints));
		}
	}
}
