/*
 * Collects the fields of one share request and serializes them for the native share call. Setters
 * store raw values, while getters turn null or empty into "". GetImageUrlOrPath prefers the image
 * URL over the local path. ToJson always writes share_type and adds each other field only when it
 * is non-empty. CaptureScreenUtility, in the same file, renders a camera into an off-screen
 * texture and writes a region of it to a PNG file, optionally rotated.
 */
using UnityEngine;
using System.Collections;
using UnityFramework;

/**
 * 【分享内容数据】 
 * 
 */
public class ShareContent
{
    private EShareType _shareType;
    //-->分享的内容
    private string _title;
    private string _des;
    private string _imageUrl;
    private string _url;
    private string _imagePath;
    //--
    public void SetShareType(EShareType type)
    {
        _shareType = type;
    }
    public void SetTitle(string title)
    {
        _title = title;
    }
    public string GetTitle()
    {
        if (!string.IsNullOrEmpty(_title))
        {
            return _title;
        }
        return "";
    }
    public void SetDescribe(string des)
    {
        _des = des;
    }
    public string GetDescribe()
    {
        if (!string.IsNullOrEmpty(_des))
        {
            return _des;
        }
        return "";
    }
    public void SetUrl(string url)
    {
        _url = url;
    }
    public string GetUrl()
    {
        if (!string.IsNullOrEmpty(_url))
        {
            return _url;
        }
        return "";
    }
    /// <summary>
    /// 图片必须转base64后传过去;
    /// 并且图片大小不超过32K
    /// </summary>
    /// <param name="imageUrl">Image URL.</param>
    public void SetImageUrl(string imageUrl)
    {
        _imageUrl = imageUrl;
    }
    public void SetImagePath(string imagePath)
    {
        _imagePath = imagePath;
    }
    /// <summary>
    /// Returns _imageUrl when both are set. _imagePath is returned only when the URL is null or
    /// empty.
    /// </summary>
    public string GetImageUrlOrPath()
    {
        if (!string.IsNullOrEmpty(_imageUrl))
        {
            return _imageUrl;
        }
        if (!string.IsNullOrEmpty(_imagePath))
        {
            return _imagePath;
        }
        return "";
    }

    /// <summary>
    /// The keys written here form the content argument that ShareManager passes to the native Share
    /// call. Both image fields can appear together, unlike in GetImageUrlOrPath, which returns only
    /// one of them.
    /// </summary>
    public string ToJson()
    {
        Hashtable table = new Hashtable();
        table.Add("share_type", ShareType2String());

        if (!string.IsNullOrEmpty(_title))
        {
            table.Add("title", _title);
        }
        if (!string.IsNullOrEmpty(_des))
        {
            table.Add("des", _des);
        }
        if (!string.IsNullOrEmpty(_imageUrl))
        {
            table.Add("image_url", _imageUrl);
        }
        if (!string.IsNullOrEmpty(_url))
        {
            table.Add("url", _url);
        }
        if (!string.IsNullOrEmpty(_imagePath))
        {
            table.Add("image_path", _imagePath);
        }
        return table.toJson();
    }

    /// <summary>
    /// An unmapped type logs a warning, and share_type is still written, as an empty string.
    /// </summary>
    private string ShareType2String()
    {
        switch (_shareType)
        {
            case EShareType.WebPage:
                return "web_page";
            case EShareType.Image:
                return "image";
            default:
                Debug.LogWarning("分享类型错误，请检查");
                return "";
        }
    }
}

public class CaptureScreenUtility
{
    /// <summary>
    /// rect selects the region, in pixels of the screen-sized render texture. Its width and height
    /// are truncated to whole pixels, so 720.9 gives 720.
    /// </summary>
    public static void CaptureScreen(Camera came, string folderPath, string pngName, Rect rect, bool needRotate)
    {
        int w = (int) rect.width;
        int h = (int) rect.height;

        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 0);
        came.targetTexture = rt;
        came.Render(); //手动渲染当前截屏摄像机
        RenderTexture.active = rt; //将截屏摄像机的targetTexture（rendertexture）替换为手机屏幕的渲染
        Texture2D screenShot = new Texture2D(w, h, TextureFormat.RGB24, false);
        // ReadPixels copies from the currently active render texture, which is why rt was made
        // active just before. Apply then uploads the copied pixels.
        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();
        if (needRotate)
        {
            // The rotated texture swaps width and height, so it is h wide and w tall.
            Texture2D screenShot2 = new Texture2D(h, w,
                                       TextureFormat.RGB24, false);
            
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    Color pColor = screenShot.GetPixel(i, j);
                    // Pixel (i, j) moves to (j, w-1-i). With w = 4 and h = 2, (0,0) lands at (0,3)
                    // and (3,1) lands at (1,0).
                    screenShot2.SetPixel(j, w - 1 - i, pColor);
                }
            }
            screenShot2.Apply();
            FileTool.WriteTextureFile(folderPath, pngName + ".png", screenShot2);
            // Only the temporary rotated copy is destroyed here. The source texture is destroyed
            // at the end in both branches.
            Object.Destroy(screenShot2);
        }
        else
        {
            FileTool.WriteTextureFile(folderPath, pngName + ".png", screenShot); //将图片转为Png并存进文件
        }

        // Detaches and deactivates rt before releasing it, so the camera renders to the screen
        // again. Then both textures created here are destroyed.
        came.targetTexture = null; //截屏摄像机取消截屏
        RenderTexture.active = null;
        rt.Release();
        Object.Destroy(rt); //销毁rendertexture剩下的操作就是读取文件的事了。
        Object.Destroy(screenShot);
    }
}
