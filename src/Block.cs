/*
 * Holds per-block data as a plain struct with no behavior: one Vector2, integer fields and two
 * flags, and assigning it copies every field.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public struct Block
    {
        public Vector2 v;
        public int gx;
        public int gy;
        public int dir;
        public int color;
        public int status;
        public int change;
        public int frame;
        public int count;
        /// <summary>
        /// In a default Block, both bool flags start false and every integer starts at zero.
        /// </summary>
        public bool is_checked;
        public bool destroy_checked;
        public int goal_block;

        public int glowcount;
        public int glowdelay;
        public int colorframe;
        public int delay;
    }
}
