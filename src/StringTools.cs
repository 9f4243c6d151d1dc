/// <summary>
/// Text helpers for labels.
/// </summary>
public static class StringTools
{
    /// <summary>
    /// The text cut to a display width with "..." at the end when it is wider; a character outside ASCII
    /// (a Chinese one) counts 2, others 1. A null text gives "".
    /// </summary>
    public static string GetEllipsisedString(string text, int maxWidth)
    {
        if (text == null)
        {
            return "";
        }
        if (Width(text, text.Length) <= maxWidth)
        {
            return text;
        }
        int length = text.Length;
        while (length > 0 && Width(text, length) + 3 > maxWidth)
        {
            length--;
        }
        return text.Substring(0, length) + "...";
    }

    private static int Width(string text, int length)
    {
        int width = 0;
        for (int i = 0; i < length; i++)
        {
            width += text[i] > 127 ? 2 : 1;
        }
        return width;
    }
}
