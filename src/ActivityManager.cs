/// <summary>
/// The manager of the timed activities. Loading creates it; nothing in the game reads it yet.
/// </summary>
public class ActivityManager
{
    public static ActivityManager Instance { get; private set; }

    public ActivityManager()
    {
        Instance = this;
    }
}
