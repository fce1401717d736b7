/// <summary>
/// The manager of the map's tree. Loading creates it; it keeps nothing here.
/// </summary>
public class TreeManager
{
}
