// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with Unity's null semantics
// (a destroyed object compares equal to null), Destroy at the end of the frame and Instantiate as a deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = ++s_NextId;
        private string m_Name;
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && ReferenceEquals(o, null))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        /// <summary>As in Unity: a destroyed object equals null; two objects are equal only if they are the same.</summary>
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null))
            {
                return IsNull(b);
            }
            if (ReferenceEquals(b, null))
            {
                return a.m_Destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        /// <summary>
        /// This does nothing in this stub; in Unity it keeps the object alive through the load of
        /// another scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // Assets (textures, clips, text) are shared: a copy keeps the same content.
                T copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject clone = CloneHierarchy(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, false);
                }
            }
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            else
            {
                Engine.AddRoot(clone);
            }
            Engine.RefreshState(clone);
            return original is GameObject ? (T)(object)clone : (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform.GetType(), false);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_Placeholder = source.m_Placeholder;
            copy.m_PlaceholderDepth = source.m_PlaceholderDepth;
            copy.m_AssetPath = source.m_AssetPath;
            map[source] = copy;
            map[source.transform] = copy.transform;
            source.transform.CopyTo(copy.transform);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || IsNull(c))
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = copy;
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).m_Enabled = b.m_Enabled;
                }
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies the serialized fields (public or [SerializeField]) of a component as Unity's Instantiate does:
        /// references into the copied hierarchy point at the copies, arrays, lists and [Serializable] classes are
        /// copied, and the other fields keep their initial values. Engine components copy all their fields.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map, bool all)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly && !engine)
                    {
                        continue;
                    }
                    if (!all && !engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (engine && !all && (value is Delegate || value is UnityEngine.Events.UnityEventBase))
                    {
                        (value as UnityEngine.Events.UnityEventBase)?.CopyPersistentTo((UnityEngine.Events.UnityEventBase)f.GetValue(target), map);
                        continue;
                    }
                    f.SetValue(target, CopyValue(value, f.FieldType, map, engine));
                }
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<object, object> map, bool engine)
        {
            if (value == null || value is string || type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (value is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), copy.GetType().GetElementType(), map, engine), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                Type element = value.GetType().GetGenericArguments()[0];
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, element, map, engine));
                }
                return copy;
            }
            if (!engine && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !value.GetType().IsValueType)
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map, false);
                return copy;
            }
            // A Dictionary field is handed to the clone as the same object here, shared with the
            // original. Unity does not serialize a Dictionary, so its clone would keep the field's
            // initial value.
            return value;
        }
    }
}
