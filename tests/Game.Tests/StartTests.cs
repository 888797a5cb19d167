using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : SceneTest {
  [Fact]
  public void CommandsRunFramesAndPrintTheScreen() {
    StringWriter output = new StringWriter();
    Program.Execute("frames 10", output);
    Scene.Messages.ShowMessage("HELLO", "world");
    Program.Execute("frames 1", output);
    Program.Execute("screen", output);
    string text = output.ToString();
    Assert.Contains("screen at frame 11", text);
    Assert.Contains("Scene/Messages/Container/Title: HELLO", text);
    Assert.Contains("Scene/Messages/Container/Msg: world", text);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }
}
