/*
 * Requests the upgrade popup data as one of the startup loaders run by InitCommonNetInfos. It
 * sends nothing when UpgradeAdInited is set or the device is offline, and leaves decoding to
 * CmdRequestData.DecodeUpgradeAd.
 */
using System.Collections.Generic;
using UnityFramework;
using UnityEngine;

public partial class ProxyNetData
{
    /// <summary>
    /// 获得升级广告信息
    /// </summary>
    private void InitUpgradeAd()
    {
        if (!UpgradeAdInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "upgradePopup");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeUpgradeAd);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
    }
}
