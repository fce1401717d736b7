/*
 * Shows a notification's rewards as a row of slots and grants them when the middle button is
 * pressed. SetPushItem must run before that press: it stores the notification and fills m_list
 * with one slot per reward. The button handler walks the same rewards by index, so reward i flies
 * from slot i. Each reward is granted by type (coins, item or pet points) with optional analytics,
 * and the login popup closes two seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class UINoticeAlert : UIWindow
{
    /// <summary>
    /// Set by SetPushItem and read by the MidBtn handler.
    /// </summary>
    private NotificationManager.NotificationItem m_noticeItem;
    Transform m_item;
    /// <summary>
    /// Slot transforms: index 0 is the template Item1, and clones are appended when a notification
    /// has more rewards than slots.
    /// </summary>
    List<Transform> m_list = new List<Transform>();
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("MidBtn", delegate()
        {
            // Disabled before granting so further taps can't grant twice; nothing here re-enables
            // it.
            GetChildComponent<UIButton>("MidBtn").isEnabled = false;
            int count = 0;
            float totalTime = 0;
            foreach (var item in m_noticeItem.Rewards.Items)
            {
                if (item.Type == GameRewardType.Gold)
                {
                    PaymentManager.CoinsEvent = "Notice";
                    PaymentManager.GetInstance().AddCoins(item.Value);
                    totalTime = Mathf.Max(totalTime, HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_list[count], item.Value));
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", item.Value, "NoticeReward", "NoticeDay" + m_noticeItem.AlertDay);
                    }
                    TDGAVirtualCurrency.OnReward(item.Value, "NoticeReward");
                }
                else if (item.Type == GameRewardType.Item)
                {
                    GameUserItemManager.ItemEvent = "Notice";
                    GameUserItemManager.Instance.AddItem(item.ItemId, item.Value, item.TimeLimit);
                    HudManager.Instance.PlayFlyItem(item.ItemId, m_list[count], item.Value);
                    totalTime = Mathf.Max(totalTime, 1.5f);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        // Underscores are stripped from the item id for the analytics name, so
                        // Item_Hearts becomes ItemHearts.
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, item.ItemId.ToString().Replace("_", string.Empty), item.Value, "NoticeReward", "NoticeDay" + m_noticeItem.AlertDay);
                    }
                }
                else if (item.Type == GameRewardType.PetPoint)
                {
                    PetManager.Singleton.AddPetPoint(item.Value);
                    totalTime = Mathf.Max(totalTime, HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_list[count], item.Value));
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", item.Value, "NoticeReward", "NoticeDay" + m_noticeItem.AlertDay);
                    }
                }
                count++;
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("PushBackRewards");
            }
            // The close waits a fixed 2 seconds, letting the fly effects start from visible slots.
            Timer.AddDelayFunc(2f, () => { LoginState.Instance.ClosePopUpWindow(true); });
        });
        m_item = GetChildComponent<Transform>("Item1");
        m_list.Add(m_item);
    }
    public void SetPushItem(NotificationManager.NotificationItem notice)
    {
        m_noticeItem = notice;
        // All slots hide first, so slots left over from a longer earlier list stay hidden.
        foreach (var item in m_list)
        {
            item.gameObject.SetActive(false);
        }
        for (int i = 0; i < notice.Rewards.Items.Count; i++)
        {
            Transform item;
            // Clones the template when there are more rewards than slots.
            if (m_list.Count <= i)
            {
                item = UIToolkits.Instantiate(m_item.gameObject).transform;
                m_list.Add(item);
            }
            else
            {
                item = m_list[i];
            }
            item.gameObject.SetActive(true);
            // Slots are spaced 170 units to the right of the first: three rewards sit at x, x+170
            // and x+340.
            item.LocalPositionX(m_list[0].localPosition.x + 170 * i);
            if (notice.Rewards.Items[i].Type == GameRewardType.Gold)
            {
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = "BoxGold";
            }
            if (notice.Rewards.Items[i].Type == GameRewardType.Item)
            {
                // Item rewards use the item id's name as the sprite name.
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = notice.Rewards.Items[i].ItemId.ToString();
            }
            if (notice.Rewards.Items[i].Type == GameRewardType.PetPoint)
            {
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = "BoxPetPoint";
            }
            UIToolkits.FindComponent<UILabel>(item, "Num").text = notice.Rewards.Items[i].Value.ToString();
        }
        GetChildComponent<UILabel>("MessageLabel").text = notice.Content;
    }
}
