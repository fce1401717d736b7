using UnityEngine;

/// <summary>
/// Shown when the day's challenge has ended for a player with a rank: the rank and its reward
/// (coins, reputation and as many pet points, as UIChallengeRuleAndReward lists them). The get
/// button pays the reward once and drops the ended day's ranking.
/// </summary>
public class UIChallengeReward : UIWindow
{
    private int m_gold;
    private int m_reputation;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("GetBtn", OnGetReward);
    }

    public override void OnShow()
    {
        base.OnShow();
        int rank = RankManager.Singleton.MyRank;
        int rewardLimitRank, bigGold, bigReputation;
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, rank,
            out m_gold, out m_reputation, out rewardLimitRank, out bigGold, out bigReputation);
        GetChildComponent<UILabel>("RankTxt").text = string.Format(Localization.Get("UIChallengeRankRewardInfo"), rank);
        GetChildComponent<UILabel>("GoldTxt").text = m_gold.ToString();
        GetChildComponent<UILabel>("ReputationTxt").text = m_reputation.ToString();
        GetChildComponent<UILabel>("PetPointTxt").text = m_reputation.ToString();
    }

    private void OnGetReward()
    {
        if (m_gold > 0)
        {
            PaymentManager.CoinsEvent = "ChallengeRankReward";
            PaymentManager.GetInstance().AddCoins(m_gold, true);
        }
        if (m_reputation > 0)
        {
            PetManager.Singleton.AddPetPoint(m_reputation);
            CloudLoginManager.Instance.CurrentUser.ChallengeReputation += m_reputation;
            CloudLoginManager.Instance.UploadUserData();
        }
        m_gold = 0;
        m_reputation = 0;
        RankManager.Singleton.ClearCache();
        LoginState.Instance.ClosePopUpWindow();
    }
}
