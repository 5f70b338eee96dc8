// Stand-in for Unity's scenes: a scene is a name and the root objects that lie in it.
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
}
