/*
 * Lazily creates one persistent instance of T per closed generic type, guarded by a lock. If T
 * carries PrefabAttribute, the instance comes from instantiating that Resources prefab, and a
 * missing prefab or a missing T component throws. Otherwise a new empty object gets T added.
 * Either way the object is renamed and kept across scene loads.
 */
using UnityEngine;

public class SingletonManager<T> : MonoBehaviour where T : MonoBehaviour{

    private static object _lock = new object();
    private static T _instance;
    private static bool applicationIsQuitting = false;
    public static T I => Instance;
    public static T Instance {
        get {
            // Once any instance of this T has been destroyed, the static flag stays set, so
            // Instance returns null instead of creating a new object.
            if (applicationIsQuitting) {
                return null;
            }
            
            lock (_lock) {
                if (_instance == null) {
                    GameObject singletonObject = null;

                    if (System.Attribute.IsDefined(typeof(T), typeof(PrefabAttribute))) {
                        var prefabAttribute = (PrefabAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute));
                        var prefab = (GameObject)Resources.Load(prefabAttribute.PrefabName);
                        if (prefab == null) {
                            throw new System.Exception(string.Format("the prefab based singleton {0} was unable to load the resource at {1}", typeof(T), prefabAttribute.PrefabName));
                        }

                        singletonObject = Instantiate(prefab);
                        _instance = singletonObject.GetComponent<T>();
                        if (_instance == null) {
                            throw new System.Exception(string.Format("missing required component {0} on prefab {1}", typeof(T), prefabAttribute.PrefabName));
                        }
                    } else {
                        singletonObject = new GameObject();
                        _instance = singletonObject.AddComponent<T>();
                    }

                    singletonObject.name = "(singleton) " + (typeof(T)).ToString();
                    DontDestroyOnLoad(singletonObject);
                }

                return _instance;
            }
        }

    }

    /// <summary>
    /// Sets the shared flag for this T; an override should call base to keep that behaviour.
    /// </summary>
    public virtual void OnDestroy () {
        applicationIsQuitting = true;
    }


}
