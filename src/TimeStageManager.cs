using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The timed event: three target stages ahead of the player, each with a box of rewards, to be
/// finished before the event ends. The event starts when it is first asked about (and the
/// environment turns it on), lasts EVENT_DAYS, and a new one can start once it is over. Its
/// targets, the rewards collected and its end are kept in the save; the targets and rewards come
/// from the TimeStage table (one row a target: how many stages ahead, the rewards).
/// </summary>
public class TimeStageManager
{
    /// <summary>A target stage and the rewards for finishing it.</summary>
    public class TimeStage
    {
        public int Stage;
        public GameRewards Rewards;
    }

    private const int EVENT_DAYS = 3;

    public static TimeStageManager Instance { get; private set; }

    public List<TimeStage> TargetStages = new List<TimeStage>();

    /// <summary>The last target whose rewards are collected; -1 for none.</summary>
    public int RewardIndex { get; private set; }
    public DateTime EndTime { get; private set; }

    private readonly List<int> m_stageOffsets = new List<int>();
    private readonly List<GameRewards> m_rewards = new List<GameRewards>();
    private bool m_started;
    private bool m_closed;

    public TimeStageManager()
    {
        Instance = this;
        foreach (var l in TextTable.Singleton.GetTable("TimeStage"))
        {
            m_stageOffsets.Add(l[1].ToInt());
            m_rewards.Add(CapsConfig.TranslateStrToRewards(l[2]));
        }

        m_started = DB.HasKey("TimeStageEndTime");
        if (m_started)
        {
            EndTime = new DateTime(DB.GetLong("TimeStageEndTime"));
            var stages = DB.GetIntArray("TimeStageTargets", 0, m_stageOffsets.Count);
            SetTargets(stages);
        }
        RewardIndex = DB.GetInt("TimeStageRewardIndex", -1);
        m_closed = DB.GetInt("TimeStageClosed") == 1;
    }

    private void SetTargets(int[] stages)
    {
        TargetStages.Clear();
        for (int i = 0; i < stages.Length; i++)
        {
            TimeStage stage = new TimeStage();
            stage.Stage = stages[i];
            stage.Rewards = m_rewards[i];
            TargetStages.Add(stage);
        }
    }

    /// <summary>Starts a new event when none has run or the last one is over.</summary>
    private void CheckStart()
    {
        if (!GameEnviroment.Instance.OpenTimeStage || (m_started && GlobalVars.TimeNow < EndTime))
        {
            return;
        }
        int[] stages = new int[m_stageOffsets.Count];
        for (int i = 0; i < stages.Length; i++)
        {
            stages[i] = Mathf.Min(LocalUser.Current.StageAvailableCount + m_stageOffsets[i], CapsConfig.TotalStageCount);
        }
        SetTargets(stages);
        EndTime = GlobalVars.TimeNow.AddDays(EVENT_DAYS);
        RewardIndex = -1;
        m_started = true;
        m_closed = false;
        FirstActivite = true;
        DB.SetIntArray("TimeStageTargets", stages);
        DB.SetLong("TimeStageEndTime", EndTime.Ticks);
        DB.SetInt("TimeStageRewardIndex", RewardIndex);
        DB.SetInt("TimeStageClosed", 0);
        DB.Save();
    }

    /// <summary>True while an event runs: started, not closed and not over.</summary>
    public bool Active
    {
        get
        {
            CheckStart();
            return m_started && !m_closed && GlobalVars.TimeNow < EndTime;
        }
    }

    /// <summary>True from the start of an event until its panel has shown it the first time.</summary>
    public bool FirstActivite
    {
        get { return DB.GetInt("TimeStageFirstActivite") == 1; }
        set { DB.SetInt("TimeStageFirstActivite", value ? 1 : 0); }
    }

    /// <summary>The last target stage the player has finished; -1 for none.</summary>
    public int FinishedStageIndex
    {
        get { return TargetStages.FindLastIndex(p => LocalUser.Current.FinishedStageCount >= p.Stage); }
    }

    /// <summary>The target stage to play next.</summary>
    public int CurrentIndex
    {
        get { return FinishedStageIndex + 1; }
    }

    /// <summary>True once the rewards of every target are collected.</summary>
    public bool StageClear
    {
        get { return RewardIndex >= TargetStages.Count - 1; }
    }

    /// <summary>
    /// Collects the rewards of the next target: they fly from the reward slots and are credited,
    /// then endCb runs.
    /// </summary>
    public void CollectRewards(Transform[] slots, Action endCb)
    {
        RewardIndex++;
        DB.SetInt("TimeStageRewardIndex", RewardIndex);
        DB.Save();
        HudManager.Instance.SubmitRewards("TimeStage", "Stage" + (RewardIndex + 1));
        HudManager.Instance.PlayFlyRewards(TargetStages[RewardIndex].Rewards, slots, endCb);
    }

    /// <summary>Ends the event before its time, once all its rewards are collected.</summary>
    public void CloseTimeStage()
    {
        m_closed = true;
        DB.SetInt("TimeStageClosed", 1);
        DB.Save();
    }
}
