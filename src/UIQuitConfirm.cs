/*
 * Quit-confirmation popup: confirming shows the loading screen and quits the application from its
 * callback, while cancelling closes the current pop-up window.
 */
using UnityEngine;

public class UIQuitConfirm : UIWindow
{
	public override void OnCreate()
	{
		base.OnCreate();
		base.AddChildComponentMouseClick("ConfirmBtn", delegate()
		{
			UILoading.ShowLoading(delegate
			{
				Application.Quit();
			}, 0f, null);
		});
		base.AddChildComponentMouseClick("CancelBtn", delegate()
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
	}
}
