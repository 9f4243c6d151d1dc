/*
 * Generic dialog set up through a UIIntent whose extras use the string keys below. GetIntentHandle
 * picks the layout named by TYPE, activates it and runs its Init. It then passes the title, little
 * title, content and button setup to that layout, using its own default sizes when none are given.
 * A back press runs the close callback, or the cancel callback if there is no close callback. The
 * game rest timer is paused while the dialog is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using DG.Tweening;

/// <summary>
/// Tip框
/// </summary>
public class UITipWindow : UIBase
{
	/// <summary>
	/// Extra keys callers use when building the UIIntent for this window.
	/// </summary>
	public const string TYPE = "tipWindowType";
	public const string TITLE = "title";
	public const string TITLE_SIZE = "titleSize";
	public const string LITTLE_TITLE = "littleTitle";
	public const string LITTLE_TITLE_SIZE = "littleTitleSize";
	public const string CONTENT = "content";
	public const string CONTENT_SIZE = "contentSize";
	public const string CONTENT_ANCHOR = "contentAnchor";
	public const string BTN_OK_CALLBACK = "btnOkCallback";
	public const string BTN_OK_NAME = "btnOkName";
	public const string BTN_OK_NAME_SIZE = "btnOkNameSize";
	public const string BTN_OK_IMG_COLOR = "btnOkImgColor";
	public const string BTN_CANCEL_CALLBACK = "btnCancelCallback";
	public const string BTN_CANCEL_NAME = "btnCancelName";
	public const string BTN_CANCEL_NAME_SIZE = "btnCancelNameSize";
	public const string BTN_CANCEL_IMG_COLOR = "btnCancelImgColor";
	public const string BTN_CLOSE_CALLBACK = "btnCloseCallback";

	public const string BACK_PRESSABLE = "backPressable";

	public TipWindowBase[] tipArray;
	private TipWindowBase currentTip;

	public RectTransform PortraitArea;
	public RectTransform LandscapeArea;

	/// <summary>
	/// Reset to true on every intent unless BACK_PRESSABLE overrides it.
	/// </summary>
	private bool _backPressable = true;

	public override void OnCreate()
	{
		base.OnCreate();
		Init();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void OnVisible()
	{
		base.OnVisible();
		// Pauses the rest timer while the dialog is shown; OnStop turns it back on.
		GameRest.Instance.RunTimer = false;
	}

	public override void OnStop()
	{
		base.OnStop();
		GameRest.Instance.RunTimer = true;
	}
	
	public override void OnResume()
	{
		base.OnResume();
	}

	public override void OnPause()
	{
		base.OnPause();
	}

	public override void OnBackPressed()
	{
		// The OK callback is never run by a back press, and nothing happens when neither close nor
		// cancel is set.
		if (_backPressable && currentTip != null)
		{
			if (currentTip.closeBtnCallBack != null)
			{
				currentTip.closeBtnCallBack();
			}else if (currentTip.cancelBtnCallBack != null)
			{
				currentTip.cancelBtnCallBack();
			}
		}
	}

	private void Init()
	{
		// Hides every layout, so nothing shows until an intent picks one.
		for (int i = 0; i < tipArray.Length; i++)
		{
			tipArray[i].gameObject.SetActive(false);
		}
	}

	protected override void GetIntentHandle(UIIntent intent)
    {
		base.GetIntentHandle(intent);

		// TYPE is handled first because every later step calls into currentTip. Without it, the
		// layout from an earlier intent is reused, or there is none at all yet.
		if (intent.ExistExtra(TYPE))
        {
			SetTipType((TipWindowType)intent.GetExtra(TYPE));
		}

		if (intent.ExistExtra(TITLE))
        {
			string title = (string)intent.GetExtra(TITLE);
			// These defaults (40, 24, 32) replace the setters' own parameter defaults whenever a
			// text is given without a size.
			int titleSize = 40;
			if (intent.ExistExtra(TITLE_SIZE))
            {
				titleSize = (int)intent.GetExtra(TITLE_SIZE);
			}
			currentTip.SetTitle(title, titleSize);
		}

		if (intent.ExistExtra(LITTLE_TITLE))
		{
			string littleTitle = (string)intent.GetExtra(LITTLE_TITLE);
			int littleTitleSize = 24;
			if (intent.ExistExtra(LITTLE_TITLE_SIZE))
			{
				littleTitleSize = (int)intent.GetExtra(LITTLE_TITLE_SIZE);
			}
			currentTip.SetLittleTitle(littleTitle, littleTitleSize);
		}

		if (intent.ExistExtra(CONTENT))
        {
			string content = (string)intent.GetExtra(CONTENT);
			int contentSize = 32;
			if (intent.ExistExtra(CONTENT_SIZE))
            {
				contentSize = (int)intent.GetExtra(CONTENT_SIZE);
			}
			TextAnchor contentAnchor = TextAnchor.MiddleCenter;
			if (intent.ExistExtra(CONTENT_ANCHOR))
            {
				contentAnchor = (TextAnchor)intent.GetExtra(CONTENT_ANCHOR);
			}
			currentTip.SetContent(content, contentSize, contentAnchor);
		}

		// The OK button needs both a name and a callback. With only one of them, it stays hidden
		// after Init.
		if (intent.ExistExtra(BTN_OK_NAME) && intent.ExistExtra(BTN_OK_CALLBACK))
		{
			Callback btnOkCallback = (Callback)intent.GetExtra(BTN_OK_CALLBACK);
			string btnOkName = (string)intent.GetExtra(BTN_OK_NAME);
			int btnOkNameSize = 32;
			if (intent.ExistExtra(BTN_OK_NAME_SIZE))
			{
				btnOkNameSize = (int)intent.GetExtra(BTN_OK_NAME_SIZE);
			}
			// An all-zero color has alpha 0, so the layout keeps its own button color unless the
			// extra supplies one.
			Color imgColor = new Color();
			if (intent.ExistExtra(BTN_OK_IMG_COLOR))
			{
				imgColor = (Color)intent.GetExtra(BTN_OK_IMG_COLOR);
			}
			currentTip.SetOkBtnClick(btnOkCallback, btnOkName, btnOkNameSize, imgColor);
		}

		// Cancel is set up when either its name or its callback is present.
		if (intent.ExistExtra(BTN_CANCEL_NAME) || intent.ExistExtra(BTN_CANCEL_CALLBACK))
		{
			Callback btnCancelCallback = (Callback)intent.GetExtra(BTN_CANCEL_CALLBACK);
			string btnCancelName = (string)intent.GetExtra(BTN_CANCEL_NAME);
			int btnCancelNameSize = 32;
			if (intent.ExistExtra(BTN_CANCEL_NAME_SIZE))
            {
				btnCancelNameSize = (int)intent.GetExtra(BTN_CANCEL_NAME_SIZE);
			}
			Color imgColor = new Color();
			if (intent.ExistExtra(BTN_CANCEL_IMG_COLOR))
			{
				imgColor = (Color)intent.GetExtra(BTN_CANCEL_IMG_COLOR);
			}
			currentTip.SetCancelBtnClick(btnCancelCallback, btnCancelName, btnCancelNameSize, imgColor);
		}

		if (intent.ExistExtra(BTN_CLOSE_CALLBACK))
        {
			currentTip.SetCloseBtnClick((Callback)intent.GetExtra(BTN_CLOSE_CALLBACK));
		}

		// Back press is enabled again for every new intent, so blocking it has to be requested
		// each time.
		_backPressable = true;
		if (intent.ExistExtra(BACK_PRESSABLE))
		{
			_backPressable = (bool)intent.GetExtra(BACK_PRESSABLE);
		}
	}

	#region Custom Method
	private void SetTipType(TipWindowType tipBgType)
    {
		for (int i = 0; i < tipArray.Length; i++)
        {
			// Every layout with a matching type is activated and initialized. If several match,
			// the last one becomes currentTip.
			if (tipArray[i].tipBgType == tipBgType)
            {
				currentTip = tipArray[i];
				currentTip.gameObject.SetActive(true);
				currentTip.Init();
			}
			else {
				tipArray[i].gameObject.SetActive(false);
			}
		}

		//确保在屏幕范围内。
		RectTransform _rect = currentTip.transform.GetChild(0).GetComponent<RectTransform>();
		// Only in portrait: a first child wider than PortraitArea is scaled down uniformly to fit.
		// For example, 1200 wide in a 1080 area gives 0.9. Landscape is left unchanged.
		if (Screen.orientation == ScreenOrientation.Portrait)
        {
			if (_rect.rect.width > PortraitArea.rect.width)
			{
				float scale = (float)PortraitArea.rect.width / (float)_rect.rect.width;
				_rect.transform.localScale = new Vector3(1, 1, 1) * scale;
			}
		}
    }
    #endregion
}
