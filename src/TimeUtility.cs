using System;

/// <summary>
/// Time stamps as the server sends them and PlayerPrefs keeps them: whole seconds since 1970-01-01 UTC,
/// written as a string; read back as local time.
/// </summary>
public static class TimeUtility
{
    /// <summary>The local time of a stamp; text that is not a number reads as 0 (1970-01-01).</summary>
    public static DateTime GetDateTime(string timeStamp)
    {
        long seconds;
        long.TryParse(timeStamp, out seconds);
        return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
    }

    public static string GetTimeStamp(DateTime time)
    {
        return new DateTimeOffset(time).ToUnixTimeSeconds().ToString();
    }
}
