/// <summary>
/// Switches the server can set without a new build: the key-value table ServerFlag, taken from the
/// server's config when it sent one, otherwise from Resources/Config.
/// </summary>
public class ServerFlag
{
    public static ServerFlag Instance { get; private set; }

    private readonly ConfigOperator m_flags;

    public ServerFlag()
    {
        m_flags = new ConfigOperator(ResourceManager.Singleton.LoadTextFile("ServerFlag"));
        Instance = this;
    }

    /// <summary>The flag's value, 0 when the server set no such flag.</summary>
    public int GetIntFlag(string name)
    {
        return m_flags.GetIntValue(name);
    }
}
