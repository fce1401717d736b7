/// <summary>
/// The manager of the players' comments on stages. Loading creates it; nothing in the game reads it yet.
/// </summary>
public class LevelCommentManager
{
    public static LevelCommentManager Instance { get; private set; }

    public LevelCommentManager()
    {
        Instance = this;
    }
}
