/*
 * Data-only struct pairing one Vector2 with integer fields; as a value type, each copy changes
 * independently of the others.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public struct Grabber
    {
        public Vector2 v;
        public int gx;
        public int gy;
        public int dir;
        public int wantmove;
        public int movespeed;
        public int status;
        public int block;
    }
}
