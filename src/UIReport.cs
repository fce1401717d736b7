/*
 * A report pop-up: OK opens the wait window with 10 and the "WaitUploadReport" text, Close shuts
 * it through LoginState, and hiding it clears the input field so the next opening starts empty.
 */
using UnityEngine;
using KiiCorp.Cloud.Storage;

public class UIReport : UIWindow {

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("OKBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(10, Localization.Get("WaitUploadReport"));
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true);
        }); 
    }

    public override void OnHide ()
    {
        base.OnHide ();
        GetChildComponent<UIInput>("InputLabel").value =string.Empty;
    }
}
