/*
 * Shows a five-minute rest screen. When it becomes visible, it stops updaters through a broadcast,
 * plays a sound and slows Time.timeScale to 0.001. Update counts down against wall-clock time and
 * closes the screen at zero. OnStop restores normal time and cancels the updater stop. The unlock
 * button opens a parent lock; a successful result closes the rest screen early.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityFramework;

public class UIRest : UIBase, IPointerClickHandler
{
    private const ushort StopUpdaterEvent = 1007;
    private const ushort CancelStopUpdaterEvent = 1008;

    [SerializeField] private Text _txtTime;
    [SerializeField] private UIButton _unlockBtn;
    [SerializeField] private AudioClip _sound;
    /// <summary>
    /// The countdown uses DateTime.Now rather than Unity time, so it runs at real speed while
    /// timeScale is slowed.
    /// </summary>
    private DateTime _enableTime;
    private TimeSpan _timeSpan;
    private float _restTime;
    private     ushort btnShowTime = 5;
    private float unLockBtnClickTime;
    private float screenClickTime;
    private bool isFirstClick = false;
    private bool isCurrentPlayMusicBg;
    public override void OnCreate ()
    {
        base.OnCreate ();
        GameRest.Instance.IsResting = true;
        _unlockBtn.SetClickCallback (OnUnlockBtnClick);
    }

    public override void OnDestroy ()
    {
        GameRest.Instance.IsResting = false;
        base.OnDestroy ();
        if(_sound != null)
        {
            _sound.UnloadAudioData();
        }
    }

    #region 生命周期

    public override void OnVisible ()
    {
        base.OnVisible ();
        BroadcastManager.Broadcast(StopUpdaterEvent);
        AudioManager.Instance.StopSound();
        AudioManager.Instance.PlaySound (_sound);
        // Each time the screen becomes visible, the countdown restarts at 300 seconds.
        _restTime = 300f;
        _enableTime = System.DateTime.Now;
        Time.timeScale = 0.001f;
    }

    public override void OnStop ()
    {
        base.OnStop ();
        // Restores normal time and re-enables updaters when the screen stops.
        Time.timeScale = 1f;
        BroadcastManager.Broadcast(CancelStopUpdaterEvent);
    }

    public override void OnResume ()
    {
        base.OnResume ();
    }

    public override void OnPause ()
    {
        base.OnPause ();
    }

    public override void OnBackPressed ()
    {
        
    }

    #endregion

    private void OnUnlockBtnClick ()
    {
        // Time runs at normal speed while the lock panel opens, and OnParentLockPanelShow slows it
        // again once the panel is shown.
        Time.timeScale = 1f;
        UIManager.Instance.OpenUI (EUITYPE.ParentLock, OnParentLockPanelShow);
         isFirstClick = true;
         this.screenClickTime = this._restTime;
    }
     private void OnParentLockPanelShow(UIBase uiBase)
     {
         isFirstClick = false;
         Time.timeScale = 0.001f;
         (uiBase as UIParentLock).InitData(ParentLockResult);
     }

     private void ParentLockResult(bool boo, bool isError)
     {
         // The lock panel is closed on every result; on success, this rest screen closes too.
         UIManager.Instance.CloseUI(EUITYPE.ParentLock);
         if (boo)
         {
             UIManager.Instance.CloseUI(EUITYPE.ParentLock);
             UIManager.Instance.CloseUI(this);
         }
         else
             UIManager.Instance.CloseUI(EUITYPE.ParentLock);
     }
     void ScreenAnswer()
     {
     }


    private void Update ()
    {
        if(this._unlockBtn.gameObject.activeSelf)
        {
            ScreenAnswer();
        }
        // The display shows the value from the previous frame before recomputing. Example: 65.4 s
        // elapsed gives _restTime 234.6, shown as "03:54" on the next frame.
        _timeSpan = System.DateTime.Now - _enableTime;
        if (_restTime > 0)
        {
            _txtTime.text = string.Format ("{0:D2}:{1:D2}", (int)_restTime / 60, ((int)_restTime) % 60);
            _restTime = 300f - (float)_timeSpan.TotalSeconds;
        }
        else
        {
            UIManager.Instance.CloseUI (this);
        }
    }

    /// <summary>
    /// 点击屏幕
    /// </summary>
    /// <param name="eventData">事件数据</param>
    public void OnPointerClick (PointerEventData eventData)
    {
        // A screen tap stores the current remaining time and clears isFirstClick.
        this.screenClickTime = this._restTime;
        isFirstClick = false;
    }

    /// <summary>
    /// Once the bundle is loaded, plays the clip stored under "BGM_Rest" as music and unloads the
    /// item; otherwise it logs the bundle name.
    /// </summary>
    private void BGMLoadDone (AssetItem item)
    {
        if (item == null)
            return;
        if(item.AssetStage == EASSETSTAGE.DONE)
        {
            UnityEngine.Object obj;
            if(item.AssetObjectDic.TryGetValue("BGM_Rest",out obj))
            {
                AudioManager.Instance.PlayMusic (obj as AudioClip);
            }
            ResourcesManager.Instance.UnLoad (item);
        }else
        {
            Debug.LogError("背景音乐加载失败 " + item.AssetBundleName);
        }
    }
}
