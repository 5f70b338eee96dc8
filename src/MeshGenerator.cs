/*
 * Builds a flat mesh from a 2D outline of local points and shows it through the required
 * MeshFilter and MeshRenderer, in edit mode as well as play mode. Awake caches the MeshFilter that
 * Generate writes to, so Generate needs Awake to have run first. CreateGenerator adds or reuses
 * the component, sets outline and material, then generates. Generate replaces the previous mesh,
 * sizes the per-vertex buffers to the new vertex count and hands off to RefreshData. RefreshData
 * fills the colour and extra UV channels with one constant value each, and can be called alone
 * after changing color or the uv values once a mesh exists.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class MeshGenerator : MonoBehaviour {
    /// <summary>
    /// Points in local space; Generate needs at least three to build anything.
    /// </summary>
    public List<Vector2> outline;
    public Material material;

    public bool colorVertexes;
    [ShowIfBool("colorVertexes"), ColorUsage(true, true)]
    public Color color;

    private Color[] colors;


    public bool generateUv3;
    [ShowIfBool("generateUv3")]
    public Vector2 uv3;
    private Vector2[] uv3s;

    public bool generateUv4;
    [ShowIfBool("generateUv4")]
    public Vector2 uv4;
    private Vector2[] uv4s;

    public bool generateUv5;
    [ShowIfBool("generateUv5")]
    public Vector2 uv5;
    private Vector2[] uv5s;

    public bool autoFixOddNegatives;

    public bool generateOnAwake = true;

    public MeshFilter meshFilter { get; private set; }
    public Mesh mesh { get; private set; }
    public int vertCount { get; private set; }

    private MeshRenderer _meshRenderer;
    public MeshRenderer meshRenderer {
        get {
            if (_meshRenderer == null) {
                _meshRenderer = GetComponent<MeshRenderer>();
            }
            return _meshRenderer;
        }
    }

    public bool isOutlineValid {
        get {
            return outline != null && outline.Count >= 3;
        }
    }

    private RenderOrder _renderOrder;
    /// <summary>
    /// Fetches the sibling RenderOrder, adding one on first access if the object has none.
    /// </summary>
    public RenderOrder renderOrder {
        get {
            if (_renderOrder == null) {
                _renderOrder = GetComponent<RenderOrder>();
                if (_renderOrder == null) {
                    _renderOrder = gameObject.AddComponent<RenderOrder>();
                }
            }
            return _renderOrder;
        }
    }

    /// <summary>
    /// Returns a copy of outline with each point moved to world space; each result's z is dropped
    /// by the Vector2 conversion, and outline itself is left unchanged.
    /// </summary>
    public List<Vector2> globalOutline {
        get {
            List<Vector2> ol = new List<Vector2>(outline);
            for (int i = 0; i < ol.Count; i++) {
                ol[i] = transform.TransformPoint(ol[i]);
            }
            return ol;
        }
    }

    private void Awake() {
        meshFilter = GetComponent<MeshFilter>();

        // Skipped while outline is unset, as inside CreateGenerator, where AddComponent runs Awake
        // before the outline is assigned.
        if (generateOnAwake && isOutlineValid) {
            Generate();
        }
    }

    [ContextMenu("Force Regenerate")]
    public bool Generate() {
        if (!isOutlineValid) {
            Debug.LogWarning("Trying to build outline on " + name + ", but it has less than three points", this);
            // Clearing sharedMesh makes an invalid outline render nothing rather than a stale
            // shape.
            meshFilter.sharedMesh = null;
            return false;
        }

        // Handled only when y's sign differs from both x and z, e.g. lossy scale (1,-1,1). The
        // outline is baked to world space, local scale is reset and then set to the reciprocal of
        // the resulting lossy scale. Here local becomes (1,-1,1) and lossy becomes (1,1,1), and
        // the points are then taken back into local space. This rewrites outline and localScale
        // permanently.
        if (autoFixOddNegatives) {
            bool xySignsDiffer = Mathf.Sign(transform.lossyScale.x) != Mathf.Sign(transform.lossyScale.y);
            bool yzSignsDiffer = Mathf.Sign(transform.lossyScale.y) != Mathf.Sign(transform.lossyScale.z);
            if (xySignsDiffer && yzSignsDiffer) {
                for (int i = 0; i < outline.Count; i++) {
                    outline[i] = transform.TransformPoint(outline[i]);
                }
                transform.localScale = Vector3.one;
                transform.localScale = new Vector3(1 / transform.lossyScale.x, 1 / transform.lossyScale.y, 1 / transform.lossyScale.z);
                for (int i = 0; i < outline.Count; i++) {
                    outline[i] = transform.InverseTransformPoint(outline[i]);
                }
            }
        }

        Vector3[] verts;
        Vector3[] normals;
        int[] tris;
        Vector2[] uvs;
        Galnefen.VoHelp2D.ShapeToMesh(outline, out verts, out normals, out tris, out uvs);
        // Reversing the whole index array also reverses each triangle's three indices, which flips
        // the winding of every triangle.
        System.Array.Reverse(tris);

        // The previous mesh is destroyed so repeated Generate calls don't pile up meshes.
        if (mesh) {
            DestroyImmediate(mesh);
        }

        mesh = new Mesh();
        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.triangles = tris;
        mesh.uv = uvs;

        // The buffers match the new vertex count, so RefreshData can index them from 0 to
        // vertCount-1 after each regeneration.
        vertCount = verts.Length;
        colors = new Color[vertCount];
        uv3s = new Vector2[vertCount];
        uv4s = new Vector2[vertCount];
        uv5s = new Vector2[vertCount];

        RefreshData();

        mesh.RecalculateBounds();
        meshFilter.sharedMesh = mesh;
        meshRenderer.sharedMaterial = material;
        return true;
    }

    /// <summary>
    /// Reuses an existing generator on the object. AddComponent runs Awake, so meshFilter is set
    /// before Generate is called.
    /// </summary>
    public static MeshGenerator CreateGenerator(GameObject gameObject, List<Vector2> path, Material material) {
        var gen = gameObject.GetComponent<MeshGenerator>();
        if (gen == null) {
            gen = gameObject.AddComponent<MeshGenerator>();
        }

        gen.outline = path;
        gen.material = material;
        gen.Generate();

        return gen;
    }

    public void RefreshColor() {
        RefreshData();
    }

    /// <summary>
    /// Returns quietly before the first successful Generate. Each enabled channel gets one constant
    /// value for all vertices; a channel whose flag is off is not written, so the mesh keeps
    /// whatever it already held there.
    /// </summary>
    public void RefreshData() {
        if (mesh == null) {
            return;
        }

        if (colorVertexes) {
            for (int i = 0; i < vertCount; i++) {
                colors[i] = color;
            }
            mesh.colors = colors;
        }

        if (generateUv3) {
            for (int i = 0; i < vertCount; i++) {
                uv3s[i] = uv3;
            }
            mesh.uv3 = uv3s;
        }

        if (generateUv4) {
            for (int i = 0; i < vertCount; i++) {
                uv4s[i] = uv4;
            }
            mesh.uv4 = uv4s;
        }

        if (generateUv5) {
            for (int i = 0; i < vertCount; i++) {
                uv5s[i] = uv5;
            }
            mesh.uv5 = uv5s;
        }
    }
}
