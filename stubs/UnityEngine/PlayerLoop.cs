// Not a Unity API: the host's part of the engine stand-in. Unity runs the frames, sends the
// messages and keeps the objects; here a test or the example calls Frame() and Reset().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class PlayerLoop {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<SceneContent> scenes = new List<SceneContent>();
        internal static SceneContent activeScene;
        internal static SceneContent dontDestroyScene;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Func<bool>> updaters = new List<Func<bool>>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static FrameContext context;

        /// <summary>Raised by Reset, so the package stand-ins drop what the host registered.</summary>
        internal static event Action onReset;

        static PlayerLoop() {
            Reset();
        }

        /// <summary>
        /// Starts a fresh play session: every live object is marked destroyed without messages,
        /// time is zeroed, one empty scene "Boot" is loaded, and a new SynchronizationContext is
        /// installed on the calling thread, which must be the one that runs the frames.
        /// </summary>
        public static void Reset() {
            foreach (var go in objects) {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            updaters.Clear();
            pendingDestroy.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Application.ClearLogHandlers();
            onReset?.Invoke();
            scenes.Clear();
            activeScene = new SceneContent("Boot");
            scenes.Add(activeScene);
            dontDestroyScene = new SceneContent("DontDestroyOnLoad");
            context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// Runs one frame: Start, Update (with the packages' per-frame work), coroutines, animation
        /// rigs, LateUpdate, the posted async continuations, then the pending Destroy calls.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f) {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            foreach (var b in behaviours.ToArray()) {
                if (!b.started && b.awoken && Object.Alive(b) && b.isActiveAndEnabled) {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (var b in behaviours.ToArray()) {
                if (Runs(b)) Send(b, "Update");
            }
            foreach (var updater in updaters.ToArray()) {
                if (updater()) updaters.Remove(updater);
            }
            foreach (var co in coroutines.ToArray()) {
                if (coroutines.Contains(co)) Step(co);
            }
            foreach (var b in behaviours.ToArray()) {
                if (b is Animations.Rigging.RigBuilder rig && Runs(b)) rig.Evaluate();
            }
            foreach (var b in behaviours.ToArray()) {
                if (Runs(b)) Send(b, "LateUpdate");
            }
            context.Run();
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
        }

        /// <summary>
        /// Creates a GameObject that lies in no scene and gets no messages, as a prefab or other
        /// asset does; register it with Resources or Addressables, and Instantiate copies it.
        /// </summary>
        public static GameObject NewAsset(string name) => new GameObject(name, true);

        private static bool Runs(Behaviour b) => b.started && Object.Alive(b) && b.isActiveAndEnabled;

        /// <summary>Per-frame work of the packages (tweens, awaited instructions, loads), run after Update until it returns true.</summary>
        internal static void AddUpdater(Func<bool> updater) => updaters.Add(updater);

        internal static IEnumerable<GameObject> Hierarchy(GameObject root) {
            yield return root;
            foreach (var child in root.transform.children.ToArray()) {
                foreach (var go in Hierarchy(child.gameObject)) yield return go;
            }
        }

        internal static void Send(Component c, string message) {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method)) {
                for (var t = c.GetType(); t != null && method == null; t = t.BaseType) {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            try {
                method?.Invoke(c, null);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException, c);
            }
        }

        internal static void Added(Component c) {
            if (!(c is Behaviour b)) return;
            behaviours.Add(b);
            if (b.gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(Behaviour b) {
            if (!b.awoken) {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && Object.Alive(b)) Send(b, "OnEnable");
        }

        /// <summary>Sends Awake/OnEnable through a hierarchy that has just become active.</summary>
        internal static void Activate(GameObject go) {
            foreach (var b in go.components.OfType<Behaviour>().ToArray()) Wake(b);
            foreach (var child in go.transform.children.ToArray()) {
                if (child.gameObject.activeSelf) Activate(child.gameObject);
            }
        }

        /// <summary>Sends OnDisable through a hierarchy that has just become inactive and stops its coroutines.</summary>
        internal static void Deactivate(GameObject go) {
            foreach (var b in go.components.OfType<Behaviour>().ToArray()) {
                if (b.awoken && b.enabled) Send(b, "OnDisable");
                coroutines.RemoveAll(co => ReferenceEquals(co.owner, b));
            }
            foreach (var child in go.transform.children.ToArray()) {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (!owner.gameObject.activeInHierarchy) {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!", owner);
                return null;
            }
            var co = new Coroutine(owner, routine);
            if (routine.MoveNext()) coroutines.Add(co);
            return co;
        }

        private static void Step(Coroutine co) {
            try {
                if (Object.Alive(co.owner) && co.routine.MoveNext()) return;
            } catch (Exception e) {
                Debug.LogException(e, co.owner);
            }
            coroutines.Remove(co);
        }

        internal static void DestroyLater(Object o) {
            if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o) {
            if (!Object.Alive(o)) return;
            if (o is GameObject go) {
                foreach (var c in go.components.ToArray()) {
                    if (c is Behaviour b) Remove(b, go.activeInHierarchy);
                    c.destroyed = true;
                }
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            } else if (o is Component c) {
                if (c is Behaviour b) Remove(b, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else {
                o.destroyed = true;
            }
        }

        private static void Remove(Behaviour b, bool active) {
            if (b.awoken && active && b.enabled) Send(b, "OnDisable");
            if (b.awoken) Send(b, "OnDestroy");
            behaviours.Remove(b);
            coroutines.RemoveAll(co => ReferenceEquals(co.owner, b));
        }

        /// <summary>
        /// Instantiate: copies the hierarchy, its components' fields (references inside the copy
        /// point into the copy), and brings it alive in the given scene (the active one if null).
        /// </summary>
        internal static Object Clone(Object original, SceneContent scene) {
            if (original is Component component) {
                var copy = (GameObject)Clone(component.gameObject, scene);
                return copy.components[component.gameObject.components.IndexOf(component)];
            }
            if (!(original is GameObject source)) {
                var asset = original.CloneMembers();
                asset.name = original.name + " (Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, null, map);
            foreach (var c in map.Values.OfType<Component>()) {
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType) {
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (field.GetValue(c) is Object value && map.TryGetValue(value, out var mapped)) field.SetValue(c, mapped);
                    }
                }
            }
            // A scene's content keeps its names.
            root.name = scene == null ? source.name + " (Clone)" : source.name;
            root.owner = scene ?? activeScene;
            foreach (var go in Hierarchy(root)) {
                go.isAsset = false;
                behaviours.AddRange(go.components.OfType<Behaviour>());
            }
            if (root.activeSelf) Activate(root);
            return root;
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            var go = new GameObject(source.name, true);
            go.activeSelfField = source.activeSelf;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            if (parent != null) {
                go.transform.parentField = parent;
                parent.children.Add(go.transform);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1)) {
                var copy = (Component)c.CloneMembers();
                copy.go = go;
                if (copy is Behaviour b) b.awoken = b.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>Runs the async continuations that project code posts, once a frame, on the frame's thread.</summary>
        private sealed class FrameContext : SynchronizationContext {
            private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) {
                lock (queue) queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            internal void Run() {
                int count;
                lock (queue) count = queue.Count;
                for (var i = 0; i < count; i++) {
                    (SendOrPostCallback d, object state) item;
                    lock (queue) item = queue.Dequeue();
                    try {
                        item.d(item.state);
                    } catch (Exception e) {
                        // Unity logs an exception thrown from an async void method.
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
