/*
 * Drives a timed challenge window with three target stages, each tied to a reward box, and up to
 * four reward slots. OnShow hides every box and stage label and checks whether a finished stage
 * has a reward that has not been collected yet. After the show effect, PlayBoxAnim staggers the
 * box reveals, and the first pending box opens into ShowRewardsInfo. ShowRewardsInfo fades in a
 * dark overlay and then flies reward sprites from the box into the slots. In collect mode it
 * raises the collect button, whose handler hands the slots to TimeStageManager. m_collectReward
 * and m_currentIndex are shared by all these steps and are reset in OnHide.
 */
using System;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UITimeStage : UIWindow
{
    private UISprite m_npc;
    private UILabel m_timelbl;
    private UILabel m_howtoplay;
    /// <summary>
    /// Three-entry arrays are indexed 0–2 and match the children "Box1".."Box3" and
    /// "Stage1".."Stage3".
    /// </summary>
    private UISprite[] m_boxClosed = new UISprite[3];
    private UISprite[] m_boxOpened = new UISprite[3];
    private UILabel[] m_stageLbl = new UILabel[3];
    private Transform[] m_stageInfo = new Transform[3];
    private UISprite[] m_stageState = new UISprite[3];
    private Transform m_timeBg;
    /// <summary>
    /// Slots "Reward1".."Reward4". ShowRewardsInfo reveals only as many slots as the stage has
    /// rewards.
    /// </summary>
    private Transform[] m_rewardItems = new Transform[4];
    private Transform m_mask;

    /// <summary>
    /// Set by PlayBoxAnim and cleared by OnHide. Until it is set, OnUpdate leaves the countdown
    /// label alone.
    /// </summary>
    private bool m_openCountDown;
    private UIButton m_changeToRank;
    private UIButton m_btnHowToPlay;
    private UIButton m_btnCollect;
    private UIButton m_btnCloseDark;
    private TweenAlpha m_alpha;
    /// <summary>
    /// True while a box's reward can be collected. It switches ShowRewardsInfo to the pass text and
    /// the collect button, and it hides the overlay's close button.
    /// </summary>
    private bool m_collectReward = false;
    /// <summary>
    /// Zero-based index of the box whose rewards are shown, or -1 when no box is selected.
    /// </summary>
    private int m_currentIndex = -1;

    public override void OnCreate()
    {
        base.OnCreate();

        m_howtoplay = GetChildComponent<UILabel>("HowToPlayTips");
        m_mask = GetChildComponent<Transform>("Mask");
        m_npc = GetChildComponent<UISprite>("Npc");

        // Looks up the controls for each of the three stage and box pairs. The box sprites are
        // found by name directly, while the stage label and state sprite are found under each
        // "StageN" transform.
        for (int i = 0; i < 3; i++)
        {
            var go = GetChildComponent<Transform>("Stage" + (i + 1));

            m_boxClosed[i] = GetChildComponent<UISprite>("Box" + (i + 1));
            m_boxOpened[i] = GetChildComponent<UISprite>("Box" + (i + 1) + "_1");

            m_stageLbl[i] = go.FindChild("StageInfo/StageNum").GetComponent<UILabel>();
            m_stageInfo[i] = go.FindChild("StageInfo");
            m_stageState[i] = go.FindChild("State").GetComponent<UISprite>();

            // All three closed boxes share one handler, which works out the box from the clicked
            // button's name.
            AddChildComponentMouseClick("Box" + (i + 1), onBoxClick);
        }

        m_timeBg = GetChildComponent<Transform>("TimeImg");
        m_timelbl = GetChildComponent<UILabel>("Time");

        m_changeToRank = GetChildComponent<UIButton>("BtnRankBottom");
        m_btnHowToPlay = GetChildComponent<UIButton>("BtnHowToPlay");
        m_btnCollect = GetChildComponent<UIButton>("BtCollect");
        m_alpha = GetChildComponent<TweenAlpha>("Dark");

        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i] = GetChildComponent<Transform>("Reward" + (i + 1));
        }
        //查看排行榜
        AddChildComponentMouseClick("BtnRankBottom", delegate
        {
            var bottomWindow = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            bottomWindow.ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UIRankBottom>());
        });
        //关闭帮助蒙版
        AddChildComponentMouseClick("BtnClose", delegate
        {
            // Clearing onFinished before reversing keeps handlers set for the fade-in from running
            // again when the fade-out ends.
            m_alpha.onFinished.Clear();
            m_alpha.PlayReverse();
            m_mask.gameObject.SetActive(false);
        });
        m_btnCloseDark = GetChildComponent<UIButton>("BtnClose");
        //领取当前的奖励
        AddChildComponentMouseClick("BtCollect", onCollectRewards);
        //How
        AddChildComponentMouseClick("BtnHowToPlay", delegate
        {
            // Swaps the reward panel for the help panel and fades in the overlay. Only when the
            // fade ends do the close button and the NPC tween appear, and after that the help
            // label types its localized text.
            GetChildComponent<Transform>("Main").gameObject.SetActive(false);
            GetChildComponent<Transform>("HowToPlay").gameObject.SetActive(true);
            m_mask.gameObject.SetActive(true);
            m_howtoplay.gameObject.SetActive(false);
            m_alpha.gameObject.SetActive(true);
            // Clear before Set, so only the handler below runs when this fade-in ends.
            m_alpha.onFinished.Clear();
            m_alpha.direction = AnimationOrTween.Direction.Forward;
            m_alpha.ResetToBeginning();
            m_alpha.PlayForward();
            m_npc.gameObject.SetActive(false);
            EventDelegate.Set(m_alpha.onFinished, () =>
            {
                m_btnCloseDark.gameObject.SetActive(true);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeStageNpc", m_npc.transform, () =>
                {
                    m_howtoplay.gameObject.SetActive(true);
                    m_howtoplay.text = Localization.Get("UITimeStageHowToPlay");
                    m_howtoplay.GetComponent<TypewriterEffect>().ResetToBeginning();
                });
            });
        });

        m_btnCollect.transform.Find("Label").GetComponent<UILabel>().text = "收集！";
    }

    private void onCollectRewards()
    {
        // Collection needs the box's stage to be finished and the box to be exactly the next
        // unrewarded one. Example: with RewardIndex 0 and FinishedStageIndex 1, only box 1 passes.
        // Box 2 fails the finished check, and box 0 fails the equality.
        if (TimeStageManager.Instance.FinishedStageIndex >= m_currentIndex)
        {
            if (m_currentIndex == TimeStageManager.Instance.RewardIndex + 1)
            {
                Debug.Log("tester--UITimeStage--onCollectRewards收集通关奖励");
				MyAdvertisementManager.OnShowNativeAds(10);
                // The button stays disabled while collection runs, which blocks repeat presses;
                // ShowRewardsInfo enables it again.
                m_btnCollect.isEnabled = false;
                TimeStageManager.Instance.CollectRewards(m_rewardItems, () =>
                {
                    HudManager.Instance.HideAllExtendBtn();
                    HudManager.Instance.HideAllItem(false);
                    m_alpha.onFinished.Clear();
                    m_alpha.PlayReverse();
                    m_mask.gameObject.SetActive(false);
                    m_collectReward = false;
                    // When the whole challenge is cleared, the challenge closes and the bottom
                    // panel switches to the ranking view, but only after the fade-out ends.
                    if (TimeStageManager.Instance.StageClear)
                    {
                        EventDelegate.Set(m_alpha.onFinished, () =>
                        {
                            TimeStageManager.Instance.CloseTimeStage();
                            var bottomWindow = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
                            bottomWindow.ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UIRankBottom>());
                        });
                    }
                    // Refreshes the map entry for the stage tied to the collected box.
                    MapController.Instance.RefreshStage(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
                });
            }
        }
    }

    private void onBoxClick()
    {
        // Maps the button name to an index. Example: "Box2" becomes "2", then 2, then index 1.
        m_currentIndex = UIButton.current.name.Replace("Box", string.Empty).ToInt() - 1;
        ShowRewardsInfo();
        //GA
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("TimeStage:StageClick");
        }
    }

    public bool ShowingReward { get { return m_collectReward; } } 

    private void ShowRewardsInfo()
    {
        var rewards = GetChildComponent<Transform>("Main");
        rewards.gameObject.SetActive(true);
        // From here, rewards refers to the RewardBoards child of Main.
        rewards = rewards.Find("RewardBoards");
        GetChildComponent<Transform>("HowToPlay").gameObject.SetActive(false);
        m_howtoplay.gameObject.SetActive(false);
        // The collect button starts hidden. Only collect mode brings it back, through the tween at
        // the end of the fade-in handler.
        m_btnCollect.gameObject.SetActive(false);
        m_btnCollect.isEnabled = true;
        m_mask.gameObject.SetActive(true);

        var lblalert = GetChildComponent<UILabel>("lblAlert");
        lblalert.gameObject.SetActive(false);

        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i].gameObject.SetActive(false);
        }

        m_alpha.gameObject.SetActive(true);
        m_alpha.direction = AnimationOrTween.Direction.Forward;
        m_alpha.ResetToBeginning();
        m_alpha.PlayForward();

        // Everything in this handler waits for the overlay fade-in to finish.
        m_alpha.onFinished.Clear();
        EventDelegate.Set(m_alpha.onFinished, () =>
        {
            var currentStage = TimeStageManager.Instance.TargetStages[m_currentIndex];
            // The reward row's x offset depends on the reward count. Four rewards give -125, three
            // give -80, two give -40, and any other count gives 0.
            if (currentStage.Rewards.Items.Count == 4)
            {
                rewards.LocalPositionX(-125);
            }
            else if (currentStage.Rewards.Items.Count == 3)
            {
                rewards.LocalPositionX(-80);
            }
            else if (currentStage.Rewards.Items.Count == 2)
            {
                rewards.LocalPositionX(-40);
            }
            else
            {
                rewards.LocalPositionX(0);
            }
            if (!m_collectReward)
            {
                lblalert.text = string.Format(Localization.Get("UITimeStageNoPass"), currentStage.Stage);
            }
            else
            {
                lblalert.text = string.Format(Localization.Get("UITimeStagePass"), currentStage.Stage);
            }
            var txtEffect = lblalert.GetComponent<TypewriterEffect>();
            // Every flight starts at the closed box's screen position and ends at its own slot.
            var startPos = UIToolkits.GetUIObjectScreenPos(m_boxClosed[m_currentIndex].transform, CurCamera);
            float rt = 0;
            for (int i = 0; i < 4; i++)
            {
                // index copies i so that each landing callback shows its own slot rather than the
                // loop's final value.
                var index = i;
                if (i < currentStage.Rewards.Items.Count)
                {
                    UIMission.RefreshReward(m_rewardItems[i], currentStage.Rewards.Items[i]);
                    //飞星星效果
                    var endPos = UIToolkits.GetUIObjectScreenPos(m_rewardItems[i], CurCamera);
                    
                    // The sprite name depends on the reward type. Gold uses "BoxGold" and pet
                    // points use "BoxPetPoint". Items use their ItemId name, and the infinite
                    // heart also adds its TimeLimit, as in ItemId_TimeLimit. Any other type leaves
                    // the name empty.
                    var spriteName = string.Empty;
                    if (currentStage.Rewards.Items[i].Type == GameRewardType.Gold)
                    {
                        spriteName = "BoxGold";
                    }
                    else if (currentStage.Rewards.Items[i].Type == GameRewardType.Item)
                    {
                        if (currentStage.Rewards.Items[i].ItemId != PurchasedItem.Item_InfiniteHeart)
                        {
                            spriteName = currentStage.Rewards.Items[i].ItemId.ToString();
                        }
                        else
                        {
                            spriteName = currentStage.Rewards.Items[i].ItemId + "_" + currentStage.Rewards.Items[i].TimeLimit;
                        }
                    }
                    else if (currentStage.Rewards.Items[i].Type == GameRewardType.PetPoint)
                    {
                        spriteName = "BoxPetPoint";
                    }
                    string key = "TimeStageBoxRewardShow" + m_currentIndex;
                    // rt holds the value returned by the last flight added and later becomes the
                    // delay for the collect button tween. The first landing reveals the alert
                    // label and restarts its typing, and each landing reveals its own slot.
                    rt = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI,
                        spriteName,
                        key,
                        startPos,
                        endPos,
                        0,
                        0,
                        () =>
                        {
                            m_rewardItems[index].gameObject.SetActive(true);
                            if (!lblalert.gameObject.activeSelf)
                            {
                                lblalert.gameObject.SetActive(true);
                                txtEffect.ResetToBeginning();
                            }
                        });
                }
            }
                // In collect mode the close button is hidden, so the panel is left through
                // collecting.
                m_btnCloseDark.gameObject.SetActive(!m_collectReward);
            if (m_collectReward)
            {
                HudManager.Instance.SetShowItem(true, false, false, true, false, false, false);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxShowCollectBtn", m_btnCollect.transform, rt);
            }
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        Debug.Log("tester--UITimeStage--OnShow");
        m_alpha.gameObject.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            // Enters collect mode for the box right after the last rewarded one, provided its
            // stage is finished. Example: RewardIndex -1 with FinishedStageIndex 0 makes box 0
            // current. Once the flag is set, later iterations skip this check.
            if (!m_collectReward)
            {
                if (TimeStageManager.Instance.FinishedStageIndex >= i)
                {
                    if (i == TimeStageManager.Instance.RewardIndex + 1)
                    {
                        m_currentIndex = i;
                        m_collectReward = true;
                        //mask 打开与否由展示奖励界面接管
                        m_mask.gameObject.SetActive(true);
                    }
                }
            }
            // Every box and stage label starts hidden and at normal scale; PlayBoxAnim reveals
            // them.
            m_boxClosed[i].gameObject.SetActive(false);
            m_boxOpened[i].gameObject.SetActive(false);
            m_boxClosed[i].transform.localScale = Vector3.one;

            m_stageLbl[i].text = TimeStageManager.Instance.TargetStages[i].Stage.ToString();
            m_stageInfo[i].gameObject.SetActive(false);
            m_stageState[i].gameObject.SetActive(false);
        }

        //是否刚刚第一次开启系统
        if (TimeStageManager.Instance.FirstActivite)
        {
            //进行飞行特效
            m_timeBg.gameObject.SetActive(false);
        }
        else
        {
            m_timeBg.gameObject.SetActive(true);
        }

        // Both buttons stay disabled until PlayBoxAnim finishes its reveal.
        m_btnHowToPlay.isEnabled = false;
        m_changeToRank.isEnabled = false;
    }

    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);

        //是否刚刚第一次开启系统
        if (TimeStageManager.Instance.FirstActivite)
        {
            //进行飞行特效
            TimeStageManager.Instance.FirstActivite = false;

            // The steps are chained: the time background flies in, then it scales, and only then
            // do the boxes animate.
            FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBoxTime", m_timeBg,
                () =>
                {
                    m_timeBg.gameObject.SetActive(true);
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowBoxTimeScale", m_timeBg, () =>
                    {
                        PlayBoxAnim();
                    });
                });
        }
        else
        {
            PlayBoxAnim();
        }
    }

    private void PlayBoxAnim()
    {
        // Starts the countdown shown by OnUpdate.
        m_openCountDown = true;
        var isPlayedReward = false;

        for (int i = 0; i < 3; i++)
        {
            int index = i;
            // A box whose index is above RewardIndex is still unrewarded. Each box's tween is
            // delayed by i × 0.2 seconds, so the boxes play at 0, 0.2 and 0.4 s.
            if (TimeStageManager.Instance.RewardIndex < i)
            {
                // In collect mode, the first unrewarded box is the one OnShow picked. It plays the
                // opening animation and then shows its rewards, and isPlayedReward keeps this to
                // one box.
                if (m_collectReward && !isPlayedReward)
                {
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_boxOpened[i].transform,
                        i * 0.2f,
                        () =>
                        {
                            m_boxOpened[index].transform.gameObject.SetActive(true);
                            m_boxOpened[index].transform.localScale = Vector3.one;
                            ShowRewardsInfo();
                        });
                    m_stageState[i].gameObject.SetActive(false);
                    m_stageInfo[i].gameObject.SetActive(false);
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_stageState[i].transform,
                        i * 0.2f);
                    isPlayedReward = true;
                }
                else
                {
                    // The remaining unrewarded boxes appear closed, and their scale tween is
                    // restarted forward.
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBox",
                        m_boxClosed[i].transform, i * 0.2f, () =>
                        {
                            m_boxClosed[index].transform.gameObject.SetActive(true);
                            m_boxClosed[index].transform.localScale = Vector3.one;
                            var tween = m_boxClosed[index].transform.gameObject.GetComponent<TweenScale>();
                            tween.direction = AnimationOrTween.Direction.Forward;
                            tween.ResetToBeginning();
                        });
                }
            }
            else
            {
                // Boxes that were already rewarded appear opened, and their stage state tween
                // plays.
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_boxOpened[i].transform,
                    i * 0.2f,
                    () =>
                    {
                        m_boxOpened[index].transform.gameObject.SetActive(true);
                        m_boxOpened[index].transform.localScale = Vector3.one;
                    });
                m_stageState[i].gameObject.SetActive(false);
                m_stageInfo[i].gameObject.SetActive(false);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_stageState[i].transform,
                    i * 0.2f);
            }
        }
        if (!TimeStageManager.Instance.StageClear)
        {
            // While the challenge is not cleared, the stage labels for the current stage and later
            // ones fade in after one second. The buttons are enabled after that.
            Timer.AddDelayFunc(1.0f, () =>
            {
                for (int i = 0; i < 3; i++)
                {
                    if (TimeStageManager.Instance.CurrentIndex <= i)
                    {
                        m_stageState[i].gameObject.SetActive(false);
                        m_stageInfo[i].gameObject.SetActive(true);
                        FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBoxStageAlpha",
                            m_stageInfo[i].transform, null);
                    }
                }
                m_btnHowToPlay.isEnabled = true;
                m_changeToRank.isEnabled = true;
            });
        }
        else
        {
            m_btnHowToPlay.isEnabled = true;
            m_changeToRank.isEnabled = true;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_openCountDown)
        {
            long remainingSeconds = 0;
            bool needUpdateString = false;
            var timeNow = GlobalVars.TimeNow;
            // The label is rewritten only on frames when the helper reports that the countdown
            // text changed.
            string countString = StringHelper.GetTimeCountDownString(timeNow, TimeStageManager.Instance.EndTime, out remainingSeconds, out needUpdateString);
            if (needUpdateString)
                m_timelbl.text = countString;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // These resets make the next OnShow decide collect mode and the current box again from the
        // start.
        m_openCountDown = false;
        m_collectReward = false;
        m_currentIndex = -1;
        // The HUD hidden while rewards were shown or collected comes back on the map.
        if (GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            HudManager.Instance.ShowMapItems();
        }
    }

    private void OnShowChild(Transform parent)
    {
        // Walks the subtree depth first, logging each child's name. Each child is activated after
        // its own descendants.
        for (int i = 0; i < parent.childCount; i++)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
            OnShowChild(parent.GetChild(i));
            parent.GetChild(i).gameObject.SetActive(true);
        }
    }

    private void OnShowText(Transform parent)
    {
        // Logs every label in the subtree, including the parent's own, together with its parent
        // name and text.
        var labels = parent.transform.GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            Debug.Log("字体父对象的名字是：" + labels[i].transform.parent.name + "字体的名字是：" + labels[i].transform.name + "字体是" + labels[i].text);
        }
    }
}
