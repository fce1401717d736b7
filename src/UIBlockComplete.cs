/*
 * Confirms a map blocker: it shows the stars the player has collected against the blocker's star
 * requirement, and on confirm it unlocks the blocker, refreshes portals and closes the popup.
 */
using System.Linq;
using UnityEngine;


public class UIBlockComplete : UIWindow
{
    private UILabel m_starCount;

    private UISprite m_dialogImg;
    private UILabel m_dialogContent;

    public override void OnCreate()
    {
        base.OnCreate();

        m_starCount = GetChildComponent<UILabel>("StarCount");
        m_dialogContent = this.GetChildComponent<UILabel>("DialogContent");
        m_dialogContent.text = "恭喜！";
        m_dialogImg = this.GetChildComponent<UISprite>("DialogImg");

        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            //upgrade user level..
            if (GlobalVars.TDAccount != null)
            {
                GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
            }

            // When the unlock starts a new area, the area tip flag is set and stored through DB so
            // it outlasts a restart.
            if (MapController.Instance.IsAreaFirstStage())
            {
                GlobalVars.NeedPlayArearTip = 1;
                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
            }

            MapController.Instance.UnlockBlocker();
            MapController.Instance.RefreshPortals();
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        Debug.Log("dev--UIBlockComplete--Content:" + m_dialogContent.text);
    }

    private void LoadTips()
    {
    }

    public override void OnShow()
    {
        base.OnShow();

        Debug.Log("dev--UIBlockComplete--OnShow");
        // Sums the stars of the first StageAvailableCount stages, shown inside a color tag over
        // the current blocker's UnLockStar. For example, stars 3, 2, 1, 3 with 3 stages available
        // give 6.
        m_starCount.text = "[88ff88]" + LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() + "[-]/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;
    }
}
