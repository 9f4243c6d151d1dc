using System.IO;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Files on the device: folders, text, bytes and pictures under a folder, copies.
    /// </summary>
    public static class FileTool
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>A file, or a folder bundle (a bundle may be a folder here), is there.</summary>
        public static bool ExistsFile(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public static void DeleteFile(string directory, string fileName)
        {
            string path = Path.Combine(directory, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The picture in the file, or null when there is no file. A file that is not a picture gives a
        /// tiny texture (as LoadImage leaves it), which callers take for a bad download.
        /// </summary>
        public static Texture2D LoadTextureFile(string directory, string fileName)
        {
            string path = Path.Combine(directory, fileName);
            if (!File.Exists(path))
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(path));
            return texture;
        }

        public static string LoadTxtFile(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>Writes the file, making its folder where missing and replacing an older file.</summary>
        public static void WriteBytes(string directory, string fileName, byte[] bytes)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(Path.Combine(directory, fileName), bytes);
        }

        public static void WriteTxtFile(string directory, string fileName, string text)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, fileName), text);
        }

        /// <summary>Writes the picture as a PNG file.</summary>
        public static void WriteTextureFile(string directory, string fileName, Texture2D texture)
        {
            WriteBytes(directory, fileName, texture.EncodeToPNG());
        }

        /// <summary>Copies a file, making the target's folder where missing and replacing an older file.</summary>
        public static void FileCopy(string fromPath, string toPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(toPath));
            File.Copy(fromPath, toPath, true);
        }
    }
}
