/*
 * Bundles values handed to a newly loaded scene, flattening any SceneData passed in so nested
 * bundles merge into one list; GetData returns the first element of the requested type.
 */
using System.Collections.Generic;
using BeastBreaker.Data;

namespace BeastBreaker
{
    public class SceneData
    {
        public SceneID previousScene;
        
        private List<object> data;
        
        public SceneData(params object[] data)
        {
            this.data = new List<object>();
            foreach (var dataElement in data)
            {
                AddData(dataElement);
            }
        }

        public void AddData(object data)
        {
            if (data is SceneData sceneData)
            {
                foreach (var dataItem in sceneData.data)
                {
                    AddData(dataItem);
                }
            }
            else
            {
                this.data.Add(data);
            }
        }
        
        /// <summary>
        /// Searches in insertion order; null elements never match, and default means no match.
        /// </summary>
        public T GetData<T>()
        {
            foreach (var item in data)
            {
                if (item is T typedItem)
                {
                    return typedItem;
                }
            }

            return default;
        }
    }
}
