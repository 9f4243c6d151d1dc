/*
 * Payment-success notice. The close button, the OK button and the back press all just close it by
 * its UI type. Click handlers are attached in OnCreate and detached in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

public class UITipWinPaySuccess : UIBase
{
	[SerializeField] UIButton _colseBtn;
	[SerializeField] UIButton _okBtn;

	public override void OnCreate()
	{
		base.OnCreate();
		_colseBtn.SetClickCallback(OnColseBtnClick);
		_okBtn.SetClickCallback(OnOkBtnClick);
	}
	/// <summary>
	/// Detaches the handlers attached in OnCreate.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		_colseBtn.RemoveClickCallback(OnColseBtnClick);
		_okBtn.RemoveClickCallback(OnOkBtnClick);
	}

	public override void OnVisible()
	{
		base.OnVisible();
	}

	public override void OnStop()
	{
		base.OnStop();
	}

	public override void OnBackPressed()
	{
		UIManager.Instance.CloseUI(EUITYPE.TipWinPaySuccess);
	}

	private void OnColseBtnClick()
	{
		UIManager.Instance.CloseUI(EUITYPE.TipWinPaySuccess);
	}

	private void OnOkBtnClick()
	{
		UIManager.Instance.CloseUI(EUITYPE.TipWinPaySuccess);
	}
}
