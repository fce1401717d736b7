/// <summary>
/// The UI drawer that the application creates once at start-up; it holds the one instance.
/// </summary>
public class UIDrawer
{
    public static UIDrawer Singleton { get; private set; }

    public UIDrawer()
    {
        Singleton = this;
    }
}
