/*
 * Shows a guide dialog that sends the user to the system settings for a permission and waits for
 * it to be granted. SetPermit stores the permission and callback only on its first call and lays
 * out the buttons. A required permission shows only OK at full width, and an optional one shows
 * both buttons at half width each. OK opens the settings screen. When focus changes and the
 * permission checks as granted, HandleResult(true) closes the dialog and reports success; Close
 * reports false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

/// <summary>
/// 安卓权限引导页
/// </summary>
public class UIPermitGuideTip : UIBase
{
  private PermissionTipData permissionData;

  [SerializeField]
  Button ok_btn, close_btn;

  [SerializeField]
  GameObject line_icon;

  private Callback<bool> endCallBack;
  private bool isListen;

  [SerializeField]
  GridLayoutGroup btnPanel_group;
  public override void OnCreate()
  {
    base.OnCreate();
    ok_btn.onClick.AddListener(OnOKClick);
    close_btn.onClick.AddListener(OnCloseClick);
    // isListen makes the focus check call HandleResult at most once.
    isListen = true;
  }

  public override void OnStop()
  {
    Debug.Log("UIPermitGuideTip OnDestroy");
    ok_btn.onClick.RemoveListener(OnOKClick);
    close_btn.onClick.RemoveListener(OnCloseClick);
  }

  public override void OnBackPressed()
  {
  }

  /// <summary>
  /// 第一次设置权限设置，申请页面
  /// </summary>
  /// <param name="_permissionData">权限数据</param>
  /// <param name="_endCallBack">完成回调</param>
  public void SetPermit(PermissionTipData _permissionData, Callback<bool> _endCallBack)
  {
    if (permissionData != null)
    {
      Debug.Log("--------------异常：UIPermitGuideTip当前正在处理权限,暂不受理");
      return;
    }
    permissionData = _permissionData;
    endCallBack = _endCallBack;
    SetBtn();

  }



  void OnOKClick()
  {
    PermissionManager.Instance.OpenPermissionSetting();
    Debug.Log("打开系统权限设置");
  }

  void OnCloseClick()
  {
    HandleResult(false);
    Debug.Log("暂不授权");
  }

  /// <summary>
  /// 改动按钮布局
  /// </summary>
  void SetBtn()
  {
    if (permissionData.isMust)
    {
      btnPanel_group.cellSize = new Vector2(btnPanel_group.GetComponent<RectTransform>().rect.size.x, btnPanel_group.cellSize.y);
      close_btn.gameObject.SetActive(false);
      line_icon.gameObject.SetActive(false);
    }
    else
    {
      btnPanel_group.cellSize = new Vector2(btnPanel_group.GetComponent<RectTransform>().rect.size.x / 2, btnPanel_group.cellSize.y);
      close_btn.gameObject.SetActive(true);
      line_icon.gameObject.SetActive(true);
    }



  }

  void OnApplicationFocus(bool focus)
  {
    // Unity calls this both on gaining and on losing focus. permissionData must already have been
    // set by SetPermit.
    if (PermissionManager.Instance.CheckPermission(permissionData.permission) && isListen)
    {
      isListen = false;
      HandleResult(true);
      Debug.Log("引导权限界面OnApplicationFocus检测权限" + permissionData.permission + "已开启，关闭该界面");
    }
  }

  void HandleResult(bool isSuccess)
  {
    UIManager.Instance.CloseUI(this, null);
    if (endCallBack != null)
    {
      endCallBack(isSuccess);
    }
    Debug.Log("引导页得到权限授权成功");
  }
}
