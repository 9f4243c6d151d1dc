/*
 * Abstract base for tip-window layouts. It holds the type tag that UITipWindow matches against and
 * the three button callbacks. The OK, Cancel and Close setters store those callbacks, and the
 * owning window reads them on back press. The text setters are empty hooks for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

/// <summary>
/// 描述：Tip框基础
/// </summary>
public abstract class TipWindowBase : MonoBehaviour
{
	/// <summary>
	/// UITipWindow compares this against the requested type to choose which layout to show.
	/// </summary>
	public TipWindowType tipBgType;

	public Callback okBtnCallBack;
	public Callback cancelBtnCallBack;
    public Callback closeBtnCallBack;

    #region 虚方法
    public abstract void Init();

	/// <summary>
	/// 设置标题
	/// </summary>
	/// <param name="str"></param>
	public virtual void SetTitle(string str, int size = 46)
    {
    }

    /// <summary>
    /// 设置小标题
    /// </summary>
    /// <param name="str"></param>
    public virtual void SetLittleTitle(string str, int size = 28)
    {
    }

    /// <summary>
    /// 设置文本
    /// </summary>
    /// <param name="str"></param>
    /// <param name="size"></param>
    /// <param name="alignment"></param>
    public virtual void SetContent(string str, int size = 40, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
    }

    /// <summary>
    /// Only the callback is kept here; overrides must call this and handle the label, size and
    /// color themselves.
    /// </summary>
    public virtual void SetOkBtnClick(Callback callback, string btnName, int txtSize = 34, Color col = default(Color))
    {
		okBtnCallBack = callback;
	}

    public virtual void SetCancelBtnClick(Callback callback, string btnName, int txtSize = 34, Color col = default(Color))
    {
		cancelBtnCallBack = callback;
	}

    public virtual void SetCloseBtnClick(Callback callback)
    {
        closeBtnCallBack = callback;
    }
	#endregion
}
