/*
 * Drives the menus through the running scene by clicking object paths and reading back labels,
 * checkboxes and game-wide settings. Two tests give StartWith a temporary prefs file, change
 * things, then call StartWith on the same file again, so that what was bought or set is checked
 * both live and after a restart. The finally blocks delete that file, so each run starts from the
 * same fresh prefs. The pause test flies free flight, pauses and resumes, then ends the mission
 * once as a success and once as a failure to check the end menu. Each test ends by asserting that
 * the engine counted no exceptions.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The main menu, unlocks, settings and controls, pause and end of mission, through the scene.
public class MenuTests : SceneTest {
  static UIManager UI { get { return SceneMenus.UI; } }

  // The unlock offer at that price.
  static void AssertOffer(string price) {
    Assert.True(UI.MessageBox.activeSelf);
    Assert.Equal("UNLOCK", UI.MessageTitle.text);
    Assert.Contains(price + " wings", UI.MessageText.text);
    Assert.True(UI.UnlockButtons.activeSelf);
  }

  // 500 wings at the start: the aircraft (300) and the airport (200) are bought, the vehicle and
  // IN PERSON not.
  [Fact]
  public void LockedItemsAreBoughtWithWingsAndStayBought() {
    string prefs = System.IO.Path.GetTempFileName();
    try {
      StartWith(prefs);
      // The wings trace: 500 - 300 for the aircraft leaves 200, and the airport's 200 leaves
      // exactly 0, which the wings label checks below.
      Program.Click(Menu.AircraftItems[1].Button.gameObject);
      AssertOffer("300");
      Click("Scene/UI/MessageBox/UnlockButtons/Unlock");
      Assert.Null(Menu.AircraftItems[1].Lock);
      // The locked airport's click offers it, its locations collapsed until it is bought.
      Click("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport");
      AssertOffer("200");
      // The Expand child only exists once the airport is bought, so Find returns null while it is
      // locked and then finds location 36 under it.
      Assert.Null(GameObject.Find("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport/Expand"));
      Click("Scene/UI/MessageBox/UnlockButtons/Unlock");
      Assert.NotNull(GameObject.Find("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport/Expand/36"));
      Assert.Equal("0", UI.WingsLabel.text);
      // No vehicle can be bought before IN PERSON.
      Program.Click(Menu.VehicleItems[2].Button.gameObject);
      Assert.Equal("LOCKED", UI.MessageTitle.text);
      Assert.StartsWith("Unlock IN PERSON first", UI.MessageText.text);
      Click("Scene/UI/MessageBox/Ok");
      // IN PERSON (800) is beyond the wings left: offered with no unlock.
      Program.Click(Menu.AircraftItems[0].Button.gameObject);
      Program.Click(Custom(FFParamType.ItemInPerson).gameObject);
      Assert.Contains("800 wings", UI.MessageText.text);
      Assert.False(UI.UnlockButtons.activeSelf);
      Click("Scene/UI/MessageBox/Ok");
      Assert.False(UI.MessageBox.activeSelf);

      // Starting again from the same prefs file checks persistence: the two purchases stay
      // unlocked, the vehicle stays locked and the wings stay at 0.
      StartWith(prefs);
      Assert.Null(Menu.AircraftItems[1].Lock);
      Assert.Null(GameObject.Find("Scene/UI/MainMenu/FreeFlight/Locations/NorthAirport/Lock"));
      Assert.NotNull(Menu.VehicleItems[2].Lock);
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
      StartWith(prefs);
      Click("Scene/UI/MainMenu/Settings");
      Seconds(0.1f);
      MenuSettings s = UI.SettingsMenu;
      // The sliders are set directly rather than dragged; each value is then expected to reach its
      // setting both now and after a restart.
      s.MasterVolumeSlider.sliderValue = 0.6f;
      s.AlarmsVolumeSlider.sliderValue = 0.3f;
      s.CollisionWarnTimeSlider.sliderValue = 0.25f;
      s.HUDTransparencySlider.sliderValue = 0.5f;
      s.UnitsMeasureSlider.sliderValue = 1f;
      Click("Scene/UI/Settings/FPSLimit40");
      // Each of these checkboxes is clicked once and asserted off below, so a click flips it.
      Click("Scene/UI/Settings/TerrainBump");
      Click("Scene/UI/Settings/BlobShadow");
      Click("Scene/UI/Settings/CamFlavours/Cam0/Down");
      Click("Scene/UI/Settings/Close");
      Click("Scene/UI/MainMenu/Controls");
      Seconds(0.1f);
      Click("Scene/UI/Controls/Presets/JOYSTICK");
      UI.ControlsMenu.RollSensitivitySlider.sliderValue = 0.8f;
      Click("Scene/UI/Controls/PitchInvert");
      // Pass 0 checks what was applied live; pass 1 restarts from the saved prefs and must find
      // the same values.
      for (int start = 0; start < 2; start++) {
        if (start == 1)
          StartWith(prefs);
        s = UI.SettingsMenu;
        Assert.Equal(0.6f, Useful.SoundMasterVolume, 3);
        Assert.Equal(0.3f, UI.GamePanel.WarnDisplay.MasterWarningsVolume, 3);
        // The slider's 0.25 is not copied: it is read back as a CollisionWarnTime of 2.
        Assert.Equal(2f, Useful.CollisionWarnTime, 3);
        // The HUD alpha is scaled by HUDMaxAlpha, so 0.5 on the slider gives 0.5 * HUDMaxAlpha on
        // the speed label.
        Assert.Equal(0.5f * s.HUDMaxAlpha, ScenePanels.MainPanel.GetComponentInChildren<HeadsUpDisplay>(true).SpeedLabel.material.color.a, 3);
        Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
        Assert.Equal("IMPERIAL", s.UnitsStandardLabel.text);
        Assert.Equal(40, Application.targetFrameRate);
        // Ticking the 40 limit leaves the 30 limit unticked, so the FPS limits act as one choice.
        Assert.True(s.FPSLimit40Checkbox.isChecked && !s.FPSLimit30Checkbox.isChecked && !s.TerrainBumpCheckbox.isChecked);
        Assert.False(Useful.TerrainBump || Useful.BlobSahdows);
        IslandGrid island = SceneWorld.World.GetComponentInChildren<IslandGrid>();
        // With terrain bump off, the island's first renderer shares the low-quality material
        // itself.
        Assert.Same(island.LowQualityMaterial, island.TerrainRenderers[0].sharedMaterial);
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
    // The reward is set before the flight starts so that the success below shows it.
    SceneWorld.FreeFlightMission.Reward = 150;
    Seconds(0.1f);
    Click("Scene/UI/MainMenu/FreeFlight/Fly");
    Seconds(0.1f);
    Program.Click(Program.Find("Scene/Panel/Sub/Pause"));
    Assert.True(UI.PauseMenu.gameObject.activeSelf);
    // Pausing stops time with a time scale of 0; Resume must run before the Seconds waits below.
    Assert.Equal(0f, Time.timeScale);
    Assert.Equal("Free Flight", UI.PauseMenu.GeneralInfoLabel.text);
    Click("Scene/UI/PauseMenu/Resume");
    Assert.False(UI.PauseMenu.gameObject.activeSelf);

    UI.MissionsMng.OnMissionOver(true);
    // The end menu only shows after EndMenuDelay, so the wait is that delay plus 0.1 s.
    Seconds(UI.EndMenuDelay + 0.1f);
    MenuEndMission end = UI.EndMenu;
    Assert.True(end.gameObject.activeSelf);
    Assert.Equal("LEVEL COMPLETED", end.GeneralInfoLabel.text);
    Assert.Equal("+150", end.ProgressValLabels[4].text);
    // 650 is the 500 starting wings plus the 150 reward.
    Assert.Equal("650", end.ProgressValLabels[3].text);
    Click("Scene/UI/EndMenu/Next");
    Assert.True(UI.MainMenuRoot.activeSelf);

    Click("Scene/UI/MainMenu/FreeFlight/Fly");
    UI.MissionsMng.OnMissionOver(false);
    Seconds(UI.EndMenuDelay + 0.1f);
    // The same end menu object is reused for the second result; a failure gives no reward and
    // shows the cancel labels.
    Assert.Equal("LEVEL FAILED", end.GeneralInfoLabel.text);
    Assert.Equal("0", end.ProgressValLabels[4].text);
    Assert.True(end.CancelLabels.activeSelf);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
