// Stand-in for the Unity engine (UnityEngine): Resources (the Resources/ folder beside the build output),
// TextAsset and AssetBundle (a file or folder on disk). What is not on disk loads as a blank placeholder.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text);
            name = "";
        }

        private TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_Bytes); }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        /// <summary>The text asset of the first existing file among path + each extension, or null.</summary>
        internal static TextAsset FromFirstFile(string path, string[] extensions)
        {
            if (path == null)
            {
                return null;
            }
            foreach (string extension in extensions)
            {
                if (File.Exists(path + extension))
                {
                    return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(path + extension));
                }
            }
            return null;
        }
    }

    public static class Resources
    {
        internal static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".lua.txt" };

        internal static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset))
            {
                return TextAsset.FromFirstFile(Path.Combine(Root, path), s_TextExtensions);
            }
            return Asset.Blank(type, Path.GetFileName(path), null, Path.Combine(Root, path));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { m_IsDone = true };
        }
    }

    public class AssetBundle : Object
    {
        private string m_Path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle { m_Path = path, name = Path.GetFileName(path) };
        }

        /// <summary>
        /// A file of a bundle folder named after the asset where there is one (a text asset, or the bundle's
        /// prefab whose script reads it); for a bundle file, the prefab Resources/Prefabs/[asset].prefab where
        /// there is one; else a blank placeholder of the type.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            string dir = Directory.Exists(m_Path) ? m_Path : null;
            if (type == typeof(TextAsset))
            {
                return TextAsset.FromFirstFile(dir == null ? null : Path.Combine(dir, name), Resources.s_TextExtensions);
            }
            return Asset.Blank(type, name, dir, Path.Combine(dir ?? Path.Combine(Resources.Root, "Prefabs"), name));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Destroyed = true;
        }
    }
}
