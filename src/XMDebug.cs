using UnityEngine;

/// <summary>
/// The game's log: each call writes one line through UnityEngine.Debug, its parts joined by spaces.
/// </summary>
public static class XMDebug
{
    /// <summary>Colours a line can be written in (a rich-text colour tag).</summary>
    public enum COLOR
    {
        GREEN,
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void Log(params object[] messages)
    {
        Debug.Log(Join(messages));
    }

    public static void Log(COLOR color, params object[] messages)
    {
        Debug.Log("<color=" + color.ToString().ToLower() + ">" + Join(messages) + "</color>");
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }

    public static void LogError(params object[] messages)
    {
        Debug.LogError(Join(messages));
    }

    private static string Join(object[] messages)
    {
        return string.Join(" ", messages);
    }
}
