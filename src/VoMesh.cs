/*
 * Base for components that build their mesh procedurally and only do work when something changed.
 * Register calls set a pending flag and re-enable the component. The next LateUpdate rebuilds the
 * mesh and/or colours, then disables the component again while autoDisable is true. Subclasses
 * override RebuildMesh to fill the fresh mesh made by the base call and pass it to UseMesh, and
 * override RebuildColors. In the editor, OnValidate defers a full ForceUpdate by one frame.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class VoMesh : MonoBehaviour {

    protected Mesh mesh;
    public MeshRenderer meshRenderer { get; protected set; }
    public MeshFilter meshFilter { get; protected set; }

    RectTransform useRect;
    bool _hasRectTransform;
    protected bool hasRectTransform {
        get {
            return _hasRectTransform;
        }

        set {
            if (value) {
                useRect = GetComponent<RectTransform>();
            }
            _hasRectTransform = value;
        }
    }

    /// <summary>
    /// Both flags start true so the first LateUpdate builds everything.
    /// </summary>
    protected bool pendingMeshChange = true;
    protected bool pendingColorChange = true;
    protected bool autoDisable = true;

    public virtual void Awake() {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
    }

    public virtual void OnEnable() {
        if (meshFilter.sharedMesh == null) {
            RebuildMesh();
        }
    }

    private void OnValidate()
    {
        if (Application.isPlaying) {
            return;
        }

        if (!enabled) {
            return;
        }

        if (!gameObject.activeInHierarchy) {
            return;
        }

        // Postpones the rebuild by one frame through a coroutine instead of running it inside
        // OnValidate.
        StartCoroutine(ForceUpdateCo());
    }

    System.Collections.IEnumerator ForceUpdateCo() {
        yield return null;
        ForceUpdate();
    }

    protected void RegisterMeshChange() {
        pendingMeshChange = true;
        enabled = true;
    }

    protected void RegisterColorChange() {
        pendingColorChange = true;
        enabled = true;
    }

    [ContextMenu("Force Update")]
    public void ForceUpdate() {
        RegisterMeshChange();
        RegisterColorChange();
        enabled = true;

        // Calls LateUpdate directly so the rebuild happens now rather than next frame.
        LateUpdate();
    }



    private void LateUpdate() {
        if (pendingMeshChange) {
            RebuildMesh();
        }

        if (pendingColorChange) {
            RebuildColors();
        }

        if (autoDisable) {
            enabled = false;
        }
    }

    /// <summary>
    /// Destroys both the filter's current mesh and the cached one before making an empty
    /// replacement, so rebuilds do not accumulate meshes.
    /// </summary>
    protected virtual void RebuildMesh() {
        if (meshFilter.sharedMesh) {
            DestroyImmediate(meshFilter.sharedMesh);
        }

        if (mesh) {
            DestroyImmediate(mesh);
        }


        mesh = new Mesh();
        pendingMeshChange = false;
    }

    protected void UseMesh(Mesh mesh) {
        meshFilter.sharedMesh = mesh;
        // Passing false keeps the CPU copy of the mesh readable after the upload.
        mesh.UploadMeshData(false);
    }

    public virtual void RebuildColors() {
        pendingColorChange = false;
    }

}
