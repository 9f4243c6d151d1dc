/*
 * Asks the native layer for Android runtime permissions and turns its asynchronous replies into
 * callbacks. StartUp must run first: it subscribes RequestPermissionCallback to the shared
 * DeviceEvent broadcast, which parses a request_permission reply into the PermissionDatas list.
 * RequestPermission and RequestPermissions are coroutines that send the native request and then
 * yield each frame until that list is non-empty. They then copy out the results and clear the list
 * so the next request starts empty. CheckPermission and isPermissionNeverAsked are synchronous
 * native calls by name. Dispose unsubscribes and drops the singleton.
 */
using UnityEngine;
using System.Collections;
using UnityFramework;
using System.Collections.Generic;

public class PermissionManager
{
    private static PermissionManager m_instance;
    /// <summary>
    /// Created on first access. After Dispose, a new instance is built with an empty list and the
    /// default permission names, and it needs StartUp again.
    /// </summary>
    public static PermissionManager Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = new PermissionManager();

            return m_instance;
        }
    }


    /// <summary>
    /// Shared between the reply handler and the waiting coroutines. A non-empty list means a reply
    /// has arrived and has not yet been consumed.
    /// </summary>
    private List<PermissionData> PermissionDatas = new List<PermissionData>();
    /// <summary>
    /// The permissions IsAllPermissionAccess checks at startup. The recording permission is kept
    /// apart in recordPermit and is not part of that check.
    /// </summary>
    private string[] permitArray = new string[] { "android.permission.READ_PHONE_STATE",
        "android.permission.READ_EXTERNAL_STORAGE" };

    private string recordPermit = "android.permission.RECORD_AUDIO";

    private PermissionManager()
    {

    }

    public void StartUp()
    {
        BroadcastManager.AddListener<string>(PublicEvent.DeviceEvent, RequestPermissionCallback);

    }

    /// <summary>
    /// 用于在游戏刚进入时的权限申请
    /// </summary>
    /// <returns><c>true</c> if this instance is all permission access; otherwise, <c>false</c>.</returns>
    public bool IsAllPermissionAccess()
    {
        // Stops at the first permission not granted. With both granted it makes two native calls;
        // if the first is missing, it makes only one.
        for (int i = 0; i < permitArray.Length; i++)
        {
            if (!CheckPermission(permitArray[i]))
            {
                return false;
            }
        }
        return true;
    }

    public bool CheckPermission(string permission)
    {
        return DeviceEventHandle.Instance.CallFunction<bool>("CheckPermission", permission);
    }

    /// <summary>
    /// 请求单个权限 permissions 必须是区分大小写的
    /// </summary>
    /// <param name="permission">Permission.</param>
    public IEnumerator RequestPermission(string permission, Callback<PermissionData> callback)
    {
        // The native request is sent before the stale-result check below. So the request still
        // goes out even when the callback then receives null.
        DeviceEventHandle.Instance.CallFunction("RequestPermission", permission, 0);
        //如果同时调了两个权限，第二个用户选择true或者false设备会报错，此时会用first回调错误的权限名称
        if (PermissionDatas.Count > 0)
        {
            if (callback!=null)
            {
                callback(null);
            }
            yield break;
        }
        // Polls once per frame end. If no reply ever arrives, for example because StartUp was
        // never called, the coroutine keeps waiting.
        while (PermissionDatas.Count == 0)
        {
            yield return new WaitForEndOfFrame();
        }

        //-->将结果转到UI线程
        PermissionData data = new PermissionData();
        // Takes the first entry whose name matches exactly. If none matches, as with the blank
        // entry added for an empty result list, data keeps a null permission and isget false.
        for (int i = 0; i < PermissionDatas.Count; i++)
        {
            PermissionData pd = PermissionDatas[i];
            if (pd.permission == permission)
            {
                data.permission = pd.permission;
                data.isget = pd.isget;
                break;
            }
        }
        // Every entry, matching or not, is discarded here, so the next request waits for its own
        // reply.
        PermissionDatas.Clear();

        if (callback!=null)
        {
            callback(data);
        }
    }

    /// <summary>
    /// Follows the same protocol as RequestPermission but for several names, and returns a copy of
    /// every reply entry. callback is invoked without a null check, so it must be supplied.
    /// </summary>
    private IEnumerator RequestPermissions(string[] permissions,
                                           Callback< List<PermissionData> > callback)
    {
        DeviceEventHandle.Instance.CallFunction("RequestPermissions", permissions, 0);
        if (PermissionDatas.Count > 0)
        {
            callback (null);
            yield break;
        }
        while (PermissionDatas.Count == 0)
        {
            yield return new WaitForEndOfFrame();
        }
        List<PermissionData> list = new List<PermissionData>();
        for (int i = 0; i < PermissionDatas.Count; i++)
        {
            PermissionData pd = PermissionDatas[i];
            // Copies each entry so the returned list stays independent of PermissionDatas, which
            // is cleared next.
            PermissionData temPd = new PermissionData();
            temPd.permission = pd.permission;
            temPd.isget = pd.isget;
            list.Add(temPd);
        }
        PermissionDatas.Clear();

        callback(list);
    }

    public bool isPermissionNeverAsked(string permission)
    {
        return DeviceEventHandle.Instance.CallFunction<bool>
            ("isPermissionNeverAsked", permission);
    }

    public void OpenPermissionSetting()
    {
        DeviceEventHandle.Instance.CallFunction("goPermissionSetting");
    }

    /// <summary>
    /// Returns the array itself, so a caller that edits it changes what IsAllPermissionAccess
    /// checks.
    /// </summary>
    public string[] GetPermitArray
    {
        get
        {
            return permitArray;
        }
    }

    public string RecordPermit
    {
        get
        {
            return recordPermit;
        }

        set
        {
            recordPermit = value;
        }
    }

    /// <summary>
    /// 原生方法回调
    ///	{'msg_type':'request_permission','result_list':[{'permission':'android.permission.READ_PHONE_STATE','isget':true},{'permission':
    ///	'android.permission.READ_EXTERNAL_STORAGE','isget':true},{'permission':'android.permission.WRITE_EXTERNAL_STORAGE','isget':true
    /// }]}
    /// </summary>
    public void RequestPermissionCallback(string result)
    {
        // Malformed input throws inside this block and is logged. Examples are a reply that is not
        // a JSON object, or an item without a boolean isget. Entries added before the failure stay
        // in the list and wake a waiting coroutine.
        try
        {
            Hashtable hash = MiniJSON.jsonDecode(result) as Hashtable;
            if (hash.ContainsKey("msg_type") &&
                (hash["msg_type"] as string) == "request_permission" &&
                hash.ContainsKey("result_list"))
            {
                // Only a permission result empties the pending list; other DeviceEvent messages leave it.
                PermissionDatas = new List<PermissionData>();
                //不能直接转数组类型，成功后，返回的是一个string类型的Json数组[{"":"","":true}]
                //此时要进行二次解析
                string jsonArray = hash["result_list"] as string;
                // result_list arrives as a JSON string, so it is decoded a second time. A failed
                // decode returns with the list left empty, and any waiting coroutine keeps
                // waiting.
                ArrayList jarr = MiniJSON.jsonDecode(jsonArray) as ArrayList;
                if (jarr == null)
                {
                    //格式问题
                    Debug.LogWarning("Json数据解析失败");
                    return;
                }
                // An empty array still adds one blank entry, so the waiting coroutine sees a
                // non-empty list and finishes.
                if (jsonArray.Equals("[]"))
                {//已经允许的权限，app没有必要请求，可以直接执行下一步操作
                    PermissionData data = new PermissionData();

                    PermissionDatas.Add(data);
                }
                else
                {//询问是否授权
                    for (int i = 0; i < jarr.Count; i++)
                    {
                        PermissionData data = new PermissionData();

                        Hashtable item = jarr[i] as Hashtable;
                        data.permission = item["permission"] as string;
                        data.isget = (bool)item["isget"];

                        PermissionDatas.Add(data);
                    }
                }

            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + "");
        }
    }

    /// <summary>
    /// 处理不同平台的信息
    /// </summary>
    public void Dispose()
    {
        // Must match the listener added in StartUp. Clearing m_instance means a later Instance
        // call creates a new manager.
        BroadcastManager.RemoveListener<string>(PublicEvent.DeviceEvent, RequestPermissionCallback);
        m_instance = null;
    }
}
/// <summary>
/// One permission reply entry: the exact permission name and whether it was granted.
/// </summary>
public class PermissionData
{

    public string permission;
    public bool isget;
}
