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

        public Harness(string config = null)
        {
            folder = Path.Combine(Path.GetTempPath(), "blockhead-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            if (config != null)
            {
                File.WriteAllText("blockhead.cfg", config);
            }
            game = new Game1();
            game.rnd = new Random(1);
            game.RunOneFrame();
            game.IsFixedTimeStep = false;
        }

        public void step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                game.RunOneFrame();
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
                    step_until(() => !get<Fade>("fader").running);
                    int before = state;
                    click(10, 10);
                    step_until(() => state != before);
                }
            }
            step_until(() => !get<Fade>("fader").running);
        }

        public void key(Keys k, int frames = 2)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(k);
            step(frames);
            keys.Remove(k);
            step();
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
            xdotool("mousedown 1");
            step();
            xdotool("mouseup 1");
            step();
        }

        /// <summary>Clicks the middle of a sprite drawn at an Object's position.</summary>
        public void click_item(string item, string sprite)
        {
            Vector2 v = ((Object)get(item)).v;
            Microsoft.Xna.Framework.Graphics.Texture2D t = (Microsoft.Xna.Framework.Graphics.Texture2D)get(sprite);
            click((int)v.X + t.Width / 2, (int)v.Y + t.Height / 2);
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
