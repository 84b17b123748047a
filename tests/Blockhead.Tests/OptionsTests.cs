/*
 * Checks the in-game options box and the audio. Clicks on the box toggle sound and music, cycle
 * difficulty, timer and height, start a new game or open the menu. The tests follow the music cues
 * and the recorded sound cues as these settings change. Difficulty and timer clicks only set a
 * value for the next game, while height changes at once.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blockhead.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// Names of the background tracks. A game's music cue must be one of them, and they are the
        /// only cues allowed once sound is off.
        /// </summary>
        static readonly string[] tracks = { "Black Pepper", "Trash", "Jungle Madness", "Dishwasher FM", "Moon" };

        [Fact]
        public void options_box_toggles_cycles_starts_new_games_and_goes_to_the_menu()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.click_item("box_sound", "box_sound_sprite");
                Assert.False(h.game.option_sound);
                h.click_item("box_music", "box_music_sprite");
                Assert.False(h.game.option_music);
                h.click_item("box_difficulty", "box_difficulty_sprite");
                // Difficulty stays 4 while only the next-game value moves to 5. The timer click
                // likewise leaves the running timer on.
                Assert.Equal(new[] { 4, 5 }, new[] { h.game.option_difficulty, h.game.option_difficulty_next });
                h.click_item("box_timer", "box_timer_sprite");
                Assert.Equal(new[] { true, false }, new[] { h.game.option_timer, h.game.option_timer_next });
                h.click_item("box_height", "box_height_sprite");
                Assert.Equal(4, h.game.option_height);

                // Setting the top values by hand shows the wrap: a next difficulty of 10 and a
                // height of 7 each go to 1 on the next click.
                h.game.option_difficulty_next = 10;
                h.game.option_height = 7;
                h.click_item("box_difficulty", "box_difficulty_sprite");
                h.click_item("box_height", "box_height_sprite");
                Assert.Equal(new[] { 1, 1 }, new[] { h.game.option_difficulty_next, h.game.option_height });

                h.game.option_height = 4;
                // A new game takes the pending values, so difficulty becomes 1 and the timer goes
                // off. Height 4 gives 24 pieces, against 18 at the default height of 3. The config
                // then holds sound off, music off, 1, 4, timer off and played.
                h.click_item("box_newgame", "box_newgame_sprite");
                Assert.Equal(Harness.GAME, h.state);
                Assert.Equal(new[] { 1, 24 }, new[] { h.game.option_difficulty, h.on_board() });
                Assert.False(h.game.option_timer);
                Assert.Equal("False\nFalse\n1\n4\nFalse\nTrue\n", h.config.Replace("\r", ""));

                h.click_item("box_sound", "box_sound_sprite");
                h.click_item("box_menu", "box_menu_sprite");
                // With sound switched back on and the menu reached, the game is still active and
                // the saved config starts with sound on again.
                h.to_menu();
                Assert.True(h.game.Game_Active);
                Assert.StartsWith("True\n", h.config.Replace("\r", ""));
            }
        }

        [Fact]
        public void up_pauses_and_resumes_the_music()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                Cue music = h.game.cue_bg;
                Assert.True(music.IsPlaying);
                h.key(Keys.Up);
                // The first Up pauses the music within 3 steps, while the second resumes it with
                // no step in between.
                h.step(3);
                Assert.True(music.IsPaused);
                h.key(Keys.Up);
                Assert.False(music.IsPaused);
                Assert.True(music.IsPlaying);
            }
        }

        [Fact]
        public void music_starts_with_a_game_pauses_in_the_menu_and_when_switched_off()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_menu();
                // The title music plays in the menu and must stop once the game has faded in.
                Assert.True(h.game.cue_title.IsPlaying);
                h.click_item("menu_new", "menu_new_sprite");
                h.step_until(() => h.state == Harness.GAME);
                h.faded_in();
                Assert.False(h.game.cue_title.IsPlaying);
                Cue music = h.game.cue_bg;
                Assert.Contains(music.Name, tracks);
                Assert.True(music.IsPlaying && !music.IsPaused);
                h.pause();
                Assert.True(music.IsPaused);
                h.key(Keys.Escape);
                h.step_until(() => h.state == Harness.GAME);
                // One step after leaving the pause menu, the background music must be playing
                // again.
                h.step();
                Assert.False(music.IsPaused);
                h.click_item("box_music", "box_music_sprite");
                Assert.True(music.IsPaused);
                h.click_item("box_music", "box_music_sprite");
                Assert.False(music.IsPaused);
                // Toggling music pauses and resumes the same cue rather than starting a new one.
                Assert.Same(music, h.game.cue_bg);
            }
        }

        [Fact]
        public void sound_plays_each_event_cue_only_while_on()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.key(Keys.Space);
                h.step_until(h.settled);
                Assert.Contains(h.cues, c => c.StartsWith("pop"));
                h.click_item("box_sound", "box_sound_sprite");
                // With sound off, the cues are cleared before a drop and a new game, so the check
                // below sees only what those two record.
                h.cues.Clear();
                h.key(Keys.Space);
                h.step_until(h.settled);
                h.click_item("box_newgame", "box_newgame_sprite");
                h.step(2);
                // Track names are excluded from the check because music is still on.
                Assert.Empty(h.cues.FindAll(c => Array.IndexOf(tracks, c) < 0));
            }
        }
    }
}
