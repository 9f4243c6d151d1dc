namespace UnityFramework
{
    /// <summary>
    /// Login type kept in LastLoginInfo.LoginType (0 = none; WeChat = 1 as ProxyPlayer.TestLogin stores it).
    /// </summary>
    public enum ELOGINTYPE
    {
        WeChat = 1,
        QQ = 2,
        Phone = 3,
        Huawei = 4,
    }
}
