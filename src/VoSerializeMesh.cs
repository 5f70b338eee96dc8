/*
 * Stores a mesh's data in serialized arrays and rebuilds the mesh from them, so the shape is kept
 * with the scene or prefab. SaveMesh copies from whatever mesh the MeshFilter currently shows and
 * sets savedMesh. ClearMesh empties the arrays and clears the flag.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteAlways]
public class VoSerializeMesh : VoMesh {
    [Header("Serializer")]
    public bool savedMesh = false;

    [HideInInspector] public Vector3[] vertices;
    [HideInInspector] public int[] triangles;
    [HideInInspector] public Vector3[] normals;
    [HideInInspector] public Color[] colors;
    [HideInInspector] public Vector2[] uv;

    protected override void RebuildMesh() {
        // With nothing saved, the rebuild is skipped entirely and the filter's current mesh stays
        // in place.
        if (!savedMesh) {
            return;
        }

        base.RebuildMesh();

        mesh.MarkDynamic();

        // Vertices are assigned before triangles so the indices refer to existing vertices.
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.colors = colors;

        mesh.RecalculateBounds();

        UseMesh(mesh);

        RebuildColors();

    }

    [ContextMenu("Save Mesh")]
    public void SaveMesh() {
        var mesh = GetComponent<MeshFilter>().sharedMesh;
        vertices = mesh.vertices;
        triangles = mesh.triangles;
        uv = mesh.uv;
        normals = mesh.normals;
        colors = mesh.colors;

        savedMesh = true;
    }

    [ContextMenu("Clear Mesh")]
    public void ClearMesh() {
        savedMesh = false;

        vertices = new Vector3[0];
        triangles = new int[0];
        normals = new Vector3[0];
        colors = new Color[0];
        uv = new Vector2[0];
    }
}
