/*
 * Data-only struct with three Vector2 fields and an integer frame.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public struct Conveyor
    {
        public Vector2 v1;
        public Vector2 v2;
        public Vector2 v3;
        public int frame;
    }
}
