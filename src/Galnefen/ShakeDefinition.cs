using System;
using UnityEngine;

namespace Galnefen {
    /// <summary>
    /// A shake for VoShake. A duration of 0 shakes for one frame; the curve scales a timed shake
    /// over its progress.
    /// </summary>
    [Serializable]
    public class ShakeDefinition {
        public float amplitude;
        public float duration;
        public float frequency;
        public AnimationCurve curve;
        public bool shakeHorizontal;
        public bool shakeVertical;
    }
}
