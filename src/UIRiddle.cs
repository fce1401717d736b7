/*
 * Drives the riddle screen: three sub-level buttons for the current stage, their passed versions
 * with key sprites, a star progress bar, and a reward box whose board, sprites and tweens follow
 * RiddleManager's LevelState for that stage. OnCreate binds child widgets and registers
 * OnPassCurrentLevel with RiddleManager, which records the just-passed sub-level in m_passedLevel.
 * When the window is shown again, Refresh compares the stored m_state with the new state to decide
 * whether to play the pass and box-open animations. OnUpdate keeps the countdown text live only
 * while Refresh has found the box OPENING.
 */
using System;
using UnityEngine;

public class UIRiddle : UIWindow
{

	private UIButton[] m_stageBtn = new UIButton[3];
	private UIButton[] m_passedStages = new UIButton[3];
	private UISprite[] m_passedStars = new UISprite[3];
	private UIButton m_openBoxBtn;
	private UISprite m_progressImg;
	private UISprite m_boxTopBg;
	private UISprite m_boxBottomBg;
	private UISprite m_timeImg;
	private UISprite m_boxEmptyImg;
	private UILabel m_progressTxt;
	private UILabel m_titleTxt;
	private UILabel m_hintTxt;
	private TimeNumber m_openBoxTimeTxt;

	private Transform m_openBoard;
	private Transform m_openingBoard;
	private Transform m_getBoard;
	private Transform m_stageButtonsTrans;
	private Transform m_passedStagesTrans;
	private Transform m_boxLight;
	private Transform m_ftuePointer;
	private Transform m_obtainItem;
	private Transform m_countDownEffect;

    /// <summary>
    /// Each key sprite's localScale, read in OnCreate and put back after MakePixelPerfect in
    /// Refresh.
    /// </summary>
    private Vector3[] m_passedStarsScale = new Vector3[3];

    /// <summary>
    /// Per-sub-level tweens on the "StageNTrans" objects, played by StartStageAnim when a sub-level
    /// has just been passed.
    /// </summary>
    private TweenPosition[] m_tpBtns = new TweenPosition[3];
	private TweenScale[] m_tsBtns = new TweenScale[3];
	private TweenPosition m_openBoxAnim;
	private TweenPosition m_openBoxBtnAnim;
	private TweenPosition m_reduceTimeBtnAnim;
	/// <summary>
	/// 1-based number of the sub-level just passed, written by the RiddleManager callback; -1 means
	/// no pass animation is pending. It is cleared when the pass animation ends and in OnHide.
	/// </summary>
	private int m_passedLevel = -1;
	/// <summary>
	/// Set only by Refresh, and only for the OPENING state; OnUpdate polls the countdown each frame
	/// while it is true.
	/// </summary>
	private bool m_isUpdateTime;
	private UIRiddleBottom m_uiBottom;
	/// <summary>
	/// Level state from the previous Refresh (or RefreshFirstIn); Refresh compares it with the new
	/// state to detect the change into CAN_OPEN.
	/// </summary>
	private RiddleManager.LevelState m_state;

	public UIRiddle()
	{
	}

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Top;
	}

	public override void OnCreate()
	{
		base.OnCreate();

		// Scales the whole window by screen height against a 1136-pixel layout, e.g. a height of
		// 568 gives 0.5.
		var scale = BaseApplication.BaseSingleton.Height / 1136f;
		mUIObject.transform.localScale = new Vector3(scale, scale, scale);

		for (int i = 0; i < 3; i++)
		{
			m_stageBtn[i] = GetChildComponent<UIButton>("Stage" + (i + 1) + "Btn");
			m_stageBtn[i].isEnabled = false;
			// Copies the loop variable so each click closure keeps its own index.
			int index = i;
			UIToolkits.AddChildComponentMouseClick(m_stageBtn[i].gameObject, () => { OnStageBtn(index); });
			m_passedStages[i] = GetChildComponent<UIButton>("Passed" + (i + 1));
			m_passedStars[i] = GetChildComponent<UISprite>("PassedStar" + (i + 1));
            m_passedStarsScale[i] = m_passedStars[i].transform.localScale;
            UIToolkits.AddChildComponentMouseClick(m_passedStages[i].gameObject, () => { OnStageBtn(index); });
			m_tpBtns[i] = GetChildComponent<TweenPosition>("Stage" + (i + 1) + "Trans");
			m_tsBtns[i] = GetChildComponent<TweenScale>("Stage" + (i + 1) + "Trans");
		}
		m_openBoxBtn = GetChildComponent<UIButton>("OpenBoxBtn");
		m_progressImg = GetChildComponent<UISprite>("Progress");
		m_progressTxt = GetChildComponent<UILabel>("ProgressTxt");
		m_hintTxt = GetChildComponent<UILabel>("Hint");
		m_titleTxt = GetChildComponent<UILabel>("HeadTitle");
		m_openBoxTimeTxt = GetChildComponent<TimeNumber>("OpenBoxTimeTxt");
		m_boxLight = GetChildComponent<Transform>("BoxLight");

		m_openBoard = GetChildComponent<Transform>("OpenBoard");
		m_getBoard = GetChildComponent<Transform>("GetBoard");
		m_openingBoard = GetChildComponent<Transform>("OpeningBoard");
		m_boxTopBg = GetChildComponent<UISprite>("BoxTopBg");
		m_boxBottomBg = GetChildComponent<UISprite>("BoxBottomBg");
		m_stageButtonsTrans = GetChildComponent<Transform>("StageButtons");
		m_passedStagesTrans = GetChildComponent<Transform>("PassedStages");
		m_timeImg = GetChildComponent<UISprite>("ProgressTime");
		m_boxEmptyImg = GetChildComponent<UISprite>("BoxEmptyImg");
		m_ftuePointer = GetChildComponent<Transform>("FTUEPointer");
		m_obtainItem = GetChildComponent<Transform>("ObtainItem");

		m_openBoxAnim = GetChildComponent<TweenPosition>("OpenBoxAnim");
		m_openBoxBtnAnim = GetChildComponent<TweenPosition>("OpenBoxBtn");
		m_reduceTimeBtnAnim = GetChildComponent<TweenPosition>("ReduceTimeBtn");
		m_countDownEffect = GetChildComponent<Transform>("CountDownEffect");

		AddChildComponentMouseClick("CloseBtn", OnClose);
		AddChildComponentMouseClick("OpenBoxBtn", OnOpenBox);
		AddChildComponentMouseClick("GetRewardBtn", OnGetReward);
		AddChildComponentMouseClick("ReduceTimeBtn", OnReduceTime);

		m_uiBottom = UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>();

		// Assignment replaces any earlier handler, so only this window gets the pass notification.
		RiddleManager.Singleton.OnPassCurrentLevel = OnPassCurrentLevel;

		mUIObject.transform.Find("Body/CloseBtn").localPosition -= new Vector3(45f, 10f, 0f);
	}

	public override void OnShow()
	{
		base.OnShow();
		// With no pending pass, the stored state and box tweens are reset from the current state.
		// After a pass they are kept, so Refresh can see the change and animate it.
		if (m_passedLevel == -1)
			RefreshFirstIn();
		m_obtainItem.gameObject.SetActive(false);
		m_countDownEffect.gameObject.SetActive(false);
		// Puts every stage tween back at its start and stops it, so a pass animation interrupted
		// by hiding does not resume.
		for (int i = 0; i < 3; i++)
		{
			m_tpBtns[i].ResetToBeginning();
			m_tsBtns[i].ResetToBeginning();

			m_tpBtns[i].enabled = false;
			m_tsBtns[i].enabled = false;
		}
		GlobalVars.CurAppFlow = TAppFlow.RiddleScreen;
		if (MapController.Instance != null)
		{
			MapController.Instance.OpenFog(false, false);
		}

		m_uiBottom.ShowWindow();

		if (HudManager.Instance != null)
			HudManager.Instance.HideAllItem(false);

		Refresh();
		// Clears the dark overlay that the stage-click and reduce-time handlers turn on before
		// opening popups.
		m_uiBottom.ShowDark(false);
	}

	public override void OnHide()
	{
		base.OnHide();

		m_uiBottom.HideWindow(true);

		// Drops any pending pass animation, so the next OnShow starts from RefreshFirstIn.
		m_passedLevel = -1;
		GlobalVars.CurAppFlow = TAppFlow.Map;
		MapController.Instance.Show();
		HudManager.Instance.ShowMapItems();
		RiddleManager.Singleton.RefreshStages();
	}
	public override void OnUpdate()
	{
		base.OnUpdate();
		if(m_isUpdateTime)
		{
			int leftTime = RiddleManager.Singleton.GetCountDownLeftTime();
			m_openBoxTimeTxt.SetSecond(leftTime);
		}
	}
	void OnClose()
	{
		HideWindow(true);
	}
	void OnStageBtn(int index)
	{
		// The sub-level number passed on is 1-based, while the button index is 0-based.
		RiddleManager.Singleton.EnterSubLevel(index + 1);

        if (RiddleManager.Singleton.IsTestMode())
        {
			// Flat index into the stored stars across all stages. For example, if SUB_LEVEL_COUNT
			// is 3, stage 2 and button index 1 give (2-1)*3+1 = 4.
			var starIndex = (RiddleManager.Singleton.CurStageNum - 1) * RiddleManager.SUB_LEVEL_COUNT + index;
			// In test mode the sub-level is passed at once, with the stored stars plus 10, and the
			// screen is redrawn without opening any popup.
			RiddleManager.Singleton.PassCurrentSubLevel(LocalUser.Current.RiddleStars[starIndex] + 10, 99999);
            Refresh();
        }
		else
		{
            m_uiBottom.ShowDark(true);
            // With no hearts the stage info popup is skipped, and the no-hearts window opens with
            // -1 as the clicked stage.
            if (HeartManager.HeartCount == 0)
            {
				UINoMoreHearts.ClickedStageNumber = -1;
				BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
				return;
            }
			UIStageInfo uiStageInfo = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
			LoginState.Instance.PopUpWindow(uiStageInfo);
		}
	}
	void OnOpenBox()
	{
		// The screen is redrawn and the effect played only when RiddleManager reports that the box
		// actually opened.
		if (RiddleManager.Singleton.OpenCurrentBox())
		{
			Refresh();
			OpenBoxEffect();
		}
	}
	void OnGetReward()
	{
		var ui = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
		ui.SetRewards(RiddleManager.Singleton.GetNextBoxRewards());
		LoginState.Instance.PopUpSubWindow(ui);
	}
	void OnReduceTime()
	{
		m_uiBottom.ShowDark(true);
		LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleReduceTime>());
	}

	void RefreshFirstIn()
	{
		int curStageNum = RiddleManager.Singleton.CurStageNum;
		m_state = RiddleManager.Singleton.GetLevelState(curStageNum);
		// Snaps the box tweens to their end positions if the box is already openable or opening,
		// otherwise to their start positions, without playing them.
		if (m_state == RiddleManager.LevelState.CAN_OPEN || m_state == RiddleManager.LevelState.OPENING)
			SetButtonAnimState(true);
		else
			SetButtonAnimState(false);
	}

	void SetButtonAnimState(bool isEnd)
	{
		// Stops all three tweens and rewinds them forward before placing them by hand, so no
		// half-run tween keeps moving the transforms.
		m_openBoxAnim.enabled = false;
		m_openBoxBtnAnim.enabled = false;
		m_reduceTimeBtnAnim.enabled = false;
		m_openBoxAnim.direction = AnimationOrTween.Direction.Forward;
		m_openBoxAnim.ResetToBeginning();
		m_openBoxBtnAnim.direction = AnimationOrTween.Direction.Forward;
		m_openBoxBtnAnim.ResetToBeginning();
		m_reduceTimeBtnAnim.direction = AnimationOrTween.Direction.Forward;
		m_reduceTimeBtnAnim.ResetToBeginning();
		if (isEnd)
		{
			m_openBoxAnim.transform.localPosition = m_openBoxAnim.to;
			m_openBoxBtnAnim.transform.localPosition = m_openBoxBtnAnim.to;
			m_reduceTimeBtnAnim.transform.localPosition = m_reduceTimeBtnAnim.to;
		}
		else
		{
			m_openBoxAnim.transform.localPosition = m_openBoxAnim.from;
			m_openBoxBtnAnim.transform.localPosition = m_openBoxBtnAnim.from;
			m_reduceTimeBtnAnim.transform.localPosition = m_reduceTimeBtnAnim.from;
		}
	}

	public void RefreshButtonState()
	{
		// RiddleProgress for the current stage is the index of the next unpassed sub-level; the
		// pointer is placed only when it names one of the three buttons (0 to 2).
		var id = LocalUser.Current.RiddleProgress[RiddleManager.Singleton.CurStageNum - 1];
		if (id >= 0 && id < m_stageBtn.Length)
		{
			// Passing false shows the pointer even while the FTUE window is visible.
			StageButtonGuild(m_stageBtn[id], false);
		}
	}

	public void Refresh()
	{
		if (RiddleManager.Singleton == null)
		{
			Debug.LogError("RiddleManager.Singleton == null");
			return;
		}
		// The pointer is hidden first; the sub-level loop or RefreshOpenGuild may show it again
		// further down.
		m_ftuePointer.gameObject.SetActive(false);
		int curStageNum = RiddleManager.Singleton.CurStageNum;
		RiddleManager.LevelState levelState = RiddleManager.Singleton.GetLevelState(curStageNum);
		m_openingBoard.gameObject.SetActive(false);
		m_openBoard.gameObject.SetActive(false);
		m_getBoard.gameObject.SetActive(false);

		if (levelState == RiddleManager.LevelState.CAN_OPEN)
			m_openBoxBtn.defaultColor = Color.white;
		else
			m_openBoxBtn.defaultColor = NGUIMath.HexToColor(0x7F7F7FFF);
		// States ordered at or before CAN_OPEN show the open board; OPENING and CAN_GET each have
		// their own board, and any other state shows none.
		if (levelState.ToInt() <= RiddleManager.LevelState.CAN_OPEN.ToInt())
			m_openBoard.gameObject.SetActive(true);
		else if (levelState == RiddleManager.LevelState.OPENING)
			m_openingBoard.gameObject.SetActive(true);
		else if (levelState == RiddleManager.LevelState.CAN_GET)
			m_getBoard.gameObject.SetActive(true);
		if (levelState == RiddleManager.LevelState.CAN_OPEN || levelState == RiddleManager.LevelState.OPENING)
		{
			m_stageButtonsTrans.LocalPositionY(0f);
			m_passedStagesTrans.LocalPositionY(0f);
			ShowPassedLight(true);
		}
		else if (levelState == RiddleManager.LevelState.EMPTY)
		{
			// The empty box leaves room, so both button rows move up 65 units and the passed-stage
			// lights go off.
			m_stageButtonsTrans.LocalPositionY(65f);
			m_passedStagesTrans.LocalPositionY(65f);
			ShowPassedLight(false);
		}
		else
		{
			m_stageButtonsTrans.LocalPositionY(0f);
			m_passedStagesTrans.LocalPositionY(0f);
			ShowPassedLight(true);
		}

		// While a pass animation is pending, the box light is left alone; PlayButtonAnim switches
		// it on when the box tween finishes.
		if (m_passedLevel == -1)
			m_boxLight.gameObject.SetActive(levelState >= RiddleManager.LevelState.CAN_OPEN && levelState < RiddleManager.LevelState.EMPTY);

		m_boxTopBg.gameObject.SetActive(levelState != RiddleManager.LevelState.CAN_GET && levelState != RiddleManager.LevelState.EMPTY);
		m_boxBottomBg.gameObject.SetActive(levelState != RiddleManager.LevelState.EMPTY);
		m_boxEmptyImg.gameObject.SetActive(levelState == RiddleManager.LevelState.EMPTY);

		// In CAN_GET both button rows are hidden, leaving only the reward board.
		var active = levelState != RiddleManager.LevelState.CAN_GET;
		m_stageButtonsTrans.gameObject.SetActive(active);
		m_passedStagesTrans.gameObject.SetActive(active);
		bool willStart = false;

		for (int i = 0; i < m_stageBtn.Length; i++)
		{
			// The just-passed sub-level still shows its active button, and StartStageAnim swaps in
			// the passed version once the tween ends.
			if (m_passedLevel != -1 && m_passedLevel - 1 == i)
			{
				m_stageBtn[i].gameObject.SetActive(true);
				m_passedStages[i].gameObject.SetActive(false);
				// The box animation waits for the stage animation only when this pass moved the
				// state into CAN_OPEN.
				if (m_state != RiddleManager.LevelState.CAN_OPEN && levelState == RiddleManager.LevelState.CAN_OPEN)
					willStart = true;
				StartStageAnim(i, willStart);
			}
			else if (LocalUser.Current.RiddleProgress[curStageNum - 1] > i)
			{
				m_stageBtn[i].gameObject.SetActive(false);
				m_passedStages[i].gameObject.SetActive(true);
			}
			else if (LocalUser.Current.RiddleProgress[curStageNum - 1] == i)
			{
				m_stageBtn[i].gameObject.SetActive(true);
				m_stageBtn[i].isEnabled = true;
				m_passedStages[i].gameObject.SetActive(false);
				StageButtonGuild(m_stageBtn[i]);
			}
			else
			{
				m_stageBtn[i].gameObject.SetActive(true);
				m_stageBtn[i].isEnabled = false;
				m_passedStages[i].gameObject.SetActive(false);
			}
		}

		// A change into CAN_OPEN without a pass animation, e.g. on returning from another window,
		// plays the box tweens right away. States other than CAN_OPEN and OPENING rewind them.
		if (!willStart && m_state != RiddleManager.LevelState.CAN_OPEN && levelState == RiddleManager.LevelState.CAN_OPEN)
		{
			SetButtonAnimState(false);
			PlayButtonAnim();
		}
		else if (levelState != RiddleManager.LevelState.CAN_OPEN && 
			levelState != RiddleManager.LevelState.OPENING)
		{
			SetButtonAnimState(false);
		}

		var curProgress = LocalUser.Current.TotalStar;
		var totalProgress = RiddleManager.Singleton.GetTotalStar();
		// Fill is the ratio of the user's stars to all stars, e.g. 12 of 36 gives about 0.33 and
		// the text "12/36".
		m_progressImg.fillAmount = curProgress / (float)totalProgress;
		m_progressTxt.text = string.Format("{0}/{1}", curProgress, totalProgress);

		if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
			m_titleTxt.text = string.Format(Localization.Get("Riddle"), StringHelper.GetChineseNumber(curStageNum));
		else
			m_titleTxt.text = string.Format(Localization.Get("Riddle"), curStageNum);

		// The hint is picked in order: first whether the third sub-level has stars, then whether
		// stars are still missing, then the box state.
		if (RiddleManager.Singleton.GetCurStageStar(3) == 0)
			m_hintTxt.text = Localization.Get("UIRiddleHint");
		else if (curProgress < totalProgress)
			m_hintTxt.text = Localization.Get("UIRiddleHint2");
		else if (levelState == RiddleManager.LevelState.OPENING)
			m_hintTxt.text = Localization.Get("UIRiddleHint3");
		else if (levelState == RiddleManager.LevelState.CAN_OPEN)
			m_hintTxt.text = Localization.Get("UIRiddleHint4");
		else if (levelState == RiddleManager.LevelState.CAN_GET)
			m_hintTxt.text = Localization.Get("UIRiddleHint5");
		else
			m_hintTxt.text = Localization.Get("UIRiddleHint6");

		var type = RiddleManager.Singleton.GetCurrentBoxType();
		m_boxTopBg.spriteName = "Box_head_" + type.ToString();
		m_boxBottomBg.spriteName = "Box_body_" + type.ToString();

		m_isUpdateTime = false;
		if (levelState == RiddleManager.LevelState.OPENING)
		{
			m_isUpdateTime = true;
			// Set once per Refresh, not per frame: for example, 1800 of 3600 seconds left gives a
			// half-full bar.
			m_timeImg.fillAmount = RiddleManager.Singleton.GetCountDownLeftTime() / (float)RiddleManager.Singleton.GetCurStageTotalCountDown();
		}

		m_uiBottom.RefreshStar();

		if (RiddleManager.Singleton.GetCurStageStar(1) == 0)
		{
			m_passedStars[0].gameObject.SetActive(false);
		}
		else
		{
            m_passedStars[0].gameObject.SetActive(true);
            m_passedStars[0].spriteName = string.Format("Box_Key3_{0}h", RiddleManager.Singleton.GetCurStageStar(1));
        }

		if (RiddleManager.Singleton.GetCurStageStar(2) == 0)
		{
			m_passedStars[1].gameObject.SetActive(false);
		}
		else
		{
			m_passedStars[1].gameObject.SetActive(true);
			m_passedStars[1].spriteName = string.Format("box_key2_{0}h", RiddleManager.Singleton.GetCurStageStar(2));
		}

		if (RiddleManager.Singleton.GetCurStageStar(3) == 0)
		{
			m_passedStars[2].gameObject.SetActive(false);
		}
		else
		{
			m_passedStars[2].gameObject.SetActive(true);
			m_passedStars[2].spriteName = string.Format("Box_Key3_{0}h", RiddleManager.Singleton.GetCurStageStar(3));
		}

        // MakePixelPerfect resizes the sprite for its new sprite name, and the cached scale is
        // then put back so the keys keep their layout size.
        for (var i = 0; i < m_passedStars.Length; i++)
        {
            m_passedStars[i].MakePixelPerfect();
            m_passedStars[i].transform.localScale = m_passedStarsScale[i];
        }

        // Runs after the loop, so the one-time open-box pointer takes the place of the
        // stage-button pointer.
        RefreshOpenGuild(levelState);
		// Saved as the previous state for the next Refresh's change check.
		m_state = levelState;
	}

	public static void Back()
	{
		UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowDark(false);
	}
	public static void DarkScreen()
	{
		UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowDark(true);
	}

	private void OnPassCurrentLevel(int subLevel)
	{
		m_passedLevel = subLevel;
	}

	private void StartStageAnim(int index, bool isOpenBox)
	{
		m_tpBtns[index].enabled = true;
		m_tsBtns[index].enabled = true;
		// After one position-tween duration, the stage tweens rewind, the passed button replaces
		// the active one, and the pending pass is cleared before the box tweens may start.
		Timer.AddDelayFunc(m_tpBtns[index].duration, () =>
		{
			m_tpBtns[index].ResetToBeginning();
			m_tsBtns[index].ResetToBeginning();

			m_stageBtn[index].gameObject.SetActive(false);
			m_passedStages[index].gameObject.SetActive(true);
			m_passedLevel = -1;
			if (isOpenBox)
				PlayButtonAnim();
		});
	}

	void PlayButtonAnim()
	{
		// The box tween always plays. Each button tween plays only if its board is visible;
		// otherwise the button is snapped to its end position.
		m_openBoxAnim.enabled = true;

		if (m_openBoard.gameObject.activeSelf) {
			m_openBoxBtnAnim.enabled = true;
		}
		else
			m_openBoxBtnAnim.transform.localPosition = m_openBoxBtnAnim.to;

		if (m_openingBoard.gameObject.activeSelf) {
			m_reduceTimeBtnAnim.enabled = true;
		}
		else
			m_reduceTimeBtnAnim.transform.localPosition = m_reduceTimeBtnAnim.to;

		// Set replaces any earlier finish handlers, so repeated plays do not stack light
		// callbacks.
		EventDelegate.Set(m_openBoxAnim.onFinished, () =>
		{	
			m_boxLight.gameObject.SetActive(true);
		});

	}

	private void ShowPassedLight(bool b)
	{
		for (var i = 0; i < m_passedStages.Length; i++)
		{
			m_passedStages[i].transform.Find("Light").gameObject.SetActive(b);
		}
	}

	private void RefreshOpenGuild(RiddleManager.LevelState state)
	{
		var key = "UIRiddleFirstPassStage";
		// Shown at most once, as the stored key blocks later calls: when the box can open and all
		// three sub-levels of the current stage have stars, the pointer moves to the open-box
		// button.
		if (state == RiddleManager.LevelState.CAN_OPEN && !DB.HasKey(key))
		{
			int star1, star2, star3;

			RiddleManager.Singleton.GetSubLevelStar(RiddleManager.Singleton.CurStageNum, out star1, out star2, out star3);
			if (star1 > 0 && star2 > 0 && star3 > 0)
			{
				m_ftuePointer.position = m_openBoxBtn.transform.position;
				m_ftuePointer.gameObject.SetActive(true);
				DB.SetInt(key, 1);
			}
		}
	}

	private void StageButtonGuild(UIButton button, bool ignoreFTUE = true)
	{
		// By default the pointer is not shown while the FTUE window is visible, so the two guides
		// do not overlap.
		if (ignoreFTUE && UIWindowManager.Singleton.IsVisible<UIFTUE>())
			return;
		m_ftuePointer.position = button.transform.position;
		m_ftuePointer.gameObject.SetActive(true);
	}

	public void RefreshButtonGuild()
	{
		var id = LocalUser.Current.RiddleProgress[RiddleManager.Singleton.CurStageNum - 1];
		if (id >= 0 && id < m_stageBtn.Length)
		{
			StageButtonGuild(m_stageBtn[id], false);
		}
	}

	public void OpenBoxEffect()
	{
		if (RiddleManager.Singleton.GetCountDownLeftTime() > 0)
		{
			// Turning the objects off and then on restarts their effects each time the box opens.
			// The obtained-item effect follows half a second later, and only while countdown time
			// remains.
			m_countDownEffect.gameObject.SetActive(false);
			m_countDownEffect.gameObject.SetActive(true);
			Timer.AddDelayFunc(0.5f, () =>
			{
				m_obtainItem.gameObject.SetActive(false);
				m_obtainItem.gameObject.SetActive(true);
			});
		}
	}
}
