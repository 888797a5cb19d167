using System.IO;
using UnityEngine;
using Xunit;

// The main menu, unlocks, settings and controls, pause and end of mission, through the scene.
public class MenuTests : SceneTest {
  static UIManager UI { get { return SceneMenus.UI; } }
  static MenuFreeFlight FreeFlight { get { return SceneFreeFlight.Menu; } }

  static void Click(string path) {
    Program.Click(Program.Find("Scene/UI/" + path));
  }

  // Each start runs on the settings store of the file, saved before the next start.
  static void Start(string prefs) {
    PlayerPrefs.Save();
    PlayerPrefs.Open(prefs);
    Scene.Build();
    Seconds(0.1f);
  }

  static void AssertMessage(string title, string price, bool canUnlock) {
    Assert.True(UI.MessageBox.activeSelf);
    Assert.Equal(title, UI.MessageTitle.text);
    Assert.Contains(price + " wings", UI.MessageText.text);
    Assert.Equal(canUnlock, UI.UnlockButtons.activeSelf);
  }

  [Fact]
  public void GameStartsOnTheMainMenu() {
    StringWriter output = new StringWriter();
    Program.Execute("frames 30", output);
    Program.Execute("screen", output);
    Click("MainMenu/Tabs/WINGS");
    Program.Execute("frames 1", output);
    Program.Execute("screen", output);
    string text = output.ToString();
    Assert.Contains("Scene/UI/MainMenu/Title: MAIN MENU", text);
    Assert.Contains("Scene/UI/MainMenu/Wings: 500", text);
    Assert.Contains("Scene/UI/MainMenu/Tabs/FREEFLIGHT/Label: FREE FLIGHT", text);
    Assert.Contains("Scene/UI/MainMenu/FreeFlight/Fly/Label: FLY", text);
    Assert.Contains("Scene/UI/MainMenu/WingsMenu/SystemReady: CHARTBOOST INITIALIZED", text);
    Assert.Contains("Scene/UI/MainMenu/WingsMenu/RewardedAds/Info: ", text);
    Assert.False(FreeFlight.gameObject.activeSelf);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // 500 wings at the start: the aircraft (300) and the airport (200) are bought, the vehicle (1000) not.
  [Fact]
  public void LockedItemsAreBoughtWithWingsAndStayBought() {
    string prefs = System.IO.Path.GetTempFileName();
    try {
      Start(prefs);
      Program.Click(FreeFlight.AircraftItems[1].Button.gameObject);
      AssertMessage("UNLOCK", "300", true);
      Click("MessageBox/UnlockButtons/Unlock");
      Assert.Null(FreeFlight.AircraftItems[1].Lock);
      Click("MainMenu/FreeFlight/Locations/NorthAirport");
      AssertMessage("UNLOCK", "200", true);
      Click("MessageBox/UnlockButtons/Unlock");
      Assert.Equal("0", UI.WingsLabel.text);
      Program.Click(FreeFlight.VehicleItems[2].Button.gameObject);
      AssertMessage("LOCKED", "1000", false);
      Click("MessageBox/Ok");
      Assert.False(UI.MessageBox.activeSelf);

      Start(prefs);
      Assert.Null(FreeFlight.AircraftItems[1].Lock);
      Assert.Null(GameObject.Find("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport/Lock"));
      Assert.NotNull(FreeFlight.VehicleItems[2].Lock);
      Assert.Equal("0", UI.WingsLabel.text);
      Assert.Equal(0, EngineLoop.ExceptionCount);
    } finally {
      File.Delete(prefs);
    }
  }

  [Fact]
  public void SettingsAndControlsAreAppliedSavedAndRestored() {
    string prefs = System.IO.Path.GetTempFileName();
    try {
      Start(prefs);
      Click("MainMenu/Settings");
      Seconds(0.1f);
      MenuSettings s = UI.SettingsMenu;
      s.MasterVolumeSlider.sliderValue = 0.6f;
      s.AlarmsVolumeSlider.sliderValue = 0.3f;
      s.CollisionWarnTimeSlider.sliderValue = 0.25f;
      s.HUDTransparencySlider.sliderValue = 0.5f;
      s.UnitsMeasureSlider.sliderValue = 1f;
      Click("Settings/FPSLimit40");
      Click("Settings/TerrainBump");
      Click("Settings/BlobShadow");
      Click("Settings/CamFlavours/Cam0/Down");
      Click("Settings/Close");
      Click("MainMenu/Controls");
      Seconds(0.1f);
      Click("Controls/Presets/JOYSTICK");
      UI.ControlsMenu.RollSensitivitySlider.sliderValue = 0.8f;
      Click("Controls/PitchInvert");
      for (int start = 0; start < 2; start++) {
        if (start == 1)
          Start(prefs);
        s = UI.SettingsMenu;
        Assert.Equal(0.6f, Useful.SoundMasterVolume, 3);
        Assert.Equal(0.3f, UI.GamePanel.WarnDisplay.MasterWarningsVolume, 3);
        Assert.Equal(2f, Useful.CollisionWarnTime, 3);
        Assert.Equal(0.5f * s.HUDMaxAlpha, s.HUDMaterial.color.a, 3);
        Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
        Assert.Equal("IMPERIAL", s.UnitsStandardLabel.text);
        Assert.Equal(40, Application.targetFrameRate);
        Assert.True(s.FPSLimit40Checkbox.isChecked && !s.FPSLimit30Checkbox.isChecked && !s.TerrainBumpCheckbox.isChecked);
        Assert.False(Useful.TerrainBump || Useful.BlobSahdows);
        Assert.Equal(CamPivot.Flavour.Forward_Floating, UI.Cams.CamFlavours[0]);
        Assert.Equal(Useful.MobileControlMethod.Joystick, Useful.RollInputType);
        Assert.Equal(0.8f, UI.ControlsMenu.RollSensitivitySlider.sliderValue, 3);
        Assert.Equal(0.8f, Useful.RollSensitivity, 3);
        Assert.True(Useful.PitchInvert && UI.ControlsMenu.PitchInvertCheckbox.isChecked);
      }
      Assert.Equal(0, EngineLoop.ExceptionCount);
    } finally {
      File.Delete(prefs);
    }
  }

  [Fact]
  public void PauseAndEndOfMissionShowTheirMenus() {
    SceneWorld.FreeFlightMission.Reward = 150;
    Seconds(0.1f);
    Click("MainMenu/FreeFlight/Fly");
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/Panel/Sub/Pause"));
    Assert.True(UI.PauseMenu.gameObject.activeSelf);
    Assert.Equal(0f, Time.timeScale);
    Assert.Equal("Free Flight", UI.PauseMenu.GeneralInfoLabel.text);
    Click("PauseMenu/Resume");
    Assert.False(UI.PauseMenu.gameObject.activeSelf);

    UI.MissionsMng.OnMissionOver(true);
    Seconds(UI.EndMenuDelay + 0.1f);
    MenuEndMission end = UI.EndMenu;
    Assert.True(end.gameObject.activeSelf);
    Assert.Equal("LEVEL COMPLETED", end.GeneralInfoLabel.text);
    Assert.Equal("+150", end.ProgressValLabels[4].text);
    Assert.Equal("650", end.ProgressValLabels[3].text);
    Click("EndMenu/Next");
    Assert.True(UI.MainMenuRoot.activeSelf);

    Click("MainMenu/FreeFlight/Fly");
    UI.MissionsMng.OnMissionOver(false);
    Seconds(UI.EndMenuDelay + 0.1f);
    Assert.Equal("LEVEL FAILED", end.GeneralInfoLabel.text);
    Assert.Equal("0", end.ProgressValLabels[4].text);
    Assert.True(end.CancelLabels.activeSelf);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
