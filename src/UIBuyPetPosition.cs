/// <summary>
/// Popup that sells one pet slot either for coins or for pet points at half the coin price.
/// BuyPosition picks the item from the slot index and opens the popup, and OnShow then reads that
/// item's price, so BuyPosition must run first. Either successful purchase unlocks the slot through
/// PetManager, uploads user data, closes the popup and refreshes the pet slots in UIChallengeList.
/// Too few coins opens the store instead.
/// </summary>
public class UIBuyPetPosition : UIWindow
{
    /// <summary>
    /// Both costs are set in OnShow from the current m_item.
    /// </summary>
    private int m_price = 0;
    private int m_petPoint = 0;
    private PurchasedItem m_item;
    private NumberDrawer m_needGoldNum;
    private NumberDrawer m_needPetPoint;

    public UIBuyPetPosition() { }

    public override void OnCreate()
    {
        base.OnCreate();

        m_needGoldNum = this.GetChildComponent<NumberDrawer>("PositionGoldNum");
        m_needPetPoint = this.GetChildComponent<NumberDrawer>("PositionPetPointNum");

        this.AddChildComponentMouseClick("CancelPositionBtn", () => { LoginState.Instance.ClosePopUpWindow(true, false); });
        this.AddChildComponentMouseClick("BuyPositionGoldBtn", OnBuyPositionGold);
        this.AddChildComponentMouseClick("BuyPositionPetPointBtn", () =>
        {
            AudioController.Play("Button");
            if (GameEnviroment.Instance.EnableGA)
            {
                // Analytics are sent only when EnableGA is on, and they are sent before the point
                // check below succeeds or fails.
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:" + m_item.ToString() + "_PetPoint");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "PetPoint", m_petPoint, "Pet", m_item.ToString());
            }
            // Points are spent before unlocking, and the new state is uploaded to the cloud before
            // the popup closes. Without enough points nothing is spent and the slot stays shut.
            if (!PetManager.Singleton.UsePetPoint(m_petPoint))
                return;
            PetManager.Singleton.UnlockPetPosition();
            CloudLoginManager.Instance.UploadUserData();
            LoginState.Instance.ClosePopUpWindow(true, false);

            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
        });

    }

    public void BuyPosition(int index)
    {
        // Any index other than 1 or 2 leaves the item as None.
        m_item = PurchasedItem.None;
        if (index == 1)
        {
            m_item = PurchasedItem.Item_PetPosition1;
        }

        if (index == 2)
        {
            m_item = PurchasedItem.Item_PetPosition2;
        }

        LoginState.Instance.PopUpWindow(this);
    }

    public override void OnShow()
    {
        base.OnShow();

        m_price = CapsConfig.GetItemPrice(m_item);
        // Integer halving: a price of 25 costs 12 pet points.
        m_petPoint = m_price / 2;
        m_needGoldNum.SetNumberRapid(m_price);
        m_needPetPoint.SetNumberRapid(m_petPoint);

        // Button is disabled when the user has too few points.
        if (LocalUser.Current.PetPoint < m_petPoint)
        {
            this.GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = false;
        }
        else
        {
            this.GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = true;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    void OnBuyPositionGold()
    {
        // Coins are deducted only when ConsumeCoins returns true, and the unlock follows only
        // then. The purchase is reported to TDGA as bought and used at once.
        if (PaymentManager.GetInstance().ConsumeCoins(m_price))
        {
            AudioController.Play("Purchase");
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:" + m_item.ToString() + "_Gold");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_price, "Pet", m_item.ToString());
            }
            TDGAItem.OnPurchase(m_item.ToString(), 1, m_price);
            TDGAItem.OnUse(m_item.ToString(), 1);

            PetManager.Singleton.UnlockPetPosition();
            CloudLoginManager.Instance.UploadUserData();
            LoginState.Instance.ClosePopUpWindow(true, false);

            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
        }
        else
        {
            AudioController.Play("Button");
            // Tags the store visit with "UIChallenge" before the store opens.
            PaymentManager.GetInstance().CartType = "UIChallenge";
            LoginState.Instance.PopUpStoreUI();
        }
    }
}
