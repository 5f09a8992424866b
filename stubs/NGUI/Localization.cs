// Replacement for NGUI's Localization: one dictionary per language, the text asset named after the language (e.g. Resources/English.txt).
// Format: one "key = value" per line (spaces around the first '=' are dropped); "\n" in a value is a line break;
// empty lines and lines starting with '#' are skipped. Get returns the current language's text, else the key itself.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    static Dictionary<string, string> s_dict = new Dictionary<string, string>();
    static string s_language;

    public static string language
    {
        get { return s_language; }
        set { if (value != s_language) LoadDictionary(value); }
    }

    public static void LoadDictionary(string lang)
    {
        s_language = lang;
        s_dict = new Dictionary<string, string>();
        TextAsset asset = string.IsNullOrEmpty(lang) ? null : Resources.Load<TextAsset>(lang);
        if (asset == null) return;
        foreach (string raw in asset.text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.TrimStart().StartsWith("#")) continue;
            s_dict[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
    }

    public static string Get(string key)
    {
        string text;
        return key != null && s_dict.TryGetValue(key, out text) ? text : key;
    }
}
