/*
 * Drives the game through a Harness to check the title menu: the hover animation on its items, the
 * animated logo, backdrop and blinking block, and where each menu item leads. Each test builds its
 * own Harness in a using block and moves it to a screen with to_menu or to_game. It then advances
 * the game with step or step_until and reads objects by name with get. The states and cues lists
 * fill up as the game runs, so a test clears them just before the part it wants to check.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blockhead.Tests
{
    public class MenuTests
    {
        [Fact]
        public void items_grow_under_the_mouse_logo_pops_backdrop_drifts_purple_blinks()
        {
            using (Harness h = new Harness())
            {
                h.to_menu();
                Expander e = h.get<Expander>("menu_new_expander");
                // Hovering the new-game item for 12 steps must finish the grow, leaving the
                // expander at scale 1.3 to three decimals.
                h.move_to("menu_new", "menu_new_sprite");
                h.step(12);
                Assert.True(e.expand_activated);
                Assert.Equal(1.3, e.scale, 3);
                // Moving to (5, 5) takes the mouse off the item: deflating starts within 2 steps
                // and, 12 steps later, has stopped with the scale back at 1.
                h.move_mouse(5, 5);
                h.step(2);
                Assert.True(e.deflate_activated);
                h.step(12);
                Assert.False(e.deflate_activated);
                Assert.Equal(1, e.scale, 3);

                BouncePop logo = h.get<BouncePop>("blockhead_bounce");
                h.step_until(() => logo.resting);
                Assert.Equal(1, logo.scale);
                Pingponger backdrop = h.get<Pingponger>("title_pingponger");
                // A single step with no input must change the backdrop offset, so it drifts on its
                // own.
                double offset = backdrop.offset;
                h.step();
                Assert.NotEqual(offset, backdrop.offset);
                // Waiting for frame 1 and then for frame 0 shows that the purple block blinks on
                // and back off.
                h.step_until(() => h.get<Block>("big_purple").frame == 1);
                h.step_until(() => h.get<Block>("big_purple").frame == 0);
            }
        }

        [Fact]
        public void new_game_first_through_instructions_then_straight_after_a_resume()
        {
            using (Harness h = new Harness())
            {
                h.to_game();
                // The first new game must pass through both instruction screens on its way from
                // the menu.
                Assert.Equal(new[] { Harness.INTRO, Harness.MENU, Harness.INSTRUCT1, Harness.INSTRUCT2, Harness.GAME }, h.states);
                h.pause();
                h.key(Keys.Escape);
                h.step_until(() => h.state == Harness.GAME);
                h.key(Keys.Space);
                // Dropping a block and letting the board settle moves it off the 18 pieces of a
                // fresh board, so the later count of 18 proves that the board was reset.
                h.step_until(h.settled);
                Assert.NotEqual(18, h.on_board());

                h.pause();
                // Clearing both lists means the checks below see only what the second new game
                // records.
                h.cues.Clear();
                h.states.Clear();
                h.click_item("menu_new", "menu_new_sprite");
                h.step_until(() => h.state == Harness.GAME);
                h.faded_in();
                // Once a game has been played, new game skips the instructions and goes straight
                // from the menu to the game.
                Assert.Equal(new[] { Harness.MENU, Harness.GAME }, h.states);
                Assert.Contains("Gong", h.cues);
                Assert.Equal(18, h.on_board());
            }
        }

        [Fact]
        public void instructions_two_screens_then_back_to_the_menu()
        {
            using (Harness h = new Harness())
            {
                h.to_menu();
                h.click_item("menu_instruct", "menu_instruct_sprite");
                h.step_until(() => h.state == Harness.INSTRUCT1);
                h.faded_in();
                // Each click at (10, 10) comes only after the screen has faded in. The second
                // click leaves the instructions and must land back on the menu.
                h.click(10, 10);
                h.step_until(() => h.state == Harness.INSTRUCT2);
                h.faded_in();
                h.click(10, 10);
                h.step_until(() => h.state != Harness.INSTRUCT2);
                Assert.Equal(Harness.MENU, h.state);
            }
        }

        [Fact]
        public void credits_turn_and_a_click_goes_back()
        {
            using (Harness h = new Harness())
            {
                h.to_menu();
                h.click_item("menu_credits", "menu_credits_sprite");
                h.step_until(() => h.state == Harness.CREDITS);
                // Rotation read as the credits begin must have grown by the end of the fade-in, so
                // the credits turn while they appear.
                float turn = h.get<float>("credits_rotation");
                h.faded_in();
                Assert.True(h.get<float>("credits_rotation") > turn);
                h.click(10, 10);
                h.step_until(() => h.state != Harness.CREDITS);
                Assert.Equal(Harness.MENU, h.state);
            }
        }

        [Fact]
        public void exit_saves_the_settings_and_ends()
        {
            using (Harness h = new Harness())
            {
                h.to_menu();
                // Deleting the config first means the text read back after the click can only have
                // come from exit writing it. The expected lines are the defaults: sound on, music
                // on, difficulty 4, height 3, timer on, not played.
                File.Delete(Path.Combine(h.folder, "blockhead.cfg"));
                h.click_item("menu_exit", "menu_exit_sprite");
                Assert.Equal("True\nTrue\n4\n3\nTrue\nFalse\n", h.config.Replace("\r", ""));
                // Exit is checked by reflection through the framework Game's non-public Platform
                // field and its _isExiting value, which must be above zero.
                object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(h.game);
                Assert.True((int)platform.GetType().GetField("_isExiting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(platform) > 0);
            }
        }

        [Fact]
        public void esc_pauses_and_resume_or_esc_returns_to_the_same_round()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                // The board and the held block are copied before pausing so that the round can be
                // compared after each way back.
                char[,] board = (char[,])h.grid.Clone();
                int held = h.grabber.block;
                h.pause();
                Assert.True(h.game.Game_Active);
                int time = h.get<Timer>("timer").time;
                // Thirty sleeps of 100 ms keep the menu open for about three seconds of real time
                // while the game goes on stepping.
                for (int i = 0; i < 30; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    h.step();
                }
                h.click_item("menu_resume", "menu_resume_sprite");
                h.step_until(() => h.state == Harness.GAME);
                Assert.Equal(board, h.grid);
                Assert.Equal(held, h.grabber.block);
                // One step after resuming lets the timer update before it is read. The range still
                // allows for one second to pass.
                h.step();
                // The seconds in the menu are not taken off the clock.
                Assert.InRange(h.get<Timer>("timer").time, time - 1, time);
                h.pause();
                // Escape in the pause menu must return to the same round, just as the resume item
                // does.
                h.key(Keys.Escape);
                h.step_until(() => h.state == Harness.GAME);
                Assert.Equal(board, h.grid);
            }
        }
    }
}
