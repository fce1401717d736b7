using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local notifications that call a player back. On quit PushNotification schedules one on the
/// phone for each row of the Notification table, AlertDay days later, and keeps the time the
/// player left. On the next start GetPushType tells whether one of them has shown since (the
/// latest one reached); RemovePushBackFlag then pops it in the game, where its rewards are granted
/// once, and forgets it. The game's own subclass decides how a popped notification is shown.
/// </summary>
public class NotificationManager
{
    /// <summary>Why the player came back: not through a notification, or through a call-back one.</summary>
    public enum NotificationType
    {
        None,
        PushBack,
    }

    /// <summary>One call-back notification: the day it shows, its text and the rewards it brings.</summary>
    public class NotificationItem
    {
        public int AlertDay;
        public string Content;
        public GameRewards Rewards;
    }

    private const string BridgeClass = "org.roid.sharp.ILBridge";
    /// <summary>The save key of the time (ticks) the notifications were scheduled.</summary>
    private const string PushBackTimeKey = "PushBackTime";

    public static NotificationManager Singleton { get; private set; }

    private readonly List<NotificationItem> m_items = new List<NotificationItem>();
    private NotificationItem m_pushBackItem;

    public NotificationManager()
    {
        Singleton = this;
        // Rows: the day it shows, the text's localization key, the rewards.
        foreach (var row in TextTable.Singleton.GetTable("Notification"))
        {
            NotificationItem item = new NotificationItem();
            item.AlertDay = row[0].ToInt();
            item.Content = Localization.Get(row[1].Trim());
            item.Rewards = CapsConfig.TranslateStrToRewards(row.Length > 2 ? row[2] : string.Empty);
            m_items.Add(item);
        }
        m_items.Sort((a, b) => a.AlertDay.CompareTo(b.AlertDay));
    }

    /// <summary>Schedules every notification on the phone and keeps the time the player left.</summary>
    public void PushNotification()
    {
        RemoveAllLocalNotifications();
        DateTime now = GlobalVars.TimeNow;
        AndroidJavaClass bridge = new AndroidJavaClass(BridgeClass);
        for (int i = 0; i < m_items.Count; i++)
        {
            long seconds = (long)TimeSpan.FromDays(m_items[i].AlertDay).TotalSeconds;
            bridge.CallStatic("addLocalNotification", i, seconds, m_items[i].Content);
        }
        DB.SetLong(PushBackTimeKey, now.Ticks);
        DB.Save();
        Debug.Log("Notifications scheduled: " + m_items.Count);
    }

    /// <summary>
    /// PushBack when a notification has shown since the player left (the latest one reached by
    /// now), otherwise None.
    /// </summary>
    public NotificationType GetPushType()
    {
        m_pushBackItem = null;
        if (!DB.HasKey(PushBackTimeKey))
        {
            return NotificationType.None;
        }
        int days = (int)(GlobalVars.TimeNow - new DateTime(DB.GetLong(PushBackTimeKey))).TotalDays;
        foreach (var item in m_items)
        {
            if (item.AlertDay <= days)
            {
                m_pushBackItem = item;
            }
        }
        return m_pushBackItem == null ? NotificationType.None : NotificationType.PushBack;
    }

    /// <summary>Pops the notification the player came back through, once, and forgets it.</summary>
    public void RemovePushBackFlag()
    {
        DB.DeleteKey(PushBackTimeKey);
        if (m_pushBackItem != null && m_pushBackItem.Rewards.Items.Count > 0)
        {
            DoPopNotification(m_pushBackItem);
        }
        m_pushBackItem = null;
    }

    /// <summary>Cancels the notifications still waiting on the phone; the player is back.</summary>
    public void RemoveAllLocalNotifications()
    {
        AndroidJavaClass bridge = new AndroidJavaClass(BridgeClass);
        bridge.CallStatic("cancelAllLocalNotifications");
        DB.DeleteKey(PushBackTimeKey);
    }

    /// <summary>Shows a notification the player came back through; the subclass shows its rewards.</summary>
    protected virtual void DoPopNotification(NotificationItem item)
    {
        Debug.Log("Notification popped: day " + item.AlertDay + " " + item.Content);
    }
}
