using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blockhead.Tests
{
    /// <summary>
    /// Runs the real Game1 in this process, frame by frame, in a working folder of its own so
    /// that blockhead.cfg starts absent. Keys go through MonoGame's keyboard state, the mouse
    /// through the X server (xdotool), and private members are reached by reflection.
    /// </summary>
    public class Harness : IDisposable
    {
        public const int INTRO = 1, MENU = 2, GAME = 3, INSTRUCT1 = 4, INSTRUCT2 = 5, CREDITS = 6;
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public Game1 game;
        public string folder;
        /// <summary>Names of the cues that started, in order, seen in the audio engine.</summary>
        public List<string> cues = new List<string>();
        HashSet<Cue> seen = new HashSet<Cue>();
        /// <summary>Every GameState the game has been in, in order.</summary>
        public List<int> states = new List<int>();

        /// <summary>A blockhead.cfg of someone who has played before, with the defaults.</summary>
        public const string played = "True\nTrue\n4\n3\nTrue\nTrue\n";

        public Harness(string config = null)
        {
            folder = Path.Combine(Path.GetTempPath(), "blockhead-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            if (config != null)
            {
                File.WriteAllText("blockhead.cfg", config);
            }
            // Disposing the previous test's game shut the audio down; start it again.
            FieldInfo audio = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            audio.SetValue(null, Enum.ToObject(audio.FieldType, 0));
            SoundEffect.Initialize();
            game = new Game1();
            game.rnd = new Random(1);
            game.RunOneFrame();
            game.IsFixedTimeStep = false;
        }

        public void step(int frames = 1)
        {
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", all).GetValue(game);
            for (int i = 0; i < frames; i++)
            {
                // As the platform's run loop does: take the window's events, then one frame.
                platform.GetType().GetMethod("SdlRunLoop", all).Invoke(platform, null);
                game.RunOneFrame();
                if (states.Count == 0 || states[states.Count - 1] != state)
                {
                    states.Add(state);
                }
                AudioEngine engine = get<AudioEngine>("audioEngine");
                foreach (Cue c in (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", all).GetValue(engine))
                {
                    if (seen.Add(c))
                    {
                        cues.Add(c.Name);
                    }
                }
            }
        }

        /// <summary>Steps frames until the test holds, failing after max frames.</summary>
        public void step_until(Func<bool> done, int max = 400)
        {
            for (int i = 0; i < max && !done(); i++)
            {
                step();
            }
            Assert.True(done(), "still waiting after " + max + " frames");
        }

        public object get(string name)
        {
            FieldInfo f = typeof(Game1).GetField(name, all);
            return f.GetValue(game);
        }

        public T get<T>(string name)
        {
            return (T)get(name);
        }

        public void set(string name, object value)
        {
            typeof(Game1).GetField(name, all).SetValue(game, value);
        }

        public object call(string name, params object[] args)
        {
            return typeof(Game1).GetMethod(name, all).Invoke(game, args);
        }

        public int state
        {
            get { return get<int>("GameState"); }
        }

        public char[,] grid
        {
            get { return get<char[,]>("grid"); }
        }

        public int[,] num
        {
            get { return get<int[,]>("num"); }
        }

        public Block[] blocks
        {
            get { return get<Block[]>("block"); }
        }

        public Grabber grabber
        {
            get { return get<Grabber>("grabber"); }
        }

        public void to_menu()
        {
            step_until(() => state == MENU && !get<Fade>("fader").running);
        }

        /// <summary>From the start, New Game from the menu and through the instructions if the
        /// player has not played before, until the new round has faded in.</summary>
        public void to_game()
        {
            to_menu();
            click_item("menu_new", "menu_new_sprite");
            while (state != GAME)
            {
                step_until(() => state == INSTRUCT1 || state == INSTRUCT2 || state == GAME);
                if (state != GAME)
                {
                    faded_in();
                    int before = state;
                    click(10, 10);
                    step_until(() => state != before);
                }
            }
            faded_in();
        }

        /// <summary>Empties the board's playing cells and frees every block that is not held or
        /// queued.</summary>
        public void clear()
        {
            for (int y = 0; y < Game1.tiles_y - 1; y++)
            {
                for (int x = 1; x < Game1.tiles_x - 1; x++)
                {
                    grid[y, x] = '.';
                    num[y, x] = -1;
                }
            }
            for (int i = 0; i < Game1.max_blocks; i++)
            {
                if (Array.IndexOf(kept(), i) < 0)
                {
                    blocks[i].status = 0;
                    blocks[i].goal_block = 0;
                }
            }
        }

        /// <summary>The held and the three queued blocks.</summary>
        int[] kept()
        {
            return new[] { grabber.block, get<Next_Block>("next1").block, get<Next_Block>("next2").block, get<Next_Block>("next3").block };
        }

        /// <summary>Puts a settled block of a colour in a cell, as New_Game does.</summary>
        public int place(int row, int col, int color, bool goal = false)
        {
            int i = (int)call("newblock", color);
            blocks[i].gx = col;
            blocks[i].gy = row;
            blocks[i].v = new Vector2(40 + col * 40, 120 + row * 40);
            blocks[i].goal_block = goal ? 1 : 0;
            grid[row, col] = "ROYGBPMKQ"[color];
            num[row, col] = i;
            return i;
        }

        public void hold(int color)
        {
            blocks[grabber.block].color = color;
        }

        /// <summary>True when the claw is still and no block on the board moves, changes or has a
        /// free cell below it.</summary>
        public bool settled()
        {
            for (int i = 0; i < Game1.max_blocks; i++)
            {
                Block b = blocks[i];
                if (b.status == 1 && Array.IndexOf(kept(), i) < 0 && (b.dir != 0 || b.change != 0 || grid[b.gy + 1, b.gx] == '.'))
                {
                    return false;
                }
            }
            return grabber.status == 1 && grabber.dir == 0;
        }

        /// <summary>The number of settled blocks on the board.</summary>
        public int on_board()
        {
            int n = 0;
            foreach (int i in num)
            {
                n += i >= 0 ? 1 : 0;
            }
            return n;
        }

        public void key(Keys k, int frames = 2)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(k);
            step(frames);
            keys.Remove(k);
            step();
        }

        public void move_to(string item, string sprite)
        {
            Vector2 v = ((Object)get(item)).v;
            Microsoft.Xna.Framework.Graphics.Texture2D t = (Microsoft.Xna.Framework.Graphics.Texture2D)get(sprite);
            move_mouse((int)v.X + t.Width / 2, (int)v.Y + t.Height / 2);
        }

        public void move_mouse(int x, int y)
        {
            Mouse.SetPosition(x, y);
            step();
        }

        /// <summary>Moves the mouse to a window point and presses and releases the left button.</summary>
        public void click(int x, int y)
        {
            move_mouse(x, y);
            press();
        }

        void press()
        {
            xdotool("mousedown 1");
            step();
            xdotool("mouseup 1");
            step();
        }

        /// <summary>Goes from the game to the menu with Esc, as a player pauses.</summary>
        public void pause()
        {
            key(Keys.Escape);
            to_menu();
        }

        public void faded_in()
        {
            step_until(() => !get<Fade>("fader").running);
        }

        /// <summary>Clicks the middle of a sprite drawn at an Object's position.</summary>
        public void click_item(string item, string sprite)
        {
            move_to(item, sprite);
            press();
        }

        static void xdotool(string args)
        {
            using (Process p = Process.Start("xdotool", args))
            {
                p.WaitForExit();
            }
        }

        public string config
        {
            get { return File.ReadAllText(Path.Combine(folder, "blockhead.cfg")); }
        }

        public void Dispose()
        {
            game.Dispose();
        }
    }
}
