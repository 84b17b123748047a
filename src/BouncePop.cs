using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    /// <summary>
    /// Pops a sprite in from nothing about its centre: the scale springs toward the natural size,
    /// overshoots and bounces about it, and after the set number of bounces rests at 1.
    /// </summary>
    public class BouncePop
    {
        public double scale;
        public double velocity;
        public int bounces;
        public bool resting;

        public void bouncepop_init()
        {
            scale = 0;
            velocity = 0;
            bounces = 0;
            resting = false;
        }

        /// <summary>
        /// size slows the spring (a bigger size pops more slowly), max_bounces is the number of
        /// passes through the natural size before it rests, and speed stiffens the spring.
        /// </summary>
        public void bounce(SpriteBatch spriteBatch, Texture2D texture, int x, int y, int size, int max_bounces, int speed)
        {
            if (resting == false)
            {
                double last = scale;
                velocity += (1 - scale) * speed / size;
                velocity *= 0.9;
                scale += velocity;
                if ((last - 1) * (scale - 1) <= 0 && last != scale)
                {
                    bounces++;
                }
                if (bounces >= max_bounces)
                {
                    scale = 1;
                    resting = true;
                }
            }
            Vector2 centre = new Vector2(texture.Width / 2, texture.Height / 2);
            spriteBatch.Draw(texture, new Vector2(x, y), null, Color.White, 0, centre, (float)scale, SpriteEffects.None, 0);
        }
    }
}
