using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

/// <summary>
/// Where the player is in the application: the login screen, the map or one of the level modes.
/// </summary>
public enum TAppFlow
{
    LoginScreen,
    Map,
    GameMode_Normal,
    GameMode_Riddle,
    GameMode_Challenge,
    RiddleScreen,
    ChallengeScreen,
}

/// <summary>
/// The steps of a new player's first session, each reported once per install.
/// </summary>
public enum StarterStep
{
    GameInited,
    Stage2Clicked,
    FinishComic,
    ShowChallengeNotice,
    ClickNoticeBtn,
    ShowChallengeUI,
    ClickStartBtn,
    StartChallenge,
}

/// <summary>
/// The game's shared state: the cameras, the current stage and flow, the player's settings, the
/// session's login figures and the clock. The clock starts at the device time when the game starts
/// and then follows the engine's real-time clock.
/// </summary>
public static class GlobalVars
{
    public static GameObject cameraGame;
    public static GameObject cameraUI;

    public static bool InitFinished;
    public static bool LowMemMode;
    public static bool IsLoading;
    public static bool LockBackButton;
    public static bool DeveloperMode;
    public static bool EditStageMode;
    public static bool DownloadConfigFinished;

    public static bool UseMusic = true;
    public static bool UseSFX = true;
    public static bool UseLevelCommmet = true;
    public static int UsePush = 1;

    public static TAppFlow CurAppFlow = TAppFlow.LoginScreen;
    public static int CurStageNum = 1;
    public static StageData CurStageData;
    public static int CurBlockerIndex;
    public static PurchasedItem UsingItem = PurchasedItem.None;
    /// <summary>The items picked on the stage info board for the next level, one a slot.</summary>
    public static PurchasedItem[] StartStageItem = { PurchasedItem.None, PurchasedItem.None, PurchasedItem.None };
    /// <summary>The start item granted for free by the gift video, or None.</summary>
    public static PurchasedItem FreeStartStageItem = PurchasedItem.None;

    public static int TotalFailedCount;
    public static int LocalTotalStageCount;
    public static int LastClientVersionNumber;
    public static bool VersionUp;
    public static int NeedSaveUserInfo;
    public static int NeedPlayArearTip;
    public static int HasComment;
    public static int ABTest;
    public static int JoinChallengeDays;
    public static int JoinChallengeTimes;
    public static int LastInvitedFriendsDay;
    public static int GiveFacebookGold;
    /// <summary>True from the moment the no-hearts window first counted this spell until a level is entered.</summary>
    public static bool NoMoreHeartState;

    public static AdsAdapter Ads;
    /// <summary>Seconds between two interstitial ads, set by RefreshADInterval.</summary>
    public static int ADInterval = 180;
    public static TDGAAccount TDAccount;

    public static int LoginTryCount;
    public static float LoginStartTime;
    public static float LoginFlowTime;
    public static int PlayDays;

    public static bool InMapFTUE;
    /// <summary>Windows waiting to pop up on the map, one at a time, when nothing else is open.</summary>
    public static Queue<UIWindow> InMapNeedPopWindowQueue = new Queue<UIWindow>();

    public static System.Random Seed = new System.Random();

    private static readonly object s_clockLock = new object();
    private static bool s_clockStarted;
    private static DateTime s_clockStartUtc;
    private static float s_clockStartRealtime;

    /// <summary>The current UTC time of the game's clock.</summary>
    public static DateTime TimeUtcNow
    {
        get
        {
            lock (s_clockLock)
            {
                if (!s_clockStarted)
                {
                    s_clockStarted = true;
                    s_clockStartUtc = DateTime.UtcNow;
                    s_clockStartRealtime = Time.realtimeSinceStartup;
                }
                return s_clockStartUtc.AddSeconds(Time.realtimeSinceStartup - s_clockStartRealtime);
            }
        }
    }

    /// <summary>The current local time of the game's clock.</summary>
    public static DateTime TimeNow
    {
        get { return TimeUtcNow.ToLocalTime(); }
    }

    /// <summary>The server's time; the game runs offline, so it is the game's own clock.</summary>
    public static DateTime ServerTime
    {
        get { return TimeNow; }
    }

    /// <summary>Queues a window to pop up on the map; a window already waiting is not queued twice.</summary>
    public static void SetPopWindowInMap(UIWindow window)
    {
        if (!InMapNeedPopWindowQueue.Contains(window))
        {
            InMapNeedPopWindowQueue.Enqueue(window);
        }
    }

    /// <summary>Called as a level starts: the player has hearts again, so a later no-hearts spell counts anew.</summary>
    public static void EnterGame()
    {
        NoMoreHeartState = false;
    }

    /// <summary>
    /// True while a festival runs, with the day it began. The festivals are the config's
    /// "FestivalDates" (comma-separated yyyy-MM-dd start days), each lasting "FestivalDays" days.
    /// </summary>
    public static bool IsFestival(out DateTime startDate)
    {
        startDate = DateTime.MinValue;
        var dates = CapsConfig.Instance.Config.GetStringValue("FestivalDates");
        int days = CapsConfig.Instance.Config.GetIntValue("FestivalDays");
        var now = TimeNow;
        foreach (var text in dates.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            DateTime start;
            if (DateTime.TryParse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out start) && now >= start && now < start.AddDays(days))
            {
                startDate = start;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the gap between interstitial ads: the server flag "ADInterval" when it gives one,
    /// otherwise the config's value.
    /// </summary>
    public static void RefreshADInterval()
    {
        int interval = ServerFlag.Instance != null ? ServerFlag.Instance.GetIntFlag("ADInterval") : 0;
        if (interval <= 0)
        {
            interval = CapsConfig.Instance.Config.GetIntValue("ADInterval");
        }
        ADInterval = interval;
    }

    /// <summary>Reports a step of the first session, once per install.</summary>
    public static void InvokeStarterStep(StarterStep step)
    {
        string key = "StarterStep_" + step;
        if (DB.GetInt(key) == 1)
        {
            return;
        }
        DB.SetInt(key, 1);
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Starter:" + step, Match3Application.Singleton.GetPlayTime());
        }
    }
}
