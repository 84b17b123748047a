/*
 * Runs a block-dropping puzzle on the XNA Game loop. A claw over an 8-column, 10-row walled board
 * drops blocks it fetches from a three-slot conveyor; placed blocks recolor their neighbours;
 * triples of one ordinary kind and exploding blocks are cleared; and a round is won when no
 * starting goal block remains. Update reads mouse and keyboard first, then, while GameState is
 * GAME and no wait runs, steps the board in a fixed order ending with Check_Win, and on every
 * update it runs the lightning animation, sound and music. Draw renders the current screen and,
 * inside its sprite batch, calls Fade_Control. Once a fade to black ends, Fade_Control moves
 * GameState to the value input stored in transition, then fades back in. All blocks share one
 * 60-slot pool: grid holds each cell's letter, num holds the pool index resting there, and every
 * board step reads and writes both.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Blockhead
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Created in the constructor; Initialize uses it to set the 560 by 560 back buffer and
        /// apply it.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Created in LoadContent and shared by Draw and every helper that draws, including the
        /// faders, expanders, bounces and particle effects, all of which are called between Begin
        /// and End.
        /// </summary>
        SpriteBatch spriteBatch;

        /// <summary>
        /// Read by Fade_Control on entering GAME: true builds a fresh board with New_Game, false
        /// only resumes the paused round. The resume paths clear it and the menu's new-game click
        /// sets it again.
        /// </summary>
        public bool newgame = true;

        //Global constants
        public const int screen_width = 560;
        public const int screen_height = 560;
        /// <summary>
        /// Tiles are 40 px square, and every grid-to-pixel conversion is the board origin plus
        /// index times this size. For example, a block in column 3 sits at x = 40 + 3 * 40 = 160.
        /// </summary>
        public const int tilesize_x = 40;
        public const int tilesize_y = 40;
        /// <summary>
        /// The board is 8 columns by 10 rows, indexed [row, column] in grid and num. New_Game makes
        /// column 0, column 7 and row 9 walls and leaves row 0 open for the claw, so blocks land in
        /// columns 1..6 of rows 1..8.
        /// </summary>
        public const int tiles_x = 8;
        public const int tiles_y = 10;
        /// <summary>
        /// Size of the block pool: board blocks, the three queued blocks and the block in the claw
        /// all take slots from it.
        /// </summary>
        public const int max_blocks = 60;
        /// <summary>
        /// Falling speed in pixels per update. With 40 px tiles a block needs 10 updates, about a
        /// third of a second at the 33.3 ms step, to drop one row.
        /// </summary>
        public const int gravity = 4;
        /// <summary>
        /// Block kinds as ints. R through P (0..5) are the six ordinary kinds, which form a ring in
        /// Color_Change and changecolor where P steps on to R. M, K and Q (6..8) are special kinds
        /// with their own destruction rules, and Z (9) asks newblock to choose a kind at random.
        /// The value also selects sprite rows: block_sprite uses value * 40 and the chart sheet
        /// value * 21.
        /// </summary>
        public const int R = 0;
        public const int O = 1;
        public const int Y = 2;
        public const int G = 3;
        public const int B = 4;
        public const int P = 5;
        public const int M = 6;
        public const int K = 7;
        public const int Q = 8;
        public const int Z = 9;
        
        /// <summary>
        /// Direction values for grabber.dir, grabber.wantmove and block dir. NONE (0) is also the
        /// idle value of a block's change field. Its other values are 1 and 2 for the two recolor
        /// animations, -1 for a block being destroyed, and -2 for a matched block the chain pass in
        /// Destroy_Blocks has yet to spread from.
        /// </summary>
        const int NONE = 0;
        const int UP = 1;
        const int DOWN = 2;
        const int LEFT = 3;
        const int RIGHT = 4;
        /// <summary>
        /// Screen values for GameState and transition. transition holds the screen to switch to
        /// when the current fade ends, or NONE when no switch is pending.
        /// </summary>
        const int INTRO = 1;
        const int MENU = 2;
        const int GAME = 3;
        const int INSTRUCT1 = 4;
        const int INSTRUCT2 = 5;
        const int CREDITS = 6;
        /// <summary>
        /// Size of the particle effect pool.
        /// </summary>
        public const int Max_Effects = 20;

        //Global variables
        int GameState;
        /// <summary>
        /// Pixel origin and size of the board, set in New_Game to 40, 120, 320 and 400 on the 560
        /// px screen.
        /// </summary>
        public int puzzle_x;
        public int puzzle_y;
        public int puzzle_width;
        public int puzzle_height;
        /// <summary>
        /// Letter map of the board: 'W' for a wall, '.' for empty, and a block's letter from
        /// color2char where a block rests or where a falling block has reserved its next cell.
        /// During New_Game the starting cells briefly hold 'Z' until their real letters are
        /// written.
        /// </summary>
        char[,] grid = new char[tiles_y, tiles_x];
        /// <summary>
        /// Pool index of the block resting in each cell, or -1. A falling block's reserved cell
        /// holds its letter in grid but -1 here until it lands, so matching, recoloring and
        /// explosions skip it.
        /// </summary>
        int[,] num = new int[tiles_y, tiles_x];
        /// <summary>
        /// Pulse for the frames drawn on goal blocks. Initialize sets pulse_speed to 256 / 30, an
        /// integer division giving 8, so pulse_fade climbs from 0 to 255 in 32 updates and falls
        /// back in 32, a cycle of about 2.1 s.
        /// </summary>
        public int pulse_frames = 30;
        public bool pulse_increasing = true;

        /// <summary>
        /// True while a round is being played. Check_Win clears it on a win or a confirmed loss.
        /// Board updates still run after that, but the timer stops, the keys no longer steer the
        /// claw or drop, and no further win or loss is judged.
        /// </summary>
        public bool Game_Active;
        /// <summary>
        /// Set by Check_Win and read by Draw to show the win or lose overlay. They keep their
        /// values once Game_Active drops, because Check_Win then stops touching them.
        /// </summary>
        public bool game_won;
        public bool game_lost;
        /// <summary>
        /// Armed by the first loss detection in Check_Win; the loss takes effect only if the next
        /// check still finds it.
        /// </summary>
        public bool game_check_lost;
        /// <summary>
        /// False until the menu's first fade-in completes. While false, intro lightning may strike,
        /// the first arrival at the menu requests the spoken cue, and Music_Control chooses the
        /// Title cue over Title 2.
        /// </summary>
        public bool passed_intro;
        /// <summary>
        /// Number of blocks with goal_block == 1. Block_Counter recounts it every board update, and
        /// Draw shows it as the counter digits.
        /// </summary>
        public int goal_blocks;
        /// <summary>
        /// Saved in the config file. While false, a new-game click from the menu passes through
        /// both instruction screens before play begins.
        /// </summary>
        public bool played_game;
        /// <summary>
        /// Set by the menu's new-game click so the second instruction screen continues into a game
        /// instead of back to the menu.
        /// </summary>
        public bool clicked_new;
        /// <summary>
        /// option_difficulty and option_timer are the values in force for the current round. The
        /// in-game box edits the _next copies, which are copied over in New_Game, on exit and in
        /// UnloadContent, so a change takes effect from the next round. option_height is edited
        /// directly but is only read when New_Game builds the board.
        /// </summary>
        public int option_difficulty;
        public int option_difficulty_next;
        public int option_height;
        public bool option_timer;
        public bool option_timer_next;
        public bool option_sound;
        public bool option_music;

        public System.IO.StreamWriter sw;
        public System.IO.StreamReader sr;

        /// <summary>
        /// State for Frame_Glow. Because frame_count is an int compared against frame_delay 1.1,
        /// frame_frame advances on every second call and wraps after 31.
        /// </summary>
        public int frame_frame;
        public int frame_count;
        public double frame_delay;
        public double pulse_speed;
        public double pulse_fade;

        /// <summary>
        /// One-shot sound requests. Any code may set a flag; Sound_Control, near the end of each
        /// update, plays one cue for it and clears it, so several requests for the same sound in
        /// one update play only once.
        /// </summary>
        public bool sound_blockhead;
        public bool sound_new;
        public bool sound_hit;
        public bool sound_destroy;
        public bool sound_win;
        public bool sound_lose;
        public bool sound_exit;
        public bool sound_click;
        public bool sound_thunder;
        public bool sound_p;

        //Sound global variables
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        /// <summary>
        /// Music cue of the current round, created by Music_Control and paused, resumed or stopped
        /// by input, Check_Win and Fade_Control; it is null until the first round starts music.
        /// cue_title is the menu's cue.
        /// </summary>
        public Cue cue_bg;
        public Cue cue_title;

        /// <summary>
        /// Asks Music_Control to start a different track instead of resuming the current one.
        /// </summary>
        public bool newsong;
        /// <summary>
        /// Index of the current track. last_track holds the previous pick and starts at -1, so the
        /// first pick is never rejected as a repeat.
        /// </summary>
        int track_number;
        int last_track = -1;
        /// <summary>
        /// Passed to the Default and Music categories in LoadContent.
        /// </summary>
        float sound_volume = 2.0f;
        float music_volume = 2.0f;
        AudioCategory sound_category;
        AudioCategory music_category;

        /// <summary>
        /// mouse_left latches the left button so a held press acts as a single click; Mouse_Input
        /// clears it once the button is seen released.
        /// </summary>
        public MouseState mouse_current;
        public bool mouse_left;

        public KeyboardState keyboard_last;
        /// <summary>
        /// Per-key latches so each press acts once: each is set on the update the key goes down and
        /// cleared when the key is seen up.
        /// </summary>
        public bool key_esc;
        public bool key_space;
        public bool key_up;
        public bool key_down;
        public bool key_left;
        public bool key_right;

        public int bg;
        /// <summary>
        /// Index 1..6 of the backdrop Draw uses in GAME. New_Game rerolls it until it differs from
        /// the previous round's value.
        /// </summary>
        public int background;

        public System.Random rnd = new System.Random();

        /// <summary>
        /// Animation helpers whose state carries across updates. The bounces are reset before each
        /// showing, by Initialize, New_Game and the in-game menu button.
        /// </summary>
        public BouncePop blockhead_bounce = new BouncePop();
        public BouncePop youwin_bounce = new BouncePop();
        public BouncePop youlose_bounce = new BouncePop();
        public Expander menu_resume_expander = new Expander();
        public Expander menu_new_expander = new Expander();
        public Expander menu_instruct_expander = new Expander();
        public Expander menu_exit_expander = new Expander();
        public Expander menu_credits_expander = new Expander();
        public Expander intro_expander = new Expander();
        public Pingponger title_pingponger = new Pingponger();
        /// <summary>
        /// The screen fader behind every screen change. fadein and fadeout restart it, and
        /// Fade_Control draws it and acts when it stops running.
        /// </summary>
        public Fade fader = new Fade();
        public Fade intro_flash_fader = new Fade();
        public Fade intro_lightning_fader = new Fade();
        public Fade color_flash = new Fade();
        /// <summary>
        /// While wait.running, Update skips the board and menu animation, and Draw counts the wait
        /// down instead of calling Fade_Control.
        /// </summary>
        public Wait wait = new Wait();
        
        /// <summary>
        /// Fixed update interval set in Initialize. current_time is the last game time read by
        /// Timer_Control.
        /// </summary>
        TimeSpan game_speed;
        TimeSpan current_time;
        SpriteFont debug_font;
        Vector2 debug_pos;
        int debug_int;
        /// <summary>
        /// Screen queued for the next fade end, or NONE; only Fade_Control applies it and resets
        /// it.
        /// </summary>
        int transition;

        /// <summary>
        /// The menu backdrop rectangle reaches 100 px past every screen edge: Initialize makes it
        /// 760 px square at (-100, -100).
        /// </summary>
        int title_border = 100;
        /// <summary>
        /// Opacity bytes for the timer and counter digits. Draw divides them by 255 in integer
        /// arithmetic, so 255 draws the digits solid and any lower value hides them.
        /// </summary>
        byte timer_opacity = 255;
        byte counter_opacity = 255;
        /// <summary>
        /// Fixed pool of 20 particle effects. Initialize fills every slot, free_particle picks one
        /// to reuse, and only active slots are updated and drawn.
        /// </summary>
        public ParticleEffect[] particle_effect = new ParticleEffect[Max_Effects];

        /// <summary>
        /// The large block drawn on the menu; Initialize places it and big_block_animation changes
        /// only its frame.
        /// </summary>
        Block big_purple;

        Rectangle title_box;

        //Sprite textures
        Texture2D block_sprite;
        Texture2D rainbow_sprite;
        Texture2D frame_sprite;
        Texture2D big_purple_sprite;

        Object title_screen;
        Texture2D title_sprite;

        Object title_bg;
        Texture2D title_bg_sprite;
        Texture2D title_green;
        Texture2D title_yellow;
        Texture2D title_blue;
        Texture2D title_red;
        Texture2D title_orange;

        Object ng;
        Texture2D ng_sprite;

        /// <summary>
        /// The claw. gx and gy are its grid column and row, v is its pixel position, dir is its
        /// current slide and wantmove is the held arrow key. status is 1 while it serves the board
        /// and 0 while it goes to the conveyor, and block is the pool index it holds, or -1.
        /// </summary>
        Grabber grabber;
        Texture2D grabber_sprite;
        
        Object lightning;
        Texture2D lightning_sprite;

        Conveyor conveyor;
        Texture2D conveyor_sprite;

        /// <summary>
        /// Kinds shown by the chart: the held block's kind, and for each of two rows a before kind,
        /// an arrow kind and an after kind, each selecting a sprite row in the chart sheet.
        /// </summary>
        Chart chart;
        Texture2D chart_sprite;
        Texture2D chart_stuff_sprite;

        Object blockhead_logo;
        Texture2D blockhead_logo_sprite;

        Object menu_new;
        Texture2D menu_new_sprite;
        Object menu_instruct;
        Texture2D menu_instruct_sprite;
        Object menu_exit;
        Texture2D menu_exit_sprite;
        Object menu_credits;
        Texture2D menu_credits_sprite;
        Object menu_resume;
        Texture2D menu_resume_sprite;

        Object box;
        Texture2D box_sprite;
        Object box_newgame;
        Texture2D box_newgame_sprite;
        
        Object box_sound;
        Texture2D box_sound_sprite;
        Object box_sound_onoff;
        Texture2D box_on_sprite;
        Object box_timer_onoff;
        Texture2D box_off_sprite;
        Object box_music_onoff;
        Texture2D box_on2_sprite;
        Texture2D box_off2_sprite;
        
        Object box_difficulty;
        Texture2D box_difficulty_sprite;
        Object box_height;
        Texture2D box_height_sprite;
        Object box_numbers;
        Texture2D box_1_sprite;
        Texture2D box_2_sprite;
        Texture2D box_3_sprite;
        Texture2D box_4_sprite;
        Texture2D box_5_sprite;
        Object box_numbers2;
        Texture2D box_6_sprite;
        Texture2D box_7_sprite;
        Texture2D box_8_sprite;
        Texture2D box_9_sprite;
        Texture2D box_10_sprite;
        Object box_timer;
        Texture2D box_timer_sprite;

        Object box_menu;
        Texture2D box_menu_sprite;
        /// <summary>
        /// Position of the goals-left counter; New_Game puts it at the top-left corner.
        /// </summary>
        Object block_counter;
        Texture2D box_exit_sprite;

        Object box_music;
        Texture2D box_music_sprite;

        Texture2D youwin_sprite;
        Texture2D youlose_sprite;

        /// <summary>
        /// time is the seconds left and last the seconds component of total game time at the
        /// previous tick; Timer_Control charges the difference.
        /// </summary>
        Timer timer;
        Texture2D timer_0_sprite;
        Texture2D timer_1_sprite;
        Texture2D timer_2_sprite;
        Texture2D timer_3_sprite;
        Texture2D timer_4_sprite;
        Texture2D timer_5_sprite;
        Texture2D timer_6_sprite;
        Texture2D timer_7_sprite;
        Texture2D timer_8_sprite;
        Texture2D timer_9_sprite;
        Texture2D counter_0_sprite;
        Texture2D counter_1_sprite;
        Texture2D counter_2_sprite;
        Texture2D counter_3_sprite;
        Texture2D counter_4_sprite;
        Texture2D counter_5_sprite;
        Texture2D counter_6_sprite;
        Texture2D counter_7_sprite;
        Texture2D counter_8_sprite;
        Texture2D counter_9_sprite;
        Texture2D counter_label;
        Texture2D wall_sprite;

        /// <summary>
        /// Conveyor queue. next1 is the block the claw takes next and next3 the newest; each holds
        /// a pool index or -1, and a fixed slot position that its block slides toward.
        /// </summary>
        Next_Block next1;
        Next_Block next2;
        Next_Block next3;

        Texture2D bg1;
        Texture2D bg2;
        Texture2D bg3;
        Texture2D bg4;
        Texture2D bg5;
        Texture2D bg6;
        Texture2D instructions1;
        Texture2D instructions2;
        Texture2D credits_screen;

        //Particles
        Texture2D particle_red;
        Texture2D particle_orange;
        Texture2D particle_yellow;
        Texture2D particle_green;
        Texture2D particle_blue;
        Texture2D particle_purple;
        Texture2D particle_white;
        Texture2D particle_grey;
        Texture2D particle_black;
        Texture2D particle_smoke_sprite;

        //Other sprites
        Texture2D solid_black;
        Texture2D solid_white;
        Texture2D solid_red;
        Texture2D solid_orange;
        Texture2D solid_yellow;
        Texture2D solid_green;
        Texture2D solid_blue;
        Texture2D solid_purple;
        Texture2D color_flash_sprite;

        Object splash;
        Texture2D splash_sprite;
        Texture2D intro_lightning1_sprite;
        Texture2D intro_lightning2_sprite;
        Texture2D intro_lightning3_sprite;
        Texture2D intro_lightning_random;
        Object intro_lightning;
        public Rectangle intro_rect;
        /// <summary>
        /// Splash scaling. Width and height start at the splash's native size times this ratio, and
        /// Draw adds intro_speed times the native size to each on every frame.
        /// </summary>
        public double intro_starting_ratio;
        public double intro_width;
        public double intro_height;
        public double intro_speed;
        /// <summary>
        /// last_zap keeps the previous lightning texture choice so the next strike uses a different
        /// one; did_zap lets thunder play only on the first strike.
        /// </summary>
        public int last_zap;
        public bool did_zap;

        Texture2D credits_hypno;
        /// <summary>
        /// Angle for the spinning credits image. Draw passes it to SpriteBatch, which reads it in
        /// radians.
        /// </summary>
        public float credits_rotation;

        Texture2D demolition_sprite;
        
        /// <summary>
        /// Every block in play, whether on the board, in the claw or on the conveyor, is a slot
        /// here with status 1. newblock takes the first slot whose status is not 1, and destruction
        /// in Block_Animations sets status back to 0.
        /// </summary>
        Block[] block = new Block[max_blocks];

        public Game1()
        {
            // The content root is set before any Content.Load call in LoadContent relies on it.
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            Window.ClientBounds.Offset(0, 0);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // In XNA, base.Initialize calls LoadContent, so every texture read below, such as
            // title_sprite and the menu sprites used for centring, is loaded by the time these
            // lines run.
            base.Initialize();

            this.IsMouseVisible = true;
            // The window matches the 560 px square layout that every hard-coded position in the
            // file assumes.
            graphics.PreferredBackBufferWidth = screen_width;
            graphics.PreferredBackBufferHeight = screen_height;
            graphics.ApplyChanges();

            // A fixed 33.3 ms step gives about 30 updates a second. Every per-update speed in the
            // file, such as gravity 4, the claw's 8 px and the conveyor's 2 px, is measured in
            // these steps.
            this.IsFixedTimeStep = true;
            game_speed = TimeSpan.FromMilliseconds(33.3);
            this.TargetElapsedTime = game_speed;

            // Every particle slot is filled before use, so free_particle and Update_Particles can
            // read .active on any index.
            for (int i = 0; i < Max_Effects; i++)
            {
                particle_effect[i] = new ParticleEffect();
            }

            //Check if config file exists. If it does, load it, otherwise give defaults and create it.
            if (System.IO.File.Exists("blockhead.cfg"))
            {
                // The using block disposes the reader even if a line below throws.
                using (System.IO.StreamReader sr = new System.IO.StreamReader("blockhead.cfg"))
                {
                    //Read the stream to a string, and dispose of it afterwards
                    string[] buffer = new string[6];
                    int count = 0;

                    // Reads at most six lines; a shorter file leaves the rest of buffer null.
                    while (count < 6 && (buffer[count] = sr.ReadLine()) != null)
                    {
                        count++;
                    }

                    // Anything other than "0" or "False", including a missing line, turns sound
                    // on; music below uses the same rule.
                    if (buffer[0] == "0" || buffer[0] == "False")
                    {
                        option_sound = false;
                    }
                    else
                    {
                        option_sound = true;
                    }

                    if (buffer[1] == "0" || buffer[1] == "False")
                    {
                        option_music = false;
                    }
                    else
                    {
                        option_music = true;
                    }

                    // Text that is not a number, or is out of Int16 range, throws and falls back
                    // to 3. A missing line is null, which Convert.ToInt16 turns into 0 without
                    // throwing, so the clamp below then makes it 1.
                    try
                    {
                        option_difficulty = Convert.ToInt16(buffer[2]);
                    }
                    catch
                    {
                        option_difficulty = 3;
                    }
                    if (option_difficulty < 1)
                    {
                        option_difficulty = 1;
                    }
                    // Difficulty is clamped to 1..10.
                    if (option_difficulty > 10)
                    {
                        option_difficulty = 10;
                    }
                    // The pending copy starts equal to the loaded value, so the box shows what is
                    // in force until the player changes it.
                    option_difficulty_next = option_difficulty;

                    try
                    {
                        // Same parsing as difficulty; a bad line falls back to 4 and a missing one
                        // clamps to 1.
                        option_height = Convert.ToInt16(buffer[3]);
                    }
                    catch
                    {
                        option_height = 4;
                    }
                    if (option_height < 1)
                    {
                        option_height = 1;
                    }
                    // Height is clamped to 1..7. At 7, New_Game fills rows 2..8, still leaving
                    // rows 0 and 1 open so a first drop is possible.
                    if (option_height > 7)
                    {
                        option_height = 7;
                    }

                    // Unlike the sound and music lines, this test also accepts lowercase "false".
                    // Any other value, including a missing line, turns the timer on.
                    if (buffer[4] == "0" || buffer[4] == "False" || buffer[4] == "false")
                    {
                        option_timer = false;
                    }
                    else
                    {
                        option_timer = true;
                    }
                    option_timer_next = option_timer;

                    // Only "1", "True" or "true" count as played; anything else, including a
                    // missing line, means the instructions are shown on the first new game.
                    if (buffer[5] == "1" || buffer[5] == "True" || buffer[5] == "true")
                    {
                        played_game = true;
                    }
                    else
                    {
                        played_game = false;
                    }

                }
            }
            else
            {
                // Defaults for a first run, written out at once so the next start reads a file.
                option_sound = true;
                option_music = true;
                option_difficulty = 4;
                option_difficulty_next = option_difficulty;
                option_height = 3;
                option_timer = true;
                option_timer_next = true;
                played_game = false;
                write_config();
            }

            sound_blockhead = false;
            
            // Centres the title horizontally; the backdrop shares its position.
            title_screen.v.X = (screen_width - title_sprite.Width) / 2;
            title_screen.v.Y = 0;
            title_bg.v = title_screen.v;

            // The backdrop box spans the screen plus title_border on every side.
            title_box.X = -1 * title_border;
            title_box.Y = -1 * title_border;
            title_box.Width = screen_width + (title_border * 2);
            title_box.Height = screen_height + (title_border * 2);

            // Resets the logo bounce so it plays from the start when the menu first shows.
            blockhead_bounce.bouncepop_init();
            blockhead_logo.v.X = screen_width / 2;
            blockhead_logo.v.Y = 50;

            // Menu buttons are centred on x = 280 and stacked. move_menu later lowers three of
            // them to make room for the resume button while a round is active.
            menu_resume.v.X = (screen_width / 2) - (menu_resume_sprite.Width / 2);
            menu_resume.v.Y = 280;
            menu_new.v.X = (screen_width / 2) - (menu_new_sprite.Width / 2);
            menu_new.v.Y = 300;
            menu_instruct.v.X = (screen_width / 2) - (menu_instruct_sprite.Width / 2);
            menu_instruct.v.Y = 375;
            menu_exit.v.X = (screen_width / 2) - (menu_exit_sprite.Width / 2);
            menu_exit.v.Y = 450;
            // ng sits at the bottom-left corner and the credits button at the bottom-right.
            ng.v.X = 0;
            ng.v.Y = screen_height - ng_sprite.Height;
            menu_credits.v.X = screen_width - menu_credits_sprite.Width;
            menu_credits.v.Y = screen_height - menu_credits_sprite.Height;

            // Picks one of the five title backdrops at random.
            title_screen_bg();

            // The claw starts idle; New_Game gives it its column and block.
            grabber.wantmove = NONE;
            grabber.dir = NONE;
            // The game opens on the splash screen. Fade_Control moves it to MENU after the first
            // fade and a wait of 60 frames.
            GameState = INTRO;
            transition = NONE;
            Game_Active = false;

            // Lightning_Control advances lightning.frame every 3 updates through 0..3, so one loop
            // takes 12 updates.
            lightning.frame = 0;
            lightning.last_frame = 0;
            lightning.count = 0;
            lightning.delay = 3;
            // Integer division: 256 / 30 is 8, and the result is then stored as a double.
            pulse_speed = 256 / pulse_frames;

            // The menu's large block needs only its position and frame; the other fields are set
            // to idle values.
            big_purple.v.X = 235;
            big_purple.v.Y = 168;
            big_purple.color = P;
            big_purple.status = 0;
            big_purple.change = NONE;
            big_purple.frame = 0;
            big_purple.dir = NONE;
            big_purple.gx = 0;
            big_purple.gy = 0;
            big_purple.is_checked = false;
            big_purple.destroy_checked = false;
            big_purple.goal_block = 0;

            // The splash is centred on the screen; Draw builds its rectangle around this point.
            splash.v.X = screen_width / 2;
            splash.v.Y = screen_height / 2;
            intro_starting_ratio = 1;
            intro_speed = .001;
            // At a ratio of 1 the splash starts at native size, and Draw grows it by intro_speed
            // of that size per frame.
            intro_width = splash_sprite.Width * intro_starting_ratio;
            intro_height = splash_sprite.Height * intro_starting_ratio;
            
            intro_lightning.v.Y = 0;
            did_zap = false;
            // Starts the intro fade. When it ends, Fade_Control sees GameState INTRO with no
            // transition and begins the wait and fade to the menu.
            fadein();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Asset names are paths under Content. Draw cuts sub-rectangles from the sheet
            // textures (blocks, rainbow, walls, conveyor, grabber, lightning, chart) at fixed
            // offsets, so the sheets' layouts must match those offsets.
            title_sprite = Content.Load<Texture2D>("images/title_trans");
            title_yellow = Content.Load<Texture2D>("images/title_yellow");
            title_green = Content.Load<Texture2D>("images/title_green");
            title_blue = Content.Load<Texture2D>("images/title_blue");
            title_red = Content.Load<Texture2D>("images/title_red");
            title_orange = Content.Load<Texture2D>("images/title_orange");
            menu_new_sprite = Content.Load<Texture2D>("images/menu_newgame");
            menu_instruct_sprite = Content.Load<Texture2D>("images/menu_instruct");
            menu_exit_sprite = Content.Load<Texture2D>("images/menu_exit");
            menu_resume_sprite = Content.Load<Texture2D>("images/menu_resume");
            ng_sprite = Content.Load<Texture2D>("images/ng");
            menu_credits_sprite = Content.Load<Texture2D>("images/credits_sprite2");
            bg1 = Content.Load<Texture2D>("images/bg1c");
            bg2 = Content.Load<Texture2D>("images/bg2");
            bg3 = Content.Load<Texture2D>("images/bg3");
            bg4 = Content.Load<Texture2D>("images/bg4");
            bg5 = Content.Load<Texture2D>("images/bg5");
            bg6 = Content.Load<Texture2D>("images/bg6");
            instructions1 = Content.Load<Texture2D>("images/instructions1");
            instructions2 = Content.Load<Texture2D>("images/instructions2");
            credits_screen = Content.Load<Texture2D>("images/credits7");
            chart_sprite = Content.Load<Texture2D>("images/Chart1");
            chart_stuff_sprite = Content.Load<Texture2D>("images/Chart2");
            wall_sprite = Content.Load<Texture2D>("images/Walls");
            conveyor_sprite = Content.Load<Texture2D>("images/Conveyor");
            grabber_sprite = Content.Load<Texture2D>("images/Grabber");
            lightning_sprite = Content.Load<Texture2D>("images/Lightning");
            frame_sprite = Content.Load<Texture2D>("images/Frame3");
            block_sprite = Content.Load<Texture2D>("images/Blocks");
            big_purple_sprite = Content.Load<Texture2D>("images/bigpurple");
            rainbow_sprite = Content.Load<Texture2D>("images/Rainbow");
            box_sprite = Content.Load<Texture2D>("images/Box2");
            box_newgame_sprite = Content.Load<Texture2D>("images/box_newgame");
            box_difficulty_sprite = Content.Load<Texture2D>("images/box_difficulty");
            box_menu_sprite = Content.Load<Texture2D>("images/box_menu");
            box_sound_sprite = Content.Load<Texture2D>("images/box_sound");
            box_on_sprite = Content.Load<Texture2D>("images/box_on");
            box_off_sprite = Content.Load<Texture2D>("images/box_off");
            box_music_sprite = Content.Load<Texture2D>("images/box_music");
            box_on2_sprite = Content.Load<Texture2D>("images/box_on2");
            box_off2_sprite = Content.Load<Texture2D>("images/box_off2");
            box_1_sprite = Content.Load<Texture2D>("images/box_1");
            box_2_sprite = Content.Load<Texture2D>("images/box_2");
            box_3_sprite = Content.Load<Texture2D>("images/box_3");
            box_4_sprite = Content.Load<Texture2D>("images/box_4");
            box_5_sprite = Content.Load<Texture2D>("images/box_5");
            box_6_sprite = Content.Load<Texture2D>("images/box_6");
            box_7_sprite = Content.Load<Texture2D>("images/box_7");
            box_8_sprite = Content.Load<Texture2D>("images/box_8");
            box_9_sprite = Content.Load<Texture2D>("images/box_9");
            box_10_sprite = Content.Load<Texture2D>("images/box_10");
            box_height_sprite = Content.Load<Texture2D>("images/box_height");
            box_exit_sprite = Content.Load<Texture2D>("images/box_exit");
            box_timer_sprite = Content.Load<Texture2D>("images/box_timer");
            timer_0_sprite = Content.Load<Texture2D>("images/timer_0");
            timer_1_sprite = Content.Load<Texture2D>("images/timer_1");
            timer_2_sprite = Content.Load<Texture2D>("images/timer_2");
            timer_3_sprite = Content.Load<Texture2D>("images/timer_3");
            timer_4_sprite = Content.Load<Texture2D>("images/timer_4");
            timer_5_sprite = Content.Load<Texture2D>("images/timer_5");
            timer_6_sprite = Content.Load<Texture2D>("images/timer_6");
            timer_7_sprite = Content.Load<Texture2D>("images/timer_7");
            timer_8_sprite = Content.Load<Texture2D>("images/timer_8");
            timer_9_sprite = Content.Load<Texture2D>("images/timer_9");
            counter_0_sprite = Content.Load<Texture2D>("images/counter_0");
            counter_1_sprite = Content.Load<Texture2D>("images/counter_1");
            counter_2_sprite = Content.Load<Texture2D>("images/counter_2");
            counter_3_sprite = Content.Load<Texture2D>("images/counter_3");
            counter_4_sprite = Content.Load<Texture2D>("images/counter_4");
            counter_5_sprite = Content.Load<Texture2D>("images/counter_5");
            counter_6_sprite = Content.Load<Texture2D>("images/counter_6");
            counter_7_sprite = Content.Load<Texture2D>("images/counter_7");
            counter_8_sprite = Content.Load<Texture2D>("images/counter_8");
            counter_9_sprite = Content.Load<Texture2D>("images/counter_9");
            counter_label = Content.Load<Texture2D>("images/blocksleft3");
            blockhead_logo_sprite = Content.Load<Texture2D>("images/blockhead3");
            youwin_sprite = Content.Load<Texture2D>("images/youwin");
            youlose_sprite = Content.Load<Texture2D>("images/youlose");

            //Particle textures
            particle_red = Content.Load<Texture2D>("images/particle_red");
            particle_orange = Content.Load<Texture2D>("images/particle_orange");
            particle_yellow = Content.Load<Texture2D>("images/particle_yellow");
            particle_green = Content.Load<Texture2D>("images/particle_green");
            particle_blue = Content.Load<Texture2D>("images/particle_blue");
            particle_purple = Content.Load<Texture2D>("images/particle_purple");
            particle_white = Content.Load<Texture2D>("images/particle_white");
            particle_grey = Content.Load<Texture2D>("images/particle_grey");
            particle_black = Content.Load<Texture2D>("images/particle_black");
            particle_smoke_sprite = Content.Load<Texture2D>("images/particle_smoke");

            //Additional solid color textures
            solid_black = Content.Load<Texture2D>("images/solid_black");
            solid_white = Content.Load<Texture2D>("images/solid_white");
            solid_red = Content.Load<Texture2D>("images/solid_red");
            solid_orange = Content.Load<Texture2D>("images/solid_orange");
            solid_yellow = Content.Load<Texture2D>("images/solid_yellow");
            solid_green = Content.Load<Texture2D>("images/solid_green");
            solid_blue = Content.Load<Texture2D>("images/solid_blue");
            solid_purple = Content.Load<Texture2D>("images/solid_purple");
            // A default for the match flash; color_flasher swaps in the solid texture of the
            // matched kind.
            color_flash_sprite = Content.Load<Texture2D>("images/solid_white");

            splash_sprite = Content.Load<Texture2D>("images/splash2");
            intro_lightning1_sprite = Content.Load<Texture2D>("images/lightning1a");
            intro_lightning2_sprite = Content.Load<Texture2D>("images/lightning2");
            intro_lightning3_sprite = Content.Load<Texture2D>("images/lightning3");

            credits_hypno = Content.Load<Texture2D>("images/hypno3");
            demolition_sprite = Content.Load<Texture2D>("images/demolition1c");

            // Initial menu backdrop; title_screen_bg replaces it with a random one in Initialize
            // and whenever the in-game menu button is used.
            title_bg_sprite = title_green;

            // Loaded font passed to the menu backdrop's pingpong call.
            debug_font = Content.Load<SpriteFont>("Kooten");

            // The engine, wave bank and sound bank must all be created before any cue is fetched
            // from soundBank.
            audioEngine = new AudioEngine("Content/blockhead_sound.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Sound Bank.xsb");

            // Sound effects play in the Default category and tracks in the Music category, each
            // given its own volume.
            sound_category = audioEngine.GetCategory("Default");
            music_category = audioEngine.GetCategory("Music");

            sound_category.SetVolume(sound_volume);
            music_category.SetVolume(music_volume);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Pending options are applied before saving, so the file keeps the player's last
            // choices even if no new round started after they were made.
            option_difficulty = option_difficulty_next;
            option_timer = option_timer_next;
            write_config();
        }
        
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="game_time">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime game_time)
        {
            //Gameplay code
            Mouse_Input(game_time);
            // Input runs before the board steps, so a drop, move or screen change made this update
            // is seen by the steps below in the same update.
            Keyboard_Input();

            // Intro strikes are only rolled before the intro is over and while wait.count is below
            // 30.
            if (!passed_intro && wait.count < 30)
            {
                Intro_Lightning();
            }
            

            // Board steps run only in GAME and not during a wait, in an order the rules rely on.
            // Falling_Blocks runs before Color_Change, so a block that just started falling (dir
            // DOWN) is skipped and one that just landed acts at once. Color_Change runs before
            // Destroy_Blocks, so matches see the new kinds. Destroy_Blocks runs before
            // Block_Animations, so flagged blocks start animating. Check_Win comes last.
            if (GameState == GAME && !wait.running)
            {
                Block_Counter();
                Grabber_Control();
                Chart_Control();
                Goal_Frame_Pulse();
                Conveyor_Control();
                Falling_Blocks();
                Color_Change();
                Destroy_Blocks();
                Block_Animations();
                // Seconds are charged only while the timer option is on and the round is live.
                if (option_timer && Game_Active)
                {
                    Timer_Control(game_time);
                }
                Update_Particles();
                Check_Win();
            }
            else if (GameState == MENU)
            {
                // The menu's only per-update logic is the large block's blink.
                big_block_animation();
            }

            // These run on every screen: the lightning frame is drawn both on the menu and under
            // the claw, and audio needs servicing on every update.
            Lightning_Control();
            Sound_Control();
            Music_Control();
            base.Update(game_time);
            // XACT processes cue play, pause and stop requests when the engine updates, so this
            // runs after all code that touched cues.
            audioEngine.Update();
        }

        /// <summary>
        /// Builds a fresh round. It stops the old music, applies pending options, frees the pool,
        /// lays out walls and starting goal blocks, recolors starting triples, and places the claw,
        /// conveyor, chart and options box. It then picks a backdrop, resets win, loss, timer and
        /// fader, and sets GameState to GAME. Fade_Control calls it when entering GAME with newgame
        /// set, and the in-game new-game button calls it directly without a fade.
        /// </summary>
        private void New_Game(GameTime game_time)
        {
            //Stop previous background audio. (Prevents multiple songs from playing)
            if (cue_bg != null)
            {
                // A stopped track also sets newsong, so Music_Control starts a different one
                // rather than replaying it.
                if (cue_bg.IsPlaying == true)
                {
                    cue_bg.Stop(AudioStopOptions.Immediate);
                    newsong = true;
                }
            }

            puzzle_width = 320; //8 x 40
            puzzle_height = 400; //10 x 40
            puzzle_x = 40;
            // With a 560 px screen: (280 - 200) + 40 = 120, so the 400 px board spans y 120..520.
            puzzle_y = ((screen_height / 2) - (puzzle_height / 2)) + tilesize_x;

            // Pending options take effect here and are saved at once.
            option_difficulty = option_difficulty_next;
            option_timer = option_timer_next;
            write_config();

            //Clear/reset variables and stuff
            int i;
            // Every slot is freed with status 0 and idle fields. count, delay and the glow fields
            // are left for newblock to set when a slot is taken.
            for (i = 0; i < max_blocks; i++)
            {
                block[i].color = R;
                block[i].status = 0;
                block[i].change = NONE;
                block[i].frame = 0;
                block[i].dir = NONE;
                block[i].gx = 0;
                block[i].gy = 0;
                block[i].is_checked = false;
                block[i].destroy_checked = false;
                block[i].goal_block = 0;
            }

            int g_y;
            int g_x;
            for (g_y = 0; g_y < tiles_y; g_y++)
            {
                for (g_x = 0; g_x < tiles_x; g_x++)
                {
                    // All cells start with no block; the build loop fills num only where it places
                    // one.
                    num[g_y, g_x] = -1;
                }
            }

            goal_blocks = 0;

            int gx;
            int gy;
            int new_index;
            // Walls go in column 0 and column 7 from row 1 down, and across all of row 9. Rows
            // above tiles_y - option_height - 1 are left empty and the rest get blocks. Example:
            // option_height 3 gives a cutoff of 6, so rows 6..8 in columns 1..6 hold 18 goal
            // blocks.
            for (gy = 0; gy < tiles_y; gy++)
            {
                for (gx = 0; gx < tiles_x; gx++)
                {
                    if (gx == 0 && gy > 0)
                    {
                        grid[gy, gx] = 'W';
                    }
                    else if (gx == (tiles_x - 1) && gy > 0)
                    {
                        grid[gy, gx] = 'W';
                    }
                    else if (gy == (tiles_y - 1))
                    {
                        grid[gy, gx] = 'W';
                    }
                    else if (gy < (tiles_y - option_height - 1))
                    {
                        grid[gy, gx] = '.';
                    }
                    else
                    {
                        // A Z request may return an M, K or Q block; such a block is given one of
                        // the six ordinary kinds, so the starting board holds only matchable
                        // blocks. If the pool is full, -1 comes back and the cell stays empty.
                        new_index = newblock(Z);
                        if (new_index >= 0)
                        {
                            // The cell keeps 'Z' until the transfer loop below writes the real
                            // letter; the recolor loop looks for 'Z' to find starting blocks.
                            grid[gy, gx] = 'Z';
                            block[new_index].gx = gx;
                            block[new_index].gy = gy;
                            block[new_index].v.X = puzzle_x + (block[new_index].gx * tilesize_x);
                            block[new_index].v.Y = puzzle_y + (block[new_index].gy * tilesize_y);
                            if (block[new_index].color == M || block[new_index].color == K || block[new_index].color == Q)
                            {
                                block[new_index].color = rnd.Next(R, P + 1);
                            }
                            num[gy, gx] = new_index;
                            // Only these starting blocks are goals; newblock gives every later
                            // block goal_block 0.
                            block[new_index].goal_block = 1;
                            goal_blocks++;
                        }
                        else
                        {
                            grid[gy, gx] = '.';
                        }
                    }
                }
            }


            //Recolor starting blocks that would immediately match 3 in a row.
            int check_pass = 1;
            int row;
            int index;

            // Passes repeat until one changes nothing, because a reroll can create a new triple
            // with a cell the same pass already looked at.
            while (check_pass == 1)
            {
                check_pass = 0;

                for (row = 1; row < (tiles_y - 1); row++)
                {
                    for (int column = 1; column < tiles_x - 1; column++)
                    {
                        index = num[row, column];

                        // Only starting blocks are tested. Wall and empty cells have num -1, so
                        // the neighbour tests below fail on them.
                        if ((grid[row, column] == 'Z') && index >= 0)
                        {
                            // When all four neighbours exist, a triple in either direction rerolls
                            // the centre until it differs from both its left and its upper
                            // neighbour. That breaks a horizontal triple through the left cell and
                            // a vertical one through the upper cell in one go.
                            if ((num[row, column - 1] >= 0) && (num[row, column + 1] >= 0) && (num[row - 1, column] >= 0) && (num[row + 1, column] >= 0))
                            {
                                if ((block[num[row, column - 1]].color == block[index].color && block[num[row, column + 1]].color == block[index].color)
                                    || (block[num[row - 1, column]].color == block[index].color && block[num[row + 1, column]].color == block[index].color))
                                {
                                    check_pass = 1;
                                    while (block[index].color == block[num[row, column - 1]].color || block[index].color == block[num[row - 1, column]].color)
                                    {
                                        block[index].color = rnd.Next(R, P + 1);
                                    }
                                }
                            }

                            // The one-direction tests also cover cells that lack a vertical or
                            // horizontal neighbour. Each rerolls against one neighbour only; for
                            // example, an R R R row rerolls the middle until it is not R.
                            if (num[row, column - 1] >= 0 && num[row, column + 1] >= 0 && block[num[row, column - 1]].color == block[index].color && block[num[row, column + 1]].color == block[index].color)
                            {
                                check_pass = 1;
                                while (block[index].color == block[num[row, column - 1]].color)
                                {
                                    block[index].color = rnd.Next(R, P + 1);
                                }
                            }
                            if (num[row - 1, column] >= 0 && num[row + 1, column] >= 0 && block[num[row - 1, column]].color == block[index].color && block[num[row + 1, column]].color == block[index].color)
                            {
                                check_pass = 1;
                                while (block[index].color == block[num[row - 1, column]].color)
                                {
                                    block[index].color = rnd.Next(R, P + 1);
                                }
                            }


                        }

                    }
                }
            }

            //Transfer data back to grid
            for (row = 1; row < (tiles_y - 1); row++)
            {
                // Writes each starting block's real letter over its 'Z'. The bound 7 is tiles_x -
                // 1, the same interior range as the loop above.
                for (int column = 1; column < 7; column++)
                {
                    index = num[row, column];
                    if (index >= 0)
                    {
                        grid[row, column] = color2char(block[index].color);
                    }
                }
            }

            // The claw starts over column 3: x = 40 + 3 * 40 - 6 = 154. It begins 64 px above the
            // screen, and Grabber_Control lowers it 2 px per update to y = 120 - 64 = 56, which
            // takes 60 updates.
            grabber.gx = 3;
            grabber.gy = 0;
            grabber.v.X = puzzle_x + (grabber.gx * tilesize_x) - 6;
            grabber.v.Y = -64;
            grabber.dir = NONE;
            grabber.wantmove = NONE;
            grabber.movespeed = 8;
            // status 1 means the claw serves the board and can be steered; it holds a fresh block
            // at once, or -1 if the pool is full.
            grabber.status = 1;
            grabber.block = newblock(Z);

            // Frame_Glow's counters restart with a delay of 1.1.
            frame_frame = 0;
            frame_count = 0;
            frame_delay = 1.1;

            conveyor.frame = 0;
            // The first belt piece starts at x = 40 + 320 + 20 = 380, at y = 120 + 40 - 4 = 156.
            conveyor.v1.X = puzzle_x + puzzle_width + 20;
            conveyor.v2.X = conveyor.v1.X + (tilesize_x + 26); //26 is a weird number :(
            conveyor.v3.X = conveyor.v1.X + (tilesize_x + 24); //But it makes it work out right trust me
            conveyor.v1.Y = puzzle_y + tilesize_x - 4;
            conveyor.v2.Y = conveyor.v1.Y;
            conveyor.v3.Y = conveyor.v2.Y;

            // Queue slots: next1 at x 388, next3 at the screen's right edge (560) and next2
            // halfway between them, at (560 - 388) / 2 + 388 = 474. All three sit at y 156 - 36 =
            // 120.
            next1.v.X = conveyor.v1.X + 8;
            next3.v.X = screen_width;
            next2.v.X = ((next3.v.X - next1.v.X) / 2) + next1.v.X;
            next1.v.Y = conveyor.v1.Y - 36;
            next2.v.Y = conveyor.v2.Y - 36;
            next3.v.Y = conveyor.v3.Y - 36;

            // New queue blocks start exactly on their slots, so nothing slides at the start of a
            // round.
            next1.block = newblock(Z);
            next2.block = newblock(Z);
            next3.block = newblock(Z);
            if (next1.block >= 0)
            {
                block[next1.block].v.X = next1.v.X;
                block[next1.block].v.Y = next1.v.Y;
            }
            if (next2.block >= 0)
            {
                block[next2.block].v.X = next2.v.X;
                block[next2.block].v.Y = next2.v.Y;
            }
            if (next3.block >= 0)
            {
                block[next3.block].v.X = next3.v.X;
                block[next3.block].v.Y = next3.v.Y;
            }
            
            // The chart sits under the conveyor at x 380, y 120 + 80 = 200. Draw uses columns at
            // +14, +59, +82 and +104, and rows at +23 and +64.
            chart.v.X = conveyor.v1.X;
            chart.v.Y = puzzle_y + (tilesize_x * 2);
            chart.v0.X = chart.v.X + 14;
            chart.v1.X = chart.v.X + 59;
            chart.v2.X = chart.v.X + 82;
            chart.v3.X = chart.v.X + 104;
            chart.v1.Y = chart.v.Y + 23;
            chart.v2.Y = chart.v.Y + 64;
            // Chart values start at R until Chart_Control copies in the held block's rules.
            chart.block0 = R;
            chart.block1a = R;
            chart.block1b = R;
            chart.block2a = R;
            chart.block2b = R;
            chart.arrow1 = R;
            chart.arrow2 = R;

            // The options box is anchored at x 380, y 120 + 200 = 320, and each row is placed
            // relative to the row above, so moving box.v moves the whole panel.
            box.v.X = conveyor.v1.X;
            box.v.Y = puzzle_y + (tilesize_x * 5);
            box_newgame.v.X = box.v.X + 20;
            box_newgame.v.Y = box.v.Y + 10;
            box_sound.v.X = box.v.X + 10;
            box_sound.v.Y = box_newgame.v.Y + 25;
            box_sound_onoff.v.X = box_sound.v.X + 78;
            box_sound_onoff.v.Y = box_sound.v.Y + 5;
            box_music.v.X = box.v.X + 18;
            box_music.v.Y = box_sound.v.Y + 30;
            box_music_onoff.v.X = box_music.v.X + 65;
            box_music_onoff.v.Y = box_music.v.Y + 5;
            box_difficulty.v.X = box.v.X + 10;
            box_difficulty.v.Y = box_music.v.Y + 28;
            box_numbers.v.X = box_difficulty.v.X + 95;
            box_numbers.v.Y = box_difficulty.v.Y + 2;
            box_height.v.X = box.v.X + 35;
            box_height.v.Y = box_numbers.v.Y + 22;
            box_numbers2.v.X = box_height.v.X + 80;
            box_numbers2.v.Y = box_height.v.Y + 3;
            box_timer.v.X = box.v.X + 10;
            box_timer.v.Y = box_height.v.Y + 25;
            box_timer_onoff.v.X = box_timer.v.X + 85;
            box_timer_onoff.v.Y = box_timer.v.Y + 5;
            box_menu.v.X = box.v.X + 40;
            box_menu.v.Y = box_timer.v.Y + 30;

            // rnd.Next(1, 7) yields 1..6, and the loop rejects last round's value. On the first
            // round background is still 0, so the first roll is always kept.
            int new_bg = 0;
            new_bg = rnd.Next(1, 7); //Gets random number 1-6
            while (new_bg == background)
            {
                new_bg = rnd.Next(1, 7);
            }
            background = new_bg;

            // Requests the gong for the new round and clears any sounds left pending from the last
            // one.
            sound_new = true;
            sound_hit = false;
            sound_destroy = false;
            sound_win = false;
            sound_lose = false;
            sound_exit = false;

            // Both overlays restart their bounce, ready for the round's end.
            youwin_bounce.bouncepop_init();
            youlose_bounce.bouncepop_init();
            // The round is live: keys steer the claw, the timer runs and Check_Win judges the
            // board.
            Game_Active = true;
            GameState = GAME;
            game_won = false;
            game_lost = false;
            game_check_lost = false;

            // The clock gives 10 seconds per goal block; with 18 goal blocks the round starts with
            // 180.
            timer.time = 0;
            timer.v.X = screen_width / 2 - (timer_0_sprite.Width * 3 / 2);
            timer.v.Y = 0;
            timer.last = current_time.Seconds;

            for (int i2 = 0; i2 < max_blocks; i2++)
            {
                if (block[i2].goal_block == 1)
                {
                    timer.time += 10;
                }
            }

            // The value read from current_time above is replaced by the live game time, so the
            // first tick counts from the moment the board was built.
            timer.last = game_time.TotalGameTime.Seconds;
            block_counter.v.X = 0;
            block_counter.v.Y = 0;
            // Set here too, so the in-game button path also marks the intro as done.
            passed_intro = true;

            // If music is on but the old track has already finished, a new one is requested.
            if (option_music)
            {
                if (cue_bg != null)
                {
                    if (cue_bg.IsPlaying == false)
                    {
                        newsong = true;
                    }
                }
            }

            // Marks the player as having played; the next write_config saves it so the
            // instructions are skipped next time.
            played_game = true;
            // The fader restarts as a fade-in, so a board built by the in-game button also appears
            // from black.
            fader.reset();
            fadein();
        }

        /// <summary>
        /// Counts goal blocks afresh each update rather than decrementing. Destruction sets
        /// goal_block to 0 or -1, and newblock sets 0 when a slot is reused, so every path that
        /// ends a goal block is reflected without extra bookkeeping.
        /// </summary>
        private void Block_Counter()
        {
            goal_blocks = 0;
            for (int i = 0; i < max_blocks; i++)
            {
                if (block[i].goal_block == 1)
                {
                    goal_blocks++;
                }
            }
        }

        /// <summary>
        /// Moves the claw one column per key step, sends it to the conveyor after a drop and back
        /// with the next block, lowers it onto row 0, and carries the held block with it. gx
        /// changes as soon as a move begins, while v.X slides toward the new column over the
        /// following updates.
        /// </summary>
        private void Grabber_Control()
        {
            // A step starts only when the claw is idle and serving the board. The wall test reads
            // row gy + 2, where columns 0 and 7 are 'W', so gx stays within 1..6. Because wantmove
            // stays set while the key is held, a new step begins on the update after the last one
            // ends.
            if (grabber.dir == NONE && grabber.wantmove == LEFT && grid[grabber.gy + 2, grabber.gx - 1] != 'W' && grabber.status == 1)
            {
                grabber.gx--;
                grabber.dir = LEFT;
            }

            if (grabber.dir == NONE && grabber.wantmove == RIGHT && grid[grabber.gy + 2, grabber.gx + 1] != 'W' && grabber.status == 1)
            {
                grabber.gx++;
                grabber.dir = RIGHT;
            }

            // After a drop, status is 0 and the claw holds nothing, so it is sent right. Once it
            // passes next1's block x it takes that block, the queue shifts down one slot and a new
            // block is made in the next3 slot at the screen edge; the claw then heads left.
            if (next1.block >= 0)
            {
                if (grabber.status == 0 && grabber.block == -1 && grabber.dir != RIGHT)
                {
                    grabber.dir = RIGHT;
                }
                if (grabber.status == 0 && grabber.dir == RIGHT && grabber.v.X >= block[next1.block].v.X)
                {
                    grabber.dir = LEFT;
                    grabber.block = next1.block;
                    next1.block = next2.block;
                    next2.block = next3.block;
                    next3.block = newblock(Z);
                    if (next3.block >= 0)
                    {
                        block[next3.block].v.X = next3.v.X;
                        block[next3.block].v.Y = next3.v.Y;
                    }
                }
            }

            // 8 px per update moves one 40 px column in 5 updates; a claw fetching from the
            // conveyor moves at twice that speed.
            if (grabber.dir == LEFT && grabber.status == 1)
            {
                grabber.v.X -= grabber.movespeed;
            }

            if (grabber.dir == RIGHT && grabber.status == 1)
            {
                grabber.v.X += grabber.movespeed;
            }


            if (grabber.dir == LEFT && grabber.status == 0)
            {
                grabber.v.X -= grabber.movespeed * 2;
            }
            if (grabber.dir == RIGHT && grabber.status == 0)
            {
                grabber.v.X += grabber.movespeed * 2;
            }

            // Arrival is tested against the column's x minus 6, the claw's offset from the blocks
            // below it. A claw with no block stops only when the queue is also empty, so a claw on
            // its way to fetch does not halt at a column. Arriving also returns a fetching claw to
            // status 1.
            if (grabber.dir == LEFT && grabber.block > -1 && grabber.v.X <= puzzle_x + (grabber.gx * tilesize_x) - 6)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            else if (grabber.dir == LEFT && grabber.block == -1 && next1.block == -1 && grabber.v.X <= puzzle_x + (grabber.gx * tilesize_x) - 6)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }

            // The same arrival rule for rightward moves; a rightward fetch never meets it, since
            // the claw holds nothing while next1 is still queued.
            if (grabber.dir == RIGHT && grabber.block > -1 && grabber.v.X >= puzzle_x + (grabber.gx * tilesize_x) - 6)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }
            else if (grabber.dir == RIGHT && grabber.block == -1 && next1.block == -1 && grabber.v.X >= puzzle_x + (grabber.gx * tilesize_x) - 6)
            {
                grabber.dir = NONE;
                if (grabber.status == 0)
                {
                    grabber.status = 1;
                }
            }

            // Lowers the claw 2 px per update until it sits 64 px above its row.
            if (grabber.v.Y < puzzle_y + (grabber.gy * tilesize_y) - 64)
            {
                grabber.v.Y += 2;
            }

            // The held block rides 6 px right of and 62 px below the claw's position, so it lines
            // up with the column's cell x when the claw has stopped.
            if (grabber.block > -1)
            {
                block[grabber.block].v.X = grabber.v.X + 6;
                block[grabber.block].v.Y = grabber.v.Y + 62;
            }
        }

        /// <summary>
        /// Copies the recolor rules of Color_Change for the held block's kind into the chart. Row
        /// one shows block1a turning into block1b and row two block2a turning into block2b, each
        /// with an arrow whose kind picks its sprite. For a held M, K or Q, only block0 changes and
        /// Draw skips both rows. With no block held, the chart keeps its last values.
        /// </summary>
        private void Chart_Control()
        {
            if (grabber.block > -1)
            {
                chart.block0 = block[grabber.block].color;
                // For R: Y becomes O and B becomes P, matching the R branch of Color_Change.
                if (block[grabber.block].color == R)
                {
                    chart.block1a = Y;
                    chart.block1b = O;
                    chart.arrow1 = O;
                    chart.block2a = B;
                    chart.block2b = P;
                    chart.arrow2 = B;
                }
                else if (block[grabber.block].color == O)
                {
                    chart.block1a = G;
                    chart.block1b = Y;
                    chart.arrow1 = Y;
                    chart.block2a = P;
                    chart.block2b = R;
                    chart.arrow2 = P;
                }
                else if (block[grabber.block].color == Y)
                {
                    chart.block1a = R;
                    chart.block1b = O;
                    chart.arrow1 = R;
                    chart.block2a = B;
                    chart.block2b = G;
                    chart.arrow2 = G;
                }
                else if (block[grabber.block].color == G)
                {
                    chart.block1a = O;
                    chart.block1b = Y;
                    chart.arrow1 = O;
                    chart.block2a = P;
                    chart.block2b = B;
                    chart.arrow2 = B;
                }
                else if (block[grabber.block].color == B)
                {
                    chart.block1a = R;
                    chart.block1b = P;
                    chart.arrow1 = P;
                    chart.block2a = Y;
                    chart.block2b = G;
                    chart.arrow2 = Y;
                }
                else if (block[grabber.block].color == P)
                {
                    chart.block1a = O;
                    chart.block1b = R;
                    chart.arrow1 = R;
                    chart.block2a = G;
                    chart.block2b = B;
                    chart.arrow2 = G;
                }
            }
        }

        /// <summary>
        /// Advances the shared lightning frame every lightning.delay (3) updates through frames
        /// 0..3. Draw uses it both for the menu strip and for the spark under a claw that holds a
        /// block.
        /// </summary>
        private void Lightning_Control()
        {
            lightning.count++;
            if (lightning.count >= lightning.delay)
            {
                lightning.count = 0;
                lightning.frame++;
                if (lightning.frame >= 4)
                {
                    lightning.frame = 0;
                }
            }
        }

        /// <summary>
        /// Counts updates and advances frame_frame each time frame_count reaches frame_delay,
        /// wrapping at 32. With the delay at 1.1 and an int counter, frame_frame advances on every
        /// second call.
        /// </summary>
        private void Frame_Glow()
        {
            frame_count++;
            if (frame_count >= frame_delay)
            {
                frame_count = 0;
                frame_frame++;
                if (frame_frame >= 32)
                {
                    frame_frame = 0;
                }
            }
        }

        /// <summary>
        /// Moves pulse_fade by pulse_speed each update between 0 and 255, clamping at each end and
        /// reversing. With a speed of 8, it climbs 0, 8, ... 248, then 256 clamps to 255 on the
        /// 32nd step, and the fall back takes 32 more.
        /// </summary>
        private void Goal_Frame_Pulse()
        {

            if (pulse_increasing == true)
            {
                pulse_fade += pulse_speed;
                if (pulse_fade >= 255)
                {
                    pulse_fade = 255;
                    pulse_increasing = false;
                }
            }
            else
            {
                pulse_fade -= pulse_speed;
                if (pulse_fade <= 0)
                {
                    pulse_fade = 0;
                    pulse_increasing = true;
                }
            }
        }

        /// <summary>
        /// Slides each queued block left 2 px per update until it reaches its slot's x. After the
        /// claw takes a block, the one from next2 (474) moves to next1 (388), 86 px in 43 updates,
        /// while the one from next3 (560) moves to 474. The belt animation advances only on updates
        /// in which something moved.
        /// </summary>
        private void Conveyor_Control()
        {
            int do_frame = 0;

            if (next1.block >= 0 && block[next1.block].v.X > next1.v.X)
            {
                block[next1.block].v.X -= 2;
                do_frame = 1;
            }
            if (next2.block >= 0 && block[next2.block].v.X > next2.v.X)
            {
                block[next2.block].v.X -= 2;
                do_frame = 1;
            }
            if (next3.block >= 0 && block[next3.block].v.X > next3.v.X)
            {
                block[next3.block].v.X -= 2;
                do_frame = 1;
            }

            // Refills and compacts the queue when a slot was left empty because newblock returned
            // -1 with the pool full. A block moves down one slot per update, starting from where
            // it is, so it then slides to the new slot.
            if (next3.block == -1)
            {
                next3.block = newblock(Z);
                if (next3.block >= 0)
                {
                    block[next3.block].v.X = next3.v.X;
                    block[next3.block].v.Y = next3.v.Y;
                }
            }
            if ((next3.block >= 0) && (next2.block == -1))
            {
                next2.block = next3.block;
                next3.block = -1;
            }
            if ((next2.block >= 0) && (next1.block == -1))
            {
                next1.block = next2.block;
                next2.block = -1;
            }

            if (do_frame == 1)
            {
                conveyor.frame++;
            }

            // The belt frame cycles through 0..3.
            if (conveyor.frame > 3)
            {
                conveyor.frame = 0;
            }
        }

        /// <summary>
        /// Moves blocks down one row at a time. A resting block with an empty cell below reserves
        /// that cell and starts falling, then moves gravity pixels per update until it reaches the
        /// row's y. When it arrives it is written as resting, and the check below, in the same loop
        /// iteration, sends it on at once if the next cell is still empty.
        /// </summary>
        private void Falling_Blocks()
        {
            for (int i = 0; i < max_blocks; i++)
            {
                if (block[i].status == 1 && block[i].dir == DOWN)
                {
                    block[i].v.Y += gravity;
                    // Rows are 40 px apart and the block moves 4 px per update, so it reaches the
                    // row's y exactly, 10 updates after starting.
                    if (block[i].v.Y >= puzzle_y + (block[i].gy * tilesize_y))
                    {
                        block[i].dir = NONE;
                        // Landing writes the block into grid and num and clears is_checked, so
                        // Color_Change applies this block's rule once it rests.
                        grid[block[i].gy, block[i].gx] = color2char(block[i].color);
                        num[block[i].gy, block[i].gx] = i;
                        block[i].is_checked = false;
                        // The hit sound is requested only when the cell below is occupied, i.e.
                        // when the block stops for good rather than passing through a row.
                        if (grid[block[i].gy + 1, block[i].gx] != '.')
                        {
                            sound_hit = true;
                        }
                    }
                }


                // The claw's and queue's blocks have status 1 but are not on the board, and their
                // gx and gy are not their positions, so they are excluded here.
                if (block[i].status == 1 && block[i].dir == NONE && grid[block[i].gy + 1, block[i].gx] == '.' && i != grabber.block && i != next1.block && i != next2.block && i != next3.block)
                {
                    block[i].dir = DOWN;
                    // The old cell is freed and the target cell gets the block's letter at once,
                    // so no other block falls into it. num stays -1 there until landing, keeping
                    // the moving block out of matches.
                    grid[block[i].gy, block[i].gx] = '.';
                    num[block[i].gy, block[i].gx] = -1;
                    block[i].gy++;
                    grid[block[i].gy, block[i].gx] = color2char(block[i].color);
                }
            }
        }

        /// <summary>
        /// Applies each placed block's rule once. Each resting block whose is_checked is false,
        /// after landing or after a drop, recolors its lower, left and right neighbours but never
        /// the one above. On the ring R, O, Y, G, B, P (wrapping), a neighbour exactly two steps
        /// away moves one step toward the acting block; M, K and Q have no rule and only get marked
        /// as checked.
        /// </summary>
        private void Color_Change()
        {
            for (int i = 0; i < max_blocks; i++)
            {
                int gy = block[i].gy;
                int gx = block[i].gx;

                if (block[i].status == 1 && block[i].is_checked == false && block[i].dir == NONE)
                {
                    // Marking first makes the rule fire once per landing. changecolor does not
                    // clear is_checked, so a recolored neighbour does not set off its own rule and
                    // changes never cascade.
                    block[i].is_checked = true;

                    if (block[i].color == R)
                    {
                        // The tests on one cell run in sequence; once a cell has been changed it
                        // no longer matches the other kind's test, so each neighbour changes at
                        // most once.
                        if (grid[gy + 1, gx] == 'B')
                        {
                            changecolor(gy + 1, gx, P);
                        }
                        if (grid[gy + 1, gx] == 'Y')
                        {
                            changecolor(gy + 1, gx, O);
                        }
                        if (grid[gy, gx - 1] == 'B')
                        {
                            changecolor(gy, gx - 1, P);
                        }
                        if (grid[gy, gx - 1] == 'Y')
                        {
                            changecolor(gy, gx - 1, O);
                        }
                        if (grid[gy, gx + 1] == 'B')
                        {
                            changecolor(gy, gx + 1, P);
                        }
                        if (grid[gy, gx + 1] == 'Y')
                        {
                            changecolor(gy, gx + 1, O);
                        }
                    }

                    else if (block[i].color == O)
                    {
                        // O (1): P (5) wraps one step up to R (0), and G (3) steps down to Y (2).
                        if (grid[gy + 1, gx] == 'P')
                        {
                            changecolor(gy + 1, gx, R);
                        }
                        if (grid[gy + 1, gx] == 'G')
                        {
                            changecolor(gy + 1, gx, Y);
                        }
                        if (grid[gy, gx - 1] == 'P')
                        {
                            changecolor(gy, gx - 1, R);
                        }
                        if (grid[gy, gx - 1] == 'G')
                        {
                            changecolor(gy, gx - 1, Y);
                        }
                        if (grid[gy, gx + 1] == 'P')
                        {
                            changecolor(gy, gx + 1, R);
                        }
                        if (grid[gy, gx + 1] == 'G')
                        {
                            changecolor(gy, gx + 1, Y);
                        }
                    }

                    else if (block[i].color == Y)
                    {
                        // Y (2): R (0) steps up to O, and B (4) steps down to G.
                        if (grid[gy + 1, gx] == 'R')
                        {
                            changecolor(gy + 1, gx, O);
                        }
                        if (grid[gy + 1, gx] == 'B')
                        {
                            changecolor(gy + 1, gx, G);
                        }
                        if (grid[gy, gx - 1] == 'R')
                        {
                            changecolor(gy, gx - 1, O);
                        }
                        if (grid[gy, gx - 1] == 'B')
                        {
                            changecolor(gy, gx - 1, G);
                        }
                        if (grid[gy, gx + 1] == 'R')
                        {
                            changecolor(gy, gx + 1, O);
                        }
                        if (grid[gy, gx + 1] == 'B')
                        {
                            changecolor(gy, gx + 1, G);
                        }
                    }

                    else if (block[i].color == G)
                    {
                        // G (3): O (1) steps up to Y, and P (5) steps down to B.
                        if (grid[gy + 1, gx] == 'O')
                        {
                            changecolor(gy + 1, gx, Y);
                        }
                        if (grid[gy + 1, gx] == 'P')
                        {
                            changecolor(gy + 1, gx, B);
                        }
                        if (grid[gy, gx - 1] == 'O')
                        {
                            changecolor(gy, gx - 1, Y);
                        }
                        if (grid[gy, gx - 1] == 'P')
                        {
                            changecolor(gy, gx - 1, B);
                        }
                        if (grid[gy, gx + 1] == 'O')
                        {
                            changecolor(gy, gx + 1, Y);
                        }
                        if (grid[gy, gx + 1] == 'P')
                        {
                            changecolor(gy, gx + 1, B);
                        }
                    }

                    else if (block[i].color == B)
                    {
                        // B (4): Y (2) steps up to G, and R (0) wraps down to P.
                        if (grid[gy + 1, gx] == 'Y')
                        {
                            changecolor(gy + 1, gx, G);
                        }
                        if (grid[gy + 1, gx] == 'R')
                        {
                            changecolor(gy + 1, gx, P);
                        }
                        if (grid[gy, gx - 1] == 'Y')
                        {
                            changecolor(gy, gx - 1, G);
                        }
                        if (grid[gy, gx - 1] == 'R')
                        {
                            changecolor(gy, gx - 1, P);
                        }
                        if (grid[gy, gx + 1] == 'Y')
                        {
                            changecolor(gy, gx + 1, G);
                        }
                        if (grid[gy, gx + 1] == 'R')
                        {
                            changecolor(gy, gx + 1, P);
                        }
                    }

                    else if (block[i].color == P)
                    {
                        // P (5): G (3) steps up to B, and O (1) wraps up to R.
                        if(grid[gy + 1, gx] == 'G')
                        {
                            changecolor(gy + 1, gx, B);
                        }
                        if (grid[gy + 1, gx] == 'O')
                        {
                            changecolor(gy + 1, gx, R);
                        }
                        if (grid[gy, gx - 1] == 'G')
                        {
                            changecolor(gy, gx - 1, B);
                        }
                        if (grid[gy, gx - 1] == 'O')
                        {
                            changecolor(gy, gx - 1, R);
                        }
                        if (grid[gy, gx + 1] == 'G')
                        {
                            changecolor(gy, gx + 1, B);
                        }
                        if (grid[gy, gx + 1] == 'O')
                        {
                            changecolor(gy, gx + 1, R);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flags blocks for destruction; Block_Animations later removes them. It scans interior
        /// cells for horizontal and vertical triples of one ordinary kind and for idle K and Q
        /// blocks. A chain pass then spreads each match through connected blocks of the same kind.
        /// Only resting blocks (dir NONE) are flagged, so a block in mid-fall never joins a match.
        /// </summary>
        private void Destroy_Blocks()
        {
            for (int gy = 1; gy < (tiles_y - 1); gy++)
            {
                for (int gx = 1; gx < (tiles_x - 1); gx++)
                {
                    //Checks for horizontal matches
                    if (num[gy, gx] >= 0 
                        && num[gy, gx - 1] >= 0 
                        && num[gy, gx + 1] >= 0 
                        && iscolor(grid[gy, gx]) 
                        && grid[gy, gx - 1] == grid[gy, gx] 
                        && grid[gy, gx + 1] == grid[gy, gx] 
                        && block[num[gy, gx - 1]].dir == NONE  //Box next to a block is still falling. Prevents blocks from instantly flashing when dropped next to a match
                        && block[num[gy, gx]].dir == NONE 
                        && block[num[gy, gx + 1]].dir == NONE 
                        && block[num[gy, gx - 1]].change == NONE 
                        && block[num[gy, gx]].change == NONE 
                        && block[num[gy, gx + 1]].change == NONE)
                    {
                        // The triple gets -2 rather than -1 so the chain pass can spread from it.
                        // Because all three must have change NONE, blocks already flagged are not
                        // matched again, so a run of four is found once here and its fourth block
                        // joins through the chain.
                        block[num[gy, gx - 1]].change = -2;
                        block[num[gy, gx]].change = -2;
                        block[num[gy, gx + 1]].change = -2;
                        sound_destroy = true;
                        // The flash takes the kind of the middle block, which all three share.
                        color_flasher(block[num[gy, gx]]);
                    }

                    //Checks for vertical matches
                    if (num[gy, gx] >= 0
                        && num[gy - 1, gx] >= 0
                        && num[gy + 1, gx] >= 0
                        && iscolor(grid[gy, gx])
                        && grid[gy - 1, gx] == grid[gy, gx]
                        && grid[gy + 1, gx] == grid[gy, gx]
                        && block[num[gy - 1, gx]].dir == NONE   //Box next to a block is still falling. Prevents blocks from instantly flashing when dropped next to a match
                        && block[num[gy, gx]].dir == NONE
                        && block[num[gy + 1, gx]].dir == NONE
                        && block[num[gy - 1, gx]].change == NONE 
                        && block[num[gy, gx]].change == NONE 
                        && block[num[gy + 1, gx]].change == NONE)
                    {
                        // A block in both a horizontal and a vertical triple fails this test once
                        // the horizontal one has flagged it; the chain pass still spreads from it
                        // into the vertical arm.
                        block[num[gy - 1, gx]].change = -2;
                        block[num[gy, gx]].change = -2;
                        block[num[gy + 1, gx]].change = -2;
                        sound_destroy = true;
                        color_flasher(block[num[gy, gx]]);
                    }

                    //Black blocks and other
                    if (num[gy, gx] >= 0)
                    {
                        // An idle, resting K flags itself and every orthogonal neighbour that is
                        // resting and not in a recolor animation (change 0 or already -1),
                        // whatever its kind. These neighbours get -1, not -2, so an explosion does
                        // not spread by kind, and a neighbouring K caught in the blast does not
                        // explode in turn.
                        if (grid[gy, gx] == 'K' && block[num[gy, gx]].dir == NONE && block[num[gy, gx]].change == NONE)
                        {
                            block[num[gy, gx]].change = -1;
                            // Smoke starts at the centre of the K block, at its position plus half
                            // a tile on each axis.
                            particle_smoke((Convert.ToInt16(block[num[gy, gx]].v.X + (tilesize_x / 2))), (Convert.ToInt16(block[num[gy, gx]].v.Y + (tilesize_y / 2))));
                            // The scan covers rows 1..8 and columns 1..6, so gy ± 1 and gx ± 1
                            // stay inside the arrays; walls and empty cells have num -1, so edge
                            // cells need no extra test.
                            if (num[gy, gx - 1] > -1)
                            {
                                if (block[num[gy, gx - 1]].dir == NONE && block[num[gy, gx - 1]].change <= NONE)
                                {
                                    block[num[gy, gx - 1]].change = -1;
                                }
                            }

                            if (num[gy, gx + 1] >= 0)
                            {
                                if (block[num[gy, gx + 1]].dir == NONE && block[num[gy, gx + 1]].change <= NONE)
                                {
                                    block[num[gy, gx + 1]].change = -1;
                                }
                            }

                            if (num[gy + 1, gx] >= 0)
                            {
                                if (block[num[gy + 1, gx]].dir == NONE && block[num[gy + 1, gx]].change <= NONE)
                                {
                                    block[num[gy + 1, gx]].change = -1;
                                }
                            }

                            if (num[gy - 1, gx] >= 0)
                            {
                                if (block[num[gy - 1, gx]].dir == NONE && block[num[gy - 1, gx]].change <= NONE)
                                {
                                    block[num[gy - 1, gx]].change = -1;
                                }
                            }
                            sound_destroy = true;
                        }

                        //The Quack block
                        if (grid[gy, gx] == 'Q' && block[num[gy, gx]].dir == NONE && block[num[gy, gx]].change == NONE)
                        {
                            // A Q rerolls itself and its left, right and lower neighbours to any
                            // kind from R to M, since rnd.Next(R, K) gives 0..6. Its own letter
                            // stops being 'Q', so this fires once. isblock skips walls and empty
                            // cells, and changecolor leaves cells with num -1, such as a falling
                            // block's reserved cell, untouched.
                            block[num[gy, gx]].color = changecolor(gy, gx, rnd.Next(R, K));
                            if (isblock(grid[gy, gx - 1]))
                            {
                                changecolor(gy, gx - 1, rnd.Next(R, K));
                            }
                            if (isblock(grid[gy, gx + 1]))
                            {
                                changecolor(gy, gx + 1, rnd.Next(R, K));
                            }
                            if (isblock(grid[gy + 1, gx]))
                            {
                                changecolor(gy + 1, gx, rnd.Next(R, K));
                            }
                            //Bouncy bubbles
                            particle_effect[free_particle()].create(color2sprite(block[num[gy, gx]].color), 150, (Convert.ToInt16(block[num[gy, gx]].v.X + (tilesize_x / 2))), (Convert.ToInt16(block[num[gy, gx]].v.Y + (tilesize_y / 2))), screen_width, screen_height, 0, 360, 4, 3, -0.01, 255, -1, 0);
                            particle_effect[free_particle()].create(particle_white, 75, (Convert.ToInt16(block[num[gy, gx]].v.X + (tilesize_x / 2))), (Convert.ToInt16(block[num[gy, gx]].v.Y + (tilesize_y / 2))), screen_width, screen_height, 0, 360, 3, 3, -0.01, 255, -1, 0);
                        }

                        
                    }
                }
            }

            //Break block chains
            int want_retry;
            // Resets the per-frame marks so every block can be converted once in this chain pass.
            for (int i = 0; i < max_blocks; i++)
            {
                block[i].destroy_checked = false;
            }
            // Each pass turns every -2 into -1 and marks same-kind, resting neighbours whose
            // change is 0 or -1 and not yet converted as -2. destroy_checked lets each block
            // convert once, so the loop ends. Example with R R R R in a row: the triple flags the
            // first three; converting the third flags the fourth, which the same left-to-right
            // scan then converts; a second pass finds no -2 and stops.
            want_retry = 1;
            while(want_retry == 1)
            {
                want_retry = 0;
                for (int iy = 1; iy < (tiles_y - 1); iy++)
                {
                    for (int ix = 1; ix < (tiles_x - 1); ix++)
                    {
                        if (num[iy, ix] >= 0 && block[num[iy, ix]].change == -2)
                        {
                            want_retry = 1;
                            block[num[iy, ix]].change = -1;
                            block[num[iy, ix]].destroy_checked = true;
                            // A neighbour that is already -2 is skipped, since it will be
                            // converted on its own; a neighbour in a recolor animation (change 1
                            // or 2) is not joined.
                            if (num[iy, ix - 1] >= 0 && block[num[iy, ix - 1]].color == block[num[iy, ix]].color && block[num[iy, ix - 1]].change <= NONE && block[num[iy, ix - 1]].change >= -1 && block[num[iy, ix - 1]].dir == NONE && block[num[iy, ix - 1]].destroy_checked == false)
                            {
                                block[num[iy, ix - 1]].change = -2;
                            }
                            if (num[iy, ix + 1] >= 0 && block[num[iy, ix + 1]].color == block[num[iy, ix]].color && block[num[iy, ix + 1]].change <= NONE && block[num[iy, ix + 1]].change >= -1 && block[num[iy, ix + 1]].dir == NONE && block[num[iy, ix + 1]].destroy_checked == false)
                            {
                                block[num[iy, ix + 1]].change = -2;
                            }
                            if (num[iy - 1, ix] >= 0 && block[num[iy - 1, ix]].color == block[num[iy, ix]].color && block[num[iy - 1, ix]].change <= NONE && block[num[iy - 1, ix]].change >= -1 && block[num[iy - 1, ix]].dir == NONE && block[num[iy - 1, ix]].destroy_checked == false)
                            {
                                block[num[iy - 1, ix]].change = -2;
                            }
                            if (num[iy + 1, ix] >= 0 && block[num[iy + 1, ix]].color == block[num[iy, ix]].color && block[num[iy + 1, ix]].change <= NONE && block[num[iy + 1, ix]].change >= -1 && block[num[iy + 1, ix]].dir == NONE && block[num[iy + 1, ix]].destroy_checked == false)
                            {
                                block[num[iy + 1, ix]].change = -2;
                            }
                        }
                    }
                }
            }
            
            
        }

        //This is a procedure that gets called when blocks are destroyed.
        private void color_flasher(Block b)
        {
            // Restarts the shared flash at 128 toward 0, with 10 as the third argument, and picks
            // the solid texture of the matched kind; Draw draws it over the backdrop while
            // color_flash.activated. Only matches call this, so b is always one of the six
            // ordinary kinds.
            color_flash.reset();
            color_flash.init(128, 0, 10);

            if (b.color == R) color_flash_sprite = solid_red;
            if (b.color == O) color_flash_sprite = solid_orange;
            if (b.color == Y) color_flash_sprite = solid_yellow;
            if (b.color == G) color_flash_sprite = solid_green;
            if (b.color == B) color_flash_sprite = solid_blue;
            if (b.color == P) color_flash_sprite = solid_purple;
        }

        /// <summary>
        /// Advances each live block's animation by one step per update. Idle blocks blink, Q blocks
        /// cycle a rainbow, change 1 and 2 play the recolor animations, and change -1 plays a
        /// destruction sequence that ends by freeing the slot and clearing its cell.
        /// </summary>
        private void Block_Animations()
        {
            for (int i = 0; i < max_blocks; i++)
            {
                if (block[i].status == 1)
                {
                    if (block[i].change != NONE)
                    {
                        // newblock sets delay to 1, so after this increment count already reaches
                        // delay and each animation moves on every update.
                        block[i].count++;
                    }
                    if (block[i].change == NONE)
                    {
                        if (block[i].color < M)
                        {
                            // Ordinary kinds blink: a 1 in 150 chance per update to show frame 1,
                            // and a 1 in 15 chance per update to return, so a blink lasts about 15
                            // updates on average.
                            if (block[i].frame == 0 && rnd.Next(0, 150) == 0)
                            {
                                block[i].frame = 1;
                            }
                            else if (block[i].frame != 0 && rnd.Next(0, 15) == 0)
                            {
                                block[i].frame = 0;
                            }
                        }
                        else if (block[i].color == M)
                        {
                            block[i].frame = 0;
                        }
                        else if (block[i].color == Q)
                        {
                            // Q shows a random face from 0..5 with a 1 in 10 chance per update.
                            // Its rainbow layer moves on every glowdelay (3) updates through 24
                            // frames, a 72-update cycle.
                            if(rnd.Next(10) == 0)
                            {
                                block[i].frame = rnd.Next(0, 6);
                            }
                            
                            block[i].glowcount++;
                            if (block[i].glowcount >= block[i].glowdelay)
                            {
                                block[i].glowcount = 0;
                                block[i].colorframe++;
                                if (block[i].colorframe > 23)
                                {
                                    block[i].colorframe = 0;
                                }
                            }
                        }
                    }

                    else if (block[i].change == 1 && block[i].count >= block[i].delay)
                    {
                        block[i].count = 0;
                        if ((block[i].frame == 0) || (block[i].frame == 1))
                        {
                            block[i].frame = 2;
                        }
                        else if ((block[i].frame >= 2) && (block[i].frame <= 4))
                        {
                            block[i].frame++;
                        }
                        else if ((block[i].frame == 5))
                        {
                            block[i].frame = 1;
                            block[i].change = NONE;
                        }
                    }

                    else if (block[i].change == 2 && block[i].count >= block[i].delay)
                    {
                        block[i].count = 0;
                        if ((block[i].frame == 0) || (block[i].frame == 1))
                        {
                            block[i].frame = 6;
                        }
                        else if ((block[i].frame >= 6) && (block[i].frame <= 8))
                        {
                            block[i].frame++;
                        }
                        else if ((block[i].frame == 9))
                        {
                            block[i].frame = 1;
                            block[i].change = NONE;
                        }
                    }


                    else if (block[i].change == -1 && block[i].count >= block[i].delay)
                    {
                        block[i].count = 0;
                        if (block[i].color < M)
                        {
                            if (block[i].frame < 10)
                            {
                                block[i].frame = 10;
                            }
                            else if (block[i].frame < 13)
                            {
                                block[i].frame++;
                            }
                            else if (block[i].frame >= 13)
                            {
                                block[i].status = 0;
                                block[i].change = NONE;
                                block[i].frame = 0;
                                block[i].dir = NONE;
                                block[i].goal_block = 0;
                                grid[block[i].gy, block[i].gx] = '.';
                                num[block[i].gy, block[i].gx] = -1;
                            }

                        }
                        else if (block[i].color == M)   //Magic block
                        {
                            // M uses frames 0..3 before being freed.
                            if (block[i].frame < 3)
                            {
                                block[i].frame++;
                            }
                            else if (block[i].frame == 3)
                            {
                                block[i].status = 0;
                                block[i].change = NONE;
                                block[i].frame = 0;
                                block[i].dir = NONE;
                                // A destroyed M, K or Q block sets goal_block to -1 rather than 0.
                                // Both values fail the "== 1" checks in Block_Counter, Check_Win
                                // and Draw.
                                block[i].goal_block = -1;
                                grid[block[i].gy, block[i].gx] = '.';
                                num[block[i].gy, block[i].gx] = -1;
                            }
                        }

                        else if (block[i].color == K || block[i].color == Q)   //Kaboom block, or a quack block it blew up
                        {
                            // K and Q jump to frame 5, step through 6..8 and are freed on the next
                            // step.
                            if (block[i].frame < 5)
                            {
                                block[i].frame = 5;
                            }
                            else if (block[i].frame < 8)
                            {
                                block[i].frame++;
                            }
                            else if (block[i].frame == 8)
                            {
                                block[i].status = 0;
                                block[i].change = NONE;
                                block[i].frame = 0;
                                block[i].dir = NONE;
                                block[i].goal_block = -1;
                                grid[block[i].gy, block[i].gx] = '.';
                                num[block[i].gy, block[i].gx] = -1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The menu's large block blinks: a 1 in 40 chance per update to show frame 1, and a 1 in
        /// 30 chance to return to frame 0.
        /// </summary>
        private void big_block_animation()
        {
            if (big_purple.frame == 0 && rnd.Next(0, 40) == 0)
            {
                big_purple.frame = 1;
            }
            else if (big_purple.frame != 0 && rnd.Next(0, 30) == 0)
            {
                big_purple.frame = 0;
            }
        }

        /// <summary>
        /// Charges elapsed whole seconds using only the seconds component (0..59) of the total game
        /// time. When that component wraps, last is shifted back 60 so the difference stays
        /// positive. Example: last 58, now 1 gives last -2, and time drops by 3.
        /// </summary>
        private void Timer_Control(GameTime game_time)
        {
            current_time = game_time.TotalGameTime;
            if (timer.last != current_time.Seconds)
            {
                if (timer.last > current_time.Seconds)
                {
                    timer.last -= 60;
                }
                timer.time -= (current_time.Seconds - timer.last);
                timer.last = current_time.Seconds;
            }
        }

        /// <summary>
        /// Decides the round's end. It is won when no live block still has goal_block 1. Otherwise
        /// it is lost when no empty cell remains from row 1 down and nothing is moving or
        /// animating, or when the timer is on and has reached 0. A loss must hold on two checks in
        /// a row.
        /// </summary>
        private void Check_Win()
        {
            if (Game_Active == true)
            {
                game_won = true;
                for (int i = 0; i < max_blocks; i++)
                {
                    // Freed blocks have status 0, and destruction also sets goal_block to 0 or -1,
                    // so only goal blocks still on the board keep the round going.
                    if (block[i].goal_block == 1 && block[i].status == 1)
                    {
                        game_won = false;
                    }
                }

                if (game_won == true)
                {
                    // Ending the round stops its music at once; the win overlay comes from
                    // game_won in Draw.
                    Game_Active = false;
                    sound_win = true;
                    if (cue_bg != null)
                    {
                        if (cue_bg.IsPlaying == true)
                        {
                            cue_bg.Stop(AudioStopOptions.Immediate);
                        }
                    }
                    return;
                }
                else
                {
                    game_lost = true;
                    // Row 0 is the claw's row and is not tested. Walls count as filled, so in
                    // practice the open cells of columns 1..6 in rows 1..8 decide it.
                    for (int gy = 1; gy < tiles_y; gy++)
                    {
                        for (int gx = 0; gx < tiles_x; gx++)
                        {
                            if (grid[gy, gx] == '.')
                            {
                                game_lost = false;
                            }
                        }
                    }
                    // Any falling or animating block, including one being destroyed, puts the loss
                    // off, since clearing or landing may still open a cell.
                    for (int i = 0; i < max_blocks; i++)
                    {
                        if (block[i].dir != NONE || block[i].change != NONE)
                        {
                            game_lost = false;
                        }
                    }

                    // An expired timer forces the loss even while blocks are still moving.
                    if (option_timer)
                    {
                        if (timer.time <= 0)
                        {
                            game_lost = true;
                        }
                    }

                    if (game_lost == true)
                    {
                        // The first detection only arms game_check_lost. The game ends if the
                        // condition still holds at the next check, which gives a last landing or
                        // match one chance to resolve.
                        if (game_check_lost == false)
                        {
                            game_check_lost = true;
                            game_lost = false;
                        }
                        else if (game_check_lost == true)
                        {
                            Game_Active = false;
                            sound_lose = true;
                            if (cue_bg != null)
                            {
                                if (cue_bg.IsPlaying == true)
                                {
                                    cue_bg.Stop(AudioStopOptions.Immediate);
                                }
                            }
                            return;
                        }

                    }
                    else
                    {
                        // The loss needs the condition on two checks in a row.
                        game_check_lost = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns each pending sound flag into a cue from the sound bank, choosing a random variant
        /// where there are several. Each flag is cleared even when sound is off, so switching sound
        /// on later does not replay old requests.
        /// </summary>
        private void Sound_Control()
        {
            int n;
            if (sound_blockhead == true)
            {
                sound_blockhead = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 5); //Gets random number 1-4
                    if (n == 1)
                    {
                        soundBank.PlayCue("blockhead1a");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("blockhead2a");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("blockhead3a");
                    }
                    else if (n == 4)
                    {
                        soundBank.PlayCue("blockhead4a");
                    }
                    else
                    {
                        soundBank.PlayCue("blockhead1a");
                    }
                }
            }

            // The gong requested by New_Game for each new round.
            if (sound_new == true)
            {
                sound_new = false;
                if (option_sound)
                {
                    soundBank.PlayCue("Gong");
                }
            }

            // Landing sounds from Falling_Blocks pick one of 21 variants.
            if (sound_hit == true)
            {
                sound_hit = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 22); //Gets random number 1-21
                    if (n == 1)
                    {
                        soundBank.PlayCue("pop1");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("pop2");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("pop3");
                    }
                    else if (n == 4)
                    {
                        soundBank.PlayCue("pop4");
                    }
                    else if (n == 5)
                    {
                        soundBank.PlayCue("pop5");
                    }
                    else if (n == 6)
                    {
                        soundBank.PlayCue("pop6");
                    }
                    else if (n == 7)
                    {
                        soundBank.PlayCue("pop7");
                    }
                    else if (n == 8)
                    {
                        soundBank.PlayCue("pop8");
                    }
                    else if (n == 9)
                    {
                        soundBank.PlayCue("pop9");
                    }
                    else if (n == 10)
                    {
                        soundBank.PlayCue("pop10");
                    }
                    else if (n == 11)
                    {
                        soundBank.PlayCue("pop11");
                    }
                    else if (n == 12)
                    {
                        soundBank.PlayCue("pop12");
                    }
                    else if (n == 13)
                    {
                        soundBank.PlayCue("pop13");
                    }
                    else if (n == 14)
                    {
                        soundBank.PlayCue("pop14");
                    }
                    else if (n == 15)
                    {
                        soundBank.PlayCue("pop15");
                    }
                    else if (n == 16)
                    {
                        soundBank.PlayCue("pop16");
                    }
                    else if (n == 17)
                    {
                        soundBank.PlayCue("pop17");
                    }
                    else if (n == 18)
                    {
                        soundBank.PlayCue("pop18");
                    }
                    else if (n == 19)
                    {
                        soundBank.PlayCue("pop19");
                    }
                    else if (n == 20)
                    {
                        soundBank.PlayCue("pop20");
                    }
                    else if (n == 21)
                    {
                        soundBank.PlayCue("pop21");
                    }
                    else
                    {
                        soundBank.PlayCue("pop1");
                    }
                }
            }

            // Match and explosion sounds from Destroy_Blocks pick one of 14 variants.
            if (sound_destroy == true)
            {
                sound_destroy = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 15); //Gets random number 1-14
                    if (n == 1)
                    {
                        soundBank.PlayCue("wah1");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("wah2");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("wah3");
                    }
                    else if (n == 4)
                    {
                        soundBank.PlayCue("wah4");
                    }
                    else if (n == 5)
                    {
                        soundBank.PlayCue("wah5");
                    }
                    else if (n == 6)
                    {
                        soundBank.PlayCue("wah6");
                    }
                    else if (n == 7)
                    {
                        soundBank.PlayCue("wah7");
                    }
                    else if (n == 8)
                    {
                        soundBank.PlayCue("wah8");
                    }
                    else if (n == 9)
                    {
                        soundBank.PlayCue("wah9");
                    }
                    else if (n == 10)
                    {
                        soundBank.PlayCue("wah10");
                    }
                    else if (n == 11)
                    {
                        soundBank.PlayCue("wah11");
                    }
                    else if (n == 12)
                    {
                        soundBank.PlayCue("wah12");
                    }
                    else if (n == 13)
                    {
                        soundBank.PlayCue("wah13");
                    }
                    else if (n == 14)
                    {
                        soundBank.PlayCue("wah14");
                    }
                    else
                    {
                        soundBank.PlayCue("wah1");
                    }
                }
            }

            // Win and lose sounds from Check_Win pick one of 3 variants each.
            if (sound_win == true)
            {
                sound_win = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 4); //Gets random number 1-3
                    if (n == 1)
                    {
                        soundBank.PlayCue("youwin1b");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("youwin2a");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("youwin3a");
                    }
                    else
                    {
                        soundBank.PlayCue("youwin1b");
                    }
                }
            }

            if (sound_lose == true)
            {
                sound_lose = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 4); //Gets random number 1-3
                    if (n == 1)
                    {
                        soundBank.PlayCue("youlose2a");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("youlose3a");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("youlose5a");
                    }
                    else
                    {
                        soundBank.PlayCue("youlose2a");
                    }
                }
            }

            // Button click sounds from the input handlers pick one of 10 variants.
            if (sound_click == true)
            {
                sound_click = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 11); //Gets random number 1-10
                    if (n == 1)
                    {
                        soundBank.PlayCue("clok1");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("clok2");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("clok3");
                    }
                    else if (n == 4)
                    {
                        soundBank.PlayCue("clok4");
                    }
                    else if (n == 5)
                    {
                        soundBank.PlayCue("clok5");
                    }
                    else if (n == 6)
                    {
                        soundBank.PlayCue("clok6");
                    }
                    else if (n == 7)
                    {
                        soundBank.PlayCue("clok7");
                    }
                    else if (n == 8)
                    {
                        soundBank.PlayCue("clok8");
                    }
                    else if (n == 9)
                    {
                        soundBank.PlayCue("clok9");
                    }
                    else if (n == 10)
                    {
                        soundBank.PlayCue("clok10");
                    }
                    else
                    {
                        soundBank.PlayCue("clok1");
                    }
                }
            }

            // Thunder plays for the first intro lightning strike only, since Intro_Lightning sets
            // this flag once.
            if (sound_thunder == true)
            {
                sound_thunder = false;
                if (option_sound)
                {
                    soundBank.PlayCue("thunder1");
                }
            }

            // Firework pops requested by Draw during the win overlay pick one of 10 variants.
            if (sound_p == true)
            {
                sound_p = false;
                if (option_sound)
                {
                    n = rnd.Next(1, 11); //Gets random number 1-10
                    if (n == 1)
                    {
                        soundBank.PlayCue("p1");
                    }
                    else if (n == 2)
                    {
                        soundBank.PlayCue("p2");
                    }
                    else if (n == 3)
                    {
                        soundBank.PlayCue("p3");
                    }
                    else if (n == 4)
                    {
                        soundBank.PlayCue("p4");
                    }
                    else if (n == 5)
                    {
                        soundBank.PlayCue("p5");
                    }
                    else if (n == 6)
                    {
                        soundBank.PlayCue("p6");
                    }
                    else if (n == 7)
                    {
                        soundBank.PlayCue("p7");
                    }
                    else if (n == 8)
                    {
                        soundBank.PlayCue("p8");
                    }
                    else if (n == 9)
                    {
                        soundBank.PlayCue("p9");
                    }
                    else if (n == 10)
                    {
                        soundBank.PlayCue("p10");
                    }
                    else
                    {
                        soundBank.PlayCue("p1");
                    }
                }
            }
        }

        /// <summary>
        /// Claims the first free pool slot, gives it a kind and idle fields, and returns its index,
        /// or -1 when all 60 slots are live. Callers set the block's position and, where needed,
        /// its grid cell.
        /// </summary>
        private int newblock(int color)
        {
            int p = 0;
            // A linear scan from slot 0; if every slot is live, p reaches max_blocks and the
            // method returns -1, which every caller checks.
            while (block[p].status == 1)
            {
                p++;
                if (p >= max_blocks)
                {
                    break;
                }
            }
            if (p < max_blocks)
            {
                block[p].status = 1;
                if (color == Z)
                {
                    // The kind rolls run in sequence with a fresh roll each. About 3 in 100 become
                    // Q, since values 0, 1 and 2 pass. Of the rest, 11 - difficulty percent become
                    // K, then difficulty * 2 percent of what remains become M, and the rest get
                    // one of R..P. At difficulty 4 that is Q 3%, K about 6.8% and M about 7.2%.
                    if (rnd.Next(100) <= 2)
                    {
                        block[p].color = Q;
                    }
                    else if (rnd.Next(100) < (11 - (option_difficulty)))
                    {
                        block[p].color = K;
                    }
                    else if (rnd.Next(100) < (option_difficulty * 2))
                    {
                        block[p].color = M;
                    }
                    else
                    {
                        block[p].color = rnd.Next(R, M);
                    }
                }
                else
                {
                    block[p].color = color;
                }
                block[p].dir = NONE;
                block[p].frame = 0;
                block[p].colorframe = 0;
                // A new block starts as checked, so it recolors nothing until it is placed; the
                // drop or a landing clears the flag.
                block[p].is_checked = true;
                block[p].count = 0;
                // A delay of 1 makes Block_Animations advance this block's animations once per
                // update.
                block[p].delay = 1;
                block[p].change = NONE;
                block[p].glowcount = 0;
                block[p].glowdelay = 3;
                // Only New_Game turns starting blocks into goals; every other new block is not
                // one.
                block[p].goal_block = 0;

                return p;
            }
            return -1;
        }
        
        /// <summary>
        /// True for the nine block letters; walls, empty cells and any other char give false.
        /// Destroy_Blocks uses it so a Q never recolors a wall or an empty cell.
        /// </summary>
        private bool isblock(char ch)
        {
            if (ch == 'R')
            {
                return true;
            }
            if (ch == 'O')
            {
                return true;
            }
            if (ch == 'Y')
            {
                return true;
            }
            if (ch == 'G')
            {
                return true;
            }
            if (ch == 'B')
            {
                return true;
            }
            if (ch == 'P')
            {
                return true;
            }
            if (ch == 'M')
            {
                return true;
            }
            if (ch == 'K')
            {
                return true;
            }
            if (ch == 'Q')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes an int but compares it with char literals; grid chars convert to int implicitly.
        /// Only the six ordinary letters pass, so M, K, Q, walls and empty cells never form a
        /// triple.
        /// </summary>
        private bool iscolor(int color)
        {
            if (color == 'R')
            {
                return true;
            }
            if (color == 'O')
            {
                return true;
            }
            if (color == 'Y')
            {
                return true;
            }
            if (color == 'G')
            {
                return true;
            }
            if (color == 'B')
            {
                return true;
            }
            if (color == 'P')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the block resting at a cell to a new kind, updating its grid letter, and returns
        /// the kind passed in. A cell with num -1 is left as it is, but the kind is still returned,
        /// which lets the Q branch assign the result without a check.
        /// </summary>
        private int changecolor(int iy, int ix, int color)
        {
            int index = num[iy, ix];
            if (index >= 0)
            {
                // One step up the ring (+1, or -5 for P to R) sets recolor animation 1, and one
                // step down (-1, or +5 for R to P) sets animation 2. Example: B (4) to P (5) is
                // +1, so change 1; R (0) to P (5) is +5, so change 2. Jumps of other sizes, as Q's
                // rolls can make, set no animation.
                if (color == (block[index].color + 1) || color == (block[index].color - 5))
                {
                    block[index].change = 1;
                    block[index].frame = 2;
                }
                if (color == (block[index].color - 1) || color == (block[index].color + 5))
                {
                    block[index].change = 2;
                    block[index].frame = 6;
                }
                grid[iy, ix] = color2char(color);
                block[index].color = color;
                // Any frame above 1 is reset to 0, which includes the 2 or 6 just set, so
                // Block_Animations' first step puts the block on the animation's first frame. M is
                // always reset, since 0 is its only idle frame.
                if (block[index].frame > 1 || block[index].color == M)
                {
                    block[index].frame = 0;
                }
            }
            return color;
        }

        /// <summary>
        /// Maps a kind to its grid letter; any value outside 0..9 gives 'E', which no board test
        /// treats as a block.
        /// </summary>
        private char color2char(int color)
        {
            if (color == R)
            {
                return 'R';
            }
            if (color == O)
            {
                return 'O';
            }
            if (color == Y)
            {
                return 'Y';
            }
            if (color == G)
            {
                return 'G';
            }
            if (color == B)
            {
                return 'B';
            }
            if (color == P)
            {
                return 'P';
            }
            if (color == M)
            {
                return 'M';
            }
            if (color == K)
            {
                return 'K';
            }
            if (color == Q)
            {
                return 'Q';
            }
            if (color == Z)
            {
                return 'Z';
            }
            return 'E';
        }

        /// <summary>
        /// Reads the mouse again rather than using mouse_current, and includes both edges, so the
        /// area is one pixel wider and taller than the texture.
        /// </summary>
        private bool mouse_over(Vector2 v, Texture2D t)
        {
            MouseState ms = Mouse.GetState();
            if (ms.X >= v.X && ms.X <= (v.X + t.Width) && ms.Y >= v.Y && ms.Y <= (v.Y + t.Height))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes six lines in the order Initialize reads them: sound, music, difficulty, height,
        /// timer, played_game. Bools are written as True or False and ints as digits, both forms
        /// Initialize accepts. Creating the writer replaces any earlier file.
        /// </summary>
        private void write_config()
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter("blockhead.cfg");
            sw.WriteLine(option_sound);
            sw.WriteLine(option_music);
            sw.WriteLine(option_difficulty);
            sw.WriteLine(option_height);
            sw.WriteLine(option_timer);
            sw.WriteLine(played_game);
            sw.Close();
            
        }

        /// <summary>
        /// Maps a kind to its particle texture; Q, and any value outside R..K, gets white.
        /// </summary>
        private Texture2D color2sprite(int c)
        {
            if (c == R)
            {
                return particle_red;
            }
            else if (c == O)
            {
                return particle_orange;
            }
            else if (c == Y)
            {
                return particle_yellow;
            }
            else if (c == G)
            {
                return particle_green;
            }
            else if (c == B)
            {
                return particle_blue;
            }
            else if (c == P)
            {
                return particle_purple;
            }
            else if (c == M)
            {
                return particle_grey;
            }
            else if (c == K)
            {
                return particle_black;
            }
            else
            {
                return particle_white;
            }
        }

        /// <summary>
        /// fadeout starts the shared fader from 0 to 255 and fadein from 255 to 0, both with 24 as
        /// the third argument. Fade_Control draws solid black through it and acts when it stops
        /// running.
        /// </summary>
        private void fadeout()
        {
            fader.init(0, 255, 24);
        }

        private void fadein()
        {
            fader.init(255, 0, 24);
        }

        /// <summary>
        /// Handles menu hover and all left clicks. In MENU, each button's expander grows while the
        /// pointer is over it and shrinks after the pointer leaves. A click is acted on only on the
        /// update the button goes down, and what it does depends on GameState; most clicks start a
        /// fade and store the next screen in transition.
        /// </summary>
        private void Mouse_Input(GameTime game_time)
        {
            mouse_current = Mouse.GetState();

            if (GameState == MENU)
            {
                if (Game_Active == true)
                {
                    // The expander starts once when the pointer enters; on leaving, the grow is
                    // ended and a shrink begun, and Draw shows whichever is active.
                    if (mouse_over(menu_resume.v, menu_resume_sprite) && menu_resume_expander.expand_running == false)
                    {
                        menu_resume_expander.expand_begin(menu_resume_sprite);
                    }
                    else if (!mouse_over(menu_resume.v, menu_resume_sprite) && menu_resume_expander.expand_running == true)
                    {
                        menu_resume_expander.expand_end();
                        menu_resume_expander.deflate_begin(menu_resume_sprite);
                    }
                }

                if (mouse_over(menu_new.v, menu_new_sprite) && menu_new_expander.expand_running == false)
                {
                    menu_new_expander.expand_begin(menu_new_sprite);
                }
                else if (!mouse_over(menu_new.v, menu_new_sprite) && menu_new_expander.expand_running == true)
                {
                    menu_new_expander.expand_end();
                    menu_new_expander.deflate_begin(menu_new_sprite);
                }

                if (mouse_over(menu_instruct.v, menu_instruct_sprite) && menu_instruct_expander.expand_running == false)
                {
                    menu_instruct_expander.expand_begin(menu_instruct_sprite);
                }
                else if (!mouse_over(menu_instruct.v, menu_instruct_sprite) && menu_instruct_expander.expand_running == true)
                {
                    menu_instruct_expander.expand_end();
                    menu_instruct_expander.deflate_begin(menu_instruct_sprite);
                }

                if (mouse_over(menu_exit.v, menu_exit_sprite) && menu_exit_expander.expand_running == false)
                {
                    menu_exit_expander.expand_begin(menu_exit_sprite);
                }
                else if (!mouse_over(menu_exit.v, menu_exit_sprite) && menu_exit_expander.expand_running == true)
                {
                    menu_exit_expander.expand_end();
                    menu_exit_expander.deflate_begin(menu_exit_sprite);
                }

                if (mouse_over(menu_credits.v, menu_credits_sprite) && menu_credits_expander.expand_running == false)
                {                    
                    menu_credits_expander.expand_begin(menu_credits_sprite);
                }
                else if (!mouse_over(menu_credits.v, menu_credits_sprite) && menu_credits_expander.expand_running == true)
                {
                    menu_credits_expander.expand_end();
                    menu_credits_expander.deflate_begin(menu_credits_sprite);
                }
            }

            // mouse_left makes a held button count once; it is cleared at the end of this method
            // when the button is seen released.
            if (mouse_current.LeftButton == ButtonState.Pressed && mouse_left == false)
            {
                mouse_left = true;

                if (GameState == MENU)
                {
                    // Resume is only offered while a round is live. Clearing newgame and newsong
                    // makes Fade_Control resume the paused board and track instead of building a
                    // new round.
                    if (Game_Active == true && mouse_over(menu_resume.v, menu_resume_sprite) == true)
                    {
                        if (cue_bg != null)
                        {
                            if (cue_bg.IsPaused)
                            {
                                cue_bg.Resume();
                            }
                        }
                        fadeout();
                        if (Game_Active == true)
                        {
                            newgame = false;
                            newsong = false;
                        }
                        transition = GAME;
                        sound_click = true;
                    }

                    // A separate if from resume: move_menu has lowered the other buttons while a
                    // round is active, so they do not overlap the resume button.
                    if (mouse_over(menu_new.v, menu_new_sprite) == true)
                    {
                        fadeout();
                        // A player who has never played is routed through INSTRUCT1 and INSTRUCT2;
                        // clicked_new then makes INSTRUCT2 continue into the game.
                        if (played_game)
                        {
                            transition = GAME;
                        }
                        else
                        {
                            transition = INSTRUCT1;
                        }
                        newsong = true;
                        sound_click = true;
                        clicked_new = true;
                        // A resume cleared newgame, so it is set again for a fresh round.
                        newgame = true;
                    }
                    else if (mouse_over(menu_instruct.v, menu_instruct_sprite) == true)
                    {
                        fadeout();
                        transition = INSTRUCT1;
                        sound_click = true;
                    }
                    else if (mouse_over(menu_exit.v, menu_exit_sprite) == true)
                    {
                        // Pending options are applied and saved before Exit, so they persist even
                        // though no new round used them.
                        option_difficulty = option_difficulty_next;
                        option_timer = option_timer_next;
                        sound_click = true;
                        write_config();
                        Exit();
                    }
                    else if (mouse_over(menu_credits.v, menu_credits_sprite) == true)
                    {
                        fadeout();
                        transition = CREDITS;
                        sound_click = true;
                    }
                }

                else if (GameState == INSTRUCT1)
                {
                    // Any click on an instruction or credits screen advances; no button test is
                    // made.
                    fadeout();
                    transition = INSTRUCT2;
                    sound_click = true;
                }

                else if (GameState == INSTRUCT2)
                {
                    fadeout();
                    // Goes on to a game only on the first-time new-game path; instructions opened
                    // from the menu return to the menu.
                    if (!played_game && clicked_new)
                    {
                        transition = GAME;
                    }
                    else
                    {
                        transition = MENU;
                    }

                    sound_click = true;
                }
                else if (GameState == CREDITS)
                {
                    fadeout();
                    transition = MENU;
                    sound_click = true;
                }
                else if (GameState == GAME)
                {
                    // In GAME, the box buttons are handled without checking Game_Active, so they
                    // still work after a round has ended.
                    if (mouse_over(box_newgame.v, box_newgame_sprite) == true)
                    {
                        // Builds the new board at once, without first fading out.
                        New_Game(game_time);
                    }
                    else if (mouse_over(box_music.v, box_music_sprite) == true || mouse_over(box_music_onoff.v, box_off_sprite) == true)
                    {
                        // Music_Control pauses the track while music is off.
                        if (option_music == true)
                        {
                            option_music = false;
                        }
                        else if (option_music == false)
                        {
                            option_music = true;
                            // Music_Control leaves a paused track paused, so that the Up key's
                            // pause holds; switching the music back on resumes it here.
                            if (cue_bg != null)
                            {
                                cue_bg.Resume();
                            }
                        }
                        sound_click = true;
                    }
                    else if (mouse_over(box_sound.v, box_sound_sprite) == true || mouse_over(box_sound_onoff.v, box_off_sprite) == true)
                    {
                        if (option_sound == true)
                        {
                            option_sound = false;
                        }
                        else if (option_sound == false)
                        {
                            option_sound = true;
                        }
                        sound_click = true;
                    }
                    else if (mouse_over(box_difficulty.v, box_difficulty_sprite) == true || mouse_over(box_numbers.v, box_10_sprite))
                    {
                        option_difficulty_next++;
                        if (option_difficulty_next > 10)
                        {
                            option_difficulty_next = 1;
                        }
                        sound_click = true;
                    }
                    else if (mouse_over(box_height.v, box_height_sprite) == true || mouse_over(box_numbers2.v, box_10_sprite))
                    {
                        // Height cycles 1..7 and changes at once, but the board is built only in
                        // New_Game, so it shows from the next round.
                        option_height++;
                        if (option_height > 7)
                        {
                            option_height = 1;
                        }
                        sound_click = true;
                    }
                    else if (mouse_over(box_timer.v, box_timer_sprite) == true || mouse_over(box_timer_onoff.v, box_off_sprite) == true)
                    {
                        // The timer switch edits the pending value, which New_Game copies into
                        // option_timer.
                        if (option_timer_next == true)
                        {
                            option_timer_next = false;
                        }
                        else if (option_timer_next == false)
                        {
                            option_timer_next = true;
                        }
                        sound_click = true;
                    }
                    else if (mouse_over(box_menu.v, box_menu_sprite) == true)
                    {
                        // Saves the current options, picks a new title backdrop and lowers the
                        // menu buttons. Once Fade_Control switches to MENU, Music_Control pauses
                        // the round's track.
                        blockhead_bounce.bouncepop_init();
                        write_config();
                        fadeout();
                        transition = MENU;
                        title_screen_bg();
                        move_menu();
                        sound_click = true;
                    }
                }
            }

            if (mouse_current.LeftButton == ButtonState.Released)
            {
                mouse_left = false;
            }
        }

        /// <summary>
        /// Reads the keyboard once and acts on key-down edges, using the key_* latches: Esc
        /// switches between menu and game, Left and Right steer the claw, Space and Down drop the
        /// held block, and Up pauses or resumes the round's music.
        /// </summary>
        private void Keyboard_Input()
        {
            KeyboardState keyboard_current;
            keyboard_current = Keyboard.GetState();

            //Escape key
            if (keyboard_current.IsKeyDown(Keys.Escape) == true && key_esc == false)
            {
                // From the menu, Esc behaves like resume when a round is live. With no live round,
                // newgame keeps its value, and Fade_Control builds a new board only if it is true.
                key_esc = true;

                if (GameState == MENU)
                {
                    if (cue_bg != null)
                    {
                        if (cue_bg.IsPaused)
                        {
                            cue_bg.Resume();
                        }
                    }
                    fadeout();
                    if (Game_Active == true)
                    {
                        newgame = false;
                        newsong = false;
                    }
                    transition = GAME;
                }
                else if (GameState == GAME)
                {
                    // Leaving the game pauses its track so it can be resumed later, and move_menu
                    // makes room for the resume button.
                    if (cue_bg != null)
                    {
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Pause();
                        }
                    }
                    fadeout();
                    transition = MENU;
                    move_menu();
                }
            }
            else if (keyboard_current.IsKeyDown(Keys.Escape) == false && key_esc == true)
            {
                key_esc = false;
            }
            
            //Space key
            if (keyboard_current.IsKeyDown(Keys.Space) == true && key_space == false)
            {
                key_space = true;

                if (GameState == GAME && Game_Active == true)
                {
                    // A drop needs the claw at rest on a column (dir NONE), a held block and an
                    // empty cell in row 1 below it. The block is placed in row 0 of that column,
                    // and Falling_Blocks carries it down from there.
                    if (grabber.dir == NONE)
                    {
                        if (grabber.block > -1)
                        {
                            if (grid[grabber.gy + 1, grabber.gx] == '.')
                            {
                                block[grabber.block].gx = grabber.gx;
                                block[grabber.block].gy = grabber.gy;
                                block[grabber.block].v.X = puzzle_x + (block[grabber.block].gx * tilesize_x);
                                block[grabber.block].v.Y = puzzle_y + (block[grabber.block].gy * tilesize_y);
                                grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                                num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                                // Clearing is_checked lets Color_Change apply this block's rule
                                // when it comes to rest.
                                block[grabber.block].is_checked = false;                                
                                block[grabber.block].count = 0;
                                grabber.block = -1;
                                // With a block queued, status 0 sends the claw to fetch it. With
                                // an empty queue, the claw stays on the board without a block.
                                if (next1.block >= 0)
                                {
                                    grabber.status = 0;
                                }
                            }
                        }
                    }
                }
            }
            else if (keyboard_current.IsKeyDown(Keys.Space) == false && key_space == true)
            {
                key_space = false;
            }
            

            //Left key
            if (keyboard_current.IsKeyDown(Keys.Left) == true && key_left == false)
            {
                key_left = true;

                if (GameState == GAME && Game_Active == true)
                {
                    // The move itself happens in Grabber_Control, which starts one column step
                    // whenever the claw is idle and wantmove is set.
                    grabber.wantmove = LEFT;
                }
            }
            else if (keyboard_current.IsKeyDown(Keys.Left) == false && key_left == true)
            {
                key_left = false;
                // wantmove is cleared only if it still points this way, so releasing left while
                // right is held does not cancel the right move.
                if (grabber.wantmove == LEFT)
                {
                    grabber.wantmove = NONE;
                }
            }
            

            //Right key
            if (keyboard_current.IsKeyDown(Keys.Right) == true && key_right == false)
            {
                key_right = true;

                if (GameState == GAME && Game_Active == true)
                {
                    grabber.wantmove = RIGHT;
                }
            }
            else if (keyboard_current.IsKeyDown(Keys.Right) == false && key_right == true)
            {
                key_right = false;
                if (grabber.wantmove == RIGHT)
                {
                    grabber.wantmove = NONE;
                }
            }

            //Up key
            if (keyboard_current.IsKeyDown(Keys.Up) == true && key_up == false)
            {
                key_up = true;

                // Up toggles the pause of the round's track; Music_Control then leaves a paused
                // track paused while its cue still exists.
                if (GameState == GAME && Game_Active == true && cue_bg != null)
                {
                    if (cue_bg.IsPaused == false)
                    {
                        cue_bg.Pause();
                    }
                    else
                    {
                        cue_bg.Resume();
                    }
                }
            }
            else if (keyboard_current.IsKeyDown(Keys.Up) == false && key_up == true)
            {
                key_up = false;
            }

            //Down key
            if (keyboard_current.IsKeyDown(Keys.Down) == true && key_down == false)
            {
                key_down = true;

                // Down drops exactly as Space does.
                if (GameState == GAME && Game_Active == true)
                {
                    if (grabber.dir == NONE)
                    {
                        if (grabber.block > -1)
                        {
                            if (grid[grabber.gy + 1, grabber.gx] == '.')
                            {
                                block[grabber.block].gx = grabber.gx;
                                block[grabber.block].gy = grabber.gy;
                                block[grabber.block].v.X = puzzle_x + (block[grabber.block].gx * tilesize_x);
                                block[grabber.block].v.Y = puzzle_y + (block[grabber.block].gy * tilesize_y);
                                grid[block[grabber.block].gy, block[grabber.block].gx] = color2char(block[grabber.block].color);
                                num[block[grabber.block].gy, block[grabber.block].gx] = grabber.block;
                                block[grabber.block].is_checked = false;
                                block[grabber.block].count = 0;
                                grabber.block = -1;
                                if (next1.block >= 0)
                                {
                                    grabber.status = 0;
                                }
                            }
                        }
                    }
                }
            }
            else if (keyboard_current.IsKeyDown(Keys.Down) == false && key_down == true)
            {
                key_down = false;
            }
            

            
        }

        /// <summary>
        /// Returns the first inactive slot or, when all 20 are active, slot 0, so callers can index
        /// the pool without a check.
        /// </summary>
        private int free_particle()
        {
            int i = 0;
            while (i < Max_Effects && particle_effect[i].active == true)
            {
                i++;
            }
            if (i >= Max_Effects)
            {
                i = 0;  //Oldest particle gets overided
            }
            return i;
        }

        /// <summary>
        /// Only active effects are stepped; create makes a slot active again.
        /// </summary>
        private void Update_Particles()
        {
            for (int i = 0; i < Max_Effects; i++)
            {
                if (particle_effect[i].active == true)
                {
                    particle_effect[i].update();
                }
            }
        }

        /// <summary>
        /// The sunburst and firework differ only in their last two arguments to create; Draw uses
        /// the firework during the win overlay.
        /// </summary>
        private void particle_sunburst(int color, int x, int y)
        {
            particle_effect[free_particle()].create(color2sprite(color), 100, x, y, screen_width, screen_height, 90, 360, 4, 3, -0.01, 255, -3, 0);
        }

        private void particle_firework(int color, int x, int y)
        {
            particle_effect[free_particle()].create(color2sprite(color), 100, x, y, screen_width, screen_height, 90, 360, 4, 3, -0.01, 255, -2, 0.07);
        }

        /// <summary>
        /// The position is shifted back by half the smoke texture's width and height from the point
        /// passed in.
        /// </summary>
        private void particle_smoke(int x, int y)
        {
            particle_effect[free_particle()].create(particle_smoke_sprite, 20, x - particle_smoke_sprite.Width/2, y - particle_smoke_sprite.Height/2, screen_width, screen_height, 90, 150, .4, 0.7, 0.0, 48, -0.15, 0.0);
        }

        /// <summary>
        /// rnd.Next(0, 5) yields 0..4, one per backdrop texture.
        /// </summary>
        private void title_screen_bg()
        {
            int r = rnd.Next(0, 5);
            if (r == 0)
            {
                title_bg_sprite = title_green;
            }
            else if (r == 1)
            {
                title_bg_sprite = title_yellow;
            }
            else if (r == 2)
            {
                title_bg_sprite = title_blue;
            }
            else if (r == 3)
            {
                title_bg_sprite = title_red;
            }
            else if (r == 4)
            {
                title_bg_sprite = title_orange;
            }
            else
            {
                title_bg_sprite = title_green;
            }
        }

        

        /// <summary>
        /// Drives every screen change from inside Draw. It draws the fader each frame and, once the
        /// fader stops, either finishes the intro steps or switches GameState to transition and
        /// fades back in. Trace: the intro fade-in ends, so a 60-update wait and a fade-out start
        /// toward MENU. When that ends, GameState becomes MENU with the spoken cue and a fade-in,
        /// and when that fade-in ends, passed_intro is set.
        /// </summary>
        private void Fade_Control(GameTime game_time)
        {
            if (fader.activated == true)
            {
                // Drawing here needs the sprite batch that Draw opened, which is why Fade_Control
                // is called from Draw rather than Update.
                fader.fade(spriteBatch, solid_black, Vector2.Zero);
                if (fader.running == false)
                {

                    if (transition == NONE)
                    {
                        if (GameState == INTRO)
                        {
                            wait.init(60);
                            transition = MENU;
                            fader.reset();
                            fadeout();
                        }
                        else if (GameState == MENU)
                        {
                            passed_intro = true;
                        }
                    }
                    else
                    {
                        // The screen switches only at full black, so the old and new screens are
                        // never seen mixed.
                        GameState = transition;
                        if (transition == MENU)
                        {
                            // The spoken cue plays only on the first arrival at the menu after the
                            // intro.
                            if (passed_intro == false)
                            {
                                sound_blockhead = true;
                            }
                        }
                        else if (transition == GAME)
                        {
                            // The clock counts on from now, not from before the menu.
                            timer.last = game_time.TotalGameTime.Seconds;
                            // New_Game also restarts the fader, and the reset and fadein just
                            // below do so again.
                            if (newgame)
                            {
                                New_Game(game_time);
                            }
                            else if (cue_bg != null)
                            {
                                // The menu kept the round's track paused until now.
                                cue_bg.Resume();
                            }
                        }
                        transition = NONE;
                        fader.reset();
                        fadein();
                    }
                }
            }
        }
        
        /// <summary>
        /// Picks and controls music for the current screen. In MENU it pauses the round's track and
        /// plays or resumes the title cue. In GAME it stops or pauses the title cue and starts or
        /// resumes a round track. With music off it pauses the round's track.
        /// </summary>
        private void Music_Control()
        {
            if (option_music == true)
            {
                if (GameState == MENU)
                {
                    if (cue_bg != null)
                    {
                        if (cue_bg.IsPlaying)
                        {
                            cue_bg.Pause();
                        }
                    }
                    // A new title cue starts when there is none or it is not playing: Title before
                    // the intro is over, Title 2 after.
                    if (cue_title == null || cue_title.IsPlaying == false)
                    {
                        if (passed_intro == false)
                        {
                            cue_title = soundBank.GetCue("Title");
                        }
                        else
                        {
                            cue_title = soundBank.GetCue("Title 2");
                        }
                        cue_title.Play();
                    }
                    else if (cue_title.IsPaused)
                    {
                        cue_title.Resume();
                    }
                }
                if (GameState == GAME)
                {
                    if (cue_title != null)
                    {
                        if (cue_title.IsPlaying == true)
                        {
                            // The first Title cue is stopped for good, while Title 2 is only
                            // paused so the menu can resume it.
                            if (cue_title.Name == "Title")
                            {
                                cue_title.Stop(AudioStopOptions.Immediate);
                            }
                            else
                            {
                                cue_title.Pause();
                            }
                        }
                    }
                    // A new track starts when none exists or newsong is set; otherwise a paused
                    // track is resumed.
                    if (cue_bg == null || cue_bg.IsPlaying == false)
                    {
                        if (newsong || cue_bg == null)
                        {
                            if (cue_bg != null)
                            {
                                // A paused cue is resumed before being stopped.
                                if (cue_bg.IsPaused == true)
                                {
                                    cue_bg.Resume();
                                    cue_bg.Stop(AudioStopOptions.Immediate);
                                }
                                if (cue_bg.IsPlaying == true)
                                {
                                    cue_bg.Stop(AudioStopOptions.Immediate);
                                }
                            }
                            newsong = false;
                            // The loop rerolls until the track differs from the last one. On the
                            // first pick, track_number is still 0 and differs from last_track's
                            // -1, so the loop is skipped and index 0 plays.
                            while (track_number == last_track)
                            {
                                track_number = rnd.Next(0, 5); //Gets random number 0-4
                            }
                            last_track = track_number;
                            if (track_number == 0)
                            {
                                cue_bg = soundBank.GetCue("Black Pepper");
                            }
                            else if (track_number == 1)
                            {
                                cue_bg = soundBank.GetCue("Trash");
                            }
                            else if (track_number == 2)
                            {
                                cue_bg = soundBank.GetCue("Jungle Madness");
                            }
                            else if (track_number == 3)
                            {
                                cue_bg = soundBank.GetCue("Dishwasher FM");
                            }
                            else if (track_number == 4)
                            {
                                cue_bg = soundBank.GetCue("Moon");
                            }
                            else
                            {
                                cue_bg = soundBank.GetCue("Black Pepper");
                            }
                            // Each GetCue returns a new cue, which is stored in cue_bg so input,
                            // Check_Win and Fade_Control can pause, resume or stop it.
                            cue_bg.Play();
                        }
                        else
                        {
                            if (cue_bg.IsPaused == true)
                            {
                                cue_bg.Resume();
                            }
                        }                            
                    }
                }
            }
            else
            {
                // Only the round's track is paused when music is turned off.
                if (cue_bg != null)
                {
                    if (cue_bg.IsPlaying == true)
                    {
                        cue_bg.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// While a round is live, lowers the new-game, instructions and exit buttons to make room
        /// for resume at y 280.
        /// </summary>
        private void move_menu()
        {
            if (Game_Active == true)
            {
                menu_new.v.Y = 350;
                menu_instruct.v.Y = 420;
                menu_exit.v.Y = 490;
            }
        }

        /// <summary>
        /// Each update has a 1 in 35 chance of a strike. A strike picks one of the three lightning
        /// textures, rerolling until it differs from the last, places it at a random x from -80 to
        /// 0, and starts both faders.
        /// </summary>
        private void Intro_Lightning()
        {
            if (rnd.Next(0, 35) == 0)
            {
                int r = last_zap;
                while (r == last_zap)
                {
                    r = rnd.Next(1, 4);
                    if (r == 1)
                    {
                        intro_lightning_random = intro_lightning1_sprite;
                    }
                    else if (r == 2)
                    {
                        intro_lightning_random = intro_lightning2_sprite;
                    }
                    else if (r == 3)
                    {
                        intro_lightning_random = intro_lightning3_sprite;
                    }
                    else
                    {
                        intro_lightning_random = intro_lightning1_sprite;
                    }
                }
                last_zap = r;

                intro_lightning.v.X = rnd.Next(-80, 1); //-80 to 0
                intro_flash_fader.init(255, 0, 30); //Fades faster than the lightning fader, for special effect
                intro_lightning_fader.init(255, 0, 8);
                if (did_zap == false)
                { 
                    did_zap = true;
                    sound_thunder = true;
                }
            }
        }
        
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="game_time">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime game_time)
        {
            // Each frame starts from black, so any area left undrawn stays black.
            GraphicsDevice.Clear(Color.Black);

            // One batch covers the whole frame, and Fade_Control draws the fader last, so the fade
            // lies over everything else.
            spriteBatch.Begin();

            if (GameState == INTRO)
            {
                // The rectangle is centred on the splash point; Convert.ToInt16 rounds the scaled
                // sizes to whole pixels.
                intro_rect.X = Convert.ToInt16(splash.v.X) - Convert.ToInt16(intro_width / 2);
                intro_rect.Y = Convert.ToInt16(splash.v.Y) - Convert.ToInt16(intro_height / 2);
                intro_rect.Width = Convert.ToInt16(intro_width);
                intro_rect.Height = Convert.ToInt16(intro_height);

                //Lightning
                if (intro_lightning_fader.activated == true)
                {
                    // Lightning is drawn before the splash, so it appears behind it; the flash is
                    // drawn after, over it.
                    intro_lightning_fader.fade(spriteBatch, intro_lightning_random, intro_lightning.v);
                    if (intro_lightning_fader.running == false)
                    {
                        intro_lightning_fader.reset();
                    }
                }

                //Everything else
                spriteBatch.Draw(splash_sprite, intro_rect, Color.White);

                //Flash
                if (intro_flash_fader.activated == true)
                {
                    intro_flash_fader.fade(spriteBatch, solid_white, Vector2.Zero);
                    if (intro_flash_fader.running == false)
                    {
                        intro_flash_fader.reset();
                    }
                }

                
                // The splash grows by 0.1% of its native size per drawn frame, so its growth
                // follows the frame count.
                intro_width += splash_sprite.Width * intro_speed;
                intro_height += splash_sprite.Height * intro_speed;
            }
            else
            {
                if (GameState == GAME)
                {
                    //Background
                    if (background == 1)
                    {
                        // The backdrop chosen by New_Game; any value outside 1..6, such as 0
                        // before a round, draws none.
                        spriteBatch.Draw(bg1, Vector2.Zero, Color.White);
                    }
                    else if (background == 2)
                    {
                        spriteBatch.Draw(bg2, Vector2.Zero, Color.White);
                    }
                    else if (background == 3)
                    {
                        spriteBatch.Draw(bg3, Vector2.Zero, Color.White);
                    }
                    else if (background == 4)
                    {
                        spriteBatch.Draw(bg4, Vector2.Zero, Color.White);
                    }
                    else if (background == 5)
                    {
                        spriteBatch.Draw(bg5, Vector2.Zero, Color.White);
                    }

                    else if (background == 6)
                    {
                        spriteBatch.Draw(bg6, Vector2.Zero, Color.White);
                    }

                    // The match flash covers the backdrop but lies under the board and blocks.
                    if (color_flash.activated == true)
                    {
                        color_flash.fade(spriteBatch, color_flash_sprite, Vector2.Zero);
                    }
                    spriteBatch.Draw(chart_sprite, chart.v, Color.White);
                    Rectangle source_rectangle = new Rectangle();
                    // Chart cells are 20 px squares at a 21 px stride with a 1 px margin: a kind's
                    // cell is at y = 1 + value * 21, with kinds in column x 1 and arrows in column
                    // x 22.
                    source_rectangle.Width = 20;
                    source_rectangle.Height = 20;

                    Vector2 v = new Vector2();
                    v.X = chart.v0.X;
                    v.Y = chart.v1.Y;
                    // The held block's kind is drawn at the start of both rows.
                    source_rectangle.X = 1;
                    source_rectangle.Y = 1 + (chart.block0 * 21);
                    spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                    v.X = chart.v0.X;
                    v.Y = chart.v2.Y;
                    source_rectangle.X = 1;
                    source_rectangle.Y = 1 + (chart.block0 * 21);
                    spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                    // The change rows show only for the six ordinary kinds; M, K and Q have no
                    // rule to show.
                    if (chart.block0 < M) //Regular color blocks
                    {
                        v.X = chart.v1.X;
                        v.Y = chart.v1.Y;
                        source_rectangle.X = 1;
                        source_rectangle.Y = 1 + (chart.block1a * 21);
                        spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                        v.X = chart.v2.X;
                        v.Y = chart.v1.Y;
                        source_rectangle.X = 22;
                        source_rectangle.Y = 1 + (chart.arrow1 * 21);
                        spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                        v.X = chart.v3.X;
                        v.Y = chart.v1.Y;
                        source_rectangle.X = 1;
                        source_rectangle.Y = 1 + (chart.block1b * 21);
                        spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                        v.X = chart.v1.X;
                        v.Y = chart.v2.Y;
                        source_rectangle.X = 1;
                        source_rectangle.Y = 1 + (chart.block2a * 21);
                        spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                        v.X = chart.v2.X;
                        v.Y = chart.v2.Y;
                        source_rectangle.X = 22;
                        source_rectangle.Y = 1 + (chart.arrow2 * 21);
                        spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);

                        v.X = chart.v3.X;
                        v.Y = chart.v2.Y;
                        source_rectangle.X = 1;
                        source_rectangle.Y = 1 + (chart.block2b * 21);
                        spriteBatch.Draw(chart_stuff_sprite, v, source_rectangle, Color.White);
                    }
                    //Puzzle area
                    Vector2 v_blocks = new Vector2();

                    //Advance through the grid
                    int i = 0;
                    // Walls are drawn as a checkerboard of two 40 px tiles from the wall sheet, at
                    // x 1 and x 42.
                    v_blocks.X = puzzle_x;
                    v_blocks.Y = puzzle_y;
                    int ix;
                    int iy;
                    for (iy = 0; iy < tiles_y; iy++)
                    {
                        for (ix = 0; ix < tiles_x; ix++)
                        {
                            //Draw walls
                            if (grid[iy, ix] == 'W')
                            {
                                source_rectangle.Width = tilesize_y;
                                source_rectangle.Height = tilesize_y;
                                // i flips on every column; the board has an even number of
                                // columns, so only the extra flip at the end of each row makes
                                // alternate rows start on the other tile.
                                if (i == 0)
                                {
                                    source_rectangle.X = 1;
                                    source_rectangle.Y = 1;
                                    spriteBatch.Draw(wall_sprite, v_blocks, source_rectangle, Color.White);
                                }
                                if (i == 1)
                                {
                                    source_rectangle.X = tilesize_x + 2;
                                    source_rectangle.Y = 1;
                                    spriteBatch.Draw(wall_sprite, v_blocks, source_rectangle, Color.White);
                                }
                            }

                            //Advance back and forth for wall alternation
                            v_blocks.X += tilesize_x;
                            i++;
                            if (i >= 2)
                            {
                                i = 0;
                            }
                        }
                        //Advance down
                        v_blocks.X = puzzle_x;
                        v_blocks.Y += tilesize_y;
                        i++;
                        if (i >= 2)
                        {
                            i = 0;
                        }
                    }

                    //Conveyor belt        
                    source_rectangle.X = 1;
                    // Belt frames stack at a 21 px stride. The first piece is 66 px wide, and the
                    // pieces after it are 64 px wide, drawn from v2 until they pass the screen's
                    // right edge.
                    source_rectangle.Y = 1 + (conveyor.frame * 21);
                    source_rectangle.Width = tilesize_x + 26;
                    source_rectangle.Height = 20;
                    spriteBatch.Draw(conveyor_sprite, conveyor.v1, source_rectangle, Color.White);

                    v.X = conveyor.v2.X;
                    v.Y = conveyor.v1.Y;
                    source_rectangle.X = (tilesize_x + 2 + 26);
                    source_rectangle.Y = 1 + (conveyor.frame * 21);
                    source_rectangle.Width = tilesize_x + 24;
                    source_rectangle.Height = 20;
                    while (v.X < screen_width)
                    {
                        spriteBatch.Draw(conveyor_sprite, v, source_rectangle, Color.White);
                        v.X += (tilesize_x + 24);
                    }

                    //Lightning Particle
                    if (grabber.block >= 0)
                    {
                        // A held block gets the animated spark drawn under the claw, cut from the
                        // sheet at a 53 px stride.
                        v.X = grabber.v.X;
                        v.Y = grabber.v.Y + (tilesize_y + 8);
                        source_rectangle.X = 1 + (53 * lightning.frame);
                        source_rectangle.Y = 1;
                        source_rectangle.Width = 52;
                        source_rectangle.Height = 16;
                        spriteBatch.Draw(lightning_sprite, v, source_rectangle, Color.White);
                    }

                    //Blocks
                    source_rectangle.Width = tilesize_y;
                    source_rectangle.Height = tilesize_y;
                    for (i = 0; i < max_blocks; i++)
                    {
                        if (block[i].status == 1)
                        {
                            // Goal blocks show a frame pulsing with pulse_fade, scaled to 0..1,
                            // which disappears once the block starts being destroyed.
                            if (block[i].goal_block == 1 && block[i].change != -1)
                            {
                                float pulse_opacity = (float)(pulse_fade / 255);
                                spriteBatch.Draw(frame_sprite, block[i].v, Color.White * pulse_opacity);
                            }
                            // A Q is drawn in two layers from the rainbow sheet: row 0 picks the
                            // color cycle by colorframe, and row 1 the face by frame.
                            if (block[i].color == Q)
                            {
                                //Quack block, replace with colored blocks
                                source_rectangle.X = tilesize_x * block[i].colorframe;
                                source_rectangle.Y = 0;
                                spriteBatch.Draw(rainbow_sprite, block[i].v, source_rectangle, Color.White);

                                //Base
                                source_rectangle.X = tilesize_x * block[i].frame;
                                source_rectangle.Y = tilesize_y;
                                spriteBatch.Draw(rainbow_sprite, block[i].v, source_rectangle, Color.White);
                            }
                            else
                            {
                                //Base
                                source_rectangle.X = 0;
                                // A K not being destroyed first gets a pulsing tile taken from y
                                // 320 of the block sheet, drawn beneath its own sprite.
                                source_rectangle.Y = 320;
                                float pulse_opacity = (float)(pulse_fade / 255);
                                if (block[i].color == K && block[i].change != -1)
                                {
                                    spriteBatch.Draw(block_sprite, block[i].v, source_rectangle, Color.White * pulse_opacity);
                                }

                                // The sheet has one row per kind (value * 40) and one column per
                                // frame (frame * 40).
                                source_rectangle.X = 0;
                                source_rectangle.Y = tilesize_y * block[i].color;
                                source_rectangle.X += tilesize_x * block[i].frame;
                                spriteBatch.Draw(block_sprite, block[i].v, source_rectangle, Color.White);
                            }
                        }
                    }


                    //Furthest sprite surface
                    source_rectangle.X = 1;
                    // The claw's body is a 52 by 48 cut at (1, 1); the arm piece at (54, 1) is
                    // then repeated upward every 48 px until it passes the top of the screen.
                    source_rectangle.Y = 1;
                    source_rectangle.Width = 52;
                    source_rectangle.Height = 48;
                    spriteBatch.Draw(grabber_sprite, grabber.v, source_rectangle, Color.White);

                    //Extend claw
                    Vector2 temp = new Vector2();
                    temp.Y = grabber.v.Y - 48;
                    while (temp.Y > -48)
                    {
                        temp.X = grabber.v.X;
                        source_rectangle.X = 54;
                        source_rectangle.Y = 1;
                        source_rectangle.Width = 52;
                        source_rectangle.Height = 48;
                        spriteBatch.Draw(grabber_sprite, temp, source_rectangle, Color.White);
                        temp.Y = temp.Y - 48;
                    }

                    //GUI Sprites
                    spriteBatch.Draw(box_sprite, box.v, Color.White);
                    spriteBatch.Draw(box_newgame_sprite, box_newgame.v, Color.White);
                    spriteBatch.Draw(box_sound_sprite, box_sound.v, Color.White);
                    if (option_sound)
                    {
                        spriteBatch.Draw(box_on_sprite, box_sound_onoff.v, Color.White);
                    }
                    else if (!option_sound)
                    {
                        spriteBatch.Draw(box_off_sprite, box_sound_onoff.v, Color.White);
                    }
                    spriteBatch.Draw(box_music_sprite, box_music.v, Color.White);
                    if (option_music)
                    {
                        spriteBatch.Draw(box_on2_sprite, box_music_onoff.v, Color.White);
                    }
                    else if (!option_music)
                    {
                        spriteBatch.Draw(box_off2_sprite, box_music_onoff.v, Color.White);
                    }
                    spriteBatch.Draw(box_difficulty_sprite, box_difficulty.v, Color.White);
                    // The difficulty digit shows the pending value, not the one in force.
                    if (option_difficulty_next == 1)
                    {
                        spriteBatch.Draw(box_1_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 2)
                    {
                        spriteBatch.Draw(box_2_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 3)
                    {
                        spriteBatch.Draw(box_3_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 4)
                    {
                        spriteBatch.Draw(box_4_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 5)
                    {
                        spriteBatch.Draw(box_5_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 6)
                    {
                        spriteBatch.Draw(box_6_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 7)
                    {
                        spriteBatch.Draw(box_7_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 8)
                    {
                        spriteBatch.Draw(box_8_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 9)
                    {
                        spriteBatch.Draw(box_9_sprite, box_numbers.v, Color.White);
                    }
                    else if (option_difficulty_next == 10)
                    {
                        spriteBatch.Draw(box_10_sprite, box_numbers.v, Color.White);
                    }
                    spriteBatch.Draw(box_height_sprite, box_height.v, Color.White);
                    // Height can only hold 1..7, so the branches for 8..10 are never taken.
                    if (option_height == 1)
                    {
                        spriteBatch.Draw(box_1_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 2)
                    {
                        spriteBatch.Draw(box_2_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 3)
                    {
                        spriteBatch.Draw(box_3_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 4)
                    {
                        spriteBatch.Draw(box_4_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 5)
                    {
                        spriteBatch.Draw(box_5_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 6)
                    {
                        spriteBatch.Draw(box_6_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 7)
                    {
                        spriteBatch.Draw(box_7_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 8)
                    {
                        spriteBatch.Draw(box_8_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 9)
                    {
                        spriteBatch.Draw(box_9_sprite, box_numbers2.v, Color.White);
                    }
                    else if (option_height == 10)
                    {
                        spriteBatch.Draw(box_10_sprite, box_numbers2.v, Color.White);
                    }
                    spriteBatch.Draw(box_timer_sprite, box_timer.v, Color.White);
                    // The timer switch also shows the pending value.
                    if (option_timer_next)
                    {
                        spriteBatch.Draw(box_on_sprite, box_timer_onoff.v, Color.White);
                    }
                    else if (!option_timer_next)
                    {
                        spriteBatch.Draw(box_off_sprite, box_timer_onoff.v, Color.White);
                    }
                    spriteBatch.Draw(box_menu_sprite, box_menu.v, Color.White);

                    // The goals-left count is padded to three digits and drawn from textures.
                    // Below 10 only the ones digit is drawn, shifted right by half a digit; from
                    // 10 the tens digit is drawn, then the ones 35 px to its right. The hundreds
                    // digit is never drawn.
                    Vector2 v_counter = block_counter.v;
                    if (goal_blocks < 10)
                    {
                        v_counter.X += counter_0_sprite.Width / 2;
                    }
                    string block_temp = goal_blocks.ToString();
                    if (block_temp.Length < 2)
                    {
                        block_temp = block_temp.Insert(0, "0");
                    }
                    if (block_temp.Length < 3)
                    {
                        block_temp = block_temp.Insert(0, "0");
                    }
                    // Integer division: 255 / 255 gives 1, and any lower byte gives 0.
                    float counter_opacity2 = counter_opacity / 255;
                    if (goal_blocks >= 10)
                    {
                        if (block_temp.Substring(1, 1) == "1")
                        {
                            spriteBatch.Draw(counter_1_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "2")
                        {
                            spriteBatch.Draw(counter_2_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "3")
                        {
                            spriteBatch.Draw(counter_3_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "4")
                        {
                            spriteBatch.Draw(counter_4_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "5")
                        {
                            spriteBatch.Draw(counter_5_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "6")
                        {
                            spriteBatch.Draw(counter_6_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "7")
                        {
                            spriteBatch.Draw(counter_7_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "8")
                        {
                            spriteBatch.Draw(counter_8_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "9")
                        {
                            spriteBatch.Draw(counter_9_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        if (block_temp.Substring(1, 1) == "0")
                        {
                            spriteBatch.Draw(counter_0_sprite, v_counter, Color.White * counter_opacity2);
                        }
                        v_counter.X += 35;
                    }
                    if (block_temp.Substring(2, 1) == "1")
                    {
                        spriteBatch.Draw(counter_1_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "2")
                    {
                        spriteBatch.Draw(counter_2_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "3")
                    {
                        spriteBatch.Draw(counter_3_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "4")
                    {
                        spriteBatch.Draw(counter_4_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "5")
                    {
                        spriteBatch.Draw(counter_5_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "6")
                    {
                        spriteBatch.Draw(counter_6_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "7")
                    {
                        spriteBatch.Draw(counter_7_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "8")
                    {
                        spriteBatch.Draw(counter_8_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "9")
                    {
                        spriteBatch.Draw(counter_9_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    if (block_temp.Substring(2, 1) == "0")
                    {
                        spriteBatch.Draw(counter_0_sprite, v_counter, Color.White * counter_opacity2);
                    }
                    v_counter.X = block_counter.v.X;
                    v_counter.Y = block_counter.v.Y + 40;
                    spriteBatch.Draw(counter_label, v_counter, Color.White * counter_opacity2);

                    if (option_timer == true)
                    {
                        // Each call recomputes the x so the visible digits stay centred. Digits
                        // are drawn 40 px apart at +0, +40 and +80, and each missing leading digit
                        // moves the start right by half a digit width. With 40 px digits, every
                        // case centres on x 280.
                        if (timer.time < 10)
                        {
                            timer.v.X = Convert.ToSingle((screen_width / 2) - (timer_0_sprite.Width * 2.5));
                        }
                        else if (timer.time < 100)
                        {
                            timer.v.X = (screen_width / 2) - (timer_0_sprite.Width * 2);
                        }
                        else
                        {
                            timer.v.X = Convert.ToSingle((screen_width / 2) - (timer_0_sprite.Width * 1.5));
                        }
                        // Padded to three characters so each digit position can be read with
                        // Substring.
                        string timer_temp = timer.time.ToString();
                        if (timer_temp.Length < 2)
                        {
                            timer_temp = timer_temp.Insert(0, "0");
                        }
                        if (timer_temp.Length < 3)
                        {
                            timer_temp = timer_temp.Insert(0, "0");
                        }
                        float timer_opacity2 = timer_opacity / 255;
                        // The hundreds digit is drawn only from 100, and the tens digit only from
                        // 10, so no leading zeros show.
                        if (timer.time >= 100)
                        {
                            if (timer_temp.Substring(0, 1) == "1")
                            {
                                spriteBatch.Draw(timer_1_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "2")
                            {
                                spriteBatch.Draw(timer_2_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "3")
                            {
                                spriteBatch.Draw(timer_3_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "4")
                            {
                                spriteBatch.Draw(timer_4_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "5")
                            {
                                spriteBatch.Draw(timer_5_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "6")
                            {
                                spriteBatch.Draw(timer_6_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "7")
                            {
                                spriteBatch.Draw(timer_7_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "8")
                            {
                                spriteBatch.Draw(timer_8_sprite, timer.v, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(0, 1) == "9")
                            {
                                spriteBatch.Draw(timer_9_sprite, timer.v, Color.White * timer_opacity2);
                            }
                        }
                        if (timer.time >= 10)
                        {
                            Vector2 v2;
                            v2 = timer.v;
                            v2.X = timer.v.X + 40;
                            if (timer_temp.Substring(1, 1) == "1")
                            {
                                spriteBatch.Draw(timer_1_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "2")
                            {
                                spriteBatch.Draw(timer_2_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "3")
                            {
                                spriteBatch.Draw(timer_3_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "4")
                            {
                                spriteBatch.Draw(timer_4_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "5")
                            {
                                spriteBatch.Draw(timer_5_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "6")
                            {
                                spriteBatch.Draw(timer_6_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "7")
                            {
                                spriteBatch.Draw(timer_7_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "8")
                            {
                                spriteBatch.Draw(timer_8_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "9")
                            {
                                spriteBatch.Draw(timer_9_sprite, v2, Color.White * timer_opacity2);
                            }
                            if (timer_temp.Substring(1, 1) == "0")
                            {
                                spriteBatch.Draw(timer_0_sprite, v2, Color.White * timer_opacity2);
                            }
                        }
                        Vector2 v3;
                        v3 = timer.v;
                        v3.X = timer.v.X + 80;
                        if (timer_temp.Substring(2, 1) == "1")
                        {
                            spriteBatch.Draw(timer_1_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "2")
                        {
                            spriteBatch.Draw(timer_2_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "3")
                        {
                            spriteBatch.Draw(timer_3_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "4")
                        {
                            spriteBatch.Draw(timer_4_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "5")
                        {
                            spriteBatch.Draw(timer_5_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "6")
                        {
                            spriteBatch.Draw(timer_6_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "7")
                        {
                            spriteBatch.Draw(timer_7_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "8")
                        {
                            spriteBatch.Draw(timer_8_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "9")
                        {
                            spriteBatch.Draw(timer_9_sprite, v3, Color.White * timer_opacity2);
                        }
                        if (timer_temp.Substring(2, 1) == "0")
                        {
                            spriteBatch.Draw(timer_0_sprite, v3, Color.White * timer_opacity2);
                        }
                    }
                    // Particles are drawn over the board and panel but under the win and lose
                    // overlays.
                    for (i = 0; i < Max_Effects; i++) //Draw particle effects
                    {
                        if (particle_effect[i].active == true)
                        {
                            particle_effect[i].draw(spriteBatch);
                        }
                    }
                    // During the win overlay, each frame has a 2 in 20 chance of a firework at a
                    // random point, in a random kind from R to M, with a pop sound.
                    if (game_won)
                    {
                        if (rnd.Next(0, 20) <= 1)
                        {
                            particle_firework(rnd.Next(R, K), rnd.Next(0, screen_width), rnd.Next(0, screen_height));
                            sound_p = true;
                        }
                        youwin_bounce.bounce(spriteBatch, youwin_sprite, screen_width / 2, screen_height / 2, 20, 4, 5);
                    }
                    else if (game_lost)
                    {
                        youlose_bounce.bounce(spriteBatch, youlose_sprite, screen_width / 2, screen_height / 2, 20, 4, 5);
                    }
                }
                else if (GameState == MENU)
                {
                    // The menu backdrop moves within the oversized title box, and the title is
                    // drawn over it.
                    title_pingponger.pingpong(spriteBatch, title_bg_sprite, .35, title_box, debug_font);

                    spriteBatch.Draw(title_sprite, title_screen.v, Color.White);

                    //Sprites
                    Vector2 v = new Vector2();
                    Rectangle source_rectangle = new Rectangle();

                    // The menu's lightning strip uses 104 by 32 cuts of the same sheet, starting
                    // at y 18 with a 33 px stride per frame.
                    v.X = 222;
                    v.Y = 140;
                    source_rectangle.X = 1;
                    source_rectangle.Y = 18 + (lightning.frame * 33);
                    source_rectangle.Width = 104;
                    source_rectangle.Height = 32;
                    spriteBatch.Draw(lightning_sprite, v, source_rectangle, Color.White);

                    // The large block's frames are 80 px squares side by side.
                    source_rectangle.X = 80 * big_purple.frame;
                    source_rectangle.Y = 0;
                    source_rectangle.Width = tilesize_x * 2;
                    source_rectangle.Height = tilesize_y * 2;
                    spriteBatch.Draw(big_purple_sprite, big_purple.v, source_rectangle, Color.White);

                    // Each button draws through its expander while growing or shrinking, and as
                    // the plain sprite otherwise; resume appears only while a round is live.
                    if (Game_Active == true)
                    {
                        if (menu_resume_expander.expand_activated == true)
                        {
                            menu_resume_expander.expand(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_resume.v.Y + (menu_resume_sprite.Height / 2)), 1.3, 10, 255);
                        }
                        else if (menu_resume_expander.deflate_activated == true)
                        {
                            menu_resume_expander.deflate(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_resume.v.Y + (menu_resume_sprite.Height / 2)), 10, 255);
                        }
                        else
                        {
                            spriteBatch.Draw(menu_resume_sprite, menu_resume.v, Color.White);
                        }
                    }
                    if (menu_new_expander.expand_activated == true)
                    {
                        menu_new_expander.expand(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_new.v.Y + (menu_new_sprite.Height / 2)), 1.3, 10, 255);
                    }
                    else if (menu_new_expander.deflate_activated == true)
                    {
                        menu_new_expander.deflate(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_new.v.Y + (menu_new_sprite.Height / 2)), 10, 255);
                    }
                    else
                    {
                        spriteBatch.Draw(menu_new_sprite, menu_new.v, Color.White);
                    }
                    if (menu_instruct_expander.expand_activated == true)
                    {
                        menu_instruct_expander.expand(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_instruct.v.Y + (menu_instruct_sprite.Height / 2)), 1.3, 10, 255);
                    }
                    else if (menu_instruct_expander.deflate_activated == true)
                    {
                        menu_instruct_expander.deflate(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_instruct.v.Y + (menu_instruct_sprite.Height / 2)), 10, 255);
                    }
                    else
                    {
                        spriteBatch.Draw(menu_instruct_sprite, menu_instruct.v, Color.White);
                    }
                    if (menu_exit_expander.expand_activated == true)
                    {
                        menu_exit_expander.expand(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_exit.v.Y + (menu_exit_sprite.Height / 2)), 1.3, 10, 255);
                    }
                    else if (menu_exit_expander.deflate_activated == true)
                    {
                        menu_exit_expander.deflate(spriteBatch, (screen_width / 2), Convert.ToInt16(menu_exit.v.Y + (menu_exit_sprite.Height / 2)), 10, 255);
                    }
                    else
                    {
                        spriteBatch.Draw(menu_exit_sprite, menu_exit.v, Color.White);
                    }
                    if (menu_credits_expander.expand_activated == true)
                    {
                        // Unlike the centred buttons, the credits button expands around its own
                        // centre at the bottom-right corner.
                        menu_credits_expander.expand(spriteBatch, Convert.ToInt16(menu_credits.v.X + (menu_credits_sprite.Width / 2)), Convert.ToInt16(menu_credits.v.Y + (menu_credits_sprite.Height / 2)), 1.3, 10, 255);
                    }
                    else if (menu_credits_expander.deflate_activated == true)
                    {
                        menu_credits_expander.deflate(spriteBatch, Convert.ToInt16(menu_credits.v.X + (menu_credits_sprite.Width / 2)), Convert.ToInt16(menu_credits.v.Y + (menu_credits_sprite.Height / 2)), 10, 255);
                    }
                    else
                    {
                        spriteBatch.Draw(menu_credits_sprite, menu_credits.v, Color.White);
                    }
                                        
                    spriteBatch.Draw(ng_sprite, ng.v, Color.White);
                    // The logo bounce is drawn last, over the buttons.
                    blockhead_bounce.bounce(spriteBatch, blockhead_logo_sprite, screen_width / 2, 50, 20, 4, 4);
                }
                else if (GameState == INSTRUCT1 || GameState == INSTRUCT2)
                {
                    if (GameState == INSTRUCT1)
                    {
                        spriteBatch.Draw(instructions1, Vector2.Zero, Color.White);
                    }
                    else if (GameState == INSTRUCT2)
                    {
                        spriteBatch.Draw(instructions2, Vector2.Zero, Color.White);
                    }
                }
                else if (GameState == CREDITS)
                {
                    
                    // The spinning image turns about its own centre, placed at the screen's
                    // centre, and the credits art is drawn over it.
                    Vector2 temp = new Vector2();
                    Vector2 credits_hypno_center = new Vector2();

                    temp.X = screen_width / 2;
                    temp.Y = screen_height / 2;
                    credits_hypno_center.X = credits_hypno.Width /2;
                    credits_hypno_center.Y = credits_hypno.Height /2;


                    
                    spriteBatch.Draw(credits_hypno, temp, null, Color.White, credits_rotation, credits_hypno_center, 1, SpriteEffects.None, 1);
                    spriteBatch.Draw(credits_screen, Vector2.Zero, Color.White);

                    // SpriteBatch reads the angle in radians, so at 0.005 per frame a full turn
                    // takes about 1257 frames, roughly 42 s at 30 frames a second.
                    credits_rotation += 0.005f;
                    if (credits_rotation >= 360)
                    {
                        credits_rotation -= 360;
                    }
                }
                
            }

            // While a wait runs, fades are held; otherwise Fade_Control draws the fader and may
            // switch screens.
            if (wait.running == false)
            {
                Fade_Control(game_time);
            }
            else
            {
                wait.counter();
            }

            spriteBatch.End();
        }
    }
}
