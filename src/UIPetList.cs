/*
 * Pet selection window where the player inspects each pet, levels up owned pets and draws a hidden
 * pet, paying with pet points or, when those fall short, coins. OnCreate builds one grid button
 * per PetManager pet, and RefreshPetList reorders m_showPets so that m_showPets[i] is the pet
 * shown on m_pets[i]. OnPetClick reads UIButton.current, so OnShow and DrawHidenPet set it before
 * calling and null it afterwards. OnPetClick rebinds both purchase buttons and calls
 * RefreshPetInfo, which stores the costs in needGold, needPoint and basePoint for the click
 * handlers and help tip to read. Purchases disable the buttons, run a tween on the big image, and
 * do the actual work in the tween's finish callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPetList : UIWindow
{
    UISprite m_bigimg1;
    UILabel m_petName;
    UILabel m_petSkill;
    UILabel m_petSkillNext;
    UILabel m_unlock;
    UILabel m_petLevel;
    UILabel m_petType;
    UILabel m_levelUpNeedPointLabel;
	UIButton m_petitem;
	UIButton m_levelUpBtn;
    UIButton m_levelUpGoldBtn;
    UIButton m_petTypeTips;
    UIButton m_levelUpTips;
    /// <summary>
    /// Costs for the shown pet, written by RefreshPetInfo and read by OnGetSpinPet, OnLevelUpClick,
    /// the discount tip and the analytics call; a needGold of 0 selects the points-only path and
    /// the Enough panel.
    /// </summary>
    int needGold = 0;
    int needPoint = 0;
    int basePoint = 0;

    Transform m_enough;
    Transform m_notenough;
    NumberDrawer m_gold;
    PetData m_selectPet;

	/// <summary>
	/// Parallel to m_showPets after RefreshPetList: button i displays pet i.
	/// </summary>
	List<UIButton> m_pets = new List<UIButton>();
    List<PetData> m_showPets = new List<PetData>();
    /// <summary>
    /// Index 0 holds BodyImg0, later entries BodyImg1, BodyImg2 and so on, with any missing node
    /// skipped; ChangeBodyImg and PlayLevelUpAim index this list by pet id.
    /// </summary>
    List<TweenAlpha> m_petsBodyImgTweeners = new List<TweenAlpha>();
    UISprite m_cookiePic;
    TweenColor m_colorBoard;

    UIScrollView m_scrollview;
    /// <summary>
    /// Set by the first refresh after a successful cloud login, so OnUpdate refreshes only once per
    /// window instance.
    /// </summary>
    bool m_refreshForCloud = false;
    public UIPetList()
	{
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_petitem = GetChildComponent<UIButton>("Pet");
        m_levelUpBtn = GetChildComponent<UIButton>("LevelUpBtn");
        m_levelUpGoldBtn = GetChildComponent<UIButton>("LevelUpGoldBtn");

        m_bigimg1 = GetChildComponent<UISprite>("LevelUpImg");
        m_petName = GetChildComponent<UILabel>("PetName");
        m_petLevel = GetChildComponent<UILabel>("PetLevel");
        m_petSkill = GetChildComponent<UILabel>("PetSkill");
        m_petType = GetChildComponent<UILabel>("PetType");
        m_levelUpNeedPointLabel = GetChildComponent<UILabel>("NeedPointText");
        m_petSkillNext = GetChildComponent<UILabel>("PetSkilleNext");
        m_unlock = GetChildComponent<UILabel>("Unlock");
        m_enough = GetChildComponent<Transform>("Enough");
        m_notenough = GetChildComponent<Transform>("NotEnough");
        m_gold = GetChildComponent<NumberDrawer>("GoldNum");
        m_cookiePic = GetChildComponent<UISprite>("Cookie");
        m_colorBoard = GetChildComponent<TweenColor>("ColorBoard");
        m_scrollview = GetChildComponent<UIScrollView>("List");

        Transform bodyImgs= GetChildComponent<Transform>("BodyImgs");
        TweenAlpha bodyImg = bodyImgs.transform.Find("BodyImg0").GetComponent<TweenAlpha>();
        m_petsBodyImgTweeners.Add(bodyImg);

        // petsCount is 1-based: the first pet reuses the template button itself, and each later
        // pet gets a clone under the same parent.
        int petsCount = 1;
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            GameObject newPetObj = null;
            
            if (petsCount == 1)
            {
                newPetObj = m_petitem.gameObject;
            }
            else
            {
                newPetObj = GameObject.Instantiate(m_petitem.gameObject);
                newPetObj.transform.parent = m_petitem.transform.parent;
                newPetObj.transform.localScale = m_petitem.transform.localScale;
                newPetObj.transform.localPosition = m_petitem.transform.localPosition;
                // Clones fill a two-row grid column by column with 108-unit spacing; e.g.
                // petsCount 4 gives column (3/2)=1 and row 3%2=1, so x +108 and y -108 from the
                // template.
                newPetObj.transform.LocalPositionX(m_petitem.transform.localPosition.x + ((petsCount - 1) / 2) * 108);
                newPetObj.transform.LocalPositionY(m_petitem.transform.localPosition.y - ((petsCount -1) % 2) * 108);
            }
            UIButton button = newPetObj.GetComponent<UIButton>();
            m_pets.Add(button);
            UIToolkits.AddChildComponentMouseClick(newPetObj, new EventDelegate.Callback(OnPetClick));
            // Pet n (counting from 1) pairs with node BodyImg n; a pet without such a node adds no
            // tweener.
            Transform petBodyImgNode = bodyImgs.Find("BodyImg"+petsCount);
            if (petBodyImgNode != null)
            {
                TweenAlpha bodyImgTweener = bodyImgs.Find("BodyImg" + petsCount).GetComponent<TweenAlpha>();
                m_petsBodyImgTweeners.Add(bodyImgTweener);
            }
            petsCount++;

        }
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            (BaseApplication.BaseSingleton.mCurGameState).ClosePopUpWindow();
        });
        m_petTypeTips = GetChildComponent<UIButton>("PetTypeTips");
        AddChildComponentMouseClick("PetTypeHelp", () =>
        {
            m_petTypeTips.gameObject.SetActive(true);
        });
        AddChildComponentMouseClick("PetTypeTips", () =>
        {
            m_petTypeTips.gameObject.SetActive(false);
        });
        m_levelUpTips = GetChildComponent<UIButton>("PetLevelUpTip");
        AddChildComponentMouseClick("BuyPetPointHelp", () =>
        {
            // The tip shows 25%, 50% and 75% of basePoint truncated, e.g. basePoint 150 gives 37,
            // 75 and 112; basePoint comes from the last RefreshPetInfo, so it matches the shown
            // pet.
            UILabel label = UIToolkits.FindComponent<UILabel>(m_levelUpTips.transform, "CurPetDiscount");
            
            label.text = string.Format(Localization.Get("LevelUpWithCoinHelp3"), (int)(basePoint * 0.25),
               (int)(basePoint * 0.5), (int)(basePoint * 0.75));
            m_levelUpTips.gameObject.SetActive(true);
        });

        AddChildComponentMouseClick("PetLevelUpTip", () =>
        {
            m_levelUpTips.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Completion step of a hidden-pet draw, run from the unlock tween's finish callback after
    /// points were spent. It clears the selection, asks PetManager for the drawn pet, reorders the
    /// list so the pet joins the owned hidden group, selects its new slot by faking a click, then
    /// saves and re-enables the purchase buttons.
    /// </summary>
    void DrawHidenPet()
    {
        m_selectPet = null;

        PetObj pet = PetManager.Singleton.DrawHidenPet();
        
        RefreshPetList();
        int index = m_showPets.FindIndex(p => p.id == pet.petData.id);
        // OnPetClick reads only UIButton.current, so it is set for the call and cleared again so
        // later code does not see a stale button.
        UIButton.current = m_pets[index];
        OnPetClick();
        UIButton.current = null;
        CloudLoginManager.Instance.UploadUserData();
        m_levelUpBtn.isEnabled = true;
        m_levelUpGoldBtn.isEnabled = true;
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "PetPoint", needPoint, "Pet", "DrawPet");
        }
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
    }

    /// <summary>
    /// Bound to both purchase buttons when a hidden, unowned pet is shown; the costs here come from
    /// GetSpinPetNeed via RefreshPetInfo.
    /// </summary>
    void OnGetSpinPet()
    {

        // With needGold 0 only points are charged, and the draw starts only if UsePetPoint reports
        // success.
        if (needGold == 0)
        {
            if (PetManager.Singleton.UsePetPoint(needPoint))
            {
                // Disabled until DrawHidenPet finishes so the animation cannot be started twice.
                m_levelUpBtn.isEnabled = false;
                m_levelUpGoldBtn.isEnabled = false;
                PlayUnlockPetAim(DrawHidenPet);
            }

        }
        else
        {
            // Coin path: coins cover the shortfall and, once they are consumed, the player's whole
            // current pet-point balance is spent through UsePetPoint. If the coin charge fails,
            // the coin store opens instead.
            PaymentManager.CoinsEvent = "PetSpin";
            if (PaymentManager.GetInstance().ConsumeCoins(needGold))
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:" + PurchasedItem.Item_GetPet.ToString() + "_Gold");
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", needGold, "Pet", PurchasedItem.Item_GetPet.ToString());
                }

                TDGAItem.OnPurchase(PurchasedItem.Item_GetPet.ToString(), 1, needGold);
                if (PetManager.Singleton.UsePetPoint(LocalUser.Current.PetPoint))
                {
                    m_levelUpBtn.isEnabled = false;
                    m_levelUpGoldBtn.isEnabled = false;
                    PlayUnlockPetAim(DrawHidenPet);
                }
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UIPet";
                LoginState.Instance.PopUpStoreUI(global::UIStore.StoreTab.COIN);
            }
            // Redraws the cost panel with the new balances, whichever way the coin charge went.
            RefreshPetInfo(m_selectPet);
        }
    }

	/// <summary>
	/// Bound to both purchase buttons for an owned pet. A pet already at MAX_PET_LEVEL only gets
	/// its panel redrawn, too few coins for needGold opens the coin store, and otherwise the
	/// level-up tween plays and its callback applies the level.
	/// </summary>
	void OnLevelUpClick()
	{
		PetObj pet = PetManager.Singleton.GetPetObj(m_selectPet.id);
		if(pet.level == PetManager.MAX_PET_LEVEL)
		{
            RefreshPetInfo(m_selectPet);
            return;
		}
	
       
        // With needGold 0 this fails for any non-negative coin balance, so a points-only level-up
        // goes ahead.
        if (LocalUser.Current.Coins < needGold)
        {
            PaymentManager.GetInstance().CartType = "UIPet";
            LoginState.Instance.PopUpStoreUI(global::UIStore.StoreTab.COIN);

            RefreshPetInfo(m_selectPet);
        }
        else
        {

            m_levelUpBtn.isEnabled = false;
            m_levelUpGoldBtn.isEnabled = false;
            // The level change and save run only once the animation ends, for the pet tapped even
            // if another is selected meanwhile; buttons stay disabled until then.
            PlayLevelUpAim(()=>{
                PetManager.Singleton.LevelUp(pet.petData.id);

                CloudLoginManager.Instance.UploadUserData();
                RefreshPetInfo(m_selectPet);
                m_levelUpBtn.isEnabled = true;
                m_levelUpGoldBtn.isEnabled = true;

                // The list is redrawn after the level change so the button's level text updates.
                MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UpgragePet);
                RefreshPetList();
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
                LocalUser.Current.ChangePayScore(PayScores.PetUser);
            });
           

        }
        
    }

    /// <summary>
    /// Public way to re-enable both purchase buttons, which the purchase flows leave disabled until
    /// their tween callback runs.
    /// </summary>
    public void RefreshLevelUpBtn()
    {
        m_levelUpGoldBtn.isEnabled = true;
        m_levelUpBtn.isEnabled = true;
    }

    /// <summary>
    /// Shows the big image with the selected pet's body sprite, found by using the pet id as an
    /// index into m_petsBodyImgTweeners, and plays its alpha and scale tweens from the start.
    /// </summary>
    void PlayLevelUpAim(System.Action callback)
    {
        m_bigimg1.gameObject.SetActive(true);
        m_bigimg1.spriteName = m_petsBodyImgTweeners[(int)m_selectPet.id].GetComponent<UISprite>().spriteName;
        m_bigimg1.MakePixelPerfect();
        TweenAlpha alpha = m_bigimg1.GetComponent<TweenAlpha>();
        TweenScale scale = m_bigimg1.GetComponent<TweenScale>();
        alpha.direction = AnimationOrTween.Direction.Forward;
        alpha.ResetToBeginning();
        alpha.PlayForward();
        scale.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        
        scale.PlayForward();
        // EventDelegate.Set replaces any earlier finish handler, and the handler clears itself, so
        // the callback runs once per play and a later play of the same tween does not rerun it.
        EventDelegate.Set(scale.onFinished, ()=>
            {
                scale.onFinished.Clear();
                m_bigimg1.gameObject.SetActive(false);
                callback.Invoke();
            });
    }

    /// <summary>
    /// Same sequence as PlayLevelUpAim but with the fixed "BlockBigNone" sprite; it runs before a
    /// hidden pet is drawn.
    /// </summary>
    void PlayUnlockPetAim(System.Action callback)
    {
        m_bigimg1.gameObject.SetActive(true);
        m_bigimg1.spriteName = "BlockBigNone";
        m_bigimg1.MakePixelPerfect();
        TweenAlpha alpha = m_bigimg1.GetComponent<TweenAlpha>();
        TweenScale scale = m_bigimg1.GetComponent<TweenScale>();
        alpha.direction = AnimationOrTween.Direction.Forward;
        alpha.ResetToBeginning();
        alpha.PlayForward();
        scale.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        scale.PlayForward();
        EventDelegate.Set(scale.onFinished, () =>
        {
            scale.onFinished.Clear(); 
            m_bigimg1.gameObject.SetActive(false);
            callback.Invoke();
        });
    }

	/// <summary>
	/// Handles a tap on a pet button, identified through UIButton.current; m_showPets must already
	/// be ordered by RefreshPetList for the index to match.
	/// </summary>
	void OnPetClick()
	{
        if (UIButton.current == null) return;
        m_petTypeTips.gameObject.SetActive(false);
        m_levelUpTips.gameObject.SetActive(false);
        int index = m_pets.IndexOf(UIButton.current);
        PetData pet = m_showPets[index];
        // All buttons shrink back and lose their marker before the tapped one grows, so only one
        // appears selected.
        foreach (UIButton b in m_pets)
        {
            b.GetComponent<TweenScale>().PlayReverse();
            UIToolkits.FindComponent<UISprite>(b.transform, "Select").gameObject.SetActive(false);
        }
        TweenScale scale = UIButton.current.transform.transform.GetComponent<TweenScale>();
        scale.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        scale.PlayForward();
        m_selectPet = pet;
        // Handlers are cleared before rebinding, or each tap would stack another handler. Owned
        // pets get OnLevelUpClick, hidden unowned pets OnGetSpinPet, and unowned weight-0 pets
        // keep no handler.
        m_levelUpBtn.onClick.Clear();
        m_levelUpGoldBtn.onClick.Clear();
        if (PetManager.Singleton.GetPetObj(pet.id) != null)
        {
            UIToolkits.FindComponent<UISprite>(UIButton.current.transform, "Select").gameObject.SetActive(true); 
            AddChildComponentMouseClick("LevelUpBtn", OnLevelUpClick);
            AddChildComponentMouseClick("LevelUpGoldBtn", OnLevelUpClick);
            GetChildComponent<UILabel>("PetLevelUpTxt1").text = Localization.Get("PetLevelUp");
            GetChildComponent<UILabel>("PetLevelUpTxt2").text = Localization.Get("PetLevelUp");
        }
        if (pet.weight > 0 && PetManager.Singleton.GetPetObj(pet.id) == null)
        {
            AddChildComponentMouseClick("LevelUpBtn", OnGetSpinPet);
            AddChildComponentMouseClick("LevelUpGoldBtn", OnGetSpinPet);
            GetChildComponent<UILabel>("PetLevelUpTxt1").text = Localization.Get("GetHidePet");
            GetChildComponent<UILabel>("PetLevelUpTxt2").text = Localization.Get("GetHidePet");
        }
        // Owned pets and weight-0 pets show their collect colour; a hidden unowned pet gets no
        // cookie sprite and a white target.
        if (pet.weight == 0 || PetManager.Singleton.GetPetObj(pet.id) != null)
        {
            // The sprite is "Item" followed by the colour's integer value.
            m_cookiePic.spriteName = "Item" + (int)pet.collectColor;
            switch(pet.collectColor)
            {
                case TBlockColor.Purple:
                    m_colorBoard.to = new Color(224 / 255f, 62 / 255f, 224 / 255f, 178 / 255f);
                    break;
                case TBlockColor.Green:
                    m_colorBoard.to = new Color(116 / 255f, 200 / 255f, 54 / 255f, 178 / 255f);
                    break;
                case TBlockColor.Blue:
                    m_colorBoard.to = new Color(29 / 255f, 175 / 255f, 229 / 255f, 178 / 255f);
                    break;
                case TBlockColor.Yellow:
                    m_colorBoard.to = new Color(236 / 255f, 181 / 255f, 0 / 255f, 178 / 255f);
                    break;
                // Colours other than the four listed use a neutral tint and a star sprite in place
                // of the "Item" sprite.
                default:
                    m_colorBoard.to = new Color(221 / 255f, 218 / 255f, 200 / 255f, 178 / 255f);
                    m_cookiePic.spriteName = "slot-star-star-big";
                    break;

            }
            
        }
        else
        {
            m_cookiePic.spriteName = string.Empty;
            m_colorBoard.to = new Color(1, 1, 1);
        }
        // The board tweens from its current colour to the new target; with the FishCrush skin it
        // is left untouched.
        if (GameEnviroment.Instance.CurSkin != SkinName.FishCrush)
        {
            m_colorBoard.from = m_colorBoard.GetComponent<UISprite>().color;
            m_colorBoard.ResetToBeginning();
            m_colorBoard.PlayForward();
            m_colorBoard.gameObject.SetActive(true);
        }
        RefreshPetInfo(pet);
	}

    /// <summary>
    /// Fades in the body image whose list index equals the integer of petID and fades out all
    /// others; an index with no entry fades them all out.
    /// </summary>
    void ChangeBodyImg(PetEnum petID)
    {
        int index = TypeExtend.ToInt(petID);
        for(int i = 0; i < m_petsBodyImgTweeners.Count; i++)
        {
            if(i == index)
                m_petsBodyImgTweeners[i].PlayForward();
            else
                m_petsBodyImgTweeners[i].PlayReverse();
        }
    }

    /// <summary>
    /// Redraws the detail panel and stores the pet's costs. Four cases: owned below max level
    /// (level-up cost), owned at max level (no cost), unowned with weight 0 (unlock stage and
    /// current skill), and unowned with non-zero weight, a hidden pet shown as "????".
    /// </summary>
    void RefreshPetInfo(PetData pet)
    {
        PetManager.Singleton.GetLevelUpNeed(pet.id, out needGold, out needPoint, out basePoint);
        bool isUnlock = PetManager.Singleton.GetPetObj(pet.id) != null;
        // A hidden unowned pet shows the PetEnum.None body image and placeholder name and type;
        // every other pet shows its own.
        if (!isUnlock && pet.weight != 0)
        {
            ChangeBodyImg(PetEnum.None);
            if (pet.weight == 0)
            {
                m_petName.text = Localization.Get("LockHiePet"); ;
                m_petType.text = "????";
            }
            if (pet.weight != 0)
            {
                m_petName.text = Localization.Get("HidePet");
                m_petType.text = "????";
            }
        }
        else
        {
            ChangeBodyImg(pet.id);
            m_petName.text = pet.name;
            m_petType.text = Localization.Get("PetType" + TypeExtend.ToInt(PetManager.Singleton.GetPetData(pet.id).type));
        }

        PetObj petObj;
        if (isUnlock)
        {
            petObj = PetManager.Singleton.GetPetObj(pet.id);
            m_petLevel.text = string.Format("Lv {0}", petObj.level);
        }
        else
            m_petLevel.text =  "Lv ?";
        string curSkill = string.Empty;
        string nextSkill = string.Empty;
        PetManager.Singleton.GetPetSkillDescription(pet.id, out  curSkill, out nextSkill);

        if (isUnlock)
        {
            m_petSkill.text = curSkill;
            PetObj obj = PetManager.Singleton.GetPetObj(pet.id);
            if (obj.level < PetManager.MAX_PET_LEVEL)
            {
                m_petSkillNext.gameObject.SetActive(true);
                GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(true);
                m_unlock.gameObject.SetActive(false);
                m_petSkillNext.text = nextSkill;
                m_levelUpNeedPointLabel.gameObject.SetActive(true);
                m_levelUpNeedPointLabel.text = Localization.Get("PetLevelNeedPoint");
                GetChildComponent<UILabel>("PetPoint").text = basePoint.ToString();
                // needGold 0 shows the Enough panel with basePoint; otherwise the NotEnough panel
                // shows needPoint, the coin price and a message chosen from the rate.
                if (needGold == 0)
                {
                    m_notenough.gameObject.SetActive(false);
                    m_enough.gameObject.SetActive(true);
                }
                else
                {
                    m_enough.gameObject.SetActive(false);
                    m_notenough.gameObject.SetActive(true);
                    UIToolkits.FindComponent<UILabel>(m_notenough, "PetPoint1").text = needPoint.ToString();
                    // Above 0.9 a fixed message is shown; otherwise the text gets (1 - rate) * 100
                    // truncated, e.g. rate 0.25 gives 75.
                    float rate = PetManager.Singleton.GetLevelUpRate(basePoint, LocalUser.Current.PetPoint);
                    if(rate > 0.9f)
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = Localization.Get("PetLevelNeedPoint4");
                    else
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = string.Format(Localization.Get("PetLevelNeedPoint3"), (int)((1f - rate) * 100));
                    m_gold.SetNumberRapid(needGold);
                }

            }
            else
            {
                m_levelUpNeedPointLabel.gameObject.SetActive(false);
                m_petSkillNext.gameObject.SetActive(false);
                GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(false);
                m_unlock.gameObject.SetActive(true);
                m_unlock.text = Localization.Get("PetMaxLevel");
                m_enough.gameObject.SetActive(false);
                m_notenough.gameObject.SetActive(false);
            }
        }
        else
        {
            m_unlock.gameObject.SetActive(true);

            if (pet.weight == 0)
            {
                m_unlock.text =  string.Format(Localization.Get("UnLockPetList"), pet.openStage);
                m_enough.gameObject.SetActive(false);
                m_notenough.gameObject.SetActive(false);
                m_levelUpNeedPointLabel.gameObject.SetActive(false);
                m_petSkill.text = curSkill;
            }
            else
            {
                // Overwrites the level-up costs fetched above with the draw cost, so OnGetSpinPet
                // and the tip use the draw cost for hidden pets.
                PetManager.Singleton.GetSpinPetNeed(out needGold, out needPoint, out basePoint);
                m_petSkill.text = "????";
                m_levelUpNeedPointLabel.gameObject.SetActive(true);
                m_levelUpNeedPointLabel.text = Localization.Get("GetHidePetPoint");
                GetChildComponent<UILabel>("PetPoint").text = basePoint.ToString();
                if (needGold == 0)
                {
                    m_notenough.gameObject.SetActive(false);
                    m_enough.gameObject.SetActive(true);
                }
                else
                {
                    m_enough.gameObject.SetActive(false);
                    m_notenough.gameObject.SetActive(true);
                    UIToolkits.FindComponent<UILabel>(m_notenough, "PetPoint1").text = needPoint.ToString();
                    float rate = PetManager.Singleton.GetLevelUpRate(basePoint, LocalUser.Current.PetPoint);
                    if (rate > 0.9f)
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = Localization.Get("PetLevelNeedPoint4");
                    else
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = string.Format(Localization.Get("PetLevelNeedPoint3"), (int)((1f - rate) * 100));
                    m_gold.SetNumberRapid(needGold);
                }
                m_unlock.text = Localization.Get("HidePet");
            }
            m_petSkillNext.gameObject.SetActive(false);
            GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only records the pet; OnShow then selects it and scrolls to its column.
    /// </summary>
    public void SetShowPet(PetEnum petid)
    {
        m_selectPet = PetManager.Singleton.GetPetData(petid);
    }

	public override void OnShow()
	{

        base.OnShow();
        foreach(UIButton b in m_pets)
        {
            b.GetComponent<TweenScale>().PlayReverse();
            UIToolkits.FindComponent<UISprite>(b.transform, "Select").gameObject.SetActive(false);
        }

        m_petTypeTips.gameObject.SetActive(false);
        RefreshPetList();

        // With no stored pet the first slot is selected; the slot is looked up after the reorder
        // just made.
        int index = m_selectPet == null ? 0 : m_showPets.FindIndex(p => p.id == m_selectPet.id);
                UIButton.current = m_pets[index];
                    // Scrolls so the selected column is in view: tarX is minus the column's x,
                    // clamped to [-1024, -20]. With the template at x 0, index 5 gives column 2
                    // and tarX -216, while index 25 gives -1296, clamped to -1024.
                    float tarX = -(m_petitem.transform.localPosition.x + (index / 2) * 108);
                    if(tarX < -1024)
                    {
                        tarX = -1024;
                    }
                    if(tarX > -20)
                    {
                        tarX = -20;
                    }
                    m_scrollview.transform.LocalPositionX(tarX);
                    // The clip offset moves by the opposite amount so the clip area stays over the
                    // shifted content.
                    m_scrollview.panel.clipOffset = new Vector2(-tarX, m_scrollview.panel.clipOffset.y);
                OnPetClick();
                UIButton.current = null;

	}

    /// <summary>
    /// Rebuilds the display order and button looks. m_showPets is filled from PetsList only on the
    /// first call and then overwritten slot by slot.
    /// </summary>
    void RefreshPetList()
    {
        if(m_showPets.Count == 0)
        {
            m_showPets.AddRange(PetManager.Singleton.PetsList);
        }
        // First pass sizes the leading groups: lockCount counts every weight-0 pet, hideCount
        // every owned pet with non-zero weight.
        int lockCount = 0;
        int hideCount = 0;
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            PetData pet = PetManager.Singleton.PetsList[i];
            if (pet.weight == 0)
                lockCount++;
            else
            {
                if (PetManager.Singleton.GetPetObj(pet.id) != null)
                {
                    hideCount++;
                }
            }
        }
        int hideIndex = 0;
        int lockIndex = 0;
        int normalIndex = 0;
        // Slots go to weight-0 pets first, then owned hidden pets, then unowned hidden ones, each
        // group in PetsList order. E.g. [A w0, B owned w5, C unowned w5, D w0] gives lockCount 2,
        // hideCount 1 and order [A, D, B, C]; the groups do not overlap, so each slot is written
        // once.
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            PetData pet = PetManager.Singleton.PetsList[i];
            int slot = 0;
            if (pet.weight == 0)
            {
                slot = lockIndex;
                lockIndex++;
            }
            else
            {
                if (PetManager.Singleton.GetPetObj(pet.id) != null)
                {
                    slot = lockCount + (hideIndex);
                    hideIndex++;
                }
                else
                {
                    slot = lockCount + (hideCount) + normalIndex;
                    normalIndex++;
                }
            }
            m_showPets[slot] = pet;
        }
        for (int i = 0; i < m_showPets.Count; i++)
        {
            PetData pet = m_showPets[i];
            
            UIButton button = m_pets[i];
            button.gameObject.SetActive(true);
            
            // Same two-row grid as OnCreate, now by slot, so buttons move when the order changes.
            button.transform.LocalPositionX(m_petitem.transform.localPosition.x + ((i / 2)) * 108);
            button.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i % 2) * 108);

            UISprite state = UIToolkits.FindComponent<UISprite>(button.transform, "State");
            state.gameObject.SetActive(true);
            // Owned pets show "Block" plus their id and their level with the State overlay hidden;
            // unowned weight-0 pets use a "_1" variant, and unowned hidden pets the "None" sprite.
            if (PetManager.Singleton.GetPetObj(pet.id) != null)
            {

                button.normalSprite = "Block" + TypeExtend.ToInt(pet.id);
                UIToolkits.FindComponent<UISprite>(button.transform, "State").gameObject.SetActive(false);
                PetObj petobj = PetManager.Singleton.GetPetObj(pet.id);
                UIToolkits.FindComponent<UILabel>(button.transform, "LevelTxt").text = "Lv" + petobj.level;
            }
            else
            {
                if (pet.weight == 0)
                {
                    button.normalSprite = "Block" + TypeExtend.ToInt(pet.id) + "_1";
                }
                else
                {
                    button.normalSprite = "None";
                }

                UIToolkits.FindComponent<UILabel>(button.transform, "LevelTxt").text = string.Empty;
                UIToolkits.FindComponent<UISprite>(button.transform, "State").gameObject.SetActive(true);
            }

        }
	}

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Cloud login can change which pets are owned, so the list is redrawn once, on the first
        // update that sees a successful login.
        if(CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && !m_refreshForCloud)
        {
            m_refreshForCloud = true;
            RefreshPetList();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // When the challenge list is visible and no sub-window is open, it calls PopPetList on
        // that window and HideAllItem with false.
        if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible && LoginState.Instance.SubWindowCount == 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().PopPetList();
            HudManager.Instance.HideAllItem(false);
        }
    }
}
