using System.IO;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Finds and opens asset bundles: the hot-update folder (HotUpdatePath) first, then the packaged
    /// StreamingAssets. Bundles here have no dependencies on one another.
    /// </summary>
    public class AssetBundleManager
    {
        private static AssetBundleManager _instance;

        public static AssetBundleManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssetBundleManager();
                }
                return _instance;
            }
        }

        public string HotUpdatePath { get; set; }

        public void Log()
        {
            Debug.Log("AssetBundleManager HotUpdatePath = " + HotUpdatePath);
        }

        /// <summary>The bundles a bundle depends on, to be downloaded with it (none here).</summary>
        public string[] CheckAssetBundleDependencies(string assetBundleName, bool recursive)
        {
            return new string[0];
        }

        internal AssetBundle LoadBundle(string assetBundleName, bool useHotUpdate)
        {
            if (useHotUpdate && !string.IsNullOrEmpty(HotUpdatePath))
            {
                string hotPath = Path.Combine(HotUpdatePath, assetBundleName);
                if (File.Exists(hotPath) || Directory.Exists(hotPath))
                {
                    return AssetBundle.LoadFromFile(hotPath);
                }
            }
            return AssetBundle.LoadFromFile(Path.Combine(Define_Path.StreamingAssetsPath, Define_Path.Platform, assetBundleName));
        }
    }
}
