/*
 * Sends study-progress, coupon, daily-task, head-dress and level-reward requests the same way as
 * the other ProxyNetData request methods. Each builds a query with r, m, ac, client and v spliced
 * onto the shared base URL, adds the common header and posts an AES-encrypted and encoded form
 * through NetworkManager.HttpAction. The progress methods and GetMarkDatas take an onDone callback
 * and call it with null when offline. The coupon, task, head-dress and level methods send without
 * a network check and leave the response to fixed CmdRequestData handlers.
 */
using System.Collections.Generic;
using UnityFramework;

public partial class ProxyNetData
{
    #region 所有学科进度相关
    /// <summary>
    /// 获得数学之旅存档
    /// </summary>
    /// <param name="pauth"></param>
    public void GetTeachArchive(string pauth,Callback<HttpHandle> onDone)
    {
        // Offline, onDone runs at once with null, so it must handle a null handle; online it
        // becomes the handle's completion callback.
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "report");
            getDatas.Add("ac", "getAllTeachStudyRecord");
            getDatas.Add("client", _clientStr);
            getDatas.Add("v", _serverVersion);
            string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only the encrypted pauth is posted to read the records.
            form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));

            HttpHandle hHandle = new HttpHandle(urlStr, onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(form);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }

    /// <summary>
    /// 上传单个学习进度
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="moduleID"></param>
    /// <param name="lessonID"></param>
    /// <param name="index"></param>
    /// <param name="levelID"></param>
    /// <param name="topicCount"></param>
    /// <param name="updateTime"></param>
    /// <param name="type"></param>
    public void UploadSingleTeachArchive(string pauth, string moduleID, string lessonID, int index, string levelID, int topicCount, string updateTime, int type,Callback<HttpHandle> onDone)
    {
        // Every argument is posted and none is optional. Ints become decimal strings before
        // encryption, so index 3 and topicCount 12 are sent as the encrypted forms of "3" and
        // "12".
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "report");
            getDatas.Add("ac", "setTeachStudyRecord");
            getDatas.Add("client", _clientStr);
            getDatas.Add("v", _serverVersion);
            string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
            form.Add("module_id", CmdRequestData.AESEncryptAndEncode(moduleID));
            form.Add("lesson_id", CmdRequestData.AESEncryptAndEncode(lessonID));
            form.Add("index", CmdRequestData.AESEncryptAndEncode(index.ToString()));
            form.Add("level_id", CmdRequestData.AESEncryptAndEncode(levelID));
            form.Add("topic_count", CmdRequestData.AESEncryptAndEncode(topicCount.ToString()));
            // updateTime is forwarded as given, and no format is imposed here.
            form.Add("update_time", CmdRequestData.AESEncryptAndEncode(updateTime));
            form.Add("type", CmdRequestData.AESEncryptAndEncode(type.ToString()));

            HttpHandle hHandle = new HttpHandle(urlStr, onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(form);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }

    /// <summary>
    /// 上传多个学习进度  
    /// 方便统一化上报流程
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="dataJson">多条学习进度组成的JSON数据</param>
    public void UploadMultyTeachArchive(string pauth, string dataJson,Callback<HttpHandle> onDone)
    {
        // Several records travel as one encrypted data field. dataJson is not parsed or checked
        // here, so it must already be in the form the endpoint expects.
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "report");
            getDatas.Add("ac", "setMoreTeachStudyRecord");
            getDatas.Add("client", _clientStr);
            getDatas.Add("v", _serverVersion);
            string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
            form.Add("data", CmdRequestData.AESEncryptAndEncode(dataJson));

            HttpHandle hHandle = new HttpHandle(urlStr, onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(form);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }
    #endregion

    #region 挑战赛进度相关
    /// <summary>
    /// 获取挑战赛的学习进度
    /// </summary>
    public void GetExerciseArchive(string pauth,Callback<HttpHandle>onDone)
    {
        // Same offline rule as GetTeachArchive: onDone receives null.
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "report");
            getDatas.Add("ac", "getChallengeStudyRecord");
            getDatas.Add("client", _clientStr);
            getDatas.Add("v", _serverVersion);
            string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
            
            HttpHandle hHandle = new HttpHandle(urlStr, onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(form);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }

    /// <summary>
    /// Uploads one challenge record with its id, topic count, pass flag, score and update time.
    /// </summary>
    public void UploadSingleExerciseArchive(string pauth, string id, int topicCount, bool passed, int score, string updateTime, Callback<HttpHandle> onDone)
    {
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "report");
            getDatas.Add("ac", "setChallengeStudyRecord");
            getDatas.Add("client", _clientStr);
            getDatas.Add("v", _serverVersion);
            string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
            form.Add("id", CmdRequestData.AESEncryptAndEncode(id));
            form.Add("topic_count", CmdRequestData.AESEncryptAndEncode(topicCount.ToString()));
            // The bool becomes "1" or "0", so passed true with score 85 posts the encrypted forms
            // of "1" and "85".
            var passedStr = passed ? "1" : "0";
            form.Add("passed", CmdRequestData.AESEncryptAndEncode(passedStr));
            form.Add("score", CmdRequestData.AESEncryptAndEncode(score.ToString()));
            form.Add("update_time", CmdRequestData.AESEncryptAndEncode(updateTime));

            HttpHandle hHandle = new HttpHandle(urlStr, onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(form);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }
    #endregion

    #region 优惠卷相关

    /// <summary>
    /// 获取优惠卷列表
    /// </summary>
    public void RequestGetCouponList(string pauth)
    {
        // No network check: the request is handed to NetworkManager even offline, and
        // CmdRequestData.GetCouponList handles the result.
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "info");
        getDatas.Add("ac", "getCouponList");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.GetCouponList, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);
        NetworkManager.Instance.HttpAction(hHandle);
    }
    #endregion

    #region 每日任务和奖励相关
    /// <summary>
    /// 获取每日任务信息
    /// </summary>
    /// <param name="pauth"></param>
    public void GetTaskInfo(string pauth)
    {
        // Logs through XMDebug rather than UnityEngine.Debug.
        XMDebug.Log("请求今日任务");
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "task");
        getDatas.Add("ac", "index");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));

        // The task methods share this shape and differ only in ac, any extra id or level field,
        // and their CmdRequestData handler.
        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.GetTaskInfo, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 领取每日任务奖励
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="id"></param>
    public void GetTaskReward(string pauth, string id)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "task");
        getDatas.Add("ac", "getReward");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        form.Add("id", CmdRequestData.AESEncryptAndEncode(id));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.GetTaskReward, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 一键领取所有已完成的奖励
    /// </summary>
    /// <param name="pauth"></param>
    public void GetAllTaskReward(string pauth)
    {
        // Only pauth is posted; the request names no particular reward.
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "task");
        getDatas.Add("ac", "getAllReward");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.OnGetAllTaskReward, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 获取头像列表
    /// </summary>
    /// <param name="pauth"></param>
    public void GetHeadDressInfo(string pauth)
    {
        // Listing head dresses uses the info module, while buying and using one go to the exchange
        // module.
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "info");
        getDatas.Add("ac", "getUserHeadDress");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.GetHeadDressInfo, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 购买头像
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="headDressId"></param>
    public void BuyHeadDress(string pauth, string headDressId)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "exchange");
        getDatas.Add("ac", "getHeadDress");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        // Buying and using post the same fields, pauth and head_dress; only ac and the handler
        // differ.
        form.Add("head_dress", CmdRequestData.AESEncryptAndEncode(headDressId));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.BuyHeadDress, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 使用头像
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="headDressId"></param>
    public void UpdateHeadDress(string pauth, string headDressId)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "exchange");
        getDatas.Add("ac", "useHeadDress");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        form.Add("head_dress", CmdRequestData.AESEncryptAndEncode(headDressId));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.UpdateHeadDress, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }
    #endregion

    #region 等级奖励相关
    /// <summary>
    /// 获取等级奖励领取详情
    /// </summary>
    /// <param name="pauth"></param>
    public void GetLevelRewardInfo(string pauth)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "task");
        getDatas.Add("ac", "rewardLevelRecord");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));

        // The result is handled by CmdRequestData.GetLevelRewardInfo.
        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.GetLevelRewardInfo, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 领取等级礼包
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="level"></param>
    public void GetLevelReward(string pauth, int level)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "task");
        getDatas.Add("ac", "getLevelReward");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        // The level int is posted as its decimal string, encrypted.
        form.Add("level", CmdRequestData.AESEncryptAndEncode(level.ToString()));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.GetLevelReward, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }
    #endregion

    /// <summary>
    /// Fetches with GET and no form or pauth; offline it calls onDone with null.
    /// </summary>
    public void GetMarkDatas(Callback<HttpHandle> onDone)
    {
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "report");
            getDatas.Add("ac", "getIcon");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);
            // The handle is built with an explicit Get type because no form is attached.
            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), onDone, EHTTPACTIONHANDLETYPE.Get);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }
}
