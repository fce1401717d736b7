using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The achievements: their table (Archivement), what the player has counted towards them and
/// which targets were claimed. The board reports broken blocks through AddEatBlock; stages,
/// stars, pets and challenges are read from the player's data. RefreshArchivement recounts them
/// and tells, by a notice, of each achievement that has become claimable; Update recounts when
/// blocks were broken or the stages or stars changed, and passes the same progress on to the
/// mission. The claimed targets and block counts are kept in the save.
/// </summary>
public class ArchivementManager
{
    private const string ClaimedKey = "ArchivementClaimed";
    private const string EatBlocksKey = "ArchivementEatBlocks";

    public static ArchivementManager Instance { get; private set; }

    /// <summary>True once the table and the saved progress are loaded; the loading waits for it.</summary>
    public static bool isInitFinished;

    public List<ArchivementData> ArchivementList = new List<ArchivementData>();

    /// <summary>Blocks broken, by colour.</summary>
    private readonly Dictionary<int, int> m_eatBlocks = new Dictionary<int, int>();
    private bool m_needRefresh;
    /// <summary>False until the first recount, whose claimable achievements get no notice.</summary>
    private bool m_refreshed;
    private int m_lastFinishedStageCount = -1;
    private int m_lastStars = -1;
    private int m_lastRiddleStars = -1;

    public ArchivementManager()
    {
        Instance = this;
        // Rows: id, tab, what it counts, block colour, targets, one reward a target, image, whether
        // the count is shown.
        foreach (var row in TextTable.Singleton.GetTable("Archivement"))
        {
            ArchivementData data = new ArchivementData();
            data.id = row[0].Trim();
            data.type = (ArchivementType)Enum.Parse(typeof(ArchivementType), row[1].Trim());
            data.countType = (ArchivementData.CountType)Enum.Parse(typeof(ArchivementData.CountType), row[2].Trim());
            data.param = row[3].Trim().Length > 0 ? (int)Enum.Parse(typeof(TBlockColor), row[3].Trim()) : 0;
            data.targets = row[4].Split(',').Select(p => p.ToInt()).ToList();
            data.rewards = CapsConfig.TranslateStrToRewards(row[5]);
            data.targetImg = row[6].Trim();
            data.showProgress = row[7].ToInt() == 1;
            ArchivementList.Add(data);
        }

        // Saved as "id:claimed targets" and "colour:count", comma-separated.
        foreach (var pair in ReadPairs(ClaimedKey))
        {
            var data = ArchivementList.Find(p => p.id == pair.Key);
            if (data == null)
            {
                continue;
            }
            if (pair.Value.ToInt() >= data.targets.Count)
            {
                data.currentProgress = data.targets.Count - 1;
                data.state = ArchivementState.Finished;
            }
            else
            {
                data.currentProgress = pair.Value.ToInt();
            }
        }
        foreach (var pair in ReadPairs(EatBlocksKey))
        {
            m_eatBlocks[pair.Key.ToInt()] = pair.Value.ToInt();
        }
        isInitFinished = true;
    }

    private static IEnumerable<KeyValuePair<string, string>> ReadPairs(string key)
    {
        foreach (var entry in DB.GetString(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Split(':');
            yield return new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : "0");
        }
    }

    /// <summary>Counts broken blocks of a colour, for the achievements and the mission.</summary>
    public void AddEatBlock(TBlockColor color, int count)
    {
        int have;
        m_eatBlocks.TryGetValue((int)color, out have);
        m_eatBlocks[(int)color] = have + count;
        m_needRefresh = true;
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.EatBlock, count, (int)color);
        }
    }

    /// <summary>Recounts every achievement and gives a notice for each that became claimable.</summary>
    public void RefreshArchivement()
    {
        foreach (var data in ArchivementList)
        {
            data.getNum = GetCount(data);
            if (data.state == ArchivementState.Finished)
            {
                continue;
            }
            var oldState = data.state;
            data.state = data.getNum >= data.targets[data.currentProgress] ? ArchivementState.CanGetReward : ArchivementState.Doing;
            if (m_refreshed && oldState != ArchivementState.CanGetReward && data.state == ArchivementState.CanGetReward
                && InGameNoticeManager.Instance != null)
            {
                InGameNoticeManager.Instance.AddArchivementNotice(data);
            }
        }
        m_refreshed = true;
        if (m_needRefresh)
        {
            m_needRefresh = false;
            DB.SetString(EatBlocksKey, string.Join(",", m_eatBlocks.Select(p => p.Key + ":" + p.Value).ToArray()));
        }
    }

    private int GetCount(ArchivementData data)
    {
        LocalUser user = LocalUser.Current;
        switch (data.countType)
        {
            case ArchivementData.CountType.EatBlock:
                int count;
                m_eatBlocks.TryGetValue(data.param, out count);
                return count;
            case ArchivementData.CountType.PassStage:
                return user.FinishedStageCount;
            case ArchivementData.CountType.Stars:
                return user.StageStars.Sum() + user.RiddleStars.Sum();
            case ArchivementData.CountType.OwnPet:
                return PetManager.Singleton != null ? PetManager.Singleton.MyPets.Count : 0;
            case ArchivementData.CountType.PassChallenge:
                return user.HasPassedChallenge.Count(p => p > 0);
        }
        return 0;
    }

    /// <summary>
    /// Claims the reward of the achievement's current target: true, with the reward, when it was
    /// claimable. Coins and pet points are granted here, an item by the caller. The next target
    /// becomes current, or the achievement is finished after its last.
    /// </summary>
    public bool GetArchivementReward(string id, out GameRewards.RewardValue rewardValue)
    {
        rewardValue = null;
        var data = ArchivementList.Find(p => p.id == id);
        if (data == null || data.state != ArchivementState.CanGetReward)
        {
            return false;
        }
        rewardValue = data.rewards.Items[data.currentProgress];
        if (rewardValue.Type == GameRewardType.Gold)
        {
            PaymentManager.GetInstance().AddCoins(rewardValue.Value);
        }
        else if (rewardValue.Type == GameRewardType.PetPoint)
        {
            PetManager.Singleton.AddPetPoint(rewardValue.Value);
        }

        int claimed;
        if (data.currentProgress < data.targets.Count - 1)
        {
            data.currentProgress++;
            data.state = data.getNum >= data.targets[data.currentProgress] ? ArchivementState.CanGetReward : ArchivementState.Doing;
            claimed = data.currentProgress;
        }
        else
        {
            data.state = ArchivementState.Finished;
            claimed = data.targets.Count;
        }
        var saved = ReadPairs(ClaimedKey).Where(p => p.Key != data.id).Select(p => p.Key + ":" + p.Value).ToList();
        saved.Add(data.id + ":" + claimed);
        DB.SetString(ClaimedKey, string.Join(",", saved.ToArray()));
        DB.Save();
        return true;
    }

    /// <summary>
    /// Recounts when blocks were broken or the stages or stars changed since the last look, and
    /// reports the stages passed and the riddle stars to the mission.
    /// </summary>
    public void Update()
    {
        LocalUser user = LocalUser.Current;
        int stars = user.StageStars.Sum();
        int riddleStars = user.RiddleStars.Sum();
        bool changed = user.FinishedStageCount != m_lastFinishedStageCount || stars != m_lastStars || riddleStars != m_lastRiddleStars;
        if (changed && MissionManager.Instance != null)
        {
            MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.PassStage, user.FinishedStageCount);
            MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.RiddleStar, riddleStars);
        }
        m_lastFinishedStageCount = user.FinishedStageCount;
        m_lastStars = stars;
        m_lastRiddleStars = riddleStars;
        if (changed || m_needRefresh)
        {
            RefreshArchivement();
        }
    }
}
