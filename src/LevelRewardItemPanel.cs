/*
 * Shows a reward popup with the award icon capped at 180 units tall and reports confirmation
 * through the callback given to Show. For a HeadDress award, OK first needs a network connection
 * and a successful REQUEST_GET_HEAD_DRESS_INFO reply, and _isCanClick blocks both OK and close
 * while that request is pending. Other awards confirm and hide at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class LevelRewardItemPanel : MonoBehaviour
{
    [SerializeField]
    private UIButton _closeBtn;
    [SerializeField]
    private UIButton _okBtn;
    [SerializeField]
    private Image _awardImg;

    private Callback<AwardType> _okClick;
    private AwardType _awardType;
    /// <summary>
    /// Set true by Show, false while a head-dress request is in flight, and true again if that
    /// request fails.
    /// </summary>
    private bool _isCanClick;

    private void Awake()
    {
        _closeBtn.SetClickCallback(OnCloseClick);
        _okBtn.SetClickCallback(OnOkClick);
    }

    private void OnDestroy()
    {
        _closeBtn.RemoveClickCallback(OnCloseClick);
        _okBtn.RemoveClickCallback(OnOkClick);
    }

    public void Show(Sprite icon, AwardType awardType, Callback<AwardType> okClick)
    {
        _awardImg.sprite = icon;
        _awardImg.SetNativeSize();
        if (_awardImg.rectTransform.sizeDelta.y > 180)
        {
            float ratio = 180 / _awardImg.rectTransform.sizeDelta.y;
            _awardImg.rectTransform.sizeDelta = new Vector2(_awardImg.rectTransform.sizeDelta.x * ratio, 180);
        }

        _awardType = awardType;
        _okClick = okClick;
        gameObject.SetActive(true);
        _isCanClick = true;
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnOkClick()
    {
        if (!_isCanClick)
        {
            return;
        }
        if (_awardType == AwardType.HeadDress)
        {
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
            }
            else
            {
                _isCanClick = false;

                // The listener is added before the loading UI opens, and the request is sent only
                // from the loading UI's open callback, so the reply cannot arrive before the
                // listener exists.
                BroadcastManager.AddListener<NetResultData>((ushort)PROTOCAL.REQUEST_GET_HEAD_DRESS_INFO, OnGetHeadDressInfoDone);
                UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
                {
                    ProxyTask.Instance.OnGetHeadDressFormServer();
                });

                // Removes itself on the first reply so later broadcasts of the same protocol do
                // not reach this panel. On failure, DealLoginException gets the code first, and
                // the toast shows only if it returns false.
                void OnGetHeadDressInfoDone(NetResultData result)
                {
                    UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                    BroadcastManager.RemoveListener<NetResultData>((ushort)PROTOCAL.REQUEST_GET_HEAD_DRESS_INFO, OnGetHeadDressInfoDone);

                    if (result.ErrorCode == EERRORCODE.RequestSuccess)
                    {
                        _okClick?.Invoke(_awardType);
                        Hide();
                    }
                    else
                    {
                        if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                        {
                            CommonUtil.ShowToast(result.Msg);
                        }
                        _isCanClick = true;
                    }
                }
            }
        }
        else
        {
            _okClick?.Invoke(_awardType);
            Hide();
        }
    }

    private void OnCloseClick()
    {
        if (!_isCanClick)
        {
            return;
        }
        Hide();
    }

    /// <summary>
    /// Does nothing, so a back press leaves the popup as it is.
    /// </summary>
    public void OnBackPressed()
    {
        return;
    }

    public void OnLoginDone(bool result)
    {
        Hide();
    }
}
