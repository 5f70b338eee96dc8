using UnityEngine;

public abstract class VoSingleton<T> : MonoBehaviour where T : MonoBehaviour {

    protected VoSingleton() {
    }

    public static T I => SingletonFactory.GetInstance();

    public virtual void Awake() {
        if (VoSingleton<T>.I != this) {
            Destroy(gameObject);
            return;
        }
    }

    public void OnDestroy() {
        SingletonFactory.Reset();
    }

    protected void ResetSingleton() {
        SingletonFactory.Reset();
    }

    protected class SingletonFactory {
        // constructor
        static SingletonFactory() {
        }

        private SingletonFactory() {
        }

        // instance holder
        private static T m_inst = null;

        // instance getter
        public static T GetInstance() {
            if (SingletonFactory.m_inst == null) {
                // When the scene has no active T, this yields null and the search repeats on each
                // access until one is found.
                SingletonFactory.m_inst = (T)FindObjectOfType(typeof(T));
            }

            return SingletonFactory.m_inst;
        }

        // ensure the next time instance is called a new one is found
        public static void Reset() {
            SingletonFactory.m_inst = null;
        }
    }
}
