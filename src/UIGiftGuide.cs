/*
 * Shows a stage-progress panel of four egg slots leading to a gift box, and grants the configured
 * reward group for a group of four finished stages. OnShow reads the saved "GuideRewardLevel",
 * decides whether the gift can be claimed, lays out the slots and picks animNum.
 * OnShowEffectPlayOver then plays that slot's animation, and slot 4 leads to a box that opens when
 * tapped. The OK or double button then hands off to GetReward, which grants each item, advances
 * the saved level by 4 and hides the window after a delay. m_rewards holds the group loaded by
 * RefreshGift and is cleared on claim, so a second claim does nothing.
 */
using SolroRix;
using UnityEngine;

public class UIGiftGuide : UIWindow
{
    /// <summary>
    /// Slot whose clear animation plays after the show effect: 1 to 4, where 4 also starts the gift
    /// box sequence; -1 or any value of 0 or less plays nothing.
    /// </summary>
    private int animNum = -1;
    private Transform m_itemBoard;
    private GameRewards m_rewards;
    private Animation m_centerAnim;
    private Animation m_bottomAnim;
    private Animation m_topAnim;
    private ShowSimpleUIEffect m_bottomEffect;
    private TweenScale m_scale;
    private UIButton m_btOK;
    private UIButton m_doubleBtn;
    private TweenAlpha m_darkAlpha;
    private TweenAlpha m_fingerAlpha;
    private UISprite m_finger;
    private UIButton m_boxBtn;

    /// <summary>
    /// Ad placement passed to the gift ad calls; set only for the JellyJam skin and otherwise left
    /// null.
    /// </summary>
    private string videoId;
    /// <summary>
    /// Decided in OnShow; it enables the OK and double buttons and loads the rewards, and on the
    /// map without it no slot animates.
    /// </summary>
    private bool canGetGift;
    /// <summary>
    /// Set once the big box has slid in; until then OnBack does not close the popup.
    /// </summary>
    private bool m_hasPlayEnd;
    private int m_CallCount;

    public override void OnCreate()
    {
        base.OnCreate();

        m_itemBoard = GetChildComponent<Transform>("ItemPosBoard");
        m_centerAnim = GetChildComponent<Animation>("Center");
        m_bottomAnim = GetChildComponent<Animation>("LevelAni");
        m_topAnim = GetChildComponent<Animation>("TopAni");
        m_bottomEffect = GetChildComponent<ShowSimpleUIEffect>("GiftBoard");

        m_btOK = GetChildComponent<UIButton>("BtOK");
        m_darkAlpha = GetChildComponent<TweenAlpha>("Dark");
        m_finger = GetChildComponent<UISprite>("Finger");
        m_fingerAlpha = m_finger.GetComponent<TweenAlpha>();
        m_boxBtn = GetChildComponent<UIButton>("BackroundBox");

        m_doubleBtn = GetChildComponent<UIButton>("BtnDouble");

        // Both claim buttons are disabled first so one tap cannot start a second claim; the reward
        // is granted only after the bottom effect has hidden.
        AddChildComponentMouseClick("BtOK", () =>
        {
            m_btOK.isEnabled = false;
            if (m_doubleBtn != null)
            {
                m_doubleBtn.isEnabled = false;
            }
            m_bottomEffect.HideEffect(() => GetReward(false));
        });

        AddChildComponentMouseClick("BtnDouble", () => 
        {
            m_btOK.isEnabled = false;
            if (m_doubleBtn != null)
            {
                m_doubleBtn.isEnabled = false;
            }
            // For the doubled claim the ad must finish first; its callback runs the same
            // hide-then-grant path with a multiplier of 2.
            GlobalVars.Ads.ShowGiftAd(() => m_bottomEffect.HideEffect(() => GetReward(true)), videoId);
        });

        // Tapping the box opens it: the button is disabled so the open animation runs once, and
        // for JellyJam the double button appears after the animation only when a gift ad is
        // available.
        AddChildComponentMouseClick("BackroundBox", () =>
        {
            m_boxBtn.isEnabled = false;
            EffectAnimationManager.Singleton.PlayAnim(m_centerAnim, "GiftGuidGetItem", () =>
            {
                if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam && m_doubleBtn != null)
                {
                    m_doubleBtn.gameObject.SetActive(GlobalVars.Ads.IsGiftAdAvailable(videoId));
                }
            });
            m_topAnim.Play("GiftGuidTopIn");
            GetChildComponent<UISprite>("BackroundBoxBlur").gameObject.SetActive(true);
        });

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam) 
        {
            videoId = "giftBox";
        }
    }

    public override void OnHide()
    {
        base.OnHide();

        // Returning both animations to idle and hiding the finger lets the next OnShow start from
        // the closed-box state; the mask shown by PlayEggAnim for the box sequence is hidden and
        // the retry buttons reactivated.
        m_centerAnim.Play("GiftGuidBoxIdle");
        m_topAnim.Play("GiftGuidTopIdle"); 
        m_finger.gameObject.SetActive(false);
        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
        UIWindowManager.Singleton.GetUIWindow<UIRetry>().ActivieButtons();
        m_CallCount = 0;
    }

    /// <summary>
    /// Does nothing when m_rewards is null, which is the case after a claim or when RefreshGift
    /// loaded no group.
    /// </summary>
    private void GetReward(bool isDouble = false)
    {
        if (m_rewards != null)
        {
            int itemNum = 1;
            // Every amount below is multiplied; e.g. a Gold entry of 100 grants, logs and flies
            // 200 coins when doubled.
            int doubleValue = isDouble ? 2 : 1;
            foreach (var item in m_rewards.Items)
            {
                // The nth reward flies from the nth board slot, matching the layout made by
                // RefreshGift.
                Transform posTrans = FindComponent<Transform>(m_itemBoard, "Item" + itemNum);

                if (item.Type == GameRewardType.Gold)
                {
                    PaymentManager.CoinsEvent = "GiftGuide";
                    PaymentManager.GetInstance().AddCoins(item.Value * doubleValue, true);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,
                                                                                        "Coins",
                                                                                        item.Value * doubleValue,
                                                                                        "StartGuide",
                                                                                        "Stage" + GlobalVars.CurStageNum);
                    }
                    TDGAVirtualCurrency.OnReward(item.Value * doubleValue, "Guide");
                    HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, posTrans, item.Value * doubleValue);
                }
                else if (item.Type == GameRewardType.Item)
                {
                    GameUserItemManager.ItemEvent = "GiftGuide";
                    GameUserItemManager.Instance.AddItem(item.ItemId, item.Value * doubleValue, item.TimeLimit);

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,
                                                                                        item.ItemId.ToString().Replace("_", string.Empty),
                                                                                        item.Value * doubleValue,
                                                                                        "StartGuide",
                                                                                        "Stage" + GlobalVars.CurStageNum);
                    }
                    HudManager.Instance.PlayFlyItem(item.ItemId, posTrans, item.Value * doubleValue, null);
                }
                else if (item.Type == GameRewardType.PetPoint)
                {
                    PetManager.Singleton.AddPetPoint(item.Value * doubleValue);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,
                                                                                        "PetPoint",
                                                                                        item.Value * doubleValue,
                                                                                        "StartGuide",
                                                                                        "Stage" + GlobalVars.CurStageNum);
                    }
                    HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, posTrans, item.Value * doubleValue);
                }
                itemNum++;
            }


            // The 1.5 second delay lets the fly effects play before the stage-info or retry effect
            // hidden in PlayEggAnim is shown again and the window closes.
            Timer.AddDelayFunc(1.5f, () =>
            {
                if (GlobalVars.CurAppFlow == TAppFlow.Map)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ShowEffect();
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIRetry>().ShowEffect();
                }
                if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam && m_doubleBtn != null)
                {
                    m_doubleBtn.gameObject.SetActive(false);
                }
                HideWindow(false);
            });

            // Advancing by 4 moves the next showing to the following group of four stages and the
            // next reward index; e.g. 8 becomes 12, so OnShow labels slots 13 to 16 and uses
            // reward index 3.
            DB.SetInt("GuideRewardLevel", DB.GetInt("GuideRewardLevel") + 4);
            // Clearing the rewards turns any later call into a no-op, so one showing grants its
            // rewards once.
            m_rewards = null;
        }
    }

    /// <summary>
    /// Shows the stage-info or retry effect again for the current flow and hides the window, the
    /// same steps the delayed call in GetReward takes.
    /// </summary>
    private void FlyEndCallback()
    {
        if (GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ShowEffect();
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            UIWindowManager.Singleton.GetUIWindow<UIRetry>().ShowEffect();
        }
        HideWindow(false);
    }

    public override void OnShow()
    {
        base.OnShow();
        Debug.Log("show time:" + Timer.GetSysTimeSinceStartUp());
        m_hasPlayEnd = false;
        // The idle clips end by deactivating the Center and Top nodes; PlayEggAnim reactivates
        // them only for the gift box sequence.
        EffectAnimationManager.Singleton.PlayAnim(m_centerAnim, "GiftGuidBoxIdle", () => GetChildComponent<Transform>("Center").gameObject.SetActive(false));
        EffectAnimationManager.Singleton.PlayAnim(m_topAnim, "GiftGuidTopIdle", () => GetChildComponent<Transform>("Top").gameObject.SetActive(false));
        animNum = -1;

        int compeletLevel = DB.GetInt("GuideRewardLevel");
        // Claimable when four or more stages are finished past the saved level, or otherwise when
        // the finished count is a positive multiple of 4 that differs from it. E.g. saved 4 and
        // finished 8 is true; saved 8 and finished 8 is false; saved 8 and finished 10 is false
        // because 10 is not a multiple of 4.
        if (LocalUser.Current.FinishedStageCount - compeletLevel < 4)
        {
            canGetGift = LocalUser.Current.FinishedStageCount != compeletLevel &&
                            LocalUser.Current.FinishedStageCount % 4 == 0 &&
                            LocalUser.Current.FinishedStageCount > 0;
        }
        else
        {
            canGetGift = true;
        }
        // Each claim adds 4 to the saved level, so dividing by 4 counts the claims made; e.g. 8
        // gives reward group 2.
        int rewardIndex = compeletLevel / 4;
        // Position of the available stage inside its group, kept in 1 to 4 by mapping 0 to 4; e.g.
        // 7 gives 3 and 8 gives 4. The box below grows with it from 0.86 to 1.36.
        int localStage = LocalUser.Current.StageAvailableCount % 4;
        if (localStage == 0)
        {
            localStage = 4;
        }

        // On the map the available stage counts as the one reached; in other flows the finished
        // count is used.
        int curFinishStage = 0;
        if (GlobalVars.CurAppFlow != TAppFlow.Map)
        {
            curFinishStage = LocalUser.Current.FinishedStageCount;
        }
        else
        {
            curFinishStage = LocalUser.Current.StageAvailableCount;
        }

        Transform box = GetChildComponent<Transform>("Level4").Find("GiftBoxGroup/GiftBox");
        if (localStage == 1)
        {
            box.localScale = new Vector3(0.86f, 0.86f, 1f);
        }
        if (localStage == 2)
        {
            box.localScale = new Vector3(1f, 1f, 1f);
        }
        if (localStage == 3)
        {
            box.localScale = new Vector3(1.18f, 1.18f, 1f);
        }
        if (localStage == 4)
        {
            box.localScale = new Vector3(1.36f, 1.36f, 1f);
        }

        // Slot i shows stage i plus the saved level. Stages below curFinishStage show their star,
        // the stage equal to it sets animNum, and later stages show the gray egg. E.g. saved 4 and
        // curFinishStage 7: slots for 5 and 6 show stars, stage 7 sets animNum to 3, stage 8
        // waits.
        for (int i = 1; i <= 4; i++)
        {
            Transform levelNode = GetChildComponent<Transform>("Level" + i);

            int mapLevel = i + compeletLevel;
            FindComponent<UILabel>(levelNode, "Num").text = mapLevel.ToString();

            UISprite egg_star = FindComponent<UISprite>(levelNode, "Egg_Star1");
            UISprite eggGray = FindComponent<UISprite>(levelNode, "EggGray");
            UISprite eggColor = FindComponent<UISprite>(levelNode, "EggColor");
            UISprite bg = FindComponent<UISprite>(levelNode, "Bg");
            UISprite bg1 = FindComponent<UISprite>(levelNode, "Bg1");
            if(bg1 != null)
            {
                bg1.gameObject.SetActive(false);
            }
            if (curFinishStage > mapLevel)
            {
                if (eggGray != null)
                {
                    eggGray.gameObject.SetActive(false);
                }
                if (eggColor != null)
                {
                    eggColor.gameObject.SetActive(false);
                }
                egg_star.gameObject.SetActive(true);
                if(bg != null)
                {
                    bg.gameObject.SetActive(false);
                }
                if (bg1 != null)
                {
                    bg1.gameObject.SetActive(true);
                }
                // Being more than four stages past the saved level means the whole group is done,
                // so the box sequence is chosen.
                if (curFinishStage - compeletLevel > 4)
                {
                    animNum = 4;
                }
            }
            else
            {
                egg_star.gameObject.SetActive(false);
                if (curFinishStage == mapLevel)
                {
                    animNum = i;
                    if (eggColor != null)
                    {
                        // On the map the reached stage shows the colored egg; in other flows it
                        // still shows gray until its animation plays.
                        if (GlobalVars.CurAppFlow == TAppFlow.Map)
                        {
                            eggColor.gameObject.SetActive(true);
                            if (eggGray != null)
                            {
                                eggGray.gameObject.SetActive(false);
                            }
                            if (bg != null)
                            {
                                bg.gameObject.SetActive(false);
                            }
                            if (bg1 != null)
                            {
                                bg1.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            eggColor.gameObject.SetActive(false);
                            if (eggGray != null)
                            {
                                eggGray.gameObject.SetActive(true);
                            }
                            if (bg != null)
                            {
                                bg.gameObject.SetActive(true);
                            }
                        }
                    }
                }
                else
                {
                    if (bg != null)
                    {
                        bg.gameObject.SetActive(true);
                    }
                    if (eggColor != null)
                    {
                        eggColor.gameObject.SetActive(false);
                    }

                    if (eggGray != null)
                    {
                        eggGray.gameObject.SetActive(true);
                    }
                    // The first pending slot also shows the colored egg.
                    if (i == 1)
                    {
                        eggColor.gameObject.SetActive(true);
                    }
                }
            }
            if (i == 4)
            {
                // The box group hides once slot 4 shows its star, and is set fully opaque whenever
                // it is shown.
                Transform boxGroupNode = FindComponent<Transform>(levelNode, "GiftBoxGroup");
                boxGroupNode.gameObject.SetActive(!egg_star.gameObject.activeSelf);
                if (boxGroupNode.gameObject.activeSelf)
                {
                    FindComponent<UISprite>(boxGroupNode, "GiftBox").alpha = 1f;
                }
                // On the map without a claimable gift, no animation plays at all.
                if (!canGetGift && GlobalVars.CurAppFlow == TAppFlow.Map)
                {
                    animNum = -1;
                }
            }

            // StageStars is zero-based while stage numbers start at 1; a stage past the last has
            // no stars.
            if (mapLevel <= LocalUser.Current.StageStars.Length)
            {
                egg_star.spriteName = "MapPointStar" + LocalUser.Current.StageStars[mapLevel - 1];
            }
        }

        // Rewards load only when claimable, so otherwise m_rewards stays as it was and a claim
        // after a previous one finds it null.
        if (canGetGift)
        {
            RefreshGift(rewardIndex);
        }
        // OK and the double button stay disabled unless this showing can grant the gift.
        m_btOK.isEnabled = canGetGift;
        if (m_doubleBtn != null)
        {
            m_doubleBtn.isEnabled = canGetGift;
        }
    }

    /// <summary>
    /// Closes the popup from the back action only after the box sequence has finished.
    /// </summary>
    public void OnBack()
    {
        if (m_hasPlayEnd)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }

    /// <summary>
    /// Plays the clear animation for slot anim. Slot 4 first darkens the screen, shows the mask,
    /// hides the stage-info or retry effect and reactivates Center and Top; when its clip ends the
    /// big box slides in, then the box becomes tappable with a fading finger hint. Other slots
    /// release the mask and retry buttons when their clip ends.
    /// </summary>
    private void PlayEggAnim(int anim)
    {
        if (anim <= 0)
        {
            return;
        }

        if (anim == 4)
        {
            // The box stays untappable until the big-box clip has finished.
            m_boxBtn.isEnabled = false;

            m_darkAlpha.ResetToBeginning();
            m_darkAlpha.direction = AnimationOrTween.Direction.Forward;
            m_darkAlpha.PlayForward();
            UIWindowManager.Singleton.GetUIWindow<UIMask>().ShowMask(16);

            if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().HideEffect();
            }
            else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                UIWindowManager.Singleton.GetUIWindow<UIRetry>().HideEffect();
            }

            GetChildComponent<Transform>("Center").gameObject.SetActive(true);
            GetChildComponent<Transform>("Top").gameObject.SetActive(true);
        }
        // The clip name is built from the slot; e.g. slot 3 plays "GiftGuidStageClear_P3".
        EffectAnimationManager.Singleton.PlayAnim(m_bottomAnim, "GiftGuidStageClear_P" + anim, () =>
        {
            
            if (anim == 4)
            {
                EffectAnimationManager.Singleton.PlayAnim(m_centerAnim, "GiftGuidBigBoxIn", ()=> 
                                                                                        { 
                                                                                            m_boxBtn.isEnabled = true;
                                                                                            m_finger.gameObject.SetActive(true);
                                                                                            m_fingerAlpha.ResetToBeginning();
                                                                                            m_fingerAlpha.PlayForward();

                                                                                            m_hasPlayEnd = true;
                                                                                        });
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
                UIWindowManager.Singleton.GetUIWindow<UIRetry>().ActivieButtons();
            }
        });
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        Debug.Log("show end time:" + Timer.GetSysTimeSinceStartUp());

        // Runs after the window's show effect so the slot animation is visible; animNum was set in
        // OnShow.
        PlayEggAnim(animNum);
        if (canGetGift)
        {
            // The HUD item bar is switched on only when a gift is claimable.
            HudManager.Instance.SetShowItem(true, true, false, false, false, false, false);
        }
    }

    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);
        Debug.Log(effectName);
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
    }

    /// <summary>
    /// Loads the reward group for rewardIndex and lays out up to four board slots for it.
    /// </summary>
    private void RefreshGift(int rewardIndex)
    {
        // With an empty reward list, m_rewards keeps its previous value, which is null after a
        // claim. Groups past the last reward get the last reward.
        if (CustomConfig.GuideRewards.Count == 0) return;
        Debug.Log("GuideRewards lenth = " + CustomConfig.GuideRewards.Count);
        m_rewards = CustomConfig.GuideRewards[Mathf.Min(rewardIndex, CustomConfig.GuideRewards.Count - 1)];

        // All four slots are hidden first so unused ones from an earlier group do not stay
        // visible.
        for (int i = 0; i < 4; i++)
        {
            FindComponent<Transform>(m_itemBoard, "Item" + (i + 1)).gameObject.SetActive(false);
            FindComponent<Transform>(m_itemBoard, "Num" + (i + 1)).gameObject.SetActive(false);
        }
        // Shifts the board left by item count to keep the shown slots centered: 4 items at -190, 3
        // at -125, 2 at -65, 1 at 0; any other count keeps the last position.
        if (m_rewards.Items.Count == 4)
        {
            m_itemBoard.LocalPositionX(-190);
        }
        else if (m_rewards.Items.Count == 3)
        {
            m_itemBoard.LocalPositionX(-125);
        }
        else if (m_rewards.Items.Count == 2)
        {
            m_itemBoard.LocalPositionX(-65);
        }
        else if (m_rewards.Items.Count == 1)
        {
            m_itemBoard.LocalPositionX(0);
        }
        for (int i = 0; i < m_rewards.Items.Count; i++)
        {
            GameRewards.RewardValue value = m_rewards.Items[i];
            UISprite item = FindComponent<UISprite>(m_itemBoard, "Item" + (i + 1));
            item.gameObject.SetActive(true);

            UILabel label = FindComponent<UILabel>(m_itemBoard, "Num" + (i + 1));
            label.gameObject.SetActive(true);
            if (value.Type == GameRewardType.Gold)
            {
                item.spriteName = "BoxGold";
            }
            else if (value.Type == GameRewardType.PetPoint)
            {
                item.spriteName = "BoxPetPoint";
            }
            else if (value.Type == GameRewardType.Item)
            {
                // Item rewards use the item id's text as the sprite name.
                item.spriteName = value.ItemId.ToString();
            }
            // The label shows the base amount; doubling applies only when the reward is granted.
            label.text = value.Value.ToString();
        }
    }
}
