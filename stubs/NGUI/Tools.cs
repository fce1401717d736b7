// Stand-in for NGUI's tools and localization: NGUITools (children, activation, destruction),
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
    /// <summary>A new empty child of parent, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject("GameObject");
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>A copy of prefab under parent, named as the prefab, at the parent's origin, on its layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = parent != null ? (GameObject)Object.Instantiate(prefab, parent.transform) : (GameObject)Object.Instantiate(prefab);
        go.name = prefab.name;
        if (parent != null)
        {
            var t = go.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>A new child of parent carrying a T.</summary>
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        var go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }

    /// <summary>A new child with a widget T drawn above the parent's other widgets.</summary>
    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = CalculateNextDepth(go);
        var w = AddChild<T>(go);
        w.depth = depth;
        return w;
    }

    /// <summary>One more than the highest widget depth at or under go.</summary>
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (var w in go.GetComponentsInChildren<UIWidget>(true)) depth = Math.Max(depth, w.depth);
        return depth + 1;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static void SetActive(GameObject go, bool state, bool compatibilityMode) { SetActive(go, state); }

    public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }
    public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

    /// <summary>Destroys the object; a game object also leaves its parent at once.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        var go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static void DestroyImmediate(Object obj)
    {
        if (obj != null) Object.DestroyImmediate(obj);
    }

    /// <summary>Destroys every child of t.</summary>
    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount > 0) Destroy(t.GetChild(0).gameObject);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : go.GetComponentInParent<T>();
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        return trans == null ? null : trans.GetComponentInParent<T>();
    }

    public static void SetLayer(GameObject go, int layer)
    {
        foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
    }

    public static void MakePixelPerfect(Transform t) { }

    public static AudioSource PlaySound(AudioClip clip) { return null; }
    public static AudioSource PlaySound(AudioClip clip, float volume) { return null; }
}

public static class NGUIMath
{
    /// <summary>A colour from 0xRRGGBBAA.</summary>
    public static Color HexToColor(uint val)
    {
        return new Color(((val >> 24) & 0xFF) / 255f, ((val >> 16) & 0xFF) / 255f, ((val >> 8) & 0xFF) / 255f, (val & 0xFF) / 255f);
    }

    /// <summary>0xRRGGBBAA from a colour.</summary>
    public static uint ColorToHex(Color c)
    {
        Color32 c32 = c;
        return ((uint)c32.r << 24) | ((uint)c32.g << 16) | ((uint)c32.b << 8) | c32.a;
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

    public static bool Exists(string key) { return key != null && Table.ContainsKey(key); }

    /// <summary>The key's text used as a format string.</summary>
    public static string Format(string key, params object[] parameters) { return string.Format(Get(key), parameters); }

    /// <summary>Replaces the table with "KEY,text" lines for the given language.</summary>
    public static void Set(string languageName, byte[] bytes)
    {
        s_language = languageName;
        s_table = Parse(bytes);
    }

    public static void Set(string languageName, Dictionary<string, string> dictionary)
    {
        s_language = languageName;
        s_table = new Dictionary<string, string>(dictionary);
    }
}
