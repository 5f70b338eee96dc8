using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker;
using DG.Tweening;
using RSG;
using UnityAsync;
using UnityEngine;
using Xunit;

public class ReactionTests
{
    [Fact]
    public void TreeResolvesDepthFirstWaitingForEachReaction()
    {
        var logs = Host.Start();
        var tree = new ReactionTree();
        var order = new List<string>();
        Promise pending = null;
        var waitEnds = 0f;
        tree.Add(() =>
        {
            order.Add("hit");
            tree.Add(() => order.Add("stagger"), "stagger");
            tree.Add(() => { order.Add("knockback"); waitEnds = Time.time + 0.5f; }, 0.5f, "knockback");
        }, "hit");
        tree.Add(async () =>
        {
            order.Add("animate");
            await Await.Seconds(0.2f);
            order.Add("animated");
        }, "animate");
        tree.Add(() =>
        {
            order.Add("prompt");
            return pending = new Promise();
        }, "prompt");
        tree.Add(() => order.Add("end turn"), "end turn");

        var resolving = tree.Resolve();
        Assert.Equal(new[] { "hit", "stagger", "knockback" }, order);
        Host.Until(() => order.Count > 3);
        Assert.True(Time.time >= waitEnds);
        Assert.Equal("animate", order[3]);

        Host.Until(() => order.Contains("prompt"));
        Assert.Equal("animated", order[4]);
        Host.Frames(5);
        Assert.False(resolving.IsCompleted);
        pending.Resolve();
        Host.Until(() => resolving.IsCompleted);
        Assert.Equal("end turn", order[6]);
        Assert.Contains(logs, l => l.text.StartsWith("┖ hit\n"));
        Assert.Contains(logs, l => l.text.StartsWith("    ┖ knockback\n"));
        Assert.Contains(logs, l => l.text.StartsWith("┖ end turn\n"));
    }

    [Fact]
    public void FailingReactionRethrowsOrIsHandled()
    {
        var logs = Host.Start();
        var tree = new ReactionTree();
        tree.Add((Action)(() => throw new InvalidOperationException("boom")), "explode");
        var promise = new Promise();
        Exception rejected = null;
        promise.Catch(e => rejected = e);

        var rethrown = tree.Resolve(false, promise);
        Assert.Equal("boom", rethrown.Exception.InnerException.Message);
        Assert.Equal("boom", rejected.Message);
        var ranAfter = false;
        tree.Add(() => ranAfter = true, "after");
        tree.Resolve();
        Assert.True(ranAfter);

        Exception handled = null;
        tree = new ReactionTree();
        tree.onException = e => handled = e;
        tree.Add(() =>
        {
            var refused = new Promise();
            refused.Reject(new InvalidOperationException("refused"));
            return (IPromise)refused;
        }, "ask");
        var resolved = tree.Resolve(true);
        Host.Until(() => resolved.IsCompleted);
        Assert.True(resolved.IsCompletedSuccessfully);
        Assert.Equal("refused", handled.Message);
        Assert.Contains(logs, l => l.type == LogType.Error && l.text.Contains("refused"));

        Exception fromPromise = null;
        tree = new ReactionTree();
        tree.Add((Action)(() => throw new InvalidOperationException("late")), "late");
        tree.ResolveAsPromise(e => { fromPromise = e; return Task.CompletedTask; });
        Host.Until(() => fromPromise != null);
        Assert.Equal("late", fromPromise.Message);
    }

    [Fact]
    public void ClearStopsThePassAndEmptiesTheTree()
    {
        Host.Start();
        var tree = new ReactionTree();
        var order = new List<string>();
        tree.Add(() => order.Add("first"), 1f, "first");
        tree.Add(() => order.Add("second"), "second");
        var resolving = tree.Resolve();
        Assert.True(tree.isResolving);

        var clearing = tree.Clear();
        Host.Until(() => clearing.IsCompleted && resolving.IsCompleted);
        Assert.False(tree.isResolving);

        var again = tree.Resolve();
        Host.Frames(3);
        Assert.True(again.IsCompleted);
        Assert.Equal(new[] { "first" }, order);
    }

    static async Task WaitFor(Tween tween) => await new WaitForTween(tween);

    [Fact]
    public void WaitForTweenResumesWhenTheTweenFinishesOrIsKilled()
    {
        Host.Start();
        var group = new GameObject("overlay").AddComponent<CanvasGroup>();
        group.alpha = 0f;

        var fading = WaitFor(group.DOFade(1f, 0.5f));
        Host.Frames(10);
        Assert.False(fading.IsCompleted);
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        Host.Until(() => fading.IsCompleted);
        Assert.Equal(1f, group.alpha);
        Assert.True(Time.time >= 0.5f);

        var killed = group.DOFade(0f, 5f);
        killed.Kill();
        Assert.True(WaitFor(killed).IsCompleted);
    }
}
