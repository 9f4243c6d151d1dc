using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Helpers for scene objects.
    /// </summary>
    public static class GameObjectTool
    {
        public static void ReplaceNameWithoutClone(GameObject go)
        {
            go.name = go.name.Replace("(Clone)", "");
        }

        /// <summary>The object at a path of names from a root of the scene, made where missing.</summary>
        public static GameObject FindOrCreate(string path)
        {
            Transform parent = null;
            foreach (string name in path.Split('/'))
            {
                Transform found = parent == null ? GameObject.Find(name)?.transform : parent.Find(name);
                if (found == null)
                {
                    found = new GameObject(name).transform;
                    found.SetParent(parent, false);
                }
                parent = found;
            }
            return parent.gameObject;
        }
    }
}
