using System.IO;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// The game's folders: the persistent data folder and its sub-folders, the packaged StreamingAssets, and the
    /// platform folder name.
    /// </summary>
    public static class Define_Path
    {
        public static string Platform
        {
            get { return "Android"; }
        }

        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath; }
        }

        public static string StreamingAssetsPath
        {
            get { return Application.streamingAssetsPath; }
        }

        public static string ApkPath
        {
            get { return Path.Combine(PersistentDataPath, "Apk"); }
        }

        public static string NetPicSavePath
        {
            get { return Path.Combine(PersistentDataPath, "NetPic"); }
        }
    }
}
