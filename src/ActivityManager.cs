/// <summary>
/// The manager of the timed activities. Loading creates it; it keeps nothing here.
/// </summary>
public class ActivityManager
{
}
