using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// The bridge to the Android side: calls go to the activity through AndroidJavaObject; the device answers
    /// through UnitySendMessage to this object (named DeviceEventHandle), and each answer becomes the broadcast
    /// its listeners wait for — key 9 with the JSON of a msg_type message, key 2 when a web page closes — or a
    /// network check when the device's network changed.
    /// </summary>
    public class DeviceEventHandle : MonoSingleton<DeviceEventHandle>
    {
        private AndroidJavaObject _activity;

        private AndroidJavaObject Activity
        {
            get
            {
                if (_activity == null)
                {
                    _activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                }
                return _activity;
            }
        }

        public void CallFunction(string name, params object[] args)
        {
            Activity.Call(name, args);
        }

        public T CallFunction<T>(string name, params object[] args)
        {
            return Activity.Call<T>(name, args);
        }

        public string GetDeviceUUID()
        {
            return CallFunction<string>("GetDeviceUUID");
        }

        public bool IsInstalledPackage(string packageName)
        {
            return CallFunction<bool>("IsInstalledPackage", packageName);
        }

        public void CopyTextToClipboard(string text)
        {
            CallFunction("CopyTextToClipboard", text);
        }

        /// <summary>A message from the device: JSON with msg_type (web pages, permissions, share, pay, sign-in).</summary>
        private void PlatformCallback(string json)
        {
            BroadcastManager.Broadcast<string>((ushort)EBROADCAST.DeviceEvent, json);
        }

        /// <summary>The web page opened by ShowWebView was closed.</summary>
        private void WebViewClosed()
        {
            BroadcastManager.Broadcast((ushort)EBROADCAST.DownLoadReturn);
        }

        /// <summary>The device's network changed.</summary>
        private void NetworkChanged()
        {
            DeviceManager.Instance.CheckNetworkState();
        }
    }
}
