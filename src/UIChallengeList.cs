/*
 * Drives the challenge lobby screen: a 20-row leaderboard, three companion-pet slots with a pet
 * picker, a countdown to the end of the challenge period, and the start flow. Starting goes
 * through TryToStartChallenge. It spends a challenge item if one is held; otherwise it opens a
 * start panel offering a rewarded video, or falls back to paying coins. Every successful path ends
 * in StartChallenge, which picks the stage and switches to the game state behind a loading screen.
 * Rank data arrives through InitCloudData and OnFinishLoadingRank, which redraw through the static
 * DisplayList and RefreshRankItem. Each frame, OnUpdate pins the player's own row, ticks the
 * countdown and leaves the screen once it reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK.Wrapper;
using TDGA_UNITY_SDK;
using GameAnalyticsSDK;

public class UIChallengeList: UIWindow
{
    private UILabel m_CountDown;
    private UILabel m_CountDownShadow;
    private UILabel m_notice;
    private UILabel m_chanceLeft;
    private UILabel m_chanceLeftShadow;
    private UILabel m_skillcontent;
    private UILabel m_sectionLabel;
    private UIButton m_challengeBtn;
    private Transform m_clipPanel;
    /// <summary>
    /// Re-entry guard for the start flow. TryToStartChallenge sets it. It is cleared again in
    /// OnShow, in PopStartPanel and when a coin payment fails, so that a second tap cannot start
    /// two challenges. While it is set, CancelBtn is ignored.
    /// </summary>
    private bool m_isClick;
    private Animation m_timeaim;
    private Transform m_myRankItem;
    /// <summary>
    /// Set when OnBack begins leaving for the map, so that OnUpdate does not call OnBack again on
    /// every frame while the countdown reads zero. OnShow clears it.
    /// </summary>
    private bool m_isWaitingForExit;
    private UIPanel m_darkpanel;
    private UILabel m_watchVideoCountDown;
    private TweenScale m_startPanelScale;
    private UIButton m_startByVideoBtn;
    private Transform m_finger;
    /// <summary>
    /// Snapshot of ad availability, taken when the start panel opens. RefreshStartPanel reads it on
    /// every frame instead of asking the ad system again.
    /// </summary>
    private bool m_hasVideo;
    private bool download;

    /// <summary>
    /// Ad placement key passed to every CanPlayVideo, ShowVideo and GetAdData call. It stays empty
    /// unless the JellyJam skin sets it in OnCreate.
    /// </summary>
    private string videoId = string.Empty;

    /// <summary>
    /// The three pet-slot buttons, in slot order. Their list index is the slot position used to
    /// index PetManager.PetsUsedInChallenge.
    /// </summary>
    private List<UIButton> m_petPosBtns = new List<UIButton>();
    /// <summary>
    /// Picker buttons cached per pet, cloned from m_petitem the first time each pet is listed and
    /// reused by later refreshes.
    /// </summary>
    private Dictionary<PetEnum, UIButton> m_petToSelectBtns = new Dictionary<PetEnum, UIButton>();
    private TweenScale m_petPanelScale;
    /// <summary>
    /// Slot index and pet chosen in the picker. OnPopPetList sets both, OnPetClick changes the pet,
    /// and the SelectPetBtn handler commits them.
    /// </summary>
    private int m_curSelectPetPosition;
    private PetEnum m_curSelectPetID;
    private UIButton m_petitem;
    /// <summary>
    /// Non-null only while the pet picker is open. OnBack uses it to close the picker first, and
    /// OnUpdate uses it to show the dark overlay.
    /// </summary>
    private Transform m_popTrans = null;
    /// <summary>
    /// Half of the holding-banner height reduction. OnShow applies it as the window's Y position,
    /// and only when a holding banner is shown in game.
    /// </summary>
    private float holdingBannerYMoveOffSet = 0f;

    public override void OnCreate()
    {
        // The children are looked up by name right after base creation. Every later method uses
        // these cached references and expects them to be non-null.
        base.OnCreate();

        m_CountDown = GetChildComponent<UILabel>("TimeTxt");
        m_CountDownShadow = GetChildComponent<UILabel>("TimeTxtShadow");
        m_challengeBtn = GetChildComponent<UIButton>("ChallengeBtn");
        m_notice = GetChildComponent<UILabel>("Notice");
        m_chanceLeft = GetChildComponent<UILabel>("ChanceTxt");
        m_chanceLeftShadow = GetChildComponent<UILabel>("ChanceTxtShadow");
		m_timeaim = GetChildComponent<Animation>("TimeTxt");
        m_petitem = GetChildComponent<UIButton>("PetItem");
        m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");
        m_petPanelScale = GetChildComponent<TweenScale>("PetPanel");
        m_startPanelScale = GetChildComponent<TweenScale>("StartPanel");
        m_clipPanel = GetChildComponent<Transform>("ClipPanel");
        m_darkpanel = GetChildComponent<UIPanel>("DarkPanel");
        m_skillcontent = GetChildComponent<UILabel>("SkillContent");
        m_sectionLabel = GetChildComponent<UILabel>("SectionLabel");
        m_watchVideoCountDown = GetChildComponent<UILabel>("WatchVideoCountDown");
        m_startByVideoBtn = GetChildComponent<UIButton>("StartWatchVideo");
        m_finger = GetChildComponent<Transform>("FTUEPointer");

        // The UI is only ever scaled down, never up. For example, a height of 1136 with a banner
        // reduction of 200 gives 936 / 1136 ≈ 0.82 on all three axes. With no reduction and a
        // height of 1136 or more, the factor is at least 1 and nothing changes.
        var scaleFactor = (BaseApplication.BaseSingleton.Height - GameEnviroment.Instance.HoldingBannerHeightReduce) / 1136f;
        if (scaleFactor < 1)
        {
            mUIObject.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }

        if (GameEnviroment.Instance.HoldingBannerHeightReduce > 0)
        {
            holdingBannerYMoveOffSet = GameEnviroment.Instance.HoldingBannerHeightReduce/2;
        }
        
        // The room list window is created lazily on the first tap and reused afterwards.
        AddChildComponentMouseClick("RoomBtn", () =>
            {
                if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() == null)
                {
                    UIWindowManager.Singleton.CreateWindow<UIChallengeRoomList>();
                }

                UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().ShowWindow();
            });

        AddChildComponentMouseClick("RewardBtn", () =>
            {
                if(UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>() == null)
                {
                    UIWindowManager.Singleton.CreateWindow<UIChallengeRuleAndReward>();
                }

                UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowWindow();
            });
        AddChildComponentMouseClick("StartUseCoin", () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("ChallengeUI:StartPanel_ClickCoin");
                }

                HideStartPanel();
                StartWithCoin();
            });
        
        // Closing the panel reports a different analytics event depending on whether the video
        // button was usable at that moment.
        AddChildComponentMouseClick("CancelStartPanelBtn", () =>
            {
                if (m_startByVideoBtn.enabled)
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("ChallengeUI:CloseStartPanelWithAdValid");
                    }
                }
                else
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("ChallengeUI:CloseStartPanel");
                    }
                }
                
                HideStartPanel();
            });

        AddChildComponentMouseClick("StartWatchVideo", () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("ChallengeUI:StartPanel_ClickAD");
                }

                // Everything inside the callback runs only once the rewarded video reports
                // completion.
                GlobalVars.Ads.ShowVideo(() =>
                    {
                        HideStartPanel();
                        StartChallenge();
                        // This tick, persisted to DB, is what RefreshStartPanel measures its
                        // 25-minute video cooldown against. It survives restarts.
                        LocalUser.Current.LastWatchChallengeVideoTick = DateTime.Now.Ticks;
                        DB.SetLong("LastWatchChallengeVideoTickL", LocalUser.Current.LastWatchChallengeVideoTick);
                        
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GA_Wrapper.AddDesignEvent("Ads:StartChallengeFromRewardedVideo");
                        }
                        
                        LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo, 0);
                        
                    }, videoId);
            });

        AddChildComponentMouseClick("WeekRankBtn", () =>
		    {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>());
			    WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>());
			    // Fetches the ranking for the current server week. The first lambda handles a
			    // reply and the second handles a timeout, and both close the loading popup in
			    // their failure paths.
			    CloudStore.Instance.GetChallengeWeekRank(TypeExtend.WeekOfYear(GlobalVars.ServerTime), () =>
			        {
			            if (CloudStore.Instance.ChallengeWeekList.Count > 0)
                        {
                            WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), false);
                            CloudStore.Instance.ChallengeWeekRank = 0;
                            // The loop runs from the back of the list and overwrites the rank on
                            // every match. The match with the lowest index therefore wins. For
                            // example, matches at indices 7 and 2 leave the rank at 3. With no
                            // match, the rank stays 0.
                            for (var i = CloudStore.Instance.ChallengeWeekList.Count - 1; i >= 0; i--)
                            {
                                if (CloudStore.Instance.ChallengeWeekList[i].UserId != null &&
                                    CloudStore.Instance.ChallengeWeekList[i].UserId.
                                        Equals(CloudLoginManager.Instance.CurrentUser.Account))
                                {
                                    CloudStore.Instance.ChallengeWeekRank = i + 1;
                                }
                            }
                            UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>().RefreshData();
                        }
			            else
			            {
			                LoginState.Instance.ClosePopUpWindow(true, false);
			                UIMessageBox.Show(Localization.Get("WeekRankNotStart"), true, null, "UIMessageTitle");
			            }
			        }, () =>
			        {
			            LoginState.Instance.ClosePopUpWindow(true, false);
			            UIMessageBox.Show(Localization.Get("ServerTimeOut"), true, null, "UIMessageTitle");
			        });
			});

        AddChildComponentMouseClick("RewardBtn1", () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowReward();
            });
        
        AddChildComponentMouseClick("ChallengeBtn", () =>
        {
			Debug.Log("trace--ChallengeList--ChallengeBtn点击");
            // Day-of-year tracking: -1 means the button was never tapped. The first tap of each
            // calendar day stores the day and logs a daily event.
            if (LocalUser.Current.LastClickChallengeStartDay != DateTime.Now.DayOfYear)
            {
                if (LocalUser.Current.LastClickChallengeStartDay == -1)
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("ChallengeUI:FirstClickStartBtn");
                    }
                }
                
                LocalUser.Current.LastClickChallengeStartDay = DateTime.Now.DayOfYear;
                DB.SetInt("LastClickChallengeStartDay", LocalUser.Current.LastClickChallengeStartDay);
                
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstClickStartBtn");
                }
            }
            
            GlobalVars.InvokeStarterStep(StarterStep.ClickStartBtn);

            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("ChallengeUI:ClickStartBtn");
            }

            // The first two challenges start directly. From then on, social-login users get the
            // change-name prompt first, and the start resumes from its callback.
            if (GlobalVars.JoinChallengeTimes < 2)
            {
                TryToStartChallenge();
            }
            else
            {
                if (CloudLoginManager.Instance.CurrentUser.UserType == KiiUserType.SocialUser)
                {
                    UIWindowManager.Singleton.CreateWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIChallengeChangeName"), ()=>
                        {
                            TryToStartChallenge();  
                        });
                }
                else
                {
                    TryToStartChallenge();
                }
            }
            
        });
            
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            if (m_isClick)
                return;
            OnBack();
        });

        // The chosen pet is written to the slot only if it isn't already used in any slot. This
        // keeps a pet from occupying two slots. RefreshPetPosition then redraws every slot from
        // the saved data.
        AddChildComponentMouseClick("SelectPetBtn", () =>
        {
            HideSelectPetPanel ();
            m_popTrans = null;
            if (!PetManager.Singleton.PetsUsedInChallenge.Contains (m_curSelectPetID)) {
                if (m_curSelectPetID != PetEnum.None) {
                        m_petPosBtns [m_curSelectPetPosition].normalSprite = "Block" + (int)m_curSelectPetID;
                }
                PetManager.Singleton.PetsUsedInChallenge [m_curSelectPetPosition] = m_curSelectPetID;
                PetManager.Singleton.Save ();
            }
            RefreshPetPosition ();
        });

        AddChildComponentMouseClick("CancelPetBtn", () =>
        {
            HideSelectPetPanel ();
            m_popTrans = null;
        });

        // All three slot buttons share OnPopPetList, which tells them apart through
        // UIButton.current.
        for (var i = 0; i < 3; i++) {
            var btn = GetChildComponent<UIButton> ("Pet" + (i + 1) + "Btn");
            m_petPosBtns.Add (btn);
                AddChildComponentMouseClick (btn.name, OnPopPetList);
        }

        // init rank item list
        var rankItemOrigin = GetChildComponent<Transform>("RankItem1").gameObject;
        for (var i = 2; i <= 20; i++)
        {
            var rankItem = Instantiate(rankItemOrigin);
            rankItem.transform.parent = rankItemOrigin.transform.parent;
            rankItem.transform.localScale = rankItemOrigin.transform.localScale;
            rankItem.transform.localPosition = rankItemOrigin.transform.localPosition;
            rankItem.name = "RankItem" + i;
        }

        // Only this skin uses a non-empty ad placement key.
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            videoId = "freeEntry";
        }
    }

    private void TryToStartChallenge()
    {
        if (m_isClick)
        {
            return;
        }

        m_isClick = true;
            
        GameUserItemManager.ItemEvent = "StartChallenge";
            
        // Spends one challenge item if one is held. The chance counter is updated at once, and the
        // challenge starts only after the fly effect from the counter to the heart finishes.
        if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Challenge, 1))
        {
            m_chanceLeft.text = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge).ToString();
            m_chanceLeftShadow.text = m_chanceLeft.text;

            var flyFromPos = GetChildComponent<Transform>("Chance").GetUIObjectScreenPos(CurCamera);
            var flyToPos = GetChildComponent<Transform>("Heart1").GetUIObjectScreenPos(CurCamera); 
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "pic-flash-on", "UseChallengeChance", flyFromPos, flyToPos, 0, 0, () =>
                {
                    StartChallenge();
                });
        }
        else
        {
            // pop up start panel to show with coin and ad
            if (GlobalVars.Ads.CanPlayVideo(videoId))
            {
                PopStartPanel();
            }
            else
            {
                StartWithCoin();
            }
        }
    }

    private void StartWithCoin()
    {
        // The price comes from config. CostCoinsInChallenge accumulates what was spent, and the
        // same item is reported as bought and then used at once.
        var itemPrice = CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge);
        PaymentManager.CoinsEvent = "StartChallenge";
        if (PaymentManager.GetInstance().ConsumeCoins(itemPrice))
        {
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("Purchase");
            }

            ChallengeManager.CostCoinsInChallenge += itemPrice;
            TDGAItem.OnPurchase(PurchasedItem.Item_Challenge.ToString(), 1, itemPrice);
            TDGAItem.OnUse(PurchasedItem.Item_Challenge.ToString(), 1);
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Challenge:BuyChance" + PurchasedItem.Item_Challenge.ToString(),
                    (float) CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge));
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins", CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge),"InChallenge", PurchasedItem.Item_Challenge.ToString());
            }
            StartChallenge();
        }
        else
        {
            PaymentManager.GetInstance().CartType = "UIChallenge";

            // The guard is released so that the player can tap start again after visiting the coin
            // store. The store opens through whichever app state is current.
            m_isClick = false;
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
        } 
    }

    private void HideSelectPetPanel()
    {
        // The tween is played in reverse, and the panel object is switched off when it finishes.
        // EventDelegate.Set replaces any earlier onFinished handler, so only this deactivation
        // runs.
        m_petPanelScale.PlayReverse();

        EventDelegate.Set(m_petPanelScale.onFinished, () =>
            {
                m_petPanelScale.gameObject.SetActive(false);
            });
    }

    private void HideStartPanel()
    {
        // Same reverse-and-deactivate pattern as the pet panel. In addition, all HUD items are
        // hidden and the tutorial pointer comes back.
        m_startPanelScale.PlayReverse();

        EventDelegate.Set(m_startPanelScale.onFinished, () =>
            {
                m_startPanelScale.gameObject.SetActive(false);
            });
        HudManager.Instance.HideAllItem();
        m_finger.gameObject.SetActive(true);
    }

    private void PopStartPanel()
    {
        // The guard is released because the player now chooses between coin and video on the
        // panel.
        m_isClick = false;
        HudManager.Instance.SetShowItem(true, false, false, false, false, false, false);
        m_hasVideo = GlobalVars.Ads.CanPlayVideo(videoId);
        download = GlobalVars.Ads.GetAdData<int>(videoId, 0, "rewarded_type") > 0;
        m_startPanelScale.gameObject.SetActive (true);
        m_startPanelScale.direction = AnimationOrTween.Direction.Forward;
        m_startPanelScale.ResetToBeginning ();
        // The stale deactivation handler left by the last HideStartPanel is cleared before playing
        // forward. Otherwise the panel could switch itself off right after opening.
        m_startPanelScale.onFinished.Clear ();
        m_startPanelScale.PlayForward ();
        RefreshStartPanel();

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("ChallengeUI:PopStartPanel");
        }

        // The tutorial pointer is hidden while the panel is up, and HideStartPanel shows it again.
        m_finger.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called on opening and then every frame from OnUpdate while the panel is active. This keeps
    /// the cooldown text ticking and re-enables the button once the cooldown ends.
    /// </summary>
    private void RefreshStartPanel()
    {
        if (!m_hasVideo)
        {
            m_watchVideoCountDown.gameObject.SetActive(false);
            m_startByVideoBtn.enabled = false;
            m_startByVideoBtn.SetState(UIButtonColor.State.Disabled, true);
        }
        else
        {
            // The cooldown is 1500 seconds. If the last video ended 600 seconds ago, the remaining
            // 900 seconds display as 15 and 0 through the two format arguments. The environment
            // flag skips the cooldown entirely.
            var maxCountDown = 25 * 60;
            var interval = (DateTime.Now.Ticks - LocalUser.Current.LastWatchChallengeVideoTick) / TimeSpan.TicksPerSecond;
            
            if (interval > maxCountDown || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
            {
                m_startByVideoBtn.enabled = true;
                m_startByVideoBtn.SetState(UIButtonColor.State.Normal, true);
                m_watchVideoCountDown.gameObject.SetActive(false);
            }
            else
            {
                m_watchVideoCountDown.gameObject.SetActive(true);
                m_startByVideoBtn.enabled = false;
                m_startByVideoBtn.SetState(UIButtonColor.State.Disabled, true);

                m_watchVideoCountDown.text = string.Format(Localization.Get("TextWatchableIn"), (maxCountDown - interval) / 60, (maxCountDown - interval) % 60);
            }
        }
    }

    public void RefreshSelectPetPanel ()
    {
        // The template is activated while clones are made and positioned from it. At the end it is
        // hidden again. All cached buttons are hidden first, so only pets that are eligible now
        // reappear.
        m_petitem.gameObject.SetActive (true);
        foreach (var item in m_petToSelectBtns) {
            item.Value.gameObject.SetActive (false);
        }

        var ids = new List<PetData>();

        foreach (var pet in PetManager.Singleton.MyPets)
        {
            if (pet.Value.petData.canUseInChallenge == 1)
            {
                ids.Add(pet.Value.petData);
            }
        }

        for (var i = 0; i < ids.Count; i++) {
            UIButton pet;
            // A picker button is created only the first time a pet appears. Later refreshes just
            // reposition and relabel the cached one.
            if (!m_petToSelectBtns.TryGetValue(ids [i].id, out pet)) {
                var objPet = Instantiate (m_petitem.gameObject);
                objPet.transform.parent = m_petitem.transform.parent;
                objPet.transform.localScale = m_petitem.transform.localScale;
                objPet.transform.localPosition = m_petitem.transform.localPosition;
                pet = objPet.GetComponent<UIButton> ();
                pet.normalSprite = "Block" + (int)ids [i].id;

                objPet.transform.FindComponent<UISprite>("Background").width = 115;
                objPet.transform.FindComponent<UISprite>("Background").height = 115;

                m_petToSelectBtns.Add (ids [i].id, pet);
                objPet.AddChildComponentMouseClick (OnPetClick);
            }


            pet.gameObject.SetActive (true);
            var petlevelup = pet.transform.FindComponent<UIButton> ("PetLevel");

            // With more than 8 pets, the layout switches to two rows that grow sideways. Index 5
            // goes to column 2, row 1 (x +260, y -130). With 8 or fewer, the grid is four columns
            // wide, and index 5 sits at x +130, y -130.
            if(ids.Count > 8)
            {
                pet.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i % 2) * 130);
                pet.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i / 2) * 130);
            }
            else
            {
                pet.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i % 4) * 130);
                pet.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i / 4) * 130);
            }

            var petObj = PetManager.Singleton.GetPetObj (ids [i].id);
            int needCoin, needGold, needPoint;
            PetManager.Singleton.GetLevelUpNeed (ids [i].id, out needCoin, out needGold, out needPoint);
            var colorSprite = pet.transform.FindComponent<UISprite> ("Color");
            petlevelup.transform.FindComponent<UILabel> ("PetLevelTxt").text = string.Format (Localization.Get ("PetLevel"), petObj.level);
            colorSprite.spriteName = "GamePetCollect" + ((int)petObj.petData.collectColor).ToInt();


            // The level-up button is live only when a level-up has a positive point cost and the
            // player holds enough points. Tapping it opens the pet list on that pet and closes the
            // picker.
            if (LocalUser.Current.PetPoint >= needPoint && needPoint > 0) {
                petlevelup.isEnabled = true;                                      
                petlevelup.transform.FindComponent<UISprite> ("LevelUp").gameObject.SetActive (true);
                var tmpindex = i;
                petlevelup.gameObject.AddChildComponentMouseClick (() => {
                    UIWindowManager.Singleton.CreateWindow<UIPetList> ().SetShowPet (ids [tmpindex].id);
                    LoginState.Instance.PopUpSubWindow (UIWindowManager.Singleton.GetUIWindow<UIPetList> ());
                    HideSelectPetPanel ();
                });
            } else {
                petlevelup.isEnabled = false;
                petlevelup.transform.FindComponent<UISprite> ("LevelUp").gameObject.SetActive (false);
            }
        }

        m_petitem.gameObject.SetActive (false);
    }

    private void OnPetClick()
    {
        // Selection is taken from UIButton.current. If it matches no cached button, every
        // highlight is cleared and m_curSelectPetID keeps its previous value.
        foreach (var item in m_petToSelectBtns) {
            if (item.Value == UIButton.current)
            {
                item.Value.transform.FindComponent<UISprite> ("Select").gameObject.SetActive (true);
                m_curSelectPetID = item.Key;
            }
            else
            {
                item.Value.transform.FindComponent<UISprite> ("Select").gameObject.SetActive (false);
            }
        }

        // With no pet chosen, the label prompts for a choice. Otherwise it shows the skill name
        // prefixed with the localized heading.
        if (m_curSelectPetID == PetEnum.None) {
            m_skillcontent.gameObject.SetActive (true);
            m_skillcontent.text = Localization.Get("ChoosePetForFight");
        } else {
            string name = string.Empty;
            string des = string.Empty;
            PetManager.Singleton.GetPetSkillDescription (m_curSelectPetID, out name, out des);
            m_skillcontent.gameObject.SetActive (true);
            name = Localization.Get ("PetSkill") + name;
            m_skillcontent.text = name;
        }
    }

    /// <summary>
    /// Lets other windows reopen the picker for the current slot by faking a tap on its button,
    /// then clearing UIButton.current.
    /// </summary>
    public void PopPetList()
    {
        UIButton.current = m_petPosBtns[m_curSelectPetPosition];
        OnPopPetList();
        UIButton.current = null;
    }

    private void OnPopPetList()
    {
        // Without a current button, there is no slot to resolve, so nothing happens.
        if (UIButton.current == null)
            return;

        var i = m_petPosBtns.IndexOf (UIButton.current);
        m_curSelectPetPosition = i;
        m_curSelectPetID = PetManager.Singleton.PetsUsedInChallenge [i];

        // Slots below ChallengeTakePetCount are unlocked and open the picker. Any other slot opens
        // the purchase window for that position.
        if (LocalUser.Current.ChallengeTakePetCount > m_curSelectPetPosition)
        {
            RefreshSelectPetPanel();

            // The first cached picker button in enumeration order is pre-selected through
            // OnPetClick. If any button exists, this replaces the slot's current pet as the
            // pending choice.
            using (var enumerator = m_petToSelectBtns.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    UIButton.current = enumerator.Current.Value;
                }
            }

            OnPetClick();

            m_petPanelScale.gameObject.SetActive (true);
            m_petPanelScale.direction = AnimationOrTween.Direction.Forward;
            m_petPanelScale.ResetToBeginning ();
            m_petPanelScale.onFinished.Clear ();
            m_petPanelScale.PlayForward ();
            m_popTrans = m_petPanelScale.transform;
        }
        else
        {
            UIWindowManager.Singleton.CreateWindow<UIBuyPetPosition>().BuyPosition(m_curSelectPetPosition);
        }
    }

    public void RefreshPetPosition()
    {
        for (var i = 0; i < 3; i++) {
            var btn = m_petPosBtns [i];

            // Pet slots are only usable after 40 finished stages. Below that, every slot is
            // disabled and shows the empty block sprite.
            if (LocalUser.Current.FinishedStageCount >= 40)
            {
                GetChildComponent<UILabel>("SelectPetTxt").text = Localization.Get("UITitleDetailsPet");
                var blink = GetChildComponent<Transform>("BlinkAnim" + (i + 1));
                var petTressel = GetChildComponent<Transform> ("PetTrans" + (i + 1));
                // An unlocked empty slot blinks. A filled slot shows the pet's block sprite and
                // level.
                if (LocalUser.Current.ChallengeTakePetCount > i) {
                    btn.isEnabled = true;
                    if (PetManager.Singleton.PetsUsedInChallenge [i] == PetEnum.None) {
                        btn.normalSprite = "bg-partner";
                        petTressel.gameObject.SetActive (false);
                        blink.gameObject.SetActive (true);
                    } else {
                        btn.normalSprite = "bg-partner";
                        petTressel.gameObject.SetActive (true);
                        blink.gameObject.SetActive (false);
                        petTressel.GetComponentInChildren<UISprite> ().spriteName = "Block" + (int)PetManager.Singleton.PetsUsedInChallenge [i];
                        petTressel.GetComponentInChildren<UILabel> ().text = "Lv" + PetManager.Singleton.GetPetObj (PetManager.Singleton.PetsUsedInChallenge [i]).level;
                    }
                } else {
                    btn.normalSprite = "bg-companions-lock";
                    petTressel.gameObject.SetActive (false);
                    blink.gameObject.SetActive (false);
                    // Among locked slots, only the first one stays tappable, so that it can be
                    // bought. With one unlocked slot, slot 1 is enabled (1 - 1 = 0), while slot 2
                    // is disabled (2 - 1 = 1).
                    if (i - LocalUser.Current.ChallengeTakePetCount >= 1) {
                        btn.isEnabled = false;
                    } else {
                        btn.isEnabled = true;
                    }
                }
            }
            else
            {
                GetChildComponent<UILabel>("SelectPetTxt").text = Localization.Get("ChoosePetForFight1");
                btn.isEnabled = false;
                btn.normalSprite = "BlockNone";
            }
        }
    }

    /// <summary>
    /// Back works in layers: an open pet picker closes first, then a visible room list. Only after
    /// both does the screen return to the map. The optional callback runs after the window has
    /// hidden, once the loading screen completes.
    /// </summary>
    public void OnBack(Action callback = null)
    {
        if (m_popTrans != null) {
            m_popTrans = null;
            HideSelectPetPanel ();
        } else {
            if(UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() != null &&
               UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().Visible)
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().HideWindow(true);
            }
            else
            {
                GlobalVars.CurAppFlow = TAppFlow.Map;
                m_petPanelScale.gameObject.SetActive(false);
                m_isWaitingForExit = true;
                UILoading.ShowLoading(() =>
                {
                    HideWindow(true);
                    HudManager.Instance.ShowMapItems();
                    UILoading.HideLoading();
                    if (callback != null) {
                        callback ();
                    }
                    });
                AudioController.PlayMusic("MapMusic");
                MapController.Instance.ShowMapObj();
                CameraEffectManager.Singleton.EndBlurRapid();
            }
        }
    }

    /// <summary>
    /// The join counters are incremented and persisted only inside the analytics branch. The
    /// ChallengeBtn handler reads JoinChallengeTimes to decide on the rename prompt.
    /// </summary>
    private void StartChallenge()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeEnter");
            
            if (GlobalVars.JoinChallengeTimes == 0)
            {
                GA_Wrapper.AddDesignEvent("Challenge:TotalUser");
            }
            
            if (CloudLoginManager.Instance.CurrentUser.ChallengeLevel == -1)
            {
                GA_Wrapper.AddDesignEvent("Challenge:TodayUser");
                GlobalVars.JoinChallengeDays++;
                DB.SetInt("JoinChallengeDays", GlobalVars.JoinChallengeDays);
            }
                        
            GlobalVars.JoinChallengeTimes++;
            DB.SetInt("JoinChallengeTimes", GlobalVars.JoinChallengeTimes);
        }
			Debug.Log("trace--UIChallengeList--StartChallenge:"+GlobalVars.CurStageNum);
        GlobalVars.InvokeStarterStep(StarterStep.StartChallenge);

        // An unranked player (MyRank 0 or below) is placed one past the current user count, so 30
        // users gives 31. A ranked player starts at the user count.
        var curChallengeRank = RankManager.Singleton.MyRank <= 0
            ? RankManager.Singleton.CurrChallengeUserCount + 1
            : RankManager.Singleton.CurrChallengeUserCount;
        
        ChallengeManager.CurrChallengeRank = curChallengeRank;
        ChallengeManager.SavedCurrChallengeRank = curChallengeRank;
        UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().SetRankTxt(curChallengeRank.ToString());
        // The stage is chosen and its data loaded before the loading screen is shown, so the game
        // state finds it ready.
        GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(true);
        GlobalVars.CurStageData = StageData.CreateStageData();
        GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum);

        AudioController.StopMusic(1.0f);
        HudManager.Instance.HideAllItem();
        // The window hides, pets load and the state changes to Game inside the loading callback.
        // The state switch is deferred to the next frame.
        UILoading.ShowLoading(() =>
            {
                HideWindow(true);
                PetManager.Singleton.LoadPetsForGame();
                BaseApplication.BaseSingleton.ChangeStateNextFrame(StateEnum.Game);

                CameraEffectManager.Singleton.EndBlurRapid();
                GlobalVars.EnterGame();
                                                                      
            }, 20);

        GlobalVars.CurAppFlow = TAppFlow.GameMode_Challenge;
        GlobalVars.UsingItem = PurchasedItem.None;
        ChallengeManager.CurrChallengeProgress = 0;
        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;
        MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.Challenge, 1);
    }

    public void InitCloudData()
    {
        // Room id 0 means the user has no room yet. The user auto-joins one, and the ranks are
        // loaded on success; on failure the loading state is marked Failed. With a room, ranks are
        // fetched only when no cached data is available.
        if (CloudLoginManager.Instance.CurrentUser.ChallengeRoomId == 0)
        {
            RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Loading;
            CloudStore.Instance.AutoJoinRoom(() =>
                {
                        RankManager.Singleton.InitChallengeData(OnFinishLoadingRank, false);
                },
                () =>
                {
                    RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Failed;
                });
        }
        else
        {
            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                    RankManager.Singleton.InitChallengeData(OnFinishLoadingRank);
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GameEnviroment.Instance.HoldingBannerInGame)
        {
            mUIObject.transform.LocalPositionY(holdingBannerYMoveOffSet);
        }

        // Entering the screen blurs the game area, sets the app flow, and uses -1 as the challenge
        // progress value while in the lobby.
        CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        MapController.Instance.OpenFog(false, false);
        GlobalVars.CurAppFlow = TAppFlow.ChallengeScreen;
        ChallengeManager.CurrChallengeProgress = -1;
        HudManager.Instance.HideAllItem();
        m_isWaitingForExit = false;

        Timer.AddDelayFunc (0.5f, () => {
            AudioController.PlayMusic("ChallengeUI");
        });


        m_isClick = false;
        int itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
        m_chanceLeft.text = itemCount.ToString();
        m_chanceLeftShadow.text = m_chanceLeft.text;
        
        // The coin notice and the no-flash button sprite appear only when the player has neither
        // an item nor a playable video.
        if (itemCount == 0 && !GlobalVars.Ads.CanPlayVideo(videoId))
        {
            GetChildComponent<Transform>("NeedGold").gameObject.SetActive(true);
            m_challengeBtn.normalSprite = "btn-tw-challenge-noflash";
        }
        else
        {
            GetChildComponent<Transform>("NeedGold").gameObject.SetActive(false);
            m_challengeBtn.normalSprite = "btn-wt-challenge";
        }

        MapController.Instance.HideMapObj();
        var roomId = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        // Room ids above 10000 are displayed with 10000 subtracted, so 10005 shows as 5.
        if (roomId > 10000)
        {
            roomId -= 10000;
        }
        m_sectionLabel.text = string.Format(Localization.Get("ChallengeRoomText"), roomId);
        
        // Cached ranks are drawn at once. Otherwise OnFinishLoadingRank draws them when loading
        // finishes, and ShowWindowRefresh shows the loading indicator meanwhile.
        if(RankManager.Singleton.IsCachedDataAvailable())
        {
	        RefreshList();
            RefreshPetPosition();
        }
        ShowWindowRefresh();   

        // Same daily first-event pattern as the start button, with -1 meaning the screen was never
        // opened. An extra event is logged when that first daily visit finds no chances left.
        if (LocalUser.Current.LastOpenChallengeUIDay != DateTime.Now.DayOfYear)
        {
            if (LocalUser.Current.LastOpenChallengeUIDay == -1)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("ChallengeUI:FirstOpenUI");
                }
            }
            
            LocalUser.Current.LastOpenChallengeUIDay = DateTime.Now.DayOfYear;
            DB.SetInt("LastOpenChallengeUIDay", LocalUser.Current.LastOpenChallengeUIDay);
            
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstOpenUI");

                if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) == 0)
                {
                    GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstOpenUINoChance");
                }
            }
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("ChallengeUI:ShowChallengeUI");
        }
        
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);
        GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeUI);
			Debug.Log("trace--UIChallengeList--OnCreate挑战按钮");
		// The challenge button is shrunk to zero scale and deactivated at the end of every show.
		m_challengeBtn.transform.localScale = Vector3.zero;
		m_challengeBtn.gameObject.SetActive (false);
    }

    public void ShowWindowRefresh()
    {
        GetChildComponent<UILabel>("UserCount").text = RankManager.Singleton.CurrChallengeUserCount.ToString();

        if (RankManager.Singleton.IsLoadingRank())
        {
            WindowHelper.LoadingData(this);
        }
    }
    
    /// <summary>
    /// The notice text depends on rank. Rank 1 uses notice 4 with the user count. Any other
    /// positive rank uses notice 3 with the level, the rank, and the rank minus the reward limit
    /// (rank 12 with limit 10 gives 2). An unranked player gets notice 2. A ChallengeLevel of -1
    /// gets notice 1.
    /// </summary>
    public void OnFinishLoadingRank()
    {
        WindowHelper.LoadingData(this, false);
        if (CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1)
        {
            int flagCount;
            int rewardCount;
            int bigFlagCount;
            int bigRewardCount;
            int rewardLimitRank;
            ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, RankManager.Singleton.MyRank, out flagCount, out rewardCount, out rewardLimitRank, out bigFlagCount, out bigRewardCount);
            if (RankManager.Singleton.MyRank == 1)
            {
                m_notice.text = string.Format(Localization.Get("ChallengeNotice4"), RankManager.Singleton.CurrChallengeUserCount);
            }              
            else if (RankManager.Singleton.MyRank > 0)
            {
                m_notice.text = string.Format(Localization.Get("ChallengeNotice3"), CloudLoginManager.Instance.CurrentUser.ChallengeLevel , RankManager.Singleton.MyRank, RankManager.Singleton.MyRank - rewardLimitRank);
            }                
            else
            {
                m_notice.text = string.Format(Localization.Get("ChallengeNotice2"), RankManager.Singleton.CurrChallengeUserCount);
            }
                         
        }
        else
        {
            m_notice.text = Localization.Get("ChallengeNotice1");
        } 
        
        // The list and slots are redrawn only while the window is shown. A hidden window picks
        // them up again in OnShow from the cache.
        if (uiWindowState == UIWindowStateEnum.Show)
        {
            RefreshList();
            RefreshPetPosition();
        }
    }
    
    public void RefreshList()
    {
        var roomId = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        if (roomId > 10000)
        {
            roomId -= 10000;
        }
        m_sectionLabel.text = string.Format(Localization.Get("ChallengeRoomText"), roomId);
        DisplayList(RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel);
    }


    public override void OnHide()
    {
        base.OnHide();
        MapController.Instance.Show();
        ArchivementManager.Instance.RefreshArchivement();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // The dark overlay follows a popup window or the open pet picker, and is re-evaluated on
        // every frame.
        if ((LoginState.Instance.GetPopUpWindow() != null) || (m_popTrans != null))
        {
            m_darkpanel.gameObject.SetActive(true);
        }
        else
        {
            m_darkpanel.gameObject.SetActive(false);
        }

        // The pinned own-rank row sits at 185 - (rank - 1) * 52, plus the scroll offset, clamped
        // to the range -177 to 192. Rank 3 with no scroll gives 81. Ranks above 20 are treated as
        // 16, because DisplayList puts the player's own rank on row 16 in that case.
        var rank = RankManager.Singleton.MyRank;
        if (RankManager.Singleton.MyRank > 20)
        {
            rank = 16;
        }
        var posY = 185 - ((rank - 1) * (52)) + m_clipPanel.localPosition.y;
        
        var posY_top = posY;
        if (posY > 192)
        {
            posY_top = 192;
        }
        if (posY < -177)
        {
            posY_top = -177;
        }
        m_myRankItem.LocalPositionY(posY_top);

        var countDownSeconds = 0L;
        var isTimeDisplayShort = false;
        var timeText = StringHelper.GetTimeCountDownString(out countDownSeconds, out isTimeDisplayShort);
        // A non-zero countdown is displayed. The timer animation plays in the last minute, and
        // only for the short display form.
        if (countDownSeconds != 0)
        {
            m_CountDown.text = timeText;
            m_CountDownShadow.text = timeText;
            if (countDownSeconds < 5 * 60 && isTimeDisplayShort)
            {
                if (countDownSeconds < 60)
                {
                    m_timeaim.Play();
                }
            }
        }
        else if (!m_isWaitingForExit && !GlobalVars.IsLoading)
        {
            OnBack(() =>
                {
                    if (RankManager.Singleton.MyRank > 0)
                    {
                        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
                    }
                });
            return;
        }
		m_challengeBtn.isEnabled = true;

        // While the start panel is open, the video cooldown is refreshed on every frame.
        if (m_startPanelScale.gameObject.activeSelf)
        {
            RefreshStartPanel();
        }
    }

    /// <summary>
    /// Static, so other windows can fill their own leaderboards with the same layout. The container
    /// must hold children named RankItem1 to RankItem20. Rows past the end of the list are hidden,
    /// and an empty list hides all 20.
    /// </summary>
    public static void DisplayList(List<CloudChallenge> list, Transform myRankItem, Transform listTrans)
    {
        if (RankManager.Singleton.MyRank == 0)
        {
            myRankItem.gameObject.SetActive(false);
        }
        else
        {
            myRankItem.gameObject.SetActive(true);
        }
        for (var i = 0; i < 20; i++)
        {
            var rankItem = listTrans.Find("RankItem" + (i + 1));
            if (i > list.Count - 1)
            {
                rankItem.gameObject.SetActive(false);
            }
            else
            {
                rankItem.gameObject.SetActive(true);
                // Rows are spaced 52 units apart from y 185 down. OnUpdate's pinned-row formula
                // uses the same numbers.
                rankItem.LocalPositionY(185 - (i * 52));
                if (list.Count > i)
                {
                    var tmpindex = i;
                    rankItem.gameObject.AddChildComponentMouseClick(() =>
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId, list[tmpindex].ChallengeName, list[tmpindex].HeadUrl);
                        });
                    int rankIndex;
                    // When the player ranks below 20, rows 11 to 20 show a window around the
                    // player's rank. For MyRank 50, row index 10 shows 45, index 15 shows 50 and
                    // index 19 shows 54. Otherwise the rows show ranks 1 to 20.
                    if (RankManager.Singleton.MyRank > 20 && i > 9)
                    {
                        rankIndex = RankManager.Singleton.MyRank - 15 + i;
                    }
                    else
                    {
                        rankIndex = i + 1;
                    }
						var rankBtn = rankItem.GetComponent<UIButton> ();
                    if(i%2 == 0)
                    {
                        rankBtn.normalSprite = "bg-wt-ranklist_bright";
                    }
                    else
                    {
                        rankBtn.normalSprite = "bg-wt-ranklist_dark";
                    }
                    // The displayed score strips ChallengeLevel × 10000000 from the stored score.
                    // A score of 30000123 at level 3 shows 123.
                    RefreshRankItem(rankItem, rankIndex, list[i].ChallengeName, list[i].ChallengeLevel, list[i].ChallengeScore - list[i].ChallengeLevel * 10000000, list[i].HeadUrl);
                    // The pinned own-rank item is filled only when the player's rank falls on a
                    // drawn row. It uses the local display name and head.
                    if (rankIndex == RankManager.Singleton.MyRank)
                    {
                        RefreshRankItem(myRankItem, rankIndex, LocalUser.Current.GetDisplayName(), list[i].ChallengeLevel, list[i].ChallengeScore - list[i].ChallengeLevel * 10000000, CloudLoginManager.Instance.GetUserHeadStr());
                        myRankItem.gameObject.AddChildComponentMouseClick(() =>
                            {

                                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId, list[tmpindex].ChallengeName, list[tmpindex].HeadUrl);
                            });
                    }
                }
            }
        }
    }

    public static void RefreshRankItem(Transform rankitem, int rank, string name, int flagCount, int score, string headImg)
    {
        var crownObj = UIToolkits.FindComponent<UISprite>(rankitem, "crown");
        if (crownObj != null)
        {
            // Ranks 1 to 3 get a crown sprite numbered by rank and an empty rank label. Rank 0
            // shows a full-width question mark. Ranks above 3 show the number. A negative rank
            // shows neither a crown nor a number.
            if (rank <= 3 && rank > 0)
            {
                crownObj.gameObject.SetActive(true);
                crownObj.spriteName = "no" + rank;
            }
            else
            {
                crownObj.gameObject.SetActive(false);
            }
        }
        if (rank == 0)
        {
            UIToolkits.FindComponent<UILabel>(rankitem, "Rank").text = "？";
        }
        else if (rank > 3)
        {
            UIToolkits.FindComponent<UILabel>(rankitem, "Rank").text = rank.ToString();
        }
        else
        {
            UIToolkits.FindComponent<UILabel>(rankitem, "Rank").text = string.Empty;
        }
        // Names longer than 8 characters are cut. "ABCDEFGHIJ" becomes "ABCDEFGH...".
        UIToolkits.FindComponent<UILabel>(rankitem, "Name").text = (name.Length <= 8) ? name : name.Substring(0, 8) + "...";
        UIToolkits.FindComponent<UILabel>(rankitem, "Score").text = score.ToString();
        // The flag sprite is picked by the count passed in, and DisplayList passes the
        // ChallengeLevel.
        UIToolkits.FindComponent<UISprite>(rankitem, "LevelFlags").spriteName = "pic-wt-flag" + flagCount;
       
        var head = UIToolkits.FindComponent<SocialHeadTexture>(rankitem, "SocialHead");
        head.gameObject.SetActive(true);
        head.TryDisplayHead(headImg);
    }

}
