/// <summary>
/// Pops up a row of up to three reward slots for an item unlock or a riddle reward. The caller
/// hands over the rewards through SetRewards before the window shows. OnShow fills and positions
/// the slots. The OK button and OnCloseWindow then branch on whether the app is on the riddle
/// screen. In the riddle flow, OK flies every reward to the HUD and grants them through
/// RiddleManager. In the other flow, only the first reward is flown, and it is added to the user's
/// items when the window closes.
/// </summary>
public class UIUnlockItem : UIWindow
{
    private UILabel m_msgLabel;
    private System.Collections.Generic.List<GameRewards.RewardValue> m_rewards;
    /// <summary>
    /// Slot 0 is the scene's "Item" child; the other two are cloned from it in OnCreate.
    /// </summary>
    private UnityEngine.Transform[] m_items = new UnityEngine.Transform[3];
    private UIButton m_okBtn;
    private UILabel m_titleLabel;
    private UISprite m_background;

    //==================
    public override void OnCreate()
    {
        base.OnCreate();

        m_background = GetChildComponent<UISprite>("Background");
        m_msgLabel        = GetChildComponent<UILabel>("MessageLabel");

        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_titleLabel = GetChildComponent<UILabel>("TitleLabel");

        AddChildComponentMouseClick("OKBtn", OnOk);

        m_items[0] = GetChildComponent<UnityEngine.Transform>("Item");

        for (int i = 1; i < m_items.Length; i++)
        {
            UnityEngine.GameObject obj = UnityEngine.Object.Instantiate(m_items[0].gameObject);
            // Assigning a parent keeps the clone's world placement, so local position and scale
            // are reset after it; OnShow moves the clones into place later.
            obj.transform.parent     = m_items[0].parent;
            obj.transform.localPosition = UnityEngine.Vector3.zero;
            obj.transform.localScale    = UnityEngine.Vector3.one;
            obj.SetActive(false);
            m_items[i] = obj.transform;
        }
    }

    /// <summary>
    /// Logs an error when the list is null but still stores it.
    /// </summary>
    public void SetRewards(GameRewards rewards)
    {
        if (rewards.Items == null)
        {
            UnityEngine.Debug.LogError("rewards is null");
        }

        m_rewards = rewards.Items;
    }

    /// <summary>
    /// Stores the caller's list reference itself.
    /// </summary>
    public void SetRewards(System.Collections.Generic.List<GameRewards.RewardValue> rewards)
    {
        m_rewards = rewards;
    }

    public override void OnShow()
    {
        base.OnShow();

        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            m_titleLabel.text = Localization.Get("UIRiddleGetItemTitle");
            m_msgLabel.text = string.Empty;
            m_msgLabel.gameObject.SetActive(false);
        }
        else
        {
            m_msgLabel.gameObject.SetActive(true);
            m_titleLabel.text = Localization.Get("UITitleunBoosterLock");
            // The message key is "UnlockItem" plus the first reward's item id as an integer, so an
            // id of 5 reads "UnlockItem5".
            if (m_rewards != null && m_rewards.Count > 0 && m_rewards[0] != null)
            {
                m_msgLabel.text = Localization.Get("UnlockItem" + (int)m_rewards[0].ItemId);
            }
            m_background.gameObject.SetActive(true);
        }
        m_okBtn.isEnabled = true;
            if (m_rewards != null)
            {

                // Fills no more than three slots, however many rewards there are.
                for (int i = 0; i < m_rewards.Count && i < m_items.Length; i++)
                {
                    RefreshItem(i);
                }

            // One slot sits at the centre, two sit at -100 and 100, and three or more sit at -185,
            // 0 and 185; a count of 0 moves nothing.
            switch (m_rewards.Count)
            {
                case 0:
                    break;
                case 1:
                    m_items[0].localPosition = UnityEngine.Vector3.zero;
                    break;
                case 2:
                    m_items[0].localPosition = new UnityEngine.Vector3(-100f, 0f);
                    m_items[1].localPosition = new UnityEngine.Vector3(100f, 0f);
                    break;
                default:
                    m_items[0].localPosition = new UnityEngine.Vector3(-185f, 0f);
                    m_items[1].localPosition = UnityEngine.Vector3.zero;
                    m_items[2].localPosition = new UnityEngine.Vector3(185f, 0f);
                    break;
            }
            }
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Outside the riddle flow only the first reward is granted, and it happens on close, so
        // every path that closes the window grants it.
        if (m_rewards != null && GlobalVars.CurAppFlow != TAppFlow.RiddleScreen)
        {
            GameUserItemManager.ItemEvent = "UnLockItem";
            GameUserItemManager.Instance.AddItem(m_rewards[0].ItemId, m_rewards[0].Value);
        }
        // Clearing the list and hiding every slot means the next showing starts with no slots left
        // over, since only RefreshItem turns them back on.
        m_rewards = null;

        for (int i = 0; i < m_items.Length; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }
    }

    void OnOk()
    {
        // Turning OK off stops a second click from starting another animation; OnShow turns it
        // back on.
        m_okBtn.isEnabled = false;

        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            // Item rewards are gathered into three parallel lists for one PlayFlyItems call. Gold
            // and pet points fly on their own from slot i, which matches reward i.
            var items = new System.Collections.Generic.List<PurchasedItem>();
            var startTransforms = new System.Collections.Generic.List<UnityEngine.Transform>();
            var counts = new System.Collections.Generic.List<int>();
            for(int i = 0; i < m_rewards.Count; ++i)
            {
                switch (m_rewards[i].Type)
                {
                    case GameRewardType.Gold:
                    HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_items[i], m_rewards[i].Value);
                    break;
                    case GameRewardType.PetPoint:
                    HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_items[i], m_rewards[i].Value);
                    break;
                    case GameRewardType.Item:
                    {
                        items.Add(m_rewards[i].ItemId);
                        startTransforms.Add(m_items[i]);
                        counts.Add(m_rewards[i].Value);
                        break;
                    }
                }
                
            }
            // The window closes when the items finish flying, or after 2 seconds when no item
            // reward was present.
            if(items.Count > 0)
            {
                HudManager.Instance.PlayFlyItems(items, startTransforms, counts, () =>
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
                });
            }
            else
            {
                Timer.AddDelayFunc(2.0f, () =>
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
                });
            }
            
            // Add rewards after flying items
            Timer.AddDelayFunc(1.0f, RiddleGetReward);
        }
        else
        {
            // The non-riddle flow flies only the first reward from slot 0 and closes through
            // FlyItemEnd.
            HudManager.Instance.PlayFlyItem(m_rewards[0].ItemId, m_items[0], m_rewards[0].Value, FlyItemEnd);
        }
    }

    /// <summary>
    /// Closes the popup and then hands stage 0 to the map controller as a click.
    /// </summary>
    void FlyItemEnd()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
        MapController.Instance.OnStageClicked(0);
    }

    /// <summary>
    /// Grants the riddle reward, then refreshes both riddle windows so they show the new state.
    /// </summary>
    void RiddleGetReward()
    {
        RiddleManager.Singleton.GetReward();
        UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();
    }

    void RefreshItem(int index)
    {
        m_items[index].gameObject.SetActive(true);

        UILabel   label  = UI_Extensions.FindChild<UILabel>  (m_items[index], "UnlockitemCount");
        UISprite  sprite = UI_Extensions.FindChild<UISprite> (m_items[index], "UnlockitemImg");

        // English uses a lowercase " x " before the count, and other languages use " X ".
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            label.text = " x " + m_rewards[index].Value;
        }
        else
        {
            label.text = " X " + m_rewards[index].Value;
        }

        // On the riddle screen, gold and pet points use fixed box sprites and items use their id
        // text; any other type keeps the sprite it had.
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            switch (m_rewards[index].Type)
            {
                case GameRewardType.Gold:
                    {
                        sprite.spriteName = "BoxGold";
                    }
                    break;
                case GameRewardType.Item:
                    {
                        sprite.spriteName = m_rewards[index].ItemId.ToString();
                    }
                    break;
                case GameRewardType.PetPoint:
                    {
                        sprite.spriteName = "BoxPetPoint";
                    }
                    break;
            }
        }
        else
        {
            // Outside the riddle flow, the sprite is named after the PurchasedItem enum member for
            // the item id.
            sprite.spriteName = System.Enum.GetName(typeof(PurchasedItem), m_rewards[index].ItemId);
        }
    
    }

}
