using System;
using GameAnalyticsSDK.Wrapper;

/// <summary>
/// The player's hearts (lives). Entering a stage takes one, unless an unlimited-heart item is
/// running. Below the maximum one heart comes back every GetHeartInterval() seconds, counted from
/// GetHeartTime; reading HeartCount brings the count up to date. RefreshHeart, which the HUD calls
/// while it shows the hearts, also draws them there: the count, the time to the next heart, or the
/// "full" label. The count and the time are saved under "HeartCount" and "HeartTime".
/// </summary>
public static class HeartManager
{
    private const int HeartIntervalSeconds = 30 * 60;

    public static int MaxHeartCount = 5;
    /// <summary>Where the next heart change comes from, for analytics.</summary>
    public static string HeartEvent = string.Empty;

    private static bool s_loaded;
    private static int s_heartCount;
    private static DateTime s_heartTime;

    /// <summary>The hearts the player has now.</summary>
    public static int HeartCount
    {
        get
        {
            RecoverHearts();
            return s_heartCount;
        }
    }

    /// <summary>The UTC time from which the next heart is counted.</summary>
    public static DateTime GetHeartTime
    {
        get
        {
            RecoverHearts();
            return s_heartTime;
        }
    }

    /// <summary>The seconds it takes for one heart to come back.</summary>
    public static int GetHeartInterval()
    {
        return HeartIntervalSeconds;
    }

    /// <summary>Reads the hearts from the save; a new player starts with the maximum.</summary>
    public static void ReadHeart()
    {
        s_heartCount = DB.HasKey("HeartCount") ? DB.GetInt("HeartCount") : MaxHeartCount;
        s_heartTime = new DateTime(DB.GetLong("HeartTime", GlobalVars.TimeUtcNow.Ticks), DateTimeKind.Utc);
        s_loaded = true;
        RecoverHearts();
        Save();
    }

    /// <summary>Brings the hearts up to date and draws them on the HUD.</summary>
    public static void RefreshHeart()
    {
        RecoverHearts();
        if (HudManager.Instance == null)
        {
            return;
        }
        bool full = s_heartCount >= MaxHeartCount;
        HudManager.Instance.GetChildComponent<UILabel>("HeartCount").text = s_heartCount.ToString();
        var time = HudManager.Instance.GetChildComponent<UILabel>("HeartTime");
        time.gameObject.SetActive(!full);
        if (!full)
        {
            int left = HeartIntervalSeconds - (int)(GlobalVars.TimeUtcNow - s_heartTime).TotalSeconds;
            time.text = StringHelper.GetTimeCountDownString(left);
        }
        var max = HudManager.Instance.GetChildComponent<UILabel>("HeartMax");
        max.gameObject.SetActive(full);
        max.text = Localization.Get("HudHeartMax");
    }

    /// <summary>Gives back the hearts that the time since GetHeartTime has earned, up to the maximum.</summary>
    static void RecoverHearts()
    {
        if (!s_loaded)
        {
            return;
        }
        var now = GlobalVars.TimeUtcNow;
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = now;
            return;
        }
        int earned = (int)((now - s_heartTime).TotalSeconds / HeartIntervalSeconds);
        if (earned <= 0)
        {
            return;
        }
        s_heartCount = Math.Min(MaxHeartCount, s_heartCount + earned);
        s_heartTime = s_heartCount >= MaxHeartCount ? now : s_heartTime.AddSeconds(earned * HeartIntervalSeconds);
        Save();
    }

    public static void AddHeart()
    {
        AddHeart(1);
    }

    /// <summary>Adds hearts, up to the maximum.</summary>
    public static void AddHeart(int count)
    {
        RecoverHearts();
        s_heartCount = Math.Min(MaxHeartCount, s_heartCount + count);
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Heart:Add:" + HeartEvent, count);
        }
        Save();
    }

    /// <summary>Takes the heart a stage costs, unless an unlimited-heart item is running.</summary>
    public static void EnterStage()
    {
        if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_InfiniteHeart) > 0)
        {
            return;
        }
        RecoverHearts();
        if (s_heartCount <= 0)
        {
            return;
        }
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = GlobalVars.TimeUtcNow;
        }
        s_heartCount--;
        Save();
    }

    static void Save()
    {
        DB.SetInt("HeartCount", s_heartCount);
        DB.SetLong("HeartTime", s_heartTime.Ticks);
    }
}
