/*
 * Self-referencing contract whose add and remove callbacks receive a ResourceCollection of the
 * implementing type.
 */
namespace BeastBreaker.Resources
{
	public interface IResourceObject<T> where T : IResourceObject<T>
	{
		void OnAddedToCollection(ResourceCollection<T> resource);
		void OnRemovedFromCollection(ResourceCollection<T> resource);
	}
}
