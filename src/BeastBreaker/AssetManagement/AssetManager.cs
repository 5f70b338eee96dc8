using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace BeastBreaker.AssetManagement
{
    /// <summary>
    ///     This is the asset manager, which will manage the loading and unloading of assets in whichever way it thinks is
    ///     best.
    ///     The idea is that it'll be a central place to manage ALL of the resources in the game, which means that it's possible
    ///     to implement things like unloading unused resources when moving to a new scene to free up memory, caching
    ///     commonly-used assets, and more.
    /// </summary>
    public class AssetManager : MonoBehaviour
    {
        #region Singleton

        /// <summary>
        /// Creates the manager lazily on first access, on a fresh GameObject named after the class,
        /// so no scene has to contain one.
        /// </summary>
        public static AssetManager I
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so a manager
                // destroyed with its GameObject is replaced here.
                if (instance == null)
                {
                    var go = new GameObject($"{nameof(AssetManager)}");
                    instance = go.AddComponent<AssetManager>();
                    // Keeps the GameObject across scene loads, so the asset and group tables
                    // outlive the scene that first used them.
                    DontDestroyOnLoad(go);
                }

                return instance;
            }
        }

        private void OnDestroy()
        {
            instance = null;
        }

        private static AssetManager instance;

        #endregion

        #region Instantiating assets

        /// <summary>
        /// The group bookkeeping runs synchronously inside LoadAndStoreAsset, so a None group or a
        /// type clash throws from this call itself; only the prefab load and the clone happen in
        /// the returned task. The address string becomes the reference's runtime key, which is also
        /// the cache key.
        /// </summary>
        public Task<TAsset> Instantiate<TAsset>(string address, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            return InstantiateFromPrefabAsset<TAsset>(LoadAndStoreAsset<GameObject>(new AssetReferenceGameObject(address), address, group, assetType));
        }

        /// <summary>
        /// Passes no address, so a new entry created here stores none and its error messages fall
        /// back to the reference's runtime key.
        /// </summary>
        public Task<TAsset> Instantiate<TAsset>(AssetReferenceGameObject reference, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            return InstantiateFromPrefabAsset<TAsset>(LoadAndStoreAsset<GameObject>(reference, null, group, assetType));
        }

        /// <summary>
        /// Task.WhenAll keeps input order in the result array, faults if any one instantiation
        /// faults, and completes with an empty array for empty input. A repeated address loads the
        /// prefab once but yields separate clones.
        /// </summary>
        public Task<TAsset[]> Instantiate<TAsset>(IEnumerable<string> addresses, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var address in addresses)
            {
                tasks.Add(Instantiate<TAsset>(address, group, assetType));
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Reference form of the list overload above, with the same ordering, duplicate and failure
        /// behaviour.
        /// </summary>
        public Task<TAsset[]> Instantiate<TAsset>(IEnumerable<AssetReferenceGameObject> references, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var reference in references)
            {
                tasks.Add(Instantiate<TAsset>(reference, group, assetType));
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Being async void, this cannot be awaited; the callback runs once the clone exists, and
        /// an exception from the load is raised on the captured synchronization context instead of
        /// reaching the caller.
        /// </summary>
        public async void Instantiate<TAsset>(string address, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            callback(await Instantiate<TAsset>(address, group, assetType));
        }

        public async void Instantiate<TAsset>(AssetReferenceGameObject reference, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            callback(await Instantiate<TAsset>(reference, group, assetType));
        }

        /// <summary>
        /// Each address gets its own independent request, so the callback fires once per asset in
        /// whatever order the loads finish, not in list order.
        /// </summary>
        public void Instantiate<TAsset>(IEnumerable<string> addresses, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            foreach (var address in addresses)
            {
                Instantiate(address, callback, group, assetType);
            }
        }

        public void Instantiate<TAsset>(IEnumerable<AssetReferenceGameObject> references, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            foreach (var reference in references)
            {
                Instantiate(reference, callback, group, assetType);
            }
        }

        /// <summary>
        /// The clone is added only once it exists, so the collection changes some time after this
        /// method returns.
        /// </summary>
        public async void InstantiateInto<TAsset>(string address, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            collection.Add(await Instantiate<TAsset>(address, group, assetType));
        }

        public async void InstantiateInto<TAsset>(AssetReferenceGameObject reference, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            collection.Add(await Instantiate<TAsset>(reference, group, assetType));
        }

        /// <summary>
        /// Items are added in input order after every instantiation finishes; if any one fails, the
        /// await throws and none are added.
        /// </summary>
        public async void InstantiateInto<TAsset>(IEnumerable<string> addresses, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var address in addresses)
            {
                tasks.Add(Instantiate<TAsset>(address, group, assetType));
            }

            var assets = await Task.WhenAll(tasks);

            foreach (var asset in assets)
            {
                collection.Add(asset);
            }
        }

        public async void InstantiateInto<TAsset>(IEnumerable<AssetReferenceGameObject> references, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : MonoBehaviour
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var reference in references)
            {
                tasks.Add(Instantiate<TAsset>(reference, group, assetType));
            }

            var assets = await Task.WhenAll(tasks);

            foreach (var asset in assets)
            {
                collection.Add(asset);
            }
        }

        #endregion

        #region Loading assets/asset bundles

        /// <summary>
        /// Returns the entry's shared task, so repeated loads of one key, even into different
        /// groups, get the same Task and the same loaded object.
        /// </summary>
        public Task<TAsset> Load<TAsset>(string address, AssetGroup group, string assetType = null) where TAsset : Object
        {
            return LoadAndStoreAsset<TAsset>(new AssetReference(address), address, group, assetType).loadAssetTask;
        }

        public Task<TAsset> Load<TAsset>(AssetReference reference, AssetGroup group, string assetType = null) where TAsset : Object
        {
            return LoadAndStoreAsset<TAsset>(reference, null, group, assetType).loadAssetTask;
        }

        /// <summary>
        /// Duplicate addresses resolve to one entry, so the same object fills several slots of the
        /// result array.
        /// </summary>
        public Task<TAsset[]> Load<TAsset>(IEnumerable<string> addresses, AssetGroup group, string assetType = null) where TAsset : Object
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var address in addresses)
            {
                tasks.Add(Load<TAsset>(address, group, assetType));
            }

            return Task.WhenAll(tasks);
        }

        public Task<TAsset[]> Load<TAsset>(IEnumerable<AssetReference> references, AssetGroup group, string assetType = null) where TAsset : Object
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var reference in references)
            {
                tasks.Add(Load<TAsset>(reference, group, assetType));
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Like the Instantiate callback form: it cannot be awaited, and failures are raised on the
        /// captured context rather than returned.
        /// </summary>
        public async void Load<TAsset>(string address, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : Object
        {
            callback(await Load<TAsset>(address, group, assetType));
        }

        public async void Load<TAsset>(AssetReference reference, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : Object
        {
            callback(await Load<TAsset>(reference, group, assetType));
        }

        /// <summary>
        /// One independent request per address, so callbacks arrive in completion order.
        /// </summary>
        public void Load<TAsset>(IEnumerable<string> addresses, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : Object
        {
            foreach (var address in addresses)
            {
                Load(address, callback, group, assetType);
            }
        }

        public void Load<TAsset>(IEnumerable<AssetReference> references, LoadCallback<TAsset> callback, AssetGroup group, string assetType = null) where TAsset : Object
        {
            foreach (var reference in references)
            {
                Load(reference, callback, group, assetType);
            }
        }

        public async void LoadInto<TAsset>(string address, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : Object
        {
            collection.Add(await Load<TAsset>(address, group, assetType));
        }

        public async void LoadInto<TAsset>(AssetReference reference, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : Object
        {
            collection.Add(await Load<TAsset>(reference, group, assetType));
        }

        /// <summary>
        /// As with InstantiateInto, nothing is added unless every load succeeds, and then in input
        /// order.
        /// </summary>
        public async void LoadInto<TAsset>(IEnumerable<string> addresses, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : Object
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var address in addresses)
            {
                tasks.Add(Load<TAsset>(address, group, assetType));
            }

            var assets = await Task.WhenAll(tasks);

            foreach (var asset in assets)
            {
                collection.Add(asset);
            }
        }

        public async void LoadInto<TAsset>(IEnumerable<AssetReference> references, ICollection<TAsset> collection, AssetGroup group, string assetType = null) where TAsset : Object
        {
            var tasks = new List<Task<TAsset>>();

            foreach (var reference in references)
            {
                tasks.Add(Load<TAsset>(reference, group, assetType));
            }

            var assets = await Task.WhenAll(tasks);

            foreach (var asset in assets)
            {
                collection.Add(asset);
            }
        }

        #endregion

        #region Unloading asset groups

        /// <summary>
        /// Removes the group first, then lowers the group count of each of its keys by one; an
        /// asset is released and forgotten only when no group holds it any more. Example: a key in
        /// Battle and Global has count 2; Unload(Battle) leaves it at 1 and returns 0, then
        /// Unload(Global) takes it to 0, releases it and returns 1. An unknown or already-unloaded
        /// group returns 0.
        /// </summary>
        public int Unload(AssetGroup group)
        {
            var assetsUnloaded = 0;

            if (groups.TryGetValue(group, out var addresses))
            {
                groups.Remove(group);

                foreach (var address in addresses)
                {
                    if (!assets.ContainsKey(address))
                    {
                        throw new AssetLoadException($"Asset group \"{group}\" which is currently being unloaded contains" +
                                                     $" a reference to an asset with runtime key \"{address}\" that" +
                                                     $" doesn't exist in the AssetManager's list of assets");
                    }

                    var assetData = assets[address];
                    assetData.groupCount -= 1;

                    if (assetData.groupCount == 0)
                    {
                        // The entry leaves the cache along with the release, so a later request
                        // for this key starts a fresh load.
                        assets.Remove(address);
                        assetData.reference.ReleaseAsset();
                        assetsUnloaded += 1;
                    }
                }
            }

            return assetsUnloaded;
        }

        /// <summary>
        /// Collects the load task of each key in the group and awaits them all, so a failed load
        /// makes this throw. The count covers only entries never counted before, and the flag is
        /// set before waiting: a second call returns 0, and an asset shared by two groups counts
        /// for whichever wait reaches it first. Example: three keys, one counted earlier, gives 2.
        /// An unknown group waits on nothing and returns 0.
        /// </summary>
        public async Task<int> WaitUntilLoaded(AssetGroup group)
        {
            var numAssetsLoaded = 0;
            List<Task> tasks = new List<Task>();

            if (groups.TryGetValue(group, out var addresses))
            {
                foreach (var address in addresses)
                {
                    var addressString = address == null ? "null runtime key" : $"runtime key \"{address}\"";

                    if (!assets.ContainsKey(address))
                    {
                        throw new AssetLoadException(
                            $"Asset group \"{group}\" contains a reference to an asset with" +
                            $" runtime key {addressString} that doesn't exist in the AssetManager's list of assets");
                    }

                    var assetData = assets[address];

                    tasks.Add(assetData.loadProgressTask);

                    if (!assetData.hasBeenCountedAsLoadedBefore)
                    {
                        numAssetsLoaded += 1;
                        assetData.hasBeenCountedAsLoadedBefore = true;
                    }
                }
            }

            await Task.WhenAll(tasks);

            return numAssetsLoaded;
        }

        /// <summary>
        /// Starts one wait per existing group and sums their counts; because the counted flag lives
        /// on the shared entry, each asset adds at most 1 to the total. Groups created after this
        /// call are not waited on.
        /// </summary>
        public async Task<int> WaitUntilAllLoaded()
        {
            var tasks = new List<Task<int>>();

            foreach ((var group, _) in groups)
            {
                tasks.Add(WaitUntilLoaded(group));
            }

            var numAssetsLoaded = 0;

            foreach (var numLoaded in await Task.WhenAll(tasks))
            {
                numAssetsLoaded += numLoaded;
            }

            return numAssetsLoaded;
        }

        #endregion

        #region Debugging

        /// <summary>
        /// A readable dump for the log: every group with the runtime keys it holds, then every
        /// asset with its type, group count and load state.
        /// </summary>
        public string GetAssetStatusDebugString()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine($"AssetManager: {groups.Count} asset groups, {assets.Count} assets");

            foreach ((var group, var addresses) in groups)
            {
                builder.AppendLine($"Group \"{group}\": {string.Join(", ", addresses.Select(address => $"\"{address}\""))}");
            }

            foreach ((var address, var assetData) in assets)
            {
                var task = assetData.loadProgressTask;
                // A missing or unfinished task reads as loading; a finished one reads as loaded
                // only if it succeeded, so faulted and cancelled both show as failed.
                var state = task == null || !task.IsCompleted ? "loading" : task.IsCompletedSuccessfully ? "loaded" : "failed";
                builder.AppendLine($"Asset \"{address}\" as \"{assetData.assetType}\": in {assetData.groupCount} {(assetData.groupCount == 1 ? "group" : "groups")}, {state}");
            }

            return builder.ToString();
        }

        #endregion

        #region Asset data structures

        /// <summary>
        ///     A data structure that stores data about an asset that is managed by the <see cref="AssetManager" /> as part of
        ///     the <see cref="AssetData{TAsset}" /> data structure
        /// </summary>
        private abstract class AssetData
        {
            /// <summary>
            ///     A reference to the asset that should see is backed by a runtime key that is unique in the whole project
            /// </summary>
            public AssetReference reference;
            /// <summary>
            ///     The address of the asset, if available. This is null if a raw <see cref="AssetReference" /> was given
            ///     that didn't provide the address
            /// </summary>
            public string address;
            /// <summary>
            ///     The number of asset groups that currently include this asset
            /// </summary>
            public int groupCount;
            /// <summary>
            ///     Whether or not this asset has ever been counted as having been loaded before
            /// </summary>
            public bool hasBeenCountedAsLoadedBefore;
            /// <summary>
            ///     The stored type of the asset referenced by <see cref="reference" />
            /// </summary>
            public abstract Type assetType { get; }
            /// <summary>
            ///     The async task (unsimplified) that completes when this asset has finished loading
            /// </summary>
            public abstract Task loadProgressTask { get; }
        }
        
        /// <summary>
        ///     Generic data structures can't be stored together in one collection, so this one is stored as the
        ///     non-generic <see cref="AssetData" /> and cast back to the type it was stored with whenever the stored
        ///     asset is needed. When an asset that has already been loaded is requested again as a different type,
        ///     the AssetManager throws an exception at runtime.
        /// </summary>
        /// <typeparam name="TAsset">
        ///     The type saved with <see cref="AssetData.reference" />.<see cref="AssetReference.LoadAssetAsync{TObject}" />
        /// </typeparam>
        private class AssetData<TAsset> : AssetData
        {
            /// <summary>
            /// Names the type an entry was first loaded as, for the type-clash message and the
            /// debug dump.
            /// </summary>
            public override Type assetType => typeof(TAsset);

            /// <summary>
            ///     The async task that for loading this asset
            /// </summary>
            public Task<TAsset> loadAssetTask;
            /// <inheritdoc/>
            public override Task loadProgressTask => loadAssetTask;
        }

        /// <summary>
        /// Thrown synchronously by the bookkeeping checks and also set as the fault of load tasks,
        /// so callers see this one type in both cases.
        /// </summary>
        public class AssetLoadException : Exception
        {
            public AssetLoadException(string message) : base(message)
            {
            }
        }

        #endregion

        /// <summary>
        /// Bridges an Addressables handle to a Task through a TaskCompletionSource that the
        /// Completed handler settles once. An invalid handle throws synchronously before any task
        /// exists, which LoadAndStoreAsset relies on to remove the entry it just stored.
        /// </summary>
        private Task<TAsset> LoadAssetUsingAddressables<TAsset>(AssetData<TAsset> assetData, string assetType = null) where TAsset : Object
        {
            // The runtime key is read only to name the asset in error messages.
            var runtimeKey = (string) assetData.reference.RuntimeKey;
            var source = new TaskCompletionSource<TAsset>();
            var handle = assetData.reference.LoadAssetAsync<TAsset>();

            if (!handle.IsValid())
            {
                var assetString = assetType == null ? "asset" : assetType;
                var assetTypeString = $"\"{typeof(TAsset)}\"";
                string addressString;

                if (assetData.address != null && assetData.address.Trim().Length > 0)
                {
                    addressString = $"address \"{assetData.address}\"";
                }
                else if (runtimeKey != null && runtimeKey.Trim().Length > 0)
                {
                    addressString = $"runtime key \"{runtimeKey}\"";
                }
                else
                {
                    addressString = "null or empty runtime key";
                }

                throw new AssetLoadException($"Could not load {assetString} with {addressString} as {assetTypeString}:" +
                                             $" invalid async operation handle (possibly due to trying to load the same" +
                                             $" asset twice)");
            }

            // The delegate is declared as null first so the lambda can refer to its own variable
            // and unsubscribe itself.
            Action<AsyncOperationHandle<TAsset>> onCompleted = null;
            onCompleted = (completedHandle) =>
            {
                // Unsubscribing keeps the handler to one run and drops the handle's reference to
                // this closure.
                handle.Completed -= onCompleted;

                // A null result counts as a failure even without an exception, so awaiting code
                // never receives a null asset.
                if (completedHandle.OperationException != null || completedHandle.Result == null)
                {
                    var assetString = assetType == null ? "asset" : assetType;
                    var assetTypeString = $"\"{typeof(TAsset)}\"";
                    string addressString;

                    if (assetData.address != null && assetData.address.Trim().Length > 0)
                    {
                        addressString = $"address \"{assetData.address}\"";
                    }
                    else if (runtimeKey != null && runtimeKey.Trim().Length > 0)
                    {
                        addressString = $"runtime key \"{runtimeKey}\"";
                    }
                    else
                    {
                        addressString = "null or empty runtime key";
                    }

                    var exceptionString = completedHandle.OperationException != null
                        ? completedHandle.OperationException.Message
                        : "load asset task returned a null result";
                    var fullMessage = $"Could not load {assetString} with {addressString} as {assetTypeString}:" +
                                      $" {exceptionString}";
                    // Faulting the source makes every awaiter of the shared task, WaitUntilLoaded
                    // included, throw this exception.
                    source.SetException(new AssetLoadException(fullMessage));
                }
                else
                {
                    source.SetResult(completedHandle.Result);
                }
            };
            handle.Completed += onCompleted;

            return source.Task;
        }

        /// <summary>
        /// Resolves a request to one cache entry and files its key under the group, all
        /// synchronously. The reference and group are checked before any table changes, so a
        /// rejected request leaves no trace; then an existing entry is reused or a new one is
        /// stored and its load started; only after that is the key added to the group.
        /// </summary>
        private AssetData<TAsset> LoadAndStoreAsset<TAsset>(AssetReference reference, string address, AssetGroup group, string assetType = null) where TAsset : Object
        {
            var assetString = assetType == null ? "asset" : assetType;

            if (reference == null)
            {
                throw new AssetLoadException($"Could not load {assetString} with null asset reference");
            }

            var runtimeKey = (string) reference.RuntimeKey;
            string addressString;

            // Example: an address overload names the asset by its address; the AssetReference
            // overloads pass a null address, so the message falls back to the runtime key, and a
            // blank key gives the placeholder.
            if (address != null && address.Trim().Length > 0)
            {
                addressString = $"address \"{address}\"";
            }
            else if (runtimeKey != null && runtimeKey.Trim().Length > 0)
            {
                addressString = $"runtime key \"{runtimeKey}\"";
            }
            else
            {
                addressString = "null or empty runtime key";
            }
            
            if (group == AssetGroup.None)
            {
                throw new AssetLoadException(
                    $"Asset group {group} is not a valid group to load {assetString} with {addressString} into");
            }
            
            AssetData<TAsset> assetData;
            
            // The cast needs the exact generic type the entry was created with, since AssetData<T>
            // is a class and not covariant. Example: after Load<Sprite>(key), Load<Object>(key)
            // fails here although Sprite derives from Object; a prefab first loaded through
            // Load<GameObject> can be shared with Instantiate, which asks for GameObject.
            if (assets.ContainsKey(runtimeKey))
            {
                try
                {
                    assetData = (AssetData<TAsset>) assets[runtimeKey];

                }
                catch (InvalidCastException e)
                {
                    throw new AssetLoadException($"Could not cast {assetString} with {addressString} from " +
                                                 $"\"{assets[runtimeKey].assetType}\" (which it was first loaded with)" +
                                                 $" to \"{typeof(TAsset)}\": {e.Message}");
                }
            }
            else
            {
                // A new entry starts at groupCount 0; the count rises only when the key joins a
                // group below.
                assetData = new AssetData<TAsset>()
                {
                    reference = reference,
                    address = address,
                    loadAssetTask = null,
                    groupCount = 0,
                };



                assets.Add(runtimeKey, assetData);
                // The load task is attached after the entry is stored. Until this line runs,
                // loadAssetTask is null, and nothing in between reads it. A load that throws
                // before it starts takes the entry out again, so a later request loads afresh.
                try
                {
                    assetData.loadAssetTask = LoadAssetUsingAddressables(assetData, assetType);
                }
                catch
                {
                    assets.Remove(runtimeKey);
                    throw;
                }
            }

            // Group lists are created on first use, so groups holds only groups that have had at
            // least one load.
            if (!groups.TryGetValue(group, out var addresses))
            {
                addresses = new List<string>();
                groups.Add(group, addresses);
            }

            // Example: Load("x", Battle) twice adds "x" to Battle once and leaves groupCount at 1,
            // so one Unload(Battle) releases it.
            if (!addresses.Contains(runtimeKey))
            {
                addresses.Add(runtimeKey);
                assetData.groupCount += 1;
            }

            return assetData;
        }

        /// <summary>
        /// Awaits the shared prefab load, clones the prefab and returns the requested component
        /// from the clone. The prefab stays cached under its groups; each call makes a new clone,
        /// and clones are not recorded in the group tables.
        /// </summary>
        private async Task<TAsset> InstantiateFromPrefabAsset<TAsset>(AssetData<GameObject> assetData, string assetType = null) where TAsset : MonoBehaviour
        {
            // The message parts are built before the await, from the entry's stored address or its
            // runtime key.
            var runtimeKey = (string) assetData.reference.RuntimeKey;
            var assetString = assetType == null ? "asset" : assetType;
            var assetTypeString = $"\"{typeof(TAsset)}\"";
            string addressString;

            if (assetData.address != null && assetData.address.Trim().Length > 0)
            {
                addressString = $"address \"{assetData.address}\"";
            }
            else if (runtimeKey != null && runtimeKey.Trim().Length > 0)
            {
                addressString = $"runtime key \"{runtimeKey}\"";
            }
            else
            {
                addressString = "null or empty runtime key";
            }

            GameObject obj = Instantiate(await assetData.loadAssetTask);
            // GetComponent looks only on the clone's root GameObject, not on its children.
            var component = obj.GetComponent<TAsset>();

            if (component != null)
            {
                return component;
            }
            else
            {
                throw new AssetLoadException($"Could not instantiate {assetString} with {addressString}:" +
                                             $" GameObject did not have a component of type {assetTypeString}");
            }
        }

        /// <summary>
        /// Cache keyed by runtime key string: one entry per key, whatever type it was requested as
        /// and however many groups hold it.
        /// </summary>
        private readonly Dictionary<string, AssetData> assets = new();
        /// <summary>
        /// Each list holds distinct keys, and an entry's groupCount equals the number of lists that
        /// hold its key.
        /// </summary>
        private readonly Dictionary<AssetGroup, List<string>> groups = new();

        // ReSharper disable once UnusedMemberInSuper.Global
        public delegate void LoadCallback<TAsset>(TAsset asset);
    }
}
