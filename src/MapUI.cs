using UnityEngine;

/// <summary>
/// The pop-ups of the map. It sits on the map object (the game's own subclass is the one put
/// there), and MapController asks it to pop what is waiting each time the map is shown, the head has
/// arrived, or the last pop-up has closed; moveToType is what the map is still moving.
/// </summary>
public class MapUI : MonoBehaviour
{
    public virtual void CheckPopUpWindow(MapController.MoveFlow moveToType)
    {
        if (moveToType == MapController.MoveFlow.None)
        {
            CheckPopUpWindow();
        }
    }

    /// <summary>Pops the daily reward, once a day, while it can be collected.</summary>
    public void CheckPopUpWindow()
    {
        if (GlobalVars.InMapFTUE || LoginState.Instance.GetPopUpWindow() != null)
        {
            return;
        }
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            return;
        }
        int pass;
        if (LocalUser.Current.CanGetDailyReward(out pass) && LocalUser.Current.CheckEveryDayFlag("PopDailyRewards"))
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
        }
    }
}
