using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blockhead
{
    /// <summary>
    /// Draws a backdrop over a box that reaches past the screen edges, shifted sideways by an
    /// offset that drifts a little every draw and turns back at the box's border, so no gap shows.
    /// </summary>
    public class Pingponger
    {
        public double offset;
        public int dir = 1;

        public void pingpong(SpriteBatch spriteBatch, Texture2D texture, double speed, Rectangle box, SpriteFont font)
        {
            offset += speed * dir;
            if (offset >= -box.X)
            {
                offset = -box.X;
                dir = -1;
            }
            else if (offset <= box.X)
            {
                offset = box.X;
                dir = 1;
            }
            box.X += (int)offset;
            spriteBatch.Draw(texture, box, Color.White);
        }
    }
}
