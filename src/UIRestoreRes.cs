/*
 * Shows a resource-restore progress popup. When it becomes visible, the bar is reset to zero and a
 * coroutine runs the hot-update manager's check-and-restore. The progress callback updates the bar
 * and percentage, and the popup closes when the restore finishes or when the close or back button
 * is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIRestoreRes : UIBase
{
    [SerializeField] private UIButton _btnClose;
    [SerializeField] private Slider _slider;
    [SerializeField] private Text _txt;

    public override void OnCreate ()
    {
        base.OnCreate ();
        _btnClose.SetClickCallback(OnBtnCloseClick);
    }

    public override void OnDestroy ()
    {
        base.OnDestroy ();
        _btnClose.RemoveClickCallback(OnBtnCloseClick);
    }

    public override void OnVisible ()
    {
        base.OnVisible ();
        _slider.value = 0;
        _txt.text = "0%";
        StartCoroutine(IE_StartCheck());
    }

    public override void OnStop ()
    {
        base.OnStop ();
    }

    public override void OnBackPressed ()
    {
        OnBtnCloseClick();
    }

    private void OnBtnCloseClick()
    {
        // Stopping coroutines first keeps the restore coroutine from calling CloseUI a second
        // time.
        StopAllCoroutines();
        UIManager.Instance.CloseUI(EUITYPE.RestoreRes);
    }

    private System.Collections.IEnumerator IE_StartCheck()
    {
        yield return ResourcesHotUpdateManager.Instance.IE_CheckAndRestoreRes(OnRestoreProgressChange);
        UIManager.Instance.CloseUI(EUITYPE.RestoreRes);
    }

    private void OnRestoreProgressChange(float progress)
    {
        _slider.value = progress;
        // Truncates to a whole percent; for example, 0.456 shows as "45%".
        _txt.text = ((int)(progress * 100)) + "%";
    }
}
