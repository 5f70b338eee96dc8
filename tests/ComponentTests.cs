/*
 * Exercises the game's MonoBehaviours on the host: SingletonManager creates its instance lazily,
 * either on a new object or from a Resources prefab named by the Prefab attribute; VoSingleton
 * takes an instance already in the scene, and a second copy destroys itself. VoShake offsets its
 * transform within the summed, intensity-scaled amplitudes and then returns to centre. VoStamp
 * grows, rises, fades and deactivates, stays inside optional bounds, and follows a world point
 * through a UI camera.
 */
using System;
using BeastBreaker;
using Galnefen;
using UnityEngine;
using Xunit;

public class ComponentTests
{
    class Lazy : SingletonManager<Lazy> { }

    [Prefab("Singletons/Prefabbed")]
    class Prefabbed : SingletonManager<Prefabbed> { public int value; }

    [Prefab("Singletons/Missing")]
    class MissingPrefab : SingletonManager<MissingPrefab> { }

    [Prefab("Singletons/Bare")]
    class BarePrefab : SingletonManager<BarePrefab> { }

    class Doomed : SingletonManager<Doomed> { }

    class InScene : VoSingleton<InScene> { }

    [Fact]
    public void LazySingletonIsMadeOnceOnANewObjectOrFromItsPrefab()
    {
        Host.Start();
        var lazy = Lazy.I;
        Assert.Equal("(singleton) ComponentTests+Lazy", lazy.name);
        Assert.Same(lazy, Lazy.Instance);
        Assert.Equal("DontDestroyOnLoad", lazy.gameObject.scene.name);

        var prefab = PlayerLoop.NewAsset("Prefabbed");
        prefab.AddComponent<Prefabbed>().value = 7;
        UnityEngine.Resources.Register("Singletons/Prefabbed", prefab);
        var made = Prefabbed.I;
        Assert.Equal(7, made.value);
        Assert.NotSame(prefab, made.gameObject);
        Assert.Same(made, Prefabbed.I);
    }

    [Fact]
    public void PrefabSingletonFailsWithoutItsResourceOrComponent()
    {
        Host.Start();
        // Assert.Throws needs the exact type, so these failures are plain Exception, not a
        // subclass.
        var missing = Assert.Throws<Exception>(() => MissingPrefab.I);
        Assert.Contains("unable to load the resource at Singletons/Missing", missing.Message);

        UnityEngine.Resources.Register("Singletons/Bare", PlayerLoop.NewAsset("Bare"));
        var bare = Assert.Throws<Exception>(() => BarePrefab.I);
        Assert.Contains("missing required component", bare.Message);
    }

    [Fact]
    public void LazySingletonIsNullOnceDestroyed()
    {
        Host.Start();
        UnityEngine.Object.Destroy(Doomed.I.gameObject);
        Host.Frames(1);
        Assert.Null(Doomed.I);
    }

    [Fact]
    public void SceneSingletonIsFoundAndASecondCopyDestroysItself()
    {
        Host.Start();
        var first = new GameObject("first").AddComponent<InScene>();
        Assert.Same(first, InScene.I);

        var second = new GameObject("second");
        second.AddComponent<InScene>();
        Host.Frames(1);

        // Unity's overloaded == treats a destroyed object as null, which a plain reference check
        // would not.
        Assert.True(second == null);
        Assert.Same(first, InScene.I);
    }

    /// <summary>
    /// The curve is constant 1, so every shake keeps its full amplitude of 0.5 for its whole
    /// duration.
    /// </summary>
    static ShakeDefinition Shake(float duration, bool horizontal, bool vertical) => new ShakeDefinition
    {
        amplitude = 0.5f, duration = duration, frequency = 13f, curve = AnimationCurve.Linear(0, 1, 1, 1),
        shakeHorizontal = horizontal, shakeVertical = vertical,
    };

    [Fact]
    public void ShakesSumWithinTheirAmplitudeAndReturnToCentre()
    {
        Host.Start();
        var center = new Vector3(1, 2, 0);
        var shaker = new GameObject("camera").AddComponent<VoShake>();
        shaker.transform.localPosition = center;
        shaker.Recenter();

        // A shake of duration 0 moves the object for one frame only; the bound of 1 on each axis
        // is amplitude 0.5 times the 2f argument.
        shaker.Shake(Shake(0, true, true), 2f);
        Host.Frames(1);
        var offset = shaker.transform.localPosition - center;
        Assert.NotEqual(Vector3.zero, offset);
        Assert.InRange(Mathf.Abs(offset.x), 0f, 1f);
        Assert.InRange(Mathf.Abs(offset.y), 0f, 1f);
        Host.Frames(1);
        Assert.Equal(center, shaker.transform.localPosition);

        (SettingsController.I.state as BBSettings).game.shakeIntensity = 0.5f;
        // Intensity 0.5 makes each shake 0.5 × 0.5 = 0.25, and each of the two shakes moves only
        // one axis, so each axis stays within 0.25.
        shaker.Shake(Shake(0.5f, true, false));
        shaker.Shake(Shake(0.5f, false, true));
        var both = false;
        for (var i = 0; i < 25; i++)
        {
            Host.Frames(1);
            offset = shaker.transform.localPosition - center;
            Assert.InRange(Mathf.Abs(offset.x), 0f, 0.25f);
            Assert.InRange(Mathf.Abs(offset.y), 0f, 0.25f);
            // Seeing both axes moved in one frame shows that the two shakes add together, not that
            // the second replaces the first.
            both |= offset.x != 0 && offset.y != 0;
        }
        Assert.True(both);
        Host.Frames(10);
        Assert.Equal(center, shaker.transform.localPosition);
    }

    [Fact]
    public void NoShakeAtIntensityZero()
    {
        Host.Start();
        var shaker = new GameObject("camera").AddComponent<VoShake>();
        (SettingsController.I.state as BBSettings).game.shakeIntensity = 0f;

        // At intensity 0 nothing moves, even with a 3f multiplier; the position stays at the
        // default local origin.
        shaker.Shake(Shake(0, true, true), 3f);
        shaker.Shake(Shake(0.2f, true, true), 3f);
        for (var i = 0; i < 10; i++)
        {
            Host.Frames(1);
            Assert.Equal(Vector3.zero, shaker.transform.localPosition);
        }
    }

    static VoStamp NewStamp()
    {
        var go = new GameObject("stamp");
        // VoStamp works through a TextMeshPro on its own object.
        go.AddComponent<TMPro.TextMeshPro>().text = "+25";
        return go.AddComponent<VoStamp>();
    }

    /// <summary>
    /// Over growTime the scale goes from 0 to 1 while the stamp rises moveDist; the fade follows
    /// over fadeTime.
    /// </summary>
    static StampInfo Info => new StampInfo { fontSize = 10, sortOrder = 3, sortingLayer = "Stamps", moveDist = 2, growTime = 0.5f, fadeTime = 0.5f };

    [Fact]
    public void StampGrowsRisesFadesAndDeactivates()
    {
        Host.Start();
        var stamp = NewStamp();

        stamp.Spawn(new Vector3(1, 1, 0), Color.red, Info, null);
        Assert.True(stamp.isAlive);
        Assert.Equal(Vector3.zero, stamp.transform.localScale);
        Assert.Equal(3, stamp.text.sortingOrder);
        // The stub numbers sorting layers as their names are first met, so the expected ID comes
        // from NameToID, not from a literal.
        Assert.Equal(SortingLayer.NameToID("Stamps"), stamp.text.sortingLayerID);

        Host.Frames(30);
        Host.Near(Vector3.one, stamp.transform.localScale);
        // After the growth time the stamp has risen moveDist 2, from y 1 to y 3, and is still
        // fully opaque.
        Host.Near(new Vector3(1, 3, 0), stamp.transform.position);
        Assert.Equal(1f, stamp.text.color.a);

        Host.Frames(15);
        Assert.InRange(stamp.text.color.a, 0.01f, 0.99f);
        Host.Until(() => !stamp.isAlive);
        Assert.False(stamp.gameObject.activeSelf);
        // Once finished, the object is inactive and the text keeps the spawn colour at alpha 0.
        Assert.Equal(VoHelp.Alpha(Color.red, 0), stamp.text.color);
    }

    [Fact]
    public void StampStaysInsideItsBounds()
    {
        Host.Start();
        var stamp = NewStamp();
        var bounds = new Rect(0, 0, 10, 5);

        // Spawned near the top-right corner of a 10 × 5 rectangle; after growing and rising, its
        // renderer box must still lie inside it, within 0.01.
        stamp.Spawn(new Vector3(9.9f, 4.9f, 0), Color.white, Info, bounds);
        Host.Frames(40);

        var box = stamp.text.renderer.bounds;
        Assert.InRange(box.min.x, -0.01f, 10f);
        Assert.InRange(box.max.x, 0f, 10.01f);
        Assert.InRange(box.min.y, -0.01f, 5f);
        Assert.InRange(box.max.y, 0f, 5.01f);
    }

    [Fact]
    public void UiStampFollowsItsWorldPoint()
    {
        Host.Start();
        var worldCam = new GameObject("world").AddComponent<Camera>();
        worldCam.transform.position = new Vector3(0, 0, -10);
        var uiCam = new GameObject("ui").AddComponent<Camera>();
        uiCam.transform.position = new Vector3(100, 0, -10);
        var stamp = NewStamp();
        stamp.worldCam = worldCam;
        stamp.uiCam = uiCam;

        stamp.Spawn(new Vector3(1, 1, 0), Color.white, Info, null);
        // Both cameras share the default size and screen, so the world point (1, 1) lands 100
        // units to the right, beside the UI camera at x 100.
        Host.Near(new Vector3(101, 1, 1), stamp.transform.position);
        Host.Frames(5);
        var before = stamp.transform.position;
        worldCam.transform.position += new Vector3(3, 0, 0);
        Host.Frames(1);
        // Moving the world camera 3 to the right moves the point's screen position left, so the
        // stamp's x drops by 3.
        Assert.Equal(before.x - 3, stamp.transform.position.x, 3);
    }
}
