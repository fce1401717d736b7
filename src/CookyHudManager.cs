using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD of this game. On top of HudManager it shows the timed gift offer's count-down, the riddle
/// and video buttons, the menu's music and sound icons, which buttons the extended menu holds on the
/// map and in a level, and the items that fly from a reward into the bag.
/// </summary>
public class CookyHudManager : HudManager
{
    /// <summary>When the timed gift offer ends; DateTime.MinValue when there is none.</summary>
    public DateTime m_giftCountDownTime = DateTime.MinValue;

    UILabel m_giftCountDown;
    Transform m_riddleBoard;
    Transform m_videoADBoard;
    /// <summary>The buttons the extended menu shows in the current flow.</summary>
    readonly List<UIButton> m_extendButtons = new List<UIButton>();

    /// <summary>Seconds between two items flying into the bag.</summary>
    const float FlyItemInterval = 0.2f;
    /// <summary>The free-coins video the video button offers.</summary>
    const string FreeCoinsVideoId = "freeCoins";

    protected override void InitMenu()
    {
        base.InitMenu();

        m_giftCountDown = GetChildComponent<UILabel>("GiftCountDown");
        m_riddleBoard = GetChildComponent<Transform>("RiddleBoard");
        m_videoADBoard = GetChildComponent<Transform>("VideoADBoard");

        // A timed offer still running from an earlier session keeps counting down.
        if (DB.GetInt("TimeBag", -1) != -1)
        {
            m_giftCountDownTime = new DateTime(DB.GetLong("TimeBagExpireDate", 0));
        }

        AddChildComponentMouseClick("GiftBagBtn", delegate()
        {
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
            {
                return;
            }
            UIGift.analyticsPosition = "HudBtn";
            UIGift.PopGitBag(-1, false, false, false);
        });
        AddChildComponentMouseClick("RiddleBtn", delegate()
        {
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
            {
                return;
            }
            // Opens the first riddle reached that still has boxes, else the last one reached.
            int level = -1;
            for (int i = 1; i <= RiddleManager.Singleton.GetRiddleTotoalCount(); i++)
            {
                RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(i);
                if (state == RiddleManager.LevelState.NOT_ARRIVED)
                {
                    break;
                }
                level = i;
                if (state != RiddleManager.LevelState.EMPTY)
                {
                    break;
                }
            }
            if (level > 0)
            {
                RiddleManager.Singleton.OnRiddleStageClick(level);
            }
        });
        AddChildComponentMouseClick("VideoADBtn", delegate()
        {
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
            {
                return;
            }
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIAdsGetCoins>());
        });
    }

    /// <summary>Counts the timed gift offer down on its board, and takes the board away when it ends.</summary>
    public override void OnUpdate()
    {
        if (m_giftBoard == null)
        {
            return;
        }
        bool running = m_giftCountDownTime > GlobalVars.TimeNow;
        bool onMap = GlobalVars.CurAppFlow == TAppFlow.Map;
        m_giftBoard.gameObject.SetActive(running && onMap);
        if (running)
        {
            TimeSpan left = m_giftCountDownTime - GlobalVars.TimeNow;
            if (m_giftCountDown != null)
            {
                m_giftCountDown.text = string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
            }
        }
        else if (m_giftCountDownTime != DateTime.MinValue)
        {
            m_giftCountDownTime = DateTime.MinValue;
        }
    }

    /// <summary>
    /// On the map the extended menu holds music, sound, settings, help, bag, achievements and quit;
    /// in a level music, sound, help and the level's quit. The main button shows menu or pause.
    /// </summary>
    protected override void OnShowMainView()
    {
        bool inLevel = GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle;
        m_extendButtons.Clear();
        m_extendButtons.Add(m_musicBtn);
        m_extendButtons.Add(m_soundBtn);
        m_extendButtons.Add(m_helpBtn);
        if (inLevel)
        {
            m_extendButtons.Add(m_out1Btn);
        }
        else
        {
            m_extendButtons.Add(m_settingBtn);
            m_extendButtons.Add(m_bagBtn);
            m_extendButtons.Add(m_achivementBtn);
            m_extendButtons.Add(m_outBtn);
        }
        SetButtonSprite(m_mainBtn, inLevel ? "BtnPause" : "BtnMenu");
    }

    /// <summary>Opening the menu brings out the buttons of the current flow; closing puts them away.</summary>
    protected override void OnShowMenu(bool forward)
    {
        if (forward || m_extendButtons.Count == 0)
        {
            OnShowMainView();
        }
        foreach (UIButton button in m_extendButtons)
        {
            if (button != null)
            {
                button.gameObject.SetActive(forward);
            }
        }
    }

    /// <summary>The music and sound buttons show whether each is on.</summary>
    protected override void RefreshIcons()
    {
        SetButtonSprite(m_musicBtn, GlobalVars.UseMusic ? "BtnMusicOn" : "BtnMusicOff");
        SetButtonSprite(m_soundBtn, GlobalVars.UseSFX ? "BtnSoundOn" : "BtnSoundOff");
    }

    /// <summary>The riddle button shows once riddles are on and the first riddle's stage has been passed.</summary>
    protected override void RefreshRiddleBtn()
    {
        if (m_riddleBoard == null)
        {
            return;
        }
        bool show = GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null
            && RiddleManager.Singleton.GetRiddleTotoalCount() > 0
            && LocalUser.Current.FinishedStageCount >= RiddleManager.Singleton.GetOpenStage(1);
        m_riddleBoard.gameObject.SetActive(show);
    }

    /// <summary>The video button shows only while a free-coins video can be played.</summary>
    protected override void RefreshVideoADBtn()
    {
        if (m_videoADBoard == null)
        {
            return;
        }
        m_videoADBoard.gameObject.SetActive(GlobalVars.Ads != null && GlobalVars.Ads.CanPlayVideo(FreeCoinsVideoId));
    }

    public override void PlayFlyItem(PurchasedItem item, Transform from, int num, Action endCb = null)
    {
        base.PlayFlyItem(item, from, num, endCb);
        FlyItem(item, from, num, endCb);
    }

    /// <summary>The items fly one after another; endCb runs when the last has landed.</summary>
    public override void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, Action endCb)
    {
        mUIObject.gameObject.SetActive(true);
        if (items.Count == 0)
        {
            if (endCb != null)
            {
                endCb();
            }
            return;
        }
        for (int i = 0; i < items.Count; i++)
        {
            int index = i;
            Timer.AddDelayFunc(FlyItemInterval * i, () =>
            {
                FlyItem(items[index], froms[index], nums[index], index == items.Count - 1 ? endCb : null);
            });
        }
    }

    /// <summary>
    /// The bag slides in, the item's icon flies from the given object into it, and the bag slides
    /// out again; endCb runs when the icon has landed.
    /// </summary>
    public override void FlyItem(PurchasedItem item, Transform from, int num, Action endCb)
    {
        Camera cam = GlobalVars.cameraUI.GetComponent<Camera>();
        Vector3 fromPos = UIToolkits.GetUIObjectScreenPos(from, cam);
        Transform bag = m_flyBag != null ? m_flyBag.transform : mUIObject.transform;
        Vector3 toPos = UIToolkits.GetUIObjectScreenPos(bag, cam);
        if (m_flyBag != null)
        {
            PlayForward(m_flyBag);
        }
        float landTime = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, item.ToString(), "ItemRewardFlyRight", fromPos, toPos, 0f, 0f, null);
        Timer.AddDelayFunc(landTime, () =>
        {
            if (m_flyBag != null)
            {
                TweenPosition flyBag = m_flyBag;
                flyBag.PlayReverse();
                EventDelegate.Set(flyBag.onFinished, delegate()
                {
                    flyBag.gameObject.SetActive(false);
                });
            }
            if (endCb != null)
            {
                endCb();
            }
        });
    }

    static void SetButtonSprite(UIButton button, string spriteName)
    {
        if (button == null)
        {
            return;
        }
        button.normalSprite = spriteName;
        UISprite sprite = button.GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.spriteName = spriteName;
        }
    }
}
