/*
 * Draws one video-level button that starts greyed out and unavailable. It turns normal only after
 * IE_CheckVideoUrl gets a successful HEAD response for the video's URL. The availability flag is
 * written onto the shared LevelInfo, which the choose window reads before opening the video.
 * Clicks pass that LevelInfo to the callback, and a new mark shows until a later click time is
 * saved under the LevelID key.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UITeachVideoLevelItem : MonoBehaviour
{
    [SerializeField]
    private UIButton _btn;
    [SerializeField]
    private Image _bg;
    [SerializeField]
    private Text _txtVideoName;
    [SerializeField]
    private Sprite _imgNormal;
    [SerializeField]
    private Sprite _imgUnDone;
    [SerializeField]
    private Color[] _txtColors;
    [SerializeField]
    private GameObject _markObj;
    [SerializeField]
    private GameObject _lockObj;

    private LevelInfo _info;
    private Callback<LevelInfo> _onClick;
    private void Awake()
    {
        _btn.SetClickCallback(OnBtnClick);
    }
    private void OnDestroy()
    {
        _btn.RemoveClickCallback(OnBtnClick);
    }

    public void SetData(LevelInfo info, Callback<LevelInfo> callback)
    {
        _info = info;
        _onClick = callback;
        // VideoData is read here without a check, so it must be set for every video level.
        _txtVideoName.text = info.VideoData.ShortName;

        // Reset on every SetData so a reused item never keeps an earlier check's result; the
        // coroutine sets it true again.
        _info.IsVideoAvailable = false;
        _bg.sprite = _imgUnDone;
        _txtVideoName.color = _txtColors[1];

        if (ProxyPlayer.Instance.HasLessonAuthory || ProxyPlayer.Instance.CurrentUserInfo.GameInfo.IsInExperienceDate)
        {
            _lockObj.SetActive(false);
        }
        else
        {
            _lockObj.SetActive(!info.IsFree);
        }

        _markObj.SetActive(false);
        if (info.VideoData != null && !string.IsNullOrEmpty(info.VideoData.Url) && info.Mark != null)
        {
            bool show = true;
            // Same key the choose window writes when this video is clicked.
            string key = "TeachLevelClick-video" + info.LevelID;
            if (PlayerPrefs.HasKey(key))
            {
                DateTime cachedTime = TimeUtility.GetDateTime(PlayerPrefs.GetString(key));
                if (DateTime.Compare(TimeUtility.GetDateTime(info.Mark.UpdateTimeStamp), cachedTime) < 0)
                {
                    show = false;
                }
            }
            if(show)
            {
                _markObj.SetActive(info.Mark.Type == EICONTYPE.New);
            }
        }
    }

    /// <summary>
    /// 隐藏新的标签
    /// </summary>
    public void HideMark()
    {
        _markObj.SetActive(false);
    }

    private void OnBtnClick()
    {
        _onClick?.Invoke(_info);
    }

    public IEnumerator IE_CheckVideoUrl()
    {
        if (CmdNetStageWarring.CheckNetStage())
        {
            string url = _info.VideoData.Url;
            if (!string.IsNullOrEmpty(url))
            {
                // HEAD asks only for headers, so a reachable URL is confirmed without downloading
                // the video.
                UnityWebRequest webReq = UnityWebRequest.Head(url);
                yield return webReq.SendWebRequest();
                // Any HTTP or transport error leaves the item greyed and unavailable and only logs
                // the URL.
                if (!webReq.isHttpError && webReq.error == null)
                {
                    _info.IsVideoAvailable = true;
                    _bg.sprite = _imgNormal;
                    _txtVideoName.color = _txtColors[0];
                }
                else
                {
                    Debug.Log("视频链接无效：" + url);
                }
            }
        }
    }

}
