using UnityEngine;
using System;
using System.Text;

/// <summary>
/// Shows the warnings of the linked controllables (and the game's own notices) as a text line on
/// the game panel, and plays their alarm sound.
/// </summary>
public class WarningsDisplay : MonoBehaviour
{
	/// <summary>
	/// Values below AlarmsStart are notices (text and a short sound); from AlarmsStart up they
	/// are cockpit alarms. 240..250 are the altitude callouts, one per AircraftPhysics minimum
	/// (10, 20, 30, 40, 50, 100, 200, 300, 400, 500 and 550 ft): code 240+i calls minimum i.
	/// </summary>
	public enum WarnType
	{
		NoWarn = 0,

		// aircraft systems
		EngineDefective,
		EngineStarting,
		EngineShuttingDown,
		SpoilersInoperable,
		AutoBrakesThrottleDown,
		AutoBrakesOff,
		GearInoperable,
		GearOnGround,
		GearIsMoving,
		GearRetracting,
		GearSlowDown,
		ReverserInoperable,
		NoReverser,
		FlapsInoperable,
		FlapsSlowDown,
		SystemsDamaged,

		// gameplay notices
		Success = 50,
		AutoPilotNotOnGround,
		CantLeaveVehicleHere,
		CantTransferNoOther,
		CantTransferNoSpace,
		CantTransferFlatClosed,
		CantTransferNotAligned,
		CantAirdropOnGround,
		CantAirdropNotFlat,
		CantAirdropObstruct,
		CantExitCargoBay,
		CantDrive,

		// cockpit alarms
		Stall = 200,
		SinkRate,
		BankAngle,
		PullUpAndAside,
		AvoidTerrain,
		PullUp,
		Warning,
		GearSpeedExceeded,
		FlapsSpeedExceeded,
		SpeedCritical,

		// altitude callouts
		Minimums10 = 240,
		Minimums20,
		Minimums30,
		Minimums40,
		Minimums50,
		Minimums100,
		Minimums200,
		Minimums300,
		Minimums400,
		Minimums500,
		Minimums550 = 250
	}

	public const WarnType AlarmsStart = WarnType.Stall;
	public const WarnType CalloutsStart = WarnType.Minimums10;

	/// <summary>
	/// Text and sound of one warning; warnings without an entry show their default text.
	/// </summary>
	[Serializable]
	public class WarnItem
	{
		public WarnType Type;
		public string Text;
		public AudioClip Sound;
	}

	// The slot of the controllables' warning receivers kept for the game panel (as the damage
	// receivers' slot the aircraft module takes).
	public const string ReceiverSlotName = "_Reserved_PanelGame_";

	[Space(5)]
	public UILabel WarningLabel;
	public float TimeDisplayWarning = 2.5f;
	public float TimeFadeOutWarning = 0.5f;
	[Space(5)]
	public WarnItem[] Items;
	public AudioClip DefaultNoticeSound;
	public AudioClip DefaultAlarmSound;
	public Color NoticeColor = new Color(1f, 1f, 1f, 1f);
	public Color AlarmColor = new Color(1f, 0.25f, 0.2f, 1f);

	private Useful.EventReceivers[][] linkedSources = new Useful.EventReceivers[0][];
	private AudioSource audioSource;
	private Vector3 labelLocalPos;
	private float customYOffset;
	private float masterWarningsVolume = 1f;
	private float timer = -1f;

	public WarnType CrtWarning { get; private set; }

	public float MasterWarningsVolume
	{
		get { return masterWarningsVolume; }
	}

	/// <summary>
	/// Vertical offset of the warning line from its inspector place (a mission may move it out of
	/// the way of its own UI).
	/// </summary>
	public float CustomYOffset
	{
		get { return customYOffset; }
		set
		{
			customYOffset = value;
			if (WarningLabel != null)
			{
				WarningLabel.transform.localPosition = labelLocalPos + Vector3.up * value;
			}
		}
	}


	public void OneTimeInit()
	{
		CrtWarning = WarnType.NoWarn;
		if (WarningLabel != null)
		{
			labelLocalPos = WarningLabel.transform.localPosition;
			WarningLabel.text = string.Empty;
			WarningLabel.alpha = 0f;
		}

		audioSource = GetComponent<AudioSource>();
		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}
		audioSource.playOnAwake = false;
		audioSource.loop = false;
		audioSource.volume = masterWarningsVolume;
	}


	public void SetMasterWarningsVolume(float volume)
	{
		masterWarningsVolume = Mathf.Clamp01(volume);
		if (audioSource != null)
		{
			audioSource.volume = masterWarningsVolume;
		}
	}


	/// <summary>
	/// Takes this display's slot in the given receivers, so their warnings come here. A reset
	/// first releases every source linked before; null receivers link nothing.
	/// </summary>
	public void LinkToWarningsSource(Useful.EventReceivers[] receivers, bool reset)
	{
		if (reset)
		{
			foreach (Useful.EventReceivers[] source in linkedSources)
			{
				Useful.FindAndSetReceiver(source, ReceiverSlotName, null, null);
			}
			linkedSources = new Useful.EventReceivers[0][];
			HideWarning();
		}

		if (receivers != null && Array.IndexOf(linkedSources, receivers) < 0)
		{
			Useful.FindAndSetReceiver(receivers, ReceiverSlotName, gameObject, "OnDisplayWarning");
			Array.Resize(ref linkedSources, linkedSources.Length + 1);
			linkedSources[linkedSources.Length - 1] = receivers;
		}
	}


	/// <summary>
	/// Shows the warning's text. A warning repeated while it is still shown only keeps it up; its
	/// sound is not restarted.
	/// </summary>
	public void OnDisplayWarning(WarnType warnType)
	{
		if (warnType == WarnType.NoWarn)
		{
			return;
		}

		bool repeated = warnType == CrtWarning && timer > 0f;
		CrtWarning = warnType;
		timer = TimeDisplayWarning;

		WarnItem item = Array.Find(Items, (WarnItem w) => w.Type == warnType);
		if (WarningLabel != null)
		{
			WarningLabel.text = (item != null && !string.IsNullOrEmpty(item.Text)) ? item.Text : GetDefaultText(warnType);
			WarningLabel.color = IsAlarm(warnType) ? AlarmColor : NoticeColor;
			WarningLabel.alpha = 1f;
		}

		if (!repeated && audioSource != null)
		{
			AudioClip clip = (item != null && item.Sound != null) ? item.Sound :
				(IsAlarm(warnType) ? DefaultAlarmSound : DefaultNoticeSound);
			if (clip != null)
			{
				audioSource.clip = clip;
				audioSource.volume = masterWarningsVolume;
				audioSource.Play();
			}
		}
	}


	public void HideWarning()
	{
		timer = -1f;
		CrtWarning = WarnType.NoWarn;
		if (WarningLabel != null)
		{
			WarningLabel.text = string.Empty;
			WarningLabel.alpha = 0f;
		}
	}


	public static bool IsAlarm(WarnType warnType)
	{
		return warnType >= AlarmsStart && warnType < CalloutsStart;
	}


	/// <summary>
	/// Callouts read their feet ("100"); the other warnings their name in words ("GEAR SLOW
	/// DOWN"), apart from the few whose name reads badly.
	/// </summary>
	public static string GetDefaultText(WarnType warnType)
	{
		switch (warnType)
		{
		case WarnType.NoWarn: return string.Empty;
		case WarnType.Success: return "SUCCESS";
		case WarnType.AutoPilotNotOnGround: return "AUTOPILOT CAN'T BE USED ON THE GROUND";
		case WarnType.CantLeaveVehicleHere: return "CAN'T LEAVE THE VEHICLE HERE";
		case WarnType.CantTransferNoOther: return "NOTHING TO TRANSFER CARGO WITH";
		case WarnType.CantTransferNoSpace: return "NO SPACE FOR THE CARGO";
		case WarnType.CantTransferFlatClosed: return "CARGO DOOR IS NOT OPEN FLAT";
		case WarnType.CantTransferNotAligned: return "NOT ALIGNED WITH THE CARGO DOOR";
		case WarnType.CantAirdropOnGround: return "CAN'T AIRDROP ON THE GROUND";
		case WarnType.CantAirdropNotFlat: return "CARGO DOOR IS NOT OPEN FLAT";
		case WarnType.CantAirdropObstruct: return "CARGO DOOR IS OBSTRUCTED";
		case WarnType.CantExitCargoBay: return "CAN'T LEAVE THE CARGO BAY NOW";
		case WarnType.CantDrive: return "CAN'T DRIVE THIS VEHICLE NOW";
		case WarnType.PullUpAndAside: return "PULL UP! PULL ASIDE!";
		case WarnType.PullUp: return "PULL UP!";
		}

		if (warnType >= CalloutsStart && warnType <= WarnType.Minimums550)
		{
			return warnType.ToString().Substring("Minimums".Length);
		}

		string name = warnType.ToString();
		StringBuilder sb = new StringBuilder(name.Length + 8);
		for (int i = 0; i < name.Length; i++)
		{
			if (i > 0 && char.IsUpper(name[i]))
			{
				sb.Append(' ');
			}
			sb.Append(char.ToUpperInvariant(name[i]));
		}
		return sb.ToString();
	}


	private void Update()
	{
		if (timer < 0f)
		{
			return;
		}

		timer -= Useful.RealDT;
		if (timer <= 0f)
		{
			HideWarning();
		}
		else if (WarningLabel != null)
		{
			WarningLabel.alpha = Mathf.InverseLerp(0f, TimeFadeOutWarning, timer);
		}
	}
}
