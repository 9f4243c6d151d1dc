using UnityEngine;
using UnityFramework;

/// <summary>
/// 通用工具
/// </summary>
public static class CommonUtil
{
    /// <summary>
    /// 显示Toast
    /// </summary>
    /// <param name="content"></param>
    public static void ShowToast(string content)
    {
        // Null or empty text shows no toast.
        if(string.IsNullOrEmpty(content))
            return;
        DeviceEventHandle.Instance.CallFunction("MakeToast", content);
    }

    /// <summary>
    /// 退出程序
    /// </summary>
    public static void FinishApplication()
    {
        DeviceEventHandle.Instance.CallFunction("FinishApplication");
    }
}
