/*
 * Animates a burst of particles held in parallel arrays: create fills one entry per particle,
 * update moves each live one under gravity, changes its scale and opacity and kills it once it
 * fades, shrinks away or leaves the width by height area, and draw paints the live ones. A new
 * create replaces the previous burst.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    /// <summary>
    /// A burst of particles from one point at random angles and speeds; each one falls by gravity
    /// and changes its scale and opacity every update, and ends when it fades out, shrinks away or
    /// leaves the screen. active clears when no particle is left.
    /// </summary>
    public class ParticleEffect
    {
        public static Random rnd = new Random();

        public bool active;
        public Texture2D texture;
        public Vector2[] position;
        public Vector2[] velocity;
        public double[] scale;
        public double[] alpha;
        public bool[] alive;
        public int width;
        public int height;
        public double scale_change;
        public double alpha_change;
        public double gravity;

        public void create(Texture2D t, int count, int x, int y, int w, int h, int angle_min, int angle_max, double speed, double start_scale, double s_change, double start_alpha, double a_change, double g)
        {
            texture = t;
            width = w;
            height = h;
            scale_change = s_change;
            alpha_change = a_change;
            gravity = g;
            position = new Vector2[count];
            velocity = new Vector2[count];
            scale = new double[count];
            alpha = new double[count];
            alive = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // angle_max + 1 makes the top angle reachable, since Next excludes its upper
                // bound; each particle gets a random speed below speed.
                double angle = MathHelper.ToRadians(rnd.Next(angle_min, angle_max + 1));
                double s = rnd.NextDouble() * speed;
                position[i] = new Vector2(x, y);
                // Y is negated because screen Y grows downward: 90 degrees gives (0, -s), straight
                // up.
                velocity[i] = new Vector2((float)(Math.Cos(angle) * s), (float)(-Math.Sin(angle) * s));
                scale[i] = start_scale;
                alpha[i] = start_alpha;
                alive[i] = true;
            }
            active = count > 0;
        }

        public void update()
        {
            // Cleared here and set again by any survivor, so it turns false on the update that
            // kills the last particle.
            active = false;
            for (int i = 0; i < position.Length; i++)
            {
                if (alive[i] == true)
                {
                    velocity[i].Y += (float)gravity;
                    position[i] += velocity[i];
                    scale[i] += scale_change;
                    alpha[i] += alpha_change;
                    // Checked after moving: alpha 255 with alpha_change -5 reaches 0 on the 51st
                    // update, and the particle dies then.
                    if (alpha[i] <= 0 || scale[i] <= 0 || position[i].X < 0 || position[i].X > width || position[i].Y < 0 || position[i].Y > height)
                    {
                        alive[i] = false;
                    }
                    else
                    {
                        active = true;
                    }
                }
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < position.Length; i++)
            {
                if (alive[i] == true)
                {
                    // The origin is the top-left corner, so scaling is anchored at the position,
                    // not at the texture's centre.
                    spriteBatch.Draw(texture, position[i], null, Color.White * (float)(alpha[i] / 255), 0, Vector2.Zero, (float)scale[i], SpriteEffects.None, 0);
                }
            }
        }
    }
}
