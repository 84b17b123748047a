/*
 * Holds one Vector2 and two integers, time and last, with no behavior.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public struct Timer
    {
        public Vector2 v;
        public int time;
        public int last;
    }
}
