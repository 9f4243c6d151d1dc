/*
 * Standard tip-window layout. Init hides every button and text field, clears the callbacks and
 * cached strings, and detaches then reattaches the click handlers. After that, each setter reveals
 * only the element it fills. Clicks run the callbacks stored by the base class setters and do
 * nothing when none is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipNormalWindow : TipWindowBase
{
	public Image BtnOkImg;
	public Image BtnCancelImg;
	public UIButton BtnOK;
	public UIButton BtnCancel;
	public UIButton BtnClose;

	public Text BtnOKText;
	public Text BtnCancelText;
	public Text TxtTitle;
	public Text TxtLittleTitle;
	public Text TxtContent;

    private string title;
    private string littleTitle;
    private string content;
    private string OkText;
    private string CancelText;

    /// <summary>
    /// Call before the setters on each reuse, because it hides all elements and drops callbacks
    /// left from the previous dialog.
    /// </summary>
    public override void Init()
	{
		BtnOK.gameObject.SetActive(false);
		BtnCancel.gameObject.SetActive(false);
		BtnClose.gameObject.SetActive(false);
		TxtTitle.gameObject.SetActive(false);
		TxtLittleTitle.gameObject.SetActive(false);
		TxtContent.gameObject.SetActive(false);
		okBtnCallBack = null;
		cancelBtnCallBack = null;
		closeBtnCallBack = null;

        title = "";
        littleTitle = "";
        content = "";
        OkText = "";
        CancelText = "";

        RemoveEventListener();
		EventListener();
	}
	
	private void EventListener()
	{
		BtnOK.SetClickCallback(OnOkBtnClick);
		BtnCancel.SetClickCallback(OnCancelBtnClick);
		BtnClose.SetClickCallback(OnCloseBtnClick);
	}

	private void RemoveEventListener()
	{
		BtnOK.RemoveClickCallback(OnOkBtnClick);
		BtnCancel.RemoveClickCallback(OnCancelBtnClick);
		BtnClose.RemoveClickCallback(OnCloseBtnClick);
	}

	public void OnDestroy()
	{
		RemoveEventListener();
	}

	/// <summary>
	/// Reads the callback field at click time, so a setter called after Init still takes effect
	/// without rebinding.
	/// </summary>
	private void OnOkBtnClick()
	{
		if (okBtnCallBack != null)
			okBtnCallBack();
	}

	private void OnCancelBtnClick()
	{
        if (cancelBtnCallBack != null)
            cancelBtnCallBack();
    }

    private void OnCloseBtnClick()
    {
        if (closeBtnCallBack != null)
            closeBtnCallBack();
    }

    public override void SetTitle(string str, int size = 46)
    {
		base.SetTitle(str, size);
        title = str;
        // Turns the literal four-character sequence "/r/n" into a real line break, so "a/r/nb"
        // shows on two lines.
        title = title.Replace("/r/n", "\n");
		TxtTitle.text = title;
        TxtTitle.fontSize = size;
        TxtTitle.gameObject.SetActive(true);
    }

    public override void SetLittleTitle(string str, int size = 28)
    {
        base.SetLittleTitle(str, size);
        littleTitle = str;
        littleTitle = littleTitle.Replace("/r/n", "\n");
        TxtLittleTitle.text = littleTitle;
        TxtLittleTitle.fontSize = size;
        TxtLittleTitle.gameObject.SetActive(true);
    }

    public override void SetContent(string str, int size = 40, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        base.SetLittleTitle(str, size);
        content = str;
        content = content.Replace("/r/n", "\n");
        TxtContent.text = content;
        TxtContent.fontSize = size;
        TxtContent.alignment = alignment;
        TxtContent.gameObject.SetActive(true);
    }

    public override void SetOkBtnClick(Callback callback, string btnName, int txtSize = 34, Color col = default(Color))
    {
        // The base class stores only the callback; the label, size and color are applied here.
        base.SetOkBtnClick(callback, btnName, txtSize);
        OkText = btnName;
        BtnOKText.text = OkText;
        BtnOKText.fontSize = txtSize;
        BtnOK.gameObject.SetActive(true);
        // An omitted color is all zeros with alpha 0, so the button keeps its prefab color unless
        // a visible color is given.
        if (col.a > 0)
            BtnOkImg.color = col;
    }

    public override void SetCancelBtnClick(Callback callback, string btnName, int txtSize = 34, Color col = default(Color))
    {
        base.SetCancelBtnClick(callback, btnName, txtSize);
        CancelText = btnName;
        BtnCancelText.text = CancelText;
        BtnCancelText.fontSize = txtSize;
        BtnCancel.gameObject.SetActive(true);
        if (col.a > 0)
            BtnCancelImg.color = col;
    }

    /// <summary>
    /// The close button has no label, so it is only revealed once its callback is stored.
    /// </summary>
    public override void SetCloseBtnClick(Callback callback)
    {
        base.SetCloseBtnClick(callback);
        BtnClose.gameObject.SetActive(true);
    }
}
