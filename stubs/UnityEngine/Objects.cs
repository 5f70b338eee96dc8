// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): plain C#, no native side. PlayerLoop sends the messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) {
            if (ReferenceEquals(b, null)) return !Alive(a);
            if (ReferenceEquals(a, null)) return !Alive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// This stub has only this overload; Unity's Instantiate also takes a parent, a position
        /// and a rotation.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)PlayerLoop.Clone(original, null);

        public static void Destroy(Object obj) => PlayerLoop.DestroyLater(obj);

        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go.transform.parent != null) {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.owner = PlayerLoop.dontDestroyScene;
        }

        public static Object FindObjectOfType(Type type) {
            foreach (var go in PlayerLoop.objects) {
                if (go.isAsset || !go.activeInHierarchy) continue;
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        internal Object CloneMembers() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        // The scene of a root object; a child is in its root's scene.
        internal SceneContent owner;
        internal bool activeSelfField = true;

        public Transform transform { get; }

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) : this(name, false) {
        }

        public GameObject(string name, params Type[] components) : this(name, false) {
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool asset) {
            this.name = name;
            isAsset = asset;
            owner = PlayerLoop.activeScene;
            PlayerLoop.objects.Add(this);
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
        }

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(transform.root.gameObject.owner);

        public void SetActive(bool value) {
            if (activeSelfField == value) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            activeSelfField = value;
            if (isAsset || !parentActive) return;
            if (value) PlayerLoop.Activate(this);
            else PlayerLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// This stub does not check DisallowMultipleComponent, so a second such component is added;
        /// Unity refuses to add it.
        /// </summary>
        public Component AddComponent(Type type) {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (var requiredType in required.types) {
                    if (GetComponent(requiredType) == null) AddComponent(requiredType);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            if (!isAsset) PlayerLoop.Added(component);
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && Alive(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => components.Where(c => c is T && Alive(c)).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>();
            foreach (var go in PlayerLoop.Hierarchy(this)) {
                if (includeInactive || go.activeInHierarchy) found.AddRange(go.GetComponents<T>());
            }
            return found.ToArray();
        }
    }

    public class Component : Object {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component {
        private bool enabledField = true;
        internal bool awoken;
        internal bool started;

        public bool enabled {
            get => enabledField;
            set {
                if (enabledField == value) return;
                enabledField = value;
                if (awoken && Alive(this) && go.activeInHierarchy) PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledField && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        /// <summary>
        /// Each yield here waits exactly one frame, whatever value is yielded, because Step only
        /// calls MoveNext and never reads Current; Unity honours yielded instructions such as
        /// WaitForSeconds or a nested coroutine. This stub also has no StopCoroutine or
        /// StopAllCoroutines.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
    }

    public sealed class Coroutine {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            this.routine = routine;
        }
    }
}
