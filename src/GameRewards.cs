using System.Collections.Generic;

/// <summary>
/// What a reward gives: coins, pet points or an item.
/// </summary>
public enum GameRewardType
{
    Gold,
    PetPoint,
    Item,
}

/// <summary>
/// A list of rewards, as the config writes them (see CapsConfig.TranslateStrToRewards).
/// </summary>
public class GameRewards
{
    /// <summary>
    /// One reward: its kind, the item for an item reward, the amount, and for an item that runs
    /// out, its time limit in hours (0 for none).
    /// </summary>
    public class RewardValue
    {
        public GameRewardType Type;
        public PurchasedItem ItemId = PurchasedItem.None;
        public int Value;
        public int TimeLimit;
    }

    public List<RewardValue> Items = new List<RewardValue>();
}
