/*
 * Popup whose cancel button closes the current game state's popup window.
 */
using UnityEngine;

public class UINeedLogin : UIWindow
{
	UIButton m_socialLoginBtn;
	
	public UINeedLogin()
		: base()
	{
	}
	
	public override void OnCreate()
	{
		base.OnCreate();
		
		AddChildComponentMouseClick("CancelBtn", ()=>{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
		});
		
		m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
	}
	
	public override void OnShow()
	{
		base.OnShow();
	}
}
