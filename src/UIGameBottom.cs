using UnityEngine;

/// <summary>
/// Bottom window of a level: one button for each in-level item, with the count owned. Pressing an
/// owned item chooses it (the board uses it on the next block the player touches, through
/// UseChosenItem); pressing it again lets it go; pressing an item that is not owned opens
/// UIGetItem to buy it. ShowTip shows the few-steps-left tip.
/// </summary>
public class UIGameBottom : UIWindow
{
    private static readonly PurchasedItem[] s_items =
    {
        PurchasedItem.ItemInGame_Resort,
        PurchasedItem.ItemInGame_Hammer,
        PurchasedItem.ItemInGame_ChocoStoper,
        PurchasedItem.ItemInGame_TimeStoper,
        PurchasedItem.ItemInGame_Exchange,
        PurchasedItem.ItemInGame_Rainbow,
    };

    /// <summary>How long the few-steps-left tip stays up, in seconds.</summary>
    private const float TipShowTime = 2f;

    private UIButton[] m_itemButtons = new UIButton[s_items.Length];
    private TweenScale m_tip;
    private int m_tipCount;
    private PurchasedItem m_chosenItem = PurchasedItem.None;

    /// <summary>The item chosen for the next touch on the board, or None.</summary>
    public PurchasedItem ChosenItem
    {
        get { return m_chosenItem; }
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        for (int i = 0; i < s_items.Length; i++)
        {
            PurchasedItem item = s_items[i];
            m_itemButtons[i] = GetChildComponent<UIButton>(item.ToString());
            AddChildComponentMouseClick(item.ToString(), () => OnItemClicked(item));
        }
        m_tip = GetChildComponent<TweenScale>("Tip");
        m_tip.gameObject.SetActive(false);
    }

    public override void OnShow()
    {
        base.OnShow();
        m_tip.gameObject.SetActive(false);
        ChooseUseItem(PurchasedItem.None);
        UpdateItemButtons();
    }

    /// <summary>Redraws every item button: locked before its stage, else the count owned or "+".</summary>
    public void UpdateItemButtons()
    {
        for (int i = 0; i < s_items.Length; i++)
        {
            Transform button = m_itemButtons[i].transform;
            bool unlocked = IsUnlocked(s_items[i]);
            int count = GameUserItemManager.Instance.GetItemCount(s_items[i]);
            m_itemButtons[i].normalSprite = unlocked ? s_items[i].ToString() : "ItemInGame_Locked";
            UIToolkits.FindChild(button, "Lock").gameObject.SetActive(!unlocked);
            UILabel num = UIToolkits.FindComponent<UILabel>(button, "Num");
            num.gameObject.SetActive(unlocked);
            num.text = count > 0 ? count.ToString() : "+";
            UIToolkits.FindChild(button, "Selected").gameObject.SetActive(unlocked && s_items[i] == m_chosenItem);
        }
    }

    /// <summary>The button of an in-level item, where items won in the level fly to.</summary>
    public Transform GetItemTransByItem(PurchasedItem item)
    {
        int index = System.Array.IndexOf(s_items, item);
        return index < 0 ? mUIObject.transform : m_itemButtons[index].transform;
    }

    /// <summary>Chooses an item for the next touch on the board; None lets the choice go.</summary>
    public void ChooseUseItem(PurchasedItem item)
    {
        m_chosenItem = item;
        for (int i = 0; i < s_items.Length; i++)
        {
            UIToolkits.FindChild(m_itemButtons[i].transform, "Selected").gameObject.SetActive(s_items[i] == item);
        }
    }

    /// <summary>
    /// Spends one of the chosen item, once the board has used it, and lets the choice go. False
    /// when nothing was chosen or none is owned.
    /// </summary>
    public bool UseChosenItem()
    {
        PurchasedItem item = m_chosenItem;
        ChooseUseItem(PurchasedItem.None);
        if (item == PurchasedItem.None)
        {
            return false;
        }
        GameUserItemManager.ItemEvent = "InGame";
        if (!GameUserItemManager.Instance.UseItem(item, 1))
        {
            UpdateItemButtons();
            return false;
        }
        Match3Application.Singleton.SubmitUseItemData(item.ToString());
        UpdateItemButtons();
        return true;
    }

    /// <summary>Shows the few-steps-left tip for a moment.</summary>
    public void ShowTip()
    {
        m_tip.gameObject.SetActive(true);
        GetChildComponent<UILabel>("TipLabel").text = Localization.Get("UIGameBottomTip");
        m_tip.onFinished.Clear();
        m_tip.ResetToBeginning();
        m_tip.PlayForward();
        int showing = ++m_tipCount;
        Timer.AddDelayFunc(TipShowTime, () =>
        {
            if (showing == m_tipCount && m_tip != null)
            {
                m_tip.gameObject.SetActive(false);
            }
        });
    }

    private bool IsUnlocked(PurchasedItem item)
    {
        return GlobalVars.CurStageNum > CapsConfig.GameItems[(int)item].UnLockStage || GlobalVars.DeveloperMode;
    }

    private void OnItemClicked(PurchasedItem item)
    {
        if (!IsUnlocked(item) || GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing)
        {
            return;
        }
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        if (m_chosenItem == item)
        {
            ChooseUseItem(PurchasedItem.None);
            return;
        }
        if (GameUserItemManager.Instance.GetItemCount(item) > 0)
        {
            ChooseUseItem(item);
            return;
        }
        // Not owned: UIGetItem sells it, then chooses it through UpdateItemButtons and
        // ChooseUseItem. It reads the item and the event tags, so they are set first.
        GlobalVars.UsingItem = item;
        PaymentManager.GetInstance().CartType = "UIInGame";
        PaymentManager.CoinsEvent = "InGame";
        GameUserItemManager.ItemEvent = "InGame";
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
    }
}
