/*
 * Boots the match-3 game and keeps its app-wide services running: a single instance sets up
 * cameras and UI roots in Init, then starts the LoadingRes coroutine. That coroutine moves through
 * numbered steps, raising the loading bar after each one. Along the way it creates the managers,
 * copies saved values from DB into LocalUser and GlobalVars, logs in, picks the ad adapter,
 * switches to the Login state, and finally either enters the game or shows the login window. Once
 * m_bLoadingFinished is set, DoFixedUpdate starts ticking the managers each fixed step. The pause
 * and quit hooks save statistics and pass pause and resume on to audio, social login and ads.
 */
using System;
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;
using System.Text;
using UnityEngine.SceneManagement;
using BestHTTP;
using GameAnalyticsSDK.Wrapper;
using System.Linq;
/// <summary>
/// Delegate type with no parameters and no return value.
/// </summary>
public delegate void StarterEventHandler();
public class Match3Application : BaseApplication
{
    /// <summary>
    /// 单例也仅从基类继承
    /// </summary>
    public static new Match3Application Singleton
    {
        get;
        private set;
    }
    /// <summary>
    /// Last percentage, from 0 to 100, passed to SetLoadingProgress, so other code can read loading
    /// progress without a reference to the application.
    /// </summary>
    public static float LoadingProgress
    {
        get;
        set;
    }

    /// <summary>
    /// Cached game-area object. LoadGameArea creates it once and returns the same object on later
    /// calls.
    /// </summary>
    private GameObject m_gameArea = null;
    public GameObject m_loadingHead;
    public UISprite m_loadingBar;

    public GameObject m_firstTimeLabel;

    public GameObject ClipRoot;

    /// <summary>
    /// Set only at the very end of LoadingRes. DoFixedUpdate returns early until it is true, so
    /// managers created during loading are not ticked before loading has finished.
    /// </summary>
    protected bool m_bLoadingFinished = false;
    public bool LoadingFinished
    {
        get { return m_bLoadingFinished; }
        private set { }
    }

    /// <summary>
    /// Progress marker for LoadLocalData. If that method throws, the catch in LoadingRes sends this
    /// number in its analytics event, which shows how far the read got.
    /// </summary>
    private int loadLocalDataStep;
    protected static int loadingTick;

    /// <summary>
    /// Enforces one instance: the first construction sets Singleton, and any later construction
    /// throws before CalcWH runs.
    /// </summary>
    public Match3Application()
    {
        if (Match3Application.Singleton == null)
        {
            Match3Application.Singleton = this;
        }
        else
        {
            throw new Exception();
        }

        CalcWH();
    }

    #region States
    /// <summary>
    /// Maps a StateEnum value to its state object: Login and Game get their default
    /// implementations, and any other value yields null.
    /// </summary>
    protected override State DoCreateState(int statEnum)
    {
        switch ((StateEnum)statEnum)
        {
            case StateEnum.Login:
                return new LoginStateDefaultImpl();
            case StateEnum.Game:
                return new GameStateDefaultImpl();
            default:
                return null;
        }
    }
    #endregion

    protected virtual void ExceptionProcessor(Exception e)
    {
        Debug.LogError("[Application Update] " + e.Message + " " + e.StackTrace);
    }

    /// <summary>
    /// The early return keeps the per-step updates idle during loading. Several managers are
    /// null-checked because LoadingRes creates them only when FastEnter is off (CloudStore,
    /// ArchivementManager, RankManager) or creates them in separate paths. GameUserItemManager and
    /// InGameNoticeManager are created unconditionally in loading step 13, so they are not checked.
    /// </summary>
    protected override void DoFixedUpdate() 
    {
        base.DoFixedUpdate();

        if (!m_bLoadingFinished)
        {
            return;
        }
        
        GameUserItemManager.Instance.Update();
        PaymentManager.GetInstance().Update();
        if (CloudStore.Instance != null)
        {
            CloudStore.Instance.Update();
        }
        if (ArchivementManager.Instance != null)
        {
            ArchivementManager.Instance.Update();
        }
        InGameNoticeManager.Instance.Update();
        if (RankManager.Singleton != null)
        {
            RankManager.Singleton.Update();
        }
        WindowHelper.Update();
        if (SocialLoginManager.Instance != null)
        {
            SocialLoginManager.Instance.Update();
        }
        if (HudManager.Instance != null)
        {
            HudManager.Instance.Update();
        }
    }

    #region Init
    public override void Init()
    {
        base.Init();

        // The two cameras are stored globally. LoadGameArea later parents the background dust
        // under GlobalVars.cameraGame.
        GlobalVars.cameraGame = GameObject.Find("NGUIRootGameArea/Camera");
        GlobalVars.cameraUI = GameObject.Find("NGUIRootUI/CameraUI");

        var loadingPanel = GameObject.Find("LoadingPanel");
        // Scales the loading panel to screen height against a 1136-pixel design height. For
        // example, a height of 1136 gives scale 1, and 1704 gives 1.5. Z stays 1.
        var loadingPanelScaleFactor = BaseApplication.BaseSingleton.Height / 1136.0f;
        loadingPanel.transform.localScale = new Vector3(loadingPanelScaleFactor, loadingPanelScaleFactor, 1);
        Application.runInBackground = true;

        new UIWindowManager();
        new TextTable();
        new UIDrawer();

        // Both loading-bar references must be assigned before StartCoroutine below. Unity runs a
        // coroutine synchronously up to its first yield, so SetLoadingProgress(0) runs inside that
        // call and reads m_loadingBar.
        m_loadingHead   = GameObject.Find("LoadingHead");
        m_loadingBar    = GameObject.Find("LoadingBar").GetComponent<UISprite>();

        GameEnviroment.Instance.ChannelName = GameEnviroment.Instance.GetChannelName();
        Debug.Log("ChannelName = " + GameEnviroment.Instance.ChannelName);
	
        Debug.Log("Sys Mem = " + SystemInfo.systemMemorySize);

        m_startAppTime = Time.realtimeSinceStartup;

        // The encrypted field names are registered before the loading coroutine starts. The
        // coroutine's reads and writes of Coins, PetPoint and the stage counts then go through
        // that registration.
        DB.InitEncryptionField(new string[] { "Coins", "StageAvailableCount", "FinishedStageCount", "PetPoint", "CurMission", "CurMissionProgress"});
        
        StartCoroutine(LoadingRes("a", "b"));

        // A clip UI root is created from a prefab. Its height settings are then copied from the
        // game-area root so that both roots scale content the same way.
        ClipRoot = (GameObject)Instantiate(Resources.Load("StartObjects/NGUIClip"));
        var ngui = GameObject.Find("NGUIRootGameArea");
        var root = ngui.GetComponent<UIRoot>();
        var clipRoot = ClipRoot.GetComponent<UIRoot>();
        clipRoot.manualHeight = root.manualHeight;
        clipRoot.maximumHeight = root.maximumHeight;
        clipRoot.minimumHeight = root.minimumHeight;
        
        Instantiate(Resources.Load("StartObjects/AudioController"));
    }

    /// <summary>
    /// 创建初级化完成后。
    /// </summary>
    public virtual void OnInit()
    {
    }

    /// <summary>
    /// Builds the color mask and the HUD under the UI center anchor. Position and scale are reset
    /// after parenting because assigning transform.parent keeps the world transform. The mask is
    /// passed to CameraEffectManager, and the HUD manager is created last, after its prefab exists.
    /// </summary>
    public virtual void EnterLoading()
    {
        var uiRoot = GameObject.Find("NGUIRootUI/CenterAnchor");

        GameObject colorMaskPrefab = Resources.Load("StartObjects/ColorMaskSprite") as GameObject;
        GameObject colorMask = Instantiate(colorMaskPrefab);
        colorMask.transform.parent = uiRoot.transform;
        colorMask.transform.localPosition = new Vector3(0, 0, 0);
        colorMask.transform.localScale = new Vector3(1, 1, 1);
        colorMask.name = "ColorMaskSprite";
        CameraEffectManager.Singleton.SetColorMask(colorMask.GetComponent<UISprite>());

        GameObject hudPrefab = Resources.Load("UIPerfab/UIHud") as GameObject;
        GameObject hud = Instantiate(hudPrefab);
        hud.transform.parent = uiRoot.transform;
        hud.transform.localPosition = new Vector3(0, 0, 0);
        hud.transform.localScale = new Vector3(1, 1, 1);
        hud.name = "UIHud";
        new CookyHudManager();
    }
    #endregion

    /// <summary>
    /// Quit work is skipped until GlobalVars.InitFinished is set, so a quit during loading touches
    /// none of the game data.
    /// </summary>
    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
        
        if (!GlobalVars.InitFinished)
        {
            return;
        }

        // A quit with zero hearts changes the pay score. It also counts a missed chance to use
        // something: a heart item if either heart item is owned, otherwise coins if the balance is
        // greater than the price of one heart item.
        if (HeartManager.HeartCount == 0)
        {
            LocalUser.Current.ChangePayScore(PayScores.NoHeartQuit);
            if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
            {
                ++LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart;
            }
            else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
            {
                ++LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart;
            }
        }

        // A push notification is scheduled only when the saved UsePush setting, loaded in
        // LoadLocalData, equals 1.
        if (GlobalVars.UsePush == 1)
        {
            if (NotificationManager.Singleton != null)
            {
                NotificationManager.Singleton.PushNotification();
            }
        }
        if (LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
        {
            LocalUser.Current.GameStatistics.Save();
        }

        // The ad SDK is notified only when the active adapter is the LandeTro one.
        if (GlobalVars.Ads is LandeTroAdapter)
        {
            MBSingleton<LandeTroADS>.Instance.onDestory();
        }
    }

    /// <summary>
    /// Like quit, this does nothing before init finishes. On pause the order is ads, statistics
    /// save, audio, then social login. Resume runs the reverse order: social login, audio, then
    /// ads.
    /// </summary>
    public override void OnApplicationPause(bool bPause)
    {
        base.OnApplicationPause(bPause);

        if (!GlobalVars.InitFinished)
        {
            return;
        }

        Debug.Log("App Paused = " + bPause);

        if (bPause)
        {
            if (GlobalVars.Ads is LandeTroAdapter)
            {
                MBSingleton<LandeTroADS>.Instance.onPause();
            }
            LocalUser.Current.GameStatistics.Save();
            // The argument 1 passed to PauseAll here matches the UnpauseAll(1) call on resume.
            AudioController.PauseAll(1);
            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnPause();
            }
        }
        else
        {
            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnResume();
            }
            AudioController.UnpauseAll(1);
            if (GlobalVars.Ads is LandeTroAdapter)
            {
                MBSingleton<LandeTroADS>.Instance.onResume();
            }
        }
    }
    
    /// <summary>
    /// Records one use of an item. "None" is logged as an error and dropped.
    /// </summary>
    public void SubmitUseItemData(string itemName)
    {
        if (itemName == "None")
        {
            Debug.LogError("Item None");
            return;
        }

        //TGA 关卡道具使用
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            // In challenge and riddle flows the item name gets a mode prefix, so the same item is
            // counted separately per mode. For example, "Hammer" in a challenge becomes
            // "Challenge_Hammer".
            TDGAItem.OnUse("Challenge_" + itemName, 1);
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            TDGAItem.OnUse("Riddle_" + itemName, 1);
        }
        else
        {
            TDGAItem.OnUse(itemName, 1);
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            // Builds the stage label. Stage 12 gives "12Stage", so the first-use event reads
            // "FirstUseItem:12Stage".
            string levelName = string.Format("{0}Stage", GlobalVars.CurStageNum);
            int itemUseCount = DB.GetInt("UsedItemCount", 0);
            // The first-use event fires only while the stored counter is still 0. Because the
            // counter is incremented right after, later uses send no event unless the DB key is
            // cleared.
            if (itemUseCount == 0)
            {
                GA_Wrapper.AddDesignEvent("FirstUseItem:" + levelName, GetPlayTime());
            }
            DB.SetInt("UsedItemCount", itemUseCount + 1);
        }
    }

    

    /// <summary>
    /// Copies saved values into the runtime model in a fixed order. Missing keys are first seeded
    /// with defaults, then everything is read into LocalUser, GlobalVars, ChallengeManager and
    /// HeartManager, with loadLocalDataStep marking progress. It reads CapsConfig.TotalStageCount
    /// and CapsConfig.Instance, so it must run after CapsConfig is built, as LoadingRes does.
    /// </summary>
    public virtual void LoadLocalData()
    {
        try
        {
            // ServerFlag is constructed only for its side effects. A failure there is logged and
            // the rest of the load continues.
            ServerFlag _ = new ServerFlag();
        }
        catch (Exception e)
        {
            Debug.LogError("1:" + e);
        }
        if (LocalUser.Current == null)
        {
            Debug.LogError("2:LocalUser.Current is null");
        }

        // If the Facebook SDK is not initialized, a non-empty stored "FBToken" is copied to
        // "savedtoken".
        if (Facebook.Unity.FB.IsInitialized == false)
        {
            if (DB.HasKey("FBToken"))
            {
                var token = DB.GetString("FBToken");
                if (string.IsNullOrEmpty(token) == false)
                {
                    DB.SetString("savedtoken", token);
                }
            }
        }

        // A kiitoken shorter than 60 characters, under the LandeTro server type, is moved to
        // "savedtoken" and removed. The in-memory token is cleared so it is fetched again.
        if (DB.HasKey("kiitoken") && CloudInitializing.Instance != null && DB.GetString("kiitoken").Length < 60 && CloudInitializing.Instance.ServerType == CloudServerType.LandeTro)
        {
            DB.SetString("savedtoken", DB.GetString("kiitoken"));
            DB.DeleteKey("kiitoken");
            CloudInitializing.Instance.Token = null;
        }

        loadLocalDataStep = 1;
        // Each default is written only when its key is missing, so values already saved are never
        // overwritten here. StageAvailableCount is seeded from the in-memory LocalUser value
        // rather than from a constant.
        if (!DB.HasKey(DbKeys.HAS_BUY_START_PACK)) { DB.SetInt(DbKeys.HAS_BUY_START_PACK, 0); }
        if (!DB.HasKey("HasBuySalePackage")) { DB.SetInt("HasBuySalePackage", 0); }
        if (!DB.HasKey("LastShowSalePackageDay")) { DB.SetInt("LastShowSalePackageDay", 0); }
        if (!DB.HasKey("LastConfigDownloadDay")) { DB.SetInt("LastConfigDownloadDay", 0); }
        if (!DB.HasKey("UsePush")) { DB.SetInt("UsePush", 1); }
        if (!DB.HasKey("HasGiveFacebookGold")) { DB.SetInt("HasGiveFacebookGold", 0); }
        if (!DB.HasKey("StageAvailableCount")) { DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount); }
        if (!DB.HasKey("HasPay5MoreStepWithMoney")) { DB.SetInt("HasPay5MoreStepWithMoney", 0); }
        if (!DB.HasKey("ChallengeDay")) { DB.SetInt("ChallengeDay", 0); }

        if (!DB.HasKey("Reputation")) { DB.SetInt("Reputation", 0); }
        if (!DB.HasKey("PetPoint")) { DB.SetInt("PetPoint", 0); }
        if (!DB.HasKey("Sentiment")) { DB.SetInt("Sentiment", 0); }
        if (!DB.HasKey("DisplayName")) { DB.SetString("DisplayName", "User"); }
        if (!DB.HasKey("LocalHead")) { DB.SetInt("LocalHead", 1); }
        if (!DB.HasKey("ChallengeTakePetCount")) { DB.SetInt("ChallengeTakePetCount", 1); }
        if (!DB.HasKey("NeedSaveUserInfo")) { DB.SetInt("NeedSaveUserInfo", 0); }
        if (!DB.HasKey("GameStatistics")) { DB.SetString("GameStatistics", string.Empty); }
        if (!DB.HasKey("SentimentChance")) { DB.SetInt("SentimentChance", 3); }
        if (!DB.HasKey("RollbackVersion")) { DB.SetInt("RollbackVersion", GameEnviroment.Instance.clientVersionNumber); }
        if (!DB.HasKey("GuideRewardLevel")) { DB.SetInt("GuideRewardLevel", 0); }
        
        // The previous build's stage total is read before the save further down overwrites it with the current
        // total. With no stored value, it equals the current total.
        int lastTotalStageCount = DB.GetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);
        loadLocalDataStep = 2;
        // This read happens after the seeding above, so StageAvailableCount always finds a key.
        LocalUser.Current.StageAvailableCount = DB.GetInt(DbKeys.STAGE_AVAILABLE_COUNT);
        
        LocalUser.Current.FinishedStageCount = DB.GetInt(DbKeys.FINISHED_STAGE_COUNT);
        GlobalVars.TotalFailedCount = DB.GetInt("TotalFailedCount");

        loadLocalDataStep = 3;
        // Clamps the unlocked stage to the range 1..TotalStageCount. A stored 0 becomes 1, and a
        // stored 250 with 200 stages becomes 200.
        if (LocalUser.Current.StageAvailableCount == 0)//第一关
        {
            LocalUser.Current.StageAvailableCount = 1;
        }
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
        {
            LocalUser.Current.StageAvailableCount = CapsConfig.TotalStageCount;
        }

        loadLocalDataStep = 4;
        GlobalVars.LocalTotalStageCount = lastTotalStageCount;
        // Flags a version-up when the player had finished every stage of the previous build and
        // the new build has more. For example, finished 200 with an old total of 200 and a new
        // total of 240 sets VersionUp.
        if (LocalUser.Current.FinishedStageCount == lastTotalStageCount &&
            CapsConfig.TotalStageCount > lastTotalStageCount)
        {
            GlobalVars.VersionUp = true;
        }
        // Play resumes at the highest unlocked stage.
        LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
        PaymentManager.PurchaseInTotal = DB.GetFloat("PurchaseInTotal");
        // Stage stars and scores are read as arrays sized to the current total stage count. The
        // riddle arrays are sized to three times RiddleManager.MAX_LEVEL.
        LocalUser.Current.StageStars = DB.GetIntArray("StageStars", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, RiddleManager.MAX_LEVEL * 3);
        LocalUser.Current.RiddleScores = DB.GetIntArray("RiddleScores", 0, RiddleManager.MAX_LEVEL * 3);

        loadLocalDataStep = 5;
        // SumStars runs after the stage and riddle star arrays are loaded.
        LocalUser.Current.SumStars();
        LocalUser.Current.StageScores = DB.GetIntArray("StageScores", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.HasBuyGiftBags = DB.GetIntArray("HasBuyGiftBags", 0, 100);

        loadLocalDataStep = 6;
        LocalUser.Current.NeedMoveHeadToNextStage = DB.GetInt("NeedMoveHeadToNextStage");
        LocalUser.Current.CurMissionProgress = DB.GetInt(DbKeys.CUR_MISSION_PROGRESS);
        LocalUser.Current.StageFTUEFinished = DB.GetInt("StageFTUEFinished");
        LocalUser.Current.Reputation = DB.GetInt("Reputation");
        LocalUser.Current.Sentiment = DB.GetInt("Sentiment");
        LocalUser.Current.PetPoint = DB.GetInt(DbKeys.PET_POINT);
        LocalUser.Current.DisplayName = DB.GetString("DisplayName");
        // The head value is read with a string default of "1", while the seeding above stores it
        // with SetInt.
        LocalUser.Current.LocalHead = DB.GetString("LocalHead", "1");
        LocalUser.Current.LastWatchChallengeVideoTick = DB.GetLong("LastWatchChallengeVideoTickL", 0L);
        LocalUser.Current.LastWatchGiftTick = DB.GetLong("LastWatchGiftTickL", 0L);
        LocalUser.Current.LastWatchFreeCoinsVideoTick = DB.GetLong("LastWatchFreeCoinsVideoTickL", 0L);
        LocalUser.Current.LastWatchHeartVideoTick = DB.GetLong("LastWatchHeartVideoTickL", 0L);
        LocalUser.Current.RemoveADS = DB.GetInt("RemoveAD", 0);

        try
        {
            // A head that is not a link is treated as a numeric index capped at 6. For example,
            // "9" becomes "6" and "3" stays "3". Conversion errors are caught and logged with the
            // "3:" prefix.
            if (!LocalUser.Current.LocalHead.Contains("http"))
            {
                LocalUser.Current.LocalHead = Math.Min(6, TypeExtend.ToInt(LocalUser.Current.LocalHead)).ToString();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("3:" + e);
        }

        loadLocalDataStep = 7;
        LocalUser.Current.ChallengeTakePetCount = DB.GetInt("ChallengeTakePetCount");
        LocalUser.Current.SentimentChance = DB.GetInt("SentimentChance");
        LocalUser.Current.Coins = DB.GetInt(DbKeys.COINS, 0);
        LocalUser.Current.FreeItems = DB.GetString(DbKeys.FREE_ITEMS);

        LocalUser.Current.VipStartDay = DB.GetInt(DbKeys.VIP_START_DAY);
        LocalUser.Current.VipRewardedDay = DB.GetInt(DbKeys.VIP_REWARDED_DAY);
        LocalUser.Current.VipGetRewardDay = DB.GetInt("VipGetRewardDay", 0);

        LocalUser.Current.DailyGetRewardDay = DB.GetInt(DbKeys.DAILY_GET_REWARD_DAY);
        LocalUser.Current.DailyRewardedDay = DB.GetInt(DbKeys.DAILY_REWARDED_DAY);

        loadLocalDataStep = 8;
        LocalUser.Current.HardScore = DB.GetFloat("HardScore", HardScores.DefaultHardScore);

        // The IAP test counters are loaded only when that A/B test is enabled. Otherwise these
        // LocalUser fields keep the values they already had.
        if (GameEnviroment.Instance.ABTestIncreaseIAP)
        {
            LocalUser.Current.IAPTest_UseCoinsIn1_15 = DB.GetInt("IAPTest_UseCoinsIn1_15");
            LocalUser.Current.IAPTest_UseCoinsIn16_30 = DB.GetInt("IAPTest_UseCoinsIn16_30");
            LocalUser.Current.IAPTest_UseCoinsIn31_40 = DB.GetInt("IAPTest_UseCoinsIn31_40");
            LocalUser.Current.IAPTest_FailedCount1_15 = DB.GetInt("IAPTest_FailedCount1_15");
            LocalUser.Current.IAPTest_FailedCount16_30 = DB.GetInt("IAPTest_FailedCount16_30");
            LocalUser.Current.IAPTest_StepChange = DB.GetInt("IAPTest_StepChange");
            LocalUser.Current.IAPTest_HideAd = DB.GetInt("IAPTest_HideAd") == 1;
        }

        LocalUser.Current.TotalStep = DB.GetInt("TotalStep");
        LocalUser.Current.HardScoresCountArray = DB.GetIntArray("HardScoresCountArray", 0, HardScores.TotalCount);
        LocalUser.Current.PayScore = DB.GetFloat("PayScore", PayScores.DefaultPayScore);
        LocalUser.Current.PayScoresCountArray = DB.GetIntArray("PayScoresCountArray", 0, PayScores.TotalCount);
        LocalUser.Current.HasPassedChallenge = DB.GetIntArray("HasPassedChallenge", 0, ChallengeManager.ChallengeLevelCount);

        loadLocalDataStep = 9;
        // With challenges disabled, the open flag is forced to 0. With them enabled, the flag
        // flips to 1 and is saved once the unlocked stage reaches the configured threshold.
        // Nothing here sets it back to 0.
        if (!GameEnviroment.Instance.UseChallenge)
        {
            ChallengeManager.HasOpenChallenge = 0;
        }
        else
        {
            ChallengeManager.HasOpenChallenge = DB.GetInt("HasOpenChallenge");
            if (ChallengeManager.HasOpenChallenge == 0 &&
                LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
            {
                ChallengeManager.HasOpenChallenge = 1;
                DB.SetInt("HasOpenChallenge", 1);
            }
        }

        loadLocalDataStep = 10;
        // Any positive "MoreEffect" value turns shader effects on. On first run this key is
        // missing at this point and reads as 0; CheckFirstRun, which runs later in loading, then
        // decides and stores the value.
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0 ? true : false;
        ChallengeManager.CanGetChallengeRewardLevelToday =
            DB.GetIntArray("CanGetChallengeRewardLevelToday", 0, ChallengeManager.ChallengeLevelCount);

        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;

        loadLocalDataStep = 11;
        // If no finished count was ever saved, it is rebuilt from the scores as the index of the
        // last stage with a positive score, plus one. For example, scores [120, 0, 80, 0] give 3,
        // and all zeros give -1 + 1 = 0.
        if (!DB.HasKey(DbKeys.FINISHED_STAGE_COUNT))
        {
            LocalUser.Current.FinishedStageCount = Array.FindLastIndex(LocalUser.Current.StageScores, (score) => score > 0) + 1;

            DB.SetInt(DbKeys.FINISHED_STAGE_COUNT, LocalUser.Current.FinishedStageCount);

            // The user info is flagged for upload because the count was derived rather than
            // loaded. The stored value is read back below.
            GlobalVars.NeedSaveUserInfo = DB.GetInt("NeedSaveUserInfo") + 1;
            DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
        }

        loadLocalDataStep = 12;
        GlobalVars.NeedPlayArearTip     = DB.GetInt("NeedPlayArearTip");
        GlobalVars.UsePush              = DB.GetInt("UsePush");
        GlobalVars.NeedSaveUserInfo     = DB.GetInt("NeedSaveUserInfo");
        GlobalVars.HasComment           = DB.GetInt("HasComment");
        GlobalVars.ABTest               = DB.GetInt("ABTest");
        LocalUser.Current.LastLoginDay  = DB.GetInt("LastLoginDay");
        LocalUser.Current.LastLoginToServerDay = DB.GetInt("LastLoginToServerDay");
        // -1 is the "never" value for these days. No DayOfYear equals -1, and in
        // SubmitUserDescribe, -1 + 1 = 0 never matches today, so a player who never started a
        // challenge counts as not having played one yesterday.
        LocalUser.Current.LastOpenChallengeUIDay        = DB.GetInt("LastOpenChallengeUIDay", -1);
        LocalUser.Current.LastClickChallengeStartDay    = DB.GetInt("LastClickChallengeStartDay", -1);
        GlobalVars.JoinChallengeDays    = DB.GetInt("JoinChallengeDays");
        GlobalVars.JoinChallengeTimes   = DB.GetInt("JoinChallengeTimes");

        
        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);
        // The ad interval is refreshed after the A/B group and the other globals above are loaded.
        GlobalVars.RefreshADInterval();
        
        // The heart cap defaults to 5 and is saved on first use. ReadHeart runs only after the cap
        // is set.
        if (DB.HasKey("MaxHeartCount"))
        {
            HeartManager.MaxHeartCount = DB.GetInt("MaxHeartCount");
        }
        else
        {
            HeartManager.MaxHeartCount = 5;
            DB.SetInt("MaxHeartCount", 5);
        }
        HeartManager.ReadHeart();
        

    }

    public virtual void OnLoadingSteps(int step)
    {
    }

    /// <summary>
    /// The loading sequence. Each step does its work, sets a bar percentage (0, 1, 5, 7, 15, 20,
    /// 26, 30, 40, 48, 60, 64, 72, 80, 82, 84, 90, 98, 100) and yields one frame so the bar can
    /// redraw. When FastEnter is on, payment, cloud, login and several managers are skipped, along
    /// with the 40% step. The id and url parameters are not read.
    /// </summary>
    private IEnumerator LoadingRes(string id, string url)
    {
        {
            #region StepOne
            SetLoadingProgress(0);
            yield return 0;
            #endregion

            // The statistics string is read on the main thread, then parsed on a background thread
            // with an empty completion callback. The finish loop below waits until
            // LocalUser.Current.GameStatistics becomes non-null.
            string statistics = DB.GetString("GameStatistics");

            BaseApplication.BaseSingleton.RunAsync(()=>{
                LocalUser.Current.InitStatisticsData(statistics);
            },
            ()=>{},IOThreadPool.ThreadDirection.In);


            #region StepTwo
            HTTPUpdateDelegator.CheckInstance();
            HTTPManager.KeepAliveDefaultValue = true;
            
            SetLoadingProgress(1);
            yield return 0;
            #endregion

            #region StepThree
            try
            {
                InitAnalytics();
            }
            catch(Exception e)
            {
                Debug.LogError("InitAnalytics error:" + e);
            }
            SetLoadingProgress(5);
            yield return 0;
            #endregion
            
            #region StepFour
            // Below 600 of system memory, the game switches to low-memory mode, reports it to
            // analytics, and sets effect level 0. Otherwise effect level is 1. CheckFirstRun later
            // uses this level to decide shader effects.
            if (SystemInfo.systemMemorySize < 600)
            {
                GlobalVars.LowMemMode = true;
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("Mem Not Enough");
                }
                TDGAMission.OnBegin("内存不足");
                TDGAMission.OnCompleted("内存不足");
            }
            Debug.Log("SystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize);
            if (SystemInfo.systemMemorySize < 600)
            {
                GameEnviroment.Instance.EffectLevel = 0;
                Debug.Log("GameEnviroment.Instance.EffectLevel = 0");
            }
            else
            {
                GameEnviroment.Instance.EffectLevel = 1;
                Debug.Log("GameEnviroment.Instance.EffectLevel = 1");
            }

            if (!GameEnviroment.Instance.FastEnter)
            {
                Initor.InitPayment();
            }
            if (!GameEnviroment.Instance.FastEnter)
                PaymentManager.GetInstance().Init();
            SetLoadingProgress(7);
            yield return 0;
            #endregion

            #region Step5
            TDGAMission.OnBegin("Init_1");
            TDGAMission.OnCompleted("Init_1");
            SetLoadingProgress(15);
            yield return 0;
            #endregion

            #region Step6
            if (!GameEnviroment.Instance.FastEnter)
            {
                new CloudStore();
                new CloudLoginManager();
                new CloudSyncManager();
            }
            SetLoadingProgress(20);
            yield return 0;
            #endregion

            #region Step7
            TDGAMission.OnBegin("Init_2");
            TDGAMission.OnCompleted("Init_2");
            Debug.Log("Cur client version = " + GameEnviroment.Instance.clientVersionNumber + " Last client version = " + DB.GetInt("LastClientVersion"));
            // When the stored client version differs from the running one, the old value is kept
            // as the last and rollback version, the new one is stored, and downloaded config and
            // net resources are deleted so they must be fetched again. On a fresh install the
            // stored version reads 0, so the last version becomes the current one.
            if (GameEnviroment.Instance.clientVersionNumber != DB.GetInt("ClientVersion"))
            {
                GlobalVars.LastClientVersionNumber = DB.GetInt("ClientVersion");
                if (GlobalVars.LastClientVersionNumber == 0)
                {
                    GlobalVars.LastClientVersionNumber = GameEnviroment.Instance.clientVersionNumber;
                }
                DB.SetInt("LastClientVersion", GlobalVars.LastClientVersionNumber);
                DB.SetInt("RollbackVersion", DB.GetInt("ClientVersion"));
                DB.SetInt("ClientVersion", GameEnviroment.Instance.clientVersionNumber);
                DB.DeleteKey("DownloadedConfigVersion");
                DB.DeleteKey("DownloadedConfigContent");
                DB.DeleteKey("DownloadedNetResource");
            }
            else
            {
                GlobalVars.LastClientVersionNumber = DB.GetInt("LastClientVersion");
            }

            if (!GameEnviroment.Instance.FastEnter)
            {
                // The downloaded config is loaded before CapsConfig is constructed and loads its
                // gift bags and items.
                CloudLoginManager.Instance.LoadDownloadConfig();
            }
            
            new CapsConfig();
            CapsConfig.Instance.LoadGiftBag();
            CapsConfig.Instance.LoadItems();

            SetLoadingProgress(26);
            yield return 0;
            #endregion

            #region Step8
            // A crash in LoadLocalData does not stop loading. It is logged and reported with
            // loadLocalDataStep, so, for example, "Init crash at LoadLocalData 7" means steps up
            // to 7 were reached.
            try
            {
                LoadLocalData();
            }
            catch (Exception e)
            {
                GA_Wrapper.AddDesignEvent("Init crash at LoadLocalData " + loadLocalDataStep);
                Debug.LogError(e);
            }

            OnLoadingSteps(1);
            new CookyNotification();
            // NotificationManager.Singleton is read right after CookyNotification is constructed.
            // A push type other than None means the launch came back through a push.
            var notificationType = NotificationManager.Singleton.GetPushType();
            if (notificationType != NotificationManager.NotificationType.None)
            {
                Debug.Log("notice success!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                if (GameEnviroment.Instance.EnableGA)
                {
                    // The day gap since the last login wraps around 365. For example, today at day
                    // 3 with the last login at day 360 gives (3 - 360 + 365) % 365 = 8, formatted
                    // as "Day008". LastLoginDay still holds the saved value here because
                    // RefreshLoginCount runs later.
                    string text = string.Format("PushBackClick:Day{0:D3}_" + notificationType.ToInt(), (GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365);
                    GA_Wrapper.AddDesignEvent(text);    //推送统计

                    text = string.Format("PushBackClick:Day{0:D3}", (GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365);
                    GA_Wrapper.AddDesignEvent(text);    //推送统计
                }
                NotificationManager.Singleton.RemovePushBackFlag();

            }
            
            // CheckFirstRun must come before the PlayTime read, since it writes PlayTime 0 on
            // first run. It also sets GlobalVars.PlayDays, which SubmitUserDescribe uses at the
            // end of loading.
            CheckFirstRun();
            
            m_playTime = DB.GetFloat("PlayTime");
            if (!GameEnviroment.Instance.FastEnter)
            {
                // The login counters are refreshed after LoadLocalData has loaded LastLoginDay,
                // which they compare against today.
                RefreshLoginCount();
                SocialLoginManager.Init();

                CloudSyncManager.Instance.InitCustomerSyncMethod();
            }
            SetLoadingProgress(30);
            yield return 0;
            #endregion

            #region Step9
            if (!GameEnviroment.Instance.FastEnter)
            {
                TryToLogin();
                SetLoadingProgress(40);
                yield return 0;
            }
            #endregion

            OnLoadingSteps(2);
            #region Step11
            TDGAMission.OnBegin("Init_4");
            TDGAMission.OnCompleted("Init_4");
            GlobalVars.InvokeStarterStep(StarterStep.GameInited);
            // The ad adapter is chosen through the virtual InitAdsAdapter and then initialized.
            // The pause and quit hooks test this same GlobalVars.Ads instance.
            InitAdsAdapter();
            GlobalVars.Ads.Init();
            Debug.Log("------------------" + GlobalVars.Ads.ToString() + "-------------------");

            // Ads count as removed if the saved flag is 1 or if total purchases have reached the
            // environment's threshold.
            if (DB.GetInt("AdsRemoved") == 1 ||
                PaymentManager.PurchaseInTotal >= GameEnviroment.Instance.PurchaseRemoveAds)
            {
                GlobalVars.Ads.HasBuyRemoveAds = true;
            }
            else
            {
                GlobalVars.Ads.HasBuyRemoveAds = false;
            }
            SetLoadingProgress(48);
            yield return 0;
            #endregion

            #region Step12
            OnLoadingSteps(4);
            TDGAMission.OnBegin("Init_5");
            TDGAMission.OnCompleted("Init_5");
            if (!GameEnviroment.Instance.FastEnter)
            {
                new RiddleManager();
                new ActivityManager();
                new LevelCommentManager();
                new ArchivementManager();
                new TreeManager();
                new TimeStageManager();
            }
            SetLoadingProgress(60);
            yield return 0;
            #endregion

            #region Step13
            // These managers are created regardless of FastEnter. DoFixedUpdate ticks
            // InGameNoticeManager and GameUserItemManager without null checks.
            new InGameNoticeManager();
            new CameraEffectManager();
            new FtueManager();
            new FilterWord();
            TDGAMission.OnBegin("Init_6");
            TDGAMission.OnCompleted("Init_6");
            new GameUserItemManager();

            SetLoadingProgress(64);
            yield return 0;
            #endregion
            

            #region Step14
            TDGAMission.OnBegin("Init_7");
            TDGAMission.OnCompleted("Init_7");
            if (!GameEnviroment.Instance.FastEnter)
            {
                new PetManager();
                Initor.InitPetScoreColor();
                new RankManager();
            }

            SetLoadingProgress(72);
            yield return 0;
            #endregion

            #region Step
            new MissionManager();
            OnLoadingSteps(3);
            SetLoadingProgress(80);
            yield return 0;
            #endregion



            #region Step15
            TDGAMission.OnBegin("Init_8");
            TDGAMission.OnCompleted("Init_8");
            NotificationManager.Singleton.RemoveAllLocalNotifications();
            SetLoadingProgress(82);
            yield return 0;
            #endregion

            #region Step16
            // When shader effects are enabled, the sphere and shock-wave effects are each added
            // once at a 10000, 10000 position so they are loaded before gameplay needs them.
            if (GameEnviroment.Instance.UseShaderEffects)
            {
                Debug.Log("Cache shader effects...");
                CameraEffectManager.Singleton.AddShpereEffect(10000, 10000);//预加载
                CameraEffectManager.Singleton.AddShockWavesEffect(10000, 10000);//预加载
            }

            OnLoadingSteps(5);
            TDGAMission.OnBegin("Init_9");
            TDGAMission.OnCompleted("Init_9");
            SetLoadingProgress(84);
            yield return 0;
            #endregion

            #region Step17
            CapsConfig.Instance.LoadBlockerDatas();

            SetLoadingProgress(90);
            yield return 0;
            #endregion
            
            #region Finish
            int progress = 90;
            float lastTime = Time.realtimeSinceStartup;
            // This waits, one frame at a time, for async initialization and the background
            // statistics parse. Once the statistics are parsed, it exits early when FastEnter is on
            // or when the cloud store, achievements and word filter report finished.
            while (!CheckLoadingFinished() || LocalUser.Current.GameStatistics == null)
            {
                // The GameStatistics check comes first, so even FastEnter keeps waiting until the
                // background parse has produced the statistics.
                if (LocalUser.Current.GameStatistics != null && (GameEnviroment.Instance.FastEnter || (CloudStore.isInitFinished && ArchivementManager.isInitFinished && FilterWord.isInitFinished)))
                {
                    break;
                }

                // While waiting, the FTUE is initialized again whenever the manager reports that a
                // reload is needed.
                if(FtueManager.Instance != null && FtueManager.IsNeedReload())
                {
                    FtueManager.Instance.InitFtue();
                }
                if(LocalUser.Current.GameStatistics == null)
                {
                    Debug.Log("LocalUser.Current.GameStatistics == null");
                }

                Debug.Log("************** wait async loading ServerManager.isInitFinished = " + CloudStore.isInitFinished + " ArchivementManager.isInitFinished = " + ArchivementManager.isInitFinished + " FilterWord.isInitFinished = " + FilterWord.isInitFinished);
                if (Time.realtimeSinceStartup - lastTime > 0.05f)
                {

                    if (progress < 96)
                    {
                        progress += 2;
                    }
                    lastTime = Time.realtimeSinceStartup;
                }
                yield return new WaitForEndOfFrame();
            }

            OnLoadingSteps(6);
            TDGAMission.OnBegin("Init_10");
            TDGAMission.OnCompleted("Init_10");
            // Statistics init and achievement refresh need the managers skipped under FastEnter,
            // so they run only when it is off. SubmitUserDescribe runs in both cases.
            if (!GameEnviroment.Instance.FastEnter)
            {
                LocalUser.Current.GameStatistics.Init();
                ArchivementManager.Instance.RefreshArchivement();
            }
            SubmitUserDescribe();

            SetLoadingProgress(98);
            yield return 0;


            // The state switches to Login before the final 100% and before deciding between
            // entering the game directly and showing the login window.
            ChangeState((int)StateEnum.Login);
            SetLoadingProgress(100);
            yield return 0;
            #endregion

        }

        GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
        // The login window is skipped, and init is marked finished right away, when any of these
        // holds: the player is on stage 1, is already logged in socially with FastEnter off, runs
        // at effect level 0, or the login UI is disabled. Otherwise the login window opens with
        // map music if music is on, and InitFinished is left unset here.
        if (LocalUser.Current.StageAvailableCount == 1 || (!GameEnviroment.Instance.FastEnter && SocialLoginManager.Instance.HasLogined())
            || GameEnviroment.Instance.EffectLevel == 0 || !GameEnviroment.Instance.useLoginUI)
        {
            GlobalVars.InitFinished = true;
            UILogin.EnterGame();
        }
        else
        {
            var loginUI = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            loginUI.ShowWindow();
            if (GlobalVars.UseMusic)
            {
                AudioController.PlayMusic("MapMusic");
            }
        }

        if (PetManager.Singleton != null)
        {
            PetManager.Singleton.InitStage2();
        }

        if (!GameEnviroment.Instance.FastEnter)
        {
            LoadServerLocalization();
        }

        // This flag is set last, so DoFixedUpdate starts ticking managers only after every step
        // above, including server localization.
        m_bLoadingFinished = true;
    }

    /// <summary>
    /// Hook for the finish loop. The base version reports finished at once, so that loop waits only
    /// on GameStatistics and its early-exit condition.
    /// </summary>
    public virtual bool CheckLoadingFinished()
    {
        return true;
    }

    public void LoadLevel(string levelName)
    {
        StartCoroutine(LoadLevelEnumerator(levelName));
    }

    /// <summary>
    /// Loads the scene asynchronously, waits for the operation to complete, then tells the current
    /// game state that the level has loaded.
    /// </summary>
    public IEnumerator LoadLevelEnumerator(string levelName)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(levelName);
        yield return async;
        Debug.Log("Loading complete");
        mCurGameState.OnLoadLevel();
    }

    /// <summary>
    /// Starts an automatic login. The attempt count and start time are recorded, the device id is
    /// set up before AutoLogin, and a social login is repeated if one already exists. Any exception
    /// is logged as a warning, so loading continues without a connection.
    /// </summary>
    protected void TryToLogin()
    {
        try
        {
            // In offline mode the cloud manager is switched to offline first. The block after this
            // runs in either mode.
            if(GameEnviroment.Instance.OffLineMode)
            {
                CloudLoginManager.Instance.OffLineMode();
            }
            {
                GlobalVars.LoginTryCount++;
                GlobalVars.LoginStartTime = Timer.GetSysTimeSinceStartUp();
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:TryTo Login");
                }
                if (UIWindowManager.Singleton != null)
                {
                    UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();
                }
                CloudLoginManager.SetupDeviceId();
                CloudLoginManager.Instance.AutoLogin();

                Debug.Log("trace--Match3Application--TryToLogin");
                if (SocialLoginManager.Instance.HasLogined())
                {
                    SocialLoginManager.Instance.Login(null, null, -1);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't connect to Kii Cloud" + e.Message + "  " + e.StackTrace);
        }
    }

    /// <summary>
    /// A missing "PlayTime" key marks the first run. On that run the start date is saved, shader
    /// effects are enabled only for shader level 30 or more at effect level 1, and PlayTime is set
    /// to 0. On later runs PlayDays is computed from the saved start date. Errors in this part are
    /// logged, and the audio settings below still load.
    /// </summary>
    protected void CheckFirstRun()
    {
        try
        {
            if (!DB.HasKey("PlayTime"))
            {
                DB.SetString("StartDate", Convert.ToString(DateTime.Now));

                Debug.Log("Shader Level = " + SystemInfo.graphicsShaderLevel);

                int shaderVersion = SystemInfo.graphicsShaderLevel;
                if (shaderVersion >= 30 && GameEnviroment.Instance.EffectLevel == 1)
                {
                    Debug.Log("Open Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = true;
                    DB.SetInt("MoreEffect", 1);
                }
                else
                {
                    Debug.Log("Close Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = false;
                    DB.SetInt("MoreEffect", 0);
                }

                DB.SetFloat("PlayTime", 0);
            }
            else if (DB.HasKey("StartDate"))
            {
                string startDateStr = DB.GetString("StartDate");
                DateTime startDate = Convert.ToDateTime(startDateStr);
                // Duration makes the span non-negative even if the clock moved back, and the cast
                // drops fractions. For example, 2.9 days gives PlayDays 2.
                TimeSpan ts = (DateTime.Now).Subtract(startDate).Duration();
                GlobalVars.PlayDays = (int)ts.TotalDays;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }


        // Music and SFX default to on when no music setting exists. After that, each is on only
        // when its stored value is exactly 1.
        if (!DB.HasKey("Music"))
        {
            DB.SetInt("Music", 1);
            DB.SetInt("SFX", 1);
            GlobalVars.UseMusic = true;
            GlobalVars.UseSFX = true;
        }
        else
        {
            GlobalVars.UseMusic = DB.GetInt("Music") == 1;
            GlobalVars.UseSFX = DB.GetInt("SFX") == 1;
        }

        AudioController.Instance.DisableAudio = !GlobalVars.UseSFX;
        AudioController.Instance.musicEnabled = GlobalVars.UseMusic;

        // Level comments default to on when the key is missing. When it is present, any value
        // other than 0 turns them on.
        if (!DB.HasKey("UseLevelCommmet"))
        {
            GlobalVars.UseLevelCommmet = true;
        }
        else
        {
            GlobalVars.UseLevelCommmet = (DB.GetInt("UseLevelCommmet") == 0) ? false : true;
        }

    }

    /// <summary>
    /// Returns the cached game area, or on the first call instantiates it under the second game
    /// anchor, at zero offset and unit scale. The same first call also creates a background dust
    /// object under the game camera, left inactive.
    /// </summary>
    public GameObject LoadGameArea()
    {
        Debug.Log("Load game area");

        if (m_gameArea != null)
        {
            return m_gameArea;
        }
        GameObject gameArea = Instantiate(Resources.Load("StartObjects/GameArea")) as GameObject;
        gameArea.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        gameArea.name = "GameArea";
        gameArea.SetActive(true);
        gameArea.transform.localPosition = Vector3.zero;
        gameArea.transform.localScale = Vector3.one;
        m_gameArea = gameArea;
        GameObject BgDust = Instantiate(Resources.Load("StartObjects/BgDust")) as GameObject;
        if (BgDust != null)
        {
            BgDust.transform.parent = GlobalVars.cameraGame.transform;
            BgDust.name = "BgDust";
            BgDust.SetActive(false);
            BgDust.transform.localPosition = Vector3.zero;
            BgDust.transform.localScale = Vector3.one;
        }

        Debug.Log("Load game area finished");

        return gameArea;
    }

    /// <summary>
    /// Takes a percentage from 0 to 100. The bar fill is that value over 100, and the head is moved
    /// to the filled end. For example, a bar at x -200 with scale 1 and width 400 at 30% puts the
    /// head at -200 + 400 × 0.3 = -80. The OnProgressed hook is then called.
    /// </summary>
    protected void SetLoadingProgress(float progress)
    {
        LoadingProgress = progress;

        m_loadingBar.fillAmount = progress / 100;
        if (m_loadingHead != null)
        {
            float LoadingBarX = 0.0f;
            LoadingBarX = m_loadingBar.transform.localPosition.x;
            LoadingBarX += m_loadingBar.transform.localScale.x * m_loadingBar.width * progress / 100;
            m_loadingHead.LocalPositionX(LoadingBarX);
        }

        OnProgressed(progress);
    }

    protected virtual void OnProgressed(float progress)
    {
    }

    /// <summary>
    /// Counts app opens and logins per day. On the same day as the last login, the daily count goes
    /// up by one. On a new day it resets to 0 and the day is saved, and "EveryDayFlag" is deleted
    /// so the daily checks can pass again.
    /// </summary>
    protected void RefreshLoginCount()
    {
        DB.SetInt("OpenGameCount", DB.GetInt("OpenGameCount", 0) + 1);

        int lastLoginDay = LocalUser.Current.LastLoginDay;

        if (GlobalVars.TimeNow.DayOfYear == LocalUser.Current.LastLoginDay)
        {
            LocalUser.Current.LoginCountToday = DB.GetInt("LoginCountToday");
            LocalUser.Current.LoginCountToday++;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
        }
        else
        {
            LocalUser.Current.LastLoginDay = GlobalVars.TimeNow.DayOfYear;
            LocalUser.Current.LoginCountToday = 0;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
            DB.SetInt("LastLoginDay", LocalUser.Current.LastLoginDay);
        }

        if (lastLoginDay != LocalUser.Current.LastLoginDay)
        {
            DB.DeleteKey("EveryDayFlag");
        }

        // The consecutive-login count changes only when this daily flag check passes. It goes up
        // when the last login was exactly one day earlier, for example 45 then 46, and resets to 0
        // after a larger gap, for example 44 then 46.
        if (LocalUser.Current.CheckEveryDayFlag("ContinuousLogin"))
        {
            if (lastLoginDay + 1 == LocalUser.Current.LastLoginDay)
            {
                LocalUser.Current.ContinuousLoginCount++;
                DB.SetInt("ContinuousLoginCount", LocalUser.Current.ContinuousLoginCount);
            }
            else
            {
                LocalUser.Current.ContinuousLoginCount = 0;
                DB.SetInt("ContinuousLoginCount", LocalUser.Current.ContinuousLoginCount);
            }
        }
    }


    public void SubmitUserDescribe()
    {
        // Requires at least one play day, which also keeps the play-time divisions below from
        // dividing by zero, and more than 20 unlocked stages.
        if (GlobalVars.PlayDays > 0 && LocalUser.Current.StageAvailableCount > 20)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                // Each rate is sent only when its sample is larger than 10 and not smaller than
                // its counter, and it is formatted with one decimal. For example, 20 no-heart
                // cases with 10 coin refusals give 1 - 10/20 = 0.5, sent as
                // "UseCoinsRateWhenNoHeart:0.5".
                if (LocalUser.Current.GameStatistics.NoHeartWithCoinsCount >= LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart &&
                    LocalUser.Current.GameStatistics.NoHeartWithCoinsCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseCoinsRateWhenNoHeart:{0:N1}", 1
                        - (float)LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart / LocalUser.Current.GameStatistics.NoHeartWithCoinsCount));
                }

                if (LocalUser.Current.GameStatistics.NoHeartWithItemCount >= LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart &&
                    LocalUser.Current.GameStatistics.NoHeartWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemRateWhenNoHeart:{0:N1}", 1
                        - (float)LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart / LocalUser.Current.GameStatistics.NoHeartWithItemCount));
                }

                if (LocalUser.Current.GameStatistics.Failed3TimesWithItemCount >= LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times &&
                    LocalUser.Current.GameStatistics.Failed3TimesWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemWhenFailed3:{0:N1}",
                        (float)LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times / LocalUser.Current.GameStatistics.Failed3TimesWithItemCount));
                }

                if (LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount >= LocalUser.Current.GameStatistics.UseGoldAfterFail3Times &&
                    LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseGoldWhenFailed3:{0:N1}",
                        (float)LocalUser.Current.GameStatistics.UseGoldAfterFail3Times / LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount));
                }

                if (LocalUser.Current.GameStatistics.UsedItems != null && LocalUser.Current.GameStatistics.UsedItems.Sum() == 0)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:NeverUseItem:0");
                }

            }

            // Play time per play day is sorted into the first matching bucket, highest first. For
            // example, 9000 over 2 days is 4500, which is above 60 × 60 = 3600 but not above 4800,
            // so it is tagged "60Mins User". Only the top bucket changes the hard score. Every
            // other bucket only sends analytics events.
            if (GetPlayTime() / GlobalVars.PlayDays > 100 * 60)
            {
                LocalUser.Current.ChangeHardScore(HardScores.HaveyUser);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:100Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        // The "no challenge yesterday" event fires when the last challenge start
                        // was not exactly the day before today.
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:100Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 80 * 60)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:80Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:80Mins User");
                        }
                    }
                }
            }
			else if (GetPlayTime() / GlobalVars.PlayDays > 60 * 60)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:60Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:60Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 40 * 60)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:40Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:40Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 30 * 60)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:30Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:30Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 20 * 60)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:20Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:20Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 10 * 60)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:10Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:10Mins User");
                        }
                    }
                }
            }
            else
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:Short User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:Short User");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a jar:file URL built from the data path with the "!/assets" suffix, and logs it.
    /// </summary>
    public static string GetStreamingAssetsPath()
    {
        string basePath = "file://" + Application.streamingAssetsPath;

        basePath = "jar:file://" + Application.dataPath + "!/assets";

        Debug.Log("**************base_path=" + basePath);
        return basePath;
    }



    /// <summary>
    /// Starts the TDGA analytics with the app id and the channel name joined with the A/B group,
    /// then registers an anonymous account keyed by device id, with server group "Group" plus the
    /// A/B group. This runs in loading step 3, before LoadLocalData loads GlobalVars.ABTest from
    /// DB.
    /// </summary>
    protected void InitAnalytics()
    {
        Debug.Log("Init TD...");
        try
        {
            TalkingDataGA.OnStart(GameEnviroment.Instance.TA_AppId, GameEnviroment.Instance.ChannelName + GlobalVars.ABTest);
            GlobalVars.TDAccount = TDGAAccount.SetAccount(TalkingDataGA.GetDeviceId());
            if (GlobalVars.TDAccount != null)
            {
                GlobalVars.TDAccount.SetAccountType(AccountType.ANONYMOUS);
                GlobalVars.TDAccount.SetGameServer("Group" + GlobalVars.ABTest);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("InitAnalytics Ex:" + e);
        }
    }



    /// <summary>
    /// Fetches a config string keyed by the current language. If the fetch succeeds, the string is
    /// encoded as UTF-8 and set as that language's localization data. Otherwise the existing
    /// localization is kept.
    /// </summary>
    protected void LoadServerLocalization()
    {
        string localizationData;
        bool success = CloudLoginManager.Instance.GetConfigString(Localization.language, out localizationData);
        if (success)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(localizationData);
            Localization.Set(Localization.language, bytes);
        }
    }

    /// <summary>
    /// The default adapter is LandeTro. Subclasses may supply another.
    /// </summary>
    protected virtual void InitAdsAdapter()
    {
        GlobalVars.Ads = new LandeTroAdapter();
    }
}
