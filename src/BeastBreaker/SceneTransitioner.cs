/*
 * Loads one Addressables scene at a time behind a loading overlay, on an object kept across scene
 * loads. TransitionToScene disables input, cancels the token of any transition in flight and waits
 * for its task unless immediate is set, then runs ActuallyTransitionToScene under a 120 second
 * timeout. The worker unloads the exiting scene's asset group, loads and activates the new scene,
 * and hands the SceneData to every ISceneDataReceiver in it. It then waits until scene code calls
 * MarkSceneAsSetUp, which ends the wait and closes the overlay. The token source, the latest task
 * and sceneIsSetUp are shared across these calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using UnityAsync;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Galnefen;

namespace BeastBreaker
{
    public class SceneTransitioner : MonoBehaviour
    {
        public class SceneTransitionMetadata
        {
            /// <summary>
            /// Indicates whether or not the player has just interacted with the Load Game button on the main menu.
            /// </summary>
            public bool justLoadedSave;
        }

        [SerializeField]
        private LoadingOverlayView loadingOverlay;

        /// <summary>
        /// True between transitions. The worker sets it false once the new scene is active, and
        /// only MarkSceneAsSetUp sets it back, which releases the worker's wait.
        /// </summary>
        public bool sceneIsSetUp { get; private set; } = true;
        
        private static readonly float SCENE_TRANSITION_TIMEOUT_SECONDS = 120f;
        
        public class SceneTransitionException : Exception
        {
            public SceneTransitionException(string message) : base(message) { }
        }
        
        public event Action<SceneID> onPreTransitionToScene;
        public event Action<SceneID> onPostTransitionToScene;

        /// <summary>
        /// Cancels the transition in flight. A newer TransitionToScene cancels and disposes it, and
        /// the worker disposes its own once setup finishes.
        /// </summary>
        private CancellationTokenSource cancelSceneTransitionCTS;
        
        /// <summary>
        /// The latest worker task, kept so the next non-immediate transition can wait for it; it is
        /// not cleared when the task ends.
        /// </summary>
        private Task transitionTask;
        
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (cancelSceneTransitionCTS != null)
            {
                cancelSceneTransitionCTS.Dispose();
                cancelSceneTransitionCTS = null;
            }
        }

        /// <summary>
        /// The values are wrapped in a new SceneData, so any SceneData among them is flattened into
        /// it.
        /// </summary>
        public void TransitionToScene(SceneID sceneID, params object[] data)
        {
            TransitionToScene(sceneID, new SceneData(data));
        }

        public async Task ShowLoadingOverlay()
        {
            await loadingOverlay.Open();
            await loadingOverlay.ShowLoadingSprite();
        }
        
        public async Task HideLoadingOverlay()
        {
            await loadingOverlay.HideLoadingSprite();
            await loadingOverlay.Close();
        }

        /// <summary>
        /// This is async void, so callers cannot await it and its exceptions, including the
        /// timeout, are not returned to them. Each call adds one input disable request, and the
        /// finally removes exactly one.
        /// </summary>
        public async void TransitionToScene(SceneID sceneID, SceneData sceneData, bool immediate = false)
        {
            // Input stays disabled until the transition finishes, fails, times out or is cancelled.
            GalnefenInput.I.AddDisableRequest();
            try
            {
                // Set the previous scene in the data
                sceneData.previousScene = GetCurrentSceneID();
            
                // If there's a current scene transition, cancel it immediately
                if (cancelSceneTransitionCTS != null)
                {
                    Logger.LogWarning($"Canceling current scene transition to transition to \"{sceneID}\" scene from \"{sceneData.previousScene}\" scene", LogFilter.SceneTransitioner, this);
                    // The old worker still holds its token and sees the cancellation at its next
                    // check: after the overlay opens, after the scene loads, or while waiting for
                    // setup.
                    var previousCancelSceneTransitionCTS = cancelSceneTransitionCTS;
                    cancelSceneTransitionCTS = null;
                    previousCancelSceneTransitionCTS.Cancel();
                    previousCancelSceneTransitionCTS.Dispose();
                }
            
                // If a scene transition is already happening, wait for it to finish before setting up a new one
                // We can't cancel it because it can't be canceled while it's transitioning between two scenes (although it can before the load happens)
                // WhenAny waits without rethrowing: a cancelled or failed transition reports its error from its own call
                if (transitionTask != null && !immediate)
                    await Task.WhenAny(transitionTask);

                // Assigned to the field before awaiting, so a later call waits on this transition.
                var thisTransitionTask = transitionTask = ActuallyTransitionToScene(sceneID, sceneData, immediate);
            
                // 120 seconds becomes a 120000 ms delay, and whichever task finishes first decides
                // the outcome; on timeout the worker is not cancelled and keeps running.
                var finishedTask = await Task.WhenAny(thisTransitionTask, Task.Delay(Mathf.FloorToInt(SCENE_TRANSITION_TIMEOUT_SECONDS * 1000f)));
                if (thisTransitionTask == finishedTask)
                {
                    // Rethrows the worker's exception, such as the SceneTransitionException raised
                    // by cancellation.
                    await thisTransitionTask;
                }
                else
                {
                    Logger.Log(AssetManager.I.GetAssetStatusDebugString(), LogFilter.SceneTransitioner, this);
                    await Await.Seconds(0.25f);
                    throw new SceneTransitionException($"Scene transition exceeded {SCENE_TRANSITION_TIMEOUT_SECONDS:N2} second timeout");
                }
            }
            finally
            {
                GalnefenInput.I.RemoveDisableRequest();
            }
        }
        
        private async Task ActuallyTransitionToScene(SceneID sceneID, SceneData sceneData, bool immediate)
        {
            var exitingSceneID = GetCurrentSceneID();
            
            Logger.Log($"Transitioning to \"{sceneID}\" scene from \"{exitingSceneID}\" scene", LogFilter.SceneTransitioner, this);

            // Each worker creates its own source and reads the token once, so later changes to the
            // field don't change which cancellation this worker sees.
            cancelSceneTransitionCTS = new CancellationTokenSource();
            CancellationToken token = cancelSceneTransitionCTS.Token;
            
            onPreTransitionToScene?.Invoke(sceneID);

            // There's an issue with async assets that have their main chunk asset in other scenes that are
            // about to load getting caught up in the loading operation of the new scene and waiting for it to
            // finish before the requests for those assets are actually fulfilled, this sets the priority to
            // a higher level so that those operations execute faster
            // Related: https://forum.unity.com/threads/addressables-wont-await-scene-loads.848769/#post-6020950
            Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;
            
            var transitionStartTime = Time.time;

            // An immediate transition never opens the overlay, and an overlay that is already open
            // is reused rather than reopened.
            if (!immediate && !loadingOverlay.isOpen)
            {
                Logger.Log($"Showing loading overlay", LogFilter.SceneTransitioner, this);
                await ShowLoadingOverlay();
            }
            
            if (token.IsCancellationRequested)
                throw new SceneTransitionException($"Transition to \"{sceneID}\" scene cancelled right before the loading overlay could even open fully");
            
            // The group follows the scene being left. Expedition maps to Tracking, while
            // IntroScene, Loading and unknown scenes map to None and unload nothing.
            var assetGroupToUnload = GetAssetGroup(exitingSceneID);
            if (assetGroupToUnload != AssetGroup.None)
            {
                int numberOfAssetsUnloaded = AssetManager.I.Unload(assetGroupToUnload);
                Logger.Log($"Unloaded {numberOfAssetsUnloaded} {(numberOfAssetsUnloaded == 1 ? "asset" : "assets")} from \"{assetGroupToUnload}\" asset group while transitioning to \"{sceneID}\" scene", LogFilter.SceneTransitioner, this);
            }
            
            string sceneAddress = GetSceneAddress(sceneID);
            Logger.Log($"Loading \"{sceneID}\" scene from address \"{sceneAddress}\"", LogFilter.SceneTransitioner, this);
            // Single mode unloads every other loaded scene; the scene activates on load, with load
            // priority 100.
            var asyncSceneLoadHandle = Addressables.LoadSceneAsync(sceneAddress, LoadSceneMode.Single, true, 100);
            await asyncSceneLoadHandle.Task;
            
            if (token.IsCancellationRequested)
                throw new SceneTransitionException($"Transition to \"{sceneID}\" scene cancelled while the scene was loading");

            Logger.Log($"Setting the active scene", LogFilter.SceneTransitioner, this);
            SceneInstance sceneInstance = asyncSceneLoadHandle.Result;
            Scene scene = sceneInstance.Scene;
            // Setting it active makes GetCurrentSceneID report the new scene, which the next
            // transition records as previousScene and uses to choose what to unload.
            SceneManager.SetActiveScene(scene);
            
            float loadingFinishedTime = Time.time;

            onPostTransitionToScene?.Invoke(sceneID);

            // Cleared after onPostTransitionToScene, so a handler of that event that calls
            // MarkSceneAsSetUp only gets the already-set-up warning.
            sceneIsSetUp = false;
            
            // Bundle data for the scene and send it to whoever needs it first
            var rootGameObjects = scene.GetRootGameObjects();
            foreach(var rootGameObject in rootGameObjects)
            {
                // Includes inactive objects. Every receiver gets the same SceneData instance
                // before any of them has marked the scene set up.
                var sceneDataReceivers = rootGameObject.GetComponentsInChildren<ISceneDataReceiver>(true);
                foreach (var sceneDataReceiver in sceneDataReceivers)
                    sceneDataReceiver.OnReceivedData(sceneData);
            }
            
            Logger.Log($"Waiting for MarkSceneAsSetUp()", LogFilter.SceneTransitioner, this);
            // Released only by MarkSceneAsSetUp or by cancellation from a newer transition, so
            // scenes must call MarkSceneAsSetUp; the outer timeout still applies.
            await Await.Until(() => sceneIsSetUp || token.IsCancellationRequested);
            Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Normal;

            if (sceneIsSetUp)
            {
                float sceneSetupFinishTime = Time.time;
                Logger.Log($"Done transitioning to \"{sceneID}\" scene! It took {loadingFinishedTime - transitionStartTime} seconds to load and an additional {sceneSetupFinishTime - loadingFinishedTime} seconds to bootstrap", LogFilter.SceneTransitioner, this);
            }
            else
            {
                // A cancelled setup returns without the timing log and without disposing the
                // source, which the cancelling call has already disposed.
                if (token.IsCancellationRequested)
                {
                    if (!sceneIsSetUp)
                    {
                        Logger.LogWarning($"Transition to \"{sceneID}\" scene was cancelled while it was setting up, make sure to call SceneTransitioner.MarkSceneAsSetUp() before transitioning to another scene", LogFilter.SceneTransitioner, this);
                    }
                    return;
                }
            }
                
            if (cancelSceneTransitionCTS != null)
            {
                var _cancelSceneTransitionCTS = cancelSceneTransitionCTS;
                cancelSceneTransitionCTS = null;
                _cancelSceneTransitionCTS.Dispose();
            }
        }

        /// <summary>
        /// Called by scene code after it receives its data, ending the worker's setup wait; passing
        /// false leaves the overlay open.
        /// </summary>
        public async Task MarkSceneAsSetUp(bool closeLoadingOverlay = true)
        {
            if (!sceneIsSetUp)
            {
                Logger.Log($"Marking scene as set up", LogFilter.SceneTransitioner, this);
                sceneIsSetUp = true;
                
                // The overlay is hidden only when it is neither closed nor closing, so a second
                // hide is not started.
                if (closeLoadingOverlay && !loadingOverlay.isClosed && !loadingOverlay.isClosing)
                {
                    Logger.Log($"Hiding loading overlay", LogFilter.SceneTransitioner, this);
                    await HideLoadingOverlay();
                }
            }
            else
            {
                Logger.LogWarning($"Trying to mark scene as set up, but it was already true", LogFilter.SceneTransitioner, this);
            }
        }

        /// <summary>
        /// Maps by scene name: the HomeBase scene maps to Home, and any unlisted name maps to None.
        /// </summary>
        public SceneID GetCurrentSceneID()
        {
            var activeScene = SceneManager.GetActiveScene();
            switch (activeScene.name)
            {
                case "Battle":
                    return SceneID.Battle;
                case "Expedition":
                    return SceneID.Expedition;
                case "HomeBase":
                    return SceneID.Home;
                case "Loading":
                    return SceneID.Loading;
                case "MainMenu":
                    return SceneID.MainMenu;
                case "IntroScene":
                    return SceneID.IntroScene;
                default:
                    return SceneID.None;
            }
        }

        /// <summary>
        /// Addresses pair with the names in GetCurrentSceneID; None or an unlisted ID gives null.
        /// </summary>
        private string GetSceneAddress(SceneID sceneID)
        {
            switch (sceneID)
            {
                case SceneID.Battle:
                    return "Scenes/Battle";
                case SceneID.Expedition:
                    return "Scenes/Expedition";
                case SceneID.Home:
                    return "Scenes/HomeBase";
                case SceneID.Loading:
                    return "Scenes/Loading";
                case SceneID.MainMenu:
                    return "Scenes/MainMenu";
                case SceneID.IntroScene:
                    return "Scenes/IntroScene";
                default:
                    return null;
            }
        }

        // When transitioning to this scene, unload the assets relevant to what scene we're coming from
        private AssetGroup GetAssetGroup(SceneID sceneID)
        {
            // IntroScene is listed but maps to None like the default, as do Loading and None.
            switch (sceneID)
            {
                case SceneID.Battle:
                    return AssetGroup.Battle;
                case SceneID.Expedition:
                    return AssetGroup.Tracking;
                case SceneID.Home:
                    return AssetGroup.HomeBase;
                case SceneID.MainMenu:
                    return AssetGroup.MainMenu;
                case SceneID.IntroScene:
                    return AssetGroup.None;
                default:
                    return AssetGroup.None;
            }
        }
    }
}
