/// <summary>
/// The stage editor's panel, opened over a level in edit mode. Closing it leaves edit mode.
/// </summary>
public class UIStageEditor : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () => HideWindow(true));
    }

    public override void OnHide()
    {
        base.OnHide();
        GlobalVars.EditStageMode = false;
    }
}
