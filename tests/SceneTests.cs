using System.Collections.Generic;
using BeastBreaker;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using Galnefen;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SceneTests
{
    static string ActiveScene => SceneManager.GetActiveScene().name;

    static SceneTransitioner Boot(out LoadingOverlayView overlay)
    {
        global::Boot.RegisterScenes();
        var transitioner = global::Boot.CreateTransitioner();
        overlay = transitioner.GetComponentInChildren<LoadingOverlayView>();
        return transitioner;
    }

    static SceneData Received() => Object.FindObjectOfType<SceneBootstrapper>().sceneData;

    static void Settle(SceneTransitioner transitioner, LoadingOverlayView overlay, string scene) =>
        Host.Until(() => ActiveScene == scene && transitioner.sceneIsSetUp && overlay.isClosed && !GalnefenInput.I.isDisabled);

    [Fact]
    public void TransitionFadesLoadsHandsOnTheDataAndUnloadsTheLeftGroup()
    {
        var logs = Host.Start();
        var transitioner = Boot(out var overlay);
        var events = new List<string>();
        transitioner.onPreTransitionToScene += id => events.Add("pre " + id);
        transitioner.onPostTransitionToScene += id => events.Add("post " + id);

        transitioner.TransitionToScene(SceneID.MainMenu, "new game");
        Assert.True(GalnefenInput.I.isDisabled);
        var maxAlpha = 0f;
        var group = overlay.GetComponent<CanvasGroup>();
        Host.Until(() =>
        {
            maxAlpha = Mathf.Max(maxAlpha, group.alpha);
            return ActiveScene == "MainMenu" && transitioner.sceneIsSetUp && overlay.isClosed && !GalnefenInput.I.isDisabled;
        });
        Assert.Equal(1f, maxAlpha);
        Assert.Equal(0f, group.alpha);
        Assert.Equal("new game", Received().GetData<string>());
        Assert.Equal(SceneID.None, Received().previousScene);

        Addressables.Register("Menu/Logo", new Material(Shader.Find("UI/Default")));
        AssetManager.I.Load<Material>("Menu/Logo", AssetGroup.MainMenu);
        var menu = Object.FindObjectOfType<SceneBootstrapper>();
        transitioner.TransitionToScene(SceneID.Battle, new SceneData(3));
        Settle(transitioner, overlay, "Battle");

        Assert.True(menu == null);
        Assert.True(transitioner != null);
        Assert.Equal(SceneID.MainMenu, Received().previousScene);
        Assert.Equal(3, Received().GetData<int>());
        Assert.Equal(new[] { "pre MainMenu", "post MainMenu", "pre Battle", "post Battle" }, events);
        Assert.Contains(logs, l => l.text.Contains("Unloaded 1 asset from \"MainMenu\" asset group while transitioning to \"Battle\" scene"));
        Assert.DoesNotContain("Menu/Logo", AssetManager.I.GetAssetStatusDebugString());
    }

    [Fact]
    public void ImmediateTransitionSkipsTheOverlay()
    {
        Host.Start();
        var transitioner = Boot(out var overlay);
        var group = overlay.GetComponent<CanvasGroup>();

        transitioner.TransitionToScene(SceneID.MainMenu, new SceneData(), true);
        for (var i = 0; i < 5; i++)
        {
            Host.Frames(1);
            Assert.Equal(0f, group.alpha);
        }
        Settle(transitioner, overlay, "MainMenu");
        Assert.True(overlay.isClosed);
    }

    [Fact]
    public void SecondTransitionCancelsOneStillSettingUp()
    {
        var logs = Host.Start();
        var transitioner = Boot(out var overlay);
        Addressables.RegisterScene("Scenes/Battle", PlayerLoop.NewAsset("Arena"));

        transitioner.TransitionToScene(SceneID.Battle);
        Host.Until(() => ActiveScene == "Battle" && !transitioner.sceneIsSetUp);
        transitioner.TransitionToScene(SceneID.MainMenu, "back");
        Settle(transitioner, overlay, "MainMenu");

        Assert.Contains(logs, l => l.type == LogType.Warning && l.text.Contains("Canceling current scene transition to transition to \"MainMenu\" scene from \"Battle\" scene"));
        Assert.Contains(logs, l => l.type == LogType.Warning && l.text.Contains("Transition to \"Battle\" scene was cancelled while it was setting up"));
        Assert.Equal("back", Received().GetData<string>());
        Assert.Equal(SceneID.Battle, Received().previousScene);
    }

    [Fact]
    public void SecondTransitionWhileTheFirstOpensTheOverlayRunsAfterIt()
    {
        var logs = Host.Start();
        var transitioner = Boot(out var overlay);

        transitioner.TransitionToScene(SceneID.Battle);
        Host.Frames(2);
        transitioner.TransitionToScene(SceneID.MainMenu, "back");
        Settle(transitioner, overlay, "MainMenu");

        Assert.Equal("back", Received().GetData<string>());
        Assert.Contains(logs, l => l.type == LogType.Exception && l.text.Contains("Transition to \"Battle\" scene cancelled right before the loading overlay could even open fully"));
    }

    static void SettleCleanly(SceneTransitioner transitioner, LoadingOverlayView overlay, string scene, List<(LogType type, string text)> logs)
    {
        Settle(transitioner, overlay, scene);
        Host.Frames(30);
        Assert.Equal(0f, overlay.GetComponent<CanvasGroup>().alpha);
        Assert.True(overlay.isClosed && !overlay.isOpen && !GalnefenInput.I.isDisabled);
        Assert.DoesNotContain(logs, l => l.type == LogType.Error || l.type == LogType.Exception);
    }

    [Fact]
    public void ImmediateTransitionWhileAnEarlierOneSetsUpEndsTheEarlierCall()
    {
        var logs = Host.Start();
        var transitioner = Boot(out var overlay);
        Addressables.RegisterScene("Scenes/Battle", PlayerLoop.NewAsset("Arena"));

        transitioner.TransitionToScene(SceneID.Battle);
        Host.Until(() => ActiveScene == "Battle" && !transitioner.sceneIsSetUp);
        transitioner.TransitionToScene(SceneID.MainMenu, new SceneData(), true);
        SettleCleanly(transitioner, overlay, "MainMenu", logs);
    }

    [Fact]
    public void TransitionWhileTheOverlayClosesOpensItAgainAndClosesItAfter()
    {
        var logs = Host.Start();
        var transitioner = Boot(out var overlay);

        transitioner.TransitionToScene(SceneID.MainMenu);
        Host.Until(() => overlay.isClosing);
        transitioner.TransitionToScene(SceneID.Battle);
        SettleCleanly(transitioner, overlay, "Battle", logs);
    }

    [Fact]
    public void SceneBookkeeping()
    {
        var logs = Host.Start();
        var transitioner = Boot(out var overlay);
        Assert.Equal(SceneID.None, transitioner.GetCurrentSceneID());

        transitioner.TransitionToScene(SceneID.Home);
        Settle(transitioner, overlay, "HomeBase");
        Assert.Equal(SceneID.Home, transitioner.GetCurrentSceneID());

        var again = transitioner.MarkSceneAsSetUp();
        Assert.True(again.IsCompleted);
        Assert.Contains(logs, l => l.type == LogType.Warning && l.text.Contains("Trying to mark scene as set up, but it was already true"));

        var data = new SceneData("first", new SceneData(7, new SceneData("nested")), 2.5f);
        Assert.Equal("first", data.GetData<string>());
        Assert.Equal(7, data.GetData<int>());
        Assert.Equal(2.5f, data.GetData<float>());
        Assert.Null(data.GetData<SceneData>());
        Assert.Equal(0L, data.GetData<long>());
    }

    [Fact]
    public void AlphaHitTestThresholdIsSetOnAwake()
    {
        Host.Start();
        var go = new GameObject("button");
        var image = go.AddComponent<Image>();
        go.AddComponent<UIImageAlphaTestThreshold>();
        Assert.Equal(0.5f, image.alphaHitTestMinimumThreshold);
    }
}
