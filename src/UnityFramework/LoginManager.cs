using System.Collections;

namespace UnityFramework
{
    /// <summary>
    /// Signing in. OpenLoginPage asks the device's WeChat sign-in for a code and logs in with it (user/Login);
    /// after a login it switches to the account's player, records the login, registers the device, moves the
    /// guest's lesson records into the account and loads the account's lesson and exercise records, then
    /// broadcasts the result as key 3005 (false when the sign-in is cancelled or the login fails).
    /// DealLoginException answers the server's login errors with a tip and a logout.
    /// </summary>
    public class LoginManager
    {
        private const string LoginMode = "weixin";

        private static LoginManager _instance;

        public static LoginManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LoginManager();
                }
                return _instance;
            }
        }

        private string _accountName;
        private string _pauth;
        private string _uid;
        private TeachArchive _teachArchive;

        public void OpenLoginPage()
        {
            BroadcastManager.RemoveListener<string>((ushort)EBROADCAST.DeviceEvent, OnSignIn);
            BroadcastManager.AddListener<string>((ushort)EBROADCAST.DeviceEvent, OnSignIn);
            DeviceEventHandle.Instance.CallFunction("WeChatLogin");
        }

        /// <summary>The sign-in's answer: {"msg_type":"login","result":"1","code":...,"nickname":...}.</summary>
        private void OnSignIn(string json)
        {
            Hashtable message = MiniJSON.jsonDecode(json) as Hashtable;
            if (message == null || HashtableUtility.GetSafeStringValue(message, "msg_type") != "login")
            {
                return;
            }
            BroadcastManager.RemoveListener<string>((ushort)EBROADCAST.DeviceEvent, OnSignIn);
            string code = HashtableUtility.GetSafeStringValue(message, "code");
            if (HashtableUtility.GetSafeStringValue(message, "result") != "1" || code == "")
            {
                Finish(false);
                return;
            }
            _accountName = HashtableUtility.GetSafeStringValue(message, "nickname");
            BroadcastManager.RemoveListener<Hashtable>((ushort)EBroadCastType.EBCT_NETMSG_LOGINSERVERSUCCESS, OnLoginServerDone);
            BroadcastManager.AddListener<Hashtable>((ushort)EBroadCastType.EBCT_NETMSG_LOGINSERVERSUCCESS, OnLoginServerDone);
            ProxyNetData.Instance.LoginServer(LoginMode, DeviceEventHandle.Instance.GetDeviceUUID(), code, "", "");
        }

        private void OnLoginServerDone(Hashtable data)
        {
            BroadcastManager.RemoveListener<Hashtable>((ushort)EBroadCastType.EBCT_NETMSG_LOGINSERVERSUCCESS, OnLoginServerDone);
            string pauth = data == null ? "" : HashtableUtility.GetSafeStringValue(data, "pauth");
            if (pauth == "")
            {
                CommonUtil.ShowToast("登录失败，请重试");
                Finish(false);
                return;
            }
            ProxyPlayer player = ProxyPlayer.Instance;
            string guestArchive = player.IsLogin ? "" : ProxyGame.Instance.TeachArchive.GetLocalTeachArchive(player.CurrentUserInfo.Id);
            player.SwitchPlayer(pauth, data);
            _pauth = pauth;
            _uid = player.CurrentUserInfo.Id;
            player.SaveLastLoginInfo(_uid, (int)ELOGINTYPE.WeChat, _accountName);
            ProxyNetData.Instance.SyncDeviceToService(DeviceEventHandle.Instance.GetDeviceUUID());
            if (string.IsNullOrEmpty(guestArchive) || guestArchive == "[]")
            {
                ProxyNetData.Instance.GetTeachArchive(_pauth, OnTeachArchive);
            }
            else
            {
                ProxyNetData.Instance.UploadMultyTeachArchive(_pauth, guestArchive, OnGuestArchiveUploaded);
            }
        }

        /// <summary>The guest's records are in the account now, so the guest's own copy is cleared.</summary>
        private void OnGuestArchiveUploaded(HttpHandle handle)
        {
            if (CmdRequestData.GetResultData(handle, true).ErrorCode == EERRORCODE.RequestSuccess)
            {
                ProxyPlayer.Instance.ClearGuestUserInfo();
            }
            ProxyNetData.Instance.GetTeachArchive(_pauth, OnTeachArchive);
        }

        private void OnTeachArchive(HttpHandle handle)
        {
            NetResultData result = CmdRequestData.GetResultData(handle, true);
            if (result.ErrorCode == EERRORCODE.RequestSuccess && result.ResultDataList != null)
            {
                _teachArchive = new TeachArchive(_uid, result.ResultDataList);
            }
            else
            {
                _teachArchive = new TeachArchive(_uid);
            }
            ProxyNetData.Instance.GetExerciseArchive(_pauth, OnExerciseArchive);
        }

        private void OnExerciseArchive(HttpHandle handle)
        {
            NetResultData result = CmdRequestData.GetResultData(handle, true);
            ExerciseArchive exercise = new ExerciseArchive(_uid);
            if (result.ErrorCode == EERRORCODE.RequestSuccess && result.ResultDataList != null)
            {
                foreach (object item in result.ResultDataList)
                {
                    Hashtable record = item as Hashtable;
                    if (record != null)
                    {
                        exercise.SaveArchive(new ExerciseArchiveData(record));
                    }
                }
            }
            ProxyGame.Instance.SetPlayerArchive(_teachArchive, exercise);
            Finish(true);
        }

        private void Finish(bool success)
        {
            BroadcastManager.Broadcast<bool>((ushort)EBroadcastEvents.LoginDone, success);
        }

        /// <summary>
        /// A login error from the server (not logged in, token wrong or too old, signed in on another device):
        /// logs out, tells the user and offers the login; returns whether the code was such an error.
        /// </summary>
        public bool DealLoginException(EERRORCODE code)
        {
            string content;
            switch (code)
            {
                case EERRORCODE.NoLogin:
                    content = "请先登录";
                    break;
                case EERRORCODE.PauthError:
                    content = "登录信息已失效\n请重新登录";
                    break;
                case EERRORCODE.PauthTooLong:
                    content = "登录已过期\n请重新登录";
                    break;
                case EERRORCODE.DeviceDiff:
                    content = "您的账号已在其他设备登录\n请重新登录";
                    break;
                default:
                    return false;
            }
            if (ProxyPlayer.Instance.IsLogin)
            {
                ProxyPlayer.Instance.OnLogout();
                BroadcastManager.Broadcast((ushort)EBROADCASTTYPE.UserInfoRefresh);
            }
            Callback close = () => UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            Callback login = () =>
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                OpenLoginPage();
            };
            UIIntent intent = new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("content", content);
            intent.PutExtra("btnOkName", "登录");
            intent.PutExtra("btnOkCallback", login);
            intent.PutExtra("btnCancelName", "取消");
            intent.PutExtra("btnCancelCallback", close);
            intent.PutExtra("btnCloseCallback", close);
            UIManager.Instance.OpenUI(intent);
            return true;
        }

        /// <summary>Developer login: a fixed test player (ProxyPlayer.TestLogin), reported as a login.</summary>
        public void TestLogin()
        {
            ProxyPlayer.Instance.TestLogin();
            Finish(true);
        }
    }
}
