// Replacement for NGUI's Localization: looks keys up in the text asset "Localization" (Resources.Load).
// Format (CSV, RFC 4180 quoting): first line "KEY,<language>,<language>,…" (e.g. KEY,English,Chinese-S),
// then one line per key: "key,text,text,…". A field with a comma, quote or line break is quoted ("…", "" for a quote);
// a literal \n in a text becomes a line break. Get returns the current language's text, else the first
// language's text, else the key itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static string[] s_languages;
    static Dictionary<string, string[]> s_rows;
    static string s_language;
    static int s_column = 1;

    public static string language
    {
        get { return s_language; }
        set
        {
            s_language = value;
            s_column = 1;
            if (s_languages == null) return;
            for (int i = 1; i < s_languages.Length; ++i)
                if (s_languages[i] == value) s_column = i;
        }
    }

    // Reads the asset again and selects the language.
    public static void LoadDictionary(string lang)
    {
        Load();
        language = lang;
    }

    public static string Get(string key)
    {
        if (s_rows == null) LoadDictionary(s_language);
        string[] row;
        if (key == null || !s_rows.TryGetValue(key, out row)) return key;
        if (s_column < row.Length && !string.IsNullOrEmpty(row[s_column])) return row[s_column];
        return row.Length > 1 ? row[1] : key;
    }

    static void Load()
    {
        s_rows = new Dictionary<string, string[]>();
        s_languages = new string[0];
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null) return;
        List<string[]> lines = ParseCsv(asset.text);
        if (lines.Count == 0) return;
        s_languages = lines[0];
        for (int i = 1; i < lines.Count; ++i)
        {
            string[] row = lines[i];
            if (row.Length == 0 || string.IsNullOrEmpty(row[0])) continue;
            for (int c = 1; c < row.Length; ++c) row[c] = row[c].Replace("\\n", "\n");
            s_rows[row[0]] = row;
        }
    }

    static List<string[]> ParseCsv(string text)
    {
        List<string[]> lines = new List<string[]>();
        List<string> fields = new List<string>();
        StringBuilder sb = new StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch != '"') sb.Append(ch);
                else if (i + 1 < text.Length && text[i + 1] == '"') { sb.Append('"'); ++i; }
                else quoted = false;
            }
            else if (ch == '"') { quoted = true; any = true; }
            else if (ch == ',') { fields.Add(sb.ToString()); sb.Length = 0; any = true; }
            else if (ch == '\n' || ch == '\r')
            {
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                if (any || sb.Length > 0) { fields.Add(sb.ToString()); lines.Add(fields.ToArray()); }
                fields.Clear(); sb.Length = 0; any = false;
            }
            else sb.Append(ch);
        }
        if (any || sb.Length > 0) { fields.Add(sb.ToString()); lines.Add(fields.ToArray()); }
        return lines;
    }
}
