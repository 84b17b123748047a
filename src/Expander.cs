using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    /// <summary>
    /// Grows a sprite about its centre while the mouse is over it and shrinks it back to its
    /// natural size when the mouse leaves. expand_running is set from expand_begin to expand_end;
    /// deflate_activated stays set until the sprite is back at its natural size.
    /// </summary>
    public class Expander
    {
        public bool expand_running;
        public bool expand_activated;
        public bool deflate_activated;
        public Texture2D texture;
        public double scale = 1;
        public double max_scale = 1;

        public void expand_begin(Texture2D t)
        {
            texture = t;
            expand_running = true;
            expand_activated = true;
            deflate_activated = false;
        }

        public void expand_end()
        {
            expand_running = false;
            expand_activated = false;
        }

        public void deflate_begin(Texture2D t)
        {
            texture = t;
            deflate_activated = true;
        }

        public void expand(SpriteBatch spriteBatch, int x, int y, double max, int steps, int alpha)
        {
            max_scale = max;
            scale += (max_scale - 1) / steps;
            if (scale > max_scale)
            {
                scale = max_scale;
            }
            draw(spriteBatch, x, y, alpha);
        }

        public void deflate(SpriteBatch spriteBatch, int x, int y, int steps, int alpha)
        {
            scale -= (max_scale - 1) / steps;
            if (scale <= 1)
            {
                scale = 1;
                deflate_activated = false;
            }
            draw(spriteBatch, x, y, alpha);
        }

        private void draw(SpriteBatch spriteBatch, int x, int y, int alpha)
        {
            Vector2 centre = new Vector2(texture.Width / 2, texture.Height / 2);
            spriteBatch.Draw(texture, new Vector2(x, y), null, Color.White * (alpha / 255f), 0, centre, (float)scale, SpriteEffects.None, 0);
        }
    }
}
