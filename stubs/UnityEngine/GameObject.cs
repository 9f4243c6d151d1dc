// Stand-in for the Unity engine (UnityEngine): GameObject, a named node of the scene holding components.
// Objects made from a placeholder prefab are placeholders too: GetComponent of a concrete type adds it, and a
// component added to one gets its null serialized fields filled (see Placeholder.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Components sit in one list headed by the transform, and queries match by type over that
    /// list, the child tree or the parent chain; adding a MonoBehaviour hands it to the engine at
    /// once.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>A prefab asset: not in the scene, receives no lifecycle messages.</summary>
        internal bool m_IsAsset;
        internal bool m_Placeholder;
        internal int m_PlaceholderDepth;
        /// <summary>Bundle folder and name of the placeholder prefab this object came from, where its text asset is.</summary>
        internal string m_AssetPath;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>
        /// Gives a new object a RectTransform, unlike Unity, where a GameObject made this way gets
        /// a plain Transform.
        /// </summary>
        public GameObject(string name) : this(name, typeof(RectTransform), true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, Type transformType, bool inScene)
        {
            this.name = name;
            m_Transform = (Transform)Activator.CreateInstance(transformType ?? typeof(RectTransform), true);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (inScene)
            {
                Engine.AddRoot(this);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_IsAsset || m_Destroyed)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            Engine.RefreshState(this);
        }

        /// <summary>The active object at a path of names from a root of the scene.</summary>
        public static GameObject Find(string name)
        {
            // With no slash, only root objects match the name, unlike Unity, where a bare name
            // finds an active object anywhere; a "NAME#N" part here also picks the N-th active
            // child of that name.
            GameObject go = EngineHost.Find(name);
            return go != null && go.activeInHierarchy ? go : null;
        }

        public bool CompareTag(string tag)
        {
            // Plain string comparison, so any tag compares, unlike Unity, which reports an error
            // for a tag that is not defined.
            return this.tag == tag;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!IsNull(c) && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            if (m_Placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return AddComponent(type);
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (!IsNull(c) && c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            if (all.Length > 0)
            {
                return all[0];
            }
            return m_Placeholder ? GetComponent<T>() : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.m_IsAsset)
            {
                return;
            }
            foreach (Component c in go.m_Components)
            {
                if (!IsNull(c) && c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Collect(child.gameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Searches inactive objects too, unlike Unity, whose GetComponentInParent without
            // includeInactive skips inactive objects.
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                foreach (Component c in t.gameObject.m_Components)
                {
                    if (!IsNull(c) && c is T found)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return m_Transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("Cannot add component of type " + type.Name + " to " + name);
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetExistingComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (m_Placeholder)
            {
                Placeholder.Fill(c);
            }
            if (c is MonoBehaviour mb)
            {
                Engine.RefreshBehaviour(mb);
            }
            return c;
        }

        internal Component GetExistingComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!IsNull(c) && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object, as Unity's SendMessage does.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !IsNull(mb))
                {
                    Engine.Invoke(mb, methodName, value == null ? new object[0] : new[] { value });
                }
            }
        }
    }
}
