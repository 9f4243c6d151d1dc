/*
 * Clears the new-item flag of one dress item. The session token, item id and numeric type are
 * posted under "changeNewType". On success the flag is removed locally through
 * ProxyMathWorld.RemoveDressNewTag before the callback gets the result, successful or not.
 */
using System;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public class RemoveDressNewTagRequest : RequestBase
    {
        private LandDressType _dressType;
        private string _dressId;

        public RemoveDressNewTagRequest(LandDressType dressType, string dressId, Action<NetResultData> resultCallback = null) : base(resultCallback)
        {
            _dressType = dressType;
            _dressId = dressId;
        }

        public override void UrlHandle(ref Dictionary<string, string> value)
        {
            value.Add("ac", "changeNewType");
        }

        public override void PostValueHandle(ref Dictionary<string, string> postValue)
        {
            postValue.Add("pauth", CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth));
            postValue.Add("id", CmdRequestData.AESEncryptAndEncode(_dressId));
            // The type travels as its integer value in text form, matching how replies carry
            // "dress_type".
            postValue.Add("dress_type", CmdRequestData.AESEncryptAndEncode(((int)_dressType).ToString()));
        }

        public override void RequestDone(HttpHandle handle)
        {
            XMDebug.Log("请求移除某个装扮物的新物品标记回调:", handle.Result);
            NetResultData netResultData = CmdRequestData.GetResultData(handle);
            if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                // Type and id are taken from the reply rather than from this request's fields, so
                // the local flag removed is the one the server reports.
                LandDressType type = (LandDressType)HashtableUtility.GetSafeIntValue(netResultData.ResultData, "dress_type");
                string id = HashtableUtility.GetSafeStringValue(netResultData.ResultData, "id");
                ProxyMathWorld.Instance.RemoveDressNewTag(type, id);
            }
            _resultCallback?.Invoke(netResultData);
        }
    }
}
