/*
 * Loads the dress items the user owns. Only the session token is posted under
 * "getUserMathWorldDress". A successful reply goes whole to ProxyMathWorld.UpdateDressAsset, and
 * the callback gets the parsed result either way.
 */
using System;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public class GetDressAssetRequest : RequestBase
    {
        /// <summary>
        /// Needs no arguments beyond the callback, because the session token is read from the
        /// current player.
        /// </summary>
        public GetDressAssetRequest(Action<NetResultData> resultCallback = null) : base(resultCallback)
        {
        }

        public override void UrlHandle(ref Dictionary<string, string> value)
        {
            value.Add("ac", "getUserMathWorldDress");
        }

        public override void PostValueHandle(ref Dictionary<string, string> postValue)
        {
            postValue.Add("pauth", CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth));
        }

        public override void RequestDone(HttpHandle handle)
        {
            XMDebug.Log("请求数学世界拥有装扮物回调:", handle.Result);
            NetResultData netResultData = CmdRequestData.GetResultData(handle);
            if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                ProxyMathWorld.Instance.UpdateDressAsset(netResultData.ResultData);
            }
            _resultCallback?.Invoke(netResultData);
        }
    }
}
