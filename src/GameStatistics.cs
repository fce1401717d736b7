using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Counters of how the player plays and pays, kept over all sessions. They are saved as one JSON
/// string under the save key "GameStatistics" and read back by LocalUser.InitStatisticsData.
/// </summary>
public class GameStatistics
{
    /// <summary>The counters of one stage.</summary>
    public class StageStatistics
    {
        public int PlayCount;
        public int WinCount;
        public int FaileCount;
        public int QuitCount;
        /// <summary>The moves made before the player last quit the stage.</summary>
        public int QuitStep;

        public void StartPlay()
        {
            PlayCount++;
        }
    }

    public int DontUseHeartItemWhenNoHeart;
    public int DontUseGoldWhenNoHeart;
    public int NoHeartWithCoinsCount;
    public int NoHeartWithItemCount;
    public int Failed3TimesWithItemCount;
    public int UseAddStepItemAfterFail3Times;
    public int Failed3TimesWithGoldCount;
    public int UseGoldAfterFail3Times;
    public int MaxUse5MoreStepInGame;
    public int TotalCostGold;

    public bool HasPayment;
    /// <summary>The highest price the player has paid for one purchase.</summary>
    public float MaxPurchase;

    /// <summary>The items used, indexed by (int)PurchasedItem.</summary>
    public int[] UsedItems = new int[0];
    /// <summary>The coins paid to open riddle boxes at once, indexed by riddle box.</summary>
    public int[] OpenBoxUseGold = new int[0];
    /// <summary>The coins bought, by payment slot.</summary>
    public Dictionary<int, int> PayGolds = new Dictionary<int, int>();
    public Dictionary<int, StageStatistics> Stages = new Dictionary<int, StageStatistics>();

    public GameStatistics()
    {
        Init();
    }

    /// <summary>Brings the per-item and per-riddle-box arrays to the lengths the game has now, keeping what they hold.</summary>
    public void Init()
    {
        UsedItems = Resize(UsedItems, Enum.GetValues(typeof(PurchasedItem)).Length);
        OpenBoxUseGold = Resize(OpenBoxUseGold, RiddleManager.MAX_LEVEL * 4);
    }

    static int[] Resize(int[] values, int length)
    {
        if (values != null && values.Length >= length)
        {
            return values;
        }
        var result = new int[length];
        if (values != null)
        {
            Array.Copy(values, result, values.Length);
        }
        return result;
    }

    /// <summary>Records coins bought through the payment slot.</summary>
    public void PayGetGolds(int payIndex, int coins)
    {
        int total;
        PayGolds.TryGetValue(payIndex, out total);
        PayGolds[payIndex] = total + coins;
    }

    /// <summary>The counters of the current stage (GlobalVars.CurStageNum).</summary>
    public StageStatistics GetStageStatistics()
    {
        StageStatistics stage;
        if (!Stages.TryGetValue(GlobalVars.CurStageNum, out stage))
        {
            stage = new StageStatistics();
            Stages[GlobalVars.CurStageNum] = stage;
        }
        return stage;
    }

    public void Save()
    {
        DB.SetString("GameStatistics", JsonConvert.SerializeObject(this));
    }
}
