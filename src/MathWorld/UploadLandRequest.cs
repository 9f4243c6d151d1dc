/*
 * Uploads one land's archive for a city and mirrors it locally on success. PostValueHandle
 * serializes the LandArchive to JSON and sends it encrypted, with the session token and city id,
 * under "uploadCityInfo". RequestDone, when the reply names the same city, stores the archive
 * through UpdateLandArchiveInfo and applies each dress entry from the reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boot.ThirdPartyPlugins.Json;
using UnityFramework;

namespace MathWorld
{
    public class UploadLandRequest : RequestBase
    {
        private string _cityId;
        private LandArchive _landArchive;

        public UploadLandRequest(string cityId, LandArchive landArchive, Action<NetResultData> resultCallback = null) : base(resultCallback)
        {
            _cityId = cityId;
            _landArchive = landArchive;
        }

        public override void UrlHandle(ref Dictionary<string, string> value)
        {
            value.Add("ac", "uploadCityInfo");
        }

        public override void PostValueHandle(ref Dictionary<string, string> postValue)
        {
            // The archive is serialized once for this log line and again for the post value.
            XMDebug.Log("请求上传土地数据", "cityid:" + _cityId, "land_data:" + (_landArchive != null ? _landArchive.ToHashtable().toJson() : ""));
            postValue.Add("pauth", CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth));
            postValue.Add("cityid", CmdRequestData.AESEncryptAndEncode(_cityId));
            if (_landArchive != null)
            {
                postValue.Add("land_data", CmdRequestData.AESEncryptAndEncode(_landArchive.ToHashtable().toJson()));
            }
            else
            {
                // Without an archive, the callback immediately gets a NetError result and
                // "land_data" is left out of the post values.
                RequestFaile();
                XMDebug.LogError("异常：所要上传的土地存档为空");
            }
        }

        public override void RequestDone(HttpHandle handle)
        {
            XMDebug.Log("请求上传数学世界土地存档回调:", handle.Result);
            NetResultData netResultData = CmdRequestData.GetResultData(handle);
            if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                string responseCityId = HashtableUtility.GetSafeStringValue(netResultData.ResultData, "cityid");
                // A reply naming a different city updates nothing, though the callback below still
                // runs.
                if (_cityId == responseCityId)
                {
                    string landId = HashtableUtility.GetSafeStringValue(netResultData.ResultData, "landid");
                    // The local copy is built from the archive that was sent, not from the reply.
                    Hashtable landArchive = _landArchive.ToHashtable();
                    ProxyMathWorld.Instance.UpdateLandArchiveInfo(_cityId, _landArchive.LandId, landArchive);
                    var dressArray = HashtableUtility.GetSafeArrayListValue(netResultData.ResultData, "dress_data");
                    if (dressArray != null && dressArray.Count > 0)
                    {
                        foreach (var dressInfo in dressArray)
                        {
                            // Entries that are not Hashtables are passed on as null.
                            ProxyMathWorld.Instance.UpdateDressInfo(dressInfo as Hashtable);
                        }
                    }
                }
            }
            _resultCallback?.Invoke(netResultData);
        }
    }
}
