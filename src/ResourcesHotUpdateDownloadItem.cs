/*
 * Downloads one resource file through NetworkManager into a DownloadCache folder under the
 * hot-update path, checks its MD5, then moves it to SavePath and reports through FinishCallback. A
 * mismatch deletes the cached file and restarts the download until FailTimes reaches 5. An HTTP
 * failure reports at once without retrying. DownLoadSuccess and FailTimes stay on the object for
 * the caller to read in the callback.
 */
using System.IO;
using UnityFramework;
using UnityEngine;
public class ResourcesHotUpdateDownloadItem
{
    /// <summary>
    /// 资源下载地址
    /// </summary>
    public string DownLoadURL;
    /// <summary>
    /// 下载资源文件名称
    /// </summary>
    public string FileName;
    /// <summary>
    /// 保持路径
    /// </summary>
    public string SavePath;
    /// <summary>
    /// 资源MD5码
    /// </summary>
    public string PackageMD5;
    /// <summary>
    /// 下载是否多重判断MD5信息一致性
    /// </summary>
    public bool CheckMD5Code = true;

    private HttpHandle _httpHandle;
    public bool DownLoadSuccess;
    public int FailTimes;
    public Callback<ResourcesHotUpdateDownloadItem> FinishCallback;
    public ResourcesHotUpdateDownloadItem(string url, string filename, string savePath)
    {
        this.DownLoadURL = url;
        this.FileName = filename;
        this.SavePath = savePath;
    }

    public void BeginDownload()
    {
        Debug.Log("进行资源下载 : " + DownLoadURL);
        // Every attempt writes to the same cache file name, which the MD5 check then reads back.
        string rootPath = ResourcesHotUpdateManager.Instance.HotUpdatePath+ "/DownloadCache/";
        _httpHandle = new HttpHandle(DownLoadURL, DownloadFinishCallback, EHTTPACTIONHANDLETYPE.FILEFILLER);
        _httpHandle.FileName = FileName;
        _httpHandle.Path = rootPath;
        NetworkManager.Instance.HttpAction(_httpHandle);
    }

    public void StopDownload()
    {
        if (_httpHandle != null)
        {
            _httpHandle.Abort();
        }
    }

    /// <summary>
    /// 下载文件回调
    /// </summary>
    private void DownloadFinishCallback(HttpHandle httpHandle)
    {
        if (_httpHandle != null)
        {
            // Dropped once the request finishes, so a later StopDownload has nothing to abort.
            _httpHandle = null;
        }
        if (httpHandle.State == EHTTPHANDLESTATE.DONE)
        {
            DownLoadSuccess = true;
            FileInfo oldFileInfo = new FileInfo(Path.Combine(httpHandle.Path, httpHandle.FileName));
            string hashCode = ResourcesHotUpdateManager.GetFileHashCodeByMD5(oldFileInfo.FullName).ToUpper();
            Debug.Log("LoadMD5:" + hashCode + "<->PackageMD5:" + PackageMD5);
            // 验证文件加载是否正确
            if (CheckMD5Code && PackageMD5 != null && PackageMD5.ToUpper().Equals(hashCode) == false)
            {
                FailTimes++;
                oldFileInfo.Delete();
                // Counting the first try, a file that keeps mismatching is downloaded five times
                // before the failure is reported.
                if (FailTimes < 5)
                {
                    BeginDownload();
                }
                else
                {
                    DownLoadSuccess = false;
                    if (FinishCallback != null)
                    {
                        FinishCallback(this);
                    }
                }
            }
            else
            {
                FileInfo newFileInfo = new FileInfo(SavePath);
                if (newFileInfo.Exists)
                {
                    // An existing target is removed first because FileInfo.MoveTo does not
                    // overwrite.
                    newFileInfo.Delete();
                }
                // SavePath needs a '/' separator, since the folder part is cut at the last one.
                FileTool.CreateDirectory(SavePath.Substring(0, SavePath.LastIndexOf("/")));
                oldFileInfo.MoveTo(SavePath);
                oldFileInfo = null;
                if (FinishCallback != null)
                {
                    FinishCallback(this);
                }
            }
        }
        else
        {
            FailTimes++;
            DownLoadSuccess = false;
            if (FinishCallback != null)
            {
                FinishCallback(this);
            }
        }
    }
}
