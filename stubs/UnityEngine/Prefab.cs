// Stand-in for the Unity engine (UnityEngine): a prefab on disk, in the plainest form — a JSON file
// "<asset>.prefab" beside where the asset would be (in Resources/ or a bundle folder). It names the objects of the
// prefab, the components they carry and the serialized field values that matter; the rest is filled as for a
// placeholder prefab (see Placeholder.cs). Example:
//   { "components": { "UITipWindow": { "tipArray": ["Normal"] } },
//     "children": [ { "name": "Normal", "components": { "TipNormalWindow": { "tipBgType": "Normal" } } } ] }
// A field of a component or GameObject type takes the path of an object of the prefab ("" is the root); an art
// field (Sprite, AudioClip...) takes the name of a blank asset; arrays are JSON arrays; enums take member names;
// a property takes its value as a field does; a UnityEvent (Button.onClick) takes its persistent calls, as the editor
// wires them: [{ "target": "path", "method": "Name", "arg": "path" }] (the first component at target with a method
// of that name, called with the object at arg, or with no argument);
// Color and vectors take number arrays; a [Serializable] class takes a JSON object. A placeholder object made for a
// field of a component class T takes the prefab Resources/Prefabs/T.prefab where there is one, as a nested prefab.
// An object may also give its "position" (local, [x, y]) and its RectTransform "size" ([w, h]), or stand as a
// nested prefab: { "name": "_headDisplayer", "prefab": "HeadDisplayer" } is Resources/Prefabs/HeadDisplayer.prefab.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Prefab
    {
        /// <summary>The prefab of the file at path + ".prefab", or null when there is none.</summary>
        internal static GameObject Load(string path, string name, string bundleDir)
        {
            return Load(path, name, bundleDir, null);
        }

        /// <summary>The nested prefab of a component class, made as a child of the parent, or null.</summary>
        internal static GameObject LoadNested(Type type, GameObject parent, string name)
        {
            return Load(Path.Combine(Resources.Root, "Prefabs", type.Name), name, parent.m_AssetPath, parent);
        }

        private static GameObject Load(string path, string name, string bundleDir, GameObject parent)
        {
            if (path == null || !File.Exists(path + ".prefab"))
            {
                return null;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path + ".prefab")))
            {
                var components = new List<KeyValuePair<Component, JsonElement>>();
                JsonElement value;
                bool active = !doc.RootElement.TryGetProperty("active", out value) || value.GetBoolean();
                GameObject root = Build(doc.RootElement, name, parent, bundleDir, components);
                foreach (KeyValuePair<Component, JsonElement> pair in components)
                {
                    foreach (JsonProperty field in pair.Value.EnumerateObject())
                    {
                        FieldInfo f = FindField(pair.Key.GetType(), field.Name);
                        f.SetValue(pair.Key, Convert(field.Value, f.FieldType, root, bundleDir));
                    }
                }
                foreach (KeyValuePair<Component, JsonElement> pair in components)
                {
                    Placeholder.Fill(pair.Key);
                }
                root.m_ActiveSelf = active;
                Engine.RefreshState(root);
                return root;
            }
        }

        private static GameObject Build(JsonElement e, string name, GameObject parent, string bundleDir, List<KeyValuePair<Component, JsonElement>> components)
        {
            JsonElement value;
            if (e.TryGetProperty("prefab", out value))
            {
                return Load(Path.Combine(Resources.Root, "Prefabs", value.GetString()), e.GetProperty("name").GetString(), bundleDir, parent);
            }
            GameObject go = parent == null ? new GameObject(name, typeof(RectTransform), false) : Placeholder.MakeChild(parent, name ?? e.GetProperty("name").GetString());
            go.m_Placeholder = true;
            if (parent == null)
            {
                go.m_IsAsset = true;
                go.m_AssetPath = bundleDir == null ? null : Path.Combine(bundleDir, name);
            }
            if (name != null)
            {
                // The root stays inactive until its fields are set, so no Awake sees them unset.
                go.m_ActiveSelf = false;
            }
            else if (e.TryGetProperty("active", out value))
            {
                go.m_ActiveSelf = value.GetBoolean();
            }
            if (e.TryGetProperty("position", out value))
            {
                go.transform.localPosition = (Vector3)Convert(value, typeof(Vector3), null, null);
            }
            if (e.TryGetProperty("size", out value))
            {
                ((RectTransform)go.transform).sizeDelta = (Vector2)Convert(value, typeof(Vector2), null, null);
            }
            if (e.TryGetProperty("children", out value))
            {
                foreach (JsonElement child in value.EnumerateArray())
                {
                    Build(child, null, go, bundleDir, components);
                }
            }
            if (e.TryGetProperty("components", out value))
            {
                foreach (JsonProperty c in value.EnumerateObject())
                {
                    go.m_Placeholder = false;
                    Component component = go.AddComponent(Placeholder.TypeNamed(c.Name));
                    go.m_Placeholder = true;
                    components.Add(new KeyValuePair<Component, JsonElement>(component, c.Value));
                }
            }
            return go;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? t.GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            throw new ArgumentException("prefab: " + type.Name + " has no field " + name);
        }

        private static object Convert(JsonElement e, Type type, GameObject root, string bundleDir)
        {
            if (type.IsArray || typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    items.Add(Convert(item, element, root, bundleDir));
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                items.ForEach(item => list.Add(item));
                return list;
            }
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type))
            {
                var ev = (Events.UnityEventBase)Activator.CreateInstance(type);
                foreach (JsonElement call in e.EnumerateArray())
                {
                    JsonElement arg;
                    var target = (GameObject)Convert(call.GetProperty("target"), typeof(GameObject), root, bundleDir);
                    string method = call.GetProperty("method").GetString();
                    Component c = Array.Find(target.GetComponents<Component>(), x => x.GetType().GetMethod(method) != null);
                    ev.m_Persistent.Add(Tuple.Create((Object)c, c.GetType().GetMethod(method),
                        call.TryGetProperty("arg", out arg) ? (Object)Convert(arg, typeof(GameObject), root, bundleDir) : null));
                }
                return ev;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                string path = e.GetString();
                Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
                return type == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Asset.Blank(type, e.GetString(), bundleDir);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, e.GetString());
            }
            if (type == typeof(string))
            {
                return e.GetString();
            }
            if (type == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(e.GetDouble(), type);
            }
            if (type == typeof(Color) || type == typeof(Vector2) || type == typeof(Vector3))
            {
                var n = new List<float>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    n.Add(item.GetSingle());
                }
                if (type == typeof(Color))
                {
                    return new Color(n[0], n[1], n[2], n.Count > 3 ? n[3] : 1f);
                }
                return type == typeof(Vector2) ? (object)new Vector2(n[0], n[1]) : new Vector3(n[0], n[1], n.Count > 2 ? n[2] : 0f);
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (JsonProperty field in e.EnumerateObject())
            {
                FieldInfo f = FindField(type, field.Name);
                f.SetValue(obj, Convert(field.Value, f.FieldType, root, bundleDir));
            }
            return obj;
        }
    }
}
