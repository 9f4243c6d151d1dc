/*
 * Shows an avatar and its head-dress from two sprite providers, falling back to the sprite with id
 * "1" when an id has no sprite. With followPlayerData set, it listens for head and head-dress
 * change broadcasts and refreshes from the current user's info. _isEventAdd records whether those
 * listeners are attached, so repeated Init calls neither add them twice nor remove ones that were
 * never added. OnDestroy detaches any listeners still attached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class HeadDisplayer : MonoBehaviour
{
    [SerializeField]
    private Image _headImg;
    [SerializeField]
    private Image _headDressImg;
    [SerializeField]
    private ResProvider _headRes;
    [SerializeField]
    private ResProvider _headDressRes;

    private bool _isEventAdd;

    public void Init(string headId, string headDressId, bool followPlayerData, bool isShowHeadDress = true)
    {
        SetHead(headId);

        if (isShowHeadDress)
        {
            SetHeadDress(headDressId);
        }
        else
        {
            // Only the head-dress object is hidden; a later head-dress broadcast with
            // followPlayerData set still updates its sprite.
            _headDressImg.gameObject.SetActive(false);
        }
        
        if (followPlayerData)
        {
            if (!_isEventAdd)
            {
                BroadcastManager.AddListener(BroadcastEvent.EVT_HEAD_CHANGED, OnHeadUpdate);
                BroadcastManager.AddListener(BroadcastEvent.EVT_HEAD_DRESS_CHANGED, OnHeadDressUpdate);
                _isEventAdd = true;
            }
        }
        else
        {
            if (_isEventAdd)
            {
                BroadcastManager.RemoveListener(BroadcastEvent.EVT_HEAD_CHANGED, OnHeadUpdate);
                BroadcastManager.RemoveListener(BroadcastEvent.EVT_HEAD_DRESS_CHANGED, OnHeadDressUpdate);
                _isEventAdd = false;
            }
        }
    }

    private void OnDestroy() {
        // 事件清理
        if (_isEventAdd)
        {
            BroadcastManager.RemoveListener(BroadcastEvent.EVT_HEAD_CHANGED, OnHeadUpdate);
            BroadcastManager.RemoveListener(BroadcastEvent.EVT_HEAD_DRESS_CHANGED, OnHeadDressUpdate);
            _isEventAdd = false;
        }
    }

    private void SetHead(string id)
    {
        Sprite headSprite = _headRes.GetSprite(id);
        if (headSprite == null)
        {
            // The error is logged with the missing id. If the fallback sprite is also absent, the
            // image gets a null sprite.
            headSprite = _headRes.GetSprite("1");
            XMDebug.LogError("头像资源没找到", id);
        } 

        _headImg.sprite = headSprite;
    }

    private void SetHeadDress(string id)
    {
        Sprite headDressSprite = _headDressRes.GetSprite(id);
        if (headDressSprite == null)
        {
            headDressSprite = _headDressRes.GetSprite("1");
            XMDebug.LogError("头像挂件资源没找到", id);
        }
           
        _headDressImg.sprite = headDressSprite;
    }

    private void OnHeadUpdate()
    {
        SetHead(ProxyPlayer.Instance.CurrentUserInfo.UserIconId);
    }

    private void OnHeadDressUpdate()
    {
        SetHeadDress(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.HeadDress);
    }
}
