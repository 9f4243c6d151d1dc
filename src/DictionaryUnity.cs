using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dictionary扩展
/// </summary>
public class DictionaryUnity
{
    /// <summary>
    /// 安全获取key值
    /// </summary>
    /// <returns>The safe key value.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static System.Object GetSafeKeyValue(Dictionary<string, System.Object> dic, string key)
    {
        System.Object obj = null;
        // A missing key logs a warning and returns null. A key holding null returns null silently.
        // A null dic or key throws.
        if (!dic.TryGetValue(key, out obj))
        {
            Debug.LogWarning("do not contain key " + key);
        }

        return obj;
    }

    /// <summary>
    /// 安全获取int类型的的值
    /// </summary>
    /// <returns>The safe int value.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static int GetSafeIntValue(Dictionary<string, System.Object> dic, string key)
    {
        System.Object obj = GetSafeKeyValue(dic, key);
        if (obj != null)
        {
            // Unboxes directly, so only a boxed int works and a long or double throws. -1 means
            // missing or null.
            return (int)obj;
        }

        return -1;
    }

    /// <summary>
    /// 安全获取float的值
    /// </summary>
    /// <returns>The safe float value.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static float GetSafeFloatValue(Dictionary<string, System.Object> dic, string key)
    {

        System.Object obj = GetSafeKeyValue(dic, key);

        if (obj == null)
        {
            return 0f;
        }

        return GetFloat(obj);
    }

    /// <summary>
    /// 安全获取string类型的值
    /// </summary>
    /// <returns>The safe string value.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static string GetSafeStringValue(Dictionary<string, System.Object> dic, string key)
    {
        System.Object obj = GetSafeKeyValue(dic, key);
        if (obj != null)
        {
            // A non-string value yields "".
            return obj as string ?? "";
        }

        return "";
    }

    /// <summary>
    /// 安全获取boolean类型的值
    /// </summary>
    /// <returns><c>true</c> if this instance get safe bool value the specified dic key; otherwise, <c>false</c>.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static bool GetSafeBoolValue(Dictionary<string, System.Object> dic, string key)
    {
        System.Object obj = GetSafeKeyValue(dic, key);

        // Returns false when the key is missing. A non-bool value throws.
        return obj != null && (bool)obj;
    }

    /// <summary>
    /// 安全获取list的值
    /// </summary>
    /// <returns>The safe list value.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static List<System.Object> GetSafeListValue(Dictionary<string, System.Object> dic, string key)
    {
        System.Object obj = GetSafeKeyValue(dic, key);

        List<System.Object> lis = null;
        lis = (obj as List<System.Object>);
        // Returns null both when the key is missing and on a type mismatch. Only the mismatch logs
        // an error.
        if (obj != null && lis == null)
        {
            Debug.LogError("key is not list type");
        }

        return lis;
    }

    /// <summary>
    /// 安全获取Dictionary
    /// </summary>
    /// <returns>The safe dictionary value.</returns>
    /// <param name="dic">Dic.</param>
    /// <param name="key">Key.</param>
    public static Dictionary<string, System.Object> GetSafeDictionaryValue(Dictionary<string, System.Object> dic, string key)
    {
        System.Object obj = GetSafeKeyValue(dic, key);

        Dictionary<string, System.Object> d = null;
        d = (obj as Dictionary<string, System.Object>);
        if (obj != null && d == null)
        {
            Debug.LogError("key is not Dictionary type");
        }

        return d;
    }

    public static float GetFloat(System.Object value)
    {
        float fl = 0f;

        // int, double and float convert. Any other type, e.g. long or string, gives 0.
        if (value is int)
        {
            fl = (int)value;
        }
        else if (value is double)
        {
            // Narrowing loses precision, e.g. 0.1 as a double becomes 0.1f.
            fl = (float)(double)(value);
        }
        else if (value is float)
        {
            fl = (float)value;
        }

        return fl;
    }

    public static int GetIntValue(System.Object value)
    {
        int i = 0;
        // Any failed unboxing, including null or a boxed long, returns 0.
        try
        {
            i = (int)value;
        }
        catch
        {
            i = 0;
        }

        return i;
    }
}
