using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The missions, one at a time in the order of the Mission table. The current one is kept in the
/// save under "CurMission" and its progress under "CurMissionProgress" (LocalUser). Play moves the
/// progress through InvokeMission*: a cumulative case adds to it, a once case sets the best value
/// reached (stages passed, riddle stars, stages of one challenge). Reaching the target gives a
/// notice; UIMission grants the reward and StartNewMission moves on to the next mission.
/// </summary>
public class MissionManager
{
    /// <summary>What a mission counts.</summary>
    public enum MissionCase
    {
        /// <summary>Reach a number of stages passed (once).</summary>
        PassStage,
        /// <summary>Break blocks of one colour (cumulative).</summary>
        EatBlock,
        /// <summary>Reach a number of riddle stars (once).</summary>
        RiddleStar,
        /// <summary>Start challenges (cumulative).</summary>
        Challenge,
        /// <summary>Finish a number of stages in one challenge (once).</summary>
        FinishChallengeStage,
        /// <summary>Level pets up (cumulative).</summary>
        UpgragePet,
        /// <summary>Unlock pets (cumulative).</summary>
        UnlockPet,
    }

    /// <summary>Where the mission window's button takes the player to work on the mission.</summary>
    public enum MissionJumpTo
    {
        Unknown,
        Challenge,
        UserInfo,
        Stage,
        Social,
    }

    private class MissionData
    {
        public int id;
        public MissionCase missionCase;
        /// <summary>The block colour of an EatBlock mission, otherwise 0.</summary>
        public int param;
        public int target;
        public string icon;
        public GameRewards rewards;
    }

    private const string CurMissionKey = "CurMission";

    public static MissionManager Instance { get; private set; }

    private readonly List<MissionData> m_missions = new List<MissionData>();
    private int m_curMission;

    public MissionManager()
    {
        Instance = this;
        // Rows: id, case, block colour (EatBlock only), target, icon, rewards.
        foreach (var row in TextTable.Singleton.GetTable("Mission"))
        {
            MissionData data = new MissionData();
            data.id = row[0].ToInt();
            data.missionCase = (MissionCase)Enum.Parse(typeof(MissionCase), row[1].Trim());
            data.param = row[2].Trim().Length > 0 ? (int)Enum.Parse(typeof(TBlockColor), row[2].Trim()) : 0;
            data.target = row[3].ToInt();
            data.icon = row[4].Trim();
            data.rewards = CapsConfig.TranslateStrToRewards(row[5]);
            m_missions.Add(data);
        }
        m_curMission = DB.GetInt(CurMissionKey);
    }

    private MissionData CurMission
    {
        get { return m_curMission >= 0 && m_curMission < m_missions.Count ? m_missions[m_curMission] : null; }
    }

    /// <summary>False once every mission of the table has been claimed.</summary>
    public bool MissionAvailable()
    {
        return CurMission != null;
    }

    public int GetCurMissionID()
    {
        return CurMission != null ? CurMission.id : 0;
    }

    public int GetCurMissionProgress()
    {
        return LocalUser.Current.CurMissionProgress;
    }

    public int GetCurMissionTargetProgress()
    {
        return CurMission != null ? CurMission.target : 0;
    }

    public string GetCurMissionTitle()
    {
        return Localization.Get("MissionTitle" + GetCurMissionID());
    }

    /// <summary>What to do, with the target in its {0}.</summary>
    public string GetCurMissionContent()
    {
        return string.Format(Localization.Get("MissionContent" + GetCurMissionID()), GetCurMissionTargetProgress());
    }

    public string GetCurMissionDiscribe()
    {
        return Localization.Get("MissionDiscribe" + GetCurMissionID());
    }

    public string GetCurMissionIconName()
    {
        return CurMission != null ? CurMission.icon : string.Empty;
    }

    public GameRewards GetCurMissionReward()
    {
        return CurMission != null ? CurMission.rewards : new GameRewards();
    }

    public bool CurrentIsRiddleMission()
    {
        return CurMission != null && CurMission.missionCase == MissionCase.RiddleStar;
    }

    /// <summary>Where to go to work on the mission; stageNumber is the stage for a Stage jump.</summary>
    public MissionJumpTo GetCurMissionJumpTo(out int stageNumber)
    {
        stageNumber = 0;
        if (CurMission == null)
        {
            return MissionJumpTo.Unknown;
        }
        switch (CurMission.missionCase)
        {
            case MissionCase.PassStage:
            case MissionCase.EatBlock:
                stageNumber = LocalUser.Current.StageAvailableCount;
                return MissionJumpTo.Stage;
            case MissionCase.Challenge:
            case MissionCase.FinishChallengeStage:
                return MissionJumpTo.Challenge;
            case MissionCase.UpgragePet:
            case MissionCase.UnlockPet:
                return MissionJumpTo.UserInfo;
        }
        return MissionJumpTo.Unknown;
    }

    /// <summary>
    /// Moves on to the next mission, after the reward of this one was granted. A once mission
    /// starts from what the player has already reached.
    /// </summary>
    public void StartNewMission()
    {
        m_curMission++;
        DB.SetInt(CurMissionKey, m_curMission);
        int progress = 0;
        if (CurMission != null && CurMission.missionCase == MissionCase.PassStage)
        {
            progress = LocalUser.Current.FinishedStageCount;
        }
        else if (CurMission != null && CurMission.missionCase == MissionCase.RiddleStar)
        {
            progress = LocalUser.Current.RiddleStars.Sum();
        }
        LocalUser.Current.CurMissionProgress = Math.Min(progress, GetCurMissionTargetProgress());
        DB.SetInt(DbKeys.CUR_MISSION_PROGRESS, LocalUser.Current.CurMissionProgress);
        DB.Save();
    }

    /// <summary>Adds value to the mission's progress when it counts that case (and that colour).</summary>
    public void InvokeMissionCumulative(MissionCase missionCase, int value, int param = 0)
    {
        if (CurMission == null || CurMission.missionCase != missionCase || CurMission.param != param)
        {
            return;
        }
        SetProgress(LocalUser.Current.CurMissionProgress + value);
    }

    /// <summary>Sets the mission's progress to value when it counts that case and value is higher.</summary>
    public void InvokeMissionOnce(MissionCase missionCase, int value)
    {
        if (CurMission == null || CurMission.missionCase != missionCase || value <= LocalUser.Current.CurMissionProgress)
        {
            return;
        }
        SetProgress(value);
    }

    /// <summary>Counts one more of the case.</summary>
    public void InvokeMission(MissionCase missionCase)
    {
        InvokeMissionCumulative(missionCase, 1);
    }

    private void SetProgress(int progress)
    {
        int target = GetCurMissionTargetProgress();
        int old = LocalUser.Current.CurMissionProgress;
        LocalUser.Current.CurMissionProgress = Math.Min(progress, target);
        DB.SetInt(DbKeys.CUR_MISSION_PROGRESS, LocalUser.Current.CurMissionProgress);
        if (old < target && LocalUser.Current.CurMissionProgress >= target && InGameNoticeManager.Instance != null)
        {
            InGameNoticeManager.Instance.AddMissionNotice();
        }
    }
}
