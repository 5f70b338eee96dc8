/*
 * Contract for objects that take a SceneData instance through one callback.
 */
namespace BeastBreaker
{
	public interface ISceneDataReceiver
	{
		void OnReceivedData(SceneData data);
	}
}
