/*
 * A popup for a failed game end. On show it takes its title from GameLogic's fail reason. Its
 * give-up button closes the popup, plays the end animation, briefly shows the stage-target window
 * in failed mode and resumes the game. Then, after 1.3 seconds, it opens the challenge or retry
 * popup depending on the app flow.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameEndSpecial : UIWindow
{
	private UILabel m_title;

	public UIGameEndSpecial()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		AddChildComponentMouseClick("GiveUpBtn", new EventDelegate.Callback(OnEndGameClicked));

		m_title = GetChildComponent<UILabel>("Title");
	}

	public override void OnShow()
	{
		base.OnShow();
		var failReason = GameLogic.Singleton.GetFailReason();

		// Both listed reasons set the same title; any other reason leaves the label's previous
		// text unchanged.
		switch (failReason)
		{
			case TGameFailReason.CanNotRestore:
				m_title.text = "无法匹配！";

				break;
			case TGameFailReason.ScoreNotEnough:
				m_title.text = "无法匹配！";

				break;
		}
	}

	private void OnEndGameClicked()
	{
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
		GameLogic.Singleton.PlayEndGameAnim(false);
		GameLogic.Singleton.HideUI();

		// The mode is set before ShowWindow below, so it is in place when the target window shows.
		UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;

		if (GlobalVars.UseSFX)
		{
			AudioController.PauseMusic(1f);
			AudioController.Play("GameFailed");

			// Music stays paused while the failure sound plays and is resumed two seconds later.
			Timer.AddDelayFunc(2f, () => { AudioController.UnpauseMusic(2f); });
		}
		UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(() =>
			{
				// The target window hides itself 0.3 seconds after its show callback fires.
				Timer.AddDelayFunc(0.3f, () => { UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true); });
			});

		// This runs on its own timer, apart from the target window's callbacks. The challenge flow
		// gets the challenge stage popup; any other flow gets retry.
		Timer.AddDelayFunc(1.3f,
			() =>
			{
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
				{
					GameState.Instance.PopUpChallengeStageUI(true);
				}
				else
				{
					GameState.Instance.PopUpRetryUI(true);
				}
			});

		HudManager.Instance.JustShowMainMenu();
		GameLogic.Singleton.ResumeGame(true);
	}
}
