/*
 * Pairs one Vector2 with an integer block value and has no behavior.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public struct Next_Block
    {
        public Vector2 v;
        public int block;
    }
}
