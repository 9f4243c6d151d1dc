/*
 * Fetches the saved archive of one city. The encrypted session token and city id go out under
 * "getCityInfo". On success the reply is stored through ProxyMathWorld.UpdateCityArchive before
 * the callback receives the result, successful or not.
 */
using System;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public class GetCityArchiveRequest : RequestBase
    {
        private string _cityId;

        public GetCityArchiveRequest(string cityId, Action<NetResultData> resultCallback = null) : base(resultCallback)
        {
            _cityId = cityId;
        }

        public override void UrlHandle(ref Dictionary<string, string> value)
        {
            value.Add("ac", "getCityInfo");
        }

        public override void PostValueHandle(ref Dictionary<string, string> postValue)
        {
            postValue.Add("pauth", CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth));
            postValue.Add("cityid", CmdRequestData.AESEncryptAndEncode(_cityId));
        }

        public override void RequestDone(HttpHandle handle)
        {
            XMDebug.Log("请求数学世界城市", _cityId, "存档回调:", handle.Result);
            NetResultData netResultData = CmdRequestData.GetResultData(handle);
            if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                // The requested id is used as the key, not any id inside the reply.
                ProxyMathWorld.Instance.UpdateCityArchive(_cityId, netResultData.ResultData);
            }
            _resultCallback?.Invoke(netResultData);
        }
    }
}
