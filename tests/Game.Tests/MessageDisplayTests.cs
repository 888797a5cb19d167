/*
 * Times the free-flight message display with Seconds, checking how long a message stays at full
 * alpha, how it fades out, and how a long message keeps later ones from replacing it until it is
 * hidden.
 */
using UnityEngine;
using Xunit;

public class MessageDisplayTests : SceneTest {
  [Fact]
  public void MessageStaysForItsTimeThenFadesOut() {
    StartFreeFlight();
    MessageDisplay display = Scene.Messages;
    display.ShowMessage("TITLE", "text", 2f);
    Assert.True(display.Container.activeSelf);
    Seconds(0.9f);
    // At 0.9 s of a 2 s message nothing has faded; the back stays at 0.8 while the text is at 1.
    Assert.Equal(1f, display.Msg.alpha, 3);
    Assert.Equal(0.8f, display.Back.alpha, 3);
    Seconds(0.6f);
    // At 1.5 s both are near half, the text about 0.5 and the back about 0.4, and by 2.1 s the
    // container is off, though the title text stays.
    Assert.InRange(display.Msg.alpha, 0.45f, 0.55f);
    Assert.InRange(display.Back.alpha, 0.36f, 0.44f);
    Seconds(0.6f);
    Assert.False(display.Container.activeSelf);
    Assert.Equal("TITLE", display.Title.text);
  }

  [Fact]
  public void PersistentMessageStaysAndBlocksOthersUntilHidden() {
    StartFreeFlight();
    MessageDisplay display = Scene.Messages;
    // A duration of 10000 outlasts the 30 s wait, and the OTHER message shown meanwhile never
    // replaces it.
    display.ShowMessage("KEEP", "this", 10000);
    display.ShowMessage("OTHER", "message");
    Seconds(30);
    Assert.True(display.Container.activeSelf);
    Assert.Equal("KEEP", display.Title.text);
    Assert.Equal(1f, display.Msg.alpha, 3);

    display.HideMessage(true);
    Seconds(1.1f);
    Assert.False(display.Container.activeSelf);
    display.ShowMessage(null, "next");
    // A null title is shown as an empty title.
    Assert.Equal("", display.Title.text);
    Assert.Equal("next", display.Msg.text);
  }
}
