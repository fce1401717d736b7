using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily reward: one slot per day of the DailyRewards table, the ones collected marked, and
/// today's reward collected with GetBtn once a day. The rewards go round again after the last
/// day. LocalUser keeps the day of year it was last collected and how many were collected.
/// </summary>
public class UIDailyRewards : UIWindow
{
    private readonly List<GameRewards> m_rewards = new List<GameRewards>();
    private readonly List<Transform> m_days = new List<Transform>();
    private UIButton m_getBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        foreach (var row in TextTable.Singleton.GetTable("DailyRewards"))
        {
            m_rewards.Add(CapsConfig.TranslateStrToRewards(row[1]));
        }
        for (int i = 0; i < m_rewards.Count; i++)
        {
            m_days.Add(GetChildComponent<Transform>("Day" + (i + 1)));
        }
        m_getBtn = GetChildComponent<UIButton>("GetBtn");
        AddChildComponentMouseClick("GetBtn", OnGetReward);
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    private void Refresh()
    {
        int day;
        bool canGet = LocalUser.Current.CanGetDailyReward(out day);
        // Today's slot: the one waiting, or the one already collected today.
        int today = (canGet ? day : day - 1) % m_rewards.Count;
        for (int i = 0; i < m_days.Count; i++)
        {
            var rewards = m_rewards[i];
            if (rewards.Items.Count > 0)
            {
                UIMission.RefreshReward(m_days[i], rewards.Items[0]);
            }
            m_days[i].FindComponent<UILabel>("DayLabel").text = string.Format(Localization.Get("UIDailyRewardsDay"), i + 1);
            // The days of this round collected are ticked; today's slot is lit while it waits.
            m_days[i].FindComponent<UISprite>("Got").gameObject.SetActive(i < today || (i == today && !canGet));
            m_days[i].FindComponent<UISprite>("Today").gameObject.SetActive(i == today && canGet);
        }
        m_getBtn.isEnabled = canGet;
        GetChildComponent<UILabel>("GetBtnLabel").text = Localization.Get(canGet ? "UIDailyRewardsGet" : "UIDailyRewardsTomorrow");
    }

    private void OnGetReward()
    {
        int day;
        if (!LocalUser.Current.CanGetDailyReward(out day))
        {
            return;
        }
        int today = day % m_rewards.Count;
        LocalUser.Current.DailyGetRewardDay = GlobalVars.TimeNow.DayOfYear;
        LocalUser.Current.DailyRewardedDay = day + 1;
        DB.SetInt(DbKeys.DAILY_GET_REWARD_DAY, LocalUser.Current.DailyGetRewardDay);
        DB.SetInt(DbKeys.DAILY_REWARDED_DAY, LocalUser.Current.DailyRewardedDay);
        DB.Save();

        m_getBtn.isEnabled = false;
        PaymentManager.CoinsEvent = "DailyReward";
        GameUserItemManager.ItemEvent = "DailyReward";
        HudManager.Instance.SubmitRewards("DailyReward", "Day" + (today + 1));
        HudManager.Instance.PlayFlyRewards(m_rewards[today], m_days[today], () =>
        {
            if (LoginState.Instance.GetPopUpWindow() == this)
            {
                LoginState.Instance.ClosePopUpWindow();
            }
        });
        CloudLoginManager.Instance.UploadUserData();
    }
}
