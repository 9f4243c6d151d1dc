using System.IO;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Loads the named assets of an AssetItem: from its asset bundle (the hot-update folder first, then the
    /// packaged StreamingAssets) for hot-update items, else from Resources; reports the progress over the names,
    /// then the finish callback (and the fail callback when the bundle can't be opened).
    /// </summary>
    public class ResourcesManager
    {
        public enum ERESOURCES_LOAD_HOT_PATH
        {
            PersistentDataPath,
            StreamingAssetsPath,
        }

        private static ResourcesManager _instance;

        public static ResourcesManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ResourcesManager();
                }
                return _instance;
            }
        }

        /// <summary>Whether hot-update items look in the hot-update folder before the packaged files.</summary>
        public bool UseHotUpdateResources { get; set; }

        public void Load(AssetItem item)
        {
            if (item.HotUpdate)
            {
                item.Bundle = AssetBundleManager.Instance.LoadBundle(item.AssetBundleName, UseHotUpdateResources);
            }
            if (item.HotUpdate && item.Bundle == null)
            {
                Debug.LogError("Load asset bundle fail: " + item.AssetBundleName);
                item.FailCallback?.Invoke(item);
            }
            else
            {
                for (int i = 0; i < item.AssetNameList.Length; i++)
                {
                    string name = item.AssetNameList[i];
                    item.AssetObjectDic[name] = item.HotUpdate ? item.Bundle.LoadAsset(name, typeof(Object))
                        : Resources.Load(Path.Combine(item.AssetBundleName, name), typeof(Object));
                    item.ProgressCallback?.Invoke((i + 1f) / item.AssetNameList.Length);
                }
                item.AssetStage = EASSETSTAGE.FINISH;
            }
            item.FinishCallback?.Invoke(item);
        }

        public void UnLoad(AssetItem item)
        {
            if (item.Bundle != null)
            {
                item.Bundle.Unload(false);
                item.Bundle = null;
            }
        }
    }
}
