/*
 * Shows one floating text stamp. Spawn styles the TextMeshPro from a StampInfo, places it, hides
 * it at zero scale and starts Float. Float waits a frame, then grows the text while lifting it by
 * moveDist, then fades its alpha to zero and deactivates the object with isAlive false. Positions
 * go through TranslatePos, which maps a world point into the UI camera's space when one is set.
 * ClampToBounds keeps the whole text inside an optional rectangle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Galnefen;
using UnityEngine.UI;

public class VoStamp : MonoBehaviour {

    private TextMeshPro _text;
    public TextMeshPro text {
        get {
            if (_text == null) {
                _text = GetComponent<TextMeshPro>();
            }
            return _text;
        }
    }

    public bool isAlive;
    public Camera worldCam;
    public Camera uiCam;

    public Bounds textBounds;

    public void Spawn(Vector3 pos, Color color, StampInfo info, Rect? bounds) {
        isAlive = true;
        gameObject.SetActive(true);
        transform.position = TranslatePos(pos);

        text.font = info.font;
        text.sortingOrder = info.sortOrder;
        text.sortingLayerID = SortingLayer.NameToID(info.sortingLayer);
        text.fontSize = info.fontSize;
        text.color = color;

        if (info.fontMaterial != null) {
            text.fontSharedMaterial = info.fontMaterial;
        }

        // Rebuilding the text mesh now makes text.bounds reflect the new font and size before
        // textBounds is measured.
        text.ForceMeshUpdate();
        textBounds = new Bounds();
        // World-space box of the text at its final, raised position. It is taken before the scale
        // is zeroed below, which would otherwise collapse it. Expand then grows each side by half
        // a unit.
        textBounds.SetMinMax(transform.TransformPoint(text.bounds.min + (Vector3.up * info.moveDist)), transform.TransformPoint(text.bounds.max + (Vector3.up * info.moveDist)));
        textBounds.Expand(Vector3.one);

        transform.localScale = Vector3.zero;

        StartCoroutine(Float(pos, color, info, bounds));
    }

    IEnumerator Float(Vector3 pos, Color color, StampInfo info, Rect? bounds) {

        yield return null;

        if (bounds.HasValue) {
            pos = ClampToBounds(pos, bounds);
        }

        float t = 0;
        while (t < info.growTime) {
            // Recomputed every frame so the stamp follows the world point if either camera moves.
            Vector3 startPos = TranslatePos(pos);
            t = t + Time.deltaTime;
            float p = VoHelp.SmoothOut(Mathf.Clamp01(t / info.growTime));
            transform.position = ClampToBounds(Vector3.Lerp(startPos, startPos + Vector3.up * info.moveDist, p), bounds);
            transform.localScale = Vector3.one * p;
            yield return null;
        }

        t = 0;
        while (t < info.fadeTime) {
            t = t + Time.deltaTime;
            float p = Mathf.Clamp01(t / info.fadeTime);
            text.color = VoHelp.Alpha(color, 1f - p);
            yield return null;
        }

        isAlive = false;

        gameObject.SetActive(false);
    }

    Vector3 TranslatePos(Vector3 pos) {
        if (uiCam == null) {
            return pos;
        }

        Vector3 screenPos = worldCam.WorldToScreenPoint(pos);
        // The screen point's z is its depth in front of worldCam; adding one and converting with
        // uiCam places the result at that depth plus one in front of uiCam.
        return uiCam.ScreenToWorldPoint(screenPos + Vector3.forward);
    }

    Vector3 ClampToBounds(Vector3 p, Rect? bounds) {

        if (bounds.HasValue) {
            var textBounds = text.renderer.bounds;
            var xext = textBounds.size.x / 2;
            var yext = textBounds.size.y / 2;

            // Keeps half the rendered size clear of each edge. For example, a rect spanning x 0 to
            // 10 with text 2 units wide limits the centre x to 1 through 9.
            p.x = Mathf.Clamp(p.x, bounds.Value.min.x + xext, bounds.Value.max.x - xext);
            p.y = Mathf.Clamp(p.y, bounds.Value.min.y + yext, bounds.Value.max.y - yext);
        }

        return p;
    }
    /// <summary>
    /// Outlines textBounds in the XY plane as a yellow rectangle.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        var p0 = (Vector2)textBounds.min ;
        var p1 = (Vector2)(textBounds.min + Vector3.right * textBounds.size.x);
        var p2 = (Vector2)textBounds.max;
        var p3 = (Vector2)(textBounds.max - Vector3.right * textBounds.size.x);

        Gizmos.DrawLine(p0, p1);
        Gizmos.DrawLine(p1, p2);
        Gizmos.DrawLine(p2, p3);
        Gizmos.DrawLine(p3, p0);
    }
}
