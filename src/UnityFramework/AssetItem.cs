/*
 * A load request: one bundle name, the asset names to take from it, an initially empty
 * name-to-object map and a stage for the loading code to fill, and finish, fail and progress
 * callbacks. The setters return the same item so a request can be built in one chained expression.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// A load request for named assets of one asset bundle (or Resources folder), filled by ResourcesManager.
    /// </summary>
    public class AssetItem
    {
        public string AssetBundleName { get; private set; }
        public string[] AssetNameList { get; private set; }
        public Dictionary<string, Object> AssetObjectDic { get; private set; }
        public EASSETSTAGE AssetStage { get; internal set; }
        public bool HotUpdate { get; private set; }
        internal Callback<AssetItem> FinishCallback { get; private set; }
        internal Callback<AssetItem> FailCallback { get; private set; }
        internal Callback<float> ProgressCallback { get; private set; }
        internal AssetBundle Bundle { get; set; }

        /// <summary>
        /// A single name is wrapped in a one-element array, so both constructors leave
        /// AssetNameList as an array.
        /// </summary>
        public AssetItem(string assetBundleName, string assetName) : this(assetBundleName, new[] { assetName })
        {
        }

        public AssetItem(string assetBundleName, string[] assetNames)
        {
            AssetBundleName = assetBundleName;
            AssetNameList = assetNames;
            AssetObjectDic = new Dictionary<string, Object>();
        }

        public AssetItem SetHotUpdate(bool hotUpdate = true)
        {
            HotUpdate = hotUpdate;
            return this;
        }

        /// <summary>
        /// Each call replaces all three callbacks, so leaving out fail or progress clears any set
        /// earlier.
        /// </summary>
        public AssetItem SetFinishCallBack(Callback<AssetItem> finish, Callback<AssetItem> fail = null, Callback<float> progress = null)
        {
            FinishCallback = finish;
            FailCallback = fail;
            ProgressCallback = progress;
            return this;
        }
    }
}
