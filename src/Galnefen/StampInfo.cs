using System;
using TMPro;
using UnityEngine;

namespace Galnefen {
    /// <summary>
    /// How a VoStamp looks and moves: it grows over growTime while rising moveDist, then fades
    /// over fadeTime.
    /// </summary>
    [Serializable]
    public class StampInfo {
        public TMP_FontAsset font;
        public float fontSize;
        public Material fontMaterial;
        public int sortOrder;
        public string sortingLayer;
        public float moveDist;
        public float growTime;
        public float fadeTime;
    }
}
