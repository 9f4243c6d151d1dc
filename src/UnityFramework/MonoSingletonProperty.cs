using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// The instance of a component singleton: found or made on the object at the path its MonoSingletonPath
    /// gives (the objects of the path are made where missing), with OnSingletonInit called once.
    /// </summary>
    public static class MonoSingletonProperty<T> where T : MonoBehaviour, ISingleton
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    object[] attributes = typeof(T).GetCustomAttributes(typeof(MonoSingletonPath), true);
                    string path = attributes.Length > 0 ? ((MonoSingletonPath)attributes[0]).PathInHierarchy : typeof(T).Name;
                    GameObject go = GameObjectTool.FindOrCreate(path);
                    _instance = go.GetComponent<T>() ?? go.AddComponent<T>();
                    _instance.OnSingletonInit();
                }
                return _instance;
            }
        }
    }
}
