using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's UI root and flow: sets up the managers and menus once (OneTimeInit), runs the main
/// menu over its background mission, starts free flight and the missions, and handles pause, the
/// end of a mission, unlock messages, the ads' messages and the wings shown.
/// </summary>
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// The offer of rewarded ads, shown on the menu that asks for it.
	/// </summary>
	[Serializable]
	public class RewardedAdsOffer
	{
		public GameObject Container;
		public UILabel InfoLabel;
		public GameObject VideoButton;		// shown while videos pay (regular ads or a pack)

		/// <summary>
		/// Shows the offer on the menu (moved under it, keeping its local place), or hides it when
		/// the menu that shows it goes.
		/// </summary>
		public void Reposition(MenuBase menu, bool show)
		{
			Transform t = Container.transform;
			if (show)
			{
				Vector3 localPos = t.localPosition;
				Vector3 localScale = t.localScale;
				t.parent = menu.transform;
				t.localPosition = localPos;
				t.localScale = localScale;
				Container.SetActive(true);
			}
			else if (t.parent == menu.transform)
			{
				Container.SetActive(false);
			}
		}
	}

	static readonly string VersionKey = "AppVersion";
	const int MaxAdsLogLines = 12;

	public string Version = "1.0";
	[Space(5)]
	public MissionsManager MissionsMng;
	public AdsSystem AdsSystem;
	public PanelGame GamePanel;
	public FollowCams Cams;
	[Space(5)]
	public GameObject MainMenuRoot;
	public MenuBase[] TabMenus;				// main menu pages, shown by their checkboxes
	public MenuFreeFlight FreeFlightMenu;
	public MenuSettings SettingsMenu;
	public MenuControls ControlsMenu;
	public MenuCoins CoinsMenu;
	public MenuPauseMission PauseMenu;
	public MenuEndMission EndMenu;
	public RewardedAdsOffer RewardedAds;
	[Space(5)]
	public GameObject MessageBox;
	public UILabel MessageTitle;
	public UILabel MessageText;
	public GameObject UnlockButtons;
	public GameObject OkButton;
	[Space(5)]
	public UILabel WingsLabel;
	public UILabel AdsLogLabel;
	public UISprite Fader;
	public float FadeTime = 0.6f;
	public float EndMenuDelay = 3f;
	[Space(5)]
	public Color NormalColor = new Color(1f, 1f, 1f, 1f);
	public Color ImportantColor = new Color(1f, 0.8f, 0.2f, 1f);
	public Color WarningColor = new Color(1f, 0.25f, 0.2f, 1f);

	private bool initialized;
	private bool paused;
	private float endMenuTimer = -1f;
	private float fadeTimer = -1f;
	private bool fadeHold;
	private List<string> adsLog = new List<string>();


	// A mission the player plays (not the menu's background one) is running
	private bool InPlayableMission
	{
		get
		{
			Mission mission = MissionsMng.CrtMission;
			return mission != null && mission.TypeOfMission != Mission.TypeGameplay.Menu
				&& mission.TypeOfMission != Mission.TypeGameplay.Viewer;
		}
	}


	//
	// Set up
	//

	private void Awake()
	{
		Useful.UseUIManager = this;
		Useful.UseFreeFlightMenu = FreeFlightMenu;
		if (Cams == null)
		{
			Cams = Useful.UseFollowCams;
		}
	}


	private void Start()
	{
		OneTimeInit();
	}


	/// <summary>
	/// Once, after every object's Awake: the game panel, the managers, the ads and the menus in
	/// that order, then the main menu over the background mission.
	/// </summary>
	public void OneTimeInit()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;

		if (Cams == null)
		{
			Cams = Useful.UseFollowCams;
		}
		string prevVersion = PlayerPrefs.GetString(VersionKey, string.Empty);
		PlayerPrefs.SetString(VersionKey, Version);

		GamePanel.OneTimeInit();
		MissionsMng.OneTimeInit(this);
		AdsSystem.OneTimeInit(this, prevVersion);
		SettingsMenu.OneTimeInit(this);
		SettingsMenu.SetActive(false);
		ControlsMenu.OneTimeInit(this);
		ControlsMenu.SetActive(false);
		FreeFlightMenu.OneTimeInit(this);
		CoinsMenu.OneTimeInit(this);
		PauseMenu.OneTimeInit(this);
		PauseMenu.SetActive(false);
		EndMenu.OneTimeInit(this);
		EndMenu.SetActive(false);
		RewardedAds.Container.SetActive(false);
		HideMessage();
		Fader.gameObject.SetActive(false);

		RefreshWings();
		RefreshRewardedAdsMode();
		StartMenuMission();
		ShowMainMenu(true);
	}


	//
	// Flow
	//

	/// <summary>
	/// Shows the main menu with the page whose tab is checked (the first page when none is).
	/// </summary>
	public void ShowMainMenu(bool show)
	{
		MainMenuRoot.SetActive(show);
		if (!show)
		{
			return;
		}

		MenuBase shown = Array.Find(TabMenus, (MenuBase m) => m.GetMenuCheckbox() != null && m.GetMenuCheckbox().isChecked);
		if (shown == null && TabMenus.Length > 0)
		{
			shown = TabMenus[0];
		}
		foreach (MenuBase menu in TabMenus)
		{
			if (menu != shown)
			{
				menu.SetActive(false);
			}
		}
		if (shown != null)
		{
			shown.SetActive(true);
		}
	}


	/// <summary>
	/// Starts a mission: a mission to play gets the game panel and the controls; the menu's
	/// mission only shows its objects behind the menus.
	/// </summary>
	public void PlayMission(Mission mission)
	{
		SetPaused(false);
		endMenuTimer = -1f;
		PauseMenu.SetActive(false);
		EndMenu.SetActive(false);

		GamePanel.LinkToMission(null);
		MissionsMng.StartMission(mission);

		if (InPlayableMission)
		{
			ShowMainMenu(false);
			GamePanel.SetActive(true);
			GamePanel.EnableDisableGameUI(PanelGame.UIMode.Play);
			GamePanel.LinkToMission(mission);
			GamePanel.EnableDisableGameplay(true);
		}
		else
		{
			GamePanel.SetActive(false);
			// Menu missions only set up the camera views of their controllable.
			if (mission.CrtControllable != null)
			{
				GamePanel.LinkToMission(mission);
			}
			GamePanel.EnableDisableGameplay(false, true);
		}
	}


	/// <summary>
	/// The main menu's background mission (none: just ends the current mission).
	/// </summary>
	public void StartMenuMission()
	{
		if (MissionsMng.MenuMission != null)
		{
			PlayMission(MissionsMng.MenuMission);
		}
		else
		{
			GamePanel.LinkToMission(null);
			MissionsMng.EndCrtMission();
			GamePanel.SetActive(false);
		}
	}


	/// <summary>
	/// Told by the missions manager: the panel shows the outcome, then the end menu comes.
	/// </summary>
	public void OnMissionOver(bool success)
	{
		GamePanel.EnableDisableGameUI(success ? PanelGame.UIMode.EndSuccess : PanelGame.UIMode.EndFailure);
		endMenuTimer = EndMenuDelay;
	}


	private void ShowEndMenu()
	{
		endMenuTimer = -1f;
		GamePanel.EnableDisableGameplay(false);
		EndMenu.SetActive(true);
	}


	private void SetPaused(bool pause)
	{
		paused = pause;
		Time.timeScale = pause ? 0f : 1f;
	}


	private void QuitToMainMenu()
	{
		SettingsMenu.StoreOtherSettings();
		StartMenuMission();
		ShowMainMenu(true);
	}


	/// <summary>
	/// Fades the screen in from black (holdDark keeps it black until the next fade).
	/// </summary>
	public void FadeOut(bool holdDark)
	{
		Fader.alpha = 1f;
		Fader.gameObject.SetActive(true);
		fadeHold = holdDark;
		fadeTimer = FadeTime;
	}


	private void Update()
	{
		float dt = Useful.RealDT;

		if (fadeTimer >= 0f && !fadeHold)
		{
			fadeTimer -= dt;
			Fader.alpha = FadeTime > 0f ? Mathf.Clamp01(fadeTimer / FadeTime) : 0f;
			if (fadeTimer <= 0f)
			{
				fadeTimer = -1f;
				Fader.gameObject.SetActive(false);
			}
		}

		if (endMenuTimer >= 0f)
		{
			endMenuTimer -= dt;
			if (endMenuTimer < 0f)
			{
				ShowEndMenu();
			}
		}
	}


	private void OnApplicationQuit()
	{
		if (initialized)
		{
			SettingsMenu.StoreOtherSettings();
		}
	}


	//
	// Messages
	//

	public void ShowMessage(string title, string text, bool withUnlockButtons = false)
	{
		MessageTitle.text = title;
		MessageText.text = text;
		UnlockButtons.SetActive(withUnlockButtons);
		OkButton.SetActive(!withUnlockButtons);
		MessageBox.SetActive(true);
	}


	public void HideMessage()
	{
		MessageBox.SetActive(false);
	}


	/// <summary>
	/// Offers to unlock the item for its price (kind names it: "AIRCRAFT", "VEHICLE"..., may be
	/// empty); without enough wings, only tells the price.
	/// </summary>
	public void ShowMessageUnlock(string kind, string itemName, int price)
	{
		string what = string.IsNullOrEmpty(kind) ? string.Format("'{0}'", itemName) : string.Format("{0} '{1}'", kind, itemName);
		int wings = MissionsMng.CrtW;
		if (wings >= price)
		{
			ShowMessage("UNLOCK", string.Format("Unlock {0} for {1} wings?\n\nYou have {2} wings.", what, price, wings), true);
		}
		else
		{
			ShowMessage("LOCKED", string.Format("Unlocking {0} takes {1} wings.\n\nYou have {2} wings.", what, price, wings));
		}
	}


	public void ShowMessageCantUnlock()
	{
		ShowMessage("LOCKED", "Unlock IN PERSON first:\nthe vehicles can be unlocked after it.");
	}


	/// <summary>
	/// The ads' error of the last try to show an ad (null: it went well, nothing is shown).
	/// </summary>
	public void SetAdsNetworkError(string errorText)
	{
		if (errorText != null)
		{
			ShowMessage("ADS", errorText);
		}
		else if (MessageTitle.text == "ADS")
		{
			HideMessage();
		}
	}


	public void LogAdsNetworkEvent(string text)
	{
		Debug.Log("[Ads] " + text);
		adsLog.Add(text);
		if (adsLog.Count > MaxAdsLogLines)
		{
			adsLog.RemoveAt(0);
		}
		AdsLogLabel.text = string.Join("\n", adsLog.ToArray());
	}


	public void AfterAdShown(AdsSystem.AdType adType, int reward)
	{
		ShowMessage("WINGS", reward > 0 ? string.Format("You earned {0} wings!", reward) : "Thank you for watching.");
		RefreshRewardedAdsMode();
	}


	/// <summary>
	/// What the rewarded ads offer proposes now: the videos left of a pack, else a video for wings,
	/// and always a rewarded video (its button); the video button shows while videos are offered.
	/// </summary>
	public void RefreshRewardedAdsMode()
	{
		string rewarded = string.Format("REWARDED VIDEO FOR {0} WINGS", AdsSystem.RewardedAdsNumWings);
		if (AdsSystem.MustShowPackAds)
		{
			RewardedAds.InfoLabel.text = string.Format("PACK OF {0} WINGS: {1} OF {2} VIDEOS LEFT",
				AdsSystem.SelPackNumWings, AdsSystem.SelPackCrtNumAds, AdsSystem.SelPackTotalNumAds);
		}
		else if (AdsSystem.CanShowRegularAds)
		{
			RewardedAds.InfoLabel.text = string.Format("VIDEO FOR {0} WINGS, {1}", AdsSystem.RegularNumWings, rewarded);
		}
		else
		{
			RewardedAds.InfoLabel.text = rewarded;
		}
		RewardedAds.VideoButton.SetActive(AdsSystem.MustShowPackAds || AdsSystem.CanShowRegularAds);
	}


	public void RefreshWings()
	{
		WingsLabel.text = MissionsMng.CrtW.ToString();
	}


	public void PlayClickButtonSound()
	{
		Useful.PlayClickButtonSound();
	}


	//
	// Callbacks
	//

	private void OnMainMenuTab(int state)
	{
		MenuBase menu = Array.Find(TabMenus, (MenuBase m) => m.GetMenuCheckbox() == UICheckbox.current);
		if (menu != null)
		{
			menu.SetActive(state > 0);
		}
		if (Mathf.Abs(state) >= 2 && state > 0)
		{
			PlayClickButtonSound();
		}
	}


	private void OnFly()
	{
		PlayClickButtonSound();
		Mission freeFlight = MissionsMng.FreeFlightMission;
		FreeFlightMenu.PrepareFreeFlightMission(freeFlight);
		PlayMission(freeFlight);
	}


	/// <summary>
	/// A mission's button, named as the mission.
	/// </summary>
	private void OnPlayMission(GameObject sender)
	{
		Mission mission = MissionsMng.FindMission(sender.name);
		if (mission != null)
		{
			PlayClickButtonSound();
			PlayMission(mission);
		}
	}


	/// <summary>
	/// Pauses the mission being played: the pause menu over a stopped game.
	/// </summary>
	public void OnPause()
	{
		if (!InPlayableMission || paused || MissionsMng.MissionOver != 0)
		{
			return;
		}
		SetPaused(true);
		GamePanel.EnableDisableGameplay(false);
		PauseMenu.SetActive(true);
	}


	private void OnResume()
	{
		if (!paused)
		{
			return;
		}
		PauseMenu.SetActive(false);
		SetPaused(false);
		GamePanel.EnableDisableGameplay(true);
		PlayClickButtonSound();
	}


	private void OnRestartMission()
	{
		PlayClickButtonSound();
		PlayMission(MissionsMng.CrtMission);
	}


	private void OnQuitMission()
	{
		PlayClickButtonSound();
		QuitToMainMenu();
	}


	private void OnToggleSettings()
	{
		bool show = !SettingsMenu.gameObject.activeSelf;
		SettingsMenu.SetActive(show);
		if (!show)
		{
			SettingsMenu.StoreOtherSettings();
		}
		PlayClickButtonSound();
	}


	private void OnToggleControls()
	{
		ControlsMenu.SetActive(!ControlsMenu.gameObject.activeSelf);
		PlayClickButtonSound();
	}


	private void OnUnlockConfirm()
	{
		HideMessage();
		PlayClickButtonSound();
		if (!FreeFlightMenu.UnlockCurrentItem())
		{
			ShowMessage("LOCKED", "Not enough wings to unlock it.");
		}
	}


	private void OnMessageClose()
	{
		HideMessage();
		PlayClickButtonSound();
	}
}
