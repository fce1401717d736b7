using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The riddles: extra stages beside the map, each opened by finishing a map stage. A riddle has
/// three sub-levels of up to three stars; once all three are passed, its boxes open one after the
/// other. A box opens when the player's total stars reach its need, counts down, and then gives
/// its rewards. The riddle table is RiddleSetting, one row a box: riddle, its open stage, the
/// box's star need, countdown minutes, coins to open it at once, look and rewards. The progress
/// (sub-levels passed, stars, scores, boxes claimed, the end of a running countdown) is kept in
/// the save.
/// </summary>
public class RiddleManager
{
    /// <summary>The most riddles the save holds (three star and score slots each).</summary>
    public const int MAX_LEVEL = 20;
    public const int SUB_LEVEL_COUNT = 3;

    /// <summary>
    /// The state of a riddle. The order matters: a state up to CAN_OPEN shows the box as closed,
    /// and the number of a state picks the riddle's marker ("Riddle" + n).
    /// </summary>
    public enum LevelState
    {
        /// <summary>The map stage that opens the riddle is not finished yet.</summary>
        NOT_ARRIVED,
        /// <summary>Some of the three sub-levels are not passed yet.</summary>
        LOCKED,
        /// <summary>All passed, but the total stars are short of the next box's need.</summary>
        CAN_NOT_OPEN,
        /// <summary>The next box can be opened.</summary>
        CAN_OPEN,
        /// <summary>The box is counting down.</summary>
        OPENING,
        /// <summary>The countdown is over; the box's rewards can be claimed.</summary>
        CAN_GET,
        /// <summary>Every box of the riddle is claimed.</summary>
        EMPTY,
    }

    /// <summary>One box of a riddle.</summary>
    public class RiddleBox
    {
        public int needStar;
        /// <summary>Seconds of the countdown.</summary>
        public int countDown;
        /// <summary>Coins to open the box at once, at the start of its countdown.</summary>
        public int openGold;
        public int boxType;
        public GameRewards rewards;
    }

    /// <summary>One riddle: where it is on the map and its boxes.</summary>
    public class RiddleData
    {
        public int level;
        public int mapIndex;
        public int openStage;
        public List<RiddleBox> boxes = new List<RiddleBox>();
    }

    public static RiddleManager Singleton { get; private set; }

    /// <summary>The riddles in level order (level n at n-1).</summary>
    public static List<RiddleData> m_datas = new List<RiddleData>();

    /// <summary>The riddle shown on the riddle screen, from 1.</summary>
    public int CurStageNum { get; set; }
    /// <summary>The sub-level being played, 1 to 3.</summary>
    public int CurSubLevel { get; private set; }

    /// <summary>Told the sub-level (1 to 3) when a sub-level is passed the first time.</summary>
    public Action<int> OnPassCurrentLevel;

    /// <summary>Boxes claimed, per riddle.</summary>
    private int[] m_boxProgress;
    /// <summary>Friends who helped to cut a countdown, filled from the player's cloud messages.</summary>
    private readonly List<CloudFriendData> m_helpedFriends = new List<CloudFriendData>();

    public RiddleManager()
    {
        Singleton = this;
        LoadRiddleData();
        LocalUser.Current.RiddleProgress = DB.GetIntArray("RiddleProgress", 0, MAX_LEVEL);
        m_boxProgress = DB.GetIntArray("RiddleBoxProgress", 0, MAX_LEVEL);
        CurSubLevel = 1;
        // The riddle screen starts on the last riddle the player has reached.
        CurStageNum = 1;
        for (int i = 1; i <= GetRiddleTotoalCount(); i++)
        {
            if (GetLevelState(i) != LevelState.NOT_ARRIVED)
            {
                CurStageNum = i;
            }
        }
    }

    private void LoadRiddleData()
    {
        m_datas.Clear();
        foreach (var l in TextTable.Singleton.GetTable("RiddleSetting"))
        {
            int level = l[0].ToInt();
            var data = m_datas.Find(p => p.level == level);
            if (data == null)
            {
                data = new RiddleData();
                data.level = level;
                data.openStage = l[1].ToInt();
                data.mapIndex = GetMapIndex(data.openStage);
                m_datas.Add(data);
            }
            RiddleBox box = new RiddleBox();
            box.needStar = l[2].ToInt();
            box.countDown = l[3].ToInt() * 60;
            box.openGold = l[4].ToInt();
            box.boxType = l[5].ToInt();
            box.rewards = CapsConfig.TranslateStrToRewards(l[6]);
            data.boxes.Add(box);
        }
        m_datas.Sort((a, b) => a.level.CompareTo(b.level));
    }

    /// <summary>The map area that holds the stage: the first whose last stage is at or after it.</summary>
    private static int GetMapIndex(int stage)
    {
        int[] ends = CapsConfig.MapAreaEndStageArray;
        int index = 0;
        while (ends != null && index < ends.Length - 1 && ends[index] < stage)
        {
            index++;
        }
        return index;
    }

    #region Riddles and their state

    public int GetRiddleTotoalCount()
    {
        return m_datas.Count;
    }

    /// <summary>The map stage whose finish opens the riddle.</summary>
    public int GetOpenStage(int level)
    {
        return m_datas[level - 1].openStage;
    }

    public LevelState GetLevelState(int level)
    {
        var data = m_datas[level - 1];
        if (data.openStage > LocalUser.Current.FinishedStageCount)
        {
            return LevelState.NOT_ARRIVED;
        }
        if (LocalUser.Current.RiddleProgress[level - 1] < SUB_LEVEL_COUNT)
        {
            return LevelState.LOCKED;
        }
        if (m_boxProgress[level - 1] >= data.boxes.Count)
        {
            return LevelState.EMPTY;
        }
        if (DB.HasKey(EndTimeKey(level)))
        {
            return GlobalVars.TimeNow < GetEndTime(level) ? LevelState.OPENING : LevelState.CAN_GET;
        }
        if (LocalUser.Current.TotalStar < GetTotalStar(level))
        {
            return LevelState.CAN_NOT_OPEN;
        }
        return LevelState.CAN_OPEN;
    }

    /// <summary>
    /// Opens the riddle screen on this riddle. False, and nothing opens, while the riddle is not
    /// reached yet. This is how the map's riddle marker, the HUD's riddle button and the riddle
    /// lists open it.
    /// </summary>
    public bool OnRiddleStageClick(int level)
    {
        if (GetLevelState(level) == LevelState.NOT_ARRIVED)
        {
            return false;
        }
        CurStageNum = level;
        UIWindowManager.Singleton.GetUIWindow<UIRiddle>().ShowWindow();
        return true;
    }

    /// <summary>Redraws the riddle markers on the map, at the stages that open them.</summary>
    public void RefreshStages()
    {
        for (int i = 1; i <= GetRiddleTotoalCount(); i++)
        {
            if (GetLevelState(i) != LevelState.NOT_ARRIVED)
            {
                MapController.Instance.RefreshStage(GetOpenStage(i));
            }
        }
    }

    /// <summary>In test mode a sub-level passes as soon as it is clicked, with full stars.</summary>
    public bool IsTestMode()
    {
        return GlobalVars.DeveloperMode;
    }

    #endregion

    #region Sub-levels and stars

    /// <summary>Chooses the sub-level (1 to 3) of the current riddle that is played next.</summary>
    public void EnterSubLevel(int subLevel)
    {
        CurSubLevel = subLevel;
    }

    /// <summary>The sub-level being played, counted over all riddles from 1 (three a riddle).</summary>
    public int GetCurrentRiddleId()
    {
        return (CurStageNum - 1) * SUB_LEVEL_COUNT + CurSubLevel;
    }

    /// <summary>
    /// Records a pass of the current sub-level: its best stars (1 to 3) and score, and on the
    /// first pass the riddle's progress.
    /// </summary>
    public void PassCurrentSubLevel(int star, int score)
    {
        int index = GetCurrentRiddleId() - 1;
        star = Mathf.Clamp(star, 1, 3);
        var user = LocalUser.Current;
        user.RiddleStars[index] = Mathf.Max(user.RiddleStars[index], star);
        user.RiddleScores[index] = Mathf.Max(user.RiddleScores[index], score);
        DB.SetIntArray("RiddleStars", user.RiddleStars);
        DB.SetIntArray("RiddleScores", user.RiddleScores);
        user.SumStars();

        bool firstPass = user.RiddleProgress[CurStageNum - 1] < CurSubLevel;
        if (firstPass)
        {
            user.RiddleProgress[CurStageNum - 1] = CurSubLevel;
            DB.SetIntArray("RiddleProgress", user.RiddleProgress);
        }
        DB.Save();
        if (firstPass && OnPassCurrentLevel != null)
        {
            OnPassCurrentLevel(CurSubLevel);
        }
    }

    public void GetSubLevelStar(int level, out int star1, out int star2, out int star3)
    {
        int start = (level - 1) * SUB_LEVEL_COUNT;
        star1 = LocalUser.Current.RiddleStars[start];
        star2 = LocalUser.Current.RiddleStars[start + 1];
        star3 = LocalUser.Current.RiddleStars[start + 2];
    }

    /// <summary>The stars of a sub-level (1 to 3) of the current riddle.</summary>
    public int GetCurStageStar(int subLevel)
    {
        return LocalUser.Current.RiddleStars[(CurStageNum - 1) * SUB_LEVEL_COUNT + subLevel - 1];
    }

    /// <summary>The total stars that the current riddle's next box needs.</summary>
    public int GetTotalStar()
    {
        return GetTotalStar(CurStageNum);
    }

    /// <summary>The total stars that the riddle's next box needs (its last box's, once all are claimed).</summary>
    public int GetTotalStar(int level)
    {
        return GetBox(level, m_boxProgress[level - 1]).needStar;
    }

    #endregion

    #region Boxes

    private RiddleBox GetBox(int level, int boxIndex)
    {
        var boxes = m_datas[level - 1].boxes;
        return boxes[Mathf.Min(boxIndex, boxes.Count - 1)];
    }

    private static string EndTimeKey(int level)
    {
        return "RiddleBoxEndTime" + level;
    }

    private DateTime GetEndTime(int level)
    {
        return new DateTime(DB.GetLong(EndTimeKey(level)));
    }

    private void SetEndTime(int level, DateTime end)
    {
        DB.SetLong(EndTimeKey(level), end.Ticks);
        DB.Save();
    }

    /// <summary>The boxes of the current riddle.</summary>
    public int GetCurStageRewardCount()
    {
        return m_datas[CurStageNum - 1].boxes.Count;
    }

    /// <summary>The boxes of the current riddle already claimed.</summary>
    public int GetCurrentRewardProgress()
    {
        return m_boxProgress[CurStageNum - 1];
    }

    /// <summary>The rewards of every box of the current riddle, box after box.</summary>
    public List<GameRewards.RewardValue> GetStageRewards()
    {
        return m_datas[CurStageNum - 1].boxes.SelectMany(p => p.rewards.Items).ToList();
    }

    /// <summary>The rewards of the current riddle's box (from 1).</summary>
    public List<GameRewards.RewardValue> GetBoxRewards(int box)
    {
        return m_datas[CurStageNum - 1].boxes[box - 1].rewards.Items;
    }

    /// <summary>The rewards of the current riddle's next box.</summary>
    public List<GameRewards.RewardValue> GetNextBoxRewards()
    {
        return GetBox(CurStageNum, GetCurrentRewardProgress()).rewards.Items;
    }

    /// <summary>The look of the current riddle's next box.</summary>
    public int GetCurrentBoxType()
    {
        return GetBox(CurStageNum, GetCurrentRewardProgress()).boxType;
    }

    /// <summary>Starts the countdown of the current riddle's next box, if it can be opened.</summary>
    public bool OpenCurrentBox()
    {
        if (GetLevelState(CurStageNum) != LevelState.CAN_OPEN)
        {
            return false;
        }
        SetEndTime(CurStageNum, GlobalVars.TimeNow.AddSeconds(GetCurStageTotalCountDown()));
        return true;
    }

    /// <summary>Seconds of the current riddle's box countdown.</summary>
    public int GetCurStageTotalCountDown()
    {
        return GetBox(CurStageNum, GetCurrentRewardProgress()).countDown;
    }

    public int GetCountDownLeftTime()
    {
        return GetCountDownLeftTime(CurStageNum);
    }

    /// <summary>Seconds left of the riddle's box countdown; 0 when no box is counting down.</summary>
    public int GetCountDownLeftTime(int level)
    {
        if (!DB.HasKey(EndTimeKey(level)))
        {
            return 0;
        }
        double left = (GetEndTime(level) - GlobalVars.TimeNow).TotalSeconds;
        return left <= 0 ? 0 : (int)Math.Ceiling(left);
    }

    /// <summary>Takes minutes off the current riddle's countdown.</summary>
    public void ReduceTime(int minutes)
    {
        if (GetLevelState(CurStageNum) != LevelState.OPENING)
        {
            return;
        }
        SetEndTime(CurStageNum, GetEndTime(CurStageNum).AddMinutes(-minutes));
    }

    /// <summary>Coins to end the countdown now: the box's price for the share of time left, at least 1.</summary>
    public int GetImmediateOpenGold()
    {
        var box = GetBox(CurStageNum, GetCurrentRewardProgress());
        int total = Mathf.Max(1, box.countDown);
        int left = GetLevelState(CurStageNum) == LevelState.OPENING ? GetCountDownLeftTime() : total;
        return Mathf.Max(1, Mathf.CeilToInt(box.openGold * left / (float)total));
    }

    /// <summary>Ends the current riddle's countdown now (it is paid for); the box can be claimed.</summary>
    public void ImmediateGetReward()
    {
        if (GetLevelState(CurStageNum) != LevelState.OPENING)
        {
            return;
        }
        SetEndTime(CurStageNum, GlobalVars.TimeNow);
    }

    /// <summary>Gives the rewards of the current riddle's counted-down box and moves on to its next box.</summary>
    public void GetReward()
    {
        if (GetLevelState(CurStageNum) != LevelState.CAN_GET)
        {
            return;
        }
        foreach (var reward in GetNextBoxRewards())
        {
            switch (reward.Type)
            {
                case GameRewardType.Gold:
                    PaymentManager.CoinsEvent = "RiddleBox";
                    PaymentManager.GetInstance().AddCoins(reward.Value, false);
                    break;
                case GameRewardType.PetPoint:
                    PetManager.Singleton.AddPetPoint(reward.Value);
                    break;
                case GameRewardType.Item:
                    GameUserItemManager.ItemEvent = "RiddleBox";
                    GameUserItemManager.Instance.AddItem(reward.ItemId, reward.Value, reward.TimeLimit);
                    break;
            }
        }
        m_boxProgress[CurStageNum - 1]++;
        DB.SetIntArray("RiddleBoxProgress", m_boxProgress);
        DB.DeleteKey(EndTimeKey(CurStageNum));
        DB.Save();
    }

    #endregion

    #region Friends' help

    /// <summary>The friends who helped to cut a countdown: the senders of SendReduceRiddleTime messages.</summary>
    public List<CloudFriendData> GetHelpedFriends()
    {
        m_helpedFriends.Clear();
        m_helpedFriends.AddRange(GetHelpMessages().Select(p => CloudStore.Instance.GetFriend(p.FromUserId)).Where(p => p != null).Distinct());
        return m_helpedFriends;
    }

    /// <summary>The user ids of the friends whose help counts for the riddle (the message's data is its level).</summary>
    public HashSet<string> GetRecievedHelpFriends(int level)
    {
        return new HashSet<string>(GetHelpMessages().Where(p => p.MsgData == level.ToString()).Select(p => p.FromUserId));
    }

    private static IEnumerable<CloudMessageData> GetHelpMessages()
    {
        return CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType == KiiMsgType.SendReduceRiddleTime);
    }

    public int GetHelpFriendCount()
    {
        return m_helpedFriends.Count;
    }

    /// <summary>The table row of the current riddle.</summary>
    public RiddleData GetCurrentRuleData()
    {
        return m_datas[CurStageNum - 1];
    }

    #endregion
}
