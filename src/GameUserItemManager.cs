using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK.Wrapper;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The items the player owns. An item given with a time limit is kept apart from the plain stock
/// of the same item and leaves the bag when its time runs out (Update checks every tick and tells
/// OnItemTimeOut). Using an item takes the timed ones first. The bag is saved as JSON under
/// "UserItems".
/// </summary>
public class GameUserItemManager
{
    public enum UserItemType
    {
        Normal,
        Time,
    }

    /// <summary>
    /// One stock of an item: a plain one, or a timed one that lasts until EndTime (UTC).
    /// </summary>
    public class GameUserItem
    {
        public PurchasedItem Item;
        public int Count;
        public UserItemType Type;
        public DateTime EndTime = DateTime.MinValue;

        [JsonIgnore]
        public TimeSpan LeftTime
        {
            get { return EndTime - GlobalVars.TimeUtcNow; }
        }

        [JsonIgnore]
        public GameItem ItemData
        {
            get { return CapsConfig.GameItems[(int)Item]; }
        }
    }

    public static GameUserItemManager Instance { get; private set; }

    /// <summary>Where the next item change comes from, for analytics.</summary>
    public static string ItemEvent = string.Empty;

    /// <summary>Called with the timed items that have just run out.</summary>
    public event Action<List<GameUserItem>> OnItemTimeOut;

    private readonly List<GameUserItem> m_items;

    public GameUserItemManager()
    {
        Instance = this;
        var saved = DB.GetString("UserItems", string.Empty);
        m_items = string.IsNullOrEmpty(saved) ? new List<GameUserItem>() : JsonConvert.DeserializeObject<List<GameUserItem>>(saved);
    }

    /// <summary>How many of the item the player has, timed ones included.</summary>
    public int GetItemCount(PurchasedItem item)
    {
        return m_items.Where(p => p.Item == item).Sum(p => p.Count);
    }

    /// <summary>The player's stock of the item: the plain one, else a timed one, else an empty one.</summary>
    public GameUserItem GetItem(PurchasedItem item)
    {
        return m_items.FirstOrDefault(p => p.Item == item && p.Type == UserItemType.Normal)
            ?? m_items.FirstOrDefault(p => p.Item == item)
            ?? new GameUserItem { Item = item };
    }

    /// <summary>
    /// Adds items. With timeLimit (hours) they are timed: added to a running stock of the same
    /// item, whose time is then extended by the limit, or to a new one that ends after the limit.
    /// </summary>
    public void AddItem(PurchasedItem item, int count, int timeLimit = 0)
    {
        if (timeLimit > 0)
        {
            var timed = m_items.FirstOrDefault(p => p.Item == item && p.Type == UserItemType.Time);
            if (timed == null)
            {
                timed = new GameUserItem { Item = item, Type = UserItemType.Time, EndTime = GlobalVars.TimeUtcNow };
                m_items.Add(timed);
            }
            timed.Count += count;
            timed.EndTime = timed.EndTime.AddHours(timeLimit);
        }
        else
        {
            var plain = m_items.FirstOrDefault(p => p.Item == item && p.Type == UserItemType.Normal);
            if (plain == null)
            {
                plain = new GameUserItem { Item = item };
                m_items.Add(plain);
            }
            plain.Count += count;
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Item:Get:" + ItemEvent + ":" + item, count);
        }
        Save();
    }

    /// <summary>Uses items, the timed ones first; false, and nothing used, when the player has too few.</summary>
    public bool UseItem(PurchasedItem item, int count)
    {
        if (GetItemCount(item) < count)
        {
            return false;
        }
        int left = count;
        foreach (var stock in m_items.Where(p => p.Item == item).OrderBy(p => p.Type == UserItemType.Time ? 0 : 1).ToList())
        {
            int used = Math.Min(left, stock.Count);
            stock.Count -= used;
            left -= used;
            if (stock.Count == 0)
            {
                m_items.Remove(stock);
            }
            if (left == 0)
            {
                break;
            }
        }
        LocalUser.Current.GameStatistics.UsedItems[(int)item] += count;
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Item:Use:" + ItemEvent + ":" + item, count);
        }
        Save();
        return true;
    }

    /// <summary>The stocks shown in the bag, in item order, timed ones after the plain ones.</summary>
    public List<GameUserItem> GetBagItems()
    {
        return m_items.Where(p => p.Count > 0).OrderBy(p => p.Item).ThenBy(p => p.Type).ToList();
    }

    /// <summary>Removes the timed items whose time is over and tells OnItemTimeOut.</summary>
    public void Update()
    {
        var now = GlobalVars.TimeUtcNow;
        var timeOut = m_items.Where(p => p.Type == UserItemType.Time && p.EndTime <= now).ToList();
        if (timeOut.Count == 0)
        {
            return;
        }
        foreach (var item in timeOut)
        {
            m_items.Remove(item);
        }
        Save();
        Debug.Log("Items timed out: " + string.Join(",", timeOut.Select(p => p.Item.ToString()).ToArray()));
        if (OnItemTimeOut != null)
        {
            OnItemTimeOut(timeOut);
        }
    }

    void Save()
    {
        DB.SetString("UserItems", JsonConvert.SerializeObject(m_items));
    }
}
