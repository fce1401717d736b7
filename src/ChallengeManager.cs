using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The state of the daily challenge: whether it is open, the run in progress (five stages, the
/// score, the rank), the coins paid out per stage today, the rooms, and the reward by rank.
/// </summary>
public static class ChallengeManager
{
    /// <summary>The number of stages in one challenge run.</summary>
    public const int ChallengeLevelCount = 5;

    /// <summary>
    /// The lowest rank of each reward band, the same bands that UIChallengeRuleAndReward lists: 1 to
    /// 5 alone, then 6-10, 11-20, 21-50, 51-100, 101-200 and above 200.
    /// </summary>
    private static readonly int[] s_rewardBands = { 1, 2, 3, 4, 5, 10, 20, 50, 100, 200, 99999 };
    private static readonly int[] s_rewardGold = { 500, 400, 300, 250, 200, 150, 100, 80, 60, 40, 20 };
    private static readonly int[] s_rewardReputation = { 100, 80, 60, 50, 40, 30, 20, 15, 10, 5, 2 };

    /// <summary>The share of a room's players, in percent, that is rewarded.</summary>
    private const int RewardUserPercent = 50;

    /// <summary>1 once the challenge is unlocked (saved as "HasOpenChallenge"), else 0.</summary>
    public static int HasOpenChallenge;

    /// <summary>Per stage index, 1 once today's coins for that stage were paid.</summary>
    public static int[] CanGetChallengeRewardLevelToday = new int[ChallengeLevelCount];

    /// <summary>Stages finished in the current run (0 to 5); -1 while in the challenge lobby.</summary>
    public static int CurrChallengeProgress = -1;
    public static int CurrChallengeScore;
    public static int CurrChallengeRank;
    public static int SavedCurrChallengeRank;
    public static int CurrChallengeRankChange;
    public static int CostCoinsInChallenge;

    /// <summary>The rooms of the challenge, as last loaded from the cloud.</summary>
    public static List<CloudRoom> ChallengeRooms = new List<CloudRoom>();

    private static int[] s_stages;

    /// <summary>
    /// The stage number to play next. A new run resets the score and picks today's five stages;
    /// every player of a room gets the same ones, as they are drawn with the day and the room as
    /// seed from the stages every challenger has reached. Otherwise it is the stage after the
    /// CurrChallengeProgress stages already finished.
    /// </summary>
    public static int GetChallengStage(bool isNewChallenge)
    {
        if (isNewChallenge || s_stages == null)
        {
            CheckNewDay();
            CurrChallengeScore = 0;
            CurrChallengeRankChange = 0;
            s_stages = PickStages();
        }
        int index = isNewChallenge ? 0 : Mathf.Clamp(CurrChallengeProgress, 0, ChallengeLevelCount - 1);
        return s_stages[index];
    }

    private static int[] PickStages()
    {
        int stageCount = Mathf.Max(CapsConfig.Instance.OpenChallengeStageNum, ChallengeLevelCount);
        int seed = GlobalVars.ServerTime.Year * 1000 + GlobalVars.ServerTime.DayOfYear
            + CloudLoginManager.Instance.CurrentUser.ChallengeRoomId * 7;
        var random = new MyRandom(seed);
        var stages = new List<int>();
        while (stages.Count < ChallengeLevelCount)
        {
            int stage = random.Next(1, stageCount + 1);
            if (!stages.Contains(stage))
            {
                stages.Add(stage);
            }
        }
        // Later stages of a run are the harder ones.
        stages.Sort();
        return stages.ToArray();
    }

    /// <summary>
    /// The reward for a rank among userCount players: the coins and reputation of the rank's band
    /// (nothing for no rank or a rank below the rewarded share of the players), the rank to reach
    /// for a bigger reward (the worst rank of the next better band, or of the rewarded share), and
    /// the coins and reputation of the first place.
    /// </summary>
    public static void GetChallengeReward(int userCount, int rank, out int gold, out int reputation,
        out int nextRewardRank, out int bigGold, out int bigReputation)
    {
        int rewardLimitRank = Mathf.Max(1, userCount * RewardUserPercent / 100);
        bigGold = s_rewardGold[0];
        bigReputation = s_rewardReputation[0];
        gold = 0;
        reputation = 0;
        nextRewardRank = rewardLimitRank;
        if (rank <= 0 || rank > rewardLimitRank)
        {
            return;
        }
        for (int i = 0; i < s_rewardBands.Length; i++)
        {
            if (rank <= s_rewardBands[i])
            {
                gold = s_rewardGold[i];
                reputation = s_rewardReputation[i];
                nextRewardRank = i == 0 ? 1 : s_rewardBands[i - 1];
                return;
            }
        }
    }

    /// <summary>
    /// On the first run of a new day (the day saved as "ChallengeDay"), every stage pays its coins
    /// again.
    /// </summary>
    private static void CheckNewDay()
    {
        int today = GlobalVars.ServerTime.DayOfYear;
        if (DB.GetInt("ChallengeDay") == today)
        {
            return;
        }
        CanGetChallengeRewardLevelToday = new int[ChallengeLevelCount];
        DB.SetIntArray("CanGetChallengeRewardLevelToday", CanGetChallengeRewardLevelToday);
        DB.SetInt("ChallengeDay", today);
    }

    /// <summary>True once the player has a result in today's challenge (ChallengeLevel -1: none).</summary>
    public static bool HasChallengeToday()
    {
        return CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1;
    }

    /// <summary>Opens the challenge, as at start-up, once the player has reached its stage.</summary>
    public static void RefreshChallengeChance()
    {
        if (!GameEnviroment.Instance.UseChallenge || HasOpenChallenge == 1)
        {
            return;
        }
        if (LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
        {
            HasOpenChallenge = 1;
            DB.SetInt("HasOpenChallenge", 1);
        }
    }
}
