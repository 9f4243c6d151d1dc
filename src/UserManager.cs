/*
 * Holds the signed-in user's account record (UserAccountInfo), its game progress (GameInfo) and a
 * short last-login record (LastLoginInfo). UserAccountInfo uses a JSON layout with "commondata"
 * and "gameinfo" sections. The string constructor decodes a stored string with
 * CmdRequestData.Decode and then MiniJSON, UpdateByServerData applies a server Hashtable, and
 * ToJson writes the same keys back. Setting UserIconId, CoinTotal or HeadDress broadcasts an
 * update command, and setting EXP recomputes UserLevel. LastLoginInfo stores four pipe-separated
 * fields under one PlayerPrefs key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The constructors and both parsers assign UserIconId and GameInfo through setters, so building or
/// refreshing an account broadcasts update commands.
/// </summary>
public class UserAccountInfo
{
    public string PAuth;
    public string Id;
    public string UserName
    {
        // A null or empty stored name reads back as the default nickname, so ToJson writes that
        // default, not an empty string.
        get { return string.IsNullOrEmpty(_userName) ? "小宝贝" : _userName; }
        set { _userName = value; }
    }
    /// <summary>
    /// The default differs by path: 1 from the default constructor, 0 when the parsed "sex" key is
    /// missing.
    /// </summary>
    public int UserSex;
    private string userIconId;
    public string UserIconId 
    { 
        get { return userIconId; }
        set 
        { 
            userIconId = value;
            // Fires on every assignment, even when the value is unchanged, including inside the
            // constructors.
            UnityFramework.BroadcastManager.Broadcast((ushort)GameCommand.UpdateUserIcon);
        } 
    }
    public string Birthday;

    public string LastLoginType;
    public string PhoneNumber;
    public string QQNumber;
    public string WechatName;
    public string BindMobile;

    public GameInfo GameInfo;

    /// <summary>
    /// Backing field for UserName; it is set here and again through the setter in the default
    /// constructor.
    /// </summary>
    private string _userName = "";

    public UserAccountInfo()
    {
        this.PAuth = "";
        this.Id = "";
        this.UserName = "";
        this.UserSex = 1;
        this.UserIconId = "1";
        this.Birthday = "";

        this.LastLoginType = "";
        this.PhoneNumber = "";
        this.QQNumber = "";
        this.WechatName = "";
        this.BindMobile = "";

        this.GameInfo = new GameInfo();
    }

    /// <summary>
    /// Restores an account from a stored encoded string: decode, parse JSON, then InitByJson. If
    /// the text does not parse to a Hashtable, the null goes on to InitByJson, whose ContainsKey
    /// call then throws.
    /// </summary>
    public UserAccountInfo(string data)
    {
        data = CmdRequestData.Decode(data);

        Debug.Log("本地用户数据初始化");
        //把传进来的字符串转换成Hashtable
        Hashtable hashtable = MiniJSON.jsonDecode(data) as Hashtable;
        InitByJson(hashtable);
    }

    /// <summary>
    /// This path skips the default constructor. Without "commondata", PAuth, Id, UserIconId and the
    /// other strings stay null and UserSex stays 0.
    /// </summary>
    private void InitByJson(Hashtable data)
    {
        if (data.ContainsKey("commondata"))
        {
            Hashtable commonInfo = data["commondata"] as Hashtable;

            this.PAuth = HashtableUtility.GetSafeStringValue(commonInfo, "pauth", "");
            this.Id = HashtableUtility.GetSafeStringValue(commonInfo, "uid", "");
            this.UserName = HashtableUtility.GetSafeStringValue(commonInfo, "nick", "");
            this.UserSex = HashtableUtility.GetSafeIntValue(commonInfo, "sex", 0);
            this.Birthday = HashtableUtility.GetSafeStringValue(commonInfo, "birthday", "");
            this.UserIconId = HashtableUtility.GetSafeStringValue(commonInfo, "usericon", "1");

            this.LastLoginType = HashtableUtility.GetSafeStringValue(commonInfo, "lastlogintype", "");
            this.PhoneNumber = HashtableUtility.GetSafeStringValue(commonInfo, "phonenumber", "");
            this.QQNumber = HashtableUtility.GetSafeStringValue(commonInfo, "qqnumber", "");
            this.WechatName = HashtableUtility.GetSafeStringValue(commonInfo, "wechatname", "");
            this.BindMobile = HashtableUtility.GetSafeStringValue(commonInfo, "bind_mobile", "");
        }

        // GameInfo is always rebuilt, so a missing "gameinfo" section gives the constructor
        // defaults: PlayDays 1, HeadDress "1", privacy on, ExperienceDueDate -1.
        GameInfo = new GameInfo();
        if (data.ContainsKey("gameinfo"))
        {
            Hashtable gameInfo = HashtableUtility.GetHashtableValue(data, "gameinfo", null);

            GameInfo.DueDate = HashtableUtility.GetSafeStringValue(gameInfo, "due_date", "");
            GameInfo.CoinTotal = HashtableUtility.GetSafeIntValue(gameInfo, "coin_total", 0);
            // Assigning EXP also sets UserLevel through XmlManager's level data, so that data must
            // be loaded before parsing.
            GameInfo.EXP = HashtableUtility.GetSafeIntValue(gameInfo, "exp", 0);
            GameInfo.PlayDays = HashtableUtility.GetSafeIntValue(gameInfo, "play_days", 1);
            GameInfo.LastDressCityId = HashtableUtility.GetSafeStringValue(gameInfo, "last_dress_cityid", "");
            GameInfo.UnlockedCity = HashtableUtility.GetListValueByArrayList<string>(gameInfo, "unlocked_city", new List<string>());
            GameInfo.HeadDress = HashtableUtility.GetSafeStringValue(gameInfo, "head_dress", "1");
            // Privacy is stored as an int; Convert.ToBoolean maps 0 to false and any other value
            // to true, and a missing key defaults to 1, which is true.
            GameInfo.PrivacyPush = Convert.ToBoolean(HashtableUtility.GetSafeIntValue(gameInfo, "privacy", 1));
            GameInfo.ExperienceDueDate = HashtableUtility.GetSafeIntValue(gameInfo, "experience_due_date", -1);
            GameInfo.IsInExperienceDate = HashtableUtility.GetSafeBoolValue(gameInfo, "is_in_experiencedate", false);
        }
    }

    /// <summary>
    /// Parses the same way as InitByJson except that PAuth is left unchanged, so the existing PAuth
    /// survives a server refresh.
    /// </summary>
    public void UpdateByServerData(Hashtable data)
    {
        if (data.ContainsKey("commondata"))
        {
            Hashtable commonInfo = data["commondata"] as Hashtable;

            this.Id = HashtableUtility.GetSafeStringValue(commonInfo, "uid", "");
            this.UserName = HashtableUtility.GetSafeStringValue(commonInfo, "nick", "");
            this.UserSex = HashtableUtility.GetSafeIntValue(commonInfo, "sex", 0);
            this.Birthday = HashtableUtility.GetSafeStringValue(commonInfo, "birthday", "");
            this.UserIconId = HashtableUtility.GetSafeStringValue(commonInfo, "usericon", "1");

            this.LastLoginType = HashtableUtility.GetSafeStringValue(commonInfo, "lastlogintype", "");
            this.PhoneNumber = HashtableUtility.GetSafeStringValue(commonInfo, "phonenumber", "");
            this.QQNumber = HashtableUtility.GetSafeStringValue(commonInfo, "qqnumber", "");
            this.WechatName = HashtableUtility.GetSafeStringValue(commonInfo, "wechatname", "");
            this.BindMobile = HashtableUtility.GetSafeStringValue(commonInfo, "bind_mobile", "");
        }

        // A new GameInfo instance replaces the old one, so references to the previous GameInfo
        // held elsewhere no longer see updates.
        GameInfo = new GameInfo();
        if (data.ContainsKey("gameinfo"))
        {
            Hashtable gameInfo = HashtableUtility.GetHashtableValue(data, "gameinfo", null);

            GameInfo.DueDate = HashtableUtility.GetSafeStringValue(gameInfo, "due_date", "");
            GameInfo.CoinTotal = HashtableUtility.GetSafeIntValue(gameInfo, "coin_total", 0);
            GameInfo.EXP = HashtableUtility.GetSafeIntValue(gameInfo, "exp", 0);
            GameInfo.PlayDays = HashtableUtility.GetSafeIntValue(gameInfo, "play_days", 1);
            GameInfo.LastDressCityId = HashtableUtility.GetSafeStringValue(gameInfo, "last_dress_cityid", "");
            GameInfo.UnlockedCity = HashtableUtility.GetListValueByArrayList<string>(gameInfo, "unlocked_city", new List<string>());
            GameInfo.HeadDress = HashtableUtility.GetSafeStringValue(gameInfo, "head_dress", "1");
            GameInfo.PrivacyPush = Convert.ToBoolean(HashtableUtility.GetSafeIntValue(gameInfo, "privacy", 1));
            GameInfo.ExperienceDueDate = HashtableUtility.GetSafeIntValue(gameInfo, "experience_due_date", -1);
            GameInfo.IsInExperienceDate = HashtableUtility.GetSafeBoolValue(gameInfo, "is_in_experiencedate", false);
        }
    }

    /// <summary>
    /// Writes the same key set that InitByJson reads. Sex, due_date and coin_total are written as
    /// strings, while exp and play_days stay numbers.
    /// </summary>
    public string ToJson()
    {
        Hashtable json = new Hashtable();
        Hashtable commondata = new Hashtable();
        Hashtable gameInfoData = new Hashtable();

        commondata.Add("pauth", PAuth);
        commondata.Add("uid", Id);
        commondata.Add("nick", UserName);
        commondata.Add("sex", UserSex.ToString());
        commondata.Add("usericon", UserIconId);
        commondata.Add("birthday", Birthday);

        commondata.Add("lastlogintype", LastLoginType);
        commondata.Add("phonenumber", PhoneNumber);
        commondata.Add("qqnumber", QQNumber);
        commondata.Add("wechatname", WechatName);
        commondata.Add("bind_mobile", BindMobile);

        gameInfoData.Add("due_date", this.GameInfo.DueDate.ToString());
        gameInfoData.Add("coin_total", this.GameInfo.CoinTotal.ToString());
        gameInfoData.Add("exp", this.GameInfo.EXP);
        gameInfoData.Add("play_days", GameInfo.PlayDays);
        gameInfoData.Add("last_dress_cityid", GameInfo.LastDressCityId);
        // The list is copied into an ArrayList so that later changes to UnlockedCity do not alter
        // this snapshot.
        gameInfoData.Add("unlocked_city", new ArrayList(GameInfo.UnlockedCity));
        gameInfoData.Add("head_dress", GameInfo.HeadDress);
        // Written as "1" or "0", the reverse of the int-to-bool read on load.
        gameInfoData.Add("privacy", GameInfo.PrivacyPush ? "1" : "0");
        gameInfoData.Add("experience_due_date", GameInfo.ExperienceDueDate);
        gameInfoData.Add("is_in_experiencedate", GameInfo.IsInExperienceDate);

        json.Add("commondata", commondata);
        json.Add("gameinfo", gameInfoData);

        return MiniJsonExtensions.toJson(json);
    }
}

/// <summary>
/// Remembers the last login as four '|'-separated fields stored under one PlayerPrefs key.
/// </summary>
public class LastLoginInfo
{
    public bool IsLogined;
    public string Id;
    public int LoginType;
    public string LoginAccountName;

    private const string _lastLoginInfoKey = "LastLoginInfo";

    public LastLoginInfo()
    {
        IsLogined = false;
        Id = "";
        LoginType = 0;
        LoginAccountName = "";
    }

    /// <summary>
    /// Parses a string in SaveInfo's format. Fewer than four fields throws
    /// IndexOutOfRangeException, and a non-numeric third field throws FormatException.
    /// </summary>
    public LastLoginInfo(string localSaveStr)
    {
        InitWithStr(localSaveStr);
    }

    private void InitWithStr(string localSaveStr)
    {
        // The format is IsLogined|Id|LoginType|LoginAccountName; for example, "1|42|2|name" gives
        // IsLogined true, Id "42" and LoginType 2. No field may contain '|', or the later fields
        // shift.
        string[] infoArrays = localSaveStr.Split('|');

        IsLogined = infoArrays[0].Equals("1");
        Id = infoArrays[1];
        LoginType = int.Parse(infoArrays[2]);
        LoginAccountName = infoArrays[3];
    }

    /// <summary>
    /// Overwrites this instance from PlayerPrefs when saved data exists, otherwise leaves the
    /// fields as they are. It returns this, e.g. new LastLoginInfo().LoadInfo().
    /// </summary>
    public LastLoginInfo LoadInfo()
    {
        if (PlayerPrefs.HasKey(_lastLoginInfoKey))
        {
            string localSaveStr = PlayerPrefs.GetString(_lastLoginInfoKey);
            InitWithStr(localSaveStr);
        }

        return this;
    }

    public void SaveInfo()
    {
        PlayerPrefs.SetString(_lastLoginInfoKey, (IsLogined ? "1" : "0") + "|" + Id + "|" + LoginType + "|" + LoginAccountName);
        // PlayerPrefs.Save writes to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }
}

/// <summary>
/// Game progress: the CoinTotal and HeadDress setters broadcast, and EXP derives UserLevel.
/// </summary>
public class GameInfo
{
    public bool PrivacyPush { get; set; }

    private string _dueDate;
    private int _coinTotal;
    private int _exp;
    private int _playDays;
    private string _lastDressCityId;
    private List<string> _unlockedCity;
    private string _headDress;
    private int _experienceDueDate;
    private bool _isInExperienceDate;

    /// <summary>
    /// These defaults match the ones used when a parsed key is missing. CoinTotal and EXP start at
    /// 0 without going through their setters, so no broadcast fires and UserLevel stays 0.
    /// </summary>
    public GameInfo()
    {
        _unlockedCity = new List<string>();
        _playDays = 1;
        _dueDate = "";
        _headDress = "1";
        PrivacyPush = true;
        _experienceDueDate = -1;
        _isInExperienceDate = false;
    }

    public string DueDate
    {
        get { return _dueDate; }
        set { _dueDate = value; }
    }

    public int CoinTotal
    {
        get { return _coinTotal; }
        set
        {
            _coinTotal = value;
            // The broadcast carries no value, so listeners read CoinTotal back. It fires on every
            // assignment, even an unchanged one.
            UnityFramework.BroadcastManager.Broadcast((ushort)GameCommand.UpdateCoinTotal);
        }
    }

    public int EXP
    {
        get { return _exp; }
        set
        {
            _exp = value;
            // This setter is the only place UserLevel is assigned, so the level always follows the
            // last EXP set.
            UserLevel = UnityFramework.XmlManager.Instance.UserLevelData.GetLevel(_exp);
        }
    }

    public int PlayDays
    {
        get { return _playDays; }
        set { _playDays = value; }
    }

    public string LastDressCityId
    {
        get { return _lastDressCityId; }
        set { _lastDressCityId = value; }
    }

    public List<string> UnlockedCity
    {
        get { return _unlockedCity; }
        set { _unlockedCity = value; }
    }

    public int UserLevel { get; private set; }

    public string HeadDress
    {
        get { return _headDress; }
        set 
        { 
            _headDress = value;
            // Fires on every assignment, including parsing and the purchase or update handlers.
            UnityFramework.BroadcastManager.Broadcast((ushort)GameCommand.UpdateHeadDress);
        }
    }
    
    public int ExperienceDueDate
    {
        get 
        {
            return _experienceDueDate; 
        }
        set 
        {
            _experienceDueDate = value;
        }
    }

    public bool IsInExperienceDate
    {
        get
        {
            return _isInExperienceDate; 
        }
        set
        {
            _isInExperienceDate = value;
        }
    }
}
