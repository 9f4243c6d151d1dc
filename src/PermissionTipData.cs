/*
 * Wraps one Android permission id with an isMust flag and runs its request as a coroutine.
 * AskAndroidPermit calls PermissionManager, then polls each fixed update until AskPermitCallBack
 * sets the callback flag, and that callback copies isget from the returned data. When the returned
 * data carries an empty permission string, isLockScreenWhenAsk is raised, and the request repeats
 * for as long as the permission still checks as not granted.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PermissionTipData : PermissionData
{
  /// <summary>
  /// 是否为必须权限
  /// </summary>
  public bool isMust;

  private bool isLockScreenWhenAsk
  {
    get; set;
  }

  private bool isAskAndroidCallBack
  {
    get; set;
  }

  /// <summary>
  /// 权限提示数据
  /// </summary>
  /// <param name="_permission">权限id，与Resource保持一致</param>
  /// <param name="_isMust">是否强制申请</param>
  public PermissionTipData(string _permission, bool _isMust)
  {
    permission = _permission;
    isMust = _isMust;
    isLockScreenWhenAsk = false;
    isAskAndroidCallBack = false;
  }

  /// <summary>
  /// 安卓申请
  /// </summary>
  public IEnumerator AskAndroidPermit()
  {
    Debug.Log("--------------开始安卓申请" + permission);
    WaitForFixedUpdate waitFor = new WaitForFixedUpdate();
    do
    {
      // Both flags are reset before every attempt, so a retry waits for a fresh callback and only
      // repeats again if that callback also reports an empty permission.
      isAskAndroidCallBack = false;
      isLockScreenWhenAsk = false;

      yield return PermissionManager.Instance.RequestPermission(permission, AskPermitCallBack);
      // RequestPermission can finish before the callback fires, so this waits for
      // AskPermitCallBack. A null callback argument still sets the flag, so the loop does not hang
      // on null.
      while (!isAskAndroidCallBack)
      {
        yield return waitFor;
      }
    }
    while (isLockScreenWhenAsk && !PermissionManager.Instance.CheckPermission(permission));
  }

  void AskPermitCallBack(PermissionData _permissionData)
  {
    Debug.Log("--------------收到安卓回调");
    if (_permissionData == null)
    {
      Debug.Log("_permissionData为空，不处理");
      isAskAndroidCallBack = true;
      return;
    }
    isget = _permissionData.isget;
    if (string.IsNullOrEmpty(_permissionData.permission))
    {
      isLockScreenWhenAsk = true;
      Debug.Log(_permissionData.permission + "安卓权限申请回调字符串返回空,可能是锁屏了");
    }
    isAskAndroidCallBack = true;
  }

  /// <summary>
  /// 是否已经不再询问
  /// </summary>
  public bool IsNeverAsked()
  {
    // Returns the negation of isPermissionNeverAsked, so true means that call reported false.
    return !PermissionManager.Instance.isPermissionNeverAsked(permission);
  }
}
