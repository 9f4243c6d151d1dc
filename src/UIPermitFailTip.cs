/*
 * Shows a dialog after a permission request is refused, with the choice to ask again or decline.
 * GetIntentHandle reads the description, PermissionTipData and result callback from the intent. OK
 * finishes at once if the permission is already granted. Otherwise it hides the window, then
 * either opens UIPermitGuideTip when IsNeverAsked() is true, or reruns the system request and
 * shows the window again on refusal. PermitResult stops the coroutine, closes the UI and reports
 * the result.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIPermitFailTip : UIBase
{
  [SerializeField]
  Image BG;
  [SerializeField]
  GameObject window;

  [SerializeField]
  Button ok_btn, close_btn;

  [SerializeField]
  Text tip_txt;

  private PermissionTipData permissionData;

  private Callback<bool> endCallBack;

  private Callback closeBtnCallback;

  private bool isGuideCallBack;

  private Coroutine coroutine;

  /// <summary>
  /// Parallel arrays: needPermitDescribeArray holds permission ids, and the entry at the same index
  /// in permitDescribeArray is the text shown for that id.
  /// </summary>
  public string[] needPermitDescribeArray;

  public string[] permitDescribeArray;

  public override void OnCreate()
  {
    base.OnCreate();
    ok_btn.onClick.AddListener(OnOKClick);
    close_btn.onClick.AddListener(OnCloseClick);
    // _handelAble gates OK clicks so that only one request coroutine runs. It is set back to true
    // only when a repeated system request is refused.
    _handelAble = true;
  }

  public override void OnStop()
  {
    ok_btn.onClick.RemoveListener(OnOKClick);
    close_btn.onClick.RemoveListener(OnCloseClick);
  }

  protected override void GetIntentHandle(UIIntent intent)
  {
    base.GetIntentHandle(intent);
    string _desc = (string)intent.GetExtra("Desc");
    PermissionTipData _permissionData = (PermissionTipData)intent.GetExtra("PermissionTipData");
    Callback<bool> _endCallBack = (Callback<bool>)intent.GetExtra("PermitCallBackWithHudFail");
    // This tests the stored field, not the incoming data. permissionData is never cleared here, so
    // after the first SetFailPermit any further intent to this instance is ignored.
    if (permissionData != null)
    {
      Debug.Log("--------------异常：UIPermitFailTip当前正在处理权限,暂不受理");
      return;
    }
    SetFailPermit(_desc, _permissionData, _endCallBack);
  }

  /// <summary>
  /// 设置权限失败页面
  /// </summary>
  public void SetFailPermit(string desc, PermissionTipData _permissionTipData, Callback<bool> _endCallBack)
  {
    permissionData = _permissionTipData;
    // A null callback keeps any earlier endCallBack rather than clearing it.
    if (_endCallBack != null)
    {
      endCallBack = _endCallBack;
    }
    // SetCloseBtn and SetBG read permissionData, so it must be assigned first.
    SetCloseBtn();
    SetPermitDescribe(permissionData.permission, desc);
    SetBG();
  }


  void OnCloseClick()
  {
    if (closeBtnCallback != null)
    {
      closeBtnCallback();
    }
  }

  void OnOKClick()
  {
    if (!_handelAble)
    {
      return;
    }
    _handelAble = false;
    if (PermissionManager.Instance.CheckPermission(permissionData.permission))
    {
      PermitResult(true);
    }
    else
    {
      Debug.Log(">>>>>>>>>>>>>开启协程");
      coroutine = StartCoroutine(IE_OpenPermit());
    }
  }

  IEnumerator IE_OpenPermit()
  {
    window.gameObject.SetActive(false);
    yield return new WaitForEndOfFrame();
    if (permissionData.IsNeverAsked())
    {
      Debug.Log(">>>>>>>>>>>>>设置不再询问了，打开引导界面");
      yield return IOpenGuideTip();
      // By this line, PermitCallBackWithHudFail has written the guide's result into isget.
      PermitResult(permissionData.isget);
    }
    else
    {
      Debug.Log(">>>>>>>>>>>>>界面调用安卓申请");
      yield return StartCoroutine(permissionData.AskAndroidPermit());
      //自动申请结果，1，看是否为通过 2，关闭界面
      if (permissionData.isget)
      {
        PermitResult(true);
      }
      else
      {
        // Refused again: the dialog is shown once more and OK is re-enabled so the user can retry.
        window.gameObject.SetActive(true);
        _handelAble = true;
      }
    }
  }



  IEnumerator IOpenGuideTip()
  {
    WaitForFixedUpdate waitFor = new WaitForFixedUpdate();
    isGuideCallBack = false;
    UIManager.Instance.OpenUI(EUITYPE.PermitGuideTip, (ui) =>
    {
      ((UIPermitGuideTip)ui).SetPermit(permissionData, PermitCallBackWithHudFail);
    });

    Debug.Log("已经被禁止弹窗权限" + permissionData.permission);
    while (!isGuideCallBack)
    {
      yield return waitFor;
    }
  }

  /// <summary>
  /// 重复询问引导页回调
  /// </summary>
  void PermitCallBackWithHudFail(bool bo)
  {
    permissionData.isget = bo;
    isGuideCallBack = true;
  }

  void SetCloseBtn()
  {
    if (permissionData.isMust)
    {
      // For a required permission, the close button quits the application instead of reporting
      // false.
      close_btn.GetComponentInChildren<Text>().text = "退出";
      closeBtnCallback = () =>
      {
        Application.Quit();
      };
    }
    else
    {
      close_btn.GetComponentInChildren<Text>().text = "暂不授权";
      closeBtnCallback = () =>
      {
        PermitResult(false);
      };
    }
  }

  void SetBG()
  {
    if (permissionData.isMust)
    {
      // A required permission gets a fully transparent background, and an optional one gets a dark
      // overlay with alpha 168/255, about 0.66.
      BG.color = new Color(0, 0, 0, 0);
    }
    else
    {
      BG.color = new Color(0, 0, 0, 168f / 255f);
    }
  }

  void SetPermitDescribe(string _permit, string _desc)
  {
    // Searches the ids linearly. -1 means no match, which selects the generic text.
    int _index = -1;
    for (int i = 0; i < needPermitDescribeArray.Length; i++)
    {
      if (needPermitDescribeArray[i] == _permit)
      {
        _index = i;
        break;
      }
    }

    if (_index != -1)
    {
      tip_txt.text = "猫小帅数学需要您授权" + permitDescribeArray[_index] + "，" + _desc;
    }
    else
    {
      tip_txt.text = "猫小帅数学需要您授权相关权限，未授权将无法正常使用猫小帅数学";
      Debug.Log("所给的权限没有对应的文案");
    }
  }

  void PermitResult(bool isSuccess)
  {
    if (coroutine != null)
    {
      StopCoroutine(coroutine);
      coroutine = null;
    }
    // Closes the dialog before invoking endCallBack, which then receives the result.
    UIManager.Instance.CloseUI(this, null);
    if (endCallBack != null)
    {
      endCallBack(isSuccess);
    }
    Debug.Log("授权失败页面授权" + permissionData.permission + " 结果" + isSuccess);
  }

  public override void OnBackPressed()
  {
  }
}
