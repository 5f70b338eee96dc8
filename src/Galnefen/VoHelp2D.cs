using System.Collections.Generic;
using UnityEngine;

namespace Galnefen {
    public static class VoHelp2D {
        /// <summary>
        /// Triangulates a simple outline, convex or concave, in either winding, by ear clipping.
        /// Verts are the points at z = 0 facing back, uvs the points mapped into the outline's
        /// bounding box, and the triangles are wound counter-clockwise in XY.
        /// </summary>
        public static void ShapeToMesh(List<Vector2> shape, out Vector3[] verts, out Vector3[] normals, out int[] tris, out Vector2[] uvs) {
            int count = shape.Count;
            verts = new Vector3[count];
            normals = new Vector3[count];
            uvs = new Vector2[count];

            Vector2 min = shape[0];
            Vector2 max = shape[0];
            foreach (var p in shape) {
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
            }

            for (int i = 0; i < count; i++) {
                verts[i] = shape[i];
                normals[i] = Vector3.back;
                uvs[i] = new Vector2((shape[i].x - min.x) / (max.x - min.x), (shape[i].y - min.y) / (max.y - min.y));
            }

            // Walks the outline counter-clockwise, so a convex corner turns left.
            float area = 0;
            for (int i = 0; i < count; i++) {
                area += Cross(shape[i], shape[(i + 1) % count]);
            }
            var remaining = new List<int>();
            for (int i = 0; i < count; i++) {
                remaining.Add(area < 0 ? count - 1 - i : i);
            }

            var triangles = new List<int>();
            while (remaining.Count > 3) {
                bool clipped = false;
                for (int i = 0; i < remaining.Count && !clipped; i++) {
                    int a = remaining[(i + remaining.Count - 1) % remaining.Count];
                    int b = remaining[i];
                    int c = remaining[(i + 1) % remaining.Count];
                    if (IsEar(shape, remaining, a, b, c)) {
                        triangles.Add(a);
                        triangles.Add(b);
                        triangles.Add(c);
                        remaining.RemoveAt(i);
                        clipped = true;
                    }
                }
                if (!clipped) {
                    break;
                }
            }
            if (remaining.Count == 3) {
                triangles.AddRange(remaining);
            }
            tris = triangles.ToArray();
        }

        static float Cross(Vector2 a, Vector2 b) {
            return a.x * b.y - a.y * b.x;
        }

        /// <summary>
        /// A convex corner whose triangle holds no other point of the outline.
        /// </summary>
        static bool IsEar(List<Vector2> shape, List<int> remaining, int a, int b, int c) {
            Vector2 pa = shape[a], pb = shape[b], pc = shape[c];
            if (Cross(pb - pa, pc - pb) <= 0) {
                return false;
            }
            foreach (int i in remaining) {
                if (i == a || i == b || i == c) {
                    continue;
                }
                Vector2 p = shape[i];
                if (Cross(pb - pa, p - pa) >= 0 && Cross(pc - pb, p - pb) >= 0 && Cross(pa - pc, p - pc) >= 0) {
                    return false;
                }
            }
            return true;
        }
    }
}
