using System.Reflection;
using BeastBreaker;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// The host's part of the start, as Unity's build and loader would do it.
/// </summary>
public static class Boot
{
    public static readonly string[] sceneNames = { "MainMenu", "Battle", "Expedition", "HomeBase", "Loading", "IntroScene" };

    /// <summary>
    /// Puts each scene in the content catalogue at "Scenes/name", holding the component that
    /// receives the SceneData.
    /// </summary>
    public static void RegisterScenes()
    {
        foreach (var name in sceneNames)
        {
            var root = PlayerLoop.NewAsset(name);
            root.AddComponent<SceneBootstrapper>();
            Addressables.RegisterScene("Scenes/" + name, root);
        }
    }

    /// <summary>
    /// The boot scene's object: the SceneTransitioner with its LoadingOverlayView, whose fields
    /// are set before Awake runs, as Unity's loader sets serialized fields.
    /// </summary>
    public static SceneTransitioner CreateTransitioner()
    {
        var boot = new GameObject("SceneTransitioner");
        boot.SetActive(false);
        var transitioner = boot.AddComponent<SceneTransitioner>();
        var overlay = Child("LoadingOverlay", boot).AddComponent<LoadingOverlayView>();
        overlay.GetComponent<CanvasGroup>().alpha = 0f;
        var loadingSprite = Child("LoadingSprite", overlay.gameObject).AddComponent<CanvasGroup>();
        loadingSprite.alpha = 0f;
        SetField(overlay, "loadingSprite", loadingSprite);
        SetField(transitioner, "loadingOverlay", overlay);
        boot.SetActive(true);
        return transitioner;
    }

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
