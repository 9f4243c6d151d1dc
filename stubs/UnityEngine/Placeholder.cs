// Stand-in for the Unity engine (UnityEngine): blank placeholders for the prefabs and art that are not here.
// A placeholder prefab is named after its asset and carries the MonoBehaviour class of that name where one
// exists; a component added to a placeholder object gets its null serialized fields filled as a prefab would
// have them: a child named after the field carrying the field's component, an empty TextAsset (in a bundle
// folder, the bundle's text asset named after the prefab), empty arrays and lists, a few levels deep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholder
    {
        private const int MaxDepth = 3;
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static GameObject Make(string name, string bundleDir)
        {
            var go = new GameObject(name, typeof(RectTransform), false);
            go.m_IsAsset = true;
            go.m_Placeholder = true;
            go.m_AssetPath = bundleDir == null ? null : Path.Combine(bundleDir, name);
            Type type = TypeNamed(name);
            if (type != null && typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                go.AddComponent(type);
            }
            return go;
        }

        /// <summary>The component class of that name, or null.</summary>
        internal static Type TypeNamed(string name)
        {
            Type found;
            if (s_Types.TryGetValue(name, out found))
            {
                return found;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        found = t;
                    }
                }
            }
            s_Types[name] = found;
            return found;
        }

        internal static GameObject MakeChild(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform), false);
            child.m_IsAsset = parent.m_IsAsset;
            child.m_Placeholder = true;
            child.m_PlaceholderDepth = parent.m_PlaceholderDepth + 1;
            child.m_AssetPath = parent.m_AssetPath;
            child.transform.m_Parent = parent.transform;
            parent.transform.m_Children.Add(child.transform);
            Engine.RefreshState(child);
            return child;
        }

        internal static void Fill(Component component)
        {
            GameObject go = component.gameObject;
            for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)
                        || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    object value = f.GetValue(component);
                    if (value != null && !(value is Object o && Object.IsNull(o)))
                    {
                        continue;
                    }
                    object filled = FillValue(go, f.Name, f.FieldType);
                    if (filled != null)
                    {
                        f.SetValue(component, filled);
                    }
                }
            }
        }

        private static object FillValue(GameObject go, string name, Type type)
        {
            bool deeper = go.m_PlaceholderDepth < MaxDepth;
            if (type == typeof(GameObject))
            {
                return deeper ? Child(go, name) : null;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!deeper || type.IsAbstract)
                {
                    return null;
                }
                GameObject child = ExistingChild(go, name) ?? Prefab.LoadNested(type, go, name) ?? MakeChild(go, name);
                return child.GetExistingComponent(type) ?? child.AddComponent(type);
            }
            if (type == typeof(TextAsset))
            {
                return TextAsset.FromFirstFile(go.m_AssetPath, new[] { ".lua.txt", ".txt", ".lua", ".bytes", ".json", ".xml" }) ?? new TextAsset("");
            }
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && !type.IsAbstract)
            {
                return Activator.CreateInstance(type);
            }
            if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        private static GameObject Child(GameObject go, string name)
        {
            return ExistingChild(go, name) ?? MakeChild(go, name);
        }

        private static GameObject ExistingChild(GameObject go, string name)
        {
            foreach (Transform child in go.transform.m_Children)
            {
                if (child.name == name)
                {
                    return child.gameObject;
                }
            }
            return null;
        }
    }
}
