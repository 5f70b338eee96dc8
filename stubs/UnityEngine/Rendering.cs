// Stand-in for Unity's meshes, renderers, materials, cameras and gizmos: they keep their data and
// do the arithmetic the scripts read back; no pixels are drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Mesh : Object {
        private Vector3[] verticesField = new Vector3[0];
        private int[] trianglesField = new int[0];
        private Vector3[] normalsField = new Vector3[0];
        private Vector2[] uvField = new Vector2[0];
        private Vector2[] uv3Field = new Vector2[0];
        private Vector2[] uv4Field = new Vector2[0];
        private Vector2[] uv5Field = new Vector2[0];
        private Color[] colorsField = new Color[0];

        public Mesh() {
            name = "";
        }

        private static T[] Copy<T>(T[] array) => array == null ? new T[0] : (T[])array.Clone();

        public Vector3[] vertices { get => Copy(verticesField); set => verticesField = Copy(value); }
        public Vector3[] normals { get => Copy(normalsField); set => normalsField = Copy(value); }
        public Vector2[] uv { get => Copy(uvField); set => uvField = Copy(value); }
        public Vector2[] uv3 { get => Copy(uv3Field); set => uv3Field = Copy(value); }
        public Vector2[] uv4 { get => Copy(uv4Field); set => uv4Field = Copy(value); }
        public Vector2[] uv5 { get => Copy(uv5Field); set => uv5Field = Copy(value); }
        public Color[] colors { get => Copy(colorsField); set => colorsField = Copy(value); }

        /// <summary>An index past the vertices logs an error and keeps the old triangles.</summary>
        public int[] triangles {
            get => Copy(trianglesField);
            set {
                foreach (var index in Copy(value)) {
                    if (index < 0 || index >= verticesField.Length) {
                        Debug.LogError($"Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: {value.Length}, VertexCount: {verticesField.Length}");
                        return;
                    }
                }
                trianglesField = Copy(value);
            }
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds() {
            if (verticesField.Length == 0) {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(verticesField[0], Vector3.zero);
            foreach (var v in verticesField) b.Encapsulate(v);
            bounds = b;
        }

        public void MarkDynamic() {
        }

        /// <summary>
        /// Does nothing, so the mesh stays readable here; in Unity, passing true frees the CPU-side
        /// copy, and later reads of vertices or triangles fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) {
        }
    }

    public class Shader : Object {
        /// <summary>
        /// Always returns a new Shader carrying the given name, even a name no shader has; Unity
        /// returns null when no shader by that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object {
        public Shader shader { get; set; }

        public Material(Shader shader) {
            this.shader = shader;
            name = shader?.name;
        }
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component {
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public string sortingLayerName {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        /// <summary>The world-space box around the mesh in this object's MeshFilter.</summary>
        public Bounds bounds {
            get {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (var i = 0; i < 8; i++) {
                    var corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer {
    }

    /// <summary>Layers are numbered as their names are first met; "Default" is 0.</summary>
    public struct SortingLayer {
        private static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name) {
            var id = names.IndexOf(name);
            if (id < 0) {
                names.Add(name);
                id = names.Count - 1;
            }
            return id;
        }

        internal static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
    }

    /// <summary>An orthographic camera over a screen of pixelWidth x pixelHeight.</summary>
    public class Camera : Behaviour {
        public float orthographicSize { get; set; } = 5f;
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// Always projects as an orthographic camera; a Unity Camera added with AddComponent starts
        /// out perspective, and there this mapping would not hold.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f * pixelWidth, (local.y / orthographicSize + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * orthographicSize * aspect, (position.y / pixelHeight * 2f - 1f) * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public static class Gizmos {
        public static Color color { get; set; }

        /// <summary>
        /// Draws and records nothing; Unity draws the line in the Scene view when this is called
        /// from OnDrawGizmos.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) {
        }
    }
}

namespace UnityEngine.UI {
    public class Image : MonoBehaviour {
        public float alphaHitTestMinimumThreshold { get; set; }
    }
}

namespace UnityEngine {
    public class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
    }
}
