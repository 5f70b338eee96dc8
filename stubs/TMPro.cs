// Stand-in for TextMeshPro (TMPro): a text keeps its settings, and ForceMeshUpdate lays it out
// as one quad, fontSize / 10 high and half that wide per character, centred on the object.
using UnityEngine;

namespace TMPro {
    public class TMP_FontAsset : Object {
    }

    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class TextMeshPro : MonoBehaviour {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public Color color { get; set; } = Color.white;
        public Material fontSharedMaterial { get; set; }

        public Renderer renderer => GetComponent<MeshRenderer>();

        public int sortingOrder {
            get => renderer.sortingOrder;
            set => renderer.sortingOrder = value;
        }

        public int sortingLayerID {
            get => renderer.sortingLayerID;
            set => renderer.sortingLayerID = value;
        }

        /// <summary>The laid-out text's box in local space.</summary>
        public Bounds bounds {
            get {
                var mesh = GetComponent<MeshFilter>().sharedMesh;
                return mesh == null ? new Bounds() : mesh.bounds;
            }
        }

        public void ForceMeshUpdate() {
            var height = fontSize / 10f;
            var halfWidth = height * 0.25f * (text ?? "").Length;
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-halfWidth, -height / 2f), new Vector3(-halfWidth, height / 2f), new Vector3(halfWidth, height / 2f), new Vector3(halfWidth, -height / 2f) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            GetComponent<MeshFilter>().sharedMesh = mesh;
        }
    }
}
