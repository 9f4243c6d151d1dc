/*
 * Shows a one-time notice that an experience course is active, with its due date and a close
 * button. Creating it records that the notice was shown, both in GameManager and in ProxyPlayer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIExperienceActivate : UIBase
{
    [SerializeField]
    private UIButton _btnClose;

    [SerializeField]
    private Transform _Bg;

    [SerializeField]
    private Text _txtDueDate;

    public override void OnCreate()
    {
        base.OnCreate();
        GameManager.Instance.SetShowedExperienceTip();
        ProxyPlayer.Instance.SetOpenedExperienceActivete();
        _btnClose.SetClickCallback(CloseSelf);
        string dueDate = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.ExperienceDueDate.ToString();
        // The stored due date is converted to text, parsed back with TimeUtility and printed as
        // year.month.day.
        _txtDueDate.text = string.Format("课程有效期至：{0:yyyy.MM.dd}", TimeUtility.GetDateTime(dueDate));
        _Bg.gameObject.SetActive(true);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnClose.RemoveClickCallback(CloseSelf);
    }

    public override void OnVisible()
    {
        base.OnVisible();
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    /// <summary>
    /// Left empty so the hardware back key does not close this notice; only the close button does.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    private void CloseSelf()
    {
        UIManager.Instance.CloseUI(this);
    }
}
