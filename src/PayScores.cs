/// <summary>
/// The events that change a player's pay score, and the thresholds of the pay levels. Each
/// constant is a key of CapsConfig.PayScoresMap, which the table Config/PayScores fills by name.
/// </summary>
public static class PayScores
{
    public const int NoHeartQuit = 0;
    public const int OpenMall = 1;
    public const int TryToBuy = 2;
    public const int Buy = 3;
    public const int WatchRewardedVideo = 4;
    public const int WatchGiftVideo = 5;
    public const int CloseGiftIn2Sec = 6;
    public const int CloseMallIn2Sec = 7;
    public const int ClickGiftInStore = 8;
    public const int PetUser = 9;
    /// <summary>Thresholds: from LowScore a player is Low, from NormalScore Normal, from TrenderScore PayTrender.</summary>
    public const int LowScore = 10;
    public const int NormalScore = 11;
    public const int TrenderScore = 12;

    /// <summary>The number of keys, the length of LocalUser.PayScoresCountArray.</summary>
    public const int TotalCount = 13;

    /// <summary>The pay score of a new player.</summary>
    public const float DefaultPayScore = 50f;
}
