using System;
using System.Collections.Generic;

/// <summary>
/// Reads the plain-text config tables: one row a line, the columns split by the given separators.
/// Empty lines and lines starting with "#" are skipped. A ConfigOperator can also hold a
/// key-value table (two columns), read with GetStringValue and GetIntValue.
/// </summary>
public class ConfigOperator
{
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

    public ConfigOperator()
    {
    }

    /// <summary>A key-value table: the first column of each row is the key, the second its value.</summary>
    public ConfigOperator(string text)
    {
        foreach (var row in ReadTextTable(text, new string[] { "\t" }))
        {
            m_values[row[0].Trim()] = row.Length > 1 ? row[1].Trim() : string.Empty;
        }
    }

    public List<string[]> ReadTextTable(string text, string[] separators)
    {
        var rows = new List<string[]>();
        if (string.IsNullOrEmpty(text))
        {
            return rows;
        }
        foreach (var rawLine in text.Split(new[] { '\n' }))
        {
            var line = rawLine.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            rows.Add(line.Split(separators, StringSplitOptions.None));
        }
        return rows;
    }

    /// <summary>The value of a key, or an empty string when the table has no such key.</summary>
    public string GetStringValue(string key)
    {
        string value;
        return m_values.TryGetValue(key, out value) ? value : string.Empty;
    }

    /// <summary>The value of a key as an integer, 0 when the key is missing.</summary>
    public int GetIntValue(string key)
    {
        return GetStringValue(key).ToInt();
    }

    public float GetFloatValue(string key)
    {
        return GetStringValue(key).ToSingle();
    }
}
