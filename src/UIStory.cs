/*
 * Shows a queue of dialog lines one press at a time, each with a head sprite and text typed out by
 * a typewriter effect. OnTouchBegin takes the next entry from m_Tips, and sets m_bBlocked so that
 * presses are ignored until the typewriter's onFinished handler clears it. Once the queue is
 * empty, the next press runs the callback that was stored last. ShowBlockText adds one entry to
 * the queue, while ShowAreaText replaces the queue with the area tips for the current map area.
 * OnCreate must run first, because it finds the child components and creates the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIStory : UIWindow
{
    private TypewriterEffect m_dialogTypeWriter;
    private UILabel m_dialogLabel;
    private UISprite m_headSprite;

    private Action m_afterDialogFunc;
    private PressReceiver m_pressReceiver;

    private List<StoryData> m_Tips;
    /// <summary>
    /// Set when an entry starts typing and cleared only by the typewriter's onFinished handler, so
    /// a press made while text is still typing does nothing.
    /// </summary>
    private bool m_bBlocked;

    public override void OnShow()
    {
        base.OnShow();

        m_pressReceiver.OnPressFunc = OnTouchBegin;
    }

    public override void OnHide()
    {
        base.OnHide();

        m_pressReceiver.OnPressFunc = null;

        m_Tips.Clear();
    }


	public void OnTouchBegin()
	{
	    if (m_bBlocked)
	    {
	        return;
	    }

	    // Example: with two queued entries, the first press shows entry 0 and removes it. A press
	    // made after it finishes typing shows the other entry, and the third press runs
	    // m_afterDialogFunc.
	    if (m_Tips != null && m_Tips.Count > 0)
	    {
            m_bBlocked = true;
            m_dialogLabel.text = m_Tips[0].Content;
            m_headSprite.spriteName = m_Tips[0].Img;
            m_dialogTypeWriter.ResetToBeginning();

            m_Tips.RemoveAt(0);
	    }
	    else
	    {
	        m_afterDialogFunc();
	    }
	}

    public void ShowBlockText(StoryData story, Action func)
    {
        m_Tips.Add(story);
        m_afterDialogFunc = func;

        // EventDelegate.Set replaces any handler already on onFinished, so calling this repeatedly
        // does not stack unblock handlers.
        EventDelegate.Set(m_dialogTypeWriter.onFinished, () =>
        {

            m_bBlocked = false;
        });

        OnTouchBegin();
    }

    public void ShowAreaText(Action func)
    {
        // The area index is shifted by one before it is compared with each tip's BlockStage.
        var mapArea = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount) + 1;
        m_Tips = CapsConfig.AreaTips.Where(p => p.BlockStage == mapArea).ToList();
        m_afterDialogFunc = func;

        EventDelegate.Set(m_dialogTypeWriter.onFinished, () =>
        {

            m_bBlocked = false;
        });

        // If no tip matches, nothing is shown here, and a later press goes straight to the stored
        // callback.
        if (m_Tips.Count > 0)
        {
            OnTouchBegin();
        }
    }


    public override void OnCreate()
    {
        base.OnCreate();

        CapsConfig.Instance.LoadAreaTips();
        m_Tips = new List<StoryData>();
        m_dialogTypeWriter = GetChildComponent<TypewriterEffect>("DialogContent");
        m_dialogLabel = GetChildComponent<UILabel>("DialogContent");
        m_headSprite = GetChildComponent<UISprite>("DialogImg");

        m_pressReceiver = GetChildComponent<PressReceiver>("Dialog");
    }
}
