using System.Collections.Generic;

/// <summary>
/// The config tables in memory: each table is read once through ResourceManager, its columns split
/// by tabs, and kept by name.
/// </summary>
public class TextTable
{
    public static TextTable Singleton { get; private set; }

    private readonly Dictionary<string, List<string[]>> m_tables = new Dictionary<string, List<string[]>>();

    public TextTable()
    {
        Singleton = this;
    }

    /// <summary>The rows of the named table (Resources/Config/&lt;name&gt;.txt or the server's copy).</summary>
    public List<string[]> GetTable(string name)
    {
        List<string[]> rows;
        if (!m_tables.TryGetValue(name, out rows))
        {
            rows = new ConfigOperator().ReadTextTable(ResourceManager.Singleton.LoadTextFile(name), new string[] { "\t" });
            m_tables[name] = rows;
        }
        return rows;
    }
}
