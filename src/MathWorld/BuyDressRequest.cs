/*
 * Buys a quantity of one dress item with coins and applies the server's reply locally. The
 * constructor captures the item and count. PostValueHandle sends the encrypted session token, item
 * id, numeric type and count under the "coinBuyDress" action. RequestDone parses the reply,
 * refreshes the owned dress data and coin total on success, then hands the result to the callback
 * whether or not it succeeded.
 */
using System;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public class BuyDressRequest : RequestBase
    {
        private MathWorldDressData _dressData;
        private int _count;

        public BuyDressRequest(MathWorldDressData dressData, Action<NetResultData> resultCallback = null, int count = 1) : base(resultCallback)
        {
            _dressData = dressData;
            // The count defaults to 1, so omitting it buys a single item.
            _count = count;
        }

        public override void UrlHandle(ref Dictionary<string, string> value)
        {
            value.Add("ac", "coinBuyDress");
        }

        public override void PostValueHandle(ref Dictionary<string, string> postValue)
        {
            XMDebug.Log("请求购买数学世界物品", "id:" + _dressData.Id, "type:" + (int)_dressData.Type, "count:" + _count);
            postValue.Add("pauth", CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth));
            postValue.Add("id", CmdRequestData.AESEncryptAndEncode(_dressData.Id));
            postValue.Add("dress_type", CmdRequestData.AESEncryptAndEncode(((int)_dressData.Type).ToString()));
            postValue.Add("count", CmdRequestData.AESEncryptAndEncode(_count.ToString()));
        }

        public override void RequestDone(HttpHandle handle)
        {
            XMDebug.Log("请求购买某个装扮物回调:", handle.Result);
            NetResultData netResultData = CmdRequestData.GetResultData(handle);
            if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                ProxyMathWorld.Instance.UpdateDressInfo(netResultData.ResultData);
                // -1 marks a reply without "coin", which leaves the cached coin total untouched
                // instead of zeroing it.
                int coin = HashtableUtility.GetSafeIntValue(netResultData.ResultData, "coin", -1);
                if (coin != -1)
                {
                    ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = coin;
                }
            }
            _resultCallback?.Invoke(netResultData);
        }
    }
}
