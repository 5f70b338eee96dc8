using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// The component each scene holds to receive the SceneData; it then marks the scene as set up
    /// through the SceneTransitioner, which hides the loading overlay.
    /// </summary>
    public class SceneBootstrapper : MonoBehaviour, ISceneDataReceiver
    {
        public SceneData sceneData { get; private set; }

        public async void OnReceivedData(SceneData data)
        {
            sceneData = data;
            await FindObjectOfType<SceneTransitioner>().MarkSceneAsSetUp();
        }
    }
}
