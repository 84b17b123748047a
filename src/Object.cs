/*
 * Data-only struct of one Vector2 and seven integer fields, all of which are zero in a default
 * instance.
 */
using Microsoft.Xna.Framework;
using System;

namespace Blockhead
{
    public struct Object
    {
        public Vector2 v;
        public int dir;
        public int gx;
        public int gy;
        public int frame;
        public int last_frame;
        public int count;
        public int delay;
    }
}
