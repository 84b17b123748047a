using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    /// <summary>
    /// Draws a texture at an opacity that moves from one value to another (0 to 255) over a set
    /// number of fade() calls. On reaching its end it clears running and keeps activated set, so
    /// the caller can see that the fade has finished; reset clears both.
    /// </summary>
    public class Fade
    {
        public bool activated;
        public bool running;
        public double opacity;
        public double target;
        public double step;

        public void init(int from, int to, int steps)
        {
            activated = true;
            running = true;
            opacity = from;
            target = to;
            step = (to - from) / (double)steps;
        }

        public void fade(SpriteBatch spriteBatch, Texture2D texture, Vector2 position)
        {
            spriteBatch.Draw(texture, position, Color.White * (float)(opacity / 255));
            if (running == true)
            {
                opacity += step;
                if ((step >= 0 && opacity >= target) || (step < 0 && opacity <= target))
                {
                    opacity = target;
                    running = false;
                }
            }
        }

        public void reset()
        {
            activated = false;
            running = false;
        }
    }
}
