// Stand-in for the MiniJSON third-party plug-in: JSON text to and from Hashtable/ArrayList.
// Objects decode to Hashtable, arrays to ArrayList, every number to double.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
    /// <summary>Parses JSON text; null when the text is null or not valid JSON.</summary>
    public static object jsonDecode(string json)
    {
        if (json == null)
        {
            return null;
        }
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return ToObject(doc.RootElement);
            }
        }
        catch (Exception e) when (e is JsonException || e is FormatException)
        {
            return null;
        }
    }

    /// <summary>Writes a Hashtable/IDictionary, ArrayList/IList, string, number, bool or null as JSON.</summary>
    public static string jsonEncode(object json)
    {
        StringBuilder builder = new StringBuilder();
        WriteValue(json, builder);
        return builder.ToString();
    }

    private static object ToObject(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    table[property.Name] = ToObject(property.Value);
                }
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(ToObject(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }

    private static void WriteValue(object value, StringBuilder builder)
    {
        if (value == null)
        {
            builder.Append("null");
        }
        else if (value is string)
        {
            WriteString(value.ToString(), builder);
        }
        else if (value is bool)
        {
            builder.Append((bool)value ? "true" : "false");
        }
        else if (value is IDictionary)
        {
            builder.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                WriteString(entry.Key.ToString(), builder);
                builder.Append(':');
                WriteValue(entry.Value, builder);
            }
            builder.Append('}');
        }
        else if (value is IList)
        {
            builder.Append('[');
            bool first = true;
            foreach (object item in (IList)value)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                WriteValue(item, builder);
            }
            builder.Append(']');
        }
        else if (value is double || value is float || value is decimal)
        {
            builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
        }
        else if (value is IConvertible)
        {
            // The other integer types.
            builder.Append(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
        }
        else
        {
            WriteString(value.ToString(), builder);
        }
    }

    private static void WriteString(string text, StringBuilder builder)
    {
        builder.Append('"');
        foreach (char c in text)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\b': builder.Append("\\b"); break;
                case '\f': builder.Append("\\f"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        builder.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                    break;
            }
        }
        builder.Append('"');
    }
}
