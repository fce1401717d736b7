/// <summary>
/// The manager of the map's tree. Loading creates it; nothing in the game reads it yet.
/// </summary>
public class TreeManager
{
    public static TreeManager Instance { get; private set; }

    public TreeManager()
    {
        Instance = this;
    }
}
