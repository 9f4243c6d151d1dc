// Stand-in for the Android device behind Unity's AndroidJavaClass/AndroidJavaObject: the game's activity answers
// the calls the game's DeviceEventHandle makes, plainly — no debugger, not rooted, permissions granted, a device
// id kept in PlayerPrefs, no other app installed, WIFI, toasts, web views and other visible actions printed as
// "[Android] ..." lines, analytics only logged, the sign-in answering with a code for the account, payments
// answering "cancelled". Its messages to the game go through EngineHost.UnitySendMessage at the start of the next
// frame. AndroidDevice is what hosts and tests set to make the device answer otherwise.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private const string UnityPlayer = "com.unity3d.player.UnityPlayer";
        private const string Activity = "com.unity3d.player.UnityPlayerActivity";
        private readonly string m_ClassName;

        internal AndroidJavaObject(string className)
        {
            m_ClassName = className;
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (m_ClassName == UnityPlayer && fieldName == "currentActivity")
            {
                return (FieldType)(object)new AndroidJavaObject(Activity);
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + m_ClassName + "." + fieldName);
        }

        public void Call(string methodName, params object[] args)
        {
            Answer(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Answer(methodName, args);
        }

        private object Answer(string methodName, object[] args)
        {
            if (m_ClassName != Activity)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + m_ClassName + "." + methodName);
            }
            return AndroidDevice.Answer(methodName, args);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message)
            : base(message)
        {
        }
    }

    /// <summary>How the device answers (set by the host and the tests), and what it printed.
    /// EngineHost.Reset puts every setting back to its default.</summary>
    public static class AndroidDevice
    {
        /// <summary>The object the device's messages are sent to.</summary>
        public const string Receiver = "DeviceEventHandle";

        public static bool DebuggerConnected;
        public static bool Rooted;
        /// <summary>Permissions count as not granted, and the next permission request is refused; after it
        /// each request is granted.</summary>
        public static bool RefusePermissionsOnce;
        /// <summary>A refused permission won't be asked again: its requests are refused until GrantPermissions.</summary>
        public static bool NeverAsk;
        /// <summary>The sign-in account; the same name gives the same code. Empty: the sign-in is cancelled.</summary>
        public static string Account = "player";
        public static readonly HashSet<string> InstalledPackages = new HashSet<string>();
        /// <summary>Every "[Android] ..." line printed.</summary>
        public static readonly List<string> Lines = new List<string>();

        private static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly List<string[]> s_Messages = new List<string[]>();
        private static readonly HashSet<string> s_Refused = new HashSet<string>();
        private static int s_NetworkType = 2;

        /// <summary>0 none, 1 mobile data, 2 WIFI (as NetworkReachability numbers them); a change is reported
        /// to the game.</summary>
        public static int NetworkType
        {
            get { return s_NetworkType; }
            set
            {
                if (value != s_NetworkType)
                {
                    s_NetworkType = value;
                    Send("NetworkChanged", value.ToString());
                }
            }
        }

        /// <summary>The user grants the refused permissions in the system settings.</summary>
        public static void GrantPermissions()
        {
            s_Refused.Clear();
        }

        /// <summary>The user leaves the open web page.</summary>
        public static void CloseWebView()
        {
            Send("WebViewClosed", "");
        }

        /// <summary>The open web page sends the game a message (JSON with msg_type).</summary>
        public static void PageMessage(string json)
        {
            Send("PlatformCallback", json);
        }

        internal static void Reset()
        {
            DebuggerConnected = false;
            Rooted = false;
            RefusePermissionsOnce = false;
            NeverAsk = false;
            Account = "player";
            InstalledPackages.Clear();
            Lines.Clear();
            s_Messages.Clear();
            s_Refused.Clear();
            s_NetworkType = 2;
        }

        /// <summary>Delivers the messages sent before this frame (called by the engine at the start of a frame).</summary>
        internal static void Deliver()
        {
            string[][] messages = s_Messages.ToArray();
            s_Messages.Clear();
            foreach (string[] m in messages)
            {
                EngineHost.UnitySendMessage(Receiver, m[0], m[1]);
            }
        }

        private static void Send(string method, string message)
        {
            s_Messages.Add(new[] { method, message });
        }

        private static void SendJson(JsonObject message)
        {
            Send("PlatformCallback", message.ToJsonString(s_Json));
        }

        private static void Print(string method, object[] args, string suffix = "")
        {
            string line = "[Android] " + method + (args.Length > 0 ? " " + string.Join(" ", args) : "") + suffix;
            Lines.Add(line);
            Console.WriteLine(line);
        }

        private static void Pay(string method, object[] args, string channel, string cancelled)
        {
            Print(method, args);
            SendJson(new JsonObject { ["msg_type"] = "pay", ["channel"] = channel, ["resultStatus"] = cancelled });
        }

        private static void RequestPermissions(string method, string[] permissions)
        {
            bool refuse = RefusePermissionsOnce || NeverAsk && s_Refused.Overlaps(permissions);
            RefusePermissionsOnce = false;
            JsonArray list = new JsonArray();
            foreach (string p in permissions)
            {
                if (refuse)
                {
                    s_Refused.Add(p);
                }
                else
                {
                    s_Refused.Remove(p);
                }
                list.Add(new JsonObject { ["permission"] = p, ["isget"] = !refuse });
            }
            Print(method, permissions, refuse ? ": refused" : ": granted");
            SendJson(new JsonObject { ["msg_type"] = "request_permission", ["result_list"] = list.ToJsonString(s_Json) });
        }

        private static string DeviceId()
        {
            const string key = "AndroidDeviceId";
            if (!PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.SetString(key, Guid.NewGuid().ToString("N"));
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetString(key);
        }

        internal static object Answer(string method, object[] args)
        {
            switch (method)
            {
                case "IsDebuggerConnected":
                    return DebuggerConnected;
                case "IsDeviceRooted":
                    return Rooted;
                case "GetDeviceUUID":
                    return DeviceId();
                case "IsInstalledPackage":
                    return InstalledPackages.Contains((string)args[0]);
                case "GetNetworkType":
                    return s_NetworkType;
                case "GetDeviceModel":
                    return "StandIn-1";
                case "GetDeviceBrand":
                    return "StandIn";
                case "GetOSVersion":
                    return "Android 10";
                case "GetRomType":
                    return "";
                case "CheckPermission":
                    return !RefusePermissionsOnce && !s_Refused.Contains((string)args[0]);
                case "isPermissionNeverAsked":
                    return !NeverAsk || !s_Refused.Contains((string)args[0]);
                case "RequestPermission":
                    RequestPermissions(method, new[] { (string)args[0] });
                    return null;
                case "RequestPermissions":
                    RequestPermissions(method, (string[])args[0]);
                    return null;
                case "WeChatLogin":
                    Print(method, args, string.IsNullOrEmpty(Account) ? ": cancelled" : ": " + Account);
                    SendJson(string.IsNullOrEmpty(Account)
                        ? new JsonObject { ["msg_type"] = "login", ["login_mode"] = "weixin", ["result"] = "0" }
                        : new JsonObject { ["msg_type"] = "login", ["login_mode"] = "weixin", ["result"] = "1", ["code"] = "wx-" + Account, ["nickname"] = Account });
                    return null;
                case "Share":
                    Print(method, new[] { args[0] });
                    SendJson(new JsonObject { ["msg_type"] = "share", ["share_state"] = "1", ["platform"] = (string)args[0] });
                    return null;
                case "AskForInterface4Pay":
                    Pay(method, args, "interface4", "6001");
                    return null;
                case "AskForInterface2Pay":
                    Pay(method, args, "interface2", "1");
                    return null;
                case "ApplePay":
                    Pay(method, args, "applepay", "2");
                    return null;
                case "AskForHuaweiInter":
                    Pay(method, args, "inter3", "60000");
                    return null;
                case "AskForDBInter":
                    Pay(method, args, "dangbei", "0");
                    return null;
                case "AskForHuanTVInter":
                    Pay(method, args, "huantv", "0");
                    return null;
                case "AskForHisenseInter":
                    Pay(method, args, "hisense", "PAYMENT_CANCEL");
                    return null;
                case "RestoreAppleOrder":
                    Print(method, args);
                    SendJson(new JsonObject { ["msg_type"] = "iosRestoreOrder", ["resultStatus"] = "0" });
                    return null;
                case "FinishApplication":
                    Print(method, args);
                    EngineHost.Quit();
                    return null;
                case "UmengInit":
                case "UmengEvent":
                case "UmengStartLevel":
                case "UmengFinishLevel":
                case "UmengFailLevel":
                    Debug.Log(("[Android] " + method + " " + string.Join(" ", args)).TrimEnd());
                    return null;
                case "ShowWebView":
                case "MakeToast":
                case "HideSplash":
                case "CopyTextToClipboard":
                case "JumpToOtherPackage":
                case "goPermissionSetting":
                case "RemoveApplePayOrderId":
                    Print(method, args);
                    return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + method + "'");
        }
    }
}
