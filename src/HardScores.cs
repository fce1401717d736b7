/// <summary>
/// The events that change how hard the game is for a player (the hard score). Each constant is a
/// key of CapsConfig.HardScoresMap, which the table Config/HardScores fills by name.
/// </summary>
public static class HardScores
{
    public const int NoMoreMove = 0;
    public const int HaveyUser = 1;

    /// <summary>The number of keys, the length of LocalUser.HardScoresCountArray.</summary>
    public const int TotalCount = 2;

    /// <summary>The hard score of a new player.</summary>
    public const float DefaultHardScore = 0f;
}
