/*
 * Runs the popup shown before a stage or riddle starts. It shows the level title, earned stars,
 * collect targets and three pre-game item slots, and offers a rewarded video that grants one free
 * item. OnCreate binds the child widgets once. OnShow loads the stage data, refreshes every panel
 * and picks an optional bottom window through SetUpBottomUI. Item choices and the free item live
 * in GlobalVars.StartStageItem and GlobalVars.FreeStartStageItem, where the game reads them later.
 * The m_hasClickPlay flag is set on the first Play tap and blocks further item, close and play
 * input until OnShow clears it again.
 */
using UnityEngine;
using System.Linq;

public class UIStageInfo : UIWindow
{
    UIButton m_playBtn;
    UILabel[] m_itemNumLabels = new UILabel[3];
    UISprite[] m_horns = new UISprite[3];
    UIButton[] m_itemButtons = new UIButton[3];
    /// <summary>
    /// Slot order is fixed in OnShow: plus-step, add-eat-color, add-bomb. Each index matches
    /// m_itemButtons, m_itemNumLabels, m_itemState and GlobalVars.StartStageItem.
    /// </summary>
    PurchasedItem[] m_items = new PurchasedItem[3];
    UISprite[] m_itemState = new UISprite[3];
    UIWindow m_popBottom;
    UIButton m_adBtn;
    Transform m_giftTips;
    UILabel m_giftCountDown;
    UISprite m_titleImg;
    Transform m_riddleUI;
    Transform[] m_collectTarget = new Transform[4];
    /// <summary>
    /// Placement id passed to both CanPlayVideo and ShowVideo. OnCreate sets it only for the
    /// JellyJam skin.
    /// </summary>
    string videoId = string.Empty;
    float m_lastWatchAdTime = 0;
    /// <summary>
    /// Cooldown in seconds between gift videos, chosen from the pay level in RefreshGiftAD.
    /// </summary>
    int m_adInterval;
    Transform m_targetBoard;
    /// <summary>
    /// Number of nonzero collect targets in the current stage, set in OnShow and used to fly in
    /// that many icons after the board effect.
    /// </summary>
    int m_collectcount = 0;
    int m_starCount = 0;
    ShowSimpleUIEffect m_stageInfoEffect;
    Transform m_starFlashTrans;
    /// <summary>
    /// Set on the first Play tap and cleared in OnShow. While it is true, the close, item and play
    /// handlers return at once.
    /// </summary>
    bool m_hasClickPlay = false;

    public override void OnCreate()
    {
        base.OnCreate();
        m_playBtn = GetChildComponent<UIButton>("PlayBtn");
        m_starFlashTrans = GetChildComponent<Transform>("StarFlash");
        m_targetBoard = GetChildComponent<Transform>("TargetBoard");


        m_stageInfoEffect = GetChildComponent<ShowSimpleUIEffect>("StageBoard");
        m_titleImg = GetChildComponent<UISprite>("WindowTitle");
        m_giftTips = GetChildComponent<Transform>("GiftTips");
        m_giftCountDown = GetChildComponent<UILabel>("GiftCountDown");

        // Children follow a 1-based naming scheme, so slot 0 binds "Item1Cost", "Item1Btn",
        // "State1" and "Horn1". All three buttons share OnUseItem, which tells them apart through
        // UIButton.current.
        for (int i = 0; i < 3; i++)
        {
            m_itemNumLabels[i] = GetChildComponent<UILabel>("Item" + (i+1).ToString() + "Cost");
            m_itemButtons[i] = GetChildComponent<UIButton>("Item" + (i+1).ToString() + "Btn");
            m_itemState[i] = GetChildComponent<UISprite>("State" + (i+1).ToString());
            this.AddChildComponentMouseClick("Item" + (i+1).ToString() + "Btn", OnUseItem);
            m_horns[i] = GetChildComponent<UISprite>("Horn" + (i + 1));
        }

        // Targets start hidden. OnShow picks which ones hold icons, and OnShowEffectPlayOver makes
        // them visible.
        for (int i = 0; i < 4; i++)
        {
            m_collectTarget[i] = GetChildComponent<Transform>("TargetItem" + (i+1));
            m_collectTarget[i].gameObject.SetActive(false);
        }

        this.AddChildComponentMouseClick("CloseBtn", ()=> {
            // Closing during the Play transition is ignored, so the popup cannot be dismissed
            // after the stage has started loading.
            if (m_hasClickPlay)
                return;
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            // Any paid item picks are dropped on close, so they do not carry into the next stage
            // opened from the map.
            for (int i = 0; i < 3; i++)
            {
                GlobalVars.StartStageItem[i] = PurchasedItem.None;
            }
        });

        this.AddChildComponentMouseClick("PlayBtn", OnPlayClicked);
        this.m_adBtn = this.GetChildComponent<UIButton>("AdBtn");
        this.AddChildComponentMouseClick("AdBtn", AdBtnClicked);

        // These bottom windows are created up front so that SetUpBottomUI can fetch them later
        // with GetUIWindow.
        UIWindowManager.Singleton.CreateWindow<UIRankBottom>();
        UIWindowManager.Singleton.CreateWindow<UIGiftGuide>();

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            videoId = "freeItem";
        }

        Debug.Log("lumo--UIStageInfo--Create");
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_giftCountDown.gameObject.activeSelf)
        {
            // DateTime ticks are 100 ns, so dividing by 10,000,000 gives whole seconds since the
            // last gift video. With a 180 s interval and 100 s elapsed, surplus is 80 and the
            // label reads "01:20".
            long surplus = m_adInterval - (System.DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / 10000000;
            // Once the cooldown has passed by one second, the countdown stops and RefreshGiftAD
            // decides again what the ad area shows.
            if (surplus == -1)
            {
                RefreshGiftAD();
                return;
            }
            m_giftCountDown.text = string.Format("{0:D2}:{1:D2}", surplus / 60, surplus % 60);
        }
    }

    void AdBtnClicked()
    {
        // The watch time is stored before the video plays, so the cooldown starts from the tap and
        // survives a restart through the "LastWatchGiftTickL" key.
        LocalUser.Current.LastWatchGiftTick = System.DateTime.Now.Ticks;
        DB.SetLong("LastWatchGiftTickL", LocalUser.Current.LastWatchGiftTick);
        GlobalVars.Ads.ShowVideo(() => {
            // Random.Range with int bounds excludes the max, so this picks slot 0, 1 or 2.
            int itemIndex = Random.Range(0, 3);
            // A slot counts as locked while CurStageNum <= UnLockStage. In that case the loop
            // takes the first unlocked slot. For example, at stage 5 a random pick with
            // UnLockStage 8 is replaced by the first slot whose UnLockStage is at most 4. If no
            // slot qualifies, the random pick stays.
            if (GlobalVars.CurStageNum < CapsConfig.GameItems[(int)m_items[itemIndex]].UnLockStage + 1)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (GlobalVars.CurStageNum >= CapsConfig.GameItems[(int)m_items[i]].UnLockStage + 1)
                    {
                        itemIndex = i;
                        break;
                    }
                }
            }
            UIMessageBox.Show(string.Format(Localization.Get("TxtGetFreeItemByAD"),
            Localization.Get("ItemName" + (int)m_items[itemIndex])), true, () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:Watch GiftVideo");
                // The reward is granted only when the message box is confirmed. The paid selection
                // in the same slot is cleared, so the item is not also charged, and RefrushItems
                // then shows the free check mark.
                GlobalVars.FreeStartStageItem = m_items[itemIndex];
                GlobalVars.StartStageItem[itemIndex] = PurchasedItem.None;
                RefrushItems(itemIndex);
            	LocalUser.Current.ChangePayScore(PayScores.WatchGiftVideo,0);
            }, "UIMessageTitle");
        }, videoId);
    }

    /// <summary>
    /// Redraws one item slot from the free item, the owned count, the unlock stage and the current
    /// selection.
    /// </summary>
    void RefrushItems(int i)
    {
        // The free item takes priority. Its count label is hidden and the slot shows the free
        // check, so nothing below runs for it.
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None && GlobalVars.FreeStartStageItem == m_items[i])
        {
            m_itemNumLabels[i].gameObject.SetActive(false);
            m_itemState[i].spriteName = "CheckSelectFree";
            m_itemState[i].MakePixelPerfect();
            return;
        }

        int count = GameUserItemManager.Instance.GetItemCount(m_items[i]);
        m_itemNumLabels[i].text = count.ToString();

        // Unlocking here uses a strict "<" on StageAvailableCount; OnUseItem blocks the rest.
        if (CapsConfig.GameItems[(int)m_items[i]].UnLockStage < LocalUser.Current.StageAvailableCount || GlobalVars.DeveloperMode)
        {
            m_itemButtons[i].enabled = true;
            m_itemButtons[i].normalSprite = m_items[i].ToString();
        }
        else
        {
            m_itemButtons[i].normalSprite = "ItemPreGame_Locked";
            m_itemButtons[i].enabled = false;
        }
        // The label defaults to "+" for an item the player has none of. With count > 0 it shows
        // the number instead, and it is hidden when the item is selected, where the "CheckSelect"
        // sprite replaces it.
        m_itemState[i].gameObject.SetActive(true);
        m_itemNumLabels[i].gameObject.SetActive(true);
        m_itemNumLabels[i].text = "+";
        if (count > 0)
        {
            m_itemNumLabels[i].text = count.ToString();
            if (GlobalVars.StartStageItem[i] == PurchasedItem.None)
            {
                m_itemNumLabels[i].gameObject.SetActive(true);
                m_itemState[i].spriteName = "CheckBg";
            }
            else
            {
                m_itemNumLabels[i].gameObject.SetActive(false);
                m_itemState[i].spriteName = "CheckSelect";
            }
            m_itemState[i].MakePixelPerfect();
        }
        else
        {
            m_itemState[i].spriteName = "CheckBg";
            m_itemState[i].MakePixelPerfect();
        }
    }

    public void OnUseItem()
    {
        if (m_hasClickPlay)
            return;
        // All three buttons share this handler, so the tapped slot is the position of
        // UIButton.current in m_itemButtons.
        int i = System.Array.IndexOf(m_itemButtons, UIButton.current);
        // This is the same unlock rule as RefrushItems (UnLockStage < StageAvailableCount) written
        // negated, so locked slots ignore taps unless developer mode is on.
        if (CapsConfig.GameItems[(int)m_items[i]].UnLockStage >= LocalUser.Current.StageAvailableCount && !GlobalVars.DeveloperMode)
            return;
        // The slot granted for free by the video cannot be toggled off.
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None && m_items[i] == GlobalVars.FreeStartStageItem)
            return;

        // The tap toggles the slot between selected and none in GlobalVars.StartStageItem.
        if (GlobalVars.StartStageItem[i] == PurchasedItem.None)
        {
            GlobalVars.StartStageItem[i] = m_items[i];
        }
        else
        {
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
        RefrushItems(i);

        // When the player owns none of the item, the UIGetItem sub-window opens. UsingItem and the
        // three "PreGame" event tags are set first, so that window knows which item to sell and
        // where the sale came from.
        if (GameUserItemManager.Instance.GetItemCount(m_items[i]) == 0)
        {

            GlobalVars.UsingItem = m_items[i];
            PaymentManager.GetInstance().CartType = "UIPreGame";
            PaymentManager.CoinsEvent = "PreGame";
            GameUserItemManager.ItemEvent = "PreGame";
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
        }
    }
    public void RefreshFriendsRank()
    {
        Debug.Log("lumo--UIStageInfo--RefreshFriendsRank");
    }
    public void ShowEffect()
    {
        // Shows or hides the whole window object without running the show or hide logic.
        mUIObject.gameObject.SetActive(true);
    }
    public void HideEffect()
    {
        mUIObject.gameObject.SetActive(false);
    }
    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);

        // Only the end of the "StageBoard" effect starts the target and star animations.
        if (effectName == "StageBoard")
        {
            for (int i = 0; i < m_collectcount; ++i)
            {
                // The loop variable is copied, so each callback reveals its own target rather than
                // the final value of i.
                int index = i;
                FlyEffectManager.Singleton.AddTweenerAnim("UICollectTarget", m_collectTarget[i], () => {
                    m_collectTarget[index].gameObject.SetActive(true);
                });
            }

            if (m_starCount > 0)
            {
                for (int i = 0; i < 3; ++i)
                {
                    UISprite star = GetChildComponent<UISprite>("Star" + (i + 1));
                    if (m_starCount > i)
                    {
                        // Stars fly in 0.15 s apart. With m_starCount 2, Star1 starts at 0 s and
                        // Star2 at 0.15 s, and the flash appears only when all three stars are
                        // earned.
                        FlyEffectManager.Singleton.AddTweenerAnim("StageInfoStar1", star.transform, 0.15f * i, () => {
                            star.gameObject.SetActive(true);
                            if (m_starCount >= 3)
                            {
                                m_starFlashTrans.gameObject.SetActive(true);
                            }
                        });
                    }
                }
            }
        }
    }
    /// <summary>
    /// Swaps the bottom window. The old one is hidden and the new one is shown from the hide
    /// callback, while m_popBottom points to the new one at once. A request for UIRankBottom is
    /// ignored.
    /// </summary>
    public void ChangeBottom(UIWindow window)
    {
        Debug.Log("lumo--UIStageInfo--ChangeBottom:" + window.prefabName);
        if (window.prefabName.Equals("UIRankBottom"))
        {
            return;
        }
        m_popBottom.HideWindow(() => {
            window.ShowWindow();
        });
        m_popBottom = window;

    }

    /// <summary>
    /// Chooses the optional bottom window from the login state, the app flow and
    /// StageAvailableCount, or leaves it null. OnShow then shows it and OnHide hides it.
    /// </summary>
    private void SetUpBottomUI()
    {

        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.OffLine)
        {

            // Offline, riddle flows return without assigning, so m_popBottom keeps whatever it
            // held before.
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                return;
            if (LocalUser.Current.StageAvailableCount <= 12)
            {
                // Offline, the gift guide needs the "GuideRewardLevel" key to exist. Online it
                // needs the "JumpGiftGuide" key to be absent.
                if (GameEnviroment.Instance.OpenGiftGuide && GlobalVars.CurStageNum <= 12 && DB.HasKey("GuideRewardLevel"))
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                }
                else
                {
                    m_popBottom = null;
                }
            }
            else if (LocalUser.Current.StageAvailableCount > 30)
            {
                if (TimeStageManager.Instance.Active)
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UITimeStage>();
                }
                else
                {
                    m_popBottom = null;
                }
            }
            else
            {
                m_popBottom = null;
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                m_popBottom = null;
            }
            else if (LocalUser.Current.StageAvailableCount <= 12)
            {
                if (GameEnviroment.Instance.OpenGiftGuide && GlobalVars.CurStageNum <= 12 && !DB.HasKey("JumpGiftGuide"))
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                }
                else
                {
                    m_popBottom = null;
                }
            }
            else if (LocalUser.Current.StageAvailableCount > 29)
            {
                if (TimeStageManager.Instance.Active)
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UITimeStage>();
                }
                else
                {
                    m_popBottom = null;
                }
            }
            else
            {
                m_popBottom = null;
            }
        }


    }

    public override void OnShow()
    {
        base.OnShow();
        // The bottom window is chosen first but shown only at the end of OnShow, after the rest of
        // the board is filled.
        SetUpBottomUI();
        Debug.Log("lumo--UIStageInfo--OnShow");

        GlobalVars.Ads.HideBanner();

        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            // Riddle data is always reloaded. Normal stage data is reloaded only when none is
            // loaded or it belongs to another stage.
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentRiddleStage();

        }
        else
        {

            if (GlobalVars.CurStageData == null || GlobalVars.CurStageData.LoadedStageNum != GlobalVars.CurStageNum)
            {
                GlobalVars.CurStageData = StageData.CreateStageData();
                GlobalVars.CurStageData.LoadCurrentStage();
            }
        }


        RefreshGiftAD();

        if (LocalUser.Current.StageAvailableCount == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage2Clicked);
        }
        // Clears the Play guard and turns input back on, since the previous Play tap may have set
        // the flag and disabled the colliders.
        m_hasClickPlay = false;
        EnableColliders(true);

        if (GlobalVars.CurStageData != null)
        {
            UILabel lblStage = GetChildComponent<UILabel>("StageLabel");
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {

                lblStage.text = Localization.Get("RiddleLevel" + RiddleManager.Singleton.CurSubLevel);
            }
            else
            {
                if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                {
                    lblStage.text = string.Format(Localization.Get("UILevel"), StringHelper.GetChineseNumber(GlobalVars.CurStageNum));
                }
                else
                {
                    lblStage.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
                }
            }
        }
        m_playBtn.pixelSnap = true;

        if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            //检测是否困难模式关卡
            if (CapsConfig.HardStages.Where(p=>p.StageNum==GlobalVars.CurStageNum).Count()>0)
            {
                this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(false);
                this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(true);
                m_titleImg.spriteName = "title-difficult";
                m_playBtn.normalSprite = "btn-play-devil";
                // Within this outer branch the flow is never a riddle flow, so the riddle panel is
                // hidden here.
                SetRiddleVisible(false);
            }
            else
            {
                this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(true);
                this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(false);
                m_titleImg.spriteName = "BoardTitleLevel";
                m_playBtn.normalSprite = "BtnPlay";

                SetRiddleVisible(GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle);
            }
        }
        else
        {
            this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(true);
            this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(false);
            m_titleImg.spriteName = "BoardTitleLevel";
            m_playBtn.normalSprite = "BtnPlay";

            SetRiddleVisible(GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle);
        }
        if (GameEnviroment.Instance.CurSkin != SkinName.DessertCrush)
        {
            m_titleImg.MakePixelPerfect();
        }
        m_starFlashTrans.gameObject.SetActive(false);

        m_starCount = 0;
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            // Star arrays are zero-based while riddle ids and stage numbers start at 1. For
            // example, stage 1 reads StageStars[0].
            m_starCount = LocalUser.Current.RiddleStars[RiddleManager.Singleton.GetCurrentRiddleId()-1];
        }
        else
        {
            m_starCount = LocalUser.Current.StageStars[GlobalVars.CurStageNum-1];
        }


        for (int i = 0; i < 3; i++)
        {
            UISprite spStar = GetChildComponent<UISprite>("Star" + (i + 1));
            // Each earned star is shown and its horn placeholder hidden. Unearned slots show the
            // horn instead.
            if (m_starCount > i)
            {
                spStar.gameObject.SetActive(true);
                spStar.enabled = true;
                m_horns[i].gameObject.SetActive(false);
            }
            else
            {
                spStar.enabled = false;
                m_horns[i].gameObject.SetActive(true);
            }
        }

        if (GlobalVars.CurStageData != null)
        {
            UISprite itemIconSprite = GetChildComponent<UISprite>("Item1Icon");

            // The slot contents must be set before RefrushItems runs, since it reads m_items for
            // counts, unlock stages and sprite names.
            m_items[0] = PurchasedItem.ItemPreGame_PlusStep;
            m_items[1] = PurchasedItem.ItemPreGame_AddEatColor;
            m_items[2] = PurchasedItem.ItemPreGame_AddBomb;

            itemIconSprite.spriteName = m_items[0].ToString();
            for (int i = 0; i < 3; ++i)
            {
                RefrushItems(i);
            }

            m_collectcount = 0;
                
                // Slot i of m_collectTarget matches entry i of CollectCount, so the stage can
                // define at most four entries. Only nonzero counts add to m_collectcount and get
                // an icon.
                for (int i = 0; i < GlobalVars.CurStageData.CollectCount.Length; ++i)
                {

                        m_collectTarget[i].gameObject.SetActive(false);
                        if (GlobalVars.CurStageData.CollectCount[i]!=0)
                        {
                            m_collectcount++;
                            m_collectTarget[i].GetComponent<UISprite>().spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
                            
                        }
                }
            // The first m_collectcount targets are centred on the board. For example, three
            // targets sit at x = -70, 0 and 70.
            if(m_collectcount==1)
            {
                m_collectTarget[0].localPosition = new Vector3(0,0,0);
            }
            if(m_collectcount==2)
            {
                m_collectTarget[0].localPosition = new Vector3(-35,0,0);
                m_collectTarget[1].localPosition = new Vector3(35,0,0);
            }
            if(m_collectcount==3)
            {
                m_collectTarget[0].localPosition = new Vector3(-70,0,0);
                m_collectTarget[1].localPosition = new Vector3(0,0,0);
                m_collectTarget[2].localPosition = new Vector3(70,0,0);
            }
            if(m_collectcount==4)
            {
                m_collectTarget[0].localPosition = new Vector3(-100,0,0);
                m_collectTarget[1].localPosition = new Vector3(-35,0,0);
                m_collectTarget[2].localPosition = new Vector3(35,0,0);
                m_collectTarget[3].localPosition = new Vector3(100,0,0);
            }

        }

        if (m_popBottom != null)
        {
            m_popBottom.ShowWindow();
        }

        RefreshFriendsRank();
    }

    /// <summary>
    /// Starts from the default state (ad button and tips hidden, target board shown) and then
    /// decides whether the video offer or its countdown should appear.
    /// </summary>
    private void RefreshGiftAD()
    {
        this.m_adBtn.gameObject.SetActive(false);
        this.m_targetBoard.gameObject.SetActive(true);
        m_giftTips.gameObject.SetActive(false);
        // Cooldown by pay level: PayTrender 1800 s, Payer 3600 s, Normal 0 s, any other level 180
        // s.
        if (LocalUser.Current.GetPayLevel() == PayLevel.PayTrender)
            m_adInterval = 1800;
        else if (LocalUser.Current.GetPayLevel() == PayLevel.Payer)
            m_adInterval = 3600;
        else if (LocalUser.Current.GetPayLevel() == PayLevel.Normal)
            m_adInterval = 0;
        else
            m_adInterval = 180;
        // The offer appears only when the popup is opened from the map and no free item has been
        // granted yet.
        if (GlobalVars.CurAppFlow == TAppFlow.Map && GlobalVars.FreeStartStageItem == PurchasedItem.None)
        {
            // Past stage 40, or with either test flag on, the offer is possible, but only if a
            // video is ready for videoId.
            if ((GlobalVars.CurStageNum > 40 || GameEnviroment.Instance.TestAD || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
                && GlobalVars.Ads.CanPlayVideo(this.videoId))
            {


                if (GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
                {
                    this.m_adBtn.gameObject.SetActive(true);
                    this.m_targetBoard.gameObject.SetActive(false);
                }
                else
                {
                    // Players at or below the normal pay score see the tips countdown while the
                    // cooldown runs. Players above it simply see no button until the cooldown
                    // ends. For example, a 180 s interval with 200 s elapsed shows the button.
                    if (LocalUser.Current.PayScore <= CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
                    {
                        if ((System.DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / 10000000 > m_adInterval)
                        {
                            this.m_adBtn.gameObject.SetActive(true);
                            this.m_targetBoard.gameObject.SetActive(false);
                        }
                        else
                        {
                            m_giftTips.gameObject.SetActive(true);
                            this.m_adBtn.gameObject.SetActive(false);
                            this.m_targetBoard.gameObject.SetActive(true);
                        }
                    }
                    else if ((System.DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / 10000000 > m_adInterval)
                    {
                        this.m_adBtn.gameObject.SetActive(true);
                        this.m_targetBoard.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The riddle panel is loaded from Resources the first time it is needed and kept under
    /// StageBoard. Later calls only toggle it.
    /// </summary>
    void SetRiddleVisible(bool b)
    {
        if (b)
        {
            if (this.m_riddleUI == null)
            {
                GameObject go =(GameObject)GameObject.Instantiate(Resources.Load("UIPerfab/UIStageInfoRiddle"));
                m_riddleUI = go.transform;
                // It is attached to the window's StageBoard with position and scale reset, so it
                // lines up inside the board.
                m_riddleUI.parent = this.mUIObject.transform.Find("StageBoard");
                m_riddleUI.localPosition = Vector3.zero;
                m_riddleUI.localScale = Vector3.one;
            }

            m_riddleUI.gameObject.SetActive(true);

        }
        else
        {
            if (this.m_riddleUI != null)
            {
                m_riddleUI.gameObject.SetActive(false);
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Closing the popup while in a game sends normal play back to the map. Riddle play goes
        // back only if the riddle window is not showing. The close that Play makes starts the
        // stage again instead.
        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game && !m_hasClickPlay)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                GameState.Instance.BackToMap();
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle && !UIWindowManager.Singleton.IsVisible<UIRiddle>())
            {
                GameState.Instance.BackToMap();
            }
        }
    }


    public override void OnHide()
    {
        // The bottom window and the UIMask are hidden with this window, so they do not stay on
        // screen after the popup is gone.
        base.OnHide();
        if (m_popBottom != null)
        {
            m_popBottom.HideWindow(true);
        }
        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
    }

    void OnPlayClicked()
    {
        if (m_hasClickPlay)
            return;
        // The flag is raised before anything else, so repeated taps are ignored and OnCloseWindow
        // can tell this close apart from a plain dismissal.
        m_hasClickPlay = true;
        if (GameEnviroment.Instance.EnableGA)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Heart", 1, "InRiddle", "PlayRiddle");
            }
            else {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Heart", 1, "InGame", "PlaySingleGame");
            }
			if (LocalUser.Current.StageAvailableCount > 29)
					{
						// Players with more than 29 available stages also log a time-stage event
						// tagged with the A/B test value, and a second event when the time stage
						// is active.
						GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:PlayStage" + GlobalVars.ABTest);
					    		if(TimeStageManager.Instance.Active)
									{
										GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:PlayStage2");
									}
					}
	}
        Debug.Log("lumo--UIStageInfo--OnPlayClicked:" + GlobalVars.CurStageNum + "状态" + BaseApplication.BaseSingleton.CurStateEnum);
        HeartManager.EnterStage();

        LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();
        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
        GlobalVars.UsingItem = PurchasedItem.None;

        // From the map (Login state), input and music are stopped, the loading screen runs, and
        // its callback switches to the Game state and enters the game. The flow is marked as
        // normal or riddle game mode here.
        if(BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
        {
            EnableColliders(false);
            AudioController.StopMusic(1f);
            HudManager.Instance.HideAllItem(false);
            UILoading.ShowLoading(() => {
                BaseApplication.BaseSingleton.ChangeStateNextFrame(StateEnum.Game);
                CameraEffectManager.Singleton.EndBlurRapid();
                GlobalVars.EnterGame();
            });
            
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow(true);
                GlobalVars.CurAppFlow = TAppFlow.GameMode_Riddle;
            }
            else
            {
                GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
            }


        }
        else
        {
            // Already in the game, so this is a retry. The popup is closed and the stage is
            // restarted in place: normal play first runs any stage-start dialog, while riddle play
            // starts at once and hides the riddle window.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false);
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                UIWindowManager.Singleton.GetUIWindow<UIDialog>().TriggerDialog(GlobalVars.CurStageNum, DialogTriggerPos.StageStart, () => {
                    GameLogic.Singleton.Init(-1);
                    GameLogic.Singleton.PlayStartEffect();
                });
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameLogic.Singleton.Init(-1);
                GameLogic.Singleton.PlayStartEffect();
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow(true);
            }
        }
    }

}
