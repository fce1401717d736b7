using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// How likely a player is to pay, from the pay score; Payer once the player has paid.
/// </summary>
public enum PayLevel
{
    NonPayer,
    Low,
    Normal,
    PayTrender,
    Payer,
}

/// <summary>
/// The local player's progress and counters in memory. Match3Application.LoadLocalData fills them
/// from the save, and the code that changes one also saves it. Coins is the amount shown: the save
/// keeps the real one (PaymentManager), and a window that flies coins to the HUD holds part of it
/// back until the flight ends.
/// </summary>
public class LocalUser
{
    public static LocalUser Current { get; private set; }

    static LocalUser()
    {
        Current = new LocalUser();
    }

    public int StageAvailableCount = 1;
    public int FinishedStageCount;
    public int CurStageNum = 1;
    public int[] StageStars = new int[0];
    public int[] StageScores = new int[0];
    public int[] RiddleStars = new int[0];
    public int[] RiddleScores = new int[0];
    public int[] RiddleProgress = new int[0];
    public int[] HasBuyGiftBags = new int[0];
    public int[] HasPassedChallenge = new int[0];
    /// <summary>The stars of all stages and riddles, as last summed by SumStars.</summary>
    public int TotalStar { get; private set; }

    public int Coins;
    public int PetPoint;
    public int Reputation;
    public int Sentiment;
    public int SentimentChance;
    public string DisplayName = "User";
    /// <summary>The head picture: a number of a built-in head, or a URL.</summary>
    public string LocalHead = "1";
    public string FreeItems = string.Empty;
    public int NeedMoveHeadToNextStage;
    public int CurMissionProgress;
    public int StageFTUEFinished;
    public int ChallengeTakePetCount = 1;
    public int RemoveADS;
    public int TotalStep;

    public long LastWatchChallengeVideoTick;
    public long LastWatchGiftTick;
    public long LastWatchFreeCoinsVideoTick;
    public long LastWatchHeartVideoTick;

    public int VipStartDay;
    public int VipRewardedDay;
    public int VipGetRewardDay;
    /// <summary>The day of the year the daily reward was last collected.</summary>
    public int DailyGetRewardDay;
    /// <summary>How many daily rewards have been collected, the index of the next one.</summary>
    public int DailyRewardedDay;

    public int LastLoginDay;
    public int LastLoginToServerDay;
    public int LastOpenChallengeUIDay = -1;
    public int LastClickChallengeStartDay = -1;
    public int LoginCountToday;
    public int LoginToServerCountToday;

    private int m_continuousLoginCount = -1;

    /// <summary>The days logged in one after another, read from the save on first use.</summary>
    public int ContinuousLoginCount
    {
        get
        {
            if (m_continuousLoginCount < 0)
            {
                m_continuousLoginCount = DB.GetInt("ContinuousLoginCount");
            }
            return m_continuousLoginCount;
        }
        set { m_continuousLoginCount = value; }
    }

    public float PayScore = PayScores.DefaultPayScore;
    public int[] PayScoresCountArray = new int[PayScores.TotalCount];
    public float HardScore = HardScores.DefaultHardScore;
    public int[] HardScoresCountArray = new int[HardScores.TotalCount];

    public int IAPTest_UseCoinsIn1_15;
    public int IAPTest_UseCoinsIn16_30;
    public int IAPTest_UseCoinsIn31_40;
    public int IAPTest_FailedCount1_15;
    public int IAPTest_FailedCount16_30;
    public int IAPTest_StepChange;
    public bool IAPTest_HideAd;

    /// <summary>Null until InitStatisticsData has parsed the saved statistics.</summary>
    public GameStatistics GameStatistics;

    public void SumStars()
    {
        TotalStar = StageStars.Sum() + RiddleStars.Sum();
    }

    /// <summary>Parses the saved statistics (JSON; empty for a new player). Runs on a worker thread while loading.</summary>
    public void InitStatisticsData(string json)
    {
        GameStatistics = string.IsNullOrEmpty(json) ? new GameStatistics() : JsonConvert.DeserializeObject<GameStatistics>(json);
    }

    /// <summary>
    /// Applies a pay score event (a PayScores key): its value from the table plus extra (for a
    /// purchase, its price). An event with a count limit stops counting once it has been reached.
    /// </summary>
    public void ChangePayScore(int type, int extra = 0)
    {
        CapsConfig.ScoreValue score;
        if (!CapsConfig.Instance.PayScoresMap.TryGetValue(type, out score))
        {
            return;
        }
        if (score.maxCount > 0 && PayScoresCountArray[type] >= score.maxCount)
        {
            return;
        }
        PayScoresCountArray[type]++;
        PayScore += score.val + extra;
        DB.SetFloat("PayScore", PayScore);
        DB.SetIntArray("PayScoresCountArray", PayScoresCountArray);
    }

    /// <summary>Applies a hard score event (a HardScores key), as ChangePayScore does.</summary>
    public void ChangeHardScore(int type)
    {
        CapsConfig.ScoreValue score;
        if (!CapsConfig.Instance.HardScoresMap.TryGetValue(type, out score))
        {
            return;
        }
        if (score.maxCount > 0 && HardScoresCountArray[type] >= score.maxCount)
        {
            return;
        }
        HardScoresCountArray[type]++;
        HardScore += score.val;
        DB.SetFloat("HardScore", HardScore);
        DB.SetIntArray("HardScoresCountArray", HardScoresCountArray);
    }

    /// <summary>Payer once the player has paid; otherwise the level whose threshold the pay score reaches.</summary>
    public PayLevel GetPayLevel()
    {
        if (GameStatistics.HasPayment)
        {
            return PayLevel.Payer;
        }
        var map = CapsConfig.Instance.PayScoresMap;
        if (PayScore >= map[PayScores.TrenderScore].val)
        {
            return PayLevel.PayTrender;
        }
        if (PayScore >= map[PayScores.NormalScore].val)
        {
            return PayLevel.Normal;
        }
        if (PayScore >= map[PayScores.LowScore].val)
        {
            return PayLevel.Low;
        }
        return PayLevel.NonPayer;
    }

    /// <summary>
    /// True the first time a flag is checked on a day, false after that until the next day. The
    /// flags of the day are kept under "EveryDayFlag", which a new login day clears.
    /// </summary>
    public bool CheckEveryDayFlag(string flag)
    {
        string today = GlobalVars.TimeNow.DayOfYear.ToString();
        var parts = DB.GetString("EveryDayFlag", string.Empty).Split('|');
        var flags = parts.Length == 2 && parts[0] == today ? parts[1].Split(',').ToList() : new System.Collections.Generic.List<string>();
        if (flags.Contains(flag))
        {
            return false;
        }
        flags.Add(flag);
        DB.SetString("EveryDayFlag", today + "|" + string.Join(",", flags));
        return true;
    }

    /// <summary>True while today's daily reward has not been collected; day is the index of that reward.</summary>
    public bool CanGetDailyReward(out int day)
    {
        day = DailyRewardedDay;
        return DailyGetRewardDay != GlobalVars.TimeNow.DayOfYear;
    }

    /// <summary>The days since the VIP subscription started, or -1 without one.</summary>
    public int GetVipDays()
    {
        if (VipStartDay <= 0)
        {
            return -1;
        }
        return (GlobalVars.TimeNow.DayOfYear - VipStartDay + 365) % 365;
    }

    public string GetDisplayName()
    {
        return string.IsNullOrEmpty(DisplayName) ? "User" : DisplayName;
    }

    /// <summary>True while the player still has the name every new player gets.</summary>
    public bool IsDefaultName()
    {
        return GetDisplayName() == "User";
    }

    /// <summary>Social features ask for a name of the player's own first.</summary>
    public bool NeedChangeName()
    {
        return IsDefaultName();
    }
}
