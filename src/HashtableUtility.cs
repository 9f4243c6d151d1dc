using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Hashtable数据处理工具类
/// </summary>
public class HashtableUtility
{

    /// <summary>
    /// 安全获取 int 类型的值
    /// </summary>
    /// <returns>The safe int value.</returns>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    public static int GetSafeIntValue(Hashtable table, Object key, int defaultValue = 0)
    {
        // A null table, key or value, or a missing key, returns defaultValue. Failed parsing does
        // not: TryParse writes 0 to it, so a default of 5 with "abc" or "3.5" returns 0.
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            int.TryParse(table[key].ToString(), out defaultValue);
        }
        return defaultValue;
    }

    /// <summary>
    /// 安全获取 float 类型的值
    /// </summary>
    /// <returns>The safe float value.</returns>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    public static float GetSafeFloatValue(Hashtable table, Object key, float defaultValue = 0f)
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            // Parses with the invariant culture; unparsable text keeps defaultValue.
            float parsedValue;
            if(float.TryParse(Convert.ToString(table[key], CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedValue))
            {
                defaultValue = parsedValue;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// 安全获取 string 类型的值
    /// </summary>
    /// <returns>The safe string value.</returns>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    public static string GetSafeStringValue(Hashtable table, Object key, string defaultValue = "")
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            // A non-string value, e.g. a number, gives defaultValue.
            defaultValue = table[key] as string ?? defaultValue;
        }
        return defaultValue;
    }

    /// <summary>
    /// 安全获取 bool 类型的值
    /// </summary>
    /// <returns>The safe bool value.</returns>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    public static bool GetSafeBoolValue(Hashtable table, Object key, bool defaultValue = false)
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            // A boxed true prints "True", which parses. Unparsable text gives false, not
            // defaultValue.
            bool.TryParse(table[key].ToString(), out defaultValue);
        }
        return defaultValue;
    }

    /// <summary>
    /// 安全获取ArrayList类型的值
    /// </summary>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    public static ArrayList GetSafeArrayListValue(Hashtable table, Object key, ArrayList defaultValue = null)
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            // A non-ArrayList value gives null.
            defaultValue = table[key] as ArrayList;
        }
        return defaultValue;
    }

    /// <summary>
    /// 安全获取Hashtable类型的值
    /// </summary>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    public static Hashtable GetHashtableValue(Hashtable table, Object key, Hashtable defaultValue = null)
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            try
            {
                // A non-Hashtable value gives null.
                defaultValue = table[key] as Hashtable;
            }
            catch(Exception)
            {
                XMDebug.Log("Hashtable取值Hashtable出错");
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// 获取 Hashtable 某个key对应的 ArrayList 并转成 List 类型
    /// </summary>
    public static List<T> GetListValueByArrayList<T>(Hashtable table, Object key, List<T> defaultValue = null)
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            try
            {
                ArrayList dataArray = GetSafeArrayListValue(table, key);
                // A value that is not an ArrayList leaves defaultValue unchanged.
                if(dataArray != null)
                {
                    // The list replaces defaultValue before the casts, so a failing cast returns
                    // the elements copied so far. With T=string, ["a", 2] gives ["a"].
                    defaultValue = new List<T>();
                    for(int i = 0; i < dataArray.Count; ++i)
                    {
                        defaultValue.Add((T)dataArray[i]);
                    }
                }
            }
            catch(Exception)
            {
                XMDebug.Log("Hashtable取值" + typeof(T) + "集合出错");
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// 获取 Hashtable 某个key对应的 ArrayList 并转成T类型的数组
    /// </summary>
    /// <param name="table">Table.</param>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T[] GetArrayValueByArrayList<T>(Hashtable table, Object key, T[] defaultValue = null)
    {
        if(table != null && key != null && table.ContainsKey(key) && table[key] != null)
        {
            try
            {
                ArrayList dataArray = GetSafeArrayListValue(table, key);
                if(dataArray != null)
                {
                    // On a failing cast the array is returned with later slots left at default(T).
                    // With T=string, ["a", 2] gives ["a", null].
                    defaultValue = new T[dataArray.Count];
                    for(int i = 0; i < dataArray.Count; ++i)
                    {
                        defaultValue[i] = (T)dataArray[i];
                    }
                }
            }
            catch(Exception)
            {
                XMDebug.Log("Hashtable取值" + typeof(T) + "数组出错");
            }
        }
        return defaultValue;
    }


}
