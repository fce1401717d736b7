// Stand-in for NGUI's tools and localization: NGUITools (destruction),
// NGUIMath (colour helpers) and Localization, whose table is Resources/Localization.txt: one
// "KEY,text" line a key, split at the first comma, "\n" in the text standing for a new line.
// A missing key reads as the key itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
    /// <summary>Destroys the object; a game object also leaves its parent at once.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        var go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    /// <summary>Destroys every child of t.</summary>
    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount > 0) Destroy(t.GetChild(0).gameObject);
    }
}

public static class NGUIMath
{
    /// <summary>A colour from 0xRRGGBBAA.</summary>
    public static Color HexToColor(uint val)
    {
        return new Color(((val >> 24) & 0xFF) / 255f, ((val >> 16) & 0xFF) / 255f, ((val >> 8) & 0xFF) / 255f, (val & 0xFF) / 255f);
    }
}

public static class Localization
{
    static Dictionary<string, string> s_table;
    static string s_language = "English";

    /// <summary>The language's name; setting it loads the table again.</summary>
    public static string language
    {
        get { return s_language; }
        set
        {
            if (string.IsNullOrEmpty(value) || value == s_language) return;
            s_language = value;
            s_table = null;
        }
    }

    static Dictionary<string, string> Table
    {
        get
        {
            if (s_table == null)
            {
                var asset = Resources.Load<TextAsset>("Localization");
                s_table = asset != null ? Parse(asset.bytes) : new Dictionary<string, string>();
            }
            return s_table;
        }
    }

    /// <summary>"KEY,text" lines (a header line "KEY,..." is skipped). Text in double quotes is
    /// unquoted; "\n" in it becomes a new line.</summary>
    static Dictionary<string, string> Parse(byte[] bytes)
    {
        var table = new Dictionary<string, string>();
        string all = Encoding.UTF8.GetString(bytes ?? new byte[0]).TrimStart('\uFEFF');
        using (var reader = new StringReader(all))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int comma = line.IndexOf(',');
                if (comma <= 0) continue;
                string key = line.Substring(0, comma).Trim();
                if (key.Length == 0 || key == "KEY") continue;
                string text = line.Substring(comma + 1);
                if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                    text = text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
                table[key] = text.Replace("\\n", "\n");
            }
        }
        return table;
    }

    /// <summary>The key's text, or the key itself when the table does not have it.</summary>
    public static string Get(string key)
    {
        if (key == null) return null;
        string text;
        return Table.TryGetValue(key, out text) ? text : key;
    }

    /// <summary>Replaces the table with "KEY,text" lines for the given language.</summary>
    public static void Set(string languageName, byte[] bytes)
    {
        s_language = languageName;
        s_table = Parse(bytes);
    }
}
