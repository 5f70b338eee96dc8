// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets and
// UnityEngine.ResourceManagement): what the host registers stands for the built content
// catalogue, and a load completes on a later frame with the registered asset, or fails.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations {
    internal sealed class Operation<TObject> {
        internal TObject result;
        internal Exception exception;
        internal bool done;
        internal event Action<AsyncOperationHandle<TObject>> completed;
        internal readonly TaskCompletionSource<TObject> task = new TaskCompletionSource<TObject>();

        /// <summary>Runs the work on the first frame after this one.</summary>
        internal Operation(Func<TObject> work) {
            var frame = Time.frameCount;
            PlayerLoop.AddUpdater(() => {
                if (Time.frameCount <= frame) return false;
                try {
                    result = work();
                } catch (Exception e) {
                    exception = e;
                }
                done = true;
                task.SetResult(result);
                completed?.Invoke(new AsyncOperationHandle<TObject>(this));
                return true;
            });
        }
    }

    public struct AsyncOperationHandle<TObject> {
        internal readonly Operation<TObject> operation;

        internal AsyncOperationHandle(Operation<TObject> operation) {
            this.operation = operation;
        }

        public bool IsValid() => operation != null;

        public TObject Result => operation.result;

        public Exception OperationException => operation.exception;

        public Task<TObject> Task => operation.task.Task;

        /// <summary>A handler added after completion runs at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed {
            add {
                if (operation.done) value(this);
                else operation.completed += value;
            }
            remove => operation.completed -= value;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders {
    public struct SceneInstance {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets {
    public class AssetReference {
        private readonly string key;
        private object operation;

        public AssetReference(string guid) {
            key = guid;
        }

        public virtual object RuntimeKey => key;

        /// <summary>A reference whose load has not been released gives an invalid handle.</summary>
        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() {
            if (operation != null) {
                Debug.LogError($"Attempting to load AssetReference that has already been loaded: {key}");
                return default;
            }
            var handle = Addressables.LoadAssetAsync<TObject>(key);
            operation = handle.operation;
            return handle;
        }

        public void ReleaseAsset() {
            if (operation == null) Debug.LogWarning($"Cannot release a null or unloaded asset: {key}");
            operation = null;
        }
    }

    public class AssetReferenceGameObject : AssetReference {
        public AssetReferenceGameObject(string guid) : base(guid) {
        }
    }

    public static class Addressables {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        private static readonly Dictionary<string, GameObject[]> scenes = new Dictionary<string, GameObject[]>();

        static Addressables() {
            PlayerLoop.onReset += assets.Clear;
            PlayerLoop.onReset += scenes.Clear;
        }

        /// <summary>Stand-in only: the host puts an asset in the catalogue under a key.</summary>
        public static void Register(string key, Object asset) => assets[key] = asset;

        /// <summary>
        /// Stand-in only: the host puts a scene in the catalogue under its address, as the root
        /// objects (see PlayerLoop.NewAsset) that a load copies into it.
        /// </summary>
        public static void RegisterScene(string address, params GameObject[] roots) => scenes[address] = roots;

        /// <summary>The scene is named after the last part of its address.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100) {
            return new AsyncOperationHandle<SceneInstance>(new Operation<SceneInstance>(() => {
                if (!(key is string address) || !scenes.TryGetValue(address, out var roots)) throw new Exception($"No scene found for key \"{key}\"");
                return new SceneInstance { Scene = SceneManager.Load(address.Substring(address.LastIndexOf('/') + 1), roots, loadMode) };
            }));
        }

        internal static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(string key) {
            return new AsyncOperationHandle<TObject>(new Operation<TObject>(() => {
                if (key == null || !assets.TryGetValue(key, out var asset)) throw new Exception($"No asset found for key \"{key}\"");
                if (asset is TObject typed) return typed;
                throw new Exception($"The asset for key \"{key}\" is a {asset.GetType()}, not a {typeof(TObject)}");
            }));
        }
    }
}
