// Stand-in for the Unity engine (UnityEngine): art assets as blank placeholders — Sprite, Texture, Texture2D,
// RenderTexture, AudioClip (1 s long), Material, Shader — with their pixels and values kept where the code sets them.
using System;

namespace UnityEngine
{
    internal static class Asset
    {
        /// <summary>
        /// A blank asset of the type; for a GameObject or an untyped load, the prefab of the file
        /// "filePath.prefab" where there is one, else a placeholder prefab.
        /// </summary>
        internal static Object Blank(Type type, string name, string bundleDir, string filePath = null)
        {
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = Prefab.Load(filePath, name, bundleDir) ?? Placeholder.Make(name, bundleDir);
                return typeof(Component).IsAssignableFrom(type) ? (Object)go.GetComponent(type) : go;
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; } = new Texture2D(2, 2);

        public Rect rect
        {
            get { return new Rect(0, 0, texture.width, texture.height); }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        internal Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
        }

        /// <summary>
        /// Out-of-range coordinates give Color.clear in this stub, unlike Unity, which clamps or
        /// repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return x < 0 || y < 0 || x >= width || y >= height ? Color.clear : m_Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                m_Pixels[y * width + x] = color;
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        /// <summary>Reads the screen, which is blank: the pixels of the area become clear.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.clear);
                }
            }
        }

        /// <summary>
        /// Empty in this stub, whereas Unity uploads the changed pixels to the GPU here.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>Takes the size of a PNG or JPEG image; the picture itself is not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                Resize(ReadInt(data, 16), ReadInt(data, 20));
                format = TextureFormat.RGBA32;
                return true;
            }
            for (int i = 2; i + 8 < data.Length; i++)
            {
                if (data[i] == 0xFF && (data[i + 1] == 0xC0 || data[i + 1] == 0xC2))
                {
                    Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                    format = TextureFormat.RGB24;
                    return true;
                }
            }
            return false;
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture in this stub, unlike Unity, which can hand back one from
        /// its pool of temporary textures; ReleaseTemporary below does nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void Release()
        {
        }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Always 1 s in this stub, unlike Unity, where it is the clip's real duration.
        /// </summary>
        public float length
        {
            get { return 1f; }
        }

        public bool UnloadAudioData()
        {
            return true;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null in this stub: any name gives a new shader, unlike Unity, which returns null
        /// for a shader it can't find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, object> m_Values = new System.Collections.Generic.Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            m_Values = new System.Collections.Generic.Dictionary<string, object>(source.m_Values);
        }

        public Shader shader { get; set; }

        public void SetColor(string name, Color value)
        {
            m_Values[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            m_Values[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Values[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Values[name] = value;
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which renders source into dest through the
        /// material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}
