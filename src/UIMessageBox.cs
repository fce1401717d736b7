/*
 * Works with one shared message-box window fetched from UIWindowManager and refilled on each call.
 * Prepare sets the message, title and font size, then resets the size to the default. Show or
 * ShowConfirm then stores the callbacks and shows either the single-button or the two-button
 * board. Open decides whether the box stacks on the current pop-up or replaces it. Because the
 * window is shared, a new call overwrites the text and callbacks of a box already showing.
 */
using System;
using UnityEngine;

/// <summary>
/// A pop-up message. Show has one OK button that closes the box, then calls back. ShowConfirm has
/// two buttons whose callbacks close the box themselves. As a sub-window the box opens on top of
/// the open pop-up; otherwise it replaces the open pop-ups.
/// </summary>
public class UIMessageBox : UIWindow
{
    private const int DefaultFontSize = 34;

    private UILabel m_title;
    private UILabel m_message;
    private UILabel m_cancelLabel;
    private UILabel m_confirmLabel;
    private Transform m_okBoard;
    private Transform m_confirmBoard;
    private Action m_onOk;
    private Action m_onCancel;
    private Action m_onConfirm;
    /// <summary>
    /// This is a one-shot size: SetFontSize sets it, and the next Prepare applies it and puts 34
    /// back.
    /// </summary>
    private int m_fontSize = DefaultFontSize;

    public override void OnCreate()
    {
        base.OnCreate();
        m_title = GetChildComponent<UILabel>("TitleLabel");
        m_message = GetChildComponent<UILabel>("MessageLabel");
        m_cancelLabel = GetChildComponent<UILabel>("CancelLabel");
        m_confirmLabel = GetChildComponent<UILabel>("ConfirmLabel");
        m_okBoard = GetChildComponent<Transform>("OkBoard");
        m_confirmBoard = GetChildComponent<Transform>("ConfirmBoard");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            // The callback is taken and cleared before closing and called after. It therefore runs
            // once, and any new box it opens keeps its own onOk.
            var onOk = m_onOk;
            m_onOk = null;
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            if (onOk != null)
            {
                onOk();
            }
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // Cancel and confirm keep their callbacks after a click, so a second click before the
            // box closes calls them again.
            if (m_onCancel != null)
            {
                m_onCancel();
            }
        });
        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            if (m_onConfirm != null)
            {
                m_onConfirm();
            }
        });
    }

    /// <summary>Sets the font size of the next message only.</summary>
    public static void SetFontSize(int size)
    {
        // This must be called before Show or ShowConfirm to affect that message.
        UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().m_fontSize = size;
    }

    public static void Show(string message, bool asSubWindow = true, Action onOk = null, string titleKey = null)
    {
        var box = Prepare(message, titleKey);
        // With a null onOk, OK only closes the box.
        box.m_onOk = onOk;
        box.m_okBoard.gameObject.SetActive(true);
        box.m_confirmBoard.gameObject.SetActive(false);
        Open(box, asSubWindow);
    }

    public static void ShowConfirm(string message, bool asSubWindow, Action onCancel, Action onConfirm, string cancelText, string confirmText, string titleKey = null)
    {
        var box = Prepare(message, titleKey);
        box.m_onCancel = onCancel;
        box.m_onConfirm = onConfirm;
        box.m_cancelLabel.text = cancelText;
        box.m_confirmLabel.text = confirmText;
        box.m_okBoard.gameObject.SetActive(false);
        box.m_confirmBoard.gameObject.SetActive(true);
        Open(box, asSubWindow);
    }

    private static UIMessageBox Prepare(string message, string titleKey)
    {
        var box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.m_message.text = message;
        box.m_message.fontSize = box.m_fontSize;
        box.m_fontSize = DefaultFontSize;
        // With no title key, the title is the localized "UIMessageTitle".
        box.m_title.text = Localization.Get(titleKey ?? "UIMessageTitle");
        return box;
    }

    private static void Open(UIMessageBox box, bool asSubWindow)
    {
        var state = BaseApplication.BaseSingleton.mCurGameState;
        // asSubWindow is ignored when no pop-up is open; the box then opens as the main pop-up.
        if (asSubWindow && state.GetPopUpWindow() != null)
        {
            state.PopUpSubWindow(box);
        }
        else
        {
            state.PopUpWindow(box);
        }
    }
}
