/*
 * Drives the game's heads-up display: one HudManager finds the UI objects under the scene object
 * named UIHud, wires their click handlers, and shows or hides boards by playing their position
 * tweens. SetShowItem, ShowMapItems, JustShowMainMenu and HideAllItem only record requested
 * visibility. Update compares those requests with the current state in UpdateItems and plays
 * forward or reverse tweens for whatever changed. It then refreshes counters, completes a delayed
 * hide and updates the social badge. OnMainBtn opens or closes the extended main menu and pauses
 * or resumes play in game modes, and OnQuitClicked routes the quit or back action. PlayFlyRewards
 * and the PlayFlyEffect overloads animate rewards flying to the heart, coin or pet point icons and
 * credit them after a delay, with empty virtual hooks left for subclasses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BaseTools.Tools;
using Prime31;
using UnityEngine;

public class HudManager
{
    /// <summary>
    /// Set by the first constructor call; PraiseUser reaches the pet point icon through it.
    /// </summary>
    public static HudManager Instance;

    /// <summary>
    /// Root object named UIHud; every child lookup, the collider list and the show or hide of the
    /// whole HUD go through it.
    /// </summary>
    protected GameObject mUIObject;

    NumberDrawer m_coinNumber;
    NumberDrawer m_campaionPointNumber;
    NumberDrawer m_challengecount;

    protected Transform m_maxHeart;
    protected Transform m_missionBoard;
    protected Transform m_archivementBoard;
    protected Transform m_socialBoard;
    protected Transform m_challengeBoard;
    protected Transform m_vipBoard;
    protected Transform m_dailyRewardBoard;
    protected Transform m_webBoard;
    protected Transform m_giftBoard;
    Transform m_GoldBoard;
    /// <summary>
    /// Every BoxCollider under the HUD, gathered once in the constructor so HideCollider and
    /// OpenCollider can switch input for the whole HUD together.
    /// </summary>
    List<BoxCollider> m_colliderlist = new List<BoxCollider>();
    protected UIButton m_bagBtn;
    protected UIButton m_helpBtn;
    protected UIButton m_musicBtn;
    protected UIButton m_soundBtn;
    protected UIButton m_outBtn;
    protected UIButton m_settingBtn;
    protected UIButton m_mainBtn;
    protected UIButton m_out1Btn;
    protected UIButton m_addCoinBtn;
    protected UIButton m_addHeartBtn;
    /// <summary>
    /// True while the extended menu (blocker mask plus extra buttons) is open; OnMainBtn acts on
    /// the old value and flips it last, and UpdateItems clears it when the main menu is hidden.
    /// </summary>
    public bool IsMainMuneShowingExtend;

    protected TweenPosition m_tweenHeart;
    protected TweenPosition m_tweenMap;
    protected TweenPosition m_tweenCoins;
    protected TweenPosition m_tweenCompaion;
    protected TweenPosition m_leftMenu;
    protected TweenPosition m_rightMenu;
    protected TweenPosition m_mainMenu;

    protected TweenPosition m_tweenTree;

    private TweenAlpha m_mainMask;
    protected UIButton m_achivementBtn;
    TweenPosition m_tweenSocial;

    protected UIButton m_socialBtn;
    protected TweenPosition m_flyBag;

    /// <summary>
    /// Targets for the fly effects: PlayFlyEffect reads their screen position and sprite name, so
    /// InitMenu must have found them before any reward flies.
    /// </summary>
    public UISprite Heart;
    public UISprite PetPoint;
    public UISprite Gold;

    /// <summary>
    /// Time at which a delayed HideAllItem was requested; 0 means no hide is pending, and Update
    /// switches the root off about one second after the stored time.
    /// </summary>
    float m_hideAllTime = 0;
    /// <summary>
    /// Day of year of the last mission button click, persisted under MissionBtnLastClickDay;
    /// RefreshMissionBtn compares it with today to decide whether the board pulses.
    /// </summary>
    int m_lastClickMissionBtnDay;
    /// <summary>
    /// The m_bShow flags hold what is currently shown; each pairs with an m_toShow flag below, and
    /// UpdateItems acts only where a pair differs.
    /// </summary>
    bool m_bShowHeart = false;
    bool m_bShowCoins = false;
    bool m_bShowButtonMenu = false;
    bool m_bShowCampaionPoint = false;
    bool m_bShowAddBtn = false;
    bool m_bShowMapBtn = false;
    protected bool m_bShowFakeHeart = false;
    public bool m_bShowMainMenu = false;

    /// <summary>
    /// Requested states, written by SetShowItem and HideAllItem and applied by UpdateItems on the
    /// next Update.
    /// </summary>
    bool m_toShowCoins = false;
    bool m_toShowHeart = false;
    bool m_toShowAddBtn = false;
    bool m_toShowCampaionPoint = false;
    bool m_toShowButtonMenu = false;
    bool m_toShowMapBtn = false;
    bool m_toShowMainMenu = false;
    /// <summary>
    /// Set by SubmitRewards so the next PlayFlyRewards batch reports analytics resource events
    /// using m_rewardItemType and m_rewardItemName; that call resets it.
    /// </summary>
    public bool m_submitReward = false;
    public string m_rewardItemType;
    public string m_rewardItemName;
    /// <summary>
    /// Time of the last social badge refresh; Update recounts messages only when more than three
    /// seconds have passed since it.
    /// </summary>
    float m_lastRefreshTime = 0;
    bool isQuit = false;

    /// <summary>
    /// Only the first construction registers itself and builds the HUD; a later one leaves its
    /// fields at their defaults. InitMenu must run before UpdateItems(true), because the forced
    /// pass reads the tweens and the coin counter it assigns. With every request still false, that
    /// pass plays each board's reverse tween, so the HUD starts hidden.
    /// </summary>
    public HudManager()
    {
        if (Instance == null)
        {
            Instance = this;
            mUIObject = GameObject.Find("UIHud");

            InitMainMenu();
            InitMenu();
            UpdateItems(true);
            // Collected after both init methods, so colliders created afterwards are not in the
            // list.
            UIToolkits.FindComponents<BoxCollider>(mUIObject.transform, m_colliderlist); 

            // On the first run there is no stored day, so today is stored; the mission board then
            // does not pulse until two days have passed.
            if (DB.HasKey("MissionBtnLastClickDay"))
            {
                m_lastClickMissionBtnDay = DB.GetInt("MissionBtnLastClickDay");
            }
            else
            {
                m_lastClickMissionBtnDay = DateTime.Now.DayOfYear;
                DB.SetInt("MissionBtnLastClickDay", m_lastClickMissionBtnDay);
            }
        }
    }

    public void HideCollider()
    {
        foreach (BoxCollider collid in m_colliderlist)
        {
            // Entries are checked for null because a collider may be destroyed after the list was
            // built, and Unity compares destroyed objects equal to null.
            if (collid != null)
            {
                collid.enabled = false;
            }
        }
    }

    public void OpenCollider()
    {
        foreach (BoxCollider collid in m_colliderlist)
        {
            if (collid != null)
            {
                collid.enabled = true;
            }
        }
    }

    /// <summary>
    /// Clears every request so UpdateItems plays all reverse tweens. With immediately, the root is
    /// switched off at once and any pending delayed hide is cancelled. Otherwise the current time
    /// is stored and Update switches the root off about one second later, leaving time for the
    /// tweens; for example, a call at 42.0 s hides the root on the first Update after 43.0 s.
    /// </summary>
    public void HideAllItem(bool immediately = false)
    {
        m_toShowCoins = false;
        m_toShowHeart = false;
        m_toShowAddBtn = false;
        m_toShowCampaionPoint = false;
        m_toShowButtonMenu = false;
        m_toShowMapBtn = false;
        m_toShowMainMenu = false;

        if (immediately)
        {
            mUIObject.gameObject.SetActive(false);
            m_hideAllTime = 0;
        }
        else
        {
            m_hideAllTime = Timer.GetSysTimeSinceStartUp();
        }
    }

    /// <summary>
    /// 获取Hud的子元素。
    /// </summary>
    public Transform GetHudTransform(string componentName)
    {
        return UIToolkits.FindChild(mUIObject.transform, componentName);
    }

    /// <summary>
    /// 获取Hud的子元素组件。
    /// </summary>
    public T GetChildComponent<T>(string componentName) where T : Component
    {
        return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);
    }

    /// <summary>
    /// 给HUD的子元素添加鼠标点击事件。
    /// </summary>
    public bool AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
    {
        return UIToolkits.AddChildComponentMouseClick(mUIObject.transform, componentName, callback);
    }

    /// <summary>
    /// Updates a board's badge and marker. The NumberDrawer under the board shows noticeCount only
    /// when it is above zero and is hidden for zero or negative counts. The child sprite named Aim
    /// is shown only when collectable is true. A null board returns at once, and a board lacking
    /// either component skips that part.
    /// </summary>
    public virtual void SetHudButtonState(Transform transBoard, int noticeCount, bool collectable)
    {
        if (transBoard == null)
        {
            return;
        }
        NumberDrawer num = UIToolkits.FindComponent<NumberDrawer>(transBoard);
        if (num != null)
        {
            Debug.Log("lordetec--HudManager--SetHudButtonState次数是:" + noticeCount);
            if (noticeCount > 0)
            {
                num.gameObject.SetActive(true);
                num.SetNumberRapid(noticeCount);
            }
            else
            {
                num.gameObject.SetActive(false);
            }
        }

        UISprite spriteCollect = UIToolkits.FindComponent<UISprite>(transBoard, "Aim");
        if (spriteCollect != null)
        {
            if (collectable)
            {
                spriteCollect.gameObject.SetActive(true);
            }
            else
            {
                spriteCollect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Requests coins, heart, add buttons, both side menus, the map buttons and the main menu, but
    /// not the campaign points; the map request still depends on useMiniMap inside SetShowItem.
    /// </summary>
    public void ShowMapItems()
    {
        SetShowItem(true,
            true,
            true,
            false,
            true,
            true,
            true);
        m_hideAllTime = 0;
    }

    /// <summary>
    /// Requests the main menu alone, so every other board slides out on the next update.
    /// </summary>
    public void JustShowMainMenu()
    {
        SetShowItem(false,
            false,
            false,
            false,
            false,
            false,
            true);
        m_hideAllTime = 0;
    }

    /// <summary>
    /// Records the requested states, which the next UpdateItems applies. The root is activated
    /// immediately so the tweens can play, and zeroing m_hideAllTime cancels a delayed hide from
    /// HideAllItem.
    /// </summary>
    public void SetShowItem(bool bShowCoins, bool bShowHeart, bool bShowAddBtn, bool bShowCampaionPoint, bool bShowButtonMenu, bool bShowMapBtn, bool bShowMainMenu)
    {
        mUIObject.gameObject.SetActive(true);
        m_toShowCoins = bShowCoins;
        m_toShowHeart = bShowHeart;
        m_toShowAddBtn = bShowAddBtn;
        m_toShowCampaionPoint = bShowCampaionPoint;
        m_toShowButtonMenu = bShowButtonMenu;
        
        // Without the mini map the map request keeps its previous value, so the map, social and
        // tree buttons stay as they were.
        if (GameEnviroment.Instance.useMiniMap)
        {
            m_toShowMapBtn = bShowMapBtn;
        }
        m_toShowMainMenu = bShowMainMenu;

        m_hideAllTime = 0;

        // Offline mode suppresses the campaign point board whatever the argument says.
        if (GameEnviroment.Instance.OffLineMode)
        {
            m_toShowCampaionPoint = false;
        }

    }

    void HideItemAfterEffect(TweenPosition pos)
    {
        pos.onFinished.Clear();
        EventDelegate.Set(pos.onFinished, delegate()
        {
            pos.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Shows a board by replaying its tween from the start. Clearing onFinished drops the
    /// deactivate callback a previous PlayReverse may have set, which would otherwise hide the
    /// board as soon as this forward play ends.
    /// </summary>
    protected void PlayForward(TweenPosition tweenpos)
    {
        if (tweenpos == null)
        {
            return;
        }
        tweenpos.gameObject.SetActive(true);
        tweenpos.direction = AnimationOrTween.Direction.Forward;
        tweenpos.ResetToBeginning();
        tweenpos.onFinished.Clear();
        tweenpos.PlayForward();
    }

    /// <summary>
    /// Plays the tween back from its current position. EventDelegate.Set replaces the finished
    /// callbacks with one that deactivates the object at the end. Null tweens, such as a missing
    /// tree board, are ignored.
    /// </summary>
    void PlayReverse(TweenPosition tweenpos)
    {
        if (tweenpos == null)
        {
            return;
        }
        tweenpos.PlayReverse();
        EventDelegate.Set(tweenpos.onFinished, delegate()
            {
                tweenpos.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// 主菜单的UI的UI显示规则
    /// </summary>
    protected virtual void OnShowMainView()
    {

    }

    /// <summary>
    /// Brings each board group in line with its request. A group is touched only when its current
    /// flag differs from the requested one, or every group when bForce is true, and the current
    /// flag is then set to the request. Because Update calls this each frame, several SetShowItem
    /// calls within one frame produce a single transition.
    /// </summary>
    public void UpdateItems(bool bForce = false)
    {
        if (m_bShowHeart != m_toShowHeart || bForce)
        {
            if (m_toShowHeart)
            {
                m_coinNumber.SetNumber(LocalUser.Current.Coins, 0.1f);
                PlayForward(m_tweenHeart);

            }
            else
            {
                PlayReverse(m_tweenHeart);
            }
            m_bShowHeart = m_toShowHeart;
        }

        if (m_bShowCoins != m_toShowCoins || bForce)
        {
            if (m_toShowCoins)
            {
                PlayForward(m_tweenCoins);
            }
            else
            {
                PlayReverse(m_tweenCoins);
            }
            m_bShowCoins = m_toShowCoins;
        }

        if (m_bShowCampaionPoint != m_toShowCampaionPoint || bForce)
        {
            if (m_toShowCampaionPoint)
            {
                PlayForward(m_tweenCompaion);
            }
            else
            {
                PlayReverse(m_tweenCompaion);
            }
            m_bShowCampaionPoint = m_toShowCampaionPoint;
        }

        if (m_bShowButtonMenu != m_toShowButtonMenu || bForce)
        {
            if (m_toShowButtonMenu)
            {
                // Both side menus are activated, their buttons refreshed against login, stage and
                // mission state, and then slid in.
                m_leftMenu.gameObject.SetActive(true);
                m_rightMenu.gameObject.SetActive(true);
                RefreshLeftOrRightMenu();
                PlayForward(m_leftMenu);
                PlayForward(m_rightMenu);
            }
            else
            {
                PlayReverse(m_leftMenu);
                PlayReverse(m_rightMenu);
            }
            m_bShowButtonMenu = m_toShowButtonMenu;
        }
        if (m_bShowMapBtn != m_toShowMapBtn || bForce)
        {
            if (m_toShowMapBtn)
            {
                PlayForward(m_tweenMap);
                // The social board slides in only when logged in, yet slides out on hide in any
                // state; it is the same object as m_socialBoard.
                if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                {
                    PlayForward(m_tweenSocial);
                }
                PlayForward(m_tweenTree);
            }
            else
            {
                PlayReverse(m_tweenMap);
                PlayReverse(m_tweenSocial);
                PlayReverse(m_tweenTree);
            }
            m_bShowMapBtn = m_toShowMapBtn;
        }
        if (m_bShowMainMenu != m_toShowMainMenu || bForce)
        {
            if (m_toShowMainMenu)
            {
                this.OnShowMainView();
                RefreshIcons();
                HideAllExtendBtn();
                // The menu is moved to the origin and that position becomes the tween's end point,
                // so the forward play always ends at the origin.
                this.m_mainMenu.transform.localPosition = new Vector3(0, 0, 0);
                this.m_mainMenu.to = this.m_mainMenu.transform.localPosition;
                PlayForward(this.m_mainMenu);
        }
            else
            {
                // When the extended menu is open its mask is faded out too. The flag is then
                // cleared so the next OnMainBtn starts from the closed state.
                if (IsMainMuneShowingExtend)
                {
                    HideMainMenu();
                    PlayReverse(this.m_mainMenu);
                }
                else
                {
                    PlayReverse(this.m_mainMenu);
                }
                IsMainMuneShowingExtend = false;
            }
            m_bShowMainMenu = m_toShowMainMenu;
        }
        // The add buttons have no tween; they are looked up by name on each change and switched
        // directly.
        if (m_bShowAddBtn != m_toShowAddBtn || bForce)
        {
            if (m_toShowAddBtn)
            {
                this.GetChildComponent<UIButton>("AddHeartBtn").gameObject.SetActive(true);
                this.GetChildComponent<UIButton>("AddCoinBtn").gameObject.SetActive(true);
            }
            else
            {
                this.GetChildComponent<UIButton>("AddHeartBtn").gameObject.SetActive(false);
                this.GetChildComponent<UIButton>("AddCoinBtn").gameObject.SetActive(false);
            }
            m_bShowAddBtn = m_toShowAddBtn;
        }
    }

    /// <summary>
    /// The social board is hidden only in the OffLine login state; every other state, including
    /// those still connecting, shows it.
    /// </summary>
    void RefreshSocialBtn()
    {
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.OffLine)
        {
            m_socialBoard.gameObject.SetActive(false);
            return;
        }
        m_socialBoard.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs each time the side menus are shown; the VIP board always has its badge and marker
    /// cleared.
    /// </summary>
    protected virtual void RefreshLeftOrRightMenu()
    {
        RefreshSocialBtn();
        RefreshChallengeBtn();
        RefreshMissionBtn();
        RefreshDailyRewardBtn();
        RefreshRiddleBtn();
        RefreshVideoADBtn();
        this.SetHudButtonState(m_vipBoard, 0, false);
    }
    public void ShowFakeHeart(bool val)
    {
        this.m_bShowFakeHeart = val;
    }

    /// <summary>
    /// The board stays hidden until StageAvailableCount reaches OpenDailyRewardsStageNum. Once
    /// shown, its Aim marker follows CanGetDailyReward, and no count badge is ever shown.
    /// </summary>
    protected virtual void RefreshDailyRewardBtn()
    {
        bool bCanCollect = false;
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            m_dailyRewardBoard.gameObject.SetActive(false);
            bCanCollect = false;
        }
        else
        {
                m_dailyRewardBoard.gameObject.SetActive(true);
                
                int pass = 0;
                bCanCollect = LocalUser.Current.CanGetDailyReward(out pass);
        }
        SetHudButtonState(m_dailyRewardBoard, 0, bCanCollect);
    }

    /// <summary>
    /// Hidden below OpenMissionStageNum. The Aim marker shows when the user is logged in, or in
    /// offline mode, with an available mission whose progress has reached its target. When logged
    /// in with an available but unfinished mission, the board's TweenScale is enabled if the last
    /// click is two or more days away. For example, a last click on day 100 with today being day
    /// 103 gives 3, so the board pulses.
    /// </summary>
    void RefreshMissionBtn()
    {
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenMissionStageNum)
        {
            m_missionBoard.gameObject.SetActive(false);
            return;
        }
        else
        {
            m_missionBoard.gameObject.SetActive(true);
        }

        bool bCanCollect;
        if ((CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess || GameEnviroment.Instance.OffLineMode)
                && MissionManager.Instance.MissionAvailable() && MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
        {
            bCanCollect = true;
        }
        else if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess 
            && MissionManager.Instance.MissionAvailable())
        {
            if (Math.Abs(m_lastClickMissionBtnDay - DateTime.Now.DayOfYear) >= 2)
            {
                this.m_missionBoard.GetComponent<TweenScale>().enabled = true;

            }
            bCanCollect = false;
        }
        else
        {
            bCanCollect = false;
        }
        SetHudButtonState(m_missionBoard, 0, bCanCollect);
    }

    /// <summary>
    /// Hidden in the OffLine state or when HasOpenChallenge is 0. Otherwise the badge shows how
    /// many Item_Challenge items the user owns, with no marker.
    /// </summary>
    void RefreshChallengeBtn()
    {
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.OffLine)
        {
            this.m_challengeBoard.gameObject.SetActive(false);
            return;
        }

        if (ChallengeManager.HasOpenChallenge == 0)
        {
            this.m_challengeBoard.gameObject.SetActive(false);
            return;
        }
        this.m_challengeBoard.gameObject.SetActive(true);
        int num = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
        this.SetHudButtonState(this.m_challengeBoard, num, false);
    }

    /// <summary>
    /// Hook run at the start of every Update; empty here.
    /// </summary>
    public virtual void OnUpdate()
    {

    }

    /// <summary>
    /// Hook told whether the extended menu is opening (true) or closing (false); empty here.
    /// </summary>
    protected virtual void OnShowMenu(bool forward)
    {
        
    }

    /// <summary>
    /// Per-frame driver: it runs the subclass hook first, then applies pending visibility changes.
    /// After that it keeps the visible counters moving toward the current totals, completes a
    /// delayed hide and refreshes the social badge.
    /// </summary>
    public void Update()
    {
        this.OnUpdate();
        UpdateItems(false);
        if (m_bShowHeart)
        {
            RefreshHeart();
        }
        if (m_bShowCoins)
        {
            // SetNumber with a duration is called every frame, so the counter keeps following the
            // coin total while the board is shown.
            m_coinNumber.SetNumber(LocalUser.Current.Coins, 0.2f);
        }
        if (m_bShowCampaionPoint)
        {
            m_campaionPointNumber.SetNumber(LocalUser.Current.PetPoint, 0.1f);
        }
        // A value above 0.1 marks a pending delayed hide; one second after it, the root is
        // switched off and the mark is cleared.
        if (m_hideAllTime > 0.1f)
        {
            if (Timer.GetSysTimeSinceStartUp() > m_hideAllTime + 1)
            {
                mUIObject.gameObject.SetActive(false);
                m_hideAllTime = 0;
            }
        }

        // Only while logged in and on the map, and at most once every three seconds, the social
        // badge is set to the number of messages whose type is neither AgreeUnLockHelp nor
        // SendReduceRiddleTime.
        if (CloudLoginManager.Instance != null && 
            CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess
            && GlobalVars.CurAppFlow == TAppFlow.Map
            && Timer.GetSysTimeSinceStartUp() - m_lastRefreshTime > 3)
        {
            m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();

            int num = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp && p.MsgType != KiiMsgType.SendReduceRiddleTime).Count();
            this.SetHudButtonState(m_socialBoard, num, false);
        }
    }

    /// <summary>
    /// Looks up the HUD children by name, registers click handlers and starts every board inactive.
    /// PetPoint is searched beneath the campaign point board and Gold beneath the coins board, so
    /// those boards must be found first. m_GoldBoard and m_tweenCoins refer to the same CoinsBoard
    /// object, as do m_tweenSocial and m_socialBoard. It ends by snapping both counters to the
    /// current totals.
    /// </summary>
    protected virtual void InitMenu()
    {
        m_bagBtn = GetChildComponent<UIButton>("BagBtn");
        m_mainMenu = GetChildComponent<TweenPosition>("MainMenu");
        m_soundBtn = GetChildComponent<UIButton>("SoundBtn");
        m_musicBtn = GetChildComponent<UIButton>("MusicBtn");
        m_outBtn = GetChildComponent<UIButton>("OutBtn");
        m_settingBtn = GetChildComponent<UIButton>("SettingBtn");
        m_helpBtn = GetChildComponent<UIButton>("HelpBtn");
        m_mainMask = GetChildComponent<TweenAlpha>("BlockerBtn");
        m_out1Btn = GetChildComponent<UIButton>("OutBtn1");

        m_leftMenu = GetChildComponent<TweenPosition>("LeftMenu");
        m_rightMenu = GetChildComponent<TweenPosition>("RightMenu");

        m_tweenHeart = GetChildComponent<TweenPosition>("HeartBoard");
        m_tweenCoins = GetChildComponent<TweenPosition>("CoinsBoard");
        m_tweenCompaion = GetChildComponent<TweenPosition>("CompaionBoard");
        m_GoldBoard = GetChildComponent<Transform>("CoinsBoard");

        m_achivementBtn = GetChildComponent<UIButton>("ArchivementBtn");
        m_webBoard = GetChildComponent<Transform>("WebBoard");
        m_missionBoard = GetChildComponent<Transform>("MissionBoard");
        m_socialBoard = GetChildComponent<Transform>("SocialBoard");
        m_challengeBoard = GetChildComponent<Transform>("ChallengeBoard");
        m_archivementBoard = GetChildComponent<Transform>("ArchivementBoard");
        m_vipBoard = GetChildComponent<Transform>("VIPBoard");
        m_dailyRewardBoard = GetChildComponent<Transform>("DailyRewardBoard");
        m_giftBoard = GetChildComponent<Transform>("GiftBagBoard");
        m_maxHeart = GetChildComponent<Transform>("HeartMax");
        AddChildComponentMouseClick("ChallengeBtn", OnChallengeBtnClick);



        m_campaionPointNumber = GetChildComponent<NumberDrawer>("CampaionPointCount");

        Heart = GetChildComponent<UISprite>("HeartBtn");
        PetPoint = UIToolkits.FindComponent<UISprite>(m_tweenCompaion.transform, "PetPointIcon");
        Gold = UIToolkits.FindComponent<UISprite>(m_GoldBoard, "StoreBtn");

        m_tweenMap = GetChildComponent<TweenPosition>("MapBtn");
        m_tweenSocial = GetChildComponent<TweenPosition>("SocialBoard");
        m_tweenTree = GetChildComponent<TweenPosition>("TreeBoard");
        this.m_tweenHeart.gameObject.SetActive(false);
        m_tweenMap.gameObject.SetActive(false);
        m_tweenCoins.gameObject.SetActive(false);
        m_tweenCompaion.gameObject.SetActive(false);
        m_leftMenu.gameObject.SetActive(false);
        m_rightMenu.gameObject.SetActive(false);
        m_mainMenu.gameObject.SetActive(false);
        // The tree board may be absent, so it is the only board here checked for null.
        if (m_tweenTree != null)
        {
            m_tweenTree.gameObject.SetActive(false);
        }
        this.GetChildComponent<Transform>("MyInfoBtn").gameObject.SetActive(true);
        AddChildComponentMouseClick("MyInfoBtn", OnClickMyInfo);
        AddChildComponentMouseClick("MissionBtn", OnMissionBtnClick);
        AddChildComponentMouseClick("DailyRewardBtn", OnDailyRewardBtnClick);


        AddChildComponentMouseClick("OutBtn", delegate()
        {
            OnQuitClicked();
        });

        AddChildComponentMouseClick("OutBtn1", delegate()
        {
            OnQuitClicked();
        });
        AddChildComponentMouseClick("HelpBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());
        });
        m_mainBtn = GetChildComponent<UIButton> ("MainBtn");
        AddChildComponentMouseClick("MainBtn", OnMainBtn);
        AddChildComponentMouseClick("BlockerBtn", OnMainBtn);
        // Settings are ignored while the map head is in the FlyBird move flow.
        AddChildComponentMouseClick("SettingBtn", delegate()
        {
            if (MapController.Instance != null && MapController.Instance.HeadMoveFlow == MapController.MoveFlow.FlyBird)
            {
                return;
            }
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.CreateWindow<UISetting>());
        });
        OnHideAllGameObj();
        m_flyBag = GetChildComponent<TweenPosition>("FlyBag");
        // The UserBoard, if present, is hidden when challenges are disabled.
        if (GameEnviroment.Instance.UseChallenge == false && GetChildComponent<Transform>("UserBoard"))
        {
            GetChildComponent<Transform>("UserBoard").gameObject.SetActive(false);
        }

        AddChildComponentMouseClick("ArchivementBtn", OnAchievementBtnClick);
        AddChildComponentMouseClick("AddHeartBtn", OnAddHeart);

        AddChildComponentMouseClick("MapBtn", OnMapBtnClick);

        m_coinNumber = GetChildComponent<NumberDrawer>("MoneyNumber");

        m_addCoinBtn = GetChildComponent<UIButton>("AddCoinBtn");
        m_addHeartBtn = GetChildComponent<UIButton>("AddHeartBtn");
        // When the store is hidden, a message is shown instead. If another popup is already open,
        // nothing happens. Otherwise the coin tab of the store opens, the OpenMall pay score is
        // recorded and, with analytics on, a design event is logged.
        EventDelegate.Set(m_addCoinBtn.onClick, delegate()
        {
            if (GameEnviroment.Instance.HideStore == 1)
            {
                UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
                return;
            }
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
            {
                return;
            }
            PaymentManager.GetInstance().CartType = "UIStore";
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            LocalUser.Current.ChangePayScore(PayScores.OpenMall, 0);
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:CoinBtn");
            }
        });
        AddChildComponentMouseClick("SocialBtn", OnSocialBtnClick);
        m_socialBtn = GetChildComponent<UIButton>("SocialBtn");
        m_campaionPointNumber.SetNumberRapid (LocalUser.Current.PetPoint);  
        AddChildComponentMouseClick("BagBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBaggage>());
        });
        ImmediateUpdateCoinPetPoint();
    }


    /// <summary>
    /// Today's day is recorded and the pulse stopped before the login check, so the click counts
    /// even when the window cannot open yet. When the login state is neither LoginSuccess nor
    /// OffLine, the connecting window is shown with this handler as its callback and automatic
    /// login is retried. The callback runs this method again, which checks the state anew.
    /// </summary>
    void OnMissionBtnClick()
    {
        Debug.Log("lordetec--HudManager--OnMissionBtnClick:" + CloudLoginManager.Instance.CurrLoginState);
        //first value store
        m_lastClickMissionBtnDay = DateTime.Now.DayOfYear;
        DB.SetInt("MissionBtnLastClickDay", m_lastClickMissionBtnDay);
        //stop the mission tween scale
        this.m_missionBoard.GetComponent<TweenScale>().enabled = false;
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            Debug.Log("lordetec--HudManager--OnMissionBtn--Login");
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(delegate()
            {
                OnMissionBtnClick();
            });
            CloudLoginManager.Instance.RetryAutoLogin();
        }
        else
        {
            Debug.Log("lordetec--HudManager--OnMissionBtn--ShowMission");
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
        }
    }

    /// <summary>
    /// Uses the same login gate as the mission button: any state other than LoginSuccess or OffLine
    /// shows the connecting window and retries login before the daily rewards window can open.
    /// </summary>
    protected void OnDailyRewardBtnClick()
    {
        Debug.Log("lordetec--HudManager--OnDailyRewardBtnClick");
        if ((CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine))
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(delegate()
            {
                OnDailyRewardBtnClick();
            });
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
    }

    /// <summary>
    /// Plays the BoardIn sound when sound effects are on and pops up the UIBlockerSelector window.
    /// </summary>
    public virtual void OnMapBtnClick()
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("BoardIn");
        }
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>());
    }

    /// <summary>
    /// Same login gate as the mission button; once it passes, the social window opens through
    /// ShowSocialUI rather than as a popup.
    /// </summary>
    public virtual void OnSocialBtnClick()
    {
        Debug.Log("lordetec--HudManager--OnSocialBtnClick");
        if ((CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine))
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(delegate()
            {
                OnSocialBtnClick();
            });
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI();
    }

    /// <summary>
    /// No login check here; with analytics on a design event is logged before the challenge list
    /// opens.
    /// </summary>
    public virtual void OnChallengeBtnClick()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeBtnClick");
        }
        LoginState.Instance.PopChallengeListUI();
    }

    /// <summary>
    /// Same login gate as the mission button, after which the achievement window pops up.
    /// </summary>
    void OnAchievementBtnClick()
    {
        Debug.Log("lordetec--HudManager--OnAchievementBtnClick");
        if ((CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine))
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(delegate()
            {
                OnAchievementBtnClick();
            });
            CloudLoginManager.Instance.RetryAutoLogin();
            return;
        }
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIArchivement>());
    }

    /// <summary>
    /// Opens the user info window with empty strings for all three identifiers.
    /// </summary>
    public virtual void OnClickMyInfo()
    {
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Runs on every Update while the heart board is shown; the base version delegates to
    /// HeartManager.
    /// </summary>
    protected virtual void RefreshHeart()
    {
        HeartManager.RefreshHeart();
    }

    /// <summary>
    /// Registers the map, music and sound buttons of the extended menu. Each toggle persists its
    /// new state as 1 or 0 and calls RefreshIcons so subclasses can redraw the buttons.
    /// </summary>
    private void InitMainMenu()
    {
        AddChildComponentMouseClick("MapBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>());
            CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        });
        AddChildComponentMouseClick("MusicBtn", delegate()
        {
            GlobalVars.UseMusic = !GlobalVars.UseMusic;
            DB.SetInt("Music", (!GlobalVars.UseMusic ? 0 : 1));
            AudioController.EnableMusic(GlobalVars.UseMusic);
            // When music is switched on outside the three game modes the map music plays; inside
            // them, GameLogic's PlayMusic is used.
            if (GlobalVars.UseMusic)
            {
                if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
                {
                    AudioController.PlayMusic("MapMusic");
                }
                else
                {
                    GameLogic.Singleton.PlayMusic();
                }
            }
            RefreshIcons();
        });
        AddChildComponentMouseClick("SoundBtn", delegate()
        {
            GlobalVars.UseSFX = !GlobalVars.UseSFX;
            DB.SetInt("SFX", (!GlobalVars.UseSFX ? 0 : 1));
			// DisableAudio is set to the opposite of the new sound effects flag.
			SingletonMonoBehaviour<AudioController>.Instance.DisableAudio = !GlobalVars.UseSFX;
            RefreshIcons();
        });
        
    }

    /// <summary>
    /// Deactivates every extended menu button and the blocker mask. Sound, music, help and the
    /// second quit button may be missing and are null-checked; the remaining ones must exist.
    /// </summary>
    public void HideAllExtendBtn()
    {
        if (m_soundBtn != null)
        {
            m_soundBtn.gameObject.SetActive(false);
        }
        if (m_musicBtn != null)
        {
            m_musicBtn.gameObject.SetActive(false);
        }
        m_outBtn.gameObject.SetActive(false);
        m_settingBtn.gameObject.SetActive(false);
        if (m_helpBtn != null)
        {
            m_helpBtn.gameObject.SetActive(false);
        }
        m_mainMask.gameObject.SetActive(false);
        if (m_out1Btn != null)
        {
            m_out1Btn.gameObject.SetActive(false);
        }
        m_achivementBtn.gameObject.SetActive(false);
        m_bagBtn.gameObject.SetActive(false);
    }

    #region xmlchange
    /// <summary>
    /// Opens or closes the extended menu. Outside challenge mode, while an FTUE is pending (HasFtue
    /// with StageFTUEFinished below CurStageNum), it proceeds only in normal play with a current
    /// step type other than FTUEFlow_None. It also does nothing while UIFTUENew is visible or the
    /// map is moving. Sound, menu, blur and pause all read IsMainMuneShowingExtend before the last
    /// line flips it, so that flip must stay last.
    /// </summary>
    public void OnMainBtn()
    {
        //for Ftue
        if (TAppFlow.GameMode_Challenge != GlobalVars.CurAppFlow && 
            FtueManager.Instance != null && FtueManager.Instance.HasFtue() && LocalUser.Current.StageFTUEFinished < GlobalVars.CurStageNum)
        {
            if (TAppFlow.GameMode_Normal != GlobalVars.CurAppFlow)
            {
                return;
            }
            else if (FTUEFlow.FTUEFlow_None == FtueManager.Instance.CurrentFtue.ftueType)
            {
                return;
            }
        }

        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            return;
        }

        if (MapController.Instance != null && MapController.Instance.IsMoving())
        {
            return;
        }
        
        if (GlobalVars.UseSFX)
        {
            if (!IsMainMuneShowingExtend)
            {
                AudioController.Play("BoardIn");
            }
            else
            {
                AudioController.Play("BoardOut");
            }
        }

        if (!IsMainMuneShowingExtend)
        {
            ShowMainMenu();
            CameraEffectManager.Singleton.BlurGameArea(true, false, true);
        }
        else
        {
            HideMainMenu();
            CameraEffectManager.Singleton.BlurGameArea(false, false, false);

        }

        // In the three game modes, opening the menu shows native ads with argument 10 and pauses
        // the game; closing it resumes the game with true.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {

            if (GameLogic.Singleton != null)
            {
                if (!IsMainMuneShowingExtend)
                {
                    Debug.Log("lordetec--HudManager--OnMainBtn暂停");
                    MyAdvertisementManager.OnShowNativeAds(10);
                    
                    GameLogic.Singleton.PauseGame();


                }
                else
                {
                    GameLogic.Singleton.ResumeGame(true);
                }
            }
        }
        IsMainMuneShowingExtend = !IsMainMuneShowingExtend;
    }

    /// <summary>
    /// Notifies subclasses, fades the blocker mask in from its start and refreshes icons.
    /// </summary>
    protected void ShowMainMenu()
    {
        this.OnShowMenu(true);
        ShowMainMenuItem(m_mainMask);
        RefreshIcons();
    }

    /// <summary>
    /// Notifies subclasses and fades the mask out; the mask is deactivated when its fade ends.
    /// </summary>
    protected void HideMainMenu()
    {
        this.OnShowMenu(false);
        HideMainMenuItem(m_mainMask);
    }

    protected virtual void RefreshIcons()
    {
    }
    /// <summary>
    /// Resets the tweener to its forward start and clears finished callbacks, so a deactivation
    /// queued by an earlier HideMainMenuItem cannot hide it after it appears.
    /// </summary>
    protected void ShowMainMenuItem(UITweener tweener)
    {
        tweener.gameObject.SetActive(true);
        tweener.direction = AnimationOrTween.Direction.Forward;
        tweener.ResetToBeginning();
        
        tweener.onFinished.Clear();
        tweener.PlayForward();
    }
    /// <summary>
    /// The direction is set to Reverse before the reset, so the reset uses the reverse starting
    /// point. When the tween finishes, the optional callback runs before the object is deactivated.
    /// </summary>
    protected void HideMainMenuItem(UITweener tweener, System.Action callback = null)
    {

        tweener.direction = AnimationOrTween.Direction.Reverse;
        tweener.ResetToBeginning();

        tweener.PlayReverse();
        EventDelegate.Set(tweener.onFinished, delegate()
            {
                if (callback != null)
                {
                    callback();
                }
                tweener.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// An open stage editor is hidden, and an open extended menu is closed through OnMainBtn, which
    /// also resumes a paused game. Any tutorial window is ended. Outside the three game modes, the
    /// static exit method on the ILBridge Java class is called with the current Unity activity, and
    /// then the quit confirmation pops up.
    /// </summary>
    public void OnQuitClicked()
    {
        if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
        }
		if (IsMainMuneShowingExtend) {
			Debug.Log ("lordetec--HudManager--OnQuitClicked退出");
            isQuit = true;
			OnMainBtn();
		}

		if (UIWindowManager.Singleton.IsVisible<UIFTUENew>()) {
			UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().EndFTUE ();
		}
		if (UIWindowManager.Singleton.IsVisible<UIFTUE>()) {
			UIWindowManager.Singleton.GetUIWindow<UIFTUE>().EndFTUEStep ();
		}
		if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
		{
            AndroidJavaClass bridge = new AndroidJavaClass("org.roid.sharp.ILBridge");  
            bridge.CallStatic("exit",new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"));  
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitConfirm>());

            Debug.Log("lordetec--HudManager--OnQuitClicked--UIQuitConfirm");
			return;
		}
		else
		{
			// Inside a game mode the quit dialog is withheld while loading, while the back button
			// is locked, while NeedPlayArearTip is 1 or while the stage target window is visible.
			if (GlobalVars.IsLoading)
			{
			    	return;
			}
			if (GlobalVars.LockBackButton)
			{
				return;
			}
			if (GlobalVars.NeedPlayArearTip == 1)
			{
				return;
			}

			if (UIWindowManager.Singleton.IsVisible<UIStageTarget>())
			{
				return;
			}

			if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
			{
				UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
			}

			GameState.Instance.PopUpQuitGameUI(true);
            Debug.Log("lordetec--HudManager--OnQuitClicked--PopQuitGameUI");
		}

    }
    #endregion xmlchange
    /// <summary>
    /// Logs a design event when analytics is on. After 0.4 s, one sprite flies from the button to
    /// the pet point icon, aimed 15 screen pixels to its right, over 1.0 s. A further 1.0 s later
    /// two pet points are added, logged as a resource event when analytics is on, and the callback
    /// runs.
    /// </summary>
    public void PraiseUser(string userAccount, UIButton bt, Action callback = null)
    {
        Camera cam = GlobalVars.cameraUI.GetComponent<Camera>();
        if (GameEnviroment.Instance.EnableGA)
        {
             GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:GetPetPointBySentiment", 2);
        }
        //lordetec--点赞效果
        Timer.AddDelayFunc(0.4f, delegate()
        {
            Vector3 scrfrom = (Vector3)UIToolkits.GetUIObjectScreenPos(bt.transform, cam);
            Vector3 scrto = (Vector3)UIToolkits.GetUIObjectScreenPos(HudManager.Instance.PetPoint.transform, cam);
            scrto.x += 15;
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "AddPetPoint2", scrfrom, scrto, 1.0f, 0.0f, null);
            Timer.AddDelayFunc(1.0f, delegate()
            {
                PetManager.Singleton.AddPetPoint(2);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", 2, "Pet", "Like");
                }
                if (callback != null)
                {
                    callback();
                }
            });

        });
    }

    /// <summary>
    /// Marks the next PlayFlyRewards call as a submitted reward, with the type and name used as its
    /// analytics fields.
    /// </summary>
    public void SubmitRewards(string type, string name)
    {
        m_rewardItemType = type;
        m_rewardItemName = name;
        m_submitReward = true;
    }

    /// <summary>
    /// trans数量必须跟Reward相等
    /// </summary>
    public void PlayFlyRewards(GameRewards rewards, Transform trans, System.Action endCb = null, float goldDelayTime = 0.6f)
    {
        // Builds one entry per reward item, each the same transform, so the array overload gets a
        // matching count.
        Transform[] temptrans = new Transform[rewards.Items.Count];
        for (int i = 0; i < temptrans.Length; i++)
        {
            temptrans[i] = trans;
        }
        PlayFlyRewards(rewards, temptrans, endCb, goldDelayTime);
    }

    /// <summary>
    /// Pet points and gold fly to their icons at once and are credited after goldDelayTime seconds
    /// (0.6 by default). Items are granted immediately and handed, with their sources and counts,
    /// to PlayFlyItems, which receives endCb. With no items, endCb is scheduled after 1.0 s
    /// instead. trans needs an entry for every reward item, and other reward types are skipped.
    /// </summary>
    public void PlayFlyRewards(GameRewards rewards, Transform[] trans, System.Action endCb = null, float goldDelayTime = 0.6f)
    {
        System.Collections.Generic.List<PurchasedItem> itemsTemp = new System.Collections.Generic.List<PurchasedItem>();
        System.Collections.Generic.List<Transform> fromsTemp = new System.Collections.Generic.List<Transform>();
        System.Collections.Generic.List<int> numsTemp = new System.Collections.Generic.List<int>();
        // The delayed callbacks read the flag of this batch, as it is now.
        bool submitReward = m_submitReward;
        for (int i = 0; i < rewards.Items.Count; i++)
        {
            // Copied per iteration so each delayed callback reads its own item rather than the
            // loop's final index.
            int index = i;
            switch (rewards.Items[i].Type)
            {
                case GameRewardType.PetPoint:

                    Instance.PlayFlyEffect(HudFlyEffect.PetPoint, trans[i], rewards.Items[i].Value);
                    Timer.AddDelayFunc(goldDelayTime, delegate()
                    {
                        PetManager.Singleton.AddPetPoint(rewards.Items[index].Value);
                        if (submitReward && GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewards.Items[index].Value, m_rewardItemType, m_rewardItemName);
                        }
                    });
                    break;
                case GameRewardType.Gold:

                    Instance.PlayFlyEffect(HudFlyEffect.Gold, trans[i], rewards.Items[i].Value);
                    Timer.AddDelayFunc(goldDelayTime, delegate()
                    {
                        PaymentManager.GetInstance().AddCoins(rewards.Items[index].Value, true);
                        if (submitReward && GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rewards.Items[index].Value, m_rewardItemType, m_rewardItemName);
                        }
                    });
                    break;
                case GameRewardType.Item:
                    itemsTemp.Add(rewards.Items[i].ItemId);
                    fromsTemp.Add(trans[i]);
                    numsTemp.Add(rewards.Items[i].Value);
                    GameUserItemManager.Instance.AddItem(rewards.Items[i].ItemId, rewards.Items[i].Value, rewards.Items[i].TimeLimit);
                    break;
                default:
                    break;
            }
        }
        if (itemsTemp.Count > 0)
        {
            PlayFlyItems(itemsTemp, fromsTemp, numsTemp, endCb);
        }
        else
        {
            Timer.AddDelayFunc(1.0f, endCb);
        }
        // Cleared right away so only this batch reports; its callbacks use the copy taken before
        // the loop.
        m_submitReward = false;
    }

    /// <summary>
    /// The base version only activates the HUD root.
    /// </summary>
    public virtual void PlayFlyItem(PurchasedItem item, Transform from, int num, System.Action endCb = null)
    {       
        mUIObject.gameObject.SetActive(true);
    }

    /// <summary>
    /// Empty here, so endCb is not invoked unless a subclass overrides this.
    /// </summary>
    public virtual void PlayFlyItems(System.Collections.Generic.List<PurchasedItem> items, System.Collections.Generic.List<Transform> froms, System.Collections.Generic.List<int> nums, System.Action endCb)
    {
    }

    /// <summary>
    /// child class override with animation.
    /// </summary>
    public virtual void FlyItem(PurchasedItem item, Transform from, int num, System.Action endCb)
    {

    }

    public void PlayFlyEffect(HudFlyEffect effect, UISprite from, int addnum)
    {
        PlayFlyEffect(effect, from.transform, addnum);
    }
    /// <summary>
    /// Picks the target icon and how many sprites fly. Hearts fly one per heart. Gold above 100
    /// flies addnum/10 capped at 20, otherwise addnum/2. Pet points above 100 fly addnum/2 capped
    /// at 20, otherwise addnum/2. For example, 500 gold gives 20, 150 gold gives 15, 60 gold gives
    /// 30, 150 pet points give 20 and 1 of either gives 0. Returns the time reported for the last
    /// flight.
    /// </summary>
    public float PlayFlyEffect(HudFlyEffect effect, Transform from, int addnum)
    {
        Camera cam = GlobalVars.cameraUI.GetComponent<Camera>();
        Vector2 scrfrom = UIToolkits.GetUIObjectScreenPos(from, cam);
        int flyCount = 0;
        UISprite sprTarget = null;
        Vector2 tarPos = Vector2.zero;
        switch (effect)
        {
            case HudFlyEffect.Heart:
                tarPos = UIToolkits.GetUIObjectScreenPos(Heart.transform, cam);
                sprTarget = Heart;
                flyCount = addnum;
                break;
            case HudFlyEffect.Gold:
                tarPos = UIToolkits.GetUIObjectScreenPos(Gold.transform, cam);
                sprTarget = Gold;
                if (addnum > 100)
                {
                    flyCount = Math.Min(addnum / 10, 20);
                }
                else
                {
                    flyCount = addnum / 2;
                }
                break;
            case HudFlyEffect.PetPoint:
                tarPos = UIToolkits.GetUIObjectScreenPos(PetPoint.transform, cam);
                sprTarget = PetPoint;
                if (addnum > 100)
                {
                    flyCount = Math.Min(addnum / 2, 20);
                }
                else
                {
                    flyCount = addnum / 2;
                }
                break;
        }
        // The flying sprite uses the target icon's own sprite name.
        string name = sprTarget.spriteName;
        return PlayFlyEffect(name, EffectSprite.UIBoardSpriteOnUI, sprTarget, scrfrom, tarPos, flyCount);
    }
    /// <summary>
    /// Chooses the curve from the screen halves. A start right of centre uses ItemRewardFlyRight
    /// when the target is higher and ItemRewardFlyLeft otherwise; a start left of centre does the
    /// reverse. For example, with width 1080, a start at (800, 300) and a target at (100, 1800),
    /// 800 &gt; 540 and 1800 &gt; 300 give ItemRewardFlyRight. Flights start 0.05 s apart, so 20
    /// flights span 0.95 s.
    /// </summary>
    public float PlayFlyEffect(string spriteName, EffectSprite flyEffectCase, UISprite effectTarget, Vector2 frompos, Vector2 topos, int flyCount)
    {
        Action playTargetAnim = null;
        float lasttime = 0.0f;

        int wide = BaseApplication.BaseSingleton.Width / 2;
        string effectName = string.Empty;
        if (frompos.x > wide)
        {
            if (topos.y > frompos.y)
            {
                effectName = "ItemRewardFlyRight";
            }
            else
            {
                effectName = "ItemRewardFlyLeft";
            }
        }
        else
        {
            if (topos.y > frompos.y)
            {
                effectName = "ItemRewardFlyLeft";
            }
            else
            {
                effectName = "ItemRewardFlyRight";
            }
        }
        for (int i = 0; i < flyCount; i++)
        {
            lasttime = FlyEffectManager.Singleton.AddFlyEffect(flyEffectCase, spriteName,
                effectName, frompos, topos, 0.0f, 0.05f * i,                 
                 playTargetAnim ?? (playTargetAnim = () =>
                 {
                     if (effectTarget == null)
                     {
                         return;
                     }
                     Animation ani = effectTarget.GetComponent<Animation>();
                     if (ani != null)
                     {
                         ani.Rewind();
                         ani.Play();
                     }
                 }));
        }
        // Stays 0 when flyCount is 0, since no flight is added.
        return lasttime;
    }

    /// <summary>
    /// Sets both counters at once, without the animated count that Update uses.
    /// </summary>
    public void ImmediateUpdateCoinPetPoint()
    {
        m_coinNumber.SetNumberRapid(LocalUser.Current.Coins);
        m_campaionPointNumber.SetNumberRapid (LocalUser.Current.PetPoint);
    }

    /// <summary>
    /// Scales the main menu uniformly on all three axes.
    /// </summary>
    public void SetScale(float scale)
    {
        this.m_mainMenu.transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Hooks called from RefreshLeftOrRightMenu; both are empty here.
    /// </summary>
    protected virtual void RefreshRiddleBtn()
    {
    }

    protected virtual void RefreshVideoADBtn()
	{
	}

    /// <summary>
    /// Ignored while a popup is open. With hearts at the maximum, the HeartMax child under
    /// TopLeft/HeartBoard replays its colour tween and nothing opens. Otherwise the no-more-hearts
    /// window opens as a sub window, with ClickedStageNumber set to -1.
    /// </summary>
    protected virtual void OnAddHeart()
    {
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
        {
            return;
        }
        if (HeartManager.HeartCount == HeartManager.MaxHeartCount)
        {
            Transform maxHeart = UIToolkits.FindChild(mUIObject.transform.Find("TopLeft").Find("HeartBoard"), "HeartMax");
            TweenColor packColorTween = maxHeart.GetComponent<TweenColor>();
            packColorTween.enabled = true;
            packColorTween.ResetToBeginning();
            packColorTween.PlayForward();
            return;
        }

        UINoMoreHearts.ClickedStageNumber = -1;
        Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
    }

    void OnHideAllGameObj()
    {
        Debug.Log("底部成就界面this.m_achivementBtn.transform.localScale = Vector3.zero;");
    }

    void OnPauseBtnClick()
    {
        
        Debug.Log("lordetec--HudManager--OnPauseBtnClick--暂停按钮:" + GlobalVars.CurAppFlow);
    }
}
