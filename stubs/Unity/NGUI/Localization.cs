// Replacement for NGUI (the UI library): Localization, texts by key from a CSV of "KEY,Language1,Language2,...".
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static Dictionary<string, List<string>> mTexts = new Dictionary<string, List<string>>();
    static string[] mLanguages = new string[0];
    static string mLanguage;

    /// <summary>Setting a language of the loaded CSV selects it and sends OnLocalize to every active object;
    /// other names are ignored. Until one is set, the first column is used.</summary>
    public static string language
    {
        get { return mLanguage ?? (mLanguages.Length > 0 ? mLanguages[0] : null); }
        set
        {
            if (Array.IndexOf(mLanguages, value) < 0) return;
            mLanguage = value;
            foreach (var go in Engine.Objects)
                if (go.transform.parent == null && go.activeInHierarchy) go.BroadcastMessage("OnLocalize");
        }
    }

    /// <summary>Replaces the texts. One row a line; a field in "..." may hold commas and "" for a quote.</summary>
    public static bool LoadCSV(TextAsset asset)
    {
        if (asset == null) return false;
        var texts = new Dictionary<string, List<string>>();
        List<string> header = null;
        foreach (var line in asset.text.TrimStart('\uFEFF').Split('\n'))
        {
            var row = Row(line.TrimEnd('\r'));
            if (row.Count < 2 || row[0].Length == 0) continue;
            if (header == null) header = row;
            else texts[row[0]] = row;
        }
        if (header == null) return false;
        mTexts = texts;
        mLanguages = header.GetRange(1, header.Count - 1).ToArray();
        if (Array.IndexOf(mLanguages, mLanguage) < 0) mLanguage = null;
        return true;
    }

    static List<string> Row(string line)
    {
        var fields = new List<string>();
        var sb = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c != '"') sb.Append(c);
                else if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { fields.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(c);
        }
        fields.Add(sb.ToString());
        return fields;
    }

    /// <summary>The text in the current language, or the key itself when there is none.</summary>
    public static string Get(string key)
    {
        int i = Array.IndexOf(mLanguages, language) + 1;
        return key != null && i > 0 && mTexts.TryGetValue(key, out var row) && i < row.Count && row[i].Length > 0 ? row[i] : key;
    }
}
