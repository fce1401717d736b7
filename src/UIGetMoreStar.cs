/*
 * Shows a popup grid of each available stage with fewer than three stars and lets the player pick
 * one to replay. OnShow destroys the previous buttons and clones the Level template once per such
 * stage, three per row; each button's click handler records the selection and enables Play. OnPlay
 * closes the popup and, if a stage is picked, moves the map to it and clicks it once the move
 * finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK.Wrapper;

public class UIGetMoreStar : UIWindow
{
    private UIButton m_levelItem;
    private UIScrollView m_levelList;
    private UIButton m_curSelect;
    private UIButton m_playButton;
    private int m_curSelectIndex;
    /// <summary>
    /// Clones made by OnShow; the Level template is never added, so Clear leaves it in place.
    /// </summary>
    private List<UIButton> m_levels = new List<UIButton>();
    public override void OnCreate()
    {
        AddChildComponentMouseClick("CancelBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("PlayBtn", delegate
        {
            OnPlay();
        });

        m_levelList = GetChildComponent<UIScrollView>("ListLevel");
        m_playButton = GetChildComponent<UIButton>("PlayBtn");
        m_levelItem = m_levelList.transform.Find("Level").GetComponent<UIButton>();
    }

    public override void OnShow()
    {
        // The items of the last showing go, however the window was closed.
        Clear();
        int index = 0;
        for (int i = 0; i < LocalUser.Current.StageAvailableCount; i++)
        {
            if (LocalUser.Current.StageStars[i] < 3)
            {
                GameObject go = GameObject.Instantiate(m_levelItem.gameObject);
                go.transform.parent = m_levelItem.transform.parent;
                go.transform.localPosition = m_levelItem.transform.localPosition;
                go.transform.localScale = m_levelItem.transform.localScale;
                // Three columns 120 units apart, rows 150 units down: index 4 lands in column 1,
                // row 1, at x + 120 and y - 150.
                go.transform.LocalPositionX(m_levelItem.transform.localPosition.x + index % 3 * 120);
                go.transform.LocalPositionY(m_levelItem.transform.localPosition.y - index / 3 * 150);
                go.SetActive(true);
                UIButton info = go.GetComponent<UIButton>();
                // i is the zero-based stage index; the label shows i + 1.
                InitItem(info, i);
                m_levels.Add(info);
                index++;
            }
        }
        m_curSelect = null;
        // -1 marks no selection; Play stays disabled until a button is clicked.
        m_curSelectIndex = -1;
        m_playButton.isEnabled = false;
    }

    private void Clear()
    {
        for (int i = 0; i < m_levels.Count; i++)
        {
            GameObject.Destroy(m_levels[i].gameObject);
        }
        m_levels.Clear();
    }

    private void OnPlay()
    {
        if (m_curSelectIndex != -1)
        {
            Clear();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            // Stage numbers are one-based, hence + 1; the click happens only after the map move
            // completes.
            MapController.Instance.MoveToStage(m_curSelectIndex + 1, () =>
            {
                MapController.Instance.ClickStage(m_curSelectIndex + 1);
            });
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }

    }

    private void InitItem(UIButton button, int index)
    {
        UISprite selectFrame = button.transform.Find("LevelFrame").GetComponent<UISprite>();
        selectFrame.gameObject.SetActive(false);
        NumberDrawer number = button.transform.Find("LevelTxt").GetComponent<NumberDrawer>();
        number.SetNumberRapid(index + 1);
        UISprite selectImg = button.transform.FindComponent<UISprite>("Select");
        // Stages listed in CapsConfig.HardStages use the _hard star sprite.
        if (CapsConfig.HardStages.Count(p => p.StageNum == index + 1) > 0)
        {
            button.transform.FindChild<UISprite>("Star").spriteName = "MapPointStar" + LocalUser.Current.StageStars[index] + "_hard";
        }
        else
        {
            button.transform.FindChild<UISprite>("Star").spriteName = "MapPointStar" + LocalUser.Current.StageStars[index];
        }
        // Single selection: the previous button's Select highlight is hidden before this one's is
        // shown; index and button are captured per clone.
        button.gameObject.AddChildComponentMouseClick(() =>
        {
            if (m_curSelect != null)
            {
                m_curSelect.transform.FindComponent<UISprite>("Select").gameObject.SetActive(false);
            }
            m_curSelect = button;
            m_curSelectIndex = index;
            m_playButton.isEnabled = true;
            selectImg.gameObject.SetActive(true);
        });
    }
}
