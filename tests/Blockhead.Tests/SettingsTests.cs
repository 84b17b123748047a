/*
 * Starts the game with several blockhead.cfg texts and checks what each setting becomes.
 */
using Xunit;

namespace Blockhead.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Each row gives a file text and the values expected back, with lines read in the order
        /// sound, music, difficulty, height, timer, played. For example, a difficulty of 99 comes
        /// back as 10 and a height of -5 as 1.
        /// </summary>
        [Theory]
        [InlineData("0\n", false, true, 1, 1, true, false)]
        [InlineData("x\nFalse\nabc\nzz\nfalse\nTrue\n", true, false, 3, 4, false, true)]
        [InlineData("True\n0\n99\n-5\n0\n1\n", true, false, 10, 1, false, true)]
        [InlineData("False\nTrue\n7\n5\nTrue\nFalse\n", false, true, 7, 5, true, false)]
        public void blockhead_cfg_is_read_clamped_and_defaulted(string cfg, bool sound, bool music, int difficulty, int height, bool timer, bool played)
        {
            using (Harness h = new Harness(cfg))
            {
                Game1 g = h.game;
                // The current and next-game values of both difficulty and timer must each equal
                // the file's value at start.
                Assert.Equal(new object[] { sound, music, difficulty, difficulty, height, timer, timer, played },
                    new object[] { g.option_sound, g.option_music, g.option_difficulty, g.option_difficulty_next, g.option_height, g.option_timer, g.option_timer_next, g.played_game });
            }
        }
    }
}
