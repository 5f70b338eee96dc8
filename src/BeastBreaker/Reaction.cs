using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RSG;

namespace BeastBreaker
{
    /// <summary>
    /// A node of the ReactionTree: its callback, the game time to wait after it, and the
    /// reactions added while it ran, which the tree resolves before its next sibling.
    /// </summary>
    public abstract class Reaction
    {
        public readonly Queue<Reaction> reactions = new Queue<Reaction>();
        public readonly Reaction parent;
        public readonly string description;
        public readonly UnityEngine.Object context;
        public readonly float waitSeconds;

        protected Reaction(float waitSeconds, Reaction parent, string description, UnityEngine.Object context)
        {
            this.waitSeconds = waitSeconds;
            this.parent = parent;
            this.description = description;
            this.context = context;
        }

        public abstract Task Resolve();
    }

    /// <summary>
    /// The root of a tree; it does nothing itself.
    /// </summary>
    public class BlankReaction : Reaction
    {
        public BlankReaction() : base(0, null, null, null)
        {
        }

        public override Task Resolve()
        {
            return Task.CompletedTask;
        }
    }

    public class SynchronousReaction : Reaction
    {
        private readonly Action callback;

        public SynchronousReaction(Action callback, float waitSeconds, Reaction parent, string description, UnityEngine.Object context)
            : base(waitSeconds, parent, description, context)
        {
            this.callback = callback;
        }

        public override Task Resolve()
        {
            callback();
            return Task.CompletedTask;
        }
    }

    public class AsynchronousReaction : Reaction
    {
        private readonly Func<Task> callback;

        public AsynchronousReaction(Func<Task> callback, float waitSeconds, Reaction parent, string description, UnityEngine.Object context)
            : base(waitSeconds, parent, description, context)
        {
            this.callback = callback;
        }

        public override Task Resolve()
        {
            return callback();
        }
    }

    /// <summary>
    /// Waits for the promise that its callback returns; a rejection fails the reaction.
    /// </summary>
    public class PromiseReaction : Reaction
    {
        private readonly Func<IPromise> callback;

        public PromiseReaction(Func<IPromise> callback, float waitSeconds, Reaction parent, string description, UnityEngine.Object context)
            : base(waitSeconds, parent, description, context)
        {
            this.callback = callback;
        }

        public override Task Resolve()
        {
            var source = new TaskCompletionSource<bool>();
            callback().Then(() => source.SetResult(true)).Catch(exception => source.SetException(exception));
            return source.Task;
        }
    }
}
