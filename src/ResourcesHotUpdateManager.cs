/*
 * Keeps the resource files under the hot-update folder in step with the resource manifest
 * (ResourceHotUpdateInfo.txt). At startup it reads the install package's manifest and compares it
 * with the local one. Stale files are deleted, then changed or new files are copied out of
 * StreamingAssets through throttled per-file coroutines, and the package manifest is written back.
 * Later, it builds download requests for missing bundles and their dependencies, gated by network
 * state and user consent, and it can verify local files by MD5 to restore them.
 * SetHotUpdateLoadPath must run first to set HotUpdatePath, and InitLocalHotupdateResouseCode must
 * run next because it fills the manifest that the lookup, download and restore methods read.
 */
using UnityEngine;
using System.Collections;
using UnityFramework;
using System.IO;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Text;
using ResourcePackage;


/// <summary>
/// Plain data record for one file to check: its stored name, its relative location, its local save
/// path, its type, its expected MD5 and whether a local copy exists.
/// </summary>
public class ResourcesHotCheckMsg
{
	public string fileName; //下载后保存的文件名
	public string relativePath; //远程下载地址，以及本地存储，相对路径，不包含文件名
	public string savePath; //本地保存的路径
	public int ResourcesType; //资源类型
	public string MD5; //文件MD5码
	public bool LocalFileExists; //本地文件是否已经存在
}

/// <summary>
/// 资源热更新管理
/// 
/// 安装包资源拷贝，资源检测下载与修复
/// </summary>
public class ResourcesHotUpdateManager
{
    #region singleton
    /// <summary>
    /// Created on first access to Instance, and the constructor reads Client.Instance.serverEnv at
    /// that moment, so Client must be initialised before anything touches Instance.
    /// </summary>
    static ResourcesHotUpdateManager _instance;
    public static ResourcesHotUpdateManager Instance {
		get {
			if (_instance == null) {
				_instance = new ResourcesHotUpdateManager ();
			}
			return _instance;
		}
	}

    /// <summary>
    /// 热更新文件存放目录
    /// </summary>
    public string HotUpdatePath
    {
        // Null until SetHotUpdateLoadPath runs with one of its two handled values; a pathType
        // matching neither branch leaves the previous value in place.
        get { return _hotupdatePath; }
    }
    #endregion

    #region Const

    //外网真实储存仓库
    private static string DownloadURLHead { get { return ConfigManager.Instance.DownloadURLHead; } }

	//外网内测服务器
	private static string DownloadURLHead_Test_Internal { get { return ConfigManager.Instance.DownloadURLHead_Test_Internal; } }
    //外网测试服务器
    private static string DownloadURLHead_Test_External { get { return ConfigManager.Instance.DownloadURLHead_Test_External; } }

	/// <summary>
	/// Appended directly to HotUpdatePath, so the leading slash forms the separator; every init
	/// deletes this folder recursively.
	/// </summary>
	public const string CachePath = "/DownloadCache/";
    #endregion

    /// <summary>
    /// 所用下载域名
    /// </summary>
    private string _usingDownloadURL;
    string _hotupdatePath; //热更新文件存放路径

    /// <summary>
    /// Manifest parsed from the install package; it stays null until InitLocalHotupdateResouseCode
    /// assigns it, and the lookup, download and restore methods dereference or check it.
    /// </summary>
    ResourceHotUpdateInfo _resourceHotUpdateInfo;

    /// <summary>
    /// Count of CopyFileToPath coroutines whose request has not returned yet;
    /// CopyDefaultResToPersistentPath stalls while it exceeds 50.
    /// </summary>
    private int CopyFileCoroutineCount = 0;


    /// <summary>
    /// 初始化热更新管理器
    /// </summary>
    private ResourcesHotUpdateManager()
    {
        // The host is fixed once, at construction: Test_Internal uses the internal test head,
        // External uses the external test head, and every other environment uses the real
        // repository head; because of the singleton, later environment changes are not seen.
        switch (Client.Instance.serverEnv)
        {
            case Client.ServerEnv.Test_Internal:
                _usingDownloadURL = DownloadURLHead_Test_Internal;
                break;
            case Client.ServerEnv.External:
                _usingDownloadURL = DownloadURLHead_Test_External;
                break;
            default:
                _usingDownloadURL = DownloadURLHead;
                break;
        }
    }

    /// <summary>
    /// 设置热更新结果加载路径
    /// </summary>
    /// <param name="pathType"></param>
    public void SetHotUpdateLoadPath(ResourcesManager.ERESOURCES_LOAD_HOT_PATH pathType)
    {
        // The platform folder is appended after a slash, so for example the persistent data root
        // plus "/" plus Define_Path.Platform becomes the hot-update root.
        if (pathType == ResourcesManager.ERESOURCES_LOAD_HOT_PATH.PersistentDataPath)
        {
            _hotupdatePath = Define_Path.PersistentDataPath + "/" + Define_Path.Platform;
        }
        else if (pathType == ResourcesManager.ERESOURCES_LOAD_HOT_PATH.StreamingAssetsPath)
        {
            _hotupdatePath = Define_Path.StreamingAssetsPath + "/" + Define_Path.Platform;
        }
    }

    /// <summary>
    /// 初始化本地热更新资源
    /// </summary>
    public IEnumerator InitLocalHotupdateResouseCode(Callback<int, int> progressReport, bool forceCopy)
    {
        // Reading through UnityWebRequest with a URI rather than File also works on platforms
        // where StreamingAssets sits inside a compressed package.
        System.Uri currentPath = new System.Uri(Path.Combine(Define_Path.StreamingAssetsPath, Define_Path.Platform, "ResourceHotUpdateInfo.txt"));

        //读取安装包中的资源信息文件
        UnityWebRequest load = UnityWebRequest.Get(currentPath);
        yield return load.SendWebRequest();

        //解析热更新文件信息
        string result = load.downloadHandler.text;
        ResourceHotUpdateInfo currentInfo = new ResourceHotUpdateInfo(result);
        // Stored before the comparison so that later MD5 and download lookups describe the
        // packaged resources, not the local manifest.
        _resourceHotUpdateInfo = currentInfo;
        Debug.Log("安装包资源信息路径 = " + currentPath);
        Debug.Log("安装包资源信息 条目数量 = " + currentInfo.ItemList.Count);

        //获取本地数据存储目录下的资源文件夹
        string localFolderPath = Path.Combine(HotUpdatePath, "ResourceHotUpdateInfo.txt");
        Debug.Log("本地资源文件夹 = " + localFolderPath);
        ResourceHotUpdateInfo localInfo = null;

        // Without a local manifest, localInfo stays null, and the else branch below treats the run
        // as a first install.
        if (FileTool.ExistsFile(localFolderPath))
        {
            result = FileTool.LoadTxtFile(localFolderPath);
            localInfo = new ResourceHotUpdateInfo(result);
        }
        List<ResourceHotUpdateItemInfo> copyList = new List<ResourceHotUpdateItemInfo>();
        List<ResourceHotUpdateItemInfo> deleteList = new List<ResourceHotUpdateItemInfo>(); //list是本地的，需要删除的列表
        DateTime startTime = DateTime.Now;


        if (localInfo != null)
        {
            // deleteList starts as every local entry, and entries are struck off as they prove
            // current. Example: local A(x), B(y), C and package A(x), B(z), D end with deleteList
            // {B, C} and copyList {B, D}. With forceCopy, the continue skips all matching, so
            // every local file is deleted and every package file is recopied.
            deleteList = new List<ResourceHotUpdateItemInfo>(localInfo.ItemList);

            for (int i = 0; i < currentInfo.ItemList.Count; i++)
            {
                ResourceHotUpdateItemInfo newItem = currentInfo.ItemList[i];
                // Package folder entries are never compared or queued in this branch.
                if (newItem.FileType != ResourcePackageFileType.Folder)
                {
                    if (forceCopy)
                    {
                        copyList.Add(newItem);
                        continue;
                    }
                    bool isNewItem = true;
                    for (int j = 0; j < deleteList.Count; j++)
                    {
                        ResourceHotUpdateItemInfo fileItem = deleteList[j];
                        // Folder entries are dropped from deleteList as the scan meets them; the
                        // j-- keeps the index on the element that shifted into slot j.
                        if (fileItem.FileType == ResourcePackageFileType.Folder)
                        {
                            deleteList.Remove(fileItem);
                            j--;
                        }
                        else if (newItem.FolderPath.Equals(fileItem.FolderPath) && newItem.FileName.Equals(fileItem.FileName))
                        {
                            isNewItem = false;
                            // The same path with the same MD5 means the file is current. Removing
                            // it keeps it on disk and also shortens the scans for later package
                            // items.
                            if (newItem.MD5.Equals(fileItem.MD5))
                            {
                                deleteList.Remove(fileItem);
                                break;
                            }
                            else
                            {
                                // A changed file stays in deleteList as well, which is why
                                // deletion must finish before copying: the old file is removed and
                                // then rewritten.
                                copyList.Add(newItem);
                                break;
                            }
                        }
                    }
                    if (isNewItem)
                    {
                        Debug.Log("添加新的资源  " + newItem.FileName);
                        copyList.Add(newItem);
                    }
                }
            }
        }
        else
        {
            // Every package entry, folders included, is queued; the copy step skips folder entries
            // itself.
            copyList = new List<ResourceHotUpdateItemInfo>(currentInfo.ItemList);
            //本地没有资源信息，则删除原有的文件
            FileInfo localFileInfo;
            localFileInfo = new FileInfo(HotUpdatePath);
            if (localFileInfo.Exists)
            {
                localFileInfo.Delete();
            }
        }

        // The download cache under the hot-update root is removed recursively on every init,
        // whatever the comparison found.
        DirectoryInfo localCacheFolderInfo = new DirectoryInfo(Instance.HotUpdatePath + CachePath);
        //删除缓存目录
        if (localCacheFolderInfo.Exists)
        {
            localCacheFolderInfo.Delete(true);
        }

        DateTime endTime = DateTime.Now;
        // TimeSpan.Seconds is only the seconds component, so a 75-second comparison logs 15.
        Debug.Log("文件比对用时 = " + (endTime - startTime).Seconds);

        startTime = DateTime.Now;
        // Awaited before the copy so that files present in both lists are deleted first and
        // written afterwards, never the reverse.
        yield return IEDeleteHotRes(deleteList);

        endTime = DateTime.Now;
        Debug.Log("删除文件用时 = " + (endTime - startTime).Seconds);

        startTime = DateTime.Now;
        yield return CopyDefaultResToPersistentPath(progressReport, copyList);

        endTime = DateTime.Now;
        Debug.Log("拷贝文件用时 = " + (endTime - startTime).Seconds);

        // Points the manifest at HotUpdatePath before writing; the next init looks for its local
        // manifest at HotUpdatePath/ResourceHotUpdateInfo.txt.
        currentInfo.WildcardPath = HotUpdatePath;
        currentInfo.WriteResourceInfo();

        yield return null;
    }

    /// <summary>
    /// 删除本地热更新资源
    /// </summary>
    /// <param name="deleteList">删除的本地列表 本地列表 - 从热更新文件下载的列表  可能是多余的</param>
    /// <returns></returns>
    private IEnumerator IEDeleteHotRes(List<ResourceHotUpdateItemInfo> deleteList)
    {
        // One reusable WaitForFixedUpdate spreads the deletions over physics steps, one file entry
        // per step.
        WaitForFixedUpdate fixedWaitForSeconds = new WaitForFixedUpdate();
        for (int i = 0; i < deleteList.Count; i++)
        {
            if (deleteList[i].FileType != ResourcePackageFileType.Folder)
            {
                FileInfo localFile;
                // FolderPath is concatenated as is, so a FolderPath of "/ui" with a FileName of
                // "a.ab" targets HotUpdatePath/ui/a.ab.
                localFile = new FileInfo(HotUpdatePath + deleteList[i].FolderPath + "/" + deleteList[i].FileName);
                if (localFile.Exists)
                {
                    localFile.Delete();
                }

                // The yield follows every file entry, even when the file was already absent, so
                // the loop takes one fixed step per listed file.
                yield return fixedWaitForSeconds;
            }
        }
    }

    private IEnumerator CopyDefaultResToPersistentPath2(Callback<int, int> progressReport, List<ResourceHotUpdateItemInfo> copyList)
    {
        WaitForFixedUpdate fixedWaitForSeconds = new WaitForFixedUpdate();
        //创建Client/win文件夹
        FileTool.CreateDirectory(Path.Combine(Define_Path.PersistentDataPath, Define_Path.Platform));
        int totalSize = 0;
        Parallel.ForEach(copyList, (item) =>
        {
            string filePath = Path.Combine(Define_Path.StreamingAssetsPath, Define_Path.Platform)
                + item.FolderPath + "/" + item.FileName;

            string toPath = Path.Combine(Define_Path.PersistentDataPath, Define_Path.Platform)
                + item.FolderPath + "/" + item.FileName;

            FileTool.FileCopy(filePath, toPath);

            Interlocked.Add(ref totalSize, 1);
        });

        while (totalSize != copyList.Count)
        {
            yield return fixedWaitForSeconds;
            if (progressReport != null)
            {
                progressReport(totalSize, copyList.Count);
            }
        }
    }

    /// <summary>
    /// Static and never reset, so only the first 20 successful copy reads in the whole session are
    /// logged.
    /// </summary>
    static int logCount = 0;
    /// <summary>
    /// 调用相应的协程将热更文件复制到持久化目录
    /// </summary>
    /// <returns></returns>
    private IEnumerator CopyDefaultResToPersistentPath(Callback<int, int> progressReport, List<ResourceHotUpdateItemInfo> copyList)
	{
		// Source and destination paths are built in two reused StringBuilders that are cleared at
		// the start of each file entry.
		WaitForFixedUpdate fixedWaitForSeconds = new WaitForFixedUpdate ();
		StringBuilder filePath = new StringBuilder ();
		StringBuilder toPath = new StringBuilder ();

		for (int i = 0; i < copyList.Count; i++)
		{


			ResourceHotUpdateItemInfo itemInfo = copyList[i];
			if (itemInfo.FileType != ResourcePackageFileType.Folder)
			{
				filePath.Clear ();
				toPath.Clear ();
				//file path
				filePath.Append(Define_Path.StreamingAssetsPath);
				filePath.Append("/");
				filePath.Append(Define_Path.Platform);
				filePath.Append(itemInfo.FolderPath);
				filePath.Append("/");
				filePath.Append(itemInfo.FileName);

				// Converting the absolute path to a System.Uri turns it into a file URI that
				// UnityWebRequest can fetch.
				System.Uri filePathToUri = new System.Uri(filePath.ToString());
				//to path
				toPath.Append(HotUpdatePath);
				// Only the destination folder is built here; the file name travels separately to
				// FileTool.WriteBytes.
				toPath.Append(itemInfo.FolderPath);

				// Throttle: the loop waits one frame at a time while more than 50 copies are
				// pending. CopyFileToPath increments the counter before its first yield, which
				// Unity runs inside StartCoroutine, so the count is current when the next file is
				// checked.
				while (CopyFileCoroutineCount > 50)
				{
					yield return 1;
				}
                // Started on CoroutineManager, so each copy runs on its own; this loop does not
                // wait for it.
                CoroutineManager.Instance.StartCoroutine(CopyFileToPath(filePathToUri.ToString(), toPath.ToString(), itemInfo.FileName));

				if (progressReport != null)
				{
					// Reports the index of the file just started, not the number finished; with 10
					// files the last report is (9, 10).
					progressReport (i, copyList.Count);
				}
			}
		}


		// After the loop it waits a single fixed step; copies started above may still be running
		// when this returns.
		yield return fixedWaitForSeconds;
	}

	private IEnumerator CopyFileToPath(string filePath,string toPath,string fileName)
	{
		// Counted before the request and uncounted as soon as it returns, so the throttle limits
		// open reads, not disk writes.
		++CopyFileCoroutineCount;

		UnityWebRequest load = UnityWebRequest.Get (filePath);
		yield return load.SendWebRequest ();
		--CopyFileCoroutineCount;
		// A network error or an empty body ends the coroutine without writing, logging or
		// notifying the caller, and any existing target file is left as it was.
		if (load.isNetworkError)
		{
            yield break;
		}

        if (load.downloadHandler.data.Length == 0)
        {
            yield break;
        }

        if (logCount < 20)
        {
            Debug.Log("filePath = " + filePath);
            Debug.Log(fileName + " To dataLength = " + load.downloadHandler.data.Length);
            ++logCount;
        }

        // Writes the downloaded bytes under toPath with the given file name.
        FileTool.WriteBytes(toPath, fileName, load.downloadHandler.data);

	}



    /// <summary>
    /// 检验本地资源是否存在
    /// 路径为空时视为存在
    /// </summary>
    /// <param name="path"></param>
    public bool CheckLocalResourcesExists(string path)
    {
        // A null or empty path counts as present, so callers never queue a download or restore for
        // it.
        if (string.IsNullOrEmpty(path))
        {
            return true;
        }
        return FileTool.ExistsFile(path);
    }

    /// <summary>
    /// 获取相对路径的热更新资源的MD5值
    /// </summary>
    /// <param name="relativePath"></param>
    /// <returns></returns>
    public string GetResourcesMD5Code(string relativePath)
    {
        // Linear scan of the package manifest over non-folder entries flagged HotUpdateResource.
        // The key is FolderPath + "/" + FileName, so FolderPath "/ab" with FileName "x.ab" matches
        // "/ab/x.ab". The result is null when nothing matches or the manifest is not loaded.
        string md5 = null;
        if (!string.IsNullOrEmpty(relativePath) && _resourceHotUpdateInfo != null)
        {
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < _resourceHotUpdateInfo.ItemList.Count; i++)
            {
                if (_resourceHotUpdateInfo.ItemList[i].FileType != ResourcePackageFileType.Folder && _resourceHotUpdateInfo.ItemList[i].HotUpdateResource)
                {
                    stb.Append(_resourceHotUpdateInfo.ItemList[i].FolderPath);
                    stb.Append("/");
                    stb.Append(_resourceHotUpdateInfo.ItemList[i].FileName);
                    if (stb.ToString().Equals(relativePath))
                    {
                        md5 = _resourceHotUpdateInfo.ItemList[i].MD5;
                        break;
                    }
                    stb.Clear();
                }
            }
        }

        return md5;
    }

    /// <summary>
    /// 获取相对路径的热更新资源的Info
    /// </summary>
    /// <param name="relativePath"></param>
    /// <returns></returns>
    private ResourceHotUpdateItemInfo GetResourceHotUpdateItemInfo(string relativePath)
    {
        // Same key matching as GetResourcesMD5Code, but without the HotUpdateResource filter, so
        // callers can read that flag themselves.
        ResourceHotUpdateItemInfo itemInfo = null;
        if (!string.IsNullOrEmpty(relativePath) && _resourceHotUpdateInfo != null)
        {
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < _resourceHotUpdateInfo.ItemList.Count; i++)
            {
                if (_resourceHotUpdateInfo.ItemList[i].FileType != ResourcePackageFileType.Folder)
                {
                    stb.Append(_resourceHotUpdateInfo.ItemList[i].FolderPath);
                    stb.Append("/");
                    stb.Append(_resourceHotUpdateInfo.ItemList[i].FileName);
                    if (stb.ToString().Equals(relativePath))
                    {
                        itemInfo = _resourceHotUpdateInfo.ItemList[i];
                        break;
                    }
                    stb.Clear();
                }
            }
        }

        return itemInfo;
    }

    /// <summary>
    /// 请求下载本地热更新资源
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="relativePath"></param>
    /// <param name="savePath"></param>
    public ResourcesHotUpdateDownloadItem DownloadLocalHotResources(string fileName, string relativePath, string savePath)
    {

        // The URL is head + lower-case platform + "/" + VersionCode + "/" + platform +
        // relativePath. For example, platform "Win", version 3 and "/ui/login" yield head +
        // "win/3/Win/ui/login". Nothing is inserted after the head, and the manifest must be
        // loaded or VersionCode throws.
        StringBuilder sb = new StringBuilder(_usingDownloadURL);
        sb.Append(Define_Path.Platform.ToLower());
        sb.Append("/");
        sb.Append(_resourceHotUpdateInfo.VersionCode);
        sb.Append("/");
        sb.Append(Define_Path.Platform);
        sb.Append(relativePath);
        // Only the URL gains the extension; fileName and savePath are passed on unchanged.
        if (!fileName.Contains("."))
        {
            sb.Append(".ab"); // 如果取的是包名,就会把包名+".ab"用作url,例如包名为Prefabs_LoginSelect则url结尾就会是Prefabs_LoginSelect.ab.
        }



        return new ResourcesHotUpdateDownloadItem(sb.ToString(), fileName, savePath);
    }

    /// <summary>
    /// C#创建文件的Hash码
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string GetFileHashCodeByMD5(string path)
    {
        // Hashes the whole file in memory and formats each of the 16 bytes as two upper-case hex
        // digits, giving 32 characters; callers compare with string Equals, which is
        // case-sensitive.
        var file_byte = File.ReadAllBytes(path);
        var ret = new MD5CryptoServiceProvider().ComputeHash(file_byte);
        var sb = new StringBuilder(ret.Length);
        for (int i = 0; i < ret.Length; i++)
        {
            sb.AppendFormat("{0:X2}", ret[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// 检测资源是否存在，不存在则下载
    /// </summary>
    /// <param name="resList"></param>
    /// <returns></returns>
    public IEnumerator IE_CheckAndDownloadRes(string[] resList)
    {
        // For each requested bundle, the bundle is queued if it is missing on disk. Its
        // dependencies are then looked up in the manifest with a leading slash, and only those
        // flagged HotUpdateResource and missing on disk are queued.
        List<string> downloadList = new List<string>();
        for (int i = 0; i < resList.Length; i++)
        {
            string localPath = Path.Combine(HotUpdatePath, resList[i]);
            if (!CheckLocalResourcesExists(localPath) && !downloadList.Contains(resList[i]))
            {
                downloadList.Add(resList[i]);
            }

            string[] dependencies = AssetBundleManager.Instance.CheckAssetBundleDependencies(resList[i], true);

            if (dependencies != null)
            {
                for (int j = 0; j < dependencies.Length; j++)
                {
                    var item = GetResourceHotUpdateItemInfo("/" + dependencies[j]);
                    if (item == null)
                    {
                        // A dependency absent from the manifest is logged and not downloaded.
                        Debug.LogError("文件信息未找到:" + dependencies[j]);
                    }
                    else
                    {
                        if (item.HotUpdateResource)
                        {
                            string lPath = Path.Combine(HotUpdatePath, dependencies[j]);
                            if (!CheckLocalResourcesExists(lPath))
                            {
                                downloadList.Add(dependencies[j]);
                            }
                        }
                    }
                }
            }
        }

        // With nothing missing, the coroutine finishes at once and no network check or prompt
        // happens.
        if (downloadList.Count > 0)
        {
            yield return IE_DownloadRes(downloadList);
        }
    }


    #region 检查 下载 恢复 资源

    /// <summary>
    /// 检测下载资源
    /// </summary>
    /// <param name="downloadList"></param>
    /// <returns></returns>
    IEnumerator IE_DownloadRes(List<string> downloadList)
    {
        // Gate shared with the callbacks below: the network check sets it, while a failed item or
        // a network change clears it. A cleared gate during the wait phase stops unfinished items
        // and restarts the outer loop.
        bool networkAbleToLoad = false;
        //等待下载线数量
        int waitDownloadCnt = downloadList.Count;
        //是否已经显示了移动下载提醒
        bool isMobileNetTipShowed = false;
        //是否已同意使用移动网络下载
        bool isMobileNetAllowed = false;
        //是否已取消下载
        bool isDownloadCanceled = false;
        //等待时间
        float waitTime = 0f;
        WaitForEndOfFrame endOfFrameWait = new WaitForEndOfFrame();
        WaitForSeconds waitForSeconds = new WaitForSeconds(0.5f);

        List<ResourcesHotUpdateDownloadItem> itemList = new List<ResourcesHotUpdateDownloadItem>();

        //依赖的原文件列表
        for (int i = 0; i < downloadList.Count; i++)
        {
            ResourcesHotUpdateDownloadItem item = DownloadLocalHotResources(downloadList[i]);
            // The leading slash matches the FolderPath + "/" + FileName key used by
            // GetResourcesMD5Code.
            item.PackageMD5 = GetResourcesMD5Code("/" + downloadList[i]);
            item.CheckMD5Code = true;
            // Runs once per finished item. Success counts down, and failure only clears the gate,
            // so the wait loop stops the rest and re-checks the network.
            item.FinishCallback = delegate (ResourcesHotUpdateDownloadItem hItem)
            {
                if (hItem.DownLoadSuccess)
                {
                    --waitDownloadCnt;
                }
                else
                {
                    Debug.Log("下载失败，重新检查网络 " + hItem.FileName);
                    networkAbleToLoad = false;
                }
            };
            // Reset so the start loop below begins this item on the first pass.
            item.DownLoadSuccess = false;

            itemList.Add(item);
        }

        //网络变化处理
        Callback<ENETWORKTYPE, ENETWORKTYPE> onNetworkChanged = (last, current) =>
        {
            // Losing the network clears the gate. Switching to mobile clears it unless the mobile
            // switch is on and the consent tip has already been shown, and changes to WIFI leave
            // it untouched.
            if (current == ENETWORKTYPE.NONE)
            {
                networkAbleToLoad = false;
            }
            else if (current == ENETWORKTYPE.MOBILE_NET)
            {
                if (!ProxyPlayer.Instance.OperationNetSwitch || !isMobileNetTipShowed)
                {
                    networkAbleToLoad = false;
                }
            }
        };

        //移除网络监听，未全部成功时停止拷贝
        Callback<bool> stopDownload = (isAllSuccess) =>
        {
            // Unsubscribes the network listener; on failure it also broadcasts OnStopCopyAsync.
            BroadcastManager.RemoveListener<ENETWORKTYPE, ENETWORKTYPE>(ConstDefine.OnMonitorNetworkChanged, onNetworkChanged);
            if (!isAllSuccess)
            {
                BroadcastManager.Broadcast(ConstDefine.OnStopCopyAsync);
            }
        };

        //下载处理
        BroadcastManager.AddListener<ENETWORKTYPE, ENETWORKTYPE>(ConstDefine.OnMonitorNetworkChanged, onNetworkChanged);

        // Each pass checks the network, starts unfinished items and waits; a gate drop sets
        // restartDownload and runs another pass.
        bool restartDownload = true;
        while (restartDownload)
        {
            restartDownload = false;

            //检测下载
            while (true)
            {
                ENETWORKTYPE yys = DeviceManager.Instance.CheckNetworkState();
                if (yys == ENETWORKTYPE.WIFI)
                {
                    networkAbleToLoad = true;
                }
                else if (yys == ENETWORKTYPE.MOBILE_NET)
                {
                    // Mobile data is allowed by the player's switch or by earlier consent;
                    // otherwise the consent tip is shown at most once per call.
                    if (ProxyPlayer.Instance.OperationNetSwitch || isMobileNetAllowed)
                    {
                        networkAbleToLoad = true;
                    }
                    else if (!isMobileNetTipShowed)
                    {
                        isMobileNetTipShowed = true;
                        UIIntent tipWindow2 = new UIIntent(EUITYPE.TipWindow);
                        tipWindow2.PutExtra("tipWindowType", TipWindowType.Normal);
                        tipWindow2.PutExtra("content", "您正在使用运营商网络\n是否继续使用？");
                        tipWindow2.PutExtra("btnOkName", "继续");
                        Callback okCallback = delegate ()
                        {
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                            // Consent also opens the gate, so the polling loop breaks on its next
                            // frame.
                            isMobileNetAllowed = true;
                            networkAbleToLoad = true;
                        };
                        tipWindow2.PutExtra("btnOkCallback", okCallback);
                        tipWindow2.PutExtra("btnCancelName", "取消");
                        Callback btnCloseCallback = delegate ()
                        {
                            // Cancelling sets the flag that ends the polling loop on its next
                            // frame and stops the download here.
                            isDownloadCanceled = true;
                            stopDownload(false);
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                        };
                        tipWindow2.PutExtra("btnCancelCallback", btnCloseCallback);
                        UIManager.Instance.OpenUI(tipWindow2);
                    }
                }
                else
                {
                    // Any state other than WIFI or mobile ends the whole download with an error
                    // tip.
                    stopDownload(false);
                    UIIntent tipWindow = new UIIntent(EUITYPE.TipWindow);
                    tipWindow.PutExtra("tipWindowType", TipWindowType.Normal);
                    tipWindow.PutExtra("content", "网络连接不通畅\r\n请退出重试");
                    tipWindow.PutExtra("btnOkName", "确定");
                    Callback okCallback = delegate ()
                    {
                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                    };
                    tipWindow.PutExtra("btnOkCallback", okCallback);
                    UIManager.Instance.OpenUI(tipWindow);
                    yield break;
                }

                if (networkAbleToLoad)
                {
                    break;
                }

                if (isDownloadCanceled)
                {
                    yield break;
                }

                // Polls once per frame until the gate opens or the user cancels.
                yield return endOfFrameWait;
            }

            //开始下载
            for (int i = 0; i < itemList.Count; i++)
            {
                ResourcesHotUpdateDownloadItem item = itemList[i];
                // Only items that have not succeeded are started, so a restart resumes just the
                // failed or stopped ones.
                if (!item.DownLoadSuccess)
                {
                    item.BeginDownload();
                }

            }

            //循环检测下载是否成功
            while (waitDownloadCnt > 0)
            {
                if (networkAbleToLoad)
                {
                    DeviceManager.Instance.CheckNetworkState();
                    // 120 is total seconds of polling across every pass, at 0.5 s per poll.
                    if (waitTime >= 120)
                    {
                        Debug.Log("下载超时");
                        UIIntent tipWindow1 = new UIIntent(EUITYPE.TipWindow);
                        tipWindow1.PutExtra("tipWindowType", TipWindowType.Normal);
                        tipWindow1.PutExtra("content", "网络连接不通畅\r\n请退出重试");
                        tipWindow1.PutExtra("btnOkName", "确定");
                        Callback ccb1 = delegate ()
                        {
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                        };
                        tipWindow1.PutExtra("btnOkCallback", ccb1);
                        UIManager.Instance.OpenUI(tipWindow1);
                        stopDownload(false);
                        yield break;
                    }
                    yield return waitForSeconds;
                    waitTime += 0.5f;
                }
                else
                {
                    // Network lost or an item failed: unfinished items are stopped so the next
                    // pass can restart them cleanly.
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        ResourcesHotUpdateDownloadItem item = itemList[i];
                        if (!item.DownLoadSuccess)
                        {
                            item.StopDownload();
                        }
                    }
                    //重新检查网络后再下载
                    restartDownload = true;
                    break;
                }

            }
        }

        // Runs once all items have succeeded.
        yield return new WaitForSeconds(1f);
    }

    private ResourcesHotUpdateDownloadItem DownloadLocalHotResources(string relativePath)
    {
        // The last '/' segment is the file name: "ui/login.ab" gives "login.ab", saves to
        // HotUpdatePath/ui/login.ab and requests "/ui/login.ab".
        string[] fPath = relativePath.Split('/');
        string fileName = fPath[fPath.Length - 1];
        string savePath = Path.Combine(HotUpdatePath, relativePath);
        return DownloadLocalHotResources(fileName, ("/" + relativePath), savePath);
    }


    /// <summary>
    /// 恢复资源
    /// copyList: 需要从本地包From copy到 persistentDataPath的目录
    /// deleteList: 需要删除的文件
    /// 
    /// 校验本地文件的MD5，不一致或缺失的包内资源重新拷贝，不一致的热更资源删除
    /// </summary>
    /// <returns></returns>
    public IEnumerator IE_CheckAndRestoreRes(Callback<float> progressReport)
    {
        List<ResourceHotUpdateItemInfo> copyList = new List<ResourceHotUpdateItemInfo>();
        List<ResourceHotUpdateItemInfo> deleteList = new List<ResourceHotUpdateItemInfo>(); //list是本地的，需要删除的列表

        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        int _cnt = 0;
        // Only File entries are verified. Each existing file is hashed synchronously, then one
        // end-of-frame yield follows, so large files can stall a frame.
        for (int i = 0; i < _resourceHotUpdateInfo.ItemList.Count; i++)
        {
            ResourceHotUpdateItemInfo item = _resourceHotUpdateInfo.ItemList[i];
            if (item.FileType == ResourcePackageFileType.File)
            {
                string localfile = HotUpdatePath + item.FolderPath + "/" + item.FileName;
                if (CheckLocalResourcesExists(localfile))
                {
                    //检测本地文件的md5值是否正常
                    string realMD5 = GetFileHashCodeByMD5(localfile);
                    yield return waitForEndOfFrame;

                    //md5码不一致，资源不完整
                    if (!realMD5.Equals(item.MD5))
                    {
                        // A corrupt hot-update file is deleted. A corrupt packaged file is
                        // recopied from the install package, except the manifest itself, which is
                        // skipped.
                        if (item.HotUpdateResource)  //大包
                        {
                            deleteList.Add(item);
                        }
                        else if (!item.FileName.Equals("ResourceHotUpdateInfo.txt"))
                        {
                            copyList.Add(item);//把将要被覆盖的文件从原始包中COPY出覆盖
                        }
                    }
                }
                else
                {
                    // A missing packaged file is recopied; a missing hot-update file is not queued
                    // here.
                    if (!item.HotUpdateResource)  //大包
                    {
                        copyList.Add(item);
                    }
                }
            }
            if (progressReport != null)
            {
                ++_cnt;
                // The first half of progress tracks the scan over all entries, folders included;
                // for example, 50 of 200 entries gives 50/200*0.5 = 0.125.
                progressReport(_cnt * 1f / _resourceHotUpdateInfo.ItemList.Count * 0.5f);
            }
        }

        // With nothing to fix, progress jumps to 1 and an informational tip is shown.
        if (copyList.Count == 0 && deleteList.Count == 0)
        {
            if (progressReport != null)
            {
                progressReport(1f);
            }
            yield return new WaitForSeconds(0.3f);
            UIIntent tipWindow1 = new UIIntent(EUITYPE.TipWindow);
            tipWindow1.PutExtra("tipWindowType", TipWindowType.Normal);
            tipWindow1.PutExtra("content", "无需恢复资源，请返回继续学习噢~");
            tipWindow1.PutExtra("btnOkName", "确定");
            Callback ccb1 = delegate ()
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            tipWindow1.PutExtra("btnOkCallback", ccb1);
            tipWindow1.PutExtra("btnCloseCallback", ccb1);
            UIManager.Instance.OpenUI(tipWindow1);
            yield break;
        }
        else
        {
            //清除原有资源
            yield return IEDeleteHotRes(deleteList);
            // The copy maps into the second half; for example, index 10 of 40 reports
            // 10/40*0.5+0.5 = 0.625.
            yield return CopyDefaultResToPersistentPath((index, total) =>
             {
                 if (progressReport != null)
                 {
                     progressReport(index * 1f / total * 0.5f + 0.5f);
                 }
             }, copyList);

            // Set to 1 once the copy loop has returned.
            if (progressReport != null)
            {
                progressReport(1f);
            }
            yield return new WaitForSeconds(0.5f);

            UIIntent tipWindow1 = new UIIntent(EUITYPE.TipWindow);
            tipWindow1.PutExtra("tipWindowType", TipWindowType.Normal);
            tipWindow1.PutExtra("content", "修复成功，请返回继续学习噢~");
            tipWindow1.PutExtra("btnOkName", "确定");
            Callback ccb1 = delegate ()
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            tipWindow1.PutExtra("btnOkCallback", ccb1);
            tipWindow1.PutExtra("btnCloseCallback", ccb1);
            UIManager.Instance.OpenUI(tipWindow1);
            yield break;
        }
    }

    #endregion
}
