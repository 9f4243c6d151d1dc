using System;

namespace UnityFramework
{
    /// <summary>
    /// Where a component singleton lives in the scene, as a path of object names ("[Game]/GameManager").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MonoSingletonPath : Attribute
    {
        public string PathInHierarchy { get; private set; }

        public MonoSingletonPath(string pathInHierarchy)
        {
            PathInHierarchy = pathInHierarchy;
        }
    }
}
