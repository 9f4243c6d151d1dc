/*
 * Shows a permission prompt that requests a list of permissions one by one after the user taps
 * open. SetPermitContent wraps each id as an optional PermissionTipData and stores the result
 * callback, refusing while a request coroutine is held. IE_OpenPermit hides the window and asks
 * for each missing permission. On refusal it opens UIPermitFailTip through a UIIntent and waits
 * for that dialog's callback. EndCheck then rechecks every permission, restarts the whole pass if
 * any is still missing, and reports true through HandleResult once all are granted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

/// <summary>
/// 权限弹窗
/// </summary>
public class UIPermitTip : UIBase
{
  /// <summary>
  /// 界面窗口
  /// </summary>
  [SerializeField]
  GameObject window;
  [SerializeField]
  Button open_btn;

  private Coroutine coroutine;

  private List<PermissionTipData> permissionDataList;

  private Callback<bool> endCallBack;
  /// <summary>
  /// 标题
  /// </summary>
  public Text titleTxt;
  bool isFailCallBack
  {
    get; set;
  }

  public override void OnCreate()
  {
    base.OnCreate();
    open_btn.onClick.AddListener(OnOpenClick);
    permissionDataList = new List<PermissionTipData>();
    titleTxt.text = "猫小帅数学要获取以下权限，未授权将无法使用猫小帅数学";
    open_btn.GetComponent<Text>().text = "授权，开启猫小帅数学";
  }

  public override void OnStop()
  {
    open_btn.onClick.RemoveListener(OnOpenClick);
  }

  /// <summary>
  /// 设置展示单个权限
  /// </summary>
  /// <param name="_permit">权限</param>
  /// <param name="_callBackEnd">结束回调</param>
  public bool SetPermitContent(string _permit, Callback<bool> _callBackEnd)
  {
    return SetPermitContent(new string[] { _permit }, _callBackEnd);
  }

  /// <summary>
  /// 设置展示权限
  /// </summary>
  /// <param name="_permitArray">权限</param>
  /// <param name="_callBackEnd">结束回调</param>
  public bool SetPermitContent(string[] _permitArray, Callback<bool> _callBackEnd)
  {
    if (coroutine != null)
    {
      Debug.Log("--------------异常：UIPermitTip当前正在处理权限,暂不受理");
      return false;
    }

    for (int i = 0; i < _permitArray.Length; i++)
    {
      // Appends to the existing list, so entries from earlier calls are kept. Every entry is
      // created with isMust false.
      permissionDataList.Add(new PermissionTipData(_permitArray[i], false));
      Debug.Log("--------------添加申请权限" + _permitArray[i]);
    }
    endCallBack = _callBackEnd;

    return true;
  }


  void OnOpenClick()
  {
    // _handelAble is cleared and not set again here, so this button starts the pass only once.
    if (_handelAble)
    {
      _handelAble = false;
      coroutine = StartCoroutine(IE_OpenPermit());
    }

  }

  IEnumerator IE_OpenPermit()
  {
    window.SetActive(false);
    yield return new WaitForEndOfFrame();
    for (int i = 0; i < permissionDataList.Count; i++)
    {

      if (PermissionManager.Instance.CheckPermission(permissionDataList[i].permission))
      {
        //权限已授权
        permissionDataList[i].isget = true;
      }
      else
      {
        yield return StartCoroutine(permissionDataList[i].AskAndroidPermit());

        if (!permissionDataList[i].isget)
        {
          Debug.Log("--------------权限授权失败，开启失败授权弹窗" + permissionDataList[i].permission);
          // Waits until the fail dialog reports back. Its bool is ignored; isget instead reflects
          // whatever the fail dialog's flow wrote onto the shared PermissionTipData.
          yield return IOpenFailTip(permissionDataList[i]);
          if (!permissionDataList[i].isget)
          {
            Debug.Log("--------------异常：此为必须权限,按需求里暂时不存在这个结果");
          }
        }
      }
    }

    EndCheck();
  }



  IEnumerator IOpenFailTip(PermissionTipData _permissionTipData)
  {
    WaitForFixedUpdate waitFor = new WaitForFixedUpdate();
    isFailCallBack = false;
    UIIntent uIIntent = new UIIntent(EUITYPE.PermitFailTip);
    Callback<bool> callback = new Callback<bool>(PermitCallBackWithHudFail);
    uIIntent.PutExtra("Desc", "未授权将无法正常使用猫小帅数学");
    uIIntent.PutExtra("PermissionTipData", _permissionTipData);
    uIIntent.PutExtra("PermitCallBackWithHudFail", callback);
    UIManager.Instance.OpenUI(uIIntent);
    while (!isFailCallBack)
    {
      yield return waitFor;
    }
  }

  void PermitCallBackWithHudFail(bool bo)
  {
    isFailCallBack = true;
  }

  /// <summary>
  /// 检查是否已经全部授权
  /// </summary>
  void EndCheck()
  {
    for (int i = 0; i < permissionDataList.Count; i++)
    {
      if (!PermissionManager.Instance.CheckPermission(permissionDataList[i].permission))
      {
        permissionDataList[i].isget = false;
        // Starts a new pass over all entries. Entries already granted are skipped by the
        // CheckPermission test in IE_OpenPermit.
        coroutine = StartCoroutine(IE_OpenPermit());
        return;
      }
    }
    HandleResult(true);
  }

  /// <summary>
  /// 处理结果
  /// </summary>
  public void HandleResult(bool _result)
  {
    // A false result only logs: the dialog stays open and the callback is not called. In either
    // case the stored coroutine is stopped.
    if (_result)
    {
      UIManager.Instance.CloseUI(this, null);
      if (endCallBack != null)
      {
        endCallBack(true);
      }
      Debug.Log("必要权限授权全部通过");
    }
    else
    {
      Debug.Log("异常：必要权限申请结束结果为授权失败");
    }

    if (coroutine != null)
    {
      StopCoroutine(coroutine);
      coroutine = null;
    }
  }
  public override void OnBackPressed()
  {
  }
}
