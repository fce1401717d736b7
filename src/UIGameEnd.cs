/*
 * Drives the popup shown when a stage is failed by running out of moves or by a time bomb going
 * off, offering ways to continue or to quit. OnCreate caches widgets and wires buttons, while
 * OnShow and RefreshBoard read the fail reason from GameLogic to pick the item to sell, its price,
 * and which board is visible: normal, one-off purchase, or ad discount. The continue handlers
 * (item or coins, discounted coins, rewarded video, gift bag purchase) resume play through
 * Add5StepAndResumeGame when they succeed. That method raises GameLogic.AddStepCount, so
 * CalcItemPrice charges more for the next continue. Quitting goes through OnEndGameClicked, which
 * may first ask for confirmation, and then the static GiveUp; m_reducePlusStepCoin and
 * m_lastWatchVideoTime carry the discount and the video cooldown between RefreshBoard, OnUpdate
 * and the click handlers.
 */
using System;
using cn.sharesdk.unity3d;
using GameHelper.DesignPattern.Singleton;
using UnityEngine;

public class UIGameEnd : UIWindow
{

    /// <summary>
    /// Shows the coin price on the normal board; OnShow sets it to 0 when the player already owns
    /// the needed item.
    /// </summary>
    private NumberDrawer m_GoldNum;
    private UILabel m_info;
    /// <summary>
    /// Public, but RefreshBoard re-points it to the Item sprite of the board it activates, so later
    /// calls such as Add5StepAndResumeGame act on the sprite of the board chosen last.
    /// </summary>
    public UISprite m_itemimg;
    public UISprite m_noAdsImg;

    /// <summary>
    /// Graphic shown instead of the single item image, only for the combined step-and-bomb failure
    /// in OnShow.
    /// </summary>
    private Transform m_BombAndStep;

    /// <summary>
    /// Item that a continue buys or uses, derived from the fail reason in both OnShow and
    /// RefreshBoard; it stays None for an unmatched reason, and then Add5StepAndResumeGame adds
    /// neither steps nor bomb time.
    /// </summary>
    private PurchasedItem m_needToBuyItem;

    private UIButton m_playWithItem;
    private UIButton m_playWithGold;
    private UIButton m_playWithRewardedVideo;
    private string videoId = string.Empty;//需要观看视频的id
    /// <summary>
    /// First UILabel under the rewarded-video button; it is active only while the video cooldown
    /// runs.
    /// </summary>
    private UILabel m_playWithVideoCountDown;
    private UILabel m_itemNum;

    private Transform m_body;
    private Transform m_buy1Board;
    private Transform m_NormalBoard;
    private Transform m_VideoBoard;

    /// <summary>
    /// Fetched only by SetShowMap in challenge mode; it is null until that has run once, which
    /// OnHide checks.
    /// </summary>
    private UIChallengeMap m_map;
    private UIButton m_giveUpChallengeBtn;
    private UIButton m_giveUpBtn;
    /// <summary>
    /// Y position read once in OnCreate, so SetShowMap always offsets from the prefab value and
    /// never from an already shifted position.
    /// </summary>
    private float m_originGiveUpChallengePos;

    /// <summary>
    /// The mode flags are recomputed at the start of every RefreshBoard; buy1 mode takes priority,
    /// and the ad-discount mode can only be entered when buy1 mode is off.
    /// </summary>
    private bool m_buy1Mode;
    private bool m_AdOffMode;
    /// <summary>
    /// True only when RefreshBoard enabled the rewarded-video button; while it is true the gift-ad
    /// discount is not set up.
    /// </summary>
    private bool m_RewardedVideoAvailable;

    private Transform m_watchVideoHintBoard;
    private Transform m_watchVideoHintBoard1;
    private UILabel m_watchADHint;
    private UIButton m_playADBtn;
    private UIButton m_adsDiscountBtn;
    private UILabel m_goldNumWatchVideo;

    public static int m_failedCount;
    /// <summary>
    /// Coins taken off the continue price once a gift ad is watched; RefreshBoard sets it, a free
    /// continue sets it equal to the full price, and OnPlayWithDiscount and the video board label
    /// subtract it.
    /// </summary>
    private int m_reducePlusStepCoin = 0;

    public static bool m_confirmCanceled;//标志位：点击右上角退出按钮，但是点击了取消，则置为true
    /// <summary>
    /// Time of the last completed rewarded video, from Timer.GetSysTimeSinceStartUp; 0 means none
    /// yet for this instance, and it drives the 1800-unit cooldown in RefreshBoard and OnUpdate.
    /// </summary>
    private float m_lastWatchVideoTime;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    /// <summary>
    /// Caches board transforms and widgets by child name and wires the buttons; OnShow,
    /// RefreshBoard and the click handlers use most of these fields without null checks, so this
    /// must run first.
    /// </summary>
    public override void OnCreate()
    {

        base.OnCreate();

        m_NormalBoard = GetChildComponent<Transform>("NormalBoard");
        m_buy1Board = GetChildComponent<Transform>("Buy1Board");
        m_VideoBoard = GetChildComponent<Transform>("WatchVideoBoard");
        m_watchVideoHintBoard = GetChildComponent<Transform>("WatchVideoHintBoard");
        m_watchADHint = m_watchVideoHintBoard.FindComponent<UILabel>("MessageLabel");
        m_playADBtn = m_watchVideoHintBoard.FindComponent<UIButton>("PlayVideoBtn");

        // Both the pay button and the item button call OnPlayWithGold, which tries to use an owned
        // item first and only then spends coins.
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithPayBtn", OnPlayWithGold);
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithRewardedVideo", OnPlayWithVideo);
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithItem", OnPlayWithGold);
        // The video board's button redeems the ad discount, while the hint board's button plays
        // the gift ad that unlocks it.
        UIToolkits.AddChildComponentMouseClick(m_VideoBoard, "PlayOnWithVideo", OnPlayWithDiscount);
        UIToolkits.AddChildComponentMouseClick(m_watchVideoHintBoard, "PlayVideoBtn", OnPlayAdsDiscount);
        AddChildComponentMouseClick("PlayOnWithBuy1", OnPlayWithBuy1);

        m_GoldNum = m_NormalBoard.FindComponent<NumberDrawer>("GoldNum");
        m_BombAndStep = m_NormalBoard.FindComponent<Transform>("BombAndStep");

        m_info = mUIObject.transform.FindComponent<UILabel>("AlertInfo");

        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "GiveUpBtn", OnEndGameClicked);
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "GiveUpChallengeBtn", OnEndGameClicked);
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "ConfirmQuitBtn", OnEndGameClicked);

        m_playWithItem = GetChildComponent<UIButton>("PlayOnWithItem");
        m_playWithGold = GetChildComponent<UIButton>("PlayOnWithPayBtn");
        m_playWithRewardedVideo = GetChildComponent<UIButton>("PlayOnWithRewardedVideo");
        // The rewarded-video button is optional; when it is absent the countdown label stays null,
        // and OnUpdate and RefreshBoard skip all video handling because they test the button
        // first.
        if (m_playWithRewardedVideo != null)
        {
            m_playWithVideoCountDown = m_playWithRewardedVideo.transform.FindComponent<UILabel>();
        }
        m_itemNum = GetChildComponent<UILabel>("ItemNum");

        m_giveUpChallengeBtn = GetChildComponent<UIButton>("GiveUpChallengeBtn");
        m_giveUpBtn = GetChildComponent<UIButton>("GiveUpBtn");
        m_originGiveUpChallengePos = m_giveUpChallengeBtn.transform.localPosition.y;

        m_adsDiscountBtn = GetChildComponent<UIButton>("PlayOnWithVideo");
        m_goldNumWatchVideo = m_adsDiscountBtn.transform.FindChild("GoldNumWatchVideo").GetComponent<UILabel>();

        var backBoard = GetChildComponent<UISprite>("BackBoard");
        // Stretches the backdrop one unit past the screen width reported by BaseApplication.
        backBoard.width = BaseApplication.BaseSingleton.Width + 1;

        // The quit confirmation window is created once here; OnEndGameClicked later fetches it
        // again by the same name.
        UIWindow confirmWindow = UIWindowManager.Singleton.CreateWindow("UIGameEndConfirm", UIWindowManager.Anchor.Center, false, false);
        if (confirmWindow != null)
        {
            // Confirm closes the popup, runs the shared GiveUp path and clears the static cancel
            // flag.
            confirmWindow.AddChildComponentMouseClick("ConfirmBtn", () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
                GiveUp();
                m_confirmCanceled = false;
            });

            // Cancel records that the player backed out of quitting, and Add5StepAndResumeGame
            // reads the flag to log a continue that follows such a cancel; because the flag is
            // static it survives across window instances until a confirm clears it.
            confirmWindow.AddChildComponentMouseClick("CancelBtn", () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:QuitConfirmCancel");

                m_confirmCanceled = true;
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
            });
        }

        // videoId selects the placement used for the gift ad, the promptBox lookup and the gift-ad
        // availability check; only the JellyJam skin sets it here.
        if(GameEnviroment.Instance.CurSkin==SkinName.JellyJam)
        {
            videoId = "fiveMoves";
        }
        // Hard-coded label text replaces whatever the prefab holds for the hint button.
        m_playADBtn.transform.Find("Label").GetComponent<UILabel>().text = "点我";
        Transform transform;
        // The assignment inside the if relies on Unity's Object-to-bool conversion, so the label
        // is set only when Board/Buy1Board/Info exists.
        if (transform = this.mUIObject.transform.Find("Board/Buy1Board/Info"))
            transform.GetComponent<UILabel>().text = " 步数不足！";
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    /// <summary>
    /// Ticks the rewarded-video cooldown label every frame, but only while the window is in the
    /// Show state.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        if (uiWindowState != UIWindowStateEnum.Show)
            return;

        if (m_playWithRewardedVideo != null)
        {
            if (m_playWithVideoCountDown.gameObject.activeInHierarchy)
            {
                // The remaining cooldown is 1800 minus the time since the last video: if it was
                // watched at 1000 and it is now 1600, 1800 - 600 = 1200 is shown. Once the value
                // reaches 0 or below, the label hides and the button is re-enabled.
                float timeDiff = 1800 - (Timer.GetSysTimeSinceStartUp() - m_lastWatchVideoTime);
                m_playWithVideoCountDown.text = StringHelper.GetTimeCountDownString((int)timeDiff);
                if (timeDiff <= 0)
                {
                    m_playWithVideoCountDown.gameObject.SetActive(false);
                    m_playWithRewardedVideo.SetState(UIButtonColor.State.Normal, true);
                    m_playWithRewardedVideo.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Prepares the board contents for the current failure each time the window opens: it records
    /// failure statistics, picks the item, toggles the item and coin buttons, and sets the
    /// displayed price.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            // A promptBox value above 0 switches to WatchVideoHintBoard1; otherwise the original
            // hint board is fetched again. Either way a click handler is attached and m_playADBtn
            // is re-pointed, so RefreshBoard and OnEndGameClicked work on the board chosen here.
            if (GlobalVars.Ads.GetAdData<int>(videoId, 0,"promptBox") > 0)//永久关闭
            {
                m_watchVideoHintBoard.gameObject.SetActive(false);
                m_watchVideoHintBoard = GetChildComponent<Transform>("WatchVideoHintBoard1");
                UIToolkits.AddChildComponentMouseClick(m_watchVideoHintBoard, "PlayVideoBtn", OnPlayAdsDiscount);
                m_playADBtn = m_watchVideoHintBoard.FindComponent<UIButton>("PlayVideoBtn");
            }
            else
            {
                m_watchVideoHintBoard.gameObject.SetActive(false);
                m_watchVideoHintBoard = GetChildComponent<Transform>("WatchVideoHintBoard");
                UIToolkits.AddChildComponentMouseClick(m_watchVideoHintBoard, "PlayVideoBtn", OnPlayAdsDiscount);
                m_playADBtn = m_watchVideoHintBoard.FindComponent<UIButton>("PlayVideoBtn");
            }
            m_watchVideoHintBoard.gameObject.SetActive(true);
        }

        // Below stage 15 the hard score is changed on every showing, whatever the fail reason.
        if (GlobalVars.CurStageNum < 15)
            LocalUser.Current.ChangeHardScore(HardScores.NoMoreMove);

        // A/B test failure counters are bucketed by stage number: below 15, then 15 to 29, while
        // stage 30 and above is not counted. Each counter is written to DB right after its
        // increment.
        if (GameEnviroment.Instance.ABTestIncreaseIAP)
        {
            if (GlobalVars.CurStageNum < 15)
            {
                LocalUser.Current.IAPTest_FailedCount1_15++;
                DB.SetInt("IAPTest_FailedCount1_15", LocalUser.Current.IAPTest_FailedCount1_15);
            }
            else if (GlobalVars.CurStageNum < 30)
            {
                LocalUser.Current.IAPTest_FailedCount16_30++;
                DB.SetInt("IAPTest_FailedCount16_30", LocalUser.Current.IAPTest_FailedCount16_30);
            }
        }

        // Reset first, so a fail reason that matches no case below leaves None.
        m_needToBuyItem = PurchasedItem.None;
        switch (GameLogic.Singleton.GetFailReason())
        {
            // The combined failure is always sold for coins, and the bomb-and-step graphic
            // replaces the single item image.
            case TGameFailReason.StepLimitAndTimeBombIsBombed:
                m_info.text = Localization.Get("UIBombisBomb");
                m_itemimg.gameObject.SetActive(false);
                m_BombAndStep.gameObject.SetActive(true);
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTimeAndStep;
                m_playWithGold.gameObject.SetActive(true);
                m_playWithItem.gameObject.SetActive(false);
                break;

            case TGameFailReason.StepLimit:
                m_info.text = Localization.Get("UINoMoreMoves");
                m_itemimg.spriteName = PurchasedItem.ItemAfterGame_PlusStep.ToString();
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusStep;
                m_itemimg.gameObject.SetActive(true);
                m_BombAndStep.gameObject.SetActive(false);
                // Owned step items take precedence over coins: with 2 owned items, ItemNum reads
                // 2, the item button is shown and the coin button is hidden.
                int itemCount = GameUserItemManager.Instance.GetItemCount(m_needToBuyItem);
                if (itemCount > 0)
                {
                    m_playWithGold.gameObject.SetActive(false);
                    m_playWithItem.gameObject.SetActive(true);

                    m_itemNum.text = itemCount.ToString();

                    // Counts players who are stuck on this stage (3 or more fails and no wins) yet
                    // hold a step item.
                    if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount >= 3 &&
                            LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                    {
                        LocalUser.Current.GameStatistics.Failed3TimesWithItemCount++;
                    }
                }
                else
                {
                    m_playWithGold.gameObject.SetActive(true);
                    m_playWithItem.gameObject.SetActive(false);
                }
                break;

            case TGameFailReason.TimeBombIsBombed:
                m_info.text = Localization.Get("UIBombisBomb");
                m_itemimg.spriteName = "5MoreMoveBomb";
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTime;
                m_itemimg.gameObject.SetActive(true);
                m_BombAndStep.gameObject.SetActive(false);
                m_playWithGold.gameObject.SetActive(true);
                m_playWithItem.gameObject.SetActive(false);
                break;

        }

        // The same stuck-player test for the coin route, counted only when the player has more
        // than 90 coins.
        if (m_playWithGold.gameObject.activeInHierarchy &&
            LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount >= 3 &&
            LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0 &&
            LocalUser.Current.Coins > 90)
        {
            LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount++;
        }

        // The price reads 0 when an owned item will be used; otherwise it is the escalating price
        // from CalcItemPrice.
        if (GameUserItemManager.Instance.GetItemCount(m_needToBuyItem) > 0)
        {
            m_GoldNum.SetNumberRapid(0);
        }
        else
        {
            m_GoldNum.SetNumberRapid(CalcItemPrice());
        }
    }

    /// <summary>
    /// Hides the challenge map that SetShowMap opened; nothing happens while m_map is still null.
    /// </summary>
    public override void OnHide()
    {
        if (m_map != null)
        {
            m_map.HideWindow(true);
        }
    }

    /// <summary>
    /// Scales the configured price by the continues already taken this game
    /// (GameLogic.AddStepCount, raised by Add5StepAndResumeGame). With a base of 90, the first
    /// continue costs 90, the second 90*130/90 = 130, and the third and later 180. Integer math
    /// truncates, so a base of 100 gives 13000/90 = 144 for the second continue. A negative count
    /// falls through to the base price.
    /// </summary>
    int CalcItemPrice()
    {
        int costPrice = CapsConfig.GetItemPrice(m_needToBuyItem);
        if (GameLogic.Singleton.AddStepCount == 0)
        {
            return costPrice;
        }
        else if (GameLogic.Singleton.AddStepCount == 1)
        {
            return costPrice * 130 / 90;
        }
        else if (GameLogic.Singleton.AddStepCount >= 2)
        {
            return costPrice * 2;
        }

        return costPrice;
    }

    /// <summary>
    /// Recomputes the whole board for the current failure: it resets the mode flags, chooses the
    /// item, decides whether the rewarded-video button is live and whether a gift-ad discount is
    /// offered and how large it is. It then activates the matching board layout and, in challenge
    /// mode, the map.
    /// </summary>
    public void RefreshBoard()
    {
        m_reducePlusStepCoin = 0;
        m_buy1Mode = false;
        m_RewardedVideoAvailable = false;
        m_AdOffMode = false;
        m_giveUpChallengeBtn.gameObject.SetActive(false);
        m_giveUpBtn.gameObject.SetActive(true);

        var failReason = GameLogic.Singleton.GetFailReason();
        if (failReason == TGameFailReason.StepLimit)
        {
            // Only step failures can enter buy1 mode, and only when every condition below holds.
            if (!LocalUser.Current.GameStatistics.HasPayment
                && GameEnviroment.Instance.EnableStarterPack
                && GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusStep).Count == 0
                && LocalUser.Current.Coins < -1)
            {
                m_buy1Mode = true;
            }
        }

        // This fail-reason-to-item mapping mirrors the switch in OnShow; keep the two in step when
        // a fail reason is added.
        m_needToBuyItem = PurchasedItem.None;
        switch (failReason)
        {
            case TGameFailReason.TimeBombIsBombed:
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTime;
                break;

            case TGameFailReason.StepLimitAndTimeBombIsBombed:
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTimeAndStep;
                break;

            case TGameFailReason.StepLimit:
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusStep;
                break;
        }

        // prohibit PageAnimation's  DOTween.
        GameLogic.Singleton.GameEndTweenUp(true);

        // The rewarded-video button is live only for a step failure when ads can play and no video
        // was watched yet or the 1800-unit cooldown has passed. During the cooldown it is disabled
        // with the countdown visible; in every other case it is disabled with no countdown.
        if (m_buy1Mode == false && m_playWithRewardedVideo != null)
        {
            if (m_needToBuyItem == PurchasedItem.ItemAfterGame_PlusStep)
            {
                if (GlobalVars.Ads.CanPlayVideo())//视频播放区域未关闭
                {
                    if (m_lastWatchVideoTime == 0 || Timer.GetSysTimeSinceStartUp() - m_lastWatchVideoTime > 1800)
                    {
                        m_playWithRewardedVideo.SetState(UIButtonColor.State.Normal, true);
                        m_playWithRewardedVideo.enabled = true;
                        m_playWithVideoCountDown.gameObject.SetActive(false);
                        m_RewardedVideoAvailable = true;
                    }
                    else// give 5 steps watch video Limit count down is here
                    {
                        m_playWithRewardedVideo.SetState(UIButtonColor.State.Disabled, true);
                        m_playWithRewardedVideo.enabled = false;
                        m_playWithVideoCountDown.gameObject.SetActive(true);
                    }
                }
                else// give 5 steps don't watch video
                {
                    m_playWithRewardedVideo.SetState(UIButtonColor.State.Disabled, true);
                    m_playWithRewardedVideo.enabled = false;
                    m_playWithVideoCountDown.gameObject.SetActive(false);
                }
            }
            else// ItemAfterGame_PlusBombTime init m_playWithRewardedVideo KeepOut
            {
                m_playWithRewardedVideo.SetState(UIButtonColor.State.Disabled, true);
                m_playWithRewardedVideo.enabled = false;
                m_playWithVideoCountDown.gameObject.SetActive(false);
            }
        }
        // The gift-ad discount is considered only when neither buy1 mode nor a live rewarded video
        // applies, the gift ad is available, the failure is steps-only and no continue has been
        // taken yet (AddStepCount 0).
        if (!m_buy1Mode && !m_RewardedVideoAvailable && GlobalVars.Ads.IsGiftAdAvailable(videoId) && m_needToBuyItem == PurchasedItem.ItemAfterGame_PlusStep && (GameLogic.Singleton.AddStepCount) == 0)
        {
            int itemCount = GameUserItemManager.Instance.GetItemCount(m_needToBuyItem);

            // TestAD forces discount mode without choosing an amount, so m_reducePlusStepCoin
            // stays 0 unless the JellyJam branch further down sets it.
            if (GameEnviroment.Instance.TestAD)
            {
                m_AdOffMode = true;   // 广告折扣状态
            }
            else if (LocalUser.Current.FinishedStageCount > CustomConfig.OpenFailWatchVideoStage || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)//已经通过最低视频开启
            {
                // With an owned step item, discount mode is not entered and the normal board is
                // shown.
                if (itemCount == 0)//如果是增加步数但是没有步数额外计数道具
                {
                    m_AdOffMode = true;   // 广告折扣状态

                    int costPrice = CalcItemPrice();       // 计算应该消耗的价格（90 或者 130）

                    // The persisted count of watched gift ads from OnPlayAdsDiscount makes the
                    // offer free when that count is 0, 2 or 5, so the discount equals the full
                    // price.
                    if (DB.GetInt("UIGameEndWatchVideoCount") == 0 || DB.GetInt("UIGameEndWatchVideoCount") == 2 || DB.GetInt("UIGameEndWatchVideoCount") == 5)// 全部免费
                    {
                        m_reducePlusStepCoin = costPrice;
                    }
                    else
                    {
                        // Otherwise the discount is random: Unity's integer Random.Range excludes
                        // its maximum, so ranInt runs from 0 to 98 and each Range(a, b) below
                        // yields a to b-1. Tiers are checked in order: low or normal payers under
                        // 100 coins, then under 30, under 90, under 200 coins, then everyone else.
                        var payLevel = LocalUser.Current.GetPayLevel();
                        int coins = LocalUser.Current.Coins;
                        int ranInt = UnityEngine.Random.Range(0, 99);

                        // Example: a Normal payer with 50 coins and ranInt 40 lands here rather
                        // than in the under-90 tier and gets a random discount of 10 to 44 coins.
                        if ((payLevel == PayLevel.Normal || payLevel == PayLevel.Low) && coins < 100)
                        {
                            if (ranInt < 25)
                            {
                                m_reducePlusStepCoin = costPrice;
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(10, 45);
                            }
                        }
                        else if (coins < 30)
                        {
                            // This tier is reached only by players who are not low or normal
                            // payers, since those under 100 coins were caught by the first tier.
                            if (ranInt < 10)
                            {
                                m_reducePlusStepCoin = costPrice;
                            }
                            else if (ranInt < 30)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 70);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(10, 20);
                            }
                        }
                        else if (coins < 90)
                        {
                            if (ranInt < 10)
                            {
                                m_reducePlusStepCoin = costPrice;
                            }
                            else if (ranInt < 90)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(5, 15);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 60);
                            }
                        }
                        else if (coins < 200)
                        {
                            if (ranInt < 5)
                            {
                                m_reducePlusStepCoin = costPrice;
                            }
                            else if (ranInt < 95)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(5, 15);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 60);
                            }
                        }
                        else if (ranInt < 1)
                        {
                            // At 200 coins or more, only ranInt 0 (1 in 99) gives a free continue;
                            // ranInt 1 to 90 gives 5 to 14 coins off, and the rest 50 to 59.
                            m_reducePlusStepCoin = costPrice;
                        }
                        else if (ranInt < 91)
                        {
                            m_reducePlusStepCoin = UnityEngine.Random.Range(5, 15);
                        }
                        else
                        {
                            m_reducePlusStepCoin = UnityEngine.Random.Range(50, 60);
                        }
                    }
                }
            }
        }

        #region buy1Board
        // In the buy1 layout only the one-off purchase board is visible, and m_itemimg and
        // m_noAdsImg are re-pointed to its sprites.
        if (m_buy1Mode)
        {
            UnityEngine.Debug.Log("dev--UIGameEnd--m_buy1Mode");
            m_NormalBoard.gameObject.SetActive(false);
            m_buy1Board.gameObject.SetActive(true);
            m_VideoBoard.gameObject.SetActive(false);
            m_itemimg = m_buy1Board.FindComponent<UISprite>("Item");
            m_noAdsImg = m_buy1Board.FindComponent<UISprite>("RemoveAds");
            UILabel buy1Price = GetChildComponent<UILabel>("Buy1Price");
            // The price text comes from payment item 0 when the lookup at index 15 succeeds;
            // otherwise a fixed 1.00 is formatted into the localized string.
            if (PaymentManager.GetInstance().GetPaymentItemByIndex(15) != null)
            {
                UnityEngine.Debug.Log("dev产品ID:" + PaymentManager.GetInstance().GetPaymentItemByIndex(0).GetDefaultSubItem().ProductId);
                buy1Price.text = string.Format(Localization.Get("ContinueWith1"), PaymentManager.GetInstance().GetPaymentItemByIndex(0).GetDefaultSubItem().PriceStr);

            }
            else
            {
                buy1Price.text = string.Format(Localization.Get("ContinueWith1"), "1.00");
            }
            // The remove-ads badge is shown only when ads are not yet removed and this purchase
            // brings total spend to at least PurchaseRemoveAds. For example, with a price of 1 and
            // a threshold of 5, a total of 3 hides the badge and a total of 4 shows it.
            if (m_noAdsImg != null)
            {
                if (GlobalVars.Ads.HasBuyRemoveAds)
                {
                    m_noAdsImg.gameObject.SetActive(false);
                }
                else
                {
                    if (PaymentManager.PurchaseInTotal + PaymentManager.GetInstance().GetPaymentItemByIndex(0).GetDefaultSubItem().Price < GameEnviroment.Instance.PurchaseRemoveAds)
                    {
                        m_noAdsImg.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_noAdsImg.gameObject.SetActive(true);
                    }
                }
            }
        }
        #endregion
        else if (m_AdOffMode)
        {
            // In the discount layout the normal and video boards are both visible; the hint board
            // offers the gift ad, and the redeem button stays hidden until the callback in
            // OnPlayAdsDiscount swaps them.
            UnityEngine.Debug.Log("dev--UIGameEnd--m_AdOffMode");
            if (GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:ShowDiscount");

            m_watchADHint.text = Localization.Get("UIGameEndAdHint");

            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);
            m_VideoBoard.gameObject.SetActive(true);
            m_itemimg = m_NormalBoard.FindComponent<UISprite>("Item");
            m_watchVideoHintBoard.gameObject.SetActive(true);
            m_playADBtn.gameObject.SetActive(true);
            m_adsDiscountBtn.gameObject.SetActive(false);

            int costPrice = CalcItemPrice();
            // On the JellyJam skin the discount always becomes the full price, so the redeem label
            // reads 0; a price of 90 with a drawn discount of 12 would read 78 on other skins.
            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                m_reducePlusStepCoin = costPrice;
            }

            m_goldNumWatchVideo.text = (costPrice - m_reducePlusStepCoin).ToString();
        }
        else
        {
            UnityEngine.Debug.Log("dev--UIGameEnd--Other");
            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);
            m_VideoBoard.gameObject.SetActive(false);
            m_itemimg = m_NormalBoard.FindComponent<UISprite>("Item");
        }

        // The map is set up after the layout, so it also overrides the give-up button choice made
        // at the top.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            SetShowMap();
        }
    }

    /// <summary>
    /// In challenge mode, swaps the give-up button for the challenge variant and shows the
    /// challenge map in its game-end state. The button's Y is the stored prefab Y plus (screen
    /// height - 1136): a height of 1280 and a stored Y of -400 give -256.
    /// </summary>
    void SetShowMap()
    {
        m_giveUpChallengeBtn.gameObject.SetActive(true);
        m_giveUpBtn.gameObject.SetActive(false);
        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
        m_map.ShowGameEnd();
        m_map.Refresh();
        m_map.RefreshRank();

        m_giveUpChallengeBtn.transform.LocalPositionY(BaseApplication.BaseSingleton.Height - 1136 + m_originGiveUpChallengePos);
    }

    /// <summary>
    /// Shared handler of the give-up, challenge give-up and confirm-quit buttons. Bomb failures end
    /// the game right after the bomb animation. Otherwise the confirmation window is shown when
    /// exactly one collect goal remains with at most 3 pieces missing, and in every other case the
    /// game is given up directly.
    /// </summary>
    void OnEndGameClicked()
    {
        if(m_watchVideoHintBoard.gameObject.activeSelf)
        {
            m_watchVideoHintBoard.gameObject.SetActive(false);
        }

        AudioController.Play("Button");

        // Bomb failures skip confirmation: the popup closes, the end tween is released only in
        // buy1 mode, and GiveUp runs after the delay returned by the bomb animation.
        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed ||
            GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
            if (m_buy1Mode)
            {
                GameLogic.Singleton.GameEndTweenUp(false);
            }

            float delayTime = GameLogic.Singleton.PlayTimeBombBombedAnimation();
            Timer.AddDelayFunc(delayTime, GiveUp);
            return;
        }

        // Finds the single unfinished collect goal: a goal counts when its stage target is
        // non-zero and the playing count differs. A second unfinished goal resets collectColorInt
        // to -1 and stops the loop, which suppresses the confirmation. Targets [0, 10, 6] against
        // [0, 8, 6] leave only index 1, needing 10 - 8 = 2.
        int needCollectCount = 0;
        int collectColorInt = -1;
        for (int i = 0; i < GameLogic.Singleton.PlayingStageData.CollectCount.Length; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] != 0 &&
                GlobalVars.CurStageData.CollectCount[i] != GameLogic.Singleton.PlayingStageData.CollectCount[i])
            {
                if (collectColorInt != -1)
                {
                    collectColorInt = -1;
                    break;
                }
                needCollectCount = GlobalVars.CurStageData.CollectCount[i] - GameLogic.Singleton.PlayingStageData.CollectCount[i];
                collectColorInt = (int)GlobalVars.CurStageData.CollectColors[i];
            }
        }

        TBlockColor collectType = (TBlockColor)collectColorInt;
        UIWindow confirmWindow = UIWindowManager.Singleton.GetUIWindow("UIGameEndConfirm");
        OnChinesization(confirmWindow.mUIObject.transform);
        // When 3 or fewer pieces are missing, the confirm window shows the remaining amount and
        // the goal's icon; 4 or more go straight to GiveUp.
        if (collectColorInt > -1 && confirmWindow != null && needCollectCount <= 3)
        {
            UILabel targetLabel = confirmWindow.GetChildComponent<UILabel>("TargetLabel");
            UISprite collectSprite = confirmWindow.GetChildComponent<UISprite>("CollectImg");
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(confirmWindow);
            if (GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:ShowQuitConfirm");

            if (targetLabel != null)
            {
                targetLabel.text = string.Format("仅剩 {0}        要收集 ", needCollectCount);
            }
            if (collectSprite != null)
            {
                collectSprite.spriteName = GameUitil.CollectColorToIcon(collectType, false);
            }
        }
        else
        {
            GiveUp();
        }

    }

    /// <summary>
    /// Uses only global state and no fields of this window, so it serves both the confirm lambda
    /// and the bomb timer. It returns the HUD to the main menu, resumes the game and plays the fail
    /// animation, marks the stage target as failed, and schedules the follow-up UI.
    /// </summary>
    static void GiveUp()
    {
        HudManager.Instance.JustShowMainMenu();
        GameLogic.Singleton.ResumeGame(true);

        GameLogic.Singleton.PlayEndGameAnim(false);
        GameLogic.Singleton.HideUI();
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;

        // A negative A/B test step change is moved one step toward zero and persisted.
        if (GameEnviroment.Instance.ABTestIncreaseIAP && LocalUser.Current.IAPTest_StepChange < 0)
        {
            LocalUser.Current.IAPTest_StepChange++;
            DB.SetInt("IAPTest_StepChange", LocalUser.Current.IAPTest_StepChange);
        }

        // With sound on, the music pauses, the fail sound plays, and the music resumes after a
        // delay of 2.
        if (GlobalVars.UseSFX)
        {
            AudioController.PauseMusic(1);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2, () =>
            {
                AudioController.UnpauseMusic(2);
            });
        }


        // The stage-target window shows the failure and hides 0.3 after it finishes showing;
        // separately, 1.3 after GiveUp, the retry UI pops up, or the challenge stage UI in
        // challenge mode.
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>()
            .ShowWindow(() =>
            {
                Timer.AddDelayFunc(0.3f, () =>
                {
                    UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
                });
            });

        Timer.AddDelayFunc(1.3f, () =>
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GameState.Instance.PopUpChallengeStageUI(true);
            }
            else
            {
                GameState.Instance.PopUpRetryUI(true);
            }
        });
    }

    /// <summary>
    /// The common success path of every continue: it releases the end tween and increments
    /// AddStepCount, which raises the next CalcItemPrice. It then adds steps and/or bomb countdown
    /// according to the bought item, clears the fail reason, returns the flow to playing, closes
    /// the popup and resumes. The default is 5 steps; the rewarded video passes 2.
    /// </summary>
    void Add5StepAndResumeGame(int step = 5)
    {
        // This only logs; the static flag is not reset here.
        if (m_confirmCanceled)
        {
            if (GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepAfterConfirmCanceled");
        }

        GameLogic.Singleton.GameEndTweenUp(false);

        GameLogic.Singleton.AddStepCount++;

        // None adds nothing, and the bomb-only item extends the countdown without touching steps
        // or m_extraStepAdded.
        switch (m_needToBuyItem)
        {
            case PurchasedItem.ItemAfterGame_PlusBombTimeAndStep:
                GameLogic.Singleton.AddStep(step);
                GameLogic.Singleton.AddTimeBombCountDownStep(step);
                break;
            case PurchasedItem.ItemAfterGame_PlusStep:
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    GameLogic.Singleton.AddStep(step);
                    GameLogic.Singleton.m_extraStepAdded = step;
                }
                else
                {
                    GameLogic.Singleton.m_extraStepAdded = step;
                    GameLogic.Singleton.AddStep(step);
                }
                break;
            case PurchasedItem.ItemAfterGame_PlusBombTime:
                GameLogic.Singleton.AddTimeBombCountDownStep(step);
                break;
        }

        GameLogic.Singleton.SetGameFailReason(TGameFailReason.None);

        // A positive m_extraStepAdded, set by the step-only case, plays the add-step animation,
        // zeroes the counter, refreshes the step display and hides the item image; otherwise only
        // the flow and popup are reset.
        if (GameLogic.Singleton.m_extraStepAdded > 0)
        {
            GameLogic.Singleton.PlayAddStepAnim();
            GameLogic.Singleton.m_extraStepAdded = 0;
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);

            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(0);

            m_itemimg.gameObject.SetActive(false);
        }
        else
        {
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        }

        // Only 5-step continues are counted here; the 2-step video reward is not.
        if (step == 5)
        {
            if (GlobalVars.CurStageNum < 15)
            {
                LocalUser.Current.IAPTest_UseCoinsIn1_15++;
                DB.SetInt("IAPTest_UseCoinsIn1_15", LocalUser.Current.IAPTest_UseCoinsIn1_15);
            }
            else if (GlobalVars.CurStageNum < 30)
            {
                LocalUser.Current.IAPTest_UseCoinsIn16_30++;
                DB.SetInt("IAPTest_UseCoinsIn16_30", LocalUser.Current.IAPTest_UseCoinsIn16_30);
            }
            else if (GlobalVars.CurStageNum < 40)
            {
                LocalUser.Current.IAPTest_UseCoinsIn31_40++;
                DB.SetInt("IAPTest_UseCoinsIn31_40", LocalUser.Current.IAPTest_UseCoinsIn31_40);
            }
        }

        HudManager.Instance.JustShowMainMenu();
        GameLogic.Singleton.ResumeGame(true);
    }

    /// <summary>
    /// Closes the popup, tags the cart as coming from this window and buys gift bag 11 through
    /// UIStore; the 5-step continue and the item-button refresh run only in the store's callback.
    /// </summary>
    void OnPlayWithBuy1()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
        PaymentManager.GetInstance().CartType = "UIGameEnd";
        UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(11, () => {
            Add5StepAndResumeGame();
            var uiGameBottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            if (uiGameBottom.Visible)
            {
                uiGameBottom.UpdateItemButtons();
            }
        });
    }

    /// <summary>
    /// In the rewarded-video callback, m_lastWatchVideoTime is stamped, which starts the cooldown
    /// checked in RefreshBoard and OnUpdate, and play continues with 2 steps.
    /// </summary>
    void OnPlayWithVideo()
    {
        GlobalVars.Ads.ShowVideo(() => {
            m_lastWatchVideoTime = Timer.GetSysTimeSinceStartUp();
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepsWithRewardedVideo");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:AddStepWithRewardedVideo");
            }
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
            Add5StepAndResumeGame(2);// give 2 steps
            var uiGameBottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            if (uiGameBottom.Visible)
            {
                uiGameBottom.UpdateItemButtons();
            }
        });
    }

    /// <summary>
    /// Redeems the gift-ad discount: the cost is the current price minus m_reducePlusStepCoin, so a
    /// price of 90 with a discount of 12 charges 78, and a discount of 90 is free.
    /// </summary>
    void OnPlayWithDiscount()
    {
        int costPrice = CalcItemPrice() - m_reducePlusStepCoin;

        // The || short-circuits, so a free continue never calls ConsumeCoins.
        if (costPrice == 0 || PaymentManager.GetInstance().ConsumeCoins(costPrice) == true)//允许购买(也可免费)
        {
            Add5StepAndResumeGame();
            LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame++;

            if (costPrice == 0)
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepsFree");
            }
            else
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepsWithDiscount", m_reducePlusStepCoin);
            }


            // Spend is reported per app flow; any flow other than Normal or Riddle is reported as
            // Challenge.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                string stage = string.Format("{0}Stage", GlobalVars.CurStageNum);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + m_needToBuyItem, costPrice);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + stage, costPrice);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", costPrice, "InGame", m_needToBuyItem.ToString());
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                string stage = string.Format("{0}Stage", RiddleManager.Singleton.GetCurrentRiddleId());
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItem:" + m_needToBuyItem, costPrice);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItemInStage:" + stage, costPrice);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", costPrice, "InRiddle", m_needToBuyItem.ToString());
            }
            else
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + m_needToBuyItem, costPrice);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), costPrice);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", costPrice, "InChallenge", m_needToBuyItem.ToString());
            }
            LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo, 0);
        }
        else//跳转购买金币
        {
            // When there are not enough coins, no continue is applied; the cart type records the
            // app flow and the coin tab of the store opens.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                PaymentManager.GetInstance().CartType = "UIGameEnd-Riddle";
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                PaymentManager.GetInstance().CartType = "UIGameEnd-Challenge";
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UIGameEnd-Normal";
            }

            GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
        }
    }

    /// <summary>
    /// Handles both the pay and the item buttons: it uses an owned item if UseItem succeeds,
    /// otherwise tries to buy with coins at CalcItemPrice, and otherwise opens the coin store.
    /// </summary>
    void OnPlayWithGold()
    {
        // If the game is still playing with steps left on a step-limited stage, or the flow is
        // neither Playing nor End, the popup is just closed and nothing is used or spent.
        if ((GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing &&
            GlobalVars.CurStageData.StepLimit > 0 && GameLogic.Singleton.PlayingStageData.StepLimit > 0)
            || (GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_End &&
            GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing))
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            return;
        }

        GameUserItemManager.ItemEvent = "GameEnd";

        #region  use increase step item
        // UseItem returning true consumes one owned item; the coin path runs only when it returns
        // false.
        if (GameUserItemManager.Instance.UseItem(m_needToBuyItem, 1))
        {
            Add5StepAndResumeGame();
            LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame++;

            if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount == 3 &&
                LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
            {
                LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times++;
            }
        }
        #endregion  
        else
        {
            ////////////////////buy and use

            int costPrice = CalcItemPrice();
            // costPrice was computed before Add5StepAndResumeGame raises AddStepCount, so the
            // events report the price actually paid, and the BuyAddStep event name carries the
            // number of this continue (AddStepCount + 1).
            if (PaymentManager.GetInstance().ConsumeCoins(costPrice) == true)
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                    ChallengeManager.CostCoinsInChallenge += costPrice;

                if (GlobalVars.UseSFX)
                    AudioController.Play("Purchase");

                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Item:BuyAddStep" + (GameLogic.Singleton.AddStepCount + 1), costPrice);
                    // Buying at full price while a discount was on offer is logged as a separate
                    // event.
                    if (m_AdOffMode)
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:IgnoreDiscount");

                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + m_needToBuyItem, costPrice);
                        string stage = string.Format("{0}Stage", GlobalVars.CurStageNum);
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + stage, costPrice);
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", costPrice, "InGame", m_needToBuyItem.ToString());
                    }
                    else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                    {
                        string stage = string.Format("{0}Stage", RiddleManager.Singleton.GetCurrentRiddleId());
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItem:" + m_needToBuyItem, costPrice);
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItemInStage:" + stage, costPrice);
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", costPrice, "InRiddle", m_needToBuyItem.ToString());
                    }
                    else
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + m_needToBuyItem, costPrice);
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), costPrice);
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", costPrice, "InChallenge", m_needToBuyItem.ToString());
                    }
                }
                // The coin purchase is recorded with TDGAItem both as a purchase and as an
                // immediate use of one item.
                TDGAItem.OnPurchase(m_needToBuyItem.ToString(), 1, costPrice);
                TDGAItem.OnUse(m_needToBuyItem.ToString(), 1);
                Add5StepAndResumeGame();
                if(LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount == 3 &&
                    LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                {
                    LocalUser.Current.GameStatistics.UseGoldAfterFail3Times++;
                }

                LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame++;
            }
            else
            {//没有钱

                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");

                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    PaymentManager.GetInstance().CartType = "UIGameEnd-Riddle";
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    PaymentManager.GetInstance().CartType = "UIGameEnd-Challenge";
                }
                else
                {
                    PaymentManager.GetInstance().CartType = "UIGameEnd-Normal";
                }

                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);

            }
        }
    }

    /// <summary>
    /// Plays the gift ad for videoId. Only in its callback is the persisted watch count raised,
    /// which feeds the free tiers in RefreshBoard; the hint text is also updated there, and the
    /// redeem button is revealed in place of the play button.
    /// </summary>
    void OnPlayAdsDiscount()
    {
        GlobalVars.Ads.ShowGiftAd(() =>
        {
            // 确认执行点击
            if (!DB.HasKey("UIGameEndWatchVideoCount"))
            {
                DB.SetInt("UIGameEndWatchVideoCount", 1);
            }
            else
            {
                DB.SetInt("UIGameEndWatchVideoCount", DB.GetInt("UIGameEndWatchVideoCount") + 1);
            }

            m_NormalBoard.gameObject.SetActive(false);
            // A discount of exactly 90 shows the free text; any other value is formatted into the
            // discount text.
            if (this.m_reducePlusStepCoin == 90)
            {
                m_watchADHint.text = Localization.Get("UIGameEndAdFree");
            }
            else
            {
                m_watchADHint.text = string.Format(Localization.Get("UIGameEndAdDiscount"), this.m_reducePlusStepCoin);
            }
            m_adsDiscountBtn.gameObject.SetActive(true);
            m_playADBtn.gameObject.SetActive(false);

            if (GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetStepDiscount");

            m_watchVideoHintBoard.gameObject.SetActive(false);
        }, videoId);
    }

    /// <summary>
    /// Sets fixed label text on the confirm window by child path; Transform.Find returns null for a
    /// missing path, so each of these children must exist.
    /// </summary>
    void OnChinesization(Transform trans)
    {
        trans.Find("Sprite/MessageLabel").GetComponent<UILabel>().text = "确定要退出?";
        trans.Find("Sprite/ConfirmBtn/Label (1)").GetComponent<UILabel>().text = "确定";
        trans.Find("Sprite/CancelBtn/Label").GetComponent<UILabel>().text = "取消";
        trans.Find("Sprite/HeartInto").GetComponent<UILabel>().text = "它会浪费一颗心";
    }

}
