/*
 * Image-loading test: Start hides the splash screen, and OnEnable hooks the button. A click reads
 * small.png from StreamingAssets into a texture shown on RawImg_Small, and writes its size, decode
 * result and format to Txt. DoCopy copies big.png and small.png from StreamingAssets into a "test"
 * folder under persistentDataPath through CopyFileToPath.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;
using UnityFramework;
using Networking = UnityEngine.Networking;

public class test : MonoBehaviour
{

    public UnityEngine.UI.Image Img_Big;
    public UnityEngine.UI.Image Img_Small;
    public UnityEngine.UI.RawImage RawImg_Big;
    public UnityEngine.UI.RawImage RawImg_Small;
    public Button Btn;
    public Text Txt;
    void Start()
    {
        DeviceEventHandle.Instance.CallFunction("HideSplash");
    }

    void OnEnable()
    {
        Btn.onClick.AddListener(OnClick);
    }
    void OnDisable()
    {
        
    }

    void OnDestroy()
    {
        
    }

    public void OnClick()
    {

        Debug.Log("onclick");
        StartCoroutine(DoLoad());
    }
    IEnumerator DoLoad()
    {   

        string url_small = Path.Combine(Application.streamingAssetsPath, "small.png");
        // UnityWebRequest is used because File cannot read StreamingAssets on platforms that pack
        // them into an archive, such as Android.
        using (Networking.UnityWebRequest load = Networking.UnityWebRequest.Get(url_small))
        {
            yield return load.SendWebRequest();
            // LoadImage replaces the 2x2 size with the image's own size. t is false if the bytes
            // are not a PNG or JPG.
            Texture2D texture = new Texture2D(2, 2);
            bool t = texture.LoadImage(load.downloadHandler.data);
            RawImg_Small.texture = texture;
            Txt.text = "width:" + texture.width + " height:" + texture.height+" c:"+t+" format:"+texture.format;
        }
    }
    IEnumerator DoCopy()
    {
        string dirPath = Path.Combine(Application.persistentDataPath, "test");
        string filePath = Path.Combine(Application.streamingAssetsPath, "big.png");
        string toPath = Path.Combine(Application.persistentDataPath, "big.png");
        if (File.Exists(toPath))
            File.Delete(toPath);
        yield return CopyFileToPath(filePath, dirPath,"big.png");
        filePath = Path.Combine(Application.streamingAssetsPath, "small.png");
        toPath = Path.Combine(Application.persistentDataPath, "small.png");
        if (File.Exists(toPath))
            File.Delete(toPath);
        yield return CopyFileToPath(filePath, dirPath,"small.png");

    }
    IEnumerator CopyFileToPath(string filePath,string toPath,string fileName)
    {
        using (Networking.UnityWebRequest load = Networking.UnityWebRequest.Get(filePath))
        {
            yield return load.SendWebRequest();
            // A network error or an empty body ends the copy silently, leaving nothing written.
            if (load.isNetworkError)
            {
                yield break;
            }
            else
            {
                if (load.downloadHandler.data.Length == 0)
                {
                    yield break;
                }
                // Writes the data under the toPath folder with the given name, which for DoCopy is
                // persistentDataPath/test.
                FileTool.WriteBytes(toPath, fileName, load.downloadHandler.data);


            }
        }
    }
}
