/*
 * Drives the top bar of the challenge game screen: moves left, score, up to four collection
 * targets, rank and round, and up to three pet slots with charge bars and tips. OnCreate looks up
 * the child widgets by name once. OnShow lays out the targets for the current stage, writes their
 * positions to GameLogic, sets up the pet slots and schedules ShowEffectPlayOver for after the
 * window's slide-in tween. During play, callers push changes through OnChangeStep,
 * OnChangeProgress, SetChallengeScore, RefreshTarget and the pet methods, while OnUpdate counts
 * the shown score toward its target and swings the collect board.
 */
using System;

using UnityEngine;
using System.Linq;
using CloudEnum;
using UIEnum;
using FinalEnum;
using StageManagerEnum;


/// <summary>
/// A window anchored to the top of the game camera. The arrays below are indexed by target slot 0
/// to 3 or by pet slot 0 to 2, matching the two loops in OnCreate.
/// </summary>
public class UIGameChallengeHead : UIWindow
{ 
    /// <summary>
    /// Per target, how many items count as collected. Each shown number is CollectCount minus this
    /// value, and reaching CollectCount switches the slot to its finished look. This class only
    /// reads it.
    /// </summary>
    public int[] m_collectCountToShow = new int[4];

    public UISprite[]  m_collectSprite = new UISprite[4];
    public NumberDrawer[] m_collectNum = new NumberDrawer[4];
    private UnityEngine.Animation[] m_collectAnim = new UnityEngine.Animation[4];
    private UnityEngine.Animation[] m_petCollectAnim = new UnityEngine.Animation[3];
    /// <summary>
    /// Check-mark sprites, one per target. They are shown when a target is finished and hidden
    /// while it is still open.
    /// </summary>
    private UISprite[] m_collectstateSprite = new UISprite[4];

    /// <summary>
    /// Per slot, a pet button and an empty-slot button are alternatives. OnShow shows the pet's
    /// parent object when a pet is chosen and the slot button otherwise.
    /// </summary>
    private UIButton[] m_pets = new UIButton[3];
    private UIButton[] m_petSlots = new UIButton[3];
    /// <summary>
    /// Charge bars. RefreshPetCollectPorgress fills them from 0 to 1 and ClearPetProgress zeroes
    /// them.
    /// </summary>
    private UISprite[] m_progress = new UISprite[3];
    private UISprite[] m_petCollectImgs = new UISprite[3];

    private GameObject m_collectBoard;
    /// <summary>
    /// World positions of the target icons and, below, of the moves number. ShowEffectPlayOver
    /// captures them after the slide-in has ended, so they hold final values only after that call.
    /// </summary>
    public Vector3[] collectTargetPosition = new Vector3[4];
    public Vector3 m_movePos;
    private TweenScale m_tipScale;
    public NumberDrawer m_moveStep;
    private UILabel m_rankChange;
    private UILabel m_roundLabel;
    private NumberDrawer m_scoreDrawer;
    /// <summary>
    /// True while a pet tip or slot tip is open. The tip handlers set it and HideTip clears it.
    /// </summary>
    public bool IsPopTip;

    private UIButton m_debugBtn;

    private Animation m_stepChangeAnim;
    private Animation m_scoreChangeAnim;
    /// <summary>
    /// Warning effect, active while 1 to 5 moves remain during play (see OnChangeStep).
    /// </summary>
    private GameObject m_hurryStepParticle;

    // 当前显示的分数
    private int m_currentScore;
    // 刷新的目标分数
    private int m_targetScore;

    // 下面是之前saga糖果里围绕瓶颈中的位置旋转的东西
    private float m_bottleRotZ;
    /// <summary>
    /// Angular speed of the collect board in degrees per second. AddBottleImpact pushes it and
    /// OnUpdate damps it.
    /// </summary>
    private float m_bottleRotSpeed;

    /// <summary>
    /// Moves count from the previous OnChangeStep call. It lets the low-moves tip fire only on the
    /// exact step from 6 to 5. Reset sets it to 0.
    /// </summary>
    private int m_lastStep;
    /// <summary>
    /// True after Reset until the next ShowEffectPlayOver. While it is true, OnShow keeps the
    /// target numbers hidden and a tween reveals them later.
    /// </summary>
    private bool m_playTargetAnim;

    /// <summary>
    /// Score last written to m_scoreDrawer, used to throttle redraws in OnUpdate.
    /// </summary>
    private int m_lastChangeScore;

    public UIGameChallengeHead()
    {
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    /// <summary>
    /// Sets one target's number to the remaining count. Once the count to show reaches the stage's
    /// CollectCount, the number is hidden, the icon is set to full scale, and two tweens run in a
    /// chain: CollectFinishedTarget on the icon, then CollectFinished on the check sprite, which
    /// becomes active when it ends. Otherwise the icon's bump animation restarts from the
    /// beginning. Example: CollectCount 20 with 15 counted shows 5, and at 20 the finish chain
    /// runs. collectIndex must be 0 to 3.
    /// </summary>
    public void PlayCollectAnim(int collectIndex)
    {
        m_collectNum[collectIndex].SetNumberRapid( GlobalVars.CurStageData.CollectCount[collectIndex] - m_collectCountToShow[collectIndex]);
        if (m_collectCountToShow[collectIndex] >= GlobalVars.CurStageData.CollectCount[collectIndex])
        {
            // Local copy captured by the nested lambdas so they keep this slot index.
            int tmpCollectIndex = collectIndex;
            // 收满之后显示四个大的对勾
            m_collectNum[tmpCollectIndex].SetEnable(false);
            m_collectSprite[tmpCollectIndex].transform.localScale = Vector3.one;
            FlyEffectManager.Singleton.AddTweenerAnim("CollectFinishedTarget", m_collectSprite[tmpCollectIndex].transform, delegate
            {
                m_collectSprite[tmpCollectIndex].gameObject.SetActive(true);
                FlyEffectManager.Singleton.AddTweenerAnim("CollectFinished", m_collectstateSprite[tmpCollectIndex].transform, () => { m_collectstateSprite[tmpCollectIndex].gameObject.SetActive(true); });
            });
        }
        else
        {
            m_collectAnim[collectIndex].Rewind();
            m_collectAnim[collectIndex].Play();
        }
    }

    /// <summary>
    /// Finds every child widget by name once and wires the click handlers. The other methods use
    /// these references without null checks, so the lookups here must succeed.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("EditorBtn", OnEditStageClicked);
        // Tapping the board adds a push of 10 to its swing.
        AddChildComponentMouseClick("Bottle", delegate() {
            AddBottleImpact(10);
        });

        m_hurryStepParticle = UIToolkits.FindChild(mUIObject.transform, "Effect_HurryStep").gameObject;
        // Starts hidden; OnChangeStep turns it on when few moves remain.
        m_hurryStepParticle.SetActive(false);

        m_collectBoard = UIToolkits.FindChild(mUIObject.transform, "CollectBoard").gameObject;
        m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
        m_scoreChangeAnim = m_scoreDrawer.GetComponent<Animation>();

        m_rankChange = GetChildComponent<UILabel>("RankChange");
        m_roundLabel = GetChildComponent<UILabel>("RoundLabel");
        m_tipScale = GetChildComponent<TweenScale>("UITip");

        for (int i = 0; i < 4; i++ )
        {
            m_collectSprite[i] = GetChildComponent<UISprite>("Collect" + i);
            m_collectNum[i] = GetChildComponent<NumberDrawer>("Collect" + i + "Num");
            m_collectstateSprite[i] = GetChildComponent<UISprite>("Collect" + i + "State");
            m_collectAnim[i] = m_collectSprite[i].GetComponent<Animation>();

        }

        for (int i = 0; i < 3; i++)
        {
            m_pets[i] = GetChildComponent<UIButton>("PetImg" + (i + 1));
            m_petSlots[i] = GetChildComponent<UIButton>("PetSlot" + (i + 1));
            m_petCollectAnim[i] = GetChildComponent<UnityEngine.Animation>("PetImg" + (i+1));
            m_progress[i] = GetChildComponent<UISprite>("Progress" + (i + 1));
            m_petCollectImgs[i] = GetChildComponent<UISprite>("CollectImg" + (i + 1));

            // Charge bars start empty.
            m_progress[i].fillAmount = 0;

            // Per-iteration copy. The for variable is shared across iterations, so capturing i
            // directly would give every handler the final value 3.
            int tmp = i;

            // Pet tap shows the scaling tip under that pet with the skill description and the
            // pet's current charge text. The x position is fixed per slot, and the tip sits lower
            // than the empty-slot tip.
            AddChildComponentMouseClick("PetImg" + (i + 1), delegate {
                Vector3 tipPos = Vector3.zero;
                string tip1;
                string tip2;
                PetEnum currPet = PetManager.Singleton.PetsUsedInChallenge[tmp];
                PetManager.Singleton.GetPetSkillDescription(currPet,out tip1,out tip2);
                if(tmp == 0)
                {
                    tipPos = new Vector3(-53.2f, -263.2f, 0);
                }
                if (tmp == 1)
                {
                    tipPos = new Vector3(27.6f, -263.2f, 0);
                }
                if (tmp == 2)
                {
                    tipPos = new Vector3(106.35f, -263.2f, 0);
                }
                m_tipScale.gameObject.SetActive(true);
                m_tipScale.transform.localPosition = tipPos;
                m_tipScale.direction = AnimationOrTween.Direction.Forward;
                m_tipScale.ResetToBeginning();
                // Clearing onFinished drops the deactivate callback that an unfinished HideTip may
                // have left. Without this, the reopened tip would switch itself off when its
                // forward tween ends.
                m_tipScale.onFinished.Clear();
                m_tipScale.PlayForward();
                GetChildComponent<UILabel>("TipContent1").text = tip1;
                GetChildComponent<UILabel>("TipContent2").text = PetManager.Singleton.GetCurrentCollectPowerStr(tmp);
                IsPopTip = true;
            });

            // Empty-slot tap shows the same tip with localized slot texts instead of a pet
            // description.
            AddChildComponentMouseClick("PetSlot" + (i + 1), delegate {
                Vector3 tipPos = Vector3.zero;
                if (tmp == 0)
                {
                    tipPos = new Vector3(-53.2f, -173.2f, 0);
                }
                if (tmp == 1)
                {
                    tipPos = new Vector3(27.6f, -173.2f, 0);
                }
                if (tmp == 2)
                {
                    tipPos = new Vector3(106.35f, -173.2f, 0);
                }
                m_tipScale.gameObject.SetActive(true);
                m_tipScale.transform.localPosition = tipPos;
                m_tipScale.direction = AnimationOrTween.Direction.Forward;
                m_tipScale.ResetToBeginning();
                m_tipScale.onFinished.Clear();
                m_tipScale.PlayForward();
                GetChildComponent<UILabel>("TipContent1").text = Localization.Get("UIPetSlot");
                GetChildComponent<UILabel>("TipContent2").text = Localization.Get("UIPetSlotIntro");
                IsPopTip = true;
            });


        }

        m_debugBtn = GetChildComponent<UIButton>("EditorBtn");

        // Tapping the open tip closes it.
        AddChildComponentMouseClick("UITip", HideTip);
    }

    /// <summary>
    /// OnShow calls this after the slide-in tween's duration plus 0.2 s, so the positions recorded
    /// here are final. It then reveals each target whose CollectCount is above zero. On the first
    /// show after Reset, the ShowCollectTarget tween reveals it; otherwise it appears directly.
    /// Clearing m_playTargetAnim at the end makes later shows skip the tween.
    /// </summary>
    public void ShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();


        m_movePos = m_moveStep.transform.position;
        for(int i=0;i < 4;i++)
        {
            collectTargetPosition[i] = m_collectSprite[i].transform.position;
        }

        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                if (m_playTargetAnim)
                {
                    int tmp = i;
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowCollectTarget", m_collectNum[i].transform,
                        delegate
                        {
                           
                            m_collectNum[tmp].transform.gameObject.SetActive(true);
                        });
                }
                else
                {
                    m_collectNum[i].gameObject.SetActive(true);
                }
            }
        }
        m_playTargetAnim = false;
    }

    /// <summary>
    /// Plays the tip scale in reverse and deactivates the tip when that tween ends. OnHide also
    /// calls it, so the tip closes with the window.
    /// </summary>
    public void HideTip()
    {
        m_tipScale.PlayReverse();
        EventDelegate.Set(m_tipScale.onFinished, delegate {
            m_tipScale.gameObject.SetActive(false);
        });
        IsPopTip = false;
    }

    public void SetRankTxt(string txt)
    {
        m_rankChange.text = txt;
    }

    /// <summary>
    /// Rebuilds the whole bar for the current stage: moves, score, round, target layout, debug
    /// button and pet slots.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        TweenPosition edgeTween = mUIObject.transform.GetComponent<TweenPosition>();
        Timer.AddDelayFunc(edgeTween.duration + 0.2f, ShowEffectPlayOver);

        if (GameLogic.Singleton.m_extraStepAdded == 0)
        {
            //Jokr关卡有额外步数
            OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        }
        m_scoreDrawer.SetNumberRapid(GameLogic.Singleton.GetProgress());

        m_collectBoard.SetActive(true);
        // The round number is 1-based: challenge progress 0 shows as 1.
        m_roundLabel.text = string.Format( Localization.Get("UIChallengeRound"),  (ChallengeManager.CurrChallengeProgress + 1).ToString());
        // Counts targets whose CollectCount is above zero. That count selects one of the fixed
        // layouts below.
        int targetCount = 0;
        for (int i = 0; i < 4; i++)
        {
            m_collectNum[i].gameObject.SetActive(false);
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                targetCount++;
                m_collectSprite[i].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
                if (!m_playTargetAnim)
                {
                    m_collectNum[i].gameObject.SetActive(true);
                }
                else
                {
                    m_collectNum[i].gameObject.SetActive(false);
                }
            }else
            {
                m_collectNum[i].gameObject.SetActive(false);
            }
        }
        // Each layout moves and fills only slots 0 to targetCount-1. SetNumberRapid writes the
        // full target count here, and RefreshTarget later subtracts what is already collected.
        // With no targets, no layout applies.
        if(targetCount == 4)
        {
            m_collectNum[0].transform.localPosition = new Vector3(45, -122, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0] );
            m_collectNum[1].transform.localPosition = new Vector3(113, -126, 0);
            m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1] );
            m_collectNum[2].transform.localPosition = new Vector3(41, -190, 0);
            m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2] );
            m_collectNum[3].transform.localPosition = new Vector3(107, -195, 0);
            m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3] );

            m_collectstateSprite[0].transform.localPosition = new Vector3(44, -121, 0);
            m_collectstateSprite[1].transform.localPosition = new Vector3(116, -128, 0);
            m_collectstateSprite[2].transform.localPosition = new Vector3(40, -191, 0);
            m_collectstateSprite[3].transform.localPosition = new Vector3(106, -195, 0);
        }
        if (targetCount == 3)
        {
            m_collectNum[0].transform.localPosition = new Vector3(40, -180, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0] );
            m_collectNum[1].transform.localPosition = new Vector3(113, -180, 0);
            m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1] );
            m_collectNum[2].transform.localPosition = new Vector3(74, -120, 0);
            m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2] );

            m_collectstateSprite[0].transform.localPosition = new Vector3(44, -180, 0);
            m_collectstateSprite[1].transform.localPosition = new Vector3(113, -180, 0);
            m_collectstateSprite[2].transform.localPosition = new Vector3(79, -120, 0);
        }
        else if (targetCount == 2)
        {
            m_collectNum[0].transform.localPosition = new Vector3(40, -175, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
            m_collectNum[1].transform.localPosition = new Vector3(118, -175, 0);
            m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);

            m_collectstateSprite[0].transform.localPosition = new Vector3(44, -165, 0);
            m_collectstateSprite[1].transform.localPosition = new Vector3(119, -165, 0);

        }
        else if (targetCount == 1)
        {
            m_collectNum[0].transform.localPosition = new Vector3(75, -170, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);

            m_collectstateSprite[0].transform.localPosition = new Vector3(80, -165, 0);

        }

        // Positions that GameLogic receives for the targets. x is a fixed offset plus half the
        // screen width plus the number's local x, and y is fixed. Example: width 720 and local x
        // 75 give -59.63453 + 360 + 75 = 375.36547. All four entries are written whatever
        // targetCount is.
        GameLogic.Singleton.CollectTargetUIPos[0] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width/2 + m_collectNum[0].transform.localPosition.x, -37.00582f, 0);
        GameLogic.Singleton.CollectTargetUIPos[1] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[1].transform.localPosition.x, -37.00592f, 0);
        GameLogic.Singleton.CollectTargetUIPos[2] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[2].transform.localPosition.x, -37.00592f, 0);
        GameLogic.Singleton.CollectTargetUIPos[3] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[3].transform.localPosition.x, -37.00592f, 0);
        // Subtracts the already collected counts from the numbers just set.
        RefreshTarget();

        if (GlobalVars.DeveloperMode)
        {
            m_debugBtn.gameObject.SetActive(true);
        }
        else
        {
            m_debugBtn.gameObject.SetActive(false);
        }

        // Pet slots follow the order of PetsUsedInChallenge. Its count must stay at or below 3,
        // the size of the pet arrays.
        for(int i=0; i< PetManager.Singleton.PetsUsedInChallenge.Count;i++)
        {
            PetEnum curType = PetManager.Singleton.PetsUsedInChallenge[i];
            PetObj curPet = PetManager.Singleton.GetPetObj(curType);
            // Empty entry: the pet is hidden and the slot button, which opens the slot tip, is
            // shown.
            if (curType == PetEnum.Null)
            {
                m_pets[i].transform.parent.gameObject.SetActive(false);
                m_petSlots[i].gameObject.SetActive(true);
            }
            else
            {
                m_pets[i].transform.parent.gameObject.SetActive(true);
                m_petSlots[i].gameObject.SetActive(false);
                // The joke pet has no charge icon or bar. Its button is enabled only while the
                // 1-based round is at most the pet's level; for example, level 2 enables it in
                // rounds 1 and 2.
                if(curType == PetEnum.Pet_Joke)
                {
                    m_petCollectImgs[i].gameObject.SetActive(false);
                    m_progress[i].gameObject.SetActive(false);
                    m_pets[i].normalSprite = "Block" + (int)curType;
                    if (ChallengeManager.CurrChallengeProgress + 1 <= curPet.level)
                    {
                        m_pets[i].isEnabled = true;
                    }
                    else
                    {
                        m_pets[i].isEnabled = false;
                    }
                }
                else
                {
                    // The charge icon and the bar sprite are chosen by the pet's collect color
                    // number.
                    m_petCollectImgs[i].gameObject.SetActive(true);
                    m_progress[i].gameObject.SetActive(true);
                    m_pets[i].normalSprite = "Block" + (int)curType;
                    m_petCollectImgs[i].spriteName = "GamePetCollect" + curPet.petData.collectColor.ToInt();
                    m_progress[i].spriteName = "ChargeBar" + curPet.petData.collectColor.ToInt();
                    if(curPet.petData.type != PetEnum.Null)
                    {
                        m_petCollectImgs[i].gameObject.SetActive(false);
                        m_progress[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Empties every bar visually. The pets' stored charge is not changed.
    /// </summary>
    public void ClearPetProgress()
    {
        foreach (var item in m_progress)
        {
            item.fillAmount = 0;
        }
    }


    /// <summary>
    /// Works only when the pet matching the color has charge at least its need and is not already
    /// waiting. It then marks the pet as waiting, plays its particle, and pops the item sprite with
    /// scale and position tweens. After 1 s, the item flies from there to its button on the bottom
    /// window; 1 s after that, the bottom window refreshes its item buttons. The slot is the pet's
    /// position in PetsUsedInChallenge.
    /// </summary>
    public void FlyItemAnim(TBlockColor color)
    {
        PetObj curPet = PetManager.Singleton.GetInGamePetByColor(color);
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(curPet.petData.id);
        if (curPet.collectPower >= PetManager.Singleton.GetNeedPower(curPet) && !curPet.waitingToUseItem)
        {
            curPet.waitingToUseItem = true;//防止道具多次生成
            PurchasedItem item = PetManager.Singleton.GetItemByPet(curPet.petData.id);
            ParticleSystem ps = this.m_pets[index].transform.parent.GetComponentInChildren<ParticleSystem>();
            ps.Play(true);

            TweenScale itemscale = UIToolkits.FindComponent<TweenScale>(this.m_pets[index].transform.parent, "GetItem");
            TweenPosition itempos = UIToolkits.FindComponent<TweenPosition>(this.m_pets[index].transform.parent, "GetItem");
            UISprite sp = UIToolkits.FindComponent<UISprite>(this.m_pets[index].transform.parent, "GetItem");
            sp.spriteName = item.ToString();
            itemscale.gameObject.SetActive(true);
            itemscale.direction = AnimationOrTween.Direction.Forward;
            itemscale.ResetToBeginning();
            itemscale.onFinished.Clear();
            itemscale.PlayForward();

            itempos.direction = AnimationOrTween.Direction.Forward;
            itempos.ResetToBeginning();
            itempos.onFinished.Clear();
            itempos.PlayForward();

            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, string.Empty, new Vector3(-2048, 2048, 0), new Vector3(-2048, 2048, 0), 0.5f, 0, null);
            Timer.AddDelayFunc(1, delegate {
                // Screen positions are read inside the delay, after the pop tweens have moved the
                // item.
                Vector3 startPos = (Vector3)UIToolkits.GetUIObjectScreenPos(itempos.transform, CurCamera);
                UIGameBottom bottomWindow = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                Vector3 endPos = (Vector3)UIToolkits.GetUIObjectScreenPos(bottomWindow.GetItemTransByItem(item), bottomWindow.CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, item.ToString(), startPos, endPos, 1, 0, null);
                Timer.AddDelayFunc(1, delegate {
                    UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().UpdateItemButtons();
                });
                // The popped sprite is hidden as soon as the fly effect starts, so the flying copy
                // takes its place.
                itempos.gameObject.SetActive(false);
                itemscale.gameObject.SetActive(false);
            });
            

        }


        
    }
    /// <summary>
    /// Runs only in challenge mode with the joke pet in the lineup. It pops a step icon at that
    /// pet, flies it to the moves number after 1 s, adds 2 moves 1 s later, and redraws the moves
    /// from the stage's StepLimit 0.1 s after that.
    /// </summary>
    public void PlayAddPetJokeStepAnim()
    {
        if(GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
        {
            return;
        }
        if(PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Joke))
        {
            int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(PetEnum.Pet_Joke);
            ParticleSystem ps = UIToolkits.FindComponent<ParticleSystem>(this.m_pets[index].transform.parent, "AddSpecialEffect");
            ps.Play(true);

            TweenScale itemscale = UIToolkits.FindComponent<TweenScale>(this.m_pets[index].transform.parent, "GetItem");
            TweenPosition itempos = UIToolkits.FindComponent<TweenPosition>(this.m_pets[index].transform.parent, "GetItem");
            UISprite sp = UIToolkits.FindComponent<UISprite>(this.m_pets[index].transform.parent, "GetItem");
            sp.spriteName = "JokeAddStep";
            sp.MakePixelPerfect();
            itemscale.gameObject.SetActive(true);
            itemscale.direction = AnimationOrTween.Direction.Forward;
            itemscale.ResetToBeginning();
            itemscale.onFinished.Clear();
            itemscale.PlayForward();

            itempos.direction = AnimationOrTween.Direction.Forward;
            itempos.ResetToBeginning();
            itempos.onFinished.Clear();
            itempos.PlayForward();

            Timer.AddDelayFunc(1, delegate {
                Vector3 startPos = (Vector3)UIToolkits.GetUIObjectScreenPos(itempos.transform, CurCamera);
                UIGameBottom bottomWindow = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                Vector3 endPos = (Vector3)UIToolkits.GetUIObjectScreenPos(m_moveStep.transform, bottomWindow.CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "JokeAddStep", startPos, endPos, 1, 0, null);
                Timer.AddDelayFunc(1, delegate {
                    GameLogic.Singleton.AddStep(2);
                    Timer.AddDelayFunc(0.1f,delegate {
                        OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
                    });
                });
                itempos.gameObject.SetActive(false);
                itemscale.gameObject.SetActive(false);
            });


        }
    }

    /// <summary>
    /// Bar fill is charge divided by need, capped at 1. Example: 12 of 20 gives 0.6, and 30 of 20
    /// gives 1.
    /// </summary>
    public void RefreshPetCollectPorgress(TBlockColor color)
    {
        PetObj collectPet = PetManager.Singleton.GetInGamePetByColor(color);
        // The pet for this color must be listed in PetsUsedInChallenge. Otherwise IndexOf returns
        // -1 and the array access throws.
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(collectPet.petData.id);
        float percent = (float)collectPet.collectPower / (float)PetManager.Singleton.GetNeedPower(collectPet);
        percent = (percent>1) ? 1 : percent;
        this.m_progress[index].fillAmount = percent;
    }

    /// <summary>
    /// Restarts the pet icon's bump animation, finding the slot by the same color-to-pet lookup.
    /// </summary>
    public void PlayPetPowerCollectAnim(TBlockColor color)
    {
        PetObj collectPet = PetManager.Singleton.GetInGamePetByColor(color);
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(collectPet.petData.id);
        this.m_petCollectAnim[index].Rewind();
        this.m_petCollectAnim[index].Play();
    }

    /// <summary>
    /// Returns the transform of the charge icon in the slot whose pet matches the color.
    /// </summary>
    public Transform GetPetCollectImgTrans(TBlockColor color)
    {
        PetObj collectPet = PetManager.Singleton.GetInGamePetByColor(color);
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(collectPet.petData.id);
        return this.m_petCollectImgs[index].transform;
    }

    public void SetIcePingPong(float alpha)
    {
    }

    /// <summary>
    /// Sets each unfinished target's number to the remaining count and hides its check sprite. It
    /// also hides the check sprite of every slot without a target. Finished targets keep their
    /// current look.
    /// </summary>
    public void RefreshTarget()
    {
        for (int i = 0; i < 4; i++)
        {
            
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                if (this.m_collectCountToShow[i] < GlobalVars.CurStageData.CollectCount[i])
                {
                    m_collectNum[i].SetNumberRapid( GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
                    m_collectstateSprite[i].gameObject.SetActive(false);

                }
            }
            else
            {
                m_collectstateSprite[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Editor button, shown only in developer mode by OnShow. It opens the stage editor and turns
    /// on EditStageMode.
    /// </summary>
    private void OnEditStageClicked()
    {
        UIStageEditor window = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>();
        window.ShowWindow();
        GlobalVars.EditStageMode = true;
    }

    /// <summary>
    /// Replaces the score to count toward. OnUpdate then moves the shown value there over several
    /// frames, while the change animation plays at once.
    /// </summary>
    public void SetChallengeScore(int score)
    {
        //修改挑战分数
        m_targetScore = score;
        m_scoreChangeAnim.Play();
    }

    /// <summary>
    /// Adds the round's points to the target score, and OnUpdate counts the shown score up to it.
    /// When the challenge has users, the rank is recomputed from the cached rank list.
    /// </summary>
    public void OnChangeProgress(int progress)
    {
        //本次得分
        m_targetScore = progress + m_targetScore;
        m_scoreChangeAnim.Play();

        if (RankManager.Singleton.CurrChallengeUserCount > 0)
        {
            // higherCount is the number of listed entries whose score is not above the target
            // score plus (round number × 10000000). Example: 10 entries with 3 above that
            // threshold give 7, and a current rank of 12 becomes 5.
            int higherCount = CloudStore.Instance.CurrLevelChallengeRankList.Count -
                              CloudStore.Instance.CurrLevelChallengeRankList
                                  .Count(p => p.ChallengeScore > m_targetScore + (ChallengeManager.CurrChallengeProgress+1) * 10000000);
            ChallengeManager.SavedCurrChallengeRank = ChallengeManager.CurrChallengeRank - higherCount;
            m_rankChange.text = ChallengeManager.SavedCurrChallengeRank.ToString();

        }
    }

    public override void OnHide()
    {
        base.OnHide();
        HideTip();
    }

    /// <summary>
    /// Writes the moves number, plays its change animation, toggles the warning effect and may
    /// trigger the low-moves tip on the bottom window.
    /// </summary>
    public void OnChangeStep(int curStep)
    {
        m_moveStep.SetNumberRapid(curStep);
        m_stepChangeAnim.Play();
   

        // Example: 3 moves while playing shows the warning; 0 moves, 6 moves or any other game
        // state hides it.
        if (curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing)
        {
            if (!m_hurryStepParticle.activeSelf)
            {
                m_hurryStepParticle.SetActive(true);
            }
        }
        else
        {
            if (m_hurryStepParticle.activeSelf)
            {
                m_hurryStepParticle.SetActive(false);
            }
        }

        // The tip fires only on the exact step from 6 to 5, and only while the flow value is below
        // SugarCrushAnim in enum order. A first call with 5 after Reset does not fire it, because
        // m_lastStep is then 0.
        if (curStep <= 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt() &&  m_lastStep == 6 && curStep == 5) {
            UIGameBottom bottomWindow = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            bottomWindow.ShowTip();
        }
        m_lastStep = curStep;
    }

    /// <summary>
    /// Pushes the board's swing, only with the default skin. A speed above 0.1 grows by the impact;
    /// any other speed, including 0, shrinks by it. Either way the speed is clamped to ±40.
    /// Example: speed 0 becomes -10, and speed 35 plus 10 is clamped to 40.
    /// </summary>
    public void AddBottleImpact(float impact)
    {
        if (GameEnviroment.Instance.CurSkin == SkinName.Default)
        {
            if (m_bottleRotSpeed > 0.1f)
            {
                m_bottleRotSpeed += impact;
            }
            else
            {
                m_bottleRotSpeed -= impact;
            }

            if (Mathf.Abs(m_bottleRotSpeed) > 40.0f)
            {
                m_bottleRotSpeed = Mathf.Sign(m_bottleRotSpeed) * 40.0f;
            }
        }
    }

    /// <summary>
    /// Each frame, advances the shown score toward its target and steps the board's swing.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        int lastScore = m_currentScore;
        // Moves the shown score a fraction deltaTime × 5 of the remaining gap each frame (at least
        // 1). At 50 fps, a gap of 1000 moves 100. Under 5 from the target it lands on the target.
        m_currentScore = Mathf.CeilToInt(Mathf.Lerp(m_currentScore, m_targetScore, Time.deltaTime * 5));
        if (m_targetScore - m_currentScore < 5)
        {
            m_currentScore = m_targetScore;
        }
        // The number is redrawn only after it has advanced at least 50 since the last redraw, or
        // when it arrives. This limits redraw calls during the count-up.
        if (lastScore != m_currentScore && ((m_currentScore - m_lastChangeScore) >= 50 || m_currentScore == m_targetScore)) {
            m_scoreDrawer.SetNumberRapid(m_currentScore);
            m_lastChangeScore = m_currentScore;
        }

        // The board is turned to the previous frame's angle before the angle is advanced.
        m_collectBoard.transform.rotation = Quaternion.Euler(0, 0, m_bottleRotZ);

        // Damped spring: 20 × angle per second pulls the speed back toward angle zero, and each
        // frame the speed keeps 1 − 1.5 × deltaTime of itself. Example at 50 fps with angle 10 and
        // speed 0: the angle stays 10, and the speed goes to -4, then to -3.88.
        m_bottleRotZ += m_bottleRotSpeed * Time.deltaTime;
        float azSpeed = 20;
        m_bottleRotSpeed -= azSpeed * m_bottleRotZ * Time.deltaTime;

        m_bottleRotSpeed *= (1.0f - Time.deltaTime * 1.5f);

        if (m_bottleRotSpeed > 0.01f && Mathf.Abs(m_bottleRotSpeed) < 0.1 && Mathf.Abs(m_bottleRotZ) < 0.2)
        {
            m_bottleRotSpeed = 0;
        }
    }

    /// <summary>
    /// Prepares for a new round. It re-arms the target reveal tween and zeroes the score and step
    /// tracking, so the shown score restarts from 0 and redraw throttling starts fresh.
    /// </summary>
    public void Reset()
    {
        m_playTargetAnim = true;

        m_lastStep = 0;
        m_lastChangeScore = 0;
        m_currentScore = 0;
        m_targetScore = 0;
    }
}
