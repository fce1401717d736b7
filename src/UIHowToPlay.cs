/*
 * Pages through the children of "Pages", showing one at a time. Previous and next buttons are
 * disabled at the ends, and a label shows the position, such as "2/5".
 */
using UnityEngine;

/// <summary>
/// How to play, in pages ("Pages/Page1", "Pages/Page2" ...) turned with the previous and next
/// buttons; it opens on the first page.
/// </summary>
public class UIHowToPlay : UIWindow
{
    private Transform m_pages;
    private int m_page;

    public override void OnCreate()
    {
        base.OnCreate();
        m_pages = GetChildComponent<Transform>("Pages");
        AddChildComponentMouseClick("PrevBtn", () => ShowPage(m_page - 1));
        AddChildComponentMouseClick("NextBtn", () => ShowPage(m_page + 1));
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        ShowPage(0);
    }

    private void ShowPage(int page)
    {
        // Clamping keeps a press past either end on the first or last page. With no pages, the
        // upper bound is -1 and the result is -1, so nothing shows and the label reads "0/0".
        m_page = Mathf.Clamp(page, 0, m_pages.childCount - 1);
        for (int i = 0; i < m_pages.childCount; i++)
        {
            m_pages.GetChild(i).gameObject.SetActive(i == m_page);
        }
        GetChildComponent<UIButton>("PrevBtn").isEnabled = m_page > 0;
        GetChildComponent<UIButton>("NextBtn").isEnabled = m_page < m_pages.childCount - 1;
        GetChildComponent<UILabel>("PageLabel").text = (m_page + 1) + "/" + m_pages.childCount;
    }
}
