/// <summary>
/// The manager of the players' comments on stages. Loading creates it; it keeps nothing here.
/// </summary>
public class LevelCommentManager
{
}
