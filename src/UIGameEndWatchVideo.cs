/*
 * Offers a video at game end. A finished video hides this window and reactivates the UIGameEnd
 * window's object, while closing only hides this one.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameEndWatchVideo : UIWindow
{
	private UILabel m_watchVideoHint;
	/// <summary>
	/// The ad id passed to ShowVideo, set only for the JellyJam skin.
	/// </summary>
	private string adid = string.Empty;

	public UIGameEndWatchVideo()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();

		m_watchVideoHint = GetChildComponent<UILabel>("MessageLabel");

		AddChildComponentMouseClick("PlayVideoBtn", OnPlayVideo);
		AddChildComponentMouseClick("CloseBtn", OnCloseBtn);

		if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
			adid = "fiveMoves";
	}

	private void OnPlayVideo()
	{
		GlobalVars.Ads.ShowVideo(() =>
		{
			HideWindow();
			UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().mUIObject.gameObject.SetActive(true);
		}, adid);
	}

	private void OnCloseBtn()
	{
		HideWindow();
	}
}
