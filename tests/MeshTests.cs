using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MeshTests
{
    /// <summary>
    /// The z of (b - a) x (c - a), which is negative when a, b, c run clockwise in the x-y plane.
    /// </summary>
    static float Cross(Vector3 a, Vector3 b, Vector3 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

    static bool Inside(List<Vector2> polygon, Vector2 p)
    {
        var inside = false;
        // Even-odd ray casting; j trails i, so the closing edge from the last point to the first
        // is tested too.
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            var a = polygon[i];
            var b = polygon[j];
            // The first test requires a.y and b.y to differ, so the division never divides by
            // zero.
            if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
        }
        return inside;
    }

    [Fact]
    public void GeneratorBuildsAMeshWhoseFrontFacesTheCamera()
    {
        Host.Start();
        var material = new Material(Shader.Find("Sprites/Default"));
        var go = new GameObject("shape");
        var square = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2) };

        var gen = MeshGenerator.CreateGenerator(go, square, material);

        Assert.Same(gen.mesh, go.GetComponent<MeshFilter>().sharedMesh);
        Assert.Same(material, gen.meshRenderer.sharedMaterial);
        var verts = gen.mesh.vertices;
        var tris = gen.mesh.triangles;
        Assert.Equal(4, verts.Length);
        Assert.Equal(6, tris.Length);
        // A camera looking along +z sees clockwise triangles: their z cross product is negative.
        for (var i = 0; i < tris.Length; i += 3) Assert.True(Cross(verts[tris[i]], verts[tris[i + 1]], verts[tris[i + 2]]) < 0);
        Assert.Contains(new Vector2(1, 1), gen.mesh.uv);
        // Vector3.back is -z, facing a camera that looks along +z.
        Assert.All(gen.mesh.normals, n => Assert.Equal(Vector3.back, n));

        gen.colorVertexes = true;
        gen.color = Color.red;
        gen.RefreshColor();
        gen.generateUv4 = true;
        gen.uv4 = new Vector2(2, 3);
        gen.RefreshData();
        Assert.All(gen.mesh.colors, c => Assert.Equal(Color.red, c));
        Assert.All(gen.mesh.uv4, uv => Assert.Equal(new Vector2(2, 3), uv));
        // uv3 was never switched on, so it stays empty.
        Assert.Empty(gen.mesh.uv3);

        // A second call on the same object returns the existing generator.
        Assert.Same(gen, MeshGenerator.CreateGenerator(go, square, material));
    }

    [Fact]
    public void ConcaveOutlinesAreCoveredExactlyInEitherWinding()
    {
        Host.Start();
        // A square with a V cut from its top down to (2, 1), which lies inside the triangle of the
        // first corner's neighbours; its area is 10.
        var notched = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(2, 1), new Vector2(0, 4) };
        var reversed = Enumerable.Reverse(notched).ToList();
        foreach (var outline in new[] { notched, reversed })
        {
            var gen = MeshGenerator.CreateGenerator(new GameObject(), new List<Vector2>(outline), null);
            var verts = gen.mesh.vertices;
            var tris = gen.mesh.triangles;
            var area = 0f;
            for (var i = 0; i < tris.Length; i += 3)
            {
                var cross = Cross(verts[tris[i]], verts[tris[i + 1]], verts[tris[i + 2]]);
                Assert.True(cross < 0);
                // The cross product is twice the signed area and is negative here, so subtracting
                // half of it adds a positive area.
                area -= cross / 2;
                // Each centroid must lie inside the outline, so no triangle can cover the notch.
                Assert.True(Inside(outline, (verts[tris[i]] + verts[tris[i + 1]] + verts[tris[i + 2]]) / 3));
            }
            Assert.Equal(10f, area, 3);
        }
    }

    [Fact]
    public void FewerThanThreePointsWarnAndClearTheMesh()
    {
        var logs = Host.Start();
        var gen = MeshGenerator.CreateGenerator(new GameObject("line"), new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) }, null);
        Assert.NotNull(gen.meshFilter.sharedMesh);

        // The outline is edited directly, so only Generate sees that two points are left; it then
        // drops the mesh.
        gen.outline.RemoveAt(2);

        Assert.False(gen.Generate());
        Assert.Null(gen.meshFilter.sharedMesh);
        Assert.Contains(logs, l => l.type == LogType.Warning && l.text.Contains("less than three points"));
    }

    [Fact]
    public void OddNegativeScaleIsFixedKeepingTheWorldOutline()
    {
        Host.Start();
        var go = new GameObject("flipped");
        go.transform.position = new Vector3(5, 1, 0);
        go.transform.localScale = new Vector3(1, -1, 1);
        var gen = go.AddComponent<MeshGenerator>();
        gen.outline = new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) };
        var world = gen.globalOutline;
        // With y scale -1 and position (5, 1), the local point (0, 1) lands at (5, 0).
        Assert.Equal(new Vector2(5, 0), world[2]);
        Assert.Equal(new Vector2(0, 1), gen.outline[2]);

        gen.autoFixOddNegatives = true;
        gen.Generate();

        // The flip is removed from the scale and the outline is rewritten, so the world outline
        // stays the same.
        Assert.Equal(Vector3.one, go.transform.localScale);
        Assert.Equal(world, gen.globalOutline);
    }

    [Fact]
    public void RenderOrderSetsTheRendererAndTheEditorCopiesBetweenThem()
    {
        Host.Start();
        var go = new GameObject("sprite");
        var order = go.AddComponent<RenderOrder>();
        var renderer = go.GetComponent<MeshRenderer>();

        order.sortingLayer = "Front";
        order.orderInLayer = 4;
        Assert.Equal("Front", renderer.sortingLayerName);
        Assert.Equal(4, renderer.sortingOrder);

        renderer.sortingLayerName = "Back";
        renderer.sortingOrder = 2;
        // Reset copies the renderer's layer and order into the fields; OnValidate must not pull
        // the later renderer values back.
        Host.Call(order, "Reset");
        renderer.sortingLayerName = "Default";
        renderer.sortingOrder = 0;
        Host.Call(order, "OnValidate");
        Assert.Equal("Back", order.sortingLayer);
        Assert.Equal(2, order.orderInLayer);
    }

    class CountingMesh : VoMesh
    {
        public int meshBuilds;
        public int colorBuilds;

        protected override void RebuildMesh()
        {
            base.RebuildMesh();
            // Each rebuild hands over a new mesh; the one it replaces is destroyed, as checked at
            // the end.
            UseMesh(mesh);
            meshBuilds++;
        }

        public override void RebuildColors()
        {
            base.RebuildColors();
            colorBuilds++;
        }

        public void ChangeColor() => RegisterColorChange();
    }

    [Fact]
    public void VoMeshAppliesChangesInLateUpdateThenSleeps()
    {
        Host.Start();
        var vo = new GameObject("mesh").AddComponent<CountingMesh>();
        Assert.Equal(1, vo.meshBuilds);
        var first = vo.meshFilter.sharedMesh;

        Host.Frames(1);
        // The first LateUpdate builds the colours and then disables the component.
        Assert.Equal((1, 1), (vo.meshBuilds, vo.colorBuilds));
        Assert.False(vo.enabled);

        vo.ChangeColor();
        // Registering a change enables the component again, so the next LateUpdate applies it.
        Assert.True(vo.enabled);
        Host.Frames(2);
        Assert.Equal((1, 2), (vo.meshBuilds, vo.colorBuilds));
        Assert.False(vo.enabled);

        vo.ForceUpdate();
        // ForceUpdate rebuilds both at once, without waiting for a frame, and leaves the component
        // disabled.
        Assert.Equal((2, 3), (vo.meshBuilds, vo.colorBuilds));
        Assert.False(vo.enabled);
        // Unity's == reports the replaced mesh as destroyed.
        Assert.True(first == null);
    }

    [Fact]
    public void SerializedMeshIsSavedRebuiltAndCleared()
    {
        Host.Start();
        var go = new GameObject("saved");
        var gen = MeshGenerator.CreateGenerator(go, new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }, null);
        var saved = go.AddComponent<VoSerializeMesh>();
        saved.SaveMesh();
        Assert.True(saved.savedMesh);

        go.GetComponent<MeshFilter>().sharedMesh = null;
        saved.ForceUpdate();

        var rebuilt = go.GetComponent<MeshFilter>().sharedMesh;
        // The saved arrays are rebuilt into a new mesh with equal data.
        Assert.NotSame(gen.mesh, rebuilt);
        Assert.Equal(gen.mesh.vertices, rebuilt.vertices);
        Assert.Equal(gen.mesh.triangles, rebuilt.triangles);
        Assert.Equal(gen.mesh.uv, rebuilt.uv);

        saved.ClearMesh();
        Assert.False(saved.savedMesh);
        Assert.Empty(saved.vertices);
        Assert.Empty(saved.triangles);
        // ClearMesh empties only the saved arrays; the mesh in the filter stays.
        Assert.Same(rebuilt, go.GetComponent<MeshFilter>().sharedMesh);
    }
}
