/*
 * Runs queued callbacks as a tree, depth first. Add enqueues a reaction on whichever reaction is
 * running at that moment, or on the root when none is, so callbacks added from inside a reaction
 * become its children and run before its remaining siblings. Resolve starts at most one pass at a
 * time, and every caller awaits that same task. Clear cancels the pass between reactions and drops
 * everything queued. A failure is either rejected and rethrown, or passed to HandleException,
 * which calls onException and logs it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RSG;
using UnityAsync;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BeastBreaker
{
    public class ReactionTree
    {
        /// <summary>
        /// Never resolved itself; its queue holds the top-level reactions, and Clear swaps in a
        /// fresh one to drop everything queued.
        /// </summary>
        private Reaction root = new BlankReaction();
        /// <summary>
        /// Log indentation level: -1 at the root, 0 for a top-level reaction, one more for each
        /// level below.
        /// </summary>
        private int depth = -1;
        private System.Text.StringBuilder logStringBuilder = new System.Text.StringBuilder();
        
        public Action<Exception> onException;

        private Task resolveTask;
        private CancellationTokenSource resolveTaskCancellationSource;
        /// <summary>
        /// The reaction being resolved or waited on during a pass, so Add attaches new reactions to
        /// it; set to null when a pass runs out of reactions or fails.
        /// </summary>
        private Reaction currentReaction;

        public bool isResolving => resolveTask != null && !resolveTask.IsCompleted;

        public async Task Resolve(bool handleExceptions = false, Promise promise = null)
        {
            // Start resolve task if there's no other resolve task running and some reactions in it
            bool startedResolving = false;
            // A pass starts only when none is running and the root has queued reactions; with an
            // empty root the call only resolves the promise.
            if (!isResolving && root.reactions.Count > 0)
            {
                resolveTaskCancellationSource = new CancellationTokenSource();
                CancellationToken token = resolveTaskCancellationSource.Token;
                // Stored before awaiting, so a Resolve call made while it runs sees isResolving
                // and joins this task instead of starting a second pass.
                resolveTask = ResolveAllRemainingReactions(token);
                startedResolving = true;
            }

            // But also, wait for the created or existing resolve task to complete anyway
            if (startedResolving || isResolving)
            {
                try
                {
                    await resolveTask;
                }
                catch (Exception exception)
                {
                    // With handleExceptions the failure is logged and swallowed, and the promise
                    // below is still resolved rather than rejected.
                    if (handleExceptions)
                        await HandleException(exception);
                    else
                    {
                        promise?.Reject(exception);
                        throw;
                    }
                }
                finally
                {
                    if (resolveTaskCancellationSource != null)
                    {
                        resolveTaskCancellationSource.Dispose();
                        resolveTaskCancellationSource = null;
                    }
                }
            }

            promise?.Resolve();
        }

        public IPromise ResolveAsPromise()
        {
            return ResolveAsPromise(HandleException);
        }

        public IPromise ResolveAsPromise(Func<Exception, Task> exceptionHandler)
        {
            var promise = new RSG.Promise();
            // The returned task is discarded, so a failure reaches the caller only as a rejection,
            // which Catch passes to the handler.
            _ = Resolve(false, promise);
            return promise.Catch(async exception => await exceptionHandler(exception));
        }

        public void Add(Action callback, string description, UnityEngine.Object context = null)
        {
            Add(callback, 0, description, context);
        }

        public void Add(Action callback, float waitSeconds, string description, UnityEngine.Object context = null)
        {
            // Inside a pass the new reaction becomes a child of the one running; otherwise it
            // waits in the root queue for the next Resolve.
            Reaction sourceReaction = currentReaction == null ? root : currentReaction;
            sourceReaction.reactions.Enqueue(new SynchronousReaction(callback, waitSeconds, sourceReaction, description, context));
        }

        public void Add(Func<Task> callback, string description, UnityEngine.Object context = null)
        {
            Add(callback, 0, description, context);   
        }

        public void Add(Func<Task> callback, float waitSeconds, string description, UnityEngine.Object context = null)
        {
            Reaction sourceReaction = currentReaction == null ? root : currentReaction;
            sourceReaction.reactions.Enqueue(new AsynchronousReaction(callback, waitSeconds, sourceReaction, description, context));
        }
        
        public void Add(Func<IPromise> callback, string description, UnityEngine.Object context = null)
        {
            Add(callback, 0, description, context);   
        }
        
        public void Add(Func<IPromise> callback, float waitSeconds, string description, UnityEngine.Object context = null)
        {
            Reaction sourceReaction = currentReaction == null ? root : currentReaction;
            sourceReaction.reactions.Enqueue(new PromiseReaction(callback, waitSeconds, sourceReaction, description, context));
        }

        public async Task Clear()
        {
            // Wait for the resolve task to complete if there's one
            if (isResolving && resolveTaskCancellationSource != null)
            {
                // The pass stops before its next reaction, so the running one finishes first; if
                // it fails, the await rethrows here.
                resolveTaskCancellationSource.Cancel();
                if (resolveTask != null)
                    await resolveTask;
            }

            if (resolveTaskCancellationSource != null)
            {
                resolveTaskCancellationSource.Dispose();
                resolveTaskCancellationSource = null;
            }
            
            // Clear the tree
            currentReaction = null;
            root = new BlankReaction();
            resolveTask = null;
            depth = -1;
        }

        /// <summary>
        /// Example: the root holds A and B, and A's callback adds A1. The pass takes A (depth 0),
        /// descends to A1 (depth 1), climbs back through A to the root (depth -1) because neither
        /// has children left, then takes B (depth 0). The order is A, A1, B.
        /// </summary>
        private async Task ResolveAllRemainingReactions(CancellationToken token)
        {
            // Start iterating from the root
            currentReaction = root;
            depth = -1;
                
            // Cancellation is checked before each reaction starts, so the reaction running when
            // Clear is called still finishes.
            while (currentReaction != null && !token.IsCancellationRequested)
            {
                // Queue is not empty, iterate deeper into the tree
                while (currentReaction.reactions.Count > 0 && !token.IsCancellationRequested)
                {
                    depth++;
                    currentReaction = currentReaction.reactions.Dequeue();
                    Log(currentReaction.description, currentReaction.context);
                    try
                    {
                        await currentReaction.Resolve();
                    }
                    catch
                    {
                        // A failed pass leaves no reaction current, so reactions added after it
                        // go to the root queue and the next Resolve runs them.
                        currentReaction = null;
                        throw;
                    }

                    // The pause comes after the callback and before children or siblings are
                    // taken, and reactions added during it still attach to this reaction.
                    if (currentReaction.waitSeconds > 0)
                        await Await.Seconds(currentReaction.waitSeconds);
                }

                // Queue is empty, move back up the tree
                while (currentReaction != null && currentReaction.reactions.Count == 0)
                {
                    depth--;
                    currentReaction = currentReaction.parent;
                }
            }
        }
        
        private void Log(string text, UnityEngine.Object context = null)
        {
            logStringBuilder.Clear();
            // Four spaces per level, so depth 0 gets none and depth 2 gets eight.
            for (var i = 0; i < depth; i++)
            {
                logStringBuilder.Append("    ");
            }

            logStringBuilder.Append("┖ ");
            logStringBuilder.Append(text);
            logStringBuilder.Append($"\nCPAPI:{{\"cmd\":\"Filter\" \"name\":\"ReactionTree\"}}");
            Debug.Log(logStringBuilder, context);
        }

        public async Task HandleException(Exception exception)
        {
            onException?.Invoke(exception);
            // When called from Resolve's catch, the pass has already ended, so that path takes the
            // plain log; the reaction prefix appears only while a pass is still running.
            if (isResolving && currentReaction != null)
            {
                Debug.LogError($"(In Reaction Tree: {currentReaction.description})\n{exception}");
            }
            else
            {
                Debug.LogError(exception);
            }
        }
    }
}
