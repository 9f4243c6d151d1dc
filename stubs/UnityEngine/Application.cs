// Stand-in for the Unity engine (UnityEngine): Application and Screen. The platform is Android; the persistent
// folder is the one the host gives (default ./data); StreamingAssets is the folder beside the build output.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every line logged, as Unity does.</summary>
        public static event LogCallback logMessageReceived;

        internal static void OnLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ClearLogHandlers()
        {
            logMessageReceived = null;
        }

        internal static string s_PersistentDataPath = Path.GetFullPath("data");

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string version
        {
            get { return "1.0.0"; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static void Quit()
        {
            EngineHost.Quit();
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }
}
