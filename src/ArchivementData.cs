using System.Collections.Generic;

/// <summary>
/// The tab an achievement is listed under: the counted ones (Normal) or the one-off ones (Special).
/// </summary>
public enum ArchivementType
{
    Normal,
    Special,
}

/// <summary>
/// Where an achievement stands: its current target not reached yet, reached and waiting to be
/// claimed, or every target claimed.
/// </summary>
public enum ArchivementState
{
    Doing,
    CanGetReward,
    Finished,
}

/// <summary>
/// One achievement: what it counts, its targets one after another (a star each), the reward of
/// each target, and the player's count and place in it. currentProgress is the index of the target
/// being worked on (the last one once all are claimed); getNum is the count so far.
/// </summary>
public class ArchivementData
{
    /// <summary>What an achievement counts.</summary>
    public enum CountType
    {
        /// <summary>Blocks of one colour (param) broken, as the board reports them.</summary>
        EatBlock,
        /// <summary>Stages passed.</summary>
        PassStage,
        /// <summary>Stars of the stages and riddles.</summary>
        Stars,
        /// <summary>Pets owned.</summary>
        OwnPet,
        /// <summary>Challenge stages passed.</summary>
        PassChallenge,
    }

    public string id;
    public ArchivementType type;
    public CountType countType;
    /// <summary>The block colour of an EatBlock achievement.</summary>
    public int param;
    public List<int> targets = new List<int>();
    /// <summary>One reward a target, in the order of targets.</summary>
    public GameRewards rewards;
    public string targetImg;
    public bool showProgress;

    public ArchivementState state;
    public int currentProgress;
    public int getNum;
}
