/*
 * Drives the task board's server requests and click handling. Each request follows one pattern. It
 * subscribes to a completion broadcast, opens the simple loading screen and starts the request
 * from that screen's open callback. A local handler then closes the loading screen, unsubscribes,
 * and either updates the view or shows the error, letting LoginManager see the error code first.
 * Every click handler returns early while _handelAble is false and sets it false before starting
 * work; later steps set it true again when control stays on this screen. Reward responses refresh
 * the matching rows in _taskItemDic, show the coin gain panel and recompute the claim-all button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

public partial class UITask : UIBase
{
    /// <summary>
    /// 更新内容
    /// </summary>
    private void UpdateContent()
    {
        // All three content panels are hidden first, so only the one chosen below ends up visible.
        _getTaskFailContent.gameObject.SetActive(false);
        _taskContent.gameObject.SetActive(false);
        _noLoginContent.gameObject.SetActive(false);

        if (ProxyPlayer.Instance.IsLogin)
        {
            _handelAble = false;

            // The listener is added before the request starts, so a quick reply can't be missed.
            // The local handler removes itself on its first call, so each call of UpdateContent
            // handles a single response.
            BroadcastManager.AddListener<NetResultData>(DataCommand.TaskInfoDone, OnGetTaskDone);

            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate { ProxyTask.Instance.OnGetTaskFormServer(); });

            void OnGetTaskDone(NetResultData result)
            {
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

                BroadcastManager.RemoveListener<NetResultData>(DataCommand.TaskInfoDone, OnGetTaskDone);
                if (result.ErrorCode == EERRORCODE.RequestSuccess)
                {
                    // Old rows are destroyed immediately rather than at the end of the frame.
                    // Otherwise the child-height sums in SetRectSizeByChild would still count
                    // them.
                    foreach (var taskItem in _taskItemDic)
                    {
                        DestroyImmediate(taskItem.Value.gameObject);
                    }
                    _taskItemDic.Clear();
                    List<TaskMessage> tList = ProxyTask.Instance.TaskInfo.TaskList;
                    for (int i = 0; i < tList.Count; i++)
                    {
                        TaskItem item = GameObject.Instantiate(_taskItemPrefab, _taskParent).GetComponent<TaskItem>();
                        // Index is the 1-based position of the task in the server list.
                        tList[i].Index = i + 1;
                        item.InitTask(tList[i], OnTaskBtnClick);
                        item.gameObject.SetActive(true);
                        _taskItemDic.Add(tList[i].Id, item);
                    }

                    UpdateAwardState();
                    UpdateAllRewardState();

                    _taskContent.gameObject.SetActive(true);
                    // Sizes are recomputed innermost first: rows into the task parent, then the
                    // task content, then the outer frame. Each step sums the children's heights
                    // that the previous step just set.
                    SetRectSizeByChild(_taskParent);
                    SetRectSizeByChild(_taskContent);
                    SetRectSizeByChild(_contentFrameRect);
                }
                else
                {
                    // The server message is shown as a toast only when DealLoginException returns
                    // false for the code.
                    if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                    {
                        CommonUtil.ShowToast(result.Msg);
                    }
                    _getTaskFailContent.gameObject.SetActive(true);
                    SetRectSizeByChild(_contentFrameRect);
                }
                // Both the success and failure paths end by re-enabling input.
                _handelAble = true;
            }
        }
        else
        {
            _noLoginContent.gameObject.SetActive(true);
            SetRectSizeByChild(_contentFrameRect);
            _handelAble = true;
        }
    }

    /// <summary>
    /// 更新一键领取状态
    /// </summary>
    private void UpdateAllRewardState()
    {
        // Scans the rows. Any row waiting for its reward enables the claim-all button and ends the
        // scan. Otherwise the button is disabled. It keeps the claim label while any task is
        // unfinished, and shows the claimed label only when no task is unfinished. With no rows at
        // all, allReward stays true and the claimed label shows.
        Button rewardBt = _getAllRewardBtn.GetComponent<Button>();

        bool isHaveWaitGetReward = false;
        bool allReward = true;
        foreach (var item in _taskItemDic)
        {
            if (item.Value.TaskMessage.TaskState == TaskState.WaitGetReward)
            {
                isHaveWaitGetReward = true;
                allReward = false;
                break;
            }
            else if (item.Value.TaskMessage.TaskState == TaskState.Unfinished)
            {
                allReward = false;
            }
        }

        if (isHaveWaitGetReward)
        {
            _getAllRewardBgEnable.SetActive(true);
            _getAllRewardBgDisable.SetActive(false);
            _getAllRewardTxt.text = "一键领取";
            rewardBt.enabled = true;
        }
        else
        {
            _getAllRewardBgDisable.SetActive(true);
            _getAllRewardBgEnable.SetActive(false);
            rewardBt.enabled = false;
            if (allReward)
            {
                _getAllRewardTxt.text = "已领取";
            }
            else
            {
                _getAllRewardTxt.text = "一键领取";
            }
        }
    }

    private void OnHeadClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.mission_button, "头像");
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        // Input stays blocked until the head dress request fails or the login tip is closed; on
        // success the screen is left.
        _handelAble = false;
        if (ProxyPlayer.Instance.IsLogin)
        {
            GetHeadDressInfo();
        }
        else
        {
            ShowLoginTip();
        }
    }

    private void OnReturnClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.mission_out);
        _handelAble = false;
        // GoToUI closes this screen once the main menu has loaded.
        GoToUI(EUITYPE.MainMenu);


    }

    private void OnEditorInfoClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.mission_button, "信息编辑");
        _handelAble = false;
        if (ProxyPlayer.Instance.IsLogin)
        {
            // The edit panel reports whether the info changed. Only then is the header redrawn,
            // and input is re-enabled either way.
            _editUser.Show(delegate (bool result)
            {
                if (result)
                {
                    UpdateUserInfo();
                }
                _handelAble = true;
            });
        }
        else
        {
            ShowLoginTip();
        }
    }

    private void OnLevelRewardClick()
    {
        if (!_handelAble)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;
        if (ProxyPlayer.Instance.IsLogin)
        {
            GetTaskRewardInfo();
        }
        else
        {
            ShowLoginTip();
        }
    }

    private void OnGetAllRewardClick()
    {
        if (!_handelAble)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.mission_button, "一键领取");
        _handelAble = false;
        GetAllReward();
    }

    private void OnToLoginClick()
    {
        if (!_handelAble)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.Login_enter, "任务板");
        _handelAble = false;
        LoginManager.Instance.OpenLoginPage();
    }

    private void OnRefreshTaskClick()
    {
        if (!_handelAble)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;
        UpdateContent();
    }

    private void OnTaskBtnClick(TaskItem taskItem)
    {
        if (!_handelAble)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;
        switch (taskItem.TaskMessage.TaskState)
        {
            case TaskState.Unfinished:

                // Cost-coin tasks lead to the head dress screen, and the three listed task types
                // open their matching screens. Any other unfinished type has nowhere to go, so
                // input is simply re-enabled.
                if (taskItem.TaskMessage.TaskType == TaskType.CostCoin)
                {
                    GetHeadDressInfo();
                }
                else
                {
                    var goEuiType = EUITYPE.None;
                    if (taskItem.TaskMessage.TaskType == TaskType.FinishTeachLevelOnce)
                    {
                        goEuiType = EUITYPE.TeachLevelChoose;
                    }
                    if (taskItem.TaskMessage.TaskType == TaskType.FinishExerciseOnce)
                    {
                        goEuiType = EUITYPE.ExerciseChoose;
                    }
                    if (taskItem.TaskMessage.TaskType == TaskType.DressMathWorldOnce)
                    {
                        goEuiType = EUITYPE.MathWorldCityList;
                    }
                    
                    if(goEuiType != EUITYPE.None)
                    {
                        GoToUI(goEuiType);
                    }
                    else
                    {
                        _handelAble = true;
                    }
                }

                UmengHandle.Instance.Event(UmengEvent.mission_button, "去完成");
                break;
            case TaskState.WaitGetReward:
                GetTaskReward(taskItem);
                UmengHandle.Instance.Event(UmengEvent.mission_button, "领取奖励");
                break;
            // An already claimed row does nothing beyond re-enabling input.
            case TaskState.HavedGetReward:
                _handelAble = true;
                break;
        }
    }

    /// <summary>
    /// Fetches head dress data before navigating, so the head dress screen opens only after a
    /// successful reply. On failure, input is re-enabled here.
    /// </summary>
    private void GetHeadDressInfo()
    {
        BroadcastManager.AddListener<NetResultData>(DataCommand.HeadDressInfoDone, OnGetHeadDressInfoDone);

        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate { ProxyTask.Instance.OnGetHeadDressFormServer(); });

        void OnGetHeadDressInfoDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            BroadcastManager.RemoveListener<NetResultData>(DataCommand.HeadDressInfoDone, OnGetHeadDressInfoDone);
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                GoToUI(EUITYPE.HeadDress);
                UmengHandle.Instance.Event(UmengEvent.head_enter, "任务板");
            }
            else
            {
                if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                _handelAble = true;
            }
        }
    }

    /// <summary>
    /// Same pattern as GetHeadDressInfo: the level reward screen opens only after its data request
    /// succeeds.
    /// </summary>
    private void GetTaskRewardInfo()
    {
        BroadcastManager.AddListener<NetResultData>(DataCommand.LevelRewardInfoDone, OnGetLevelRewardInfoDone);

        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate { ProxyTask.Instance.OnGetLevelRewardInfoFormServer(); });

        void OnGetLevelRewardInfoDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            BroadcastManager.RemoveListener<NetResultData>(DataCommand.LevelRewardInfoDone, OnGetLevelRewardInfoDone);
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                GoToUI(EUITYPE.LevelReward);
                UmengHandle.Instance.Event(UmengEvent.prize_enter, "任务板");
            }
            else
            {
                if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                _handelAble = true;
            }
        }
    }

    /// <summary>
    /// 领取奖励
    /// </summary>
    private void GetTaskReward(TaskItem taskItem)
    {
        BroadcastManager.AddListener<NetResultData>(DataCommand.GetTaskRewardDone, OnGetTaskRewardDone);

        // The delegate captures taskItem, so the request sends that row's task id.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui) { ProxyTask.Instance.GetTaskRewardFromServer(taskItem.TaskMessage.Id); });

        void OnGetTaskRewardDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            BroadcastManager.RemoveListener<NetResultData>(DataCommand.GetTaskRewardDone, OnGetTaskRewardDone);
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                Hashtable data = result.ResultData;

                // The row named by the returned id refreshes its own state. An id with no row on
                // this client is only logged.
                string id = HashtableUtility.GetSafeStringValue(data, "id");
                if (_taskItemDic.ContainsKey(id))
                {
                    _taskItemDic[id].UpdateTaskState();
                }
                else
                {
                    XMDebug.LogError("领取的奖励id客户端不存在", id);
                }

                int coinTotal = HashtableUtility.GetSafeIntValue(data, "coin_total");
                // coin_total is the new total, not the gain. ShowCoinAwardPanel works out the gain
                // and re-enables input after its delay, so this path leaves input blocked for now.
                ShowCoinAwardPanel(coinTotal);

                UpdateAllRewardState();
            }
            else
            {
                if(!LoginManager.Instance.DealLoginException(result.ErrorCode))
                    CommonUtil.ShowToast(result.Msg);
                _handelAble = true;
            }
        }
    }

    /// <summary>
    /// 一键领取
    /// </summary>
    private void GetAllReward()
    {
        BroadcastManager.AddListener<NetResultData>(DataCommand.GetAllTaskRewardDone, GetAllTaskRewardDone);

        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate { ProxyTask.Instance.OnGetAllTaskRewardFromServer(); });

        void GetAllTaskRewardDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            BroadcastManager.RemoveListener<NetResultData>(DataCommand.GetAllTaskRewardDone, GetAllTaskRewardDone);
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                Hashtable data = result.ResultData;

                // A missing key yields an empty array. An empty result means nothing was claimed,
                // so input is re-enabled without showing the coin panel.
                string[] task_id_array = HashtableUtility.GetArrayValueByArrayList<string>(data, "task_id_array", new string[0]);
                if (task_id_array != null && task_id_array.Length != 0)
                {
                    for (int i = 0; i < task_id_array.Length; i++)
                    {
                        if (_taskItemDic.ContainsKey(task_id_array[i]))
                        {
                            _taskItemDic[task_id_array[i]].UpdateTaskState();
                        }
                        else
                        {
                            XMDebug.LogError("领取的奖励id客户端不存在", task_id_array[i]);
                        }
                    }

                    _getAllRewardBtn.GetComponentInChildren<Text>().text = "【已完成】";

                    int coinTotal = HashtableUtility.GetSafeIntValue(data, "coin_total");
                    ShowCoinAwardPanel(coinTotal);

                    UpdateAllRewardState();
                }
                else
                {
                    _handelAble = true;
                }
            }
            else
            {
                if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                    CommonUtil.ShowToast(result.Msg);
                _handelAble = true;
            }
        }
    }

    /// <summary>
    /// Sets the rect's height to the sum of its active direct children's heights, with no spacing
    /// or padding; the width is kept. Example: active children of 120 and 80 plus an inactive one
    /// of 50 give 200. activeSelf is checked, so a child counts even when only an ancestor is
    /// inactive.
    /// </summary>
    private void SetRectSizeByChild(RectTransform rect)
    {
        var newHeight = 0f;
        foreach (RectTransform child in rect)
        {
            if (child.gameObject.activeSelf)
            {
                newHeight += child.sizeDelta.y;
            }

        }
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, newHeight);
    }

    #region Logic

    private UserAccountInfo GetUserInfo()
    {
        return ProxyPlayer.Instance.CurrentUserInfo;
    }

    #endregion Logic
    #region Tools

    /// <summary>
    /// Opens the target screen and closes this one only from the load-done callback, so this screen
    /// stays up until the next one is ready. Input stays blocked because this screen is being left.
    /// </summary>
    private void GoToUI(EUITYPE uITYPE)
    {
        _handelAble = false;
        var intent = new UIIntent(uITYPE);
        intent.LoadDoneCallback = delegate (UIBase ui)
        {
            UIManager.Instance.CloseUI(this, null);
        };
        UIManager.Instance.OpenUI(intent);
    }

    /// <summary>
    /// The close and cancel buttons both re-enable input and close the tip. The login button checks
    /// the network first. When offline, it shows a toast and leaves the tip open. Otherwise it
    /// opens the login page and closes the tip, and input stays blocked until OnLoginDone.
    /// </summary>
    private void ShowLoginTip()
    {
        var intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("title", "登录提示");
        intent.PutExtra("content", "为了学习进度保存和多设备共享\n请先登录哦");

        Callback closeCallback = () =>
        {
            _handelAble = true;
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        };

        intent.PutExtra("btnCloseCallback", closeCallback);
        intent.PutExtra("btnOkName", "登录");
        Callback OnBtnOkClick = delegate
        {
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }
            UmengHandle.Instance.Event(UmengEvent.Login_enter, "任务板");
            LoginManager.Instance.OpenLoginPage();
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        };

        intent.PutExtra("btnOkCallback", OnBtnOkClick);
        intent.PutExtra("btnCancelName", "取消");
        Callback OnBtnCancelClick = delegate
        {
            closeCallback();
        };

        intent.PutExtra("btnCancelCallback", OnBtnCancelClick);
        UIManager.Instance.OpenUI(intent);
    }

    private void ShowCoinAwardPanel(int coin)
    {
        // Shows the gain as the new total minus the stored total, clamped at zero. For example, a
        // stored 300 and a coin value of 350 show X50. The stored total is overwritten only after
        // the delay, so this difference must be taken first.
        _coinAwardTxt.text = "X" + Mathf.Clamp(coin - ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, 0, int.MaxValue);
        _coinAwardPanel.gameObject.SetActive(true);

        AudioManager.Instance.PlaySound(_resProvider.GetAudioClip("GetCoin"));
        // After two seconds the panel hides, input returns, and the new total is stored and saved
        // locally.
        Delay.DelayInvoke(this, delegate
        {
            _handelAble = true;
            _coinAwardPanel.gameObject.SetActive(false);
            ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = coin;
            ProxyPlayer.Instance.SaveLocalUserInfo();
        }, 2, true);
    }

    /// <summary>
    /// A successful login reloads the whole screen through Init, which refetches the tasks and
    /// re-enables input when done; a failed login just re-enables input.
    /// </summary>
    private void OnLoginDone(bool result)
    {
        if (result)
        {
            _handelAble = false;
            Init();
        }
        else
        {
            _handelAble = true;
        }
    }

    /// <summary>
    /// With timer 1, this pulses for one second, waits one second, pulses again, then waits two
    /// seconds. That gives two back-to-back pulses followed by a one-second rest, every three
    /// seconds. It runs until UpdateAwardState stops it.
    /// </summary>
    private IEnumerator AwardScale()
    {
        var timer = 1f;
        while (true)
        {
            DoAwardTween(timer);
            yield return new WaitForSeconds(timer);
            DoAwardTween(timer);
            yield return new WaitForSeconds(timer * 2);
        }
    }

    private void DoAwardTween(float index)
    {
        // index is the full pulse length: half of it to grow to 1.2, half to shrink back. On
        // completion the field is replaced by the shrink tween, so UpdateAwardState kills
        // whichever half is running.
        _awardScaleTweener = _levelRewardBtn.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), index / 2).OnComplete(() =>
        {
            _awardScaleTweener = _levelRewardBtn.transform.DOScale(Vector3.one, index / 2);
        });
    }

    #endregion Tools
}
