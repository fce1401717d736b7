using UnityEngine;

/// <summary>
/// The state of the login screen and the map. Entering it again after a level brings the map and
/// its HUD back.
/// </summary>
public class LoginState : State
{
    public static LoginState Instance { get; private set; }

    public LoginState()
    {
        Instance = this;
    }

    public override void DoEnter()
    {
        base.DoEnter();
        // The first entry comes from loading, which then opens UILogin or enters the map itself;
        // later entries come back from a level, after the HUD was built.
        if (HudManager.Instance != null)
        {
            EnterMap();
        }
    }

    /// <summary>Runs the map's moves and pop-up checks every frame.</summary>
    public override void DoUpdate()
    {
        base.DoUpdate();
        if (MapController.Instance != null)
        {
            MapController.Instance.Update();
        }
    }

    /// <summary>Shows the map with the HUD's map items and plays the map music.</summary>
    public void EnterMap()
    {
        // A stage pet that became due is queued to pop up on the map.
        if (PetManager.Singleton != null)
        {
            PetManager.Singleton.CheckNormalPetUnlock();
        }
        GlobalVars.CurAppFlow = TAppFlow.Map;
        if (MapController.Instance == null)
        {
            // Builds the map, which shows it.
            Initor.CheckMapInit();
        }
        else
        {
            MapController.Instance.ShowMapObj();
        }
        if (HudManager.Instance != null)
        {
            HudManager.Instance.ShowMapItems();
        }
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("MapMusic");
        }
    }

    /// <summary>
    /// Opens the challenge lobby. It is shown as a screen of its own, not as a pop-up, so the
    /// pop-ups it opens (pets, store) stack from an empty list.
    /// </summary>
    public void PopChallengeListUI()
    {
        var challengeList = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
        challengeList.InitCloudData();
        challengeList.ShowWindow();
    }
}
