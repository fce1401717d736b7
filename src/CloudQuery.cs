using Newtonsoft.Json.Linq;

/// <summary>
/// A bucket query: the clause the objects must meet.
/// </summary>
public class CloudQuery
{
    private readonly CloudClause m_clause;

    public CloudQuery(CloudClause clause)
    {
        m_clause = clause ?? CloudClause.All();
    }

    public JObject ToJson()
    {
        JObject bucketQuery = new JObject();
        bucketQuery["clause"] = m_clause.ToJson();
        JObject json = new JObject();
        json["bucketQuery"] = bucketQuery;
        return json;
    }
}
