/*
 * Unlocks a city on the server, optionally along with dress items. The session token and city id
 * are posted under "unlockCity", plus the items as one encrypted JSON array when any are given. On
 * success the city id found in the reply is recorded through ProxyMathWorld.AddUnlockCity, and the
 * callback gets the result either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public class UnlockCityRequest : RequestBase
    {
        private string _cityId;
        private MathWorldDressData[] _unlockDress;

        public UnlockCityRequest(string cityId, MathWorldDressData[] unlockDress, Action<NetResultData> resultCallback = null) : base(resultCallback)
        {
            _cityId = cityId;
            _unlockDress = unlockDress;
        }

        public override void UrlHandle(ref Dictionary<string, string> value)
        {
            value.Add("ac", "unlockCity");
        }

        public override void PostValueHandle(ref Dictionary<string, string> postValue)
        {
            postValue.Add("pauth", CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth));
            postValue.Add("cityid", CmdRequestData.AESEncryptAndEncode(_cityId));
            // A null or empty array leaves "unlock_dress" out of the post values entirely.
            if (_unlockDress != null && _unlockDress.Length > 0)
            {
                ArrayList dressArray = new ArrayList();
                for (int i = 0; i < _unlockDress.Length; i++)
                {
                    // Each item becomes an object with "id" and the integer "dress_type", so two
                    // items give a JSON array of two such objects.
                    Hashtable hashtable = new Hashtable();
                    hashtable.Add("id", _unlockDress[i].Id);
                    hashtable.Add("dress_type", (int)_unlockDress[i].Type);
                    dressArray.Add(hashtable);
                }
                postValue.Add("unlock_dress", CmdRequestData.AESEncryptAndEncode(Boot.ThirdPartyPlugins.Json.MiniJsonExtensions.toJson(dressArray)));
            }
        }

        public override void RequestDone(HttpHandle handle)
        {
            XMDebug.Log("请求解锁城市回调:", handle.Result);
            NetResultData netResultData = CmdRequestData.GetResultData(handle);
            if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                // The reply's "unlocked_cityid" is recorded, not the id this request sent.
                string cityId = HashtableUtility.GetSafeStringValue(netResultData.ResultData, "unlocked_cityid");
                ProxyMathWorld.Instance.AddUnlockCity(cityId);
            }
            _resultCallback?.Invoke(netResultData);
        }
    }
}
