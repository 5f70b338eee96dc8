// Stand-in for Unity's scenes (UnityEngine.SceneManagement): a scene is a name and the root
// objects that lie in it.
using System.Linq;

namespace UnityEngine {
    internal sealed class SceneContent {
        public readonly string name;

        public SceneContent(string name) {
            this.name = name;
        }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        internal readonly SceneContent content;

        internal Scene(SceneContent content) {
            this.content = content;
        }

        public string name => content?.name;

        public bool isLoaded => content != null && (PlayerLoop.scenes.Contains(content) || content == PlayerLoop.dontDestroyScene);

        public GameObject[] GetRootGameObjects() {
            var scene = content;
            return PlayerLoop.objects.Where(go => !go.isAsset && go.transform.parent == null && go.owner == scene).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.content == b.content;
        public static bool operator !=(Scene a, Scene b) => a.content != b.content;
        public override bool Equals(object other) => other is Scene s && s.content == content;
        public override int GetHashCode() => content == null ? 0 : content.GetHashCode();
    }

    public enum LoadSceneMode {
        Single,
        Additive
    }

    public static class SceneManager {
        public static Scene GetActiveScene() => new Scene(PlayerLoop.activeScene);

        public static bool SetActiveScene(Scene scene) {
            if (!scene.isLoaded) return false;
            PlayerLoop.activeScene = scene.content;
            return true;
        }

        /// <summary>
        /// Loads a scene holding copies of the given roots. A Single load first destroys the
        /// loaded scenes' objects, but not those kept by DontDestroyOnLoad, and makes the new
        /// scene active.
        /// </summary>
        internal static Scene Load(string name, GameObject[] roots, LoadSceneMode mode) {
            if (mode == LoadSceneMode.Single) {
                foreach (var loaded in PlayerLoop.scenes.ToArray()) {
                    foreach (var root in new Scene(loaded).GetRootGameObjects()) PlayerLoop.DestroyNow(root);
                }
                PlayerLoop.scenes.Clear();
            }
            var scene = new SceneContent(name);
            PlayerLoop.scenes.Add(scene);
            if (mode == LoadSceneMode.Single) PlayerLoop.activeScene = scene;
            foreach (var root in roots) PlayerLoop.Clone(root, scene);
            return new Scene(scene);
        }
    }
}
