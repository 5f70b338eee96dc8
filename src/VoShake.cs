/*
 * Offsets an object's local position around a stored centre by summing the shake offsets queued
 * for the frame. Timed shakes run as coroutines that queue one offset per frame; instant shakes
 * queue a single offset. Update applies centre plus the sum and clears the list, so each queued
 * offset affects one frame and an idle shaker returns to the centre. Amplitudes are scaled by the
 * game's shake intensity setting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BeastBreaker;
using Galnefen;

public class VoShake : MonoBehaviour {

    Vector3 center;
    List<Vector3> offsets;

    float seedRandoX;
    float seedRandoY;


    public void Awake() {
        Recenter();
        offsets = new List<Vector3>();

        // Per-component phase seeds for ShakeInstant, so calling it every frame traces a
        // continuous sine over Time.time.
        seedRandoX = Random.value * 10f;
        seedRandoY = Random.value * 10f;

    }

    public void Recenter() {
        // Call this after moving the object by other means; otherwise Update keeps pulling it back
        // to the old centre.
        center = transform.localPosition;
    }

    void Update() {
        transform.localPosition = center + GetTotalOffset();
        offsets.Clear();
    }

    public void Shake(ShakeDefinition shakeDef, float magnitude = 1) {
        // A zero duration means a one-frame offset instead of a coroutine.
        if (shakeDef.duration == 0) {
            ShakeInstant(shakeDef.amplitude * magnitude, shakeDef.frequency, shakeDef.shakeHorizontal, shakeDef.shakeVertical);
        } else {
            Shake(shakeDef.amplitude * magnitude, shakeDef.duration, shakeDef.frequency, shakeDef.curve, shakeDef.shakeHorizontal, shakeDef.shakeVertical);
        }
    }

    public void Shake(float amplitude, float duration, float frequency, AnimationCurve curve, bool shakeHorizontal = true, bool shakeVertical = true) {
        StartCoroutine(ShakeCo(amplitude, duration, frequency, curve, shakeHorizontal, shakeVertical));
    }

    IEnumerator ShakeCo(float amplitude, float duration, float frequency, AnimationCurve curve, bool shakeHorizontal = true, bool shakeVertical = true) {

        float useAmplitude = amplitude * (SettingsController.I.state as BBSettings).game.shakeIntensity;

        var offset = new Vector3();
        var randoX = Random.value * 10f;
        var randoY = Random.value * 10f;

        var t = 0f;
        while (t < duration) {
            t += Time.deltaTime;
            // pct runs from 0 to 1 over the duration and picks the envelope from the curve. For
            // example, amplitude 2 with intensity 0.5 gives useAmplitude 1, and a curve value of
            // 0.25 at that moment caps the offset at 0.25.
            var pct = Mathf.Clamp01(t / duration);

            if (shakeHorizontal) {
                // frequency multiplies time inside Sin, so it is in radians per second. The random
                // start of up to 10 seconds keeps simultaneous shakes out of phase.
                offset.x = Mathf.Sin(((randoX + t) * frequency)) * useAmplitude;
            }

            if (shakeVertical) {
                offset.y = Mathf.Sin(((randoY + t) * frequency)) * useAmplitude;
            }

            offset = Vector2.Lerp(Vector2.zero, offset, curve.Evaluate(pct));

            offsets.Add(offset);

            yield return null;
        }
    }

    public void ShakeInstant(float amplitude, float frequency, bool shakeHorizontal = true, bool shakeVertical = true) {
        float useAmplitude = amplitude * (SettingsController.I.state as BBSettings).game.shakeIntensity;

        var offset = new Vector3();
        if (shakeHorizontal) {
            offset.x = Mathf.Sin(((seedRandoX + Time.time) * frequency)) * useAmplitude;
        }

        if (shakeVertical) {
            offset.y = Mathf.Sin(((seedRandoY + Time.time) * frequency)) * useAmplitude;
        }

        offsets.Add(offset);
    }

    Vector3 GetTotalOffset() {
        var offset = Vector3.zero;

        foreach (var item in offsets) {
            offset += item;
        }

        return offset;
    }

}
