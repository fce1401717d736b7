using Newtonsoft.Json.Linq;

/// <summary>
/// A condition of a bucket query, in the server's query language.
/// </summary>
public class CloudClause
{
    private readonly JObject m_json;

    private CloudClause(JObject json)
    {
        m_json = json;
    }

    /// <summary>The objects whose field holds the value.</summary>
    public static CloudClause Equals(string key, JToken value)
    {
        JObject json = new JObject();
        json["type"] = "eq";
        json["field"] = key;
        json["value"] = value;
        return new CloudClause(json);
    }

    /// <summary>Every object of the bucket.</summary>
    public static CloudClause All()
    {
        JObject json = new JObject();
        json["type"] = "all";
        return new CloudClause(json);
    }

    public JObject ToJson()
    {
        return m_json;
    }
}
