// Stand-in for NGUI (Localization): texts by key for the chosen language, read from the shipped table in Resources.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Texts come from the TextAsset named after the language (<c>Resources/English.txt</c>, as shipped): <c>key = value</c>
/// lines, blank lines and // comments skipped, <c>\n</c> in a text is a line break. A table in NGUI's CSV form, the
/// TextAsset <c>Localization</c> with a header <c>KEY,English,French,...</c> and one row per key, is read first when
/// shipped (an empty cell takes the first language's text). A language with neither reads English's texts.
/// A key that is not in the table reads as the key itself.
/// </summary>
public class Localization
{
    static Localization s_instance;
    static string s_language;
    static Dictionary<string, string> s_table = new Dictionary<string, string>();

    /// <summary>The loaded localisation; the instance form of the same table (<see cref="AddKey"/>).</summary>
    public static Localization instance
    {
        get { if (s_instance == null) s_instance = new Localization(); return s_instance; }
    }

    /// <summary>The current language name ("English", ...); setting it loads that language's texts. English until set.</summary>
    public static string language
    {
        get { if (s_language == null) language = "English"; return s_language; }
        set { s_language = string.IsNullOrEmpty(value) ? "English" : value; s_table = Load(s_language); }
    }

    /// <summary>The text of the key in the current language, or the key itself when it has none.</summary>
    public static string Get(string key)
    {
        if (key == null) return null;
        string text;
        return Table().TryGetValue(key, out text) ? text : key;
    }

    public static bool Exists(string key) { return key != null && Table().ContainsKey(key); }

    /// <summary>Adds (or replaces) a key's text in the loaded language until the language is loaded again.</summary>
    public bool AddKey(string key, string text)
    {
        if (string.IsNullOrEmpty(key)) return false;
        Table()[key] = text ?? "";
        return true;
    }

    static Dictionary<string, string> Table()
    {
        if (s_language == null) language = "English";
        return s_table;
    }

    static Dictionary<string, string> Load(string lang)
    {
        var csv = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
        List<List<string>> rows = csv != null ? ReadCSV(csv.text) : new List<List<string>>();
        int column = rows.Count > 0 ? rows[0].IndexOf(lang) : -1;
        if (column < 1)
        {
            var own = Resources.Load(lang, typeof(TextAsset)) as TextAsset;
            if (own != null) return ReadPairs(own.text);
            if (rows.Count == 0 && lang != "English") return Load("English");
            column = 1;
        }
        var table = new Dictionary<string, string>();
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (row.Count < 2 || string.IsNullOrEmpty(row[0])) continue;
            string text = column < row.Count ? row[column] : "";
            if (text.Length == 0) text = row[1];
            table[row[0]] = Unescape(text);
        }
        return table;
    }

    static string Unescape(string text) { return text.Replace("\\n", "\n"); }

    /// <summary><c>key = value</c> lines; blank lines and lines starting with // are skipped.</summary>
    static Dictionary<string, string> ReadPairs(string text)
    {
        var table = new Dictionary<string, string>();
        foreach (string raw in text.TrimStart('\uFEFF').Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq < 1) continue;
            table[line.Substring(0, eq).Trim()] = Unescape(line.Substring(eq + 1).Trim());
        }
        return table;
    }

    /// <summary>Rows of comma-separated fields; a quoted field may hold commas, line breaks and "" for a quote. Blank lines are skipped.</summary>
    static List<List<string>> ReadCSV(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, any = false;
        text = text.TrimStart('\uFEFF');
        for (int ii = 0; ii <= text.Length; ++ii)
        {
            char c = ii < text.Length ? text[ii] : '\n';
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (ii + 1 < text.Length && text[ii + 1] == '"') { field.Append('"'); ++ii; }
                else quoted = false;
            }
            else if (c == '"') { quoted = true; any = true; }
            else if (c == ',') { row.Add(field.ToString()); field.Length = 0; any = true; }
            else if (c == '\n')
            {
                if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                row = new List<string>();
                field.Length = 0;
                any = false;
            }
            else if (c != '\r') { field.Append(c); }
        }
        return rows;
    }
}
