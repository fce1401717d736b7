/*
 * Popup that shows a given message text and hides when its cancel button is clicked.
 */
using UnityEngine;

public class UIMockADS : UIWindow {
    public UIMockADS()
    {
    }
    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            HideWindow(true);
        });
    }

    public void MockADS(string ads)
    {
        this.GetChildComponent<UILabel>("MockMsg").text = ads;
        ShowWindow();
    }
}
