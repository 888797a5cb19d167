using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : SceneTest {
  [Fact]
  public void CommandsRunFramesClickAndPrintTheScreen() {
    StringWriter output = new StringWriter();
    Program.Execute("frames 10", output);
    Program.Execute("click Scene/UI/MainMenu/FreeFlight/Fly", output);
    Program.Execute("frames 5", output);
    Scene.Messages.ShowMessage("HELLO", "world");
    Program.Execute("frames 1", output);
    Program.Execute("screen", output);
    Program.Execute("print " + Program.PathOf(SceneWorld.FreeFlightMission.CrtControllable.transform), output);
    string text = output.ToString();
    Assert.Contains("screen at frame 16", text);
    Assert.Contains("Scene/Panel/Messages/Container/Title: HELLO", text);
    Assert.Contains(": position (", text);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
