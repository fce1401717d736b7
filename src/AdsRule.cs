using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The ad server's settings for one ad id (how many coins its video gives, whether a prompt is
/// shown first, ...), read by key through GetData.
/// </summary>
public class AdsRule
{
    private readonly Dictionary<string, object> m_data;

    public AdsRule(Dictionary<string, object> data)
    {
        m_data = data;
    }

    /// <summary>The value under the key as a T, or T's default when the rule has none.</summary>
    public T GetData<T>(string datakey)
    {
        object value;
        if (datakey == null || !m_data.TryGetValue(datakey, out value) || value == null)
        {
            return default(T);
        }
        if (value is T)
        {
            return (T)value;
        }
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
