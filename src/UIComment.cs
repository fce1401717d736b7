/*
 * Runs a bottom-anchored five-star rating popup. Star taps store the chosen index and light that
 * star and every star before it. Once a star is chosen, OK disables itself, logs the rating, and
 * after half a second hides the stars and stamps a start time. OnUpdate then shows a loading
 * spinner for the first second and a completion mark until second two, and it closes the popup
 * after second three. OnShow resets this state for the next showing.
 */
using System;
using System.Collections.Generic;
using BaseDefine;
using GameData;
using UnityEngine;
public class UIComment : UIWindow
{
    private UILabel m_commentInfo;
    private UISprite m_loading;
    private UISprite m_complete;
    private UISprite m_loadingBg;
    private Transform m_starsTran;
    private List<UIButton> m_stars;
    /// <summary>
    /// 0-based star index, -1 until a star is tapped; OK does nothing while it is -1.
    /// </summary>
    private int m_index = -1;
    private float m_startTime;
    /// <summary>
    /// Becomes true once the half-second delay after OK has run. It blocks repeat OK taps and
    /// starts the timed sequence in OnUpdate.
    /// </summary>
    private bool m_click = false;

    public UIComment()
    {
    }
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }
    public override void OnCreate()
    {
        base.OnCreate();

        m_commentInfo = GetChildComponent<UILabel>("CommentInfoTxt");
        m_loading = GetChildComponent<UISprite>("Loading");
        m_complete = GetChildComponent<UISprite>("Complete");
        m_starsTran = GetChildComponent<Transform>("Comment");
        m_loadingBg = GetChildComponent<UISprite>("LoadingBg");
        m_stars = new List<UIButton>();
        for (int i = 0; i < 5; i++)
        {
            m_stars.Add(this.GetChildComponent<UIButton>("Star" + (i + 1)));
            AddChildComponentMouseClick("Star" + (i + 1),OnStarClick);
        }

        AddChildComponentMouseClick("OKBtn", () =>
        {
            if (m_index == -1)
            {
                return;
            }
            if (m_click)
            {
                return;
            }
            this.GetChildComponent<UIButton>("OKBtn").isEnabled = false;
            // Only a five-star rating (index 4) sets NeedPopRate to 1; both branches show the same
            // text.
            if (m_index == 4)
            {
                m_commentInfo.text = Localization.Get("UICommentInfo2");
                DB.SetInt("NeedPopRate", 1);
            }
            else
            {
                m_commentInfo.text = Localization.Get("UICommentInfo2");
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Rate Stars" + (m_index + 1), 1);
            }
            // The delay keeps the stars visible for half a second before the timed sequence
            // starts.
            Timer.AddDelayFunc(0.5f, () =>
            {
                m_startTime = Timer.GetSysTimeSinceStartUp();
                m_click = true;
                m_starsTran.gameObject.SetActive(false);
            });
        });
    }

    void OnStarClick()
    {
        // IndexOf gives 0 to 4 for the tapped star. For example, tapping Star3 gives 2, which
        // lights stars 0 to 2 and dims stars 3 and 4.
        m_index = m_stars.IndexOf(UIButton.current);
        for (int i = 0; i < 5; i++)
        {
            if (i <= m_index)
            {
                m_stars[i].normalSprite = "starComment";
            }
            else
            {
                m_stars[i].normalSprite = "starComment1";
            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_click)
        {
            // Between seconds 2 and 3 no branch matches, so the completion mark stays up. Setting
            // m_startTime to -1 keeps all three branches from firing again.
            if (Timer.GetSysTimeSinceStartUp() - m_startTime < 1 && m_startTime > 0)
            {
                m_loadingBg.gameObject.SetActive(true);
                m_loading.gameObject.SetActive(true);
            }
            else if (Timer.GetSysTimeSinceStartUp() - m_startTime < 2 && m_startTime > 0)
            {
                m_loading.gameObject.SetActive(false);
                m_loadingBg.gameObject.SetActive(false); 
                m_complete.gameObject.SetActive(true);
            }
            else if (Timer.GetSysTimeSinceStartUp() - m_startTime > 3 && m_startTime > 0)
            {
                Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
                m_startTime = -1;
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("BoardIn");
        }
        m_click = false;
        m_commentInfo.text = Localization.Get("UICommentInfo1");
        m_loading.gameObject.SetActive(false);
        m_loadingBg.gameObject.SetActive(false);
        m_complete.gameObject.SetActive(false);
        m_starsTran.gameObject.SetActive(true);

        for (int i = 0; i < 5; i++)
        {
            m_stars[i].isEnabled = true;
        }
        m_index = -1;
        this.GetChildComponent<UIButton>("OKBtn").isEnabled = true;
    }
}
