/*
 * Plays the real game through Harness, one frame or one private call at a time, and checks its
 * board rules: the claw's columns and drop, recolouring by the chart, matches and what falls after
 * them, the K and Q blocks, winning, losing, the clock and the block pool. Most tests call clear
 * and then build a small board with place, so each expected result can be traced cell by cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blockhead.Tests
{
    public class BoardTests
    {
        /// <summary>
        /// NONE is what a block at rest holds in both dir and change, as settled in Harness
        /// requires; DOWN is written into a block's dir in the match test.
        /// </summary>
        const int NONE = 0, DOWN = 2;

        /// <summary>Lets 100 ms of real time pass, so that game time moves on.</summary>
        static bool wait_a_little(bool done)
        {
            // Returning done unchanged lets a step_until condition wrap this call, so each check
            // also sleeps; with the default 400 frames that allows about 40 s for the clock to
            // move.
            System.Threading.Thread.Sleep(100);
            return done;
        }

        [Fact]
        public void claw_moves_a_column_stops_at_walls_drops_and_fetches_the_next_block()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                // The claw starts each round in column 3, which the drops in the later tests rely
                // on.
                Assert.Equal(3, h.grabber.gx);
                h.key(Keys.Left);
                Assert.Equal(2, h.grabber.gx);
                // Three more presses from column 2 end at column 1, so the left wall stops the
                // claw there; step_until lets each move finish before the next press.
                for (int i = 0; i < 3; i++)
                {
                    h.key(Keys.Left);
                    h.step_until(() => h.grabber.dir == NONE);
                }
                Assert.Equal(1, h.grabber.gx);
                // Seven presses from column 1 would pass column 6 if nothing stopped the claw, so
                // 6 is the right wall.
                for (int i = 0; i < 7; i++)
                {
                    h.key(Keys.Right);
                    h.step_until(() => h.grabber.dir == NONE);
                }
                Assert.Equal(6, h.grabber.gx);

                int held = h.grabber.block;
                int next = h.get<Next_Block>("next1").block;
                // Right after the drop the claw holds nothing (status 0), and the dropped block
                // keeps the claw's column.
                h.key(Keys.Space);
                Assert.Equal(6, h.blocks[held].gx);
                Assert.Equal(0, h.grabber.status);
                // Once settled, the block's index is in num at whatever row it stopped in, the
                // first queued block is now held, and the claw stays in column 6.
                h.step_until(h.settled);
                Assert.Equal(held, h.num[h.blocks[held].gy, 6]);
                Assert.Equal(next, h.grabber.block);
                Assert.Equal(6, h.grabber.gx);
                // Every queue slot must be refilled with a block index, never -1.
                foreach (string slot in new[] { "next1", "next2", "next3" })
                {
                    Assert.True(h.get<Next_Block>(slot).block >= 0);
                }

                // With the cell below the claw taken, a drop does nothing.
                h.grid[1, 6] = 'M';
                h.key(Keys.Down);
                Assert.Equal(next, h.grabber.block);
            }
        }

        [Fact]
        public void landed_block_recolours_below_left_and_right_and_the_chart_shows_its_rules()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                // A goal block in a far corner keeps a goal on the board, so recolouring cannot
                // end the round.
                h.place(8, 1, Game1.B, true);
                // The held block drops in column 3 and lands at row 7 on this Y, between the B on
                // its left and the Y on its right; the M at (8,2) and (8,4) hold those two up.
                int below = h.place(8, 3, Game1.Y);
                h.place(8, 2, Game1.M);
                h.place(8, 4, Game1.M);
                int left = h.place(7, 2, Game1.B);
                int right = h.place(7, 4, Game1.Y);
                h.hold(Game1.R);
                // One frame lets the chart read the held colour; for R it lists Y to O and B to P,
                // which gives the asserts below: the Y below and on the right become O, the B on
                // the left becomes P.
                h.step();
                Chart chart = h.get<Chart>("chart");
                Assert.Equal(new[] { Game1.R, Game1.Y, Game1.O, Game1.B, Game1.P }, new[] { chart.block0, chart.block1a, chart.block1b, chart.block2a, chart.block2b });
                h.key(Keys.Space);
                h.step_until(h.settled);
                Assert.Equal(Game1.O, h.blocks[below].color);
                Assert.Equal(Game1.P, h.blocks[left].color);
                Assert.Equal(Game1.O, h.blocks[right].color);
                Assert.Equal('P', h.grid[7, 2]);
            }
        }

        [Fact]
        public void colour_wheel_rules_match_the_chart_for_every_colour()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                // For each colour the board is rebuilt around a block at (7,3): below, right and
                // above hold block1a and left holds block2a, and only below, left and right may
                // change, with above staying block1a.
                for (int c = Game1.R; c <= Game1.P; c++)
                {
                    h.clear();
                    h.hold(c);
                    h.call("Chart_Control");
                    Chart chart = h.get<Chart>("chart");
                    int landed = h.place(7, 3, c);
                    h.blocks[landed].is_checked = false;
                    int below = h.place(8, 3, chart.block1a);
                    int left = h.place(7, 2, chart.block2a);
                    int right = h.place(7, 4, chart.block1a);
                    int above = h.place(6, 3, chart.block1a);
                    h.call("Color_Change");
                    Assert.Equal(chart.block1b, h.blocks[below].color);
                    Assert.Equal(chart.block2b, h.blocks[left].color);
                    Assert.Equal(chart.block1b, h.blocks[right].color);
                    Assert.Equal(chart.block1a, h.blocks[above].color);
                    // The grid letter is looked up by colour index in the same order place writes.
                    Assert.Equal("ROYGBP"[chart.block1b], h.grid[8, 3]);
                }

                // A step forward on the wheel plays the forward strip, a step back the backward
                // one, a jump none; P to R is forward.
                h.clear();
                int b = h.place(8, 1, Game1.P);
                h.call("changecolor", 8, 1, Game1.R);
                // 1 marks the forward step and 2 the backward one.
                Assert.Equal(1, h.blocks[b].change);
                h.call("changecolor", 8, 1, Game1.P);
                Assert.Equal(2, h.blocks[b].change);
                // change is reset first, so a leftover 2 cannot pass for the jump's result; the
                // jump still writes its grid letter.
                h.blocks[b].change = NONE;
                h.call("changecolor", 8, 1, Game1.Y);
                Assert.Equal(NONE, h.blocks[b].change);
                Assert.Equal('Y', h.grid[8, 1]);
            }
        }

        [Fact]
        public void three_in_a_row_flash_spread_to_touching_blocks_and_those_above_fall()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                // The goal B at (8,6) stays untouched, so the round goes on after the match.
                h.place(8, 6, Game1.B, true);
                h.place(8, 1, Game1.R);
                h.place(8, 2, Game1.R);
                h.place(7, 1, Game1.R);
                // The held R lands at (8,3), making a row of three with (8,1) and (8,2); the R at
                // (7,1) touches it and goes too, while the G at (7,2) is left over an empty cell.
                int above = h.place(7, 2, Game1.G);
                h.hold(Game1.R);
                h.key(Keys.Space);
                h.step_until(() => h.get<Fade>("color_flash").running);
                // The flash must use the solid_red sprite, and a cue whose name starts with wah
                // must have played.
                Assert.Same(h.get<object>("solid_red"), h.get<object>("color_flash_sprite"));
                Assert.Contains(h.cues, c => c.StartsWith("wah"));
                h.step_until(h.settled);
                // Afterwards all four R cells are empty and the G has fallen one row into (8,2),
                // keeping its block index.
                Assert.Equal(new[] { '.', '.', '.', 'G', '.', '.', 'B' }, new[] { h.grid[7, 1], h.grid[8, 1], h.grid[8, 3], h.grid[8, 2], h.grid[7, 2], h.grid[8, 4], h.grid[8, 6] });
                Assert.Equal(above, h.num[8, 2]);
            }
        }

        [Fact]
        public void matches_down_chains_keep_to_one_colour_and_M_never_matches()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                // Three B stacked in column 1 make the match.
                int[] down = { h.place(8, 1, Game1.B), h.place(7, 1, Game1.B), h.place(6, 1, Game1.B) };
                // chain1 touches the match, chain2 sits on chain1 and a third B sits on chain2, so
                // the mark must spread along touching B blocks; the R at (7,2) touches B yet stays
                // unmarked.
                int chain1 = h.place(6, 2, Game1.B);
                int chain2 = h.place(5, 2, Game1.B);
                int other = h.place(7, 2, Game1.R);
                // Three M in a row never match.
                int[] magic = { h.place(8, 4, Game1.M), h.place(8, 5, Game1.M), h.place(8, 6, Game1.M) };
                int falling = h.place(8, 3, Game1.B);
                h.place(4, 2, Game1.B);
                // This B is set moving with dir DOWN and must stay unmarked.
                h.blocks[falling].dir = DOWN;
                h.call("Destroy_Blocks");
                // -1 is the change the test expects for every marked block; h.num[4,2] reads back
                // the index that place returned unsaved.
                foreach (int i in new[] { down[0], down[1], down[2], chain1, chain2, h.num[4, 2] })
                {
                    Assert.Equal(-1, h.blocks[i].change);
                }
                foreach (int i in new[] { other, magic[0], magic[1], magic[2], falling })
                {
                    Assert.Equal(NONE, h.blocks[i].change);
                }
            }
        }

        [Fact]
        public void K_destroys_itself_and_its_four_neighbours_with_smoke()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                h.place(8, 6, Game1.B, true);
                // K at (8,3) has R on its left, G on its right and Y above; the P at (7,2) and the
                // O at (7,4) sit diagonal to it.
                int[] hit = { h.place(8, 2, Game1.R), h.place(8, 4, Game1.G), h.place(8, 3, Game1.K), h.place(7, 3, Game1.Y), h.place(7, 2, Game1.P) };
                int spared = h.place(7, 4, Game1.O);
                // P's change is preset to 1 and must come out still 1, and O's stays NONE, so the
                // blast leaves diagonal cells alone.
                h.blocks[hit[4]].change = 1;
                h.place(6, 3, Game1.M);
                h.call("Destroy_Blocks");
                Assert.Equal(new[] { -1, -1, -1, -1, 1 }, Array.ConvertAll(hit, i => h.blocks[i].change));
                Assert.Equal(NONE, h.blocks[spared].change);
                // The smoke is an active effect of exactly Max_Effects particles.
                Assert.Contains(h.game.particle_effect, p => p.active && p.position.Length == Game1.Max_Effects);
                h.step_until(h.settled);
                // After settling, P and O have fallen into the emptied (8,2) and (8,4), and the M
                // from (6,3) has dropped two rows to (8,3).
                Assert.Equal(new[] { 'P', 'O', 'M', '.' }, new[] { h.grid[8, 2], h.grid[8, 4], h.grid[8, 3], h.grid[7, 2] });
            }
        }

        [Fact]
        public void Q_recolours_itself_left_right_and_below_with_bubbles()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                int q = h.place(7, 3, Game1.Q);
                // Q at (7,3) has M on its left, on its right and below; the B above must keep its
                // letter.
                int[] around = { h.place(7, 2, Game1.M), h.place(7, 4, Game1.M), h.place(8, 3, Game1.M), q };
                h.place(6, 3, Game1.B);
                h.call("Destroy_Blocks");
                // Each of the four ends with a colour from R to M whose grid letter matches;
                // because Harness seeds game.rnd with 1, the check that at least one is not M
                // gives the same result on every run.
                foreach (int i in around)
                {
                    Assert.InRange(h.blocks[i].color, Game1.R, Game1.M);
                    Assert.Equal("ROYGBPM"[h.blocks[i].color], h.grid[h.blocks[i].gy, h.blocks[i].gx]);
                }
                Assert.Contains(around, i => h.blocks[i].color != Game1.M);
                Assert.Equal('B', h.grid[6, 3]);
                // Q starts exactly two active effects of at least 75 particles each.
                Assert.Equal(2, Array.FindAll(h.game.particle_effect, p => p.active && p.position.Length >= 75).Length);
            }
        }

        [Fact]
        public void last_goal_block_gone_wins_with_fireworks()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                // The only two goal blocks are R; dropping R in column 3 completes a row of three
                // that removes both.
                h.place(8, 1, Game1.R, true);
                h.place(8, 2, Game1.R, true);
                h.hold(Game1.R);
                h.key(Keys.Space);
                h.step_until(() => h.game.game_won);
                // One frame after game_won the round must no longer be active.
                h.step();
                Assert.False(h.game.Game_Active);
                Assert.Equal(0, h.game.goal_blocks);
                // The fireworks show as a cue named p followed by digits, a youwin cue and an
                // active particle effect.
                h.step_until(() => h.cues.Exists(c => System.Text.RegularExpressions.Regex.IsMatch(c, "^p[0-9]+$")));
                Assert.Contains(h.cues, c => c.StartsWith("youwin"));
                Assert.Contains(h.game.particle_effect, p => p.active);
                Assert.False(h.game.game_lost);
            }
        }

        [Fact]
        public void full_still_board_loses_on_the_second_check_in_a_row()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                // Rows 1 to 8, columns 1 to 6 are filled with M, which never match; row 8 is made
                // of goal blocks, so the round cannot be won.
                for (int y = 1; y < 9; y++)
                {
                    for (int x = 1; x < 7; x++)
                    {
                        h.place(y, x, Game1.M, y == 8);
                    }
                }
                // One check of a full board alone does not lose.
                h.call("Check_Win");
                Assert.False(h.game.game_lost);
                // Opening a cell for one check breaks the run, so the check after refilling starts
                // a new run and still does not lose.
                h.grid[1, 1] = '.';
                h.call("Check_Win");
                h.grid[1, 1] = 'M';
                h.call("Check_Win");
                Assert.False(h.game.game_lost);
                Assert.True(h.game.Game_Active);
                // Within two frames of play the loss must follow, with Game_Active off and a
                // youlose cue.
                h.step(2);
                Assert.True(h.game.game_lost);
                Assert.False(h.game.Game_Active);
                Assert.Contains(h.cues, c => c.StartsWith("youlose"));
            }
        }

        [Fact]
        public void clock_gives_ten_seconds_a_goal_block_counts_down_and_loses_at_zero()
        {
            using (Harness h = new Harness(Harness.played))
            {
                // Read in the frame that starts the round: the fade in after it may cross a second.
                h.to_menu();
                h.click_item("menu_new", "menu_new_sprite");
                h.step_until(() => h.state == Harness.GAME);
                // A new round starts with 18 goal blocks and 180 on the clock, ten seconds for
                // each.
                Assert.Equal(18, h.game.goal_blocks);
                Assert.Equal(180, h.get<Timer>("timer").time);
                h.faded_in();
                // Each check sleeps 100 ms so that the clock's first drop is seen; that drop must
                // stay within ten.
                h.step_until(() => wait_a_little(h.get<Timer>("timer").time < 180));
                Assert.InRange(h.get<Timer>("timer").time, 170, 179);
                // Clearing one block's goal flag drops the count to 17 on the next frame.
                h.blocks[h.num[8, 1]].goal_block = 0;
                h.step();
                Assert.Equal(17, h.game.goal_blocks);

                // The rollover at the minute: last 58, now 2 seconds past the minute, is 4 seconds.
                Timer timer = h.get<Timer>("timer");
                timer.time = 100;
                timer.last = 58;
                h.set("timer", timer);
                // GameTime's first argument is the total game time: 62 s puts now at 2 past the
                // minute, 2 + 60 - 58 = 4, so 100 becomes 96.
                h.call("Timer_Control", new GameTime(TimeSpan.FromSeconds(62), TimeSpan.Zero));
                Assert.Equal(96, h.get<Timer>("timer").time);

                // At 0 on the clock the round must be lost within two frames.
                timer.time = 0;
                h.set("timer", timer);
                h.step(2);
                Assert.True(h.game.game_lost);
            }
        }

        [Fact]
        public void timer_off_holds_the_clock()
        {
            // This config differs from played only in its fifth line, False, which the test holds
            // to be the timer setting.
            using (Harness h = new Harness("True\nTrue\n4\n3\nFalse\nTrue\n"))
            {
                h.to_game();
                int time = h.get<Timer>("timer").time;
                // 25 frames of at least 100 ms each pass 2.5 s, long enough for a running clock to
                // lose a second.
                for (int i = 0; i < 25; i++)
                {
                    wait_a_little(true);
                    h.step();
                }
                Assert.Equal(time, h.get<Timer>("timer").time);
            }
        }

        [Fact]
        public void blocks_fall_a_cell_at_a_time_and_hit_only_on_landing()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                h.clear();
                int b = h.place(6, 3, Game1.R);
                h.call("Falling_Blocks");
                // One call moves the block a row in grid at once, while num at (7,3) stays -1
                // during the move.
                Assert.Equal(new[] { '.', 'R' }, new[] { h.grid[6, 3], h.grid[7, 3] });
                Assert.Equal(-1, h.num[7, 3]);
                // Ten calls bring its row to 8 with no hit yet; ten more finish the landing, set
                // sound_hit, record the block in num and leave dir NONE.
                for (int i = 0; i < 10; i++)
                {
                    h.call("Falling_Blocks");
                }
                Assert.False(h.game.sound_hit);
                Assert.Equal(8, h.blocks[b].gy);
                for (int i = 0; i < 10; i++)
                {
                    h.call("Falling_Blocks");
                }
                Assert.True(h.game.sound_hit);
                Assert.Equal(b, h.num[8, 3]);
                Assert.Equal(NONE, h.blocks[b].dir);
            }
        }

        [Fact]
        public void newblock_gives_minus_one_when_the_pool_is_full()
        {
            using (Harness h = new Harness(Harness.played))
            {
                h.to_game();
                // Takes every free slot.
                while ((int)h.call("newblock", Game1.R) >= 0)
                {
                }
                // With no slot free, newblock returns -1 whatever the colour.
                Assert.Equal(-1, (int)h.call("newblock", Game1.Z));
                // Freeing slot 7 makes it the only free slot, so the next call returns 7.
                h.blocks[7].status = 0;
                Assert.Equal(7, (int)h.call("newblock", Game1.Z));
            }
        }
    }
}
