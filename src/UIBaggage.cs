/*
 * Shows the player's bag as a grid of item cards and lets the player inspect and use an item.
 * RefreshItems gets the bag list from GameUserItemManager. It reuses or clones card transforms
 * from a pool whose first entry is the scene template, and binds each card's click to open the
 * shared intro board for that item. The clicked item becomes m_currentItem, which both the Use
 * button and the once-a-second countdown in OnUpdate read. Using an item, or an item timing out
 * while the window is visible, rebuilds the grid through RefreshItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBaggage : UIWindow
{
    private UITweener m_introBoard;
    /// <summary>
    /// Item whose card was clicked last. It is set only in the card click handler and is read by
    /// UseItem and OnUpdate.
    /// </summary>
    private GameUserItemManager.GameUserItem m_currentItem;
    private List<GameUserItemManager.GameUserItem> m_bagItems;
    private UILabel m_timeCountDown;
    private float m_originTimeCountY;
    /// <summary>
    /// Timer value at the last countdown label update, used to limit updates to about one per
    /// second.
    /// </summary>
    private float m_lastupdatetime;

    /// <summary>
    /// Pool of card transforms. Index 0 is the scene card and the layout origin, later entries are
    /// clones, and the pool never shrinks.
    /// </summary>
    private List<Transform> m_items = new List<Transform>();

    public override void OnCreate()
    {
        m_items.Add(this.GetChildComponent<Transform>("ItemTrans"));
        m_introBoard = this.GetChildComponent<UITweener>("IntroBoard");
        m_timeCountDown = this.GetChildComponent<UILabel>("TimeCount");

        // Subscribed once at creation, so timeouts reach this window even while it is hidden; the
        // handler drops those.
        GameUserItemManager.Instance.OnItemTimeOut += Instance_OnItemTimeOut;
        UIToolkits.AddChildComponentMouseClick(
            m_introBoard.gameObject, () =>
            {
                // Clearing first keeps any earlier callback from firing when the reverse ends, and
                // the board is deactivated only after the closing tween finishes.
                m_introBoard.onFinished.Clear();
                m_introBoard.PlayReverse();
                EventDelegate.Set(m_introBoard.onFinished, () =>
                {
                    m_introBoard.gameObject.SetActive(false);
                });
            }
        );

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("UseBtn", () =>
        {
            UseItem();
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, () =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });

        // Captured once so each card click can offset the countdown label from a fixed base
        // instead of from its last position.
        m_originTimeCountY = m_timeCountDown.transform.localPosition.y;
    }

    private void Instance_OnItemTimeOut(List<GameUserItemManager.GameUserItem> timeOutItems)
    {
        // Hidden windows skip the rebuild, since OnShow refreshes the grid anyway.
        if (!Visible)
        {
            return;
        }

        RefreshItems();
    }

    public override void OnShow()
    {
        base.OnShow();

        RefreshItems();
        m_introBoard.gameObject.SetActive(false);

    }

    private void RefreshItems()
    {
        m_bagItems = GameUserItemManager.Instance.GetBagItems();

        // Every pooled card is hidden first, so cards beyond the new bag count stay hidden.
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < m_bagItems.Count; i++)
        {
            Transform item = null;
            // A clone is made only past index 0 while the pool is shorter than the bag. For
            // example, a pool of 1 with 3 items clones at i = 1 and i = 2, and each clone is
            // appended, so m_items[i] below is that clone.
            if (i > 0 && m_items.Count < m_bagItems.Count)
            {
                item = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(item);
            }

            GameUserItemManager.GameUserItem bindItem = m_bagItems[i];
            item = m_items[i];
            item.gameObject.SetActive(true);
            item.name = "Item" + i;
            // Three columns 150 apart and rows 200 down from the template. For example, i = 4 is
            // column 1, row 1, so it sits at x + 150 and y - 200.
            item.LocalPositionX(m_items[0].localPosition.x + (i % 3) * 150);
            item.LocalPositionY(m_items[0].localPosition.y - (i / 3) * 200);

            UIToolkits.FindComponent<UILabel>(item, "ItemName").text = Localization.Get("ItemName" + (int)m_bagItems[i].Item);
            UIToolkits.FindComponent<UILabel>(item, "ItemNum").text = "x" + bindItem.Count;
            if (bindItem.Type == GameUserItemManager.UserItemType.Time)
            {
                UIToolkits.FindComponent<UISprite>(item, "TimeItem").gameObject.SetActive(true);
            }
            else
            {
                UIToolkits.FindComponent<UISprite>(item, "TimeItem").gameObject.SetActive(false);
            }

            UIButton itemBtn = UIToolkits.FindComponent<UIButton>(item, "ItemBtn");
            itemBtn.normalSprite = m_bagItems[i].Item.ToString();

            // item and bindItem are declared inside the loop body, so each click handler captures
            // its own card and item.
            UIToolkits.AddChildComponentMouseClick(itemBtn.gameObject,
                () =>
                {
                    m_introBoard.transform.position = item.position;
                    UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemName").text = Localization.Get("ItemName" + (int)bindItem.Item);
                    UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemIntro").text = Localization.Get("Intro_" + bindItem.Item.ToString());
                    m_introBoard.gameObject.SetActive(true);
                    m_introBoard.onFinished.Clear();
                    m_introBoard.direction = AnimationOrTween.Direction.Forward;
                    // Resetting before playing forward restarts the open animation from its start,
                    // even if the board was closing.
                    m_introBoard.ResetToBeginning();
                    m_introBoard.PlayForward();
                    // Zeroing the last update time lets OnUpdate's one-second gate pass on the
                    // next frame, once more than a second has run since startup, so the new item's
                    // time shows without delay.
                    m_lastupdatetime = 0;
                    // The countdown appears only for items whose end time is set and still ahead;
                    // OnUpdate keys off this label's active state.
                    if (bindItem.EndTime != DateTime.MinValue && bindItem.LeftTime > TimeSpan.Zero)
                    {
                        m_timeCountDown.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_timeCountDown.gameObject.SetActive(false);
                    }

                    m_currentItem = bindItem;
                    // The default position is 20 lower, and it returns to the captured base only
                    // in the branch that shows the Use button.
                    m_timeCountDown.LocalPositionY(m_originTimeCountY - 20f);
                    // The Use button shows only for items usable in the bag while hearts are below
                    // the maximum. With full hearts it is hidden for every such item.
                    if (!(bindItem.ItemData.UseInBag))
                    {
                        UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(false);
                    }
                    else if (HeartManager.HeartCount != HeartManager.MaxHeartCount)
                    {
                        m_timeCountDown.LocalPositionY(m_originTimeCountY);
                        UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(true);
                    }
                    else
                    {
                        UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(false);
                    }

                });
        }

        if (m_bagItems.Count == 0)
        {
            GetChildComponent<Transform>("Empty").gameObject.SetActive(true);
        }
        else
        {
            GetChildComponent<Transform>("Empty").gameObject.SetActive(false);
        }
    }

    private void UseItem()
    {
        GameUserItemManager.ItemEvent = "Bag";
        GameUserItemManager.Instance.UseItem(m_currentItem.Item, 1);
        AudioController.Play("Purchase");

        // Only the two heart items have extra effects here; any other item is just consumed by the
        // call above.
        switch (m_currentItem.Item)
        {
            case PurchasedItem.Item_AddOneHeart:

                HeartManager.HeartEvent = "Bag";
                HeartManager.AddHeart(1);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1, "UseItem", "AddOnHeart");
                }

                break;

            case PurchasedItem.Item_Hearts:

                HeartManager.HeartEvent = "Bag";
                int hearts = HeartManager.HeartCount;
                HeartManager.AddHeart(6);
                if (GameEnviroment.Instance.EnableGA)
                {
                    // The hearts the six added up to the maximum.
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", (HeartManager.HeartCount - hearts), "UseItem", "Add5Heart");
                }

                break;
        }

        // Rebuilds the grid so the lowered count, or a used-up item, is shown.
        RefreshItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_timeCountDown.gameObject.activeSelf)
        {
            if (Timer.GetSysTimeSinceStartUp() - m_lastupdatetime > 1f)
            {
                m_lastupdatetime = Timer.GetSysTimeSinceStartUp();
                // The localized ItemTimeOut text is a format string whose first slot takes the
                // remaining time of the clicked item.
                m_timeCountDown.text = string.Format(Localization.Get("ItemTimeOut"), GetTimeCountDownString(m_currentItem.LeftTime));
            }
        }
    }

    /// <summary>
    /// Formats remaining time. Days are shown with their hours and minutes, e.g. 2 days 0 hours as
    /// "2d 0h 0min". Under a minute shows "1Min", and zero or negative time gives an empty string.
    /// </summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        // Chinese passes to StringHelper. Other languages show the largest nonzero unit and the
        // smaller units down to minutes; for example, 1 hour 5 minutes gives 1, TxtHours, a space,
        // 5 and TxtMin.
        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            return StringHelper.GetTimeCountDownString(span);
        }
        else
        {
            if (span.Days > 0)
            {
                return span.Days + Localization.Get("TxtDays") + " " + span.Hours + Localization.Get("TxtHours") + " " + span.Minutes + Localization.Get("TxtMin");
            }
            else if (span.Hours > 0)
            {
                return span.Hours + Localization.Get("TxtHours") + " " + span.Minutes + Localization.Get("TxtMin");
            }
            else if (span.Minutes > 0)
            {
                return span.Minutes + Localization.Get("TxtMin");
            }
            else if (span.Seconds > 0)
            {
                return "1Min";
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
