/*
 * Runs the screen shown between stages of a multi-stage challenge run. After each stage, Refresh
 * reads the game result, advances ChallengeManager's static progress and score, asks the cloud for
 * the new rank, and chains score, pet-bonus and coin-reward animations. OnUpdate works as a
 * polling loop. It runs the challenge countdown, forces an exit when it reaches zero, and applies
 * the rank reply (or a 5-second fallback) once the map's road animation has stopped. The confirm
 * button loads the next stage or quits. Back quits directly after a loss or the final stage, and
 * otherwise asks for confirmation. m_QuitBlock keeps back inert while the post-win sequence waits
 * for rank data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class UIChallengeStage : UIWindow
{
    #region 字段
    /// <summary>
    /// Set by Refresh: true after a passed stage, false after a fail. It decides whether confirm
    /// loads the next stage, whether back needs a confirmation popup, and whether a rank
    /// improvement is announced.
    /// </summary>
    private bool m_bWin;

    private UILabel m_curPosLabel;

    private UILabel m_CountDown;
    private UILabel m_CountDownShadow;
    private UILabel m_rankChangeInfo;
    private NumberDrawer m_totalScore;
    private NumberDrawer m_currGoldNum;

    private Transform m_goldLevelReward;

    /// <summary>
    /// The five values below are filled as out arguments of ChallengeManager.GetChallengeReward in
    /// ShowEndChallengeRewardInfo. Only the rank gold and reputation are written to labels here.
    /// </summary>
    int m_rankGold = 0;
    int m_bigGold = 0;
    int m_rankReputation = 0;
    int m_nextRewardRank = 0;
    int m_bigReputation = 0;

    private TweenScale m_continueBtn;
    private TweenScale m_goldEffect;
    private TweenScale m_changEffect1;
    private Animation m_timeaim;

    /// <summary>
    /// While true, OnBack does nothing. Refresh raises it for a won stage. It drops when the rank
    /// reply is applied, when the 5-second rank wait expires, or when Refresh handles a loss or a
    /// progress-0 reset.
    /// </summary>
    private bool m_QuitBlock = false;

    /// <summary>
    /// Player count passed to GetChallengeReward. It includes the player even when RankManager has
    /// no rank for them yet.
    /// </summary>
    private int m_userCount;

    /// <summary>
    /// Startup time at which the rank request was sent. Zero means no request is pending, which
    /// disables the 5-second fallback in OnUpdate.
    /// </summary>
    private float m_startGetRankTime;

    /// <summary>
    /// Latches the countdown reaching zero so OnUpdate triggers the exit only once, and makes the
    /// quit popup open with a false argument.
    /// </summary>
    private bool m_IsChallengeTimeOut = false;

    private Transform m_endRewardTrans;
    private Transform m_noRewardTrans;

    private TweenScale m_petScale;
    private UIButton m_wahtPet;

    /// <summary>
    /// Challenge total after the last counted stage. The score counter animates from this value to
    /// the new total, and it is reset to 0 when a run starts at progress 0.
    /// </summary>
    private int m_lastLevelTotalScore;
    /// <summary>
    /// Set from the cloud rank callback and consumed by OnUpdate, which applies the rank only after
    /// the map's road animation finishes.
    /// </summary>
    private bool m_hasGetRankDataFromServer;

    #endregion

    #region 方法
    public override void OnCreate()
    {
        base.OnCreate();
        // Children are resolved by name. ConfirmBtn's TweenScale doubles as the handle for showing
        // the continue button. GoldLevelReward and RankChangeInfo are each fetched twice, as a
        // Transform or label plus the TweenScale on the same object.
        m_continueBtn = GetChildComponent<TweenScale>("ConfirmBtn");
        m_CountDown = GetChildComponent<UILabel>("TimeTxt");
        m_CountDownShadow = GetChildComponent<UILabel>("TimeTxtShadow");
        m_curPosLabel = GetChildComponent<UILabel>("CurPosLabel");
        m_totalScore = GetChildComponent<NumberDrawer>("TotalScore");
        m_goldLevelReward = GetChildComponent<Transform>("GoldLevelReward");
        m_goldEffect = GetChildComponent<TweenScale>("GoldLevelReward");
        m_rankChangeInfo = GetChildComponent<UILabel>("RankChangeInfo");
        m_changEffect1 = GetChildComponent<TweenScale>("RankChangeInfo");
        m_timeaim = GetChildComponent<Animation>("TimeTxt");
        m_endRewardTrans = GetChildComponent<Transform>("RewardTrans");
        m_noRewardTrans = GetChildComponent<Transform>("NoRewardTrans");
        m_currGoldNum = GetChildComponent<NumberDrawer>("CurrGoldNum");
        m_petScale = GetChildComponent<TweenScale>("PetTrans");
        m_wahtPet = GetChildComponent<UIButton>("WhatBtn1");


        // Shrinks the window to fit the usable height against a 1136 design height, and never
        // enlarges it. Example: height 1024 with a 64 banner gives 960/1136 ≈ 0.845 on all axes.
        float scaleFactor = (BaseApplication.BaseSingleton.Height - GameEnviroment.Instance.HoldingBannerHeightReduce) / 1136f;

        if (scaleFactor < 1)
        {
            mUIObject.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }
        if (GameEnviroment.Instance.HoldingBannerHeightReduce > 0)
        {
            // Half the banner height, e.g. 64 gives 32.
            holdingBannerYMoveOffSet = GameEnviroment.Instance.HoldingBannerHeightReduce / 2;
        }

        // Replays the pet bonus panel on demand. Clearing onFinished first removes the score-bonus
        // chain that Refresh attached, so a click does not add the pet bonus again.
        AddChildComponentMouseClick("WhatBtn1", new EventDelegate.Callback(() =>
        {
            m_petScale.gameObject.SetActive(true);
            m_petScale.direction = AnimationOrTween.Direction.Forward;
            m_petScale.ResetToBeginning();
            m_petScale.onFinished.Clear();
            m_petScale.PlayForward();
        }));

        AddChildComponentMouseClick("CancelBtn", OnBack);
        // After a win before the last stage, the button loads the next stage in place. After a
        // loss or the final stage, it ends the challenge and returns to the list.
        AddChildComponentMouseClick("ConfirmBtn", delegate()
        {
            if (m_bWin)
            {
                // Progress was already incremented in Refresh, so equality means the stage just
                // passed was the last one.
                if (ChallengeManager.CurrChallengeProgress == ChallengeManager.ChallengeLevelCount)
                {
                    QuitChallenge(true);
                }
                else
                {
                    Debug.Log("dbg--UIChallengeStage--ConfirmBtn:" + GlobalVars.CurStageNum);

                    // Requests the rank list for the next level (progress + 1) with the current
                    // total, and puts the current rank into the game header before play resumes.
                    CloudStore.Instance.GetChallengeLevelScoreRankList(ChallengeManager.CurrChallengeProgress + 1,
                                                                    ChallengeManager.CurrChallengeScore, true);
                    UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().SetRankTxt(ChallengeManager.CurrChallengeRank.ToString());
                

                    // The old board is cleared and the popup closed before the next stage number
                    // is chosen and its data loaded. The dialog below uses that new stage number.
                    GameLogic.Singleton.ClearGame();
                   
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false, false);
                    GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(false);
                    GlobalVars.CurStageData = StageData.CreateStageData();
                    GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum, false);
                
                    // Game init and the start effect run only in the dialog's callback, so any
                    // stage-start dialog plays before the board appears.
                    UIWindowManager.Singleton.GetUIWindow<UIDialog>().TriggerDialog(GlobalVars.CurStageNum,
                                                                                    DialogTriggerPos.StageStart, delegate()
                                                                                                                     {
                                                                                                                         GlobalVars.UsingItem = PurchasedItem.None;
                                                                                                                         GameLogic.Singleton.Init(-1);
                                                                                                                         GameLogic.Singleton.PlayStartEffect();
                                                                                                                     });
                }
            }
            else
            {
                QuitChallenge(true);
            }
        });
        // Cached here because GetGoldReward, OnShow, OnHide, Refresh, OnUpdate and RoadAnimEnd all
        // use the map.
        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
    }

    /// <summary>
    /// Pays the once-a-day coin reward for the stage at index (0-based, progress - 1). It flies a
    /// coin from the map's flag to the gold counter, then updates the counter and the map. If
    /// today's reward for that index is already taken, it only redraws the flag and road without
    /// the reward state.
    /// </summary>
    private void GetGoldReward(int index, bool isFirstPass)
    {
        // The first-pass table applies on the first ever clear of this stage, and the normal table
        // applies afterwards.
        int[] goldNum = isFirstPass ? CapsConfig.ChallengeFirstReward : CapsConfig.ChallengeReward;
        // A value of 0 means the reward for this stage is unclaimed today. It is set to 1 below in
        // memory at once, and written to DB only when the delayed callback runs.
        if (ChallengeManager.CanGetChallengeRewardLevelToday[index] == 0)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeFreeCoins", goldNum[index]);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", goldNum[index], "InChallenge", "StageReward");
            }
            TDGAVirtualCurrency.OnReward(goldNum[index], "GetChallengeFreeCoins");
            int oldGold = LocalUser.Current.Coins;
            int goldnum = goldNum[index];
            if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Anole5))
            {
                // The Anole5 pet adds 20% per pet level, truncated. Example: 100 coins with a
                // level-2 pet gives 100 + (int)(100 * 2 * 0.2) = 140.
                goldnum = goldnum + (int)(goldnum * PetManager.Singleton.MyPets[PetEnum.Pet_Anole5].level * 0.2f);
            }
            PaymentManager.CoinsEvent = "ChallengePassStage";
            PaymentManager.GetInstance().AddCoins(goldnum, true);
            ChallengeManager.CanGetChallengeRewardLevelToday[index] = 1;

            // The map's own gold icon is hidden so that the flying coin appears to take its place.
            Transform goldEffect = m_map.GetGoldTrans(index);

            goldEffect.gameObject.SetActive(false);

            Vector2 target = UIToolkits.GetUIObjectScreenPos(GetChildComponent<Transform>("CurrentGold"), CurCamera);

            Vector2 from = UIToolkits.GetUIObjectScreenPos(goldEffect, CurCamera);

            // The coin flight lasts 1 second, matching the delay below, so the counter starts
            // rolling as the coin arrives.
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "IconCoin", from, target, 1f,0f, null);

            Timer.AddDelayFunc(1f, delegate()
            {
                // Rolls from the balance read before AddCoins to the new balance, so the counter
                // shows the gain.
                m_currGoldNum.SetSpaceNumber(oldGold, LocalUser.Current.Coins, 0.1f);
                DB.SetIntArray("CanGetChallengeRewardLevelToday", ChallengeManager.CanGetChallengeRewardLevelToday);
                // The "gold earned this stage" badge is shown only while stages remain. After the
                // final stage the reward area is left to the end-of-challenge info.
                if (ChallengeManager.CurrChallengeProgress < ChallengeManager.ChallengeLevelCount)
                {
                    m_goldLevelReward.gameObject.SetActive(true);
                    m_goldEffect.ResetToBeginning();
                    m_goldEffect.PlayForward();
                    UIToolkits.FindComponent<NumberDrawer>(m_goldLevelReward, "GoldLevelRewardNum").SetNumberRapid(goldnum);
                }
                m_map.DisplayFlagAndRoad(index, true);
            });
        }
        else
        {
            m_map.DisplayFlagAndRoad(index, false);
        }
    }

    /// <summary>
    /// Handler for the back button. OnUpdate also calls it when the countdown runs out.
    /// </summary>
    public void OnBack()
    {
        if (!m_QuitBlock)
        {
            // Leaving is immediate after a failed stage or once every stage is done. Mid-run after
            // a win, the player is asked to confirm, with the popup told whether time is still
            // left.
            bool canExit = !m_bWin || ChallengeManager.CurrChallengeProgress == ChallengeManager.ChallengeLevelCount;
            if (canExit)
            {
                QuitChallenge();
            }
            else
            {
                GameState.Instance.PopUpQuitGameUI(!m_IsChallengeTimeOut);
            }
        }
    }

    /// <summary>
    /// Tells RankManager the challenge ended, closes popups and clears the board, then returns to
    /// the map. With poplist true the challenge list is reopened at once. Otherwise the return
    /// happens behind a loading screen.
    /// </summary>
    private void QuitChallenge(bool poplist = true)
    {
        RankManager.Singleton.QuitChallenge(true);
        GameState.Instance.ClosePopUpWindow(true, false);
        GameLogic.Singleton.ClearGame();

        if (poplist)
        {
            GameState.Instance.BackToMap();
            LoginState.Instance.PopChallengeListUI();
        }
        else
        {
            UILoading.ShowLoading(delegate()
                                      {
                                          GameState.Instance.BackToMap();
                                          UILoading.HideLoading();
                                      });
        }
    }


    /// <summary>
    /// The map's challenge view is shown before base.OnShow, and the timeout latch is reset so a
    /// new countdown expiry can trigger an exit again.
    /// </summary>
    public override void OnShow()
    {
        
        m_map.ShowChallengeStage();

        m_IsChallengeTimeOut = false;
        if (GameEnviroment.Instance.CurSkin == SkinName.Default)
        {
            UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().ShowWindow();
        }        
        base.OnShow();

        // An empty placement is passed by default. The JellyJam skin uses "tournament".
        string place = string.Empty;

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            place = "tournament";
        }

        // An interstitial is offered only to users who have not bought ad removal, and the
        // analytics event is sent only when an ad actually showed.
        if (GlobalVars.Ads.HasBuyRemoveAds == false)
        {
            bool showed = GlobalVars.Ads.ShowInsertAD(place : place, onlyShowNormalAd: true);
            if (showed && GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:ShowGameAD in chanllenge");
            }
        }
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }


    /// <summary>
    /// Hides the map window shown in OnShow and retracts the pet panel.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_map.HideWindow();
        m_petScale.PlayReverse();
        if (GameEnviroment.Instance.CurSkin == SkinName.Default)
        {
            UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().HideWindow();
        }
    }

    /// <summary>
    /// Toggles the local spinner and reports the same state to WindowHelper for this window.
    /// </summary>
    private void ShowLoading(bool bShow)
    {
        LoadingAnim loading = GetChildComponent<LoadingAnim>("Loading");
        if (bShow)
        {
            loading.gameObject.SetActive(true);
        }
        else
        {
            loading.gameObject.SetActive(false);
        }

        WindowHelper.LoadingData(this, bShow);
    }


    /// <summary>
    /// Builds the result view for the stage that just ended. It must run after the game result
    /// exists and before it is cleared, because it reads GameLogic's finish state and calls
    /// ClearGame at the end.
    /// </summary>
    public void Refresh()
    {
        m_map.Refresh();
        m_wahtPet.gameObject.SetActive(false);
        m_currGoldNum.SetNumberRapid(LocalUser.Current.Coins);
        m_continueBtn.gameObject.SetActive(false);

        // A MyRank of 0 means the player is not yet on the board, so they are added to the player
        // count used for rewards.
        if (RankManager.Singleton.MyRank == 0)
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount + 1;
        }
        else
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount;
        }

        m_rankChangeInfo.gameObject.SetActive(false);
        m_goldLevelReward.gameObject.SetActive(false);
        GetChildComponent<UILabel>("LeftProgressInfo").gameObject.SetActive(false);

        // Progress 0 marks a fresh run: the score baseline, quit block, reward panels and stored
        // rank values are reset.
        if (ChallengeManager.CurrChallengeProgress == 0)
        {
            m_lastLevelTotalScore = 0;
            m_QuitBlock = false;
            m_goldEffect.gameObject.SetActive(false);
            GetChildComponent<Transform>("RewardTrans").gameObject.SetActive(false);
            GetChildComponent<Transform>("NoRewardTrans").gameObject.SetActive(false);
            GetChildComponent<Transform>("RankChangeInfo").gameObject.SetActive(false);
            GetChildComponent<Transform>("LeftProgressInfo").gameObject.SetActive(false);
            ChallengeManager.CurrChallengeRank = 0;
            ChallengeManager.CurrChallengeRankChange = 0;
        }

        // Only a finished stage with a Success fail reason counts as a pass. Any other outcome
        // goes to the fail branch.
        if (GameLogic.Singleton.IsStageFinish() &&
            GameLogic.Singleton.GetFailReason() == GameLogic.FailReason.Success)
        {
            // First-pass status is kept per stage index and saved locally and to the cloud. It
            // selects CapsConfig.ChallengeFirstReward over ChallengeReward. A second Refresh on the
            // same result (CurStageNum already 0) has counted the stage and marks nothing.
            bool isFirstPass = GlobalVars.CurStageNum > 0 && LocalUser.Current.HasPassedChallenge[ChallengeManager.CurrChallengeProgress] == 0;
            if (isFirstPass)
            {
                LocalUser.Current.HasPassedChallenge[ChallengeManager.CurrChallengeProgress] = 1;
                DB.SetIntArray("HasPassedChallenge", LocalUser.Current.HasPassedChallenge);
                UICloudConnect cc = UIWindowManager.Singleton.GetUIWindow<UICloudConnect>();
                CloudLoginManager.Instance.UploadUserData(cc.SyncFailed, cc.SyncEnd);
            }
            m_bWin = true;

            // Captured by the animation closures below as the start value of the score roll. The
            // pet bonus reassigns it later.
            int oldScore = m_lastLevelTotalScore;
            if (GlobalVars.CurStageNum > 0)
            {
                GlobalVars.CurStageNum = 0;
                // From here on, CurrChallengeProgress counts stages finished. That is why the
                // reward index used below is progress - 1. The total takes the stage's points.
                ChallengeManager.CurrChallengeProgress++;
                ChallengeManager.CurrChallengeScore += GameLogic.Singleton.GetProgress();
                m_lastLevelTotalScore = ChallengeManager.CurrChallengeScore;
                MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.FinishChallengeStage,
                                                          ChallengeManager.CurrChallengeProgress);
            }
           
            // The loading spinner stays up until the rank reply arrives or the 5-second fallback
            // in OnUpdate fires.
            ShowLoading(true);

            m_startGetRankTime = Timer.GetSysTimeSinceStartUp();
            CloudStore.Instance.GetMyChallengeRankByScore(ChallengeManager.CurrChallengeProgress,
                                                          ChallengeManager.CurrChallengeScore, delegate()
                                                                                                            {
                                                                                                                m_hasGetRankDataFromServer = true;
                                                                                                                
                                                                                                            });
            // After the final stage the pets are unloaded and a finished title is shown. Otherwise
            // the title gets the number of stages cleared.
            if (ChallengeManager.CurrChallengeProgress == ChallengeManager.ChallengeLevelCount)
            {
                PetManager.Singleton.UnLoadPetsForGame();
                GetChildComponent<UILabel>("Title").text = Localization.Get("UIChallengeLevelFinishedInfo");
            }
            else
            {
                GetChildComponent<UILabel>("Title").text =
                    string.Format(Localization.Get("UIChallengeLevelPassInfo"), ChallengeManager.CurrChallengeProgress);
             }
            // Back is disabled from here until OnUpdate handles the rank result or the fallback.
            m_QuitBlock = true;
            // After 0.5 s the total rolls from the old to the new score. The pet bonus and gold
            // reward are chained onto the end of that roll through OnNumberChangeFinished.
            Timer.AddDelayFunc(0.5f, delegate()
                                         {
                                             m_totalScore.OnNumberChangeFinished = delegate()
                                                                                       {
                                                                                           
                                                                                           // With the Pirate pet, the panel shows a bonus
                                                                                           // percentage, the bonus is added to the total and
                                                                                           // rolled in, and only then is the gold reward paid.
                                                                                           // Without it, the reward follows the first roll
                                                                                           // directly.
                                                                                           if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Pirate))
                                                                                           {
                                                                                               PetObj pet=PetManager.Singleton.GetPetObj(PetEnum.Pet_Pirate);
                                                                                               // Bonus rate is 10% plus 5% per level above 1.
                                                                                               // Example: level 3 gives 0.2, shown as 20. A stage
                                                                                               // gain of 5000 adds 1000, truncated to int when
                                                                                               // added to the score.
                                                                                               float effect = 0.1f + (pet.level - 1) * 0.05f;
                                                                                               float addscore = (ChallengeManager.CurrChallengeScore - oldScore) * effect;
                                                                                               GetChildComponent<UILabel>("PetEffect").text =Math.Floor(effect * 100).ToString();
                                                                                               m_petScale.gameObject.SetActive(true);
                                                                                               m_petScale.direction = AnimationOrTween.Direction.Forward;
                                                                                               m_petScale.ResetToBeginning();
                                                                                               m_petScale.onFinished.Clear();
                                                                                               m_petScale.PlayForward();
                                                                                               // When the pet panel finishes opening, the finish
                                                                                               // handler is swapped before the second roll starts.
                                                                                               // The roll ending then closes the panel instead of
                                                                                               // re-entering this branch.
                                                                                               EventDelegate.Set(m_petScale.onFinished, delegate()
                                                                                                       {
                                                                                                           m_totalScore.OnNumberChangeFinished = delegate()
                                                                                                           {
                                                                                                               m_petScale.onFinished.Clear();
                                                                                                               m_petScale.PlayReverse();
                                                                                                               // Waits 0.5 s for the reverse tween, then hides the
                                                                                                               // panel, shows the pet info button and pays the
                                                                                                               // reward for the stage index progress - 1.
                                                                                                               Timer.AddDelayFunc(0.5f, delegate()
                                                                                                               {
                                                                                                                   m_petScale.gameObject.SetActive(false);
                                                                                                                   m_wahtPet.gameObject.SetActive(true);
                                                                                                                   GetGoldReward(ChallengeManager.CurrChallengeProgress - 1, isFirstPass);
                                                                                                               });
                                                                                                           };
                                                                                                           // The bonus roll starts from the total before the
                                                                                                           // bonus, and the total saved in ChallengeManager
                                                                                                           // includes the bonus.
                                                                                                           oldScore = ChallengeManager.CurrChallengeScore;
                                                                                                           ChallengeManager.CurrChallengeScore = (int)(ChallengeManager.CurrChallengeScore + addscore);
                                                                                                           m_totalScore.SetSpaceNumber(oldScore, ChallengeManager.CurrChallengeScore, 0.2f);
                                                                                                       });
                                                                                           }
                                                                                           else {
                                                                                               GetGoldReward(ChallengeManager.CurrChallengeProgress - 1, isFirstPass);
                                                                                           }
                                                                                       };
                                             m_totalScore.SetSpaceNumber(oldScore, ChallengeManager.CurrChallengeScore, 0.1f);
                                         });
            GetChildComponent<UILabel>("BtTxt").text = Localization.Get("UIChallengeContinueBtn");
        }
        else
        {
            // On a fail only a run at progress 0 sets the total directly. Mid-run, the counter
            // keeps its last value.
            if (ChallengeManager.CurrChallengeProgress == 0)
            {
                m_totalScore.SetNumber(ChallengeManager.CurrChallengeScore, 0.1f);
            }

            ShowLoading(false);
            // No rank request is made on a fail, so the saved rank is shown.
            m_curPosLabel.text = ChallengeManager.SavedCurrChallengeRank.ToString();
            // Progress was not incremented, so progress + 1 is the 1-based number of the failed
            // stage. Example: failing with progress 2 shows stage 3.
            GetChildComponent<UILabel>("Title").text =
                string.Format(Localization.Get("UIChallengeLevelFailInfo"), ChallengeManager.CurrChallengeProgress + 1);
            m_QuitBlock = false;
            m_continueBtn.gameObject.SetActive(true);
            m_continueBtn.ResetToBeginning();
            m_continueBtn.PlayForward();
            GetChildComponent<UILabel>("BtTxt").text = Localization.Get("QuitBtn");
            ShowEndChallengeRewardInfo();
            if (GameEnviroment.Instance.CurSkin == SkinName.Default)
            {
                UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().ChangeRunState(RunState.FailedRunning);
            }            
            m_bWin = false;


        }

        // The board is cleared in both branches. This comes after the win branch read the stage
        // progress, and the closures above use only ChallengeManager values.
        GameLogic.Singleton.ClearGame();
    }

    /// <summary>
    /// Shows the end-of-run panel. The rank reward shows when this run reached at least the user's
    /// recorded level and score with at least one stage cleared. Otherwise the high score is shown.
    /// </summary>
    private void ShowEndChallengeRewardInfo()
    {
        // Computes the rank reward from the player count and current rank, and stores it in the
        // fields used just below.
        ChallengeManager.GetChallengeReward(m_userCount, ChallengeManager.CurrChallengeRank, out m_rankGold, out m_rankReputation, out m_nextRewardRank, out m_bigGold, out m_bigReputation);
        if (ChallengeManager.CurrChallengeProgress >= CloudLoginManager.Instance.CurrentUser.ChallengeLevel &&
            ChallengeManager.CurrChallengeScore >= CloudLoginManager.Instance.CurrentUser.ChallengeScore &&
            ChallengeManager.CurrChallengeProgress > 0)
        {
            m_noRewardTrans.gameObject.SetActive(false);
            m_endRewardTrans.gameObject.SetActive(true);
            UIToolkits.FindComponent<UILabel>(m_endRewardTrans, "RewardInfo").text =
                string.Format(Localization.Get("UIChallengeRankRewardInfo"), ChallengeManager.CurrChallengeRank);

            UIToolkits.FindComponent<NumberDrawer>(m_endRewardTrans, "RankGold").SetNumberRapid(m_rankGold);
            UIToolkits.FindComponent<NumberDrawer>(m_endRewardTrans, "RankReputation").SetNumberRapid(m_rankReputation);
            UIToolkits.FindComponent<NumberDrawer>(m_endRewardTrans, "RankPetPoint").SetNumberRapid(m_rankReputation);
        }
        else
        {
            m_noRewardTrans.gameObject.SetActive(true);
            m_endRewardTrans.gameObject.SetActive(false);
            // The high score label shows the recorded cloud score when stages were cleared or the
            // record beats this run. Otherwise, such as a fail on the first stage with a higher
            // score, it shows the current score.
            if (ChallengeManager.CurrChallengeProgress > 0 ||
                CloudLoginManager.Instance.CurrentUser.ChallengeScore > ChallengeManager.CurrChallengeScore)
            {
                UIToolkits.FindComponent<UILabel>(m_noRewardTrans, "HighScore").text =
                    string.Format(Localization.Get("ChallengeHighScore"), CloudLoginManager.Instance.CurrentUser.ChallengeScore);
            }
            else
            {
                UIToolkits.FindComponent<UILabel>(m_noRewardTrans, "HighScore").text =
                    string.Format(Localization.Get("ChallengeHighScore"), ChallengeManager.CurrChallengeScore);
            }
        }
    }

    /// <summary>
    /// Announces a rank rise only for a positive change after a won stage that is not the last one.
    /// The label is hidden first so a stale message does not stay up.
    /// </summary>
    private void ShowRankChangeInfo()
    {
        m_rankChangeInfo.gameObject.SetActive(false);
        if (ChallengeManager.CurrChallengeRankChange > 0 && ChallengeManager.CurrChallengeProgress < ChallengeManager.ChallengeLevelCount && m_bWin)
        {
            m_changEffect1.ResetToBeginning();
            m_changEffect1.PlayForward();
            m_rankChangeInfo.gameObject.SetActive(true);
            m_rankChangeInfo.text = string.Format(Localization.Get("UIChallengeRankChange"),
                                                  ChallengeManager.CurrChallengeRankChange,
                                                  ChallengeManager.CurrChallengeRank);
        }
    }

    /// <summary>
    /// Runs every frame. It drives the countdown, ends the run on expiry, and resolves the pending
    /// rank request by timeout or by the server reply.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        long countdown;
        bool isTimeDisplayShort;
        // countdown is the remaining time returned alongside the formatted string. Zero means the
        // challenge time is over.
        string countDownString = StringHelper.GetTimeCountDownString(out countdown, out isTimeDisplayShort); 
        if (countdown != 0)
        {
            m_CountDown.text = countDownString;
            if (m_CountDownShadow != null)
            {
                m_CountDownShadow.text = countDownString;
            }
            // The nested checks make the timer animation play only below 60 while the short
            // display format is in use. The outer limit of 300 adds no case of its own.
            if (countdown < 300 && isTimeDisplayShort == true)
            {
                if(countdown < 60)
                {
                    m_timeaim.Play();
                }
            }
        }
        else
        {
            // The first frame at zero sets the latch before calling OnBack, so the quit popup gets
            // false. Ranked players get the reward window 2 seconds later.
            if (!m_IsChallengeTimeOut)
            {
                m_IsChallengeTimeOut = true;
                OnBack();
                if (RankManager.Singleton.MyRank > 0)
                {
                    Timer.AddDelayFunc(2f, delegate()
                    {
                        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
                    });
                }
            }
            // While time is over, each frame returns here and skips the rank handling below.
            return;
        }
        float ctime = Timer.GetSysTimeSinceStartUp();
        // If no reply has arrived 5 seconds after the request, the spinner is dropped, continue is
        // shown and back is unlocked. Zeroing the start time stops this from firing again.
        if (ctime - m_startGetRankTime > 5 && m_startGetRankTime > 0)
        {
            ShowLoading(false);
            m_startGetRankTime = 0;
            m_continueBtn.gameObject.SetActive(true);
            m_continueBtn.ResetToBeginning();
            m_continueBtn.PlayForward();
            m_QuitBlock = false;
        }

        // The server reply is applied only once the map's road animation has stopped, so the rank
        // label and continue button do not appear mid-animation.
        if (m_hasGetRankDataFromServer && !m_map.IsPlayRoadAim)
        {
            m_curPosLabel.text = ChallengeManager.CurrChallengeRank.ToString();
            m_hasGetRankDataFromServer = false;
            m_startGetRankTime = 0;
            ShowLoading(false);

            // The button may already be visible from the 5-second fallback, and then its tween is
            // not replayed.
            if (!m_continueBtn.gameObject.activeSelf)
            {
                m_continueBtn.gameObject.SetActive(true);
                m_continueBtn.ResetToBeginning();
                m_continueBtn.PlayForward();
            }
            // The end-of-challenge reward depends on the new rank, so after the final stage it is
            // recomputed here.
            if (ChallengeManager.CurrChallengeProgress == ChallengeManager.ChallengeLevelCount)
            {
                ShowEndChallengeRewardInfo();
            }
            ShowRankChangeInfo();
            if (GameEnviroment.Instance.CurSkin == SkinName.Default)
            {
                ShowOtherPlayerHeads();
                // Passes the old position (current rank plus the change) and the new rank, then
                // switches the other-players view to its passing state.
                UIWindowManager.Singleton.GetUIWindow<UIPassOthers>()
                               .SetMyPos(ChallengeManager.CurrChallengeRank+ChallengeManager.CurrChallengeRankChange, ChallengeManager.CurrChallengeRank);
                UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().ChangeRunState(RunState.Passing);
            }
            m_QuitBlock = false;
        }
    }

    /// <summary>
    /// Adds up to five overtaken rivals from the cloud rank list to the other-players view, with
    /// head pictures. It returns early with an error log when the list is missing.
    /// </summary>
    public void ShowOtherPlayerHeads()
    {
        if (CloudStore.Instance == null || CloudStore.Instance.CurrLevelChallengeRankList == null)
        {
            Debug.LogError("CloudStore.Instance == null && CloudStore.Instance.CurrLevelChallengeRankList == null");
            return;
        }
 
        // A rival counts as passed when it is on the previous level or its score is below progress
        // * 10000000 + this run's total. Example: progress 2 and total 35000 give 20035000.
        var passedRivals = CloudStore.Instance.CurrLevelChallengeRankList.Where(p => p.ChallengeLevel ==
                        ChallengeManager.CurrChallengeProgress - 1
                        || p.ChallengeScore < ChallengeManager.CurrChallengeProgress * 10000000 + ChallengeManager.CurrChallengeScore).ToList();
   
        List<CloudChallenge> result = null;

        // With more than five, rivals whose head URL contains "http" are chosen first, lowest
        // score first. Remaining slots go to rivals with other non-null URLs. Rivals with a null
        // URL are left out in this case.
        if (passedRivals.Count > 5)
        {
            result = passedRivals.Where(p => p.HeadUrl != null&&p.HeadUrl.Contains("http")).OrderBy(p => p.ChallengeScore).Take(5).ToList();
            if (result!=null &&result.Count<5)
            {
                var res = passedRivals.Where(p => p.HeadUrl != null && p.HeadUrl.Contains("http") != true).OrderBy(p => p.ChallengeScore).Take(5-result.Count).ToList();
                result.AddRange(res);
            }

        }
        else
        {
            // With five or fewer, every passed rival is used, including those without a head URL.
            result = passedRivals;
        }

        if (result != null)
        {

            for (int i = 0; i < result.Count; i++)
            {
                if (result[i] == null)
                {
                    continue;
                }

                // One competitor entry is added per rival by UserId, and its head is loaded from
                // the rival's URL.
                SocialHeadTexture head = UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().AddCompetitor(result[i].UserId);
                head.TryDisplayHead(result[i].HeadUrl);
            }
        }
    }

    /// <summary>
    /// Called when the map's road animation ends. If this window is visible, the gold badge is
    /// replaced by the count of remaining stages, placed where the badge was.
    /// </summary>
    public void RoadAnimEnd()
    {
        if (!Visible) return;
        UILabel LeftProgressInfo = GetChildComponent<UILabel>("LeftProgressInfo");
        // Remaining stages are the total minus the stages finished. Example: 5 stages with
        // progress 2 shows 3.
        LeftProgressInfo.text = string.Format(Localization.Get("ChallengeLeftProgress"),
                                              ChallengeManager.ChallengeLevelCount - ChallengeManager.CurrChallengeProgress);
        LeftProgressInfo.gameObject.SetActive(false);

        m_goldLevelReward.gameObject.SetActive(false);
        LeftProgressInfo.gameObject.SetActive(true);
        LeftProgressInfo.transform.localPosition = m_goldLevelReward.localPosition;
    }

    #endregion

    private UIChallengeMap m_map;
    /// <summary>
    /// Set in OnCreate to half the banner height when a banner reduces the screen.
    /// </summary>
    private float holdingBannerYMoveOffSet = 0;

}
