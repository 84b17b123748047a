/*
 * Checks start-up: the game opens on the splash, writes the default settings file, grows the
 * splash image and reaches the menu with its sounds.
 */
using Xunit;

namespace Blockhead.Tests
{
    public class StartTest
    {
        [Fact]
        public void splash_then_menu_with_defaults_written()
        {
            using (Harness h = new Harness())
            {
                Assert.Equal(Harness.INTRO, h.state);
                Assert.Equal("True\nTrue\n4\n3\nTrue\nFalse\n", h.config.Replace("\r", ""));
                int width = h.game.intro_rect.Width;
                // While the wait is running, the game must still be on the splash, and the splash
                // rectangle must have widened by more than 5 pixels.
                h.step_until(() => h.get<Wait>("wait").running);
                Assert.Equal(Harness.INTRO, h.state);
                Assert.True(h.game.intro_rect.Width > width + 5, "the splash grows");
                h.to_menu();
                // thunder1 must sound exactly once on the way to the menu.
                Assert.Equal(1, h.cues.FindAll(c => c == "thunder1").Count);
                Assert.Contains(h.cues, c => c.StartsWith("blockhead"));
                Assert.Contains("Title", h.cues);
            }
        }
    }
}
