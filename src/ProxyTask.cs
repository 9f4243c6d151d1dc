/*
 * A singleton proxy that sends task, head dress and level reward requests through ProxyNetData,
 * each with the current user's PAuth. Its matching Done handlers update the local TaskInfo,
 * HeadDressInfo and LevelRewardInfo and the player's GameInfo, then broadcast the result. Every
 * feature is a request method paired with a Done handler that takes a NetResultData. The three
 * info loads parse ResultData whatever the error code, while the other handlers change state only
 * on RequestSuccess. Every Done handler broadcasts its DataCommand whether the request succeeded
 * or not, so listeners must check ErrorCode themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityFramework;


/// <summary>
/// 游戏任务相关的代理
/// Control Player Coin Or EXP...
/// </summary>
public class ProxyTask : ProxyBase
{
    private static ProxyTask _instance;

    public TaskInfo TaskInfo;
    public HeadDressInfo HeadDressInfo;
    public LevelRewardInfo LevelRewardInfo;

    public static ProxyTask Instance
    {
        // The instance is created lazily on first access and reused after that.
        get { return _instance ?? (_instance = new ProxyTask()); }
    }

    public ProxyTask()
        : base(EPROXYTYPE.ProxyTask)
    {
    }

    /// <summary>
    /// Replaces the info objects with fresh empty ones. The Done handlers dereference these fields,
    /// so Init must have run before any of them is called.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        TaskInfo = new TaskInfo();
        HeadDressInfo = new HeadDressInfo();
        LevelRewardInfo = new LevelRewardInfo();
    }

    #region 获取用户今日任务信息
    public void OnGetTaskFormServer()
    {
        ProxyNetData.Instance.GetTaskInfo(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
    }

    public void OnGetTaskDone(NetResultData result)
    {
        // Parsed even when the request failed; TaskInfo clears its list first, so a null
        // ResultData leaves it empty.
        TaskInfo.InitFromHashtable(result.ResultData);
        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.TaskInfoDone, result);
    }
    #endregion

    #region 领取具体任务奖励
    public void GetTaskRewardFromServer(string taskId)
    {
        ProxyNetData.Instance.GetTaskReward(ProxyPlayer.Instance.CurrentUserInfo.PAuth, taskId);
    }

    public void GetTaskRewardDone(NetResultData result)
    {
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // If "id" is absent the result is "", so only a task whose Id is empty would be
            // marked.
            string taskId = HashtableUtility.GetSafeStringValue(result.ResultData, "id", "");
            
            // A linear search that stops at the first matching task; a returned id with no local
            // task changes nothing.
            for (int i = 0; i < TaskInfo.TaskList.Count; i++)
            {
                if (TaskInfo.TaskList[i].Id == taskId)
                {
                    TaskInfo.TaskList[i].TaskState = TaskState.HavedGetReward;
                    break;
                }
            }
        }

        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.GetTaskRewardDone, result);
    }
    #endregion

    #region 领取所有的任务奖励
    public void OnGetAllTaskRewardFromServer()
    {
        ProxyNetData.Instance.GetAllTaskReward(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
    }

    public void OnGetAllTaskRewardDone(NetResultData result)
    {
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // Each returned id is looked up in the local list, ids × tasks comparisons in all, and
            // ids not present locally are skipped.
            string[] taskIds = HashtableUtility.GetArrayValueByArrayList<string>(result.ResultData, "task_id_array", new string[] { });

            for (int i = 0; i < taskIds.Length; i++)
            {
                for (int j = 0; j < TaskInfo.TaskList.Count; j++)
                {
                    if (TaskInfo.TaskList[j].Id == taskIds[i])
                    {
                        TaskInfo.TaskList[j].TaskState = TaskState.HavedGetReward;
                        break;
                    }
                }
            }
        }

        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.GetAllTaskRewardDone, result);
    }
    #endregion

    #region 获得用户头像装扮信息
    public void OnGetHeadDressFormServer()
    {
        ProxyNetData.Instance.GetHeadDressInfo(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
    }

    public void OnGetHeadDressDone(NetResultData result)
    {
        // Refilled before the error check, so after a failure the owned list holds whatever
        // ResultData carries, or is cleared when it is null.
        HeadDressInfo.InitFromHashtable(result.ResultData);

        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // The response carries the new coin balance, which replaces the local one, and a
            // missing key sets it to 0. Assigning CoinTotal broadcasts UpdateCoinTotal.
            int coin = HashtableUtility.GetSafeIntValue(result.ResultData, "coin_total", 0);
            ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = coin;
            ProxyPlayer.Instance.SaveLocalUserInfo();
        }

        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.HeadDressInfoDone, result);
    }
    #endregion

    #region 购买头像装扮
    public void OnBuyHeadDress(string headDressId)
    {
        ProxyNetData.Instance.BuyHeadDress(ProxyPlayer.Instance.CurrentUserInfo.PAuth, headDressId);
    }

    public void OnBuyHeadDressDone(NetResultData result)
    {
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            int coin = HashtableUtility.GetSafeIntValue(result.ResultData, "coin_total", 0);
            ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = coin;
            string headDress = HashtableUtility.GetSafeStringValue(result.ResultData, "head_dress", "");
            // The bought dress goes to the front of the list, and the Contains check keeps ids
            // unique.
            if (!HeadDressInfo.HaveDressIdList.Contains(headDress))
            {
                HeadDressInfo.HaveDressIdList.Insert(0, headDress);
            }
            
            ProxyPlayer.Instance.SaveLocalUserInfo();
        }

        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.BuyHeadDressDone, result);
    }
    #endregion

    #region 更新用户当前头像装扮挂件
    public void OnUpdateHeadDress(string headDressId)
    {
        ProxyNetData.Instance.UpdateHeadDress(ProxyPlayer.Instance.CurrentUserInfo.PAuth, headDressId);
    }

    public void OnUpdateHeadDressDone(NetResultData result)
    {
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            string headDress = HashtableUtility.GetSafeStringValue(result.ResultData, "head_dress", "");
            // Assigning HeadDress broadcasts GameCommand.UpdateHeadDress before the save below.
            ProxyPlayer.Instance.CurrentUserInfo.GameInfo.HeadDress = headDress;
            ProxyPlayer.Instance.SaveLocalUserInfo();
        }

        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.UpdateHeadDressDone, result);
    }
    #endregion

    #region 获取用户等级奖励
    public void OnGetLevelRewardInfoFormServer()
    {
        ProxyNetData.Instance.GetLevelRewardInfo(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
    }

    public void OnGetLevelRewardInfoDone(NetResultData result)
    {
        // Parsed whatever the ErrorCode, the same as the task list load.
        LevelRewardInfo.InitFromHashtable(result.ResultData);
        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.LevelRewardInfoDone, result);
    }
    #endregion

    #region 获取用户等级奖励
    public void OnGetLevelRewardFormServer(int level)
    {
        ProxyNetData.Instance.GetLevelReward(ProxyPlayer.Instance.CurrentUserInfo.PAuth, level);
    }

    public void OnGetLevelRewardDone(NetResultData result)
    {
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // The level is read from the response, not taken from the requested argument, and a
            // missing key yields 0.
            int level = HashtableUtility.GetSafeIntValue(result.ResultData, "level", 0);

            // Moves the level from waiting to claimed, and both checks keep the lists free of
            // duplicates. For example, level 5 with Wait [3,5] ends as Wait [3] with 5 appended to
            // the claimed list.
            if (LevelRewardInfo.WaitGetRewardIdList.Contains(level))
            {
                LevelRewardInfo.WaitGetRewardIdList.Remove(level);
            }

            if (!LevelRewardInfo.HavedGetRewardIdList.Contains(level))
            {
                LevelRewardInfo.HavedGetRewardIdList.Add(level);
            }
        }

        BroadcastManager.Broadcast<NetResultData>((ushort)DataCommand.GetLevelRewardDone, result);
    }
    #endregion
}
