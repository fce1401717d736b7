using System;
using System.Collections.Generic;

/// <summary>
/// The talk shown at a point of a stage (DialogTriggerPos) the first times it is played, until the
/// stage is passed. Its lines come from the StageDialog table (stage, trigger point, portrait
/// sprite, text key, tab-separated, one line a row). Each touch types the next line, or finishes
/// the one being typed; after the last line the window closes and the caller's action runs. A
/// stage with no lines runs the action at once.
/// </summary>
public class UIDialog : UIWindow
{
    private const string TableName = "StageDialog";

    private UILabel m_content;
    private UISprite m_head;
    private TypewriterEffect m_typewriter;
    private PressReceiver m_pressReceiver;

    private readonly List<StoryData> m_lines = new List<StoryData>();
    private Action m_afterDialog;

    public override void OnCreate()
    {
        base.OnCreate();
        m_content = GetChildComponent<UILabel>("DialogContent");
        m_typewriter = GetChildComponent<TypewriterEffect>("DialogContent");
        m_head = GetChildComponent<UISprite>("DialogImg");
        m_pressReceiver = GetChildComponent<PressReceiver>("Dialog");
    }

    public override void OnShow()
    {
        base.OnShow();
        m_pressReceiver.OnPressFunc = OnTouch;
    }

    public override void OnHide()
    {
        base.OnHide();
        m_pressReceiver.OnPressFunc = null;
    }

    public void TriggerDialog(int stageNum, DialogTriggerPos pos, Action callback)
    {
        m_lines.Clear();
        // A passed stage does not talk again.
        if (stageNum > LocalUser.Current.FinishedStageCount)
        {
            foreach (var row in TextTable.Singleton.GetTable(TableName))
            {
                if (row.Length >= 4 && row[0].Trim().ToInt() == stageNum && row[1].Trim() == pos.ToString())
                {
                    m_lines.Add(new StoryData { BlockStage = stageNum, Img = row[2].Trim(), Content = Localization.Get(row[3].Trim()) });
                }
            }
        }
        if (m_lines.Count == 0)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        m_afterDialog = callback;
        ShowWindow();
        ShowNextLine();
    }

    private void OnTouch()
    {
        // The first touch on a line still being typed shows all of it.
        if (m_typewriter.isActive)
        {
            m_typewriter.Finish();
            return;
        }
        ShowNextLine();
    }

    private void ShowNextLine()
    {
        if (m_lines.Count == 0)
        {
            HideWindow(true);
            Action after = m_afterDialog;
            m_afterDialog = null;
            if (after != null)
            {
                after();
            }
            return;
        }
        m_content.text = m_lines[0].Content;
        m_head.spriteName = m_lines[0].Img;
        m_typewriter.ResetToBeginning();
        m_lines.RemoveAt(0);
    }
}
