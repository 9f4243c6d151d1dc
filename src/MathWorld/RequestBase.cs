/*
 * Base of the math world server requests. A subclass adds its action to the URL values, fills the
 * post values and parses the reply in RequestDone. RequestFaile reports a timeout or failed
 * request to the same callback.
 */
using System;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public abstract class RequestBase
    {
        /// <summary>
        /// 请求成功的回调，NetResultData解析请求成功的数据
        /// </summary>
        protected Action<NetResultData> _resultCallback;

        public RequestBase(Action<NetResultData> resultCallback = null)
        {
            _resultCallback = resultCallback;
        }

        /// <summary>
        /// Leaves the callback null, so both the failure path and subclasses' null-conditional
        /// invokes do nothing.
        /// </summary>
        public RequestBase()
        {
        }

        /// <summary>
        /// 请求地址处理
        /// </summary>
        /// <param name="value"></param>
        public abstract void UrlHandle(ref Dictionary<string, string> value);

        /// <summary>
        /// postvalue处理
        /// </summary>
        /// <param name="postValue"></param>
        public abstract void PostValueHandle(ref Dictionary<string, string> postValue);

        /// <summary>
        /// 请求数据完成的处理
        /// </summary>
        /// <param name="handle"></param>
        public abstract void RequestDone(HttpHandle handle);

        /// <summary>
        /// 请求超时和请求数据失败的处理
        /// </summary>
        public virtual void RequestFaile()
        {
            // Only the error code is set, so callbacks seeing NetError must not rely on
            // ResultData.
            NetResultData resultData = new NetResultData();
            resultData.ErrorCode = EERRORCODE.NetError;
            _resultCallback?.Invoke(resultData);
        }
    }
}
