/*
 * Sends a request described by a MathWorld.RequestBase to the mathsWorld module. The request
 * object fills in its own query and form values and receives either the response or a failure
 * call.
 */
using System.Collections.Generic;
using UnityFramework;

public partial class ProxyNetData
{
    /// <summary>
    /// 发起请求
    /// </summary>
    /// <param name="request"></param>
    public void SendMathWorldRequest(MathWorld.RequestBase request)
    {
        if(DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "mathsWorld");
            // The request adds its keys between m and v. Dictionary.Add throws on duplicates, so
            // it must not add r, m, v or client itself.
            request.UrlHandle(ref getDatas);
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);
            string uri = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);
            Dictionary<string, string> postDatas = new Dictionary<string, string>();
            request.PostValueHandle(ref postDatas);


            HttpHandle hHandle = new HttpHandle(uri, request.RequestDone, EHTTPACTIONHANDLETYPE.Get);
            hHandle.SetHeader(_comHeader);

            // Sent as GET unless PostValueHandle added form values, in which case the form is
            // attached and the handle switches to POST.
            if (postDatas.Count > 0)
            {
                hHandle.SetPostValue(postDatas);
                hHandle.HandleType = EHTTPACTIONHANDLETYPE.Post;
            }

            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            // Offline, the request's failure method runs instead of any send.
            request.RequestFaile();
        }
    }
}
