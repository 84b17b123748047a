/*
 * Groups five Vector2 fields with seven integer fields in a data-only struct that has no methods,
 * so callers set and read every field directly.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public struct Chart
    {
        public Vector2 v;
        public Vector2 v0;
        public Vector2 v1;
        public Vector2 v2;
        public Vector2 v3;
        public int block0;
        public int block1a;
        public int block1b;
        public int block2a;
        public int block2b;
        public int arrow1;
        public int arrow2;
    }
}
