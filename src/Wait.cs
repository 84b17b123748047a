/*
 * Counts calls toward a target: init arms it with a total, each counter call advances count, and
 * once count reaches total both flags clear.
 */
using Microsoft.Xna.Framework;

namespace Blockhead
{
    public class Wait
    {
        public bool activated;
        public bool running;
        public int count;
        public int total;

        public void init(int t)
        {
            activated = true;
            running = true;
            count = 0;
            total = t;
        }

        /// <summary>
        /// With init(3), the first three calls raise count to 3 and the fourth clears both flags
        /// while count stays at 3; with init(0), the first call clears them.
        /// </summary>
        public void counter()
        {
            if (activated == true)
            {
                if (count >= total)
                {
                    activated = false;
                    running = false;
                }
                else
                {
                    count++;
                }
            }
        }

        /// <summary>
        /// Clears both flags and count but keeps total, so counter does nothing until init is
        /// called again.
        /// </summary>
        public void reset()
        {
            activated = false;
            running = false;
            count = 0;
        }
    }
}
