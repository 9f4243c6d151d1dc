/*
 * Plays a lesson video and records the level as completed when it ends. GetIntentHandle reads the
 * ids and URL, then starts preparing the video along with a 45-second timeout that OnVideoPrepared
 * cancels; a missing URL or a timeout returns to the level-choose screen. On finish, a logged-in
 * player's result is uploaded and saved with the server's coin total, while a player not logged in
 * saves locally with 5 coins added on first completion. Each save shows the game-over screen and
 * returns after a delay. _isWaitting ties the upload reply to the no-network tip window, whose
 * no-save choice makes a late reply be ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

public class UILessonVideo : UIBase
{
    [SerializeField]
    private UIButton _btnBack;
    [SerializeField]
    private VideoController _videoController;
    [SerializeField]
    private RawImage _rawImage;

    private Coroutine _prepareTimeOutCheck;

    private LevelArchiveData _currentArchive;

    /// <summary>
    /// True from the start of an upload until its reply is handled or the player declines to save;
    /// OnUplaodDataDone ignores replies while it is false.
    /// </summary>
    private bool _isWaitting;

    public override void OnCreate()
    {
        base.OnCreate();
        _btnBack.SetClickCallback(OnBtnBackClick);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnBack.RemoveClickCallback(OnBtnBackClick);
    }

    public override void OnVisible()
    {
        base.OnVisible();
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        // Missing extras fall back to empty strings and index 0, and an empty URL skips playback
        // entirely.
        string moduleID = "";
        string lessonID = "";
        string levelID = "";
        string url = "";
        int index = 0;
        if (intent.ExistExtra("moduleID"))
        {
            moduleID = (string)intent.GetExtra("moduleID");
        }
        if (intent.ExistExtra("lessonID"))
        {
            lessonID = (string)intent.GetExtra("lessonID");
        }
        if (intent.ExistExtra("levelID"))
        {
            levelID = (string)intent.GetExtra("levelID");
        }
        if (intent.ExistExtra("index"))
        {
            index = (int)intent.GetExtra("index");
        }
        if (intent.ExistExtra("url"))
        {
            url = (string)intent.GetExtra("url");
        }
        _currentArchive = new LevelArchiveData(ELEVELTYPE.Video, levelID, moduleID, lessonID, index);

        if (!string.IsNullOrEmpty(url))
        {
            _videoController.AddOnPreparedCallback(OnVideoPrepared);
            _videoController.AddOnFinishedCallback(OnVideoFinished);
            _videoController.Prepare(url, false, true);
            _prepareTimeOutCheck = StartCoroutine(IE_PrepareTimeOutCheck());
        }
        else
        {
            CommonUtil.ShowToast("正在努力开发中~");
            BackeToUITeachLevelChoose();
        }

        // PushMusic here is paired with PlayMusic in OnStop.
        AudioManager.Instance.PushMusic();
    }

    public override void OnStop()
    {
        base.OnStop();
        AudioManager.Instance.PlayMusic();
    }

    public override void OnBackPressed()
    {
        OnBtnBackClick();
    }

    /// <summary>
    /// Runs to the end only if the video is not prepared within 45 seconds, since OnVideoPrepared
    /// stops it.
    /// </summary>
    private IEnumerator IE_PrepareTimeOutCheck()
    {
        yield return new WaitForSeconds(45f);
        Debug.LogError("视频准备超时");
        CmdNetStageWarring.ShowNoneNetWorkToast();
        BackeToUITeachLevelChoose();
    }

    /// <summary>
    /// The video pauses while the tip window is up. The OK slot is labeled cancel and, like the
    /// close button, resumes playback. The cancel slot is labeled confirm and leaves the level,
    /// reporting it through FailLevel.
    /// </summary>
    private void OnBtnBackClick()
    {
        _videoController.Pause();

        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", "确定退出学习吗？\n退出后本次学习记录可能会丢失哦");
        Callback closeClick = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            _videoController.Play();
        };
        intent.PutExtra("btnOkName", "取消");
        intent.PutExtra("btnOkCallback", closeClick);
        intent.PutExtra("btnCloseCallback", closeClick);
        intent.PutExtra("btnCancelName", "确定");
        Callback cancelClick = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            BackeToUITeachLevelChoose();

            UmengHandle.Instance.FailLevel(GetUmengLevelID());
        };
        intent.PutExtra("btnCancelCallback", cancelClick);
        UIManager.Instance.OpenUI(intent);
    }

    private void OnVideoPrepared()
    {
        if (_prepareTimeOutCheck != null)
        {
            StopCoroutine(_prepareTimeOutCheck);
        }
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        _rawImage.DOFade(1f, 0.7f);
        _videoController.Play();

        // The mobile-data toast appears only when OperationNetSwitch is off and the device is on
        // WWAN.
        if (!ProxyPlayer.Instance.OperationNetSwitch && DeviceManager.Instance.CheckNetworkState() == ENETWORKTYPE.WWAN)
        {
            CmdNetStageWarring.ShowMobileNetToast();
        }

        UmengHandle.Instance.StartLevel(GetUmengLevelID());
    }

    private void OnVideoFinished()
    {
        ProxyPlayer.Instance.AddTodayLearnPlayTimes();

        _currentArchive.UpdateTime = TimeUtility.GetTimeStamp(System.DateTime.Now);

        if (ProxyPlayer.Instance.IsLogin)
        {
            UploadResultData();
        }
        else
        {
            // Without login, coins are granted locally. No saved archive for this LevelID counts
            // as a first clear, so a total of 20 becomes 25, while a repeat keeps 20.
            int targetCoinCnt;
            if (ProxyGame.Instance.TeachArchive.GetLevelArchive(_currentArchive.LevelID) == null)
            {
                targetCoinCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal + 5;//首次通关+5金币
            } 
            else
            {
                targetCoinCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal;
            }
            SaveArchive(targetCoinCnt, _currentArchive);
        }

        // FinishLevel fires on both paths, before any upload reply has arrived.
        UmengHandle.Instance.FinishLevel(GetUmengLevelID());
    }

    private void UploadResultData()
    {
        if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.NotReachable)
        {
            ShowTipWindow();
            return;
        }
        // Set before the loading UI opens so that a reply is accepted only for an upload that is
        // still wanted.
        _isWaitting = true;

        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            ProxyNetData.Instance.UploadSingleTeachArchive(
                    ProxyPlayer.Instance.CurrentUserInfo.PAuth,
                    _currentArchive.ModuleID,
                    _currentArchive.LessonID,
                    _currentArchive.IndexInLesson,
                    _currentArchive.LevelID,
                    _currentArchive.TopicCount,
                    _currentArchive.UpdateTime,
                    (int)_currentArchive.Type,
                    OnUplaodDataDone
                );
        });
    }

    private void OnUplaodDataDone(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("核心教学关卡结算接口回调：" + handle.Result);
        }
        // Drops a reply that arrives after the player chose not to save, or a second reply for the
        // same upload.
        if (!_isWaitting)
        {
            return;
        }
        _isWaitting = false;

        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        NetResultData resultData = CmdRequestData.GetResultData(handle, false);
        // On success, the server's coin_total, when present, replaces the local total before
        // saving. On failure, a login problem handled by DealLoginException returns to level
        // choose, and anything else offers the retry window.
        if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
        {
            int targetCoinCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal;//哪怕服务器侧没给，我本地也应该保持不管
            if (resultData.ResultData != null && resultData.ResultData.Contains("coin_total"))
            {
                targetCoinCnt = System.Convert.ToInt32(resultData.ResultData["coin_total"]);
            }
            SaveArchive(targetCoinCnt, _currentArchive);
        }
        else
        {
            if (LoginManager.Instance.DealLoginException(resultData.ErrorCode))
            {
                BackeToUITeachLevelChoose();
            }
            else
            {
                ShowTipWindow();
            }
        }
    }

    private void SaveArchive(int targetCoinCnt, LevelArchiveData archive)
    {
        // needShowAdd compares the target with the coins held before saving: 20 to 25 gives true,
        // and an unchanged 20 gives false.
        int initCoinCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal;
        bool needShowAdd = targetCoinCnt > initCoinCnt;

        ProxyGame.Instance.TeachArchive.SaveLevelArchive(archive);
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = targetCoinCnt;
        ProxyPlayer.Instance.SaveLocalUserInfo();

        Debug.LogFormat("核心教学视频关卡结算：存档保存 【金币总数】{0}，【是否首次通关】{1}", targetCoinCnt, needShowAdd);

        // The game-over screen gets the pre-save coin total, a fixed add of 5, the current grade
        // and EXP, and the value GetLevelExp returns for the next level.
        UIIntent intent = new UIIntent(EUITYPE.TeachGameOver);
        intent.PutExtra("needShowAdd", needShowAdd);
        intent.PutExtra("initCoinCnt", initCoinCnt);
        intent.PutExtra("addCoinCnt", 5);
        intent.PutExtra("initGrade", ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel);
        intent.PutExtra("initEXPValue", ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP);
        intent.PutExtra("nextEXPValue", XmlManager.Instance.UserLevelData.GetLevelExp(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel + 1));
        UIManager.Instance.OpenUI(intent);

        // After a delay argument of 3, returns to level choose and closes the game-over screen.
        Delay.DelayInvoke(this, () =>
        {
            BackeToUITeachLevelChoose();
            UIManager.Instance.CloseUI(EUITYPE.TeachGameOver);
        }, 3);
    }

    private void ShowTipWindow()
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", "没有网络了\n点一点重试，保存本关数据");
        Callback cancelClick = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            _isWaitting = false;
            BackeToUITeachLevelChoose();
        };
        intent.PutExtra("btnCancelName", "不保存");
        intent.PutExtra("btnCancelCallback", cancelClick);
        intent.PutExtra("btnOkName", "重试");
        // Retry closes the window and uploads again only if the network check passes; otherwise
        // the window stays open.
        Callback okClick = () =>
        {
            if (CmdNetStageWarring.CheckNetStage())
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);

                UploadResultData();
            }
        };
        intent.PutExtra("btnOkCallback", okClick);
        UIManager.Instance.OpenUI(intent);
    }

    /// <summary>
    /// Closes this screen and reopens level choose with isBackFromGame set, covering the load with
    /// a loading UI that the new screen's LoadDoneCallback closes.
    /// </summary>
    private void BackeToUITeachLevelChoose()
    {
        //关闭动画页面
        UIManager.Instance.CloseUI(EUITYPE.LessonVideo);
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);
        UIIntent intentteach = new UIIntent(EUITYPE.TeachLevelChoose);
        intentteach.PutExtra("isBackFromGame", true);
        intentteach.LoadDoneCallback = (ui) =>
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        };
        UIManager.Instance.OpenUI(intentteach);
    }

    /// <summary>
    /// IndexInLesson is zero-based and shown one-based: module m1, lesson l2 and index 0 give
    /// "teachVideo-m1-l2-1".
    /// </summary>
    private string GetUmengLevelID()
    {
        return "teachVideo-" + _currentArchive.ModuleID +
            "-" + _currentArchive.LessonID + "-" + (_currentArchive.IndexInLesson + 1);
    }
}
