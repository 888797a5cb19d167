/*
 * Runs text commands through Program.Execute into one writer and checks the combined output:
 * frames advance the game, screen prints the visible labels with their paths and the frame count,
 * click presses a path, and print shows the controlled object's position.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : SceneTest {
  [Fact]
  public void CommandsRunFramesClickAndPrintTheScreen() {
    StringWriter output = new StringWriter();
    Program.Execute("frames 10", output);
    Program.Execute("screen", output);
    Program.Execute("click Scene/UI/MainMenu/FreeFlight/Fly", output);
    Program.Execute("frames 5", output);
    Program.Execute("screen", output);
    Program.Execute("print " + Program.PathOf(SceneWorld.FreeFlightMission.CrtControllable.transform), output);
    string text = output.ToString();
    Assert.Contains("Scene/UI/MainMenu/Title: MAIN MENU", text);
    // The 10 frames and then 5 frames add up to the frame 15 reported by the second screen.
    Assert.Contains("screen at frame 15", text);
    Assert.Contains("Scene/Panel/Sub/Aircraft/UI/Info/Screens/Title: PFD", text);
    Assert.Contains(": position (", text);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
