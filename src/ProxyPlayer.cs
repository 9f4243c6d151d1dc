/*
 * Holds the current player's account, settings and purchase state in a lazily created singleton
 * proxy, and keeps most of it in PlayerPrefs. InitUserInfo loads the last-login record and picks
 * the matching cached account, or a fresh one. If that account has a PAuth token, it then
 * refreshes the account from the server. Server replies update the account, save it locally and
 * broadcast a refresh. Profile, icon and mobile-binding requests finish through broadcast
 * listeners. User-info fetches and purchase checks each keep one pending callback chain and a
 * five-second timeout coroutine; whichever side finishes first invokes the chain and clears it.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityFramework;

public class ProxyPlayer : ProxyBase {
    /// <summary>
    /// Cleared in End, so the next Instance access builds a new proxy.
    /// </summary>
    private static ProxyPlayer _instance;
    public static ProxyPlayer Instance {
        get
        {
            if (_instance == null)
            {
                // Created on first access, with no locking; the EPROXYTYPE value passed to the
                // base constructor identifies this proxy.
                _instance = new ProxyPlayer();
            }
            return _instance;
        }
    }
    public ProxyPlayer()
        : base(EPROXYTYPE.ProxyPlayer)
    { 
    }

    /// <summary>
    /// Restores device-wide settings that don't depend on which user is signed in; the account
    /// itself is loaded later by InitUserInfo.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        InitRestTime();
        InitMusicSwitch();
        InitOperationNetSwitch();
    }

    /// <summary>
    /// Dropping the static reference lets a later Instance call start from a new object with
    /// re-read settings.
    /// </summary>
    protected override void End()
    {
        base.End();
        _instance = null;
    }

    /// <summary>
    /// Routes the three network completion broadcasts to their handlers; ReleaseListener must
    /// remove exactly the same type, event and handler triples, or the handlers keep firing after
    /// release.
    /// </summary>
    protected override void AddListener()
    {
        base.AddListener();
        BroadcastManager.AddListener<NetResultData>((ushort)EBROADCASTTYPE.RequestUpdateUserInfoDone, OnUpdateUserInfoDone);
        BroadcastManager.AddListener<NetResultData>((ushort)EBROADCASTTYPE.RequestBindMobileDone, BindMobileDone);
        BroadcastManager.AddListener<NetResultData>((ushort)EBROADCASTTYPE.RequestUnBindMobileDone, UnBindMobileDone);
    }

    protected override void ReleaseListener()
    {
        base.ReleaseListener();
        BroadcastManager.RemoveListener<NetResultData>((ushort)EBROADCASTTYPE.RequestUpdateUserInfoDone, OnUpdateUserInfoDone);
        BroadcastManager.RemoveListener<NetResultData>((ushort)EBROADCASTTYPE.RequestBindMobileDone, BindMobileDone);
        BroadcastManager.RemoveListener<NetResultData>((ushort)EBROADCASTTYPE.RequestUnBindMobileDone, UnBindMobileDone);
    }

    /// <summary>
    /// Returns None whenever PrivacyPush is off; otherwise the order of checks matters. A lifetime
    /// buyer wins first. An ExperienceDueDate of -1 means no trial was recorded, so the result is
    /// New or NotBuy depending on the first-launch flag. With a trial recorded, a numeric DueDate
    /// later than the trial end means NotBuy. For example, trial 20 and DueDate "30" give NotBuy,
    /// while DueDate "-1" falls through to the in-trial or trial-over result.
    /// </summary>
    public EUSERTYPE CurrentUserType
    {
        get
        {
            if (CurrentUserInfo.GameInfo.PrivacyPush)
            {
                //已买终身用户
                if (IsForeverVIP)
                {
                    return EUSERTYPE.AlreadyBuy;
                }
                else
                {
                    //正式用户
                    int expDate = CurrentUserInfo.GameInfo.ExperienceDueDate;
                    if (expDate != -1)
                    {
                        string dueDate = CurrentUserInfo.GameInfo.DueDate;
                        // DueDate "0" never reaches this point because IsForeverVIP has already
                        // handled it; any other non-empty value except "-1" must parse as an int
                        // here.
                        if (!string.IsNullOrEmpty(dueDate) && !dueDate.Equals("-1") && int.Parse(dueDate) > expDate)
                        {
                            return EUSERTYPE.NotBuy;
                        }
                        else if (CurrentUserInfo.GameInfo.IsInExperienceDate)
                        {
                            return EUSERTYPE.InExerienceDateNotBuy;
                        }
                        else
                        {
                            return EUSERTYPE.ExerienceDateDueNotBuy;
                        }
                       
                    }
                    else
                    {
                        if (IsFirstTimeOpenApplication)
                        {
                            return EUSERTYPE.New;
                        }
                        else
                        {
                            return EUSERTYPE.NotBuy;
                        }
                    }
                }
            }
            else
            {
                return EUSERTYPE.None;
            }
        }
    }

    private const string SAVEKEY_FIRSTTIME_OPEN_APP = "FirstTimeOpenApplication";

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for a missing key, so this is false until
    /// InitFirstTimeOpenApplication has run.
    /// </summary>
    public bool IsFirstTimeOpenApplication
    {
        get
        {
            return PlayerPrefs.GetInt(SAVEKEY_FIRSTTIME_OPEN_APP) == 1;
        }
    }

    /// <summary>
    /// Implements a one-session flag. On the first launch the key is missing and is set to 1. On
    /// the next launch the 1 is turned into 0, and from then on it stays 0. Only the first session
    /// ever sees IsFirstTimeOpenApplication as true.
    /// </summary>
    private void InitFirstTimeOpenApplication()
    {
        if (!PlayerPrefs.HasKey(SAVEKEY_FIRSTTIME_OPEN_APP))
        {
            //是新用户
            PlayerPrefs.SetInt(SAVEKEY_FIRSTTIME_OPEN_APP, 1);
        }
        else
        {
            if (PlayerPrefs.GetInt(SAVEKEY_FIRSTTIME_OPEN_APP) == 1)
            {
                PlayerPrefs.SetInt(SAVEKEY_FIRSTTIME_OPEN_APP, 0);
            }
        }
    }
    
    private const string SAVEKEY_REST_TIME = "RestTime";
    private int _restTime;
    /// <summary>
    /// The setter saves the value at once and broadcasts it in minutes, so listeners see every
    /// change, including ones that repeat the current value.
    /// </summary>
    public int RestTime
    {
        get { return _restTime; }
        set
        {
            _restTime = value;
            PlayerPrefs.SetInt(SAVEKEY_REST_TIME, _restTime);
            PlayerPrefs.Save();
            BroadcastManager.Broadcast<int>((ushort)EBROADCASTTYPE.PlayRestTimeMinute, _restTime);
        }
    }

    private const string SAVEKEY_REST_PLAY_TIMES = "RestPlayTimes";
    private int _restPlayTimes;
    /// <summary>
    /// Same persist-and-broadcast pattern as RestTime, using its own key and event.
    /// </summary>
    public int RestPlayTimes
    {
        get { return _restPlayTimes; }
        set
        {
            _restPlayTimes = value;
            PlayerPrefs.SetInt(SAVEKEY_REST_PLAY_TIMES, _restPlayTimes);
            PlayerPrefs.Save();
            BroadcastManager.Broadcast<int>((ushort)EBROADCASTTYPE.PlayRestTimes, _restPlayTimes);
        }
    }

    /// <summary>
    /// A missing key leaves -1 in the field as a "never set" value rather than 0. Only the fields
    /// are assigned, so nothing is broadcast at startup.
    /// </summary>
    private void InitRestTime()
    {
        if (PlayerPrefs.HasKey(SAVEKEY_REST_TIME))
        {
            _restTime = PlayerPrefs.GetInt(SAVEKEY_REST_TIME);
        }
        else
        {
            _restTime = -1;
        }

        if (PlayerPrefs.HasKey(SAVEKEY_REST_PLAY_TIMES))
        {
            _restPlayTimes = PlayerPrefs.GetInt(SAVEKEY_REST_PLAY_TIMES);
        }
        else
        {
            _restPlayTimes = -1;
        }
    }

    private const string SAVE_KEY_MUSIC_SWITCH = "MusicSwitch";
    private bool _musicSwitch;
    /// <summary>
    /// The setter also pushes the music volume to AudioManager, using 1 when on and 0 when off, so
    /// writing this property has an audible effect as well as saving.
    /// </summary>
    public bool MusicSwitch
    {
        get
        {
            return _musicSwitch;
        }
        set
        {
            _musicSwitch = value;
            int save = _musicSwitch ? 1 : 0;
            PlayerPrefs.SetInt(SAVE_KEY_MUSIC_SWITCH, save);
            PlayerPrefs.Save();
            if (_musicSwitch)
            {
                AudioManager.Instance.SetMusicVolume(1);
            }
            else
            {
                AudioManager.Instance.SetMusicVolume(0);
            }
        }
    }

    private void InitMusicSwitch()
    {
        // Goes through the property, not the field, so the saved choice is applied to AudioManager
        // at startup; any stored value other than 1 counts as off.
        if (PlayerPrefs.HasKey(SAVE_KEY_MUSIC_SWITCH))
        {
            int m = PlayerPrefs.GetInt(SAVE_KEY_MUSIC_SWITCH);
            MusicSwitch = (m == 1);
        }
        else
        {
            // Default for a new install is music on; the setter already saves 1, so the next two
            // lines write the same value again.
            MusicSwitch = true;
            PlayerPrefs.SetInt(SAVE_KEY_MUSIC_SWITCH, 1);
            PlayerPrefs.Save();
        }
    }

    private const string SAVE_KEY_OPERATION_NET_SWITCH = "OperationNetSwitch";
    /// <summary>
    /// Unlike MusicSwitch, this setter only saves the value and triggers no other action.
    /// </summary>
    private bool _operationNetSwitch;
    public bool OperationNetSwitch
    {
        get
        {
            return _operationNetSwitch;
        }
        set
        {
            _operationNetSwitch = value;
            int save = _operationNetSwitch ? 1 : 0;
            PlayerPrefs.SetInt(SAVE_KEY_OPERATION_NET_SWITCH, save);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Assigns the field directly, so loading triggers no save except when writing the default of
    /// off for a new install.
    /// </summary>
    private void InitOperationNetSwitch()
    {
        if (PlayerPrefs.HasKey(SAVE_KEY_OPERATION_NET_SWITCH))
        {
            int m = PlayerPrefs.GetInt(SAVE_KEY_OPERATION_NET_SWITCH);
            _operationNetSwitch = (m == 1);
        }
        else
        {
            _operationNetSwitch = false;
            PlayerPrefs.SetInt(SAVE_KEY_OPERATION_NET_SWITCH, 0);
            PlayerPrefs.Save();
        }
    }

    private const string SAVEKEY_TODAY_LEARN_PLAY_TIMES = "TodayLearnPlayTimes";
    private const string SAVEKEY_TODAY_LEARN_PLAY_TIMES_DATE = "TodayLearnPlayTimes-Date";
    //今日学习下次数
    private int _todayLearnPlayTimes;
    public int TodayLearnPlayTimes
    {
        get
        {
            return _todayLearnPlayTimes;
        }
    }

    /// <summary>
    /// Increments the count held in memory and saves it under the same per-user key that
    /// InitTodayLearnPlayTimes uses. When CurrentUserInfo is null, it uses the key without an Id
    /// suffix. The date key is not touched, so the day rollover happens only in
    /// InitTodayLearnPlayTimes.
    /// </summary>
    public void AddTodayLearnPlayTimes()
    {
        _todayLearnPlayTimes++;
        string timesSaveKey = SAVEKEY_TODAY_LEARN_PLAY_TIMES;
        if (CurrentUserInfo != null)
        {
            timesSaveKey += CurrentUserInfo.Id;
        }
        Debug.Log("保存今日学习次数：timesSaveKey=" + timesSaveKey + ";times=" + _todayLearnPlayTimes);
        PlayerPrefs.SetInt(timesSaveKey, _todayLearnPlayTimes);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Keys are suffixed with the user Id, so each account keeps its own daily count. The stored
    /// date is compared as a ToShortDateString string. Any mismatch, including a change in culture
    /// format, resets the count to 0. Afterwards today's date and the resulting count are always
    /// written back, so the next call on the same day keeps the count.
    /// </summary>
    private void InitTodayLearnPlayTimes()
    {
        // Reads CurrentUserInfo.Id without a null check, so it must run only after the account
        // object exists, as InitLocalUserInfo and SwitchPlayer ensure.
        string dateSaveKey = SAVEKEY_TODAY_LEARN_PLAY_TIMES_DATE + CurrentUserInfo.Id;
        string timesSaveKey = SAVEKEY_TODAY_LEARN_PLAY_TIMES + CurrentUserInfo.Id;
        string today = System.DateTime.Now.ToShortDateString();
        if (PlayerPrefs.HasKey(dateSaveKey))
        {
            if (PlayerPrefs.GetString(dateSaveKey).Equals(today))
            {
                if (PlayerPrefs.HasKey(timesSaveKey))
                {
                    _todayLearnPlayTimes = PlayerPrefs.GetInt(timesSaveKey);
                }
                else
                {
                    _todayLearnPlayTimes = 0;
                }
            }
            else
            {
                _todayLearnPlayTimes = 0;
            }
        }
        else
        {
            _todayLearnPlayTimes = 0;
        }
        Debug.Log("初始化今日学习次数：timesSaveKey=" + timesSaveKey + ";times=" + _todayLearnPlayTimes +
            ";dateSaveKey=" + dateSaveKey + ";today=" + today);
        PlayerPrefs.SetString(dateSaveKey, today);
        PlayerPrefs.SetInt(timesSaveKey, _todayLearnPlayTimes);
        PlayerPrefs.Save();
    }

    private const string _experienceActiveteKey = "ExperienceActiveteKey";
    /// <summary>
    /// The key is per user and defaults to 1 when missing, so the prompt shows for every
    /// non-lifetime user until SetOpenedExperienceActivete writes 0.
    /// </summary>
    public bool IsNeedShowExperienceActivete()
    {
        string key = _experienceActiveteKey + CurrentUserInfo.Id;
        return !IsForeverVIP && PlayerPrefs.GetInt(key, 1) == 1;
    }
    public void SetOpenedExperienceActivete()
    {
        // Writes without calling PlayerPrefs.Save, so the value reaches disk only when something
        // else saves or Unity flushes on exit.
        PlayerPrefs.SetInt(_experienceActiveteKey + CurrentUserInfo.Id, 0);
    }

    /// <summary>
    /// DueDate "0" means lifetime access. Any other non-empty value is converted by
    /// TimeUtility.GetDateTime and allows access while the current local time is on or before it.
    /// An empty or null DueDate denies access.
    /// </summary>
    public bool HasLessonAuthory
    {
        get
        {
            bool allow = false;
            string dueDate = CurrentUserInfo.GameInfo.DueDate;
            if (!string.IsNullOrEmpty(dueDate))
            {
                if (dueDate.Equals("0"))
                {
                    allow = true;
                }
                else
                {
                    System.DateTime curExpDate = TimeUtility.GetDateTime(dueDate);
                    allow = System.DateTime.Compare(System.DateTime.Now, curExpDate) <= 0;
                }
            }
            return allow;
        }
    }

    /// <summary>
    /// Lifetime status is encoded only as DueDate equal to "0"; CurrentUserType and
    /// IsNeedShowExperienceActivete both rely on this.
    /// </summary>
    public bool IsForeverVIP
    {
        get { 
            string dueDate = CurrentUserInfo.GameInfo.DueDate;
            return !string.IsNullOrEmpty(dueDate) && dueDate.Equals("0"); 
        }
    }
    

    private LastLoginInfo _lastLoginInfo;
    public LastLoginInfo LastLoginInfo
    {
        get { return _lastLoginInfo; }
    }

    private UserAccountInfo _userInfo;
    public UserAccountInfo CurrentUserInfo
    {
        get { return _userInfo; }
    }

    /// <summary>
    /// Logged in simply means the cached account has a non-empty PAuth token; this throws if called
    /// before an account has been loaded or created.
    /// </summary>
    public bool IsLogin
    {
        get
        {
            return !string.IsNullOrEmpty(_userInfo.PAuth);
        }
    }

    /// <summary>
    /// Set only by GetUserInfoFromServerDone. It is cleared on a successful refresh and set,
    /// together with LoginExceptionCode, when the server returns data with a non-success code.
    /// </summary>
    private bool _hasLoginException;
    public bool HasLoginException
    {
        get
        {
            return _hasLoginException;
        }
    }

    private EERRORCODE _loginExceptionCode;
    public EERRORCODE LoginExceptionCode
    {
        get
        {
            return _loginExceptionCode;
        }
    }

    /// <summary>
    /// The order is required. The first-launch flag is updated first. The last-login record is then
    /// read, because GetUserInfoFromLocal uses it to choose the storage key. Only once an account
    /// exists can IsLogin decide whether to refresh it and fetch coupons from the server.
    /// </summary>
    public void InitUserInfo()
    {
        InitFirstTimeOpenApplication();

        InitLastLoginInfo();
        InitLocalUserInfo();
        if (IsLogin)
        {
            GetUserInfoFromServer();
            ProxyCoupon.Instance.GetCouponFromServer(null);
        }
    }

    private void InitLastLoginInfo()
    {
        _lastLoginInfo = new LastLoginInfo();
        _lastLoginInfo.LoadInfo();
    }

    /// <summary>
    /// Falls back to a blank UserAccountInfo when nothing is cached, so CurrentUserInfo is non-null
    /// after this. The game archive and daily counts are then keyed by that account's Id.
    /// </summary>
    private void InitLocalUserInfo()
    {
        if (!GetUserInfoFromLocal())
        {
            CreatNewUser();
        }
        ProxyGame.Instance.SetPlayerArchive(CurrentUserInfo.Id);
        InitTodayLearnPlayTimes();
    }

    private const string _userInfoKey = "UserInfo";
    /// <summary>
    /// A signed-in last login selects the per-user key "UserInfo"+Id. Otherwise the bare "UserInfo"
    /// key holds the guest record, which is also the key ClearGuestUserInfo deletes.
    /// </summary>
    private bool GetUserInfoFromLocal()
    {
        string key = _userInfoKey;
        if (_lastLoginInfo != null && _lastLoginInfo.IsLogined)
        {
            key = _userInfoKey + _lastLoginInfo.Id;
        }
        if (PlayerPrefs.HasKey(key))
        {
            string local = PlayerPrefs.GetString(key);
            _userInfo = new UserAccountInfo(local);
            return true;
        }
        else
        {
            return false;
        }
    }

    private void CreatNewUser()
    {
        _userInfo = new UserAccountInfo();
    }

    private void RefreshUserInfo()
    {
        BroadcastManager.Broadcast((ushort)EBROADCASTTYPE.UserInfoRefresh);
    }

    /// <summary>
    /// Stores the account as JSON under "UserInfo" plus the current Id, the same key
    /// GetUserInfoFromLocal reads back for a signed-in last login.
    /// </summary>
    public void SaveLocalUserInfo()
    {
        PlayerPrefs.SetString(_userInfoKey + _userInfo.Id, _userInfo.ToJson());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Removes only the guest record under the bare key and clears the local teaching archive for
    /// an empty id; per-user records are left alone.
    /// </summary>
    public void ClearGuestUserInfo()
    {
        if(PlayerPrefs.HasKey(_userInfoKey))
        {
            PlayerPrefs.DeleteKey(_userInfoKey);
            PlayerPrefs.Save();
        }
        ProxyGame.Instance.TeachArchive.ClearLocalTeachArchive("");
    }

    /// <summary>
    /// Replaces the account in memory with a new one built from the login token and server data,
    /// then saves it under its Id. The daily counts and coupons are reloaded for that user. The
    /// last-login record is not changed here; SaveLastLoginInfo does that.
    /// </summary>
    public void SwitchPlayer(string pauth, Hashtable userInfo)
    {
        CreatNewUser();
        CurrentUserInfo.PAuth = pauth;
        CurrentUserInfo.UpdateByServerData(userInfo);
        SaveLocalUserInfo();

        InitTodayLearnPlayTimes();
        ProxyCoupon.Instance.GetCouponFromServer(null);
    }

    public void SaveLastLoginInfo(string id, int loginType, string accountName)
    {
        _lastLoginInfo.IsLogined = true;
        _lastLoginInfo.Id = id;
        _lastLoginInfo.LoginType = loginType;
        _lastLoginInfo.LoginAccountName = accountName;
        _lastLoginInfo.SaveInfo();
    }

    /// <summary>
    /// Marks the last login as signed out before reloading, so InitLocalUserInfo falls back to the
    /// guest record under the bare key, or to a blank account.
    /// </summary>
    public void OnLogout()
    {
        Debug.Log("退出登录");
        _lastLoginInfo.IsLogined = false;
        _lastLoginInfo.SaveInfo();
        InitLocalUserInfo();
        ProxyCoupon.Instance.ClearAllCoupon();
    }

    
    /// <summary>
    /// Collapses concurrent calls. While a callback chain is pending, later callers are added to
    /// it, and no new request or timeout is started. Pending is detected only by a non-null chain,
    /// so a call without a callback while none is pending always sends its own request. Logged-in
    /// users are fetched by PAuth, guests through the guest endpoint.
    /// </summary>
    public void GetUserInfoFromServer(Callback<EERRORCODE> onDone = null)
    {
        if (_onUserInfoGetDone != null)
        {
            _onUserInfoGetDone += onDone;
        }
        else
        {
            _onUserInfoGetDone = onDone;
            _getUserinfoTimeout = CoroutineManager.Instance.StartCoroutine(GetUserinfoTimeOut());
            if (IsLogin)
            {
                ProxyNetData.Instance.GetUserInfo(_userInfo.PAuth, GetUserInfoFromServerDone);
            }
            else
            {
                ProxyNetData.Instance.GetGuestInfo(GetUserInfoFromServerDone);
            }
        }
    }

    private Callback<EERRORCODE> _onUserInfoGetDone;
    private Coroutine _getUserinfoTimeout;

    /// <summary>
    /// After five seconds, reports NetError to every waiting caller and clears the chain. A
    /// response that arrives later still updates the account, but it finds no callbacks to invoke.
    /// </summary>
    private IEnumerator GetUserinfoTimeOut()
    {
        yield return new WaitForSeconds(5);
        Debug.Log("获取用户信息超时");
        if (_onUserInfoGetDone != null)
        {
            _onUserInfoGetDone(EERRORCODE.NetError);
            _onUserInfoGetDone = null;
        }
        _getUserinfoTimeout = null;
    }

    /// <summary>
    /// Stops the timeout before anything else, so a reply arriving just before the five seconds end
    /// does not also fire NetError. The account is updated only when data is present and the code
    /// is success. Data with an error code marks a login exception. Callers are told the result
    /// code in every case, including when no data came back.
    /// </summary>
    private void GetUserInfoFromServerDone(HttpHandle handle)
    {
        if (handle != null)
        {
            XMDebug.Log(XMDebug.COLOR.GREEN, "获取用户信息回调：" + handle.Result);
        }
        if (_getUserinfoTimeout != null)
        {
            CoroutineManager.Instance.StopCoroutine(_getUserinfoTimeout);
            _getUserinfoTimeout = null;
        }
        NetResultData result = CmdRequestData.GetResultData(handle);
        Hashtable userInfo = result.ResultData;
        if (userInfo != null)
        {
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                _hasLoginException = false;
                _userInfo.UpdateByServerData(userInfo);
                SaveLocalUserInfo();
                InitTodayLearnPlayTimes();
                RefreshUserInfo();
            }
            else
            {
                _hasLoginException = true;
                _loginExceptionCode = result.ErrorCode;
            }
        }
        if (_onUserInfoGetDone != null)
        {
            _onUserInfoGetDone(result.ErrorCode);
            _onUserInfoGetDone = null;
        }
    }

    #region 用户昵称头像设置

    public void UpdateUserInfo(string nick, string birth, string sex)
    {
        ProxyNetData.Instance.SetUserInfo(_userInfo.PAuth, nick, birth, sex, "");
    }

    public void UpdateUserIcon(string iconId)
    {
        ProxyNetData.Instance.SetUserInfo(_userInfo.PAuth, null, null, null, iconId);
    }

    /// <summary>
    /// Copies back only the fields the reply contains; when a field is present but its value is
    /// absent, sex falls back to 0 and icon to "1". The UpdateUserInfoDone event is re-broadcast
    /// even on failure, so UI listeners always learn the outcome.
    /// </summary>
    private void OnUpdateUserInfoDone(NetResultData result)
    {
        //昵称，性别，头像设置回调
        Hashtable userdata = result.ResultData;
        if (result.ErrorCode == EERRORCODE.RequestSuccess && userdata != null)
        {
            if (userdata.ContainsKey("nick"))
            {
                CurrentUserInfo.UserName = HashtableUtility.GetSafeStringValue(userdata, "nick");
            }
            if (userdata.ContainsKey("sex"))
            {
                CurrentUserInfo.UserSex = HashtableUtility.GetSafeIntValue(userdata, "sex", 0);
            }
            if (userdata.ContainsKey("usericon"))
            {
                CurrentUserInfo.UserIconId = HashtableUtility.GetSafeStringValue(userdata, "usericon", "1");
            }
            if (userdata.ContainsKey("birth"))
            {
                CurrentUserInfo.Birthday = HashtableUtility.GetSafeStringValue(userdata, "birth");
            }
            SaveLocalUserInfo();
        }
        BroadcastManager.Broadcast<NetResultData>((ushort)EBROADCASTTYPE.UpdateUserInfoDone, result);
    }

    public void BindMobile(string phoneNum, string code)
    {
        ProxyNetData.Instance.RequestBindMobile(CurrentUserInfo.PAuth, phoneNum, code);
    }

    /// <summary>
    /// Takes the bound number from the server reply rather than the number that was submitted; the
    /// result is always re-broadcast for the UI.
    /// </summary>
    private void BindMobileDone(NetResultData resultData)
    {
        if (resultData.ErrorCode == EERRORCODE.RequestSuccess && resultData.ResultData != null)
        {
            CurrentUserInfo.BindMobile = HashtableUtility.GetSafeStringValue(resultData.ResultData, "mobile");
            SaveLocalUserInfo();
        }
        BroadcastManager.Broadcast<NetResultData>((ushort)EBROADCASTTYPE.BindMobileDone, resultData);
    }


    public void UnBindMobile(string phoneNum, string code)
    {
        ProxyNetData.Instance.RequestUnBindMobile(CurrentUserInfo.PAuth, phoneNum, code);
    }

    /// <summary>
    /// On success the local binding is cleared to an empty string without checking reply data;
    /// failures leave it unchanged but are still broadcast.
    /// </summary>
    private void UnBindMobileDone(NetResultData resultData)
    {
        if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
        {
            CurrentUserInfo.BindMobile = "";
            SaveLocalUserInfo();
        }
        BroadcastManager.Broadcast<NetResultData>((ushort)EBROADCASTTYPE.UnBindMobileDone, resultData);
    }

    #endregion

    /// <summary>
    /// For a logged-in user the local value changes only after the server confirms it, in
    /// GetPrivacyPushValue. A guest's value is set locally at once, saved and broadcast, since
    /// there is no account to upload to.
    /// </summary>
    public void UploadPrivacyPushValue(bool value)
    {
        if (IsLogin)
        {
            ProxyNetData.Instance.SetUserPrivacyPushValue(_userInfo.PAuth, value ? 1 : 0, GetPrivacyPushValue);
        }
        else
        {
            CurrentUserInfo.GameInfo.PrivacyPush = value;
            SaveLocalUserInfo();
            RefreshUserInfo();
        }
    }

    /// <summary>
    /// Acts only on a finished handle. A status of 1 applies the value read back from
    /// CustomParameter, where 1 means on. A refresh is broadcast even when the status is not 1, so
    /// the UI re-reads the unchanged value.
    /// </summary>
    private void GetPrivacyPushValue(HttpHandle httpHandle)
    {
        if (httpHandle != null)
        {
            Debug.Log("上传个性化推荐开关回调：" + httpHandle.Result);
        }
        if (httpHandle != null && httpHandle.State == EHTTPHANDLESTATE.FINISH)
        {
            Hashtable t = MiniJSON.jsonDecode(httpHandle.Result) as Hashtable;
            if (t != null && Convert.ToInt32(t["status"]) == 1)
            {
                bool newValue = Convert.ToInt32(httpHandle.CustomParameter).Equals(1);
                _userInfo.GameInfo.PrivacyPush = newValue;
                SaveLocalUserInfo();
            }
            RefreshUserInfo();
        }
    }

    private Callback<EERRORCODE, ELESSONBUYSTATE, bool> _onCheckPayedDone;
    private Coroutine _checkPayedTimeout;

    /// <summary>
    /// Uses the same coalescing as GetUserInfoFromServer: a second call while one is pending logs
    /// an error but still joins the chain instead of sending a new request. Guests are checked by
    /// device UUID instead of PAuth.
    /// </summary>
    public void CheckSectionPayed(Callback<EERRORCODE, ELESSONBUYSTATE, bool> onDone)
    {
        if(_onCheckPayedDone != null)
        {
            Debug.LogError("重复调用 CheckSectionPayed");
            _onCheckPayedDone += onDone;
        }
        else
        {
            _onCheckPayedDone = onDone;
            _checkPayedTimeout = CoroutineManager.Instance.StartCoroutine(CheckPayedTimeOut());
            if (IsLogin)
            {
                ProxyNetData.Instance.CheckSectionPayed("", CurrentUserInfo.PAuth,OnCheckPayedCallback);
            }
            else
            {
                ProxyNetData.Instance.CheckSectionPayedForGuest("", DeviceEventHandle.Instance.GetDeviceUUID(), OnCheckPayedCallback);
            }
        }
    }

    /// <summary>
    /// An active trial grants access whatever the purchase value is. Otherwise purchase 1 gives
    /// Yes, -1 gives Expire, 0 gives No, and any other value leaves None. For example, a trial flag
    /// of false with purchase -1 yields Expire. is_pop equal to 1 asks the caller to show a
    /// message. A non-success code yields None and false.
    /// </summary>
    private void OnCheckPayedCallback(HttpHandle handle)
    {
        if (_checkPayedTimeout != null)
        {
            CoroutineManager.Instance.StopCoroutine(_checkPayedTimeout);
            _checkPayedTimeout = null;
        }
        if (handle != null)
        {
            Debug.Log("检查购买权限回调：" + handle.Result);
        }
        NetResultData result = CmdRequestData.GetResultData(handle);
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // Reads experience, purchase and is_pop directly from ResultData, so a successful
            // reply must include all three.
            bool isInExperienceDate = HashtableUtility.GetSafeBoolValue(result.ResultData["experience"] as Hashtable, "is_in_experiencedate");
            int authorityState = Convert.ToInt32(result.ResultData["purchase"]);
            ELESSONBUYSTATE buyState = ELESSONBUYSTATE.None;
            if (isInExperienceDate)
            {
                buyState = ELESSONBUYSTATE.Yes;
            }
            else
            {
                if (authorityState == 1)
                {
                    buyState = ELESSONBUYSTATE.Yes;
                }
                else if (authorityState == -1)
                {
                    buyState = ELESSONBUYSTATE.Expire;
                }
                else if (authorityState == 0)
                {
                    buyState = ELESSONBUYSTATE.No;
                }
            }
            bool isPopMsg = Convert.ToInt32(result.ResultData["is_pop"]) == 1;
            if (_onCheckPayedDone != null)
            {
                _onCheckPayedDone(result.ErrorCode, buyState, isPopMsg);
                _onCheckPayedDone = null;
            }
        }
        else
        {
            if (_onCheckPayedDone != null)
            {
                _onCheckPayedDone(result.ErrorCode, ELESSONBUYSTATE.None, false);
                _onCheckPayedDone = null;
            }
        }
    }

    /// <summary>
    /// Timeout reports RequestFail, unlike the user-info timeout, which reports NetError; callers
    /// that tell the two apart should keep this in mind.
    /// </summary>
    private IEnumerator CheckPayedTimeOut()
    {
        yield return new WaitForSeconds(5);
        Debug.Log("检查购买权限超时");
        if (_onCheckPayedDone != null)
        {
            _onCheckPayedDone(EERRORCODE.RequestFail, ELESSONBUYSTATE.None, false);
            _onCheckPayedDone = null;
        }
        _checkPayedTimeout = null;
    }

    /// <summary>
    /// Builds a fixed logged-in account locally without a server call and binds the game archive to
    /// its Id. The daily counts and coupons are not initialised.
    /// </summary>
    public void TestLogin()
    {
        _userInfo = new UserAccountInfo();
        _userInfo.PAuth = "test";
        _userInfo.Id = "1234567";
        _userInfo.BindMobile = "100****0000";
        _userInfo.LastLoginType = "weixin";
        _lastLoginInfo = new LastLoginInfo();
        _lastLoginInfo.LoginType = 1;
        ProxyGame.Instance.SetPlayerArchive(_userInfo.Id);
    }
}
