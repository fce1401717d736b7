/// <summary>
/// The base type of every map controller; MapController and the game's own controller derive from
/// it.
/// </summary>
public abstract class TMapController
{
}
