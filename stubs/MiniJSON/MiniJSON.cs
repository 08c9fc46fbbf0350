// Stand-in for MiniJSON (the Hashtable-based JSON coder): JsonDecode gives Hashtable/ArrayList/double/string/bool/null (null for malformed text), JsonEncode writes them back; parsing is handed to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

public static class MiniJSON
{
    /// <summary>Objects become Hashtable, arrays ArrayList, numbers double; malformed text gives null.</summary>
    public static object JsonDecode(string json)
    {
        try
        {
            return JsonText.Parse(json, true);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Writes tables (any IDictionary), lists, strings, numbers (culture-invariant), booleans and null.</summary>
    public static string JsonEncode(object json)
    {
        var sb = new StringBuilder();
        JsonText.Write(sb, json);
        return sb.ToString();
    }
}

/// <summary>The JSON reading and writing shared by MiniJSON and Facebook.MiniJSON.Json.</summary>
internal static class JsonText
{
    static readonly JsonReaderOptions s_options = new JsonReaderOptions
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
        MaxDepth = 512,
    };

    /// <summary>Parses the first value of the text and, as both coders do, leaves whatever follows it (such as a
    /// saved game's zero padding); throws on malformed text. Hashtable/ArrayList/double, or else Dictionary/List/long-or-double.</summary>
    internal static object Parse(string json, bool hashtables)
    {
        if (json == null) return null;
        var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json.TrimStart('\uFEFF')), s_options);
        using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            return ToObject(doc.RootElement, hashtables);
    }

    static object ToObject(JsonElement e, bool hashtables)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                IDictionary table = hashtables ? new Hashtable() : (IDictionary)new System.Collections.Generic.Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = ToObject(p.Value, hashtables);
                return table;
            case JsonValueKind.Array:
                IList list = hashtables ? new ArrayList() : (IList)new System.Collections.Generic.List<object>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item, hashtables));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number:
                long l;
                if (!hashtables && e.TryGetInt64(out l)) return l;
                return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    internal static void Write(StringBuilder sb, object value)
    {
        if (value == null) { sb.Append("null"); return; }
        if (value is string || value is char) { WriteString(sb, value.ToString()); return; }
        if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
        if (value is IDictionary)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, entry.Key.ToString());
                sb.Append(':');
                Write(sb, entry.Value);
            }
            sb.Append('}');
            return;
        }
        if (value is IEnumerable)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in (IEnumerable)value)
            {
                if (!first) sb.Append(',');
                first = false;
                Write(sb, item);
            }
            sb.Append(']');
            return;
        }
        if (value is float || value is double)
        {
            double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(d) || double.IsInfinity(d)) sb.Append("null");
            else sb.Append(value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
            return;
        }
        if (value is Enum) { WriteString(sb, value.ToString()); return; }
        if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
        {
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            return;
        }
        WriteString(sb, value.ToString());
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    // As both coders do, only printable ASCII is written as is, so the text has one byte per char.
                    if (c < ' ' || c > '~') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
