using UnityEngine;

namespace Galnefen {
    public static class VoHelp {
        /// <summary>
        /// Ease-out from 0 to 1: fast at the start, slowing to a stop at 1.
        /// </summary>
        public static float SmoothOut(float t) {
            return 1f - (1f - t) * (1f - t);
        }

        public static Color Alpha(Color color, float alpha) {
            color.a = alpha;
            return color;
        }
    }
}
