/// <summary>
/// Unlocks the next normal pet each time the window shows and presents its picture, name, level and
/// skill text. Both buttons only close the popup. The pet picked in OnShow is kept so OnCloseWindow
/// can act on it. Closing triggers the unlock-pet mission and an achievement refresh. For the goat,
/// closing also opens the challenge list once challenges are open.
/// </summary>
public class UIUnlockPet : UIWindow
{
    private UILabel m_msgLabel;
    private UILabel m_petType;
    private UILabel m_lockName;
    private UILabel m_petTypeDesc;
    private UISprite m_unlockItemImg;
    private PetObj m_pet;
    private TweenScale m_lockScale;

    //==================
    public override void OnCreate()
    {
        base.OnCreate();

        m_msgLabel              = GetChildComponent<UILabel>("MessageLabel");
        m_unlockItemImg         = GetChildComponent<UISprite>("UnlockitemImg");
        m_petType               = GetChildComponent<UILabel>("PetType");
        m_lockScale             = GetChildComponent<TweenScale>("LockedTip");
        m_lockName              = GetChildComponent<UILabel>("LockName");
        m_petTypeDesc           = GetChildComponent<UILabel>("LockDes");

        AddChildComponentMouseClick("OKBtn",      () => BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true));
        AddChildComponentMouseClick("CancelBtn",  () => BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true));
    }

    public override void OnShow()
    {

        base.OnShow();

        // The unlock happens on show, so every showing unlocks another pet; m_pet holds it for
        // OnCloseWindow.
        m_pet = PetManager.Singleton.UnlockNormalPet();

        if (m_pet.petData.id == PetEnum.Pet_Goat)
        {
            // Refreshing challenge chances first means the HasOpenChallenge checks below, and the
            // one on close, read the updated state.
            ChallengeManager.RefreshChallengeChance();
        }

        string skillName, skillDes;
        PetManager.Singleton.GetPetSkillDescription(m_pet.petData.id, out skillName, out skillDes);

        // While challenges are still closed, the goat's message names the stage at which they
        // open; every other case shows the skill name.
        if (m_pet.petData.id == PetEnum.Pet_Goat && ChallengeManager.HasOpenChallenge == 0)
        {
            m_msgLabel.text = string.Format(Localization.Get("PetUnlock"), CapsConfig.Instance.OpenChallengeStageNum);
        }
        else
        {
            m_msgLabel.text = skillName;
        }

        GetChildComponent<UILabel>("FontTxt").text = Localization.Get("Confirm");

        // The sprite name joins "BlockBig" with the pet id's integer value.
        m_unlockItemImg.spriteName = "BlockBig" + m_pet.petData.id.ToInt();

        // Bear and pirate are drawn at 0.8 scale. Every other pet is set back to 1 because the
        // scale carries over between showings.
        if (m_pet.petData.id == PetEnum.Pet_Bear || m_pet.petData.id == PetEnum.Pet_Pirate)
        {
            m_unlockItemImg.transform.localScale = new UnityEngine.Vector3(0.8f, .8f, 0.8f);
        }
        else
        {
            m_unlockItemImg.transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        }


        // The level line always shows level 1 with the pet's name.
        GetChildComponent<UILabel>("PetLevel").text = string.Format(Localization.Get("PetUnlockLevel"), 1,
            m_pet.petData.name);
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();

        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UnlockPet);
        ArchivementManager.Instance.RefreshArchivement();

        // Only the goat, once challenges are open, sends the player on to the challenge list and
        // logs the analytics event when analytics is enabled.
        if (m_pet.petData.id == PetEnum.Pet_Goat && ChallengeManager.HasOpenChallenge == 1)
        {
            LoginState.Instance.PopChallengeListUI();

            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:UnlockPetEnter");
            }
        }
    }
}
