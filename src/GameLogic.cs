using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Plays a level: it sets the board (a GameBlockArea) up for GlobalVars.CurStageData, takes the
/// player's swaps from the mouse, runs the board every frame, keeps the steps, the score and the
/// goals, plays the special combinations, the hint and the shuffle, applies the player's items
/// (pre-game and in-level), and ends the level won or lost. Its visual members move and change
/// the nodes of the board's view and run their callbacks on time.
///
/// It sits on the root of the board's view (StartObjects/GameArea, which
/// Match3Application.LoadGameArea makes) and runs while the view is shown. A level starts with
/// Init (after which the start animation plays for a second); ClearGame takes the board down. The
/// board is BlockCountX by BlockCountY cells of BLOCKWIDTH by BLOCKHEIGHT units, centred on the
/// view's "Board" node, row 0 at the top: cell (x, y) is at GetXPos(x), GetYPos(x, y) in that
/// node.
/// </summary>
public class GameLogic : MonoBehaviour
{
    /// <summary>The sprites of one cell of the view: its ground, the obstacle over it, its flower, its big block.</summary>
    public class GridBack
    {
        public Transform trans;
        public UISprite sprite;
        public UISprite layer2;
        public UISprite flowerBg;
        /// <summary>The big block anchored on the cell, while it stands; otherwise null.</summary>
        public Transform bigGrid;
        public Transform bigGridNode;
    }

    /// <summary>The fail reasons under the name the challenge window uses.</summary>
    public static class FailReason
    {
        public const TGameFailReason Success = TGameFailReason.Success;
    }

    public const int BlockCountX = 9;
    public const int BlockCountY = 9;
    public const int BlockXStart = 0;
    public const int BlockXEnd = BlockCountX - 1;
    public const int BlockYStart = 0;
    public const int BlockYEnd = BlockCountY - 1;
    /// <summary>The board's size in cells.</summary>
    public const int BlockAreaWidth = BlockCountX;
    public const int BlockAreaHeight = BlockCountY;
    public const int BLOCKWIDTH = 70;
    public const int BLOCKHEIGHT = 70;

    /// <summary>Seconds two blocks take to swap, and to swap back.</summary>
    const float SwapTime = 0.2f;
    /// <summary>Seconds the start animation plays before the player may swap.</summary>
    const float StartAnimTime = 1f;
    /// <summary>Seconds the won level's animation plays before the specials left are eaten.</summary>
    const float SugarCrushTime = 1.5f;
    /// <summary>Seconds without a swap before the hint shows.</summary>
    const float HelpDelay = 5f;
    /// <summary>Seconds between two specials eaten one by one.</summary>
    const float SpecialEatInterval = 0.15f;
    /// <summary>Seconds between two steps left turned into line bombs.</summary>
    const float StepRewardInterval = 0.1f;
    /// <summary>The score of a step left when the level is won.</summary>
    const int StepRewardScore = 500;
    /// <summary>Seconds a virus or jet bottle job plays before the board goes on.</summary>
    const float BoardJobTime = 0.4f;
    /// <summary>Seconds from the end of a won level to its window.</summary>
    const float EndWindowDelay = 1f;
    /// <summary>Seconds a goal piece flies to the head.</summary>
    const float CollectFlyTime = 0.6f;
    /// <summary>How often the shuffle tries for a board with a move and no line.</summary>
    const int RestoreTries = 30;
    /// <summary>The moves the pre-game step item adds.</summary>
    const int StartItemSteps = 3;
    /// <summary>The steps the chocolate and time stopper items hold for.</summary>
    const int ItemStopSteps = 5;

    public static GameLogic Singleton { get; private set; }

    public StageData PlayingStageData;
    public List<TBlockColor> m_canUseColorList = new List<TBlockColor>();
    /// <summary>Per column, the lowest row of a falling or eaten block (-1 for none): blocks above it may not be swapped.</summary>
    public int[] m_swapLock = new int[BlockCountX];
    [NonSerialized]
    public GridBack[,] m_gridBackImage = new GridBack[BlockCountX, BlockCountY];
    public UIWindow m_gameHeadUI;
    public GameObject m_capsPool;
    public GameTransporter m_gameTransporter;
    public GameTimer timerMoveBlock = new GameTimer();
    /// <summary>The colour a rainbow combination works on.</summary>
    public TBlockColor m_colorToBomb;
    /// <summary>The score earned on each cell that has not been shown yet.</summary>
    [NonSerialized]
    public int[,] m_scoreToShow = new int[BlockCountX, BlockCountY];
    public int m_eatBootleCount;
    public int m_eatCreameCount;
    /// <summary>How many times the player bought more steps in this level.</summary>
    public int AddStepCount;
    /// <summary>The steps just added by a continue, while their animation plays.</summary>
    public int m_extraStepAdded;
    /// <summary>Where the head shows each goal: collected pieces fly there.</summary>
    public Vector3[] CollectTargetUIPos = new Vector3[4];

    GameBlockArea m_gameArea;
    GameArea m_aiArea;

    GameObject m_view;
    Transform m_board;
    Transform m_blockRoot;
    GameObject m_blockTemplate;
    readonly string[,] m_blockNames = new string[BlockCountX, BlockCountY];

    bool m_inGame;
    bool m_paused;
    int m_generation;
    TGameFlow m_gameFlow = TGameFlow.EGameState_StartGameAnim;
    TGameFlow m_flowBeforeEffect = TGameFlow.EGameState_Playing;
    float m_flowStartTime;
    TGameFailReason m_gameFailReason = TGameFailReason.None;
    bool m_gameEndTweenUp;

    int m_progress;
    int m_comboCount;
    int m_noBombCount;

    TSpecialEffect m_curSpecialEffect = TSpecialEffect.ENone;
    float m_effectEndTime;
    Position m_effectPos = Position.UnAvailablePos;
    readonly List<Position> m_effectQueue = new List<Position>();
    float m_nextEffectEatTime;

    bool m_pressed;
    Position m_pressedPos;
    Position m_swapP0;
    Position m_swapP1;
    bool m_swapBack;

    bool m_hasHelp;
    bool m_helpShown;
    Position m_helpP0;
    Position m_helpP1;
    float m_lastActionTime;

    float m_nextRewardTime;

    /// <summary>True while the swap playing is the Exchange item's: it is not judged as a move.</summary>
    bool m_itemExchange;
    /// <summary>The steps left in which the time bombs keep their count (the time stopper item).</summary>
    int m_timeStopLeftStep;

    void Awake()
    {
        Singleton = this;
        m_gameArea = new GameBlockArea();
        m_aiArea = new GameArea(BlockAreaType.LogicOnly);
        PlayingStageData = m_gameArea.PlayingStageData;
        for (int x = 0; x < BlockCountX; x++)
        {
            m_swapLock[x] = -1;
            for (int y = 0; y < BlockCountY; y++)
            {
                m_blockNames[x, y] = "Block" + x + "_" + y;
            }
        }
    }

    #region Geometry
    /// <summary>The cell step cells away in a direction; it may lie off the board.</summary>
    public static Position GoTo(Position pos, TDirection dir, int step)
    {
        switch (dir)
        {
            case TDirection.EDir_Up:
                return new Position(pos.x, pos.y - step);
            case TDirection.EDir_Down:
                return new Position(pos.x, pos.y + step);
            case TDirection.EDir_Left:
                return new Position(pos.x - step, pos.y);
            case TDirection.EDir_Right:
                return new Position(pos.x + step, pos.y);
            case TDirection.EDir_UpRight:
                return new Position(pos.x + step, pos.y - step);
            case TDirection.EDir_DownRight:
                return new Position(pos.x + step, pos.y + step);
            case TDirection.EDir_LeftDown:
                return new Position(pos.x - step, pos.y + step);
            default:
                return new Position(pos.x - step, pos.y - step);
        }
    }

    public static TDirection GetOtherDirection(TDirection dir)
    {
        switch (dir)
        {
            case TDirection.EDir_Up:
                return TDirection.EDir_Down;
            case TDirection.EDir_Down:
                return TDirection.EDir_Up;
            case TDirection.EDir_Left:
                return TDirection.EDir_Right;
            case TDirection.EDir_Right:
                return TDirection.EDir_Left;
            case TDirection.EDir_UpRight:
                return TDirection.EDir_LeftDown;
            case TDirection.EDir_LeftDown:
                return TDirection.EDir_UpRight;
            case TDirection.EDir_DownRight:
                return TDirection.EDir_LeftUp;
            default:
                return TDirection.EDir_DownRight;
        }
    }

    /// <summary>The x of a column's centre in the board's node.</summary>
    public static float GetXPos(int x)
    {
        return (x - (BlockCountX - 1) / 2f) * BLOCKWIDTH;
    }

    public static float GetXPos(Position pos)
    {
        return GetXPos(pos.x);
    }

    /// <summary>The y of a cell's centre in the board's node (row 0 at the top).</summary>
    public static float GetYPos(int x, int y)
    {
        return ((BlockCountY - 1) / 2f - y) * BLOCKHEIGHT;
    }

    public static float GetYPos(Position pos)
    {
        return GetYPos(pos.x, pos.y);
    }

    static Vector3 CellPos(int x, int y)
    {
        return new Vector3(GetXPos(x), GetYPos(x, y), 0f);
    }

    /// <summary>The cell under a point of the board's node, or UnAvailablePos.</summary>
    static Position PosToCell(Vector3 local)
    {
        int x = Mathf.FloorToInt((local.x + BlockCountX * BLOCKWIDTH / 2f) / BLOCKWIDTH);
        int y = Mathf.FloorToInt((BlockCountY * BLOCKHEIGHT / 2f - local.y) / BLOCKHEIGHT);
        Position pos = new Position(x, y);
        return pos.IsAvailable() ? pos : Position.UnAvailablePos;
    }
    #endregion

    #region Level
    /// <summary>
    /// Starts the level of GlobalVars.CurStageData: shows the board's view, copies the stage into
    /// PlayingStageData, resets the steps, score, goals and flow, and fills the board. The seed of
    /// the board's random numbers is the stage's seed, or seed when it is 0 or more. The start
    /// animation then plays for a second before the player may swap.
    /// </summary>
    public void Init(int seed)
    {
        BindView();
        m_view.SetActive(true);
        m_generation++;

        StageData stage = GlobalVars.CurStageData;
        PlayingStageData.CopyStageData(stage, true);
        for (int i = 0; i < PlayingStageData.CollectCount.Length; i++)
        {
            PlayingStageData.CollectCount[i] = 0;
        }
        m_canUseColorList.Clear();
        for (int i = 1; i <= PlayingStageData.ColorCount; i++)
        {
            m_canUseColorList.Add((TBlockColor)i);
        }

        m_progress = 0;
        Array.Clear(m_scoreToShow, 0, m_scoreToShow.Length);
        m_eatBootleCount = 0;
        m_eatCreameCount = 0;
        AddStepCount = 0;
        m_extraStepAdded = 0;
        m_comboCount = 0;
        m_noBombCount = 0;
        m_gameFailReason = TGameFailReason.None;
        m_gameEndTweenUp = false;
        m_paused = false;
        m_pressed = false;
        m_curSpecialEffect = TSpecialEffect.ENone;
        m_effectQueue.Clear();
        timerMoveBlock = new GameTimer();
        m_hasHelp = false;
        m_helpShown = false;
        m_itemExchange = false;
        m_timeStopLeftStep = 0;
        for (int x = 0; x < BlockCountX; x++)
        {
            m_swapLock[x] = -1;
        }

        m_gameArea.CurTime = Timer.GetGameTimeSinceStartUp();
        m_gameArea.InitStage(seed >= 0 ? seed : stage.Seed);
        ApplyStartItems();
        m_gameArea.m_needCheckStageFinished = true;
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                GridBack grid = m_gridBackImage[x, y];
                grid.bigGrid = m_gameArea.m_gridDatas[x, y].bigGridData != null && m_gameArea.m_gridDatas[x, y].bigGridAttachTo == new Position(x, y) ? grid.bigGridNode : null;
                ProcessGridSprites(x, y);
            }
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            m_gameHeadUI = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
        }
        else
        {
            m_gameHeadUI = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        }

        m_inGame = true;
        SetGameFlow(TGameFlow.EGameState_StartGameAnim);
        m_lastActionTime = m_gameArea.CurTime;
        UpdateBlockNodes();
    }

    /// <summary>Plays the start of the level; swapping is allowed once it is over.</summary>
    public void PlayStartEffect()
    {
        SetGameFlow(TGameFlow.EGameState_StartGameAnim);
        PlaySound("GameStart");
    }

    /// <summary>Takes the level down: every block back to the pool and the board's view hidden.</summary>
    public void ClearGame()
    {
        m_inGame = false;
        m_generation++;
        m_paused = false;
        m_pressed = false;
        timerMoveBlock.Stop();
        m_curSpecialEffect = TSpecialEffect.ENone;
        m_effectQueue.Clear();
        ClearHelpPoint();
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                m_gameArea.MakeBlockFree(x, y);
            }
        }
        m_gameArea.OnStageFinished();
        HideFreeBlocks();
        if (m_view != null)
        {
            m_view.SetActive(false);
        }
    }

    public void PauseGame()
    {
        m_paused = true;
        m_pressed = false;
    }

    /// <summary>Goes on with the level; resetHint starts the wait for the hint again.</summary>
    public void ResumeGame(bool resetHint)
    {
        m_paused = false;
        if (resetHint && m_gameArea != null)
        {
            m_lastActionTime = Timer.GetGameTimeSinceStartUp();
        }
    }

    public void PlayMusic()
    {
        AudioController.PlayMusic("GameMusic");
    }

    public TGameFlow GetGameFlow()
    {
        return m_gameFlow;
    }

    public void SetGameFlow(TGameFlow flow)
    {
        if (flow == TGameFlow.EGameState_EffectTime && m_gameFlow != TGameFlow.EGameState_EffectTime)
        {
            m_flowBeforeEffect = m_gameFlow;
        }
        m_gameFlow = flow;
        m_flowStartTime = Timer.GetGameTimeSinceStartUp();
    }

    public TGameFailReason GetFailReason()
    {
        return m_gameFailReason;
    }

    public void SetGameFailReason(TGameFailReason reason)
    {
        m_gameFailReason = reason;
    }

    /// <summary>True once the level is won or lost (a continue makes it false again).</summary>
    public bool IsStageFinish()
    {
        return m_gameFailReason != TGameFailReason.None;
    }

    /// <summary>The score.</summary>
    public int GetProgress()
    {
        return m_progress;
    }

    public void AddStep(int step)
    {
        PlayingStageData.StepLimit += step;
        RefreshStep();
    }

    /// <summary>Gives every time bomb more steps, after a continue.</summary>
    public void AddTimeBombCountDownStep(int step)
    {
        ForEachBlock((block, x, y) =>
        {
            if (block.special == TSpecialBlock.TimeBomb)
            {
                block.TimeBombCountDown += step;
                block.RefreshBlockSprite();
            }
        });
        m_gameArea.m_timeBombIsBombed = false;
    }

    /// <summary>Blows up the time bombs that went off; returns how long that plays.</summary>
    public float PlayTimeBombBombedAnimation()
    {
        ForEachBlock((block, x, y) =>
        {
            if (block.special == TSpecialBlock.TimeBomb && block.TimeBombCountDown <= 0)
            {
                block.EnableAndPlayAnim("TimeBombBomb");
                AddGridParticleEffect("BigBombEffect", "BlockBomb", new Position(x, y), 0f);
            }
        });
        return 1.5f;
    }

    /// <summary>Plays the end of the level, won or lost; the level is over afterwards.</summary>
    public void PlayEndGameAnim(bool success)
    {
        SetGameFlow(TGameFlow.EGameState_End);
        if (success)
        {
            PlaySound("GameWin");
        }
        else
        {
            ForEachBlock((block, x, y) => block.EnableAndPlayAnim("GameFailed"));
        }
    }

    /// <summary>Hides the level's head and bottom windows.</summary>
    public void HideUI()
    {
        foreach (string name in new[] { "UIGameHead", "UIGameBottom", "UIGameChallengeHead" })
        {
            UIWindow window = UIWindowManager.Singleton.GetUIWindow(name);
            if (window != null && window.Visible)
            {
                window.HideWindow();
            }
        }
    }

    public void PlayAddStepAnim()
    {
        PlaySound("AddStep");
        RefreshStep();
    }

    /// <summary>Holds the view's page animation while the end window is up (up true), or lets it go.</summary>
    public void GameEndTweenUp(bool up)
    {
        m_gameEndTweenUp = up;
    }
    #endregion

    #region Frame
    /// <summary>Runs the level for one frame.</summary>
    void Update()
    {
        if (!m_inGame || m_paused)
        {
            return;
        }
        float now = Timer.GetGameTimeSinceStartUp();
        m_gameArea.CurTime = now;

        if (timerMoveBlock.Update(now))
        {
            OnSwapMoveEnd();
        }
        ProcessInput();
        m_gameArea.ProcessDelayProcessGrid();
        m_gameArea.ProcessEatUpdate();
        m_gameArea.ProcessDropDownMove();
        m_gameArea.ProcessDropDown();
        m_gameArea.ProcessPortalMoveEnd();
        ProcessSpecialEffect(now);
        ProcessFlow(now);
        UpdateBlockNodes();
    }

    /// <summary>True when nothing on the board moves, is eaten or waits to be.</summary>
    bool IsBoardIdle()
    {
        return m_gameArea.DropingBlockCount == 0 && m_gameArea.EatingBlockCount == 0 && !m_gameArea.m_needProcessDropDownEnd
            && m_gameArea.m_delayProcessGridSet.Count == 0 && m_gameArea.m_autoMoveList.Count == 0 && !m_gameArea.m_isEatingBigBlock
            && !m_gameArea.Dropping && timerMoveBlock.GetState() != TimerState.TimerStart && m_curSpecialEffect == TSpecialEffect.ENone;
    }

    void ProcessFlow(float now)
    {
        switch (m_gameFlow)
        {
            case TGameFlow.EGameState_StartGameAnim:
                if (now - m_flowStartTime >= StartAnimTime)
                {
                    SetGameFlow(TGameFlow.EGameState_Playing);
                    m_lastActionTime = now;
                }
                break;
            case TGameFlow.EGameState_Playing:
                if (!IsBoardIdle())
                {
                    break;
                }
                if (m_gameArea.m_needCheckStageFinished)
                {
                    m_gameArea.m_needCheckStageFinished = false;
                    CheckStage();
                }
                else if (m_hasHelp && !m_helpShown && now - m_lastActionTime > HelpDelay)
                {
                    ShowHelp();
                }
                break;
            case TGameFlow.EGameState_SugarCrushAnim:
                if (now - m_flowStartTime >= SugarCrushTime)
                {
                    SetGameFlow(TGameFlow.EGameState_EndEatingSpecial);
                }
                break;
            case TGameFlow.EGameState_EndEatingSpecial:
                ProcessEndEatingSpecial(now);
                break;
            case TGameFlow.EGameState_EndStepRewarding:
                ProcessEndStepRewarding(now);
                break;
        }
    }

    /// <summary>
    /// After a turn: the level is won when every goal is met, lost when a time bomb went off or
    /// the steps ran out (a stage without goals is won then when its first star score is reached),
    /// and otherwise the hint is found, the board shuffled when it has no move, and the level lost
    /// when no shuffle gives one.
    /// </summary>
    void CheckStage()
    {
        if (HasCollectGoal() && IsAllCollected())
        {
            Win();
            return;
        }
        if (m_gameArea.m_timeBombIsBombed)
        {
            Fail(PlayingStageData.StepLimit <= 0 ? TGameFailReason.StepLimitAndTimeBombIsBombed : TGameFailReason.TimeBombIsBombed);
            return;
        }
        if (PlayingStageData.StepLimit <= 0)
        {
            if (HasCollectGoal())
            {
                Fail(TGameFailReason.StepLimit);
            }
            else if (m_progress >= PlayingStageData.StarScore[0])
            {
                Win();
            }
            else
            {
                Fail(TGameFailReason.ScoreNotEnough);
            }
            return;
        }
        m_hasHelp = FindHelpMove(out m_helpP0, out m_helpP1);
        if (!m_hasHelp)
        {
            if (!Restore())
            {
                Fail(TGameFailReason.CanNotRestore);
                return;
            }
            m_hasHelp = FindHelpMove(out m_helpP0, out m_helpP1);
        }
    }

    bool HasCollectGoal()
    {
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                return true;
            }
        }
        return false;
    }

    bool IsAllCollected()
    {
        for (int i = 0; i < 4; i++)
        {
            if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                return false;
            }
        }
        return true;
    }

    void Win()
    {
        m_gameFailReason = TGameFailReason.Success;
        m_gameArea.OnStageFinished();
        ClearHelpPoint();
        FlushScores();
        SetGameFlow(TGameFlow.EGameState_SugarCrushAnim);
        PlaySound("SugarCrush");
    }

    /// <summary>Ends the level lost: the Game state pauses it and opens the end window of the reason.</summary>
    void Fail(TGameFailReason reason)
    {
        m_gameFailReason = reason;
        ClearHelpPoint();
        FlushScores();
        SetGameFlow(TGameFlow.EGameState_End);
        GameState.Instance.PopUpGameEndUI();
    }

    /// <summary>After the win: the specials left on the board are eaten one by one, then the steps left are rewarded.</summary>
    void ProcessEndEatingSpecial(float now)
    {
        if (m_effectQueue.Count > 0)
        {
            if (now >= m_nextEffectEatTime)
            {
                Position pos = m_effectQueue[0];
                m_effectQueue.RemoveAt(0);
                LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
                if (block != null && !block.IsEating() && GameUitil.IsBomb(block.special))
                {
                    m_gameArea.EatBlock(pos, CapsConfig.EatEffect, null, null, 0f, false, true);
                }
                m_nextEffectEatTime = now + SpecialEatInterval;
            }
            return;
        }
        if (!IsBoardIdle())
        {
            return;
        }
        ForEachBlock((block, x, y) =>
        {
            if (GameUitil.IsBomb(block.special) && block.CurState == BlockState.Normal)
            {
                m_effectQueue.Add(new Position(x, y));
            }
        });
        if (m_effectQueue.Count > 0)
        {
            m_nextEffectEatTime = now;
            return;
        }
        if (PlayingStageData.StepLimit > 0)
        {
            SetGameFlow(TGameFlow.EGameState_EndStepRewarding);
            m_nextRewardTime = now;
            return;
        }
        PlayEndGameAnim(true);
        int generation = m_generation;
        Timer.AddDelayFunc(EndWindowDelay, () =>
        {
            if (generation != m_generation)
            {
                return;
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GameState.Instance.PopUpChallengeStageUI(true);
            }
            else
            {
                GameState.Instance.PopUpRetryUI(true);
            }
        });
    }

    /// <summary>After the win: each step left turns a random plain block into a line bomb and scores.</summary>
    void ProcessEndStepRewarding(float now)
    {
        if (now < m_nextRewardTime)
        {
            return;
        }
        if (PlayingStageData.StepLimit <= 0)
        {
            SetGameFlow(TGameFlow.EGameState_EndEatingSpecial);
            return;
        }
        Position pos = RandomPlainCell();
        if (pos.IsAvailable())
        {
            LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
            block.special = m_gameArea.m_gameSeed.Next() % 2 == 0 ? TSpecialBlock.EatLineDir0 : TSpecialBlock.EatLineDir1;
            block.RefreshBlockSprite();
            AddGridFlash(pos, 0f);
        }
        PlayingStageData.StepLimit--;
        AddProgress(StepRewardScore, 0, 0);
        RefreshStep();
        m_nextRewardTime = now + StepRewardInterval;
    }
    #endregion

    #region Swap
    /// <summary>
    /// Takes the player's swap: a press on a block and a move (or a release) onto a neighbour
    /// swaps the two, while the level is played and no window is open.
    /// </summary>
    void ProcessInput()
    {
        if (m_gameFlow != TGameFlow.EGameState_Playing || timerMoveBlock.GetState() == TimerState.TimerStart
            || (BaseApplication.BaseSingleton.mCurGameState != null && BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null))
        {
            m_pressed = false;
            return;
        }
        Camera camera = GlobalVars.cameraGame != null ? GlobalVars.cameraGame.GetComponent<Camera>() : Camera.main;
        Vector3 world = camera.ScreenToWorldPoint(Input.mousePosition);
        Position cell = PosToCell(m_board.InverseTransformPoint(world));
        if (Input.GetMouseButtonDown(0))
        {
            ClearHelpPoint();
            PurchasedItem item = GetChosenItem();
            if (item != PurchasedItem.None && item != PurchasedItem.ItemInGame_Exchange)
            {
                // An item chosen on the bottom window works on the touched block instead of a swap.
                m_pressed = false;
                if (cell.IsAvailable())
                {
                    ApplyItem(item, cell);
                }
                return;
            }
            m_pressed = cell.IsAvailable() && IsSwappable(cell);
            m_pressedPos = cell;
            return;
        }
        if (!m_pressed || (!Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0)))
        {
            return;
        }
        if (cell.IsAvailable() && cell != m_pressedPos)
        {
            m_pressed = false;
            if (Math.Abs(cell.x - m_pressedPos.x) + Math.Abs(cell.y - m_pressedPos.y) == 1 && IsSwappable(cell))
            {
                m_itemExchange = GetChosenItem() == PurchasedItem.ItemInGame_Exchange && UseChosenItem();
                StartSwap(m_pressedPos, cell);
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            m_pressed = false;
        }
    }

    bool IsSwappable(Position pos)
    {
        LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
        return block != null && block.SelectAble() && !PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Cage) && pos.y >= m_swapLock[pos.x];
    }

    /// <summary>Swaps two blocks on the board and plays the swap; the board judges it when the swap has played.</summary>
    void StartSwap(Position p0, Position p1)
    {
        m_gameArea.ExchangeBlock(p0, p1);
        m_swapP0 = p0;
        m_swapP1 = p1;
        m_swapBack = false;
        timerMoveBlock.Play(m_gameArea.CurTime, SwapTime);
        m_lastActionTime = m_gameArea.CurTime;
        PlaySound("Swap");
    }

    void OnSwapMoveEnd()
    {
        if (m_swapBack)
        {
            m_swapBack = false;
            return;
        }
        if (m_itemExchange)
        {
            // The Exchange item's swap stays without a match; a line it made is eaten as the board settles.
            m_itemExchange = false;
            m_hasHelp = false;
            m_gameArea.SetIdleStateEatPos(m_swapP0);
            m_gameArea.SetIdleStateEatPos(m_swapP1);
            m_gameArea.m_needProcessDropDownEnd = true;
            return;
        }
        m_gameArea.ProcessExchange(m_swapP0, m_swapP1);
    }

    /// <summary>The swap made no match: the board has swapped the blocks back, and this plays it.</summary>
    public void ChangeBackSelected(Position p0, Position p1)
    {
        m_swapBack = true;
        timerMoveBlock.Play(m_gameArea.CurTime, SwapTime);
        PlaySound("SwapBack");
    }

    /// <summary>A swap went through and used a step.</summary>
    public void OnExchanged()
    {
        m_comboCount = 0;
        m_hasHelp = false;
        ClearHelpPoint();
        RefreshStep();
        if (m_timeStopLeftStep > 0)
        {
            // The time bombs keep their count: the end of this turn takes off the one added here.
            m_timeStopLeftStep--;
            ForEachBlock((block, x, y) =>
            {
                if (block.special == TSpecialBlock.TimeBomb)
                {
                    block.TimeBombCountDown++;
                }
            });
        }
    }
    #endregion

    #region Items
    /// <summary>
    /// Applies the pre-game items chosen on the stage window, each used from the bag (one not
    /// owned is not applied), and the free one granted by a video, not used: 3 more moves, a bomb
    /// or a rainbow bomb on the board. The choices are cleared.
    /// </summary>
    void ApplyStartItems()
    {
        GameUserItemManager.ItemEvent = "PreGame";
        for (int i = 0; i < GlobalVars.StartStageItem.Length; i++)
        {
            if (GlobalVars.StartStageItem[i] != PurchasedItem.None && GameUserItemManager.Instance.UseItem(GlobalVars.StartStageItem[i], 1))
            {
                ApplyStartItem(GlobalVars.StartStageItem[i]);
            }
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None)
        {
            ApplyStartItem(GlobalVars.FreeStartStageItem);
            GlobalVars.FreeStartStageItem = PurchasedItem.None;
        }
    }

    void ApplyStartItem(PurchasedItem item)
    {
        TSpecialBlock special;
        switch (item)
        {
            case PurchasedItem.ItemPreGame_PlusStep:
                AddStep(StartItemSteps);
                return;
            case PurchasedItem.ItemPreGame_AddBomb:
                special = TSpecialBlock.Bomb;
                break;
            case PurchasedItem.ItemPreGame_AddEatColor:
                special = TSpecialBlock.Rainbow;
                break;
            default:
                return;
        }
        Position pos = RandomPlainCell();
        if (pos.IsAvailable())
        {
            m_gameArea.m_blocks[pos.x, pos.y].special = special;
            m_gameArea.m_blocks[pos.x, pos.y].RefreshBlockSprite();
        }
    }

    /// <summary>A random cell with a plain block that may be swapped and is not caged, or UnAvailablePos.</summary>
    Position RandomPlainCell()
    {
        List<Position> candidates = new List<Position>();
        ForEachBlock((block, x, y) =>
        {
            if (block.special == TSpecialBlock.Normal && block.SelectAble() && !PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
            {
                candidates.Add(new Position(x, y));
            }
        });
        return candidates.Count > 0 ? candidates[m_gameArea.m_gameSeed.Next(0, candidates.Count)] : Position.UnAvailablePos;
    }

    /// <summary>The in-level item chosen on the bottom window for the next touch, or None.</summary>
    PurchasedItem GetChosenItem()
    {
        if (!UIWindowManager.Singleton.IsVisible<UIGameBottom>())
        {
            return PurchasedItem.None;
        }
        return UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ChosenItem;
    }

    /// <summary>Spends the chosen item and lets the choice go; false when none is owned.</summary>
    bool UseChosenItem()
    {
        bool used = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().UseChosenItem();
        GlobalVars.UsingItem = PurchasedItem.None;
        return used;
    }

    /// <summary>
    /// Uses the chosen in-level item on the touched block, which must be at rest: the shuffle, the
    /// hammer (smashes the piece), the chocolate and time stoppers (for ItemStopSteps steps), the
    /// rainbow (a plain piece becomes a rainbow bomb). No step is used; a block the item cannot
    /// work on keeps the choice.
    /// </summary>
    void ApplyItem(PurchasedItem item, Position pos)
    {
        LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
        if (block == null || block.CurState != BlockState.Normal
            || (item == PurchasedItem.ItemInGame_Rainbow && (block.special != TSpecialBlock.Normal || !block.SelectAble())))
        {
            return;
        }
        if (!UseChosenItem())
        {
            return;
        }
        switch (item)
        {
            case PurchasedItem.ItemInGame_Resort:
                Restore();
                break;
            case PurchasedItem.ItemInGame_Hammer:
                m_gameArea.EatBlock(pos, CapsConfig.EatEffect, "Eat", CapsConfig.EatAnim);
                break;
            case PurchasedItem.ItemInGame_ChocoStoper:
                m_gameArea.m_chocolateMachineGrownLeftStep = ItemStopSteps;
                break;
            case PurchasedItem.ItemInGame_TimeStoper:
                m_timeStopLeftStep = ItemStopSteps;
                break;
            case PurchasedItem.ItemInGame_Rainbow:
                block.special = TSpecialBlock.Rainbow;
                block.RefreshBlockSprite();
                AddGridFlash(pos, 0f);
                break;
        }
        m_lastActionTime = m_gameArea.CurTime;
        // The board changed: the hint is found again (and the stage checked) once it has settled.
        m_hasHelp = false;
        m_gameArea.m_needCheckStageFinished = true;
    }
    #endregion

    #region Hint and shuffle
    /// <summary>
    /// Finds the swap the hint shows, on a logic-only copy of the board. A swap that meets the
    /// goals comes first (the copy's estimate leaves it swapped), then two specials or a rainbow
    /// swapped together, then the swap whose line is longest. False when no swap does anything.
    /// </summary>
    bool FindHelpMove(out Position p0, out Position p1)
    {
        p0 = Position.UnAvailablePos;
        p1 = Position.UnAvailablePos;
        m_aiArea.AICopyArea(m_gameArea);
        FillEatBuffer(m_aiArea);
        if (m_aiArea.EstimateAIScore() == 999)
        {
            List<Position> changed = new List<Position>();
            for (int x = 0; x < BlockCountX; x++)
            {
                for (int y = 0; y < BlockCountY; y++)
                {
                    LogicBlock a = m_gameArea.m_blocks[x, y];
                    LogicBlock b = m_aiArea.m_blocks[x, y];
                    if (a != null && b != null && (a.color != b.color || a.special != b.special))
                    {
                        changed.Add(new Position(x, y));
                    }
                }
            }
            m_aiArea.AICopyArea(m_gameArea);
            // Only a swap that plays counts.
            if (changed.Count == 2 && SwapValue(m_aiArea, changed[0], changed[1]) > 0)
            {
                p0 = changed[0];
                p1 = changed[1];
                return true;
            }
        }
        int best = 0;
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                Position pos = new Position(x, y);
                for (TDirection dir = TDirection.EDir_Down; dir <= TDirection.EDir_Right; dir++)
                {
                    Position next = GoTo(pos, dir, 1);
                    if (!next.IsAvailable())
                    {
                        continue;
                    }
                    int value = SwapValue(m_aiArea, pos, next);
                    if (value > best)
                    {
                        best = value;
                        p0 = pos;
                        p1 = next;
                    }
                }
            }
        }
        return best > 0;
    }

    /// <summary>The estimate counts every slot of the eat buffer, so the slots not yet used name a cell with a block.</summary>
    static void FillEatBuffer(GameArea area)
    {
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                if (area.m_blocks[x, y] != null)
                {
                    for (int i = 0; i < area.allEatBlockPos.Length; i++)
                    {
                        area.allEatBlockPos[i] = new Position(x, y);
                    }
                    return;
                }
            }
        }
    }

    /// <summary>What swapping two cells of a board is worth: 0 for nothing, more for longer lines and specials.</summary>
    int SwapValue(GameArea area, Position p0, Position p1)
    {
        LogicBlock b0 = area.m_blocks[p0.x, p0.y];
        LogicBlock b1 = area.m_blocks[p1.x, p1.y];
        if (b0 == null || b1 == null || !b0.SelectAble() || !b1.SelectAble()
            || area.PlayingStageData.CheckFlag(p0.x, p0.y, GridFlag.Cage) || area.PlayingStageData.CheckFlag(p1.x, p1.y, GridFlag.Cage))
        {
            return 0;
        }
        GameArea.SepcialDropConfig c0 = area.GetSpecialCounter(b0.special).config;
        GameArea.SepcialDropConfig c1 = area.GetSpecialCounter(b1.special).config;
        if (!c0.exchange || !c1.exchange)
        {
            return 0;
        }
        if (GameUitil.IsBomb(b0.special) && GameUitil.IsBomb(b1.special))
        {
            return 200;
        }
        if ((b0.special == TSpecialBlock.Rainbow || b1.special == TSpecialBlock.Rainbow) && (c0.hasColor || c1.hasColor))
        {
            return 100;
        }
        int value = 0;
        area.ExchangeBlock(p0, p1);
        foreach (Position pos in new[] { p0, p1 })
        {
            TSpecialBlock genSpecial;
            Position genPos;
            int maxCount;
            int sameCount;
            int k;
            if (area.CheckEatLine(pos, area.allEatBlockPos, out genSpecial, out genPos, out maxCount, out sameCount, out k))
            {
                value = Math.Max(value, sameCount * 10 + (genSpecial != TSpecialBlock.Normal ? 50 : 0));
            }
        }
        area.ExchangeBlock(p0, p1);
        return value;
    }

    void ShowHelp()
    {
        m_helpShown = true;
        foreach (Position pos in new[] { m_helpP0, m_helpP1 })
        {
            LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
            if (block != null)
            {
                block.EnableAndPlayAnim("Help");
            }
        }
    }

    /// <summary>Takes the hint away and starts the wait for it again.</summary>
    public void ClearHelpPoint()
    {
        if (m_helpShown)
        {
            foreach (Position pos in new[] { m_helpP0, m_helpP1 })
            {
                LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
                if (block != null)
                {
                    block.StopAnim();
                }
            }
        }
        m_helpShown = false;
        m_lastActionTime = Timer.GetGameTimeSinceStartUp();
    }

    /// <summary>
    /// Shuffles the resting blocks (plain ones and the specials that may be shuffled) until the
    /// board has a move and no line: each try shuffles them, then moves a block that makes a line
    /// to another place, a few rounds. False when no try gives such a board.
    /// </summary>
    bool Restore()
    {
        List<Position> cells = new List<Position>();
        List<LogicBlock> blocks = new List<LogicBlock>();
        ForEachBlock((block, x, y) =>
        {
            if (block.CurState == BlockState.Normal && !PlayingStageData.CheckFlag(x, y, GridFlag.Cage)
                && (block.special == TSpecialBlock.Normal || m_gameArea.GetSpecialCounter(block.special).config.canRestore))
            {
                cells.Add(new Position(x, y));
                blocks.Add(block);
            }
        });
        for (int attempt = 0; attempt < RestoreTries; attempt++)
        {
            for (int i = blocks.Count - 1; i > 0; i--)
            {
                SwapInList(blocks, i, m_gameArea.m_gameSeed.Next(0, i + 1));
            }
            PlaceBlocks(cells, blocks);
            bool hasLine = true;
            for (int round = 0; round < 5 && hasLine; round++)
            {
                hasLine = false;
                for (int i = 0; i < cells.Count; i++)
                {
                    if (LineAt(cells[i]))
                    {
                        hasLine = true;
                        SwapInList(blocks, i, m_gameArea.m_gameSeed.Next(0, blocks.Count));
                        PlaceBlocks(cells, blocks);
                    }
                }
            }
            Position a;
            Position b;
            if (!hasLine && FindHelpMove(out a, out b))
            {
                PlaySound("Shuffle");
                return true;
            }
        }
        return false;
    }

    static void SwapInList(List<LogicBlock> blocks, int i, int j)
    {
        LogicBlock t = blocks[i];
        blocks[i] = blocks[j];
        blocks[j] = t;
    }

    void PlaceBlocks(List<Position> cells, List<LogicBlock> blocks)
    {
        for (int i = 0; i < cells.Count; i++)
        {
            m_gameArea.m_blocks[cells[i].x, cells[i].y] = blocks[i];
            blocks[i].x = cells[i].x;
            blocks[i].y = cells[i].y;
        }
    }

    /// <summary>True when the block on the cell makes a line (or a square) with its neighbours.</summary>
    bool LineAt(Position pos)
    {
        TSpecialBlock genSpecial;
        Position genPos;
        int maxCount;
        int sameCount;
        int k;
        return m_gameArea.CheckEatLine(pos, m_gameArea.allEatBlockPos, out genSpecial, out genPos, out maxCount, out sameCount, out k);
    }
    #endregion

    #region Special effects
    public TSpecialEffect GetCurSpecialEffect()
    {
        return m_curSpecialEffect;
    }

    /// <summary>Starts a special combination's board-wide effect, played for duration (the line and bomb kinds last until their blocks are eaten).</summary>
    public void SetSpecialEffectState(TSpecialEffect effect, float duration)
    {
        m_curSpecialEffect = effect;
        m_effectEndTime = m_gameArea.CurTime + duration;
        m_nextEffectEatTime = m_gameArea.CurTime + SpecialEatInterval;
        m_effectQueue.Clear();
        if (m_gameFlow == TGameFlow.EGameState_Playing)
        {
            SetGameFlow(TGameFlow.EGameState_EffectTime);
        }
    }

    /// <summary>
    /// The colour and the cell of the effect. A rainbow with a line bomb, a bomb, a cross bomb or a
    /// fly bomb turns every resting block of the colour into that special now, and they are eaten
    /// one by one.
    /// </summary>
    public void SetSpecialEffectColorAndPos(TBlockColor color, Position pos)
    {
        m_colorToBomb = color;
        m_effectPos = pos;
        TSpecialBlock target;
        switch (m_curSpecialEffect)
        {
            case TSpecialEffect.EEatAColorNDDir:
                target = TSpecialBlock.EatLineDir0;
                break;
            case TSpecialEffect.EEatAColorNDBomb:
                target = TSpecialBlock.Bomb;
                break;
            case TSpecialEffect.EEatAColorNDXBomb:
                target = TSpecialBlock.XBomb;
                break;
            case TSpecialEffect.EEatAColorNDFlyBomb:
                target = TSpecialBlock.FlyBomb;
                break;
            default:
                return;
        }
        ForEachBlock((block, x, y) =>
        {
            if (block.color != color || block.IsEating() || block.IsDroping() || block.CurState == BlockState.Locked)
            {
                return;
            }
            if (block.special == TSpecialBlock.Normal)
            {
                block.special = target == TSpecialBlock.EatLineDir0 && m_gameArea.m_gameSeed.Next() % 2 == 1 ? TSpecialBlock.EatLineDir1 : target;
                block.RefreshBlockSprite();
                AddGridFlash(new Position(x, y), 0f);
            }
            else if (!GameUitil.IsBomb(block.special) || block.special == TSpecialBlock.Rainbow)
            {
                return;
            }
            m_effectQueue.Add(new Position(x, y));
        });
    }

    void ProcessSpecialEffect(float now)
    {
        switch (m_curSpecialEffect)
        {
            case TSpecialEffect.ENone:
                return;
            case TSpecialEffect.EEatAColor:
                if (now < m_effectEndTime)
                {
                    return;
                }
                for (int x = 0; x < BlockCountX; x++)
                {
                    for (int y = 0; y < BlockCountY; y++)
                    {
                        Position pos = new Position(x, y);
                        LogicBlock block = m_gameArea.m_blocks[x, y];
                        if (m_colorToBomb == TBlockColor.Null)
                        {
                            if (PlayingStageData.GridData[x, y] != 0 && pos != m_effectPos)
                            {
                                m_gameArea.EatBlock(pos, CapsConfig.RainbowEatEffect, null, null, 0f, false, true);
                            }
                        }
                        else if (block != null && block.color == m_colorToBomb && block.special != TSpecialBlock.Rainbow && !block.IsEating()
                            && m_gameArea.GetSpecialCounter(block.special).config.hasColor)
                        {
                            m_gameArea.EatBlock(pos, CapsConfig.RainbowEatEffect, null, null, 0f, false, true);
                        }
                    }
                }
                EndSpecialEffect();
                break;
            case TSpecialEffect.EAllDirBig:
                if (now < m_effectEndTime)
                {
                    return;
                }
                m_gameArea.EatALLDirLine(m_effectPos, true, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, -1);
                EndSpecialEffect();
                break;
            default:
                if (now < m_nextEffectEatTime)
                {
                    return;
                }
                if (m_effectQueue.Count > 0)
                {
                    Position pos = m_effectQueue[0];
                    m_effectQueue.RemoveAt(0);
                    LogicBlock block = m_gameArea.m_blocks[pos.x, pos.y];
                    if (block != null && !block.IsEating())
                    {
                        m_gameArea.EatBlock(pos, CapsConfig.EatEffect, null, null, 0f, false, true);
                    }
                    m_nextEffectEatTime = now + SpecialEatInterval;
                }
                else
                {
                    EndSpecialEffect();
                }
                break;
        }
    }

    void EndSpecialEffect()
    {
        m_curSpecialEffect = TSpecialEffect.ENone;
        m_effectQueue.Clear();
        if (m_gameFlow == TGameFlow.EGameState_EffectTime)
        {
            SetGameFlow(m_flowBeforeEffect);
        }
    }
    #endregion

    #region Board jobs
    /// <summary>The board's turn has settled: the scores earned and the jet bottles hit are shown, and the items of random item boxes given.</summary>
    public void OnDropEndFinished()
    {
        FlushScores();
        // A jet bottle shows the hits it has left.
        foreach (Position pos in m_gameArea.m_bottleHitMap.Keys)
        {
            ProcessGridSprites(pos.x, pos.y);
        }
        foreach (var pair in m_gameArea.m_genItems)
        {
            GameUserItemManager.Instance.AddItem(pair.Value, 1);
        }
        m_gameArea.m_genItems.Clear();
    }

    /// <summary>Matches were eaten: the scores they earned are shown.</summary>
    public void ProcessTempBlocks()
    {
        FlushScores();
    }

    public void PlayVirusFission(GameArea area, int count)
    {
        foreach (var pair in area.m_virusFissions)
        {
            RefreshBlock(pair.Key);
            RefreshBlock(pair.Value);
        }
        PlaySound("VirusFission");
        AfterBoardJob(() => area.OnVirusFissionEnd(count));
    }

    public void PlayVirusInfect(GameArea area, int count)
    {
        foreach (var pair in area.m_virusInfects)
        {
            RefreshBlock(Position.CreatePosition(pair.Key));
            RefreshBlock(Position.CreatePosition(pair.Value));
        }
        PlaySound("VirusInfect");
        AfterBoardJob(() => area.OnVirusInfectEnd(count));
    }

    public void PlayJetBlock(GameArea area, int count)
    {
        foreach (var pair in area.m_jetMap)
        {
            ProcessGridSprites(pair.Key.x, pair.Key.y);
            foreach (Position pos in pair.Value)
            {
                RefreshBlock(pos);
                AddGridFlash(pos, 0f);
            }
        }
        PlaySound("JetBottle");
        AfterBoardJob(() => area.OnJetBlockEnd(count));
    }

    /// <summary>Shows what a destroyed special spread over the board.</summary>
    public void ShowGenArea(GameArea area)
    {
        foreach (var list in new[] { area.m_genAreaBlocks, area.m_genAreaGrid })
        {
            foreach (var pair in list)
            {
                foreach (GameArea.DelyGen gen in pair.Value)
                {
                    if (gen != null)
                    {
                        ProcessGridSprites(gen.x, gen.y, true);
                    }
                }
            }
        }
    }

    /// <summary>Runs the board's callback when the job has played, unless the level was left meanwhile.</summary>
    void AfterBoardJob(Action done)
    {
        int generation = m_generation;
        Timer.AddDelayFunc(BoardJobTime, () =>
        {
            if (generation == m_generation)
            {
                done();
            }
        });
    }

    void RefreshBlock(Position pos)
    {
        if (pos.IsAvailable() && m_gameArea.m_blocks[pos.x, pos.y] != null)
        {
            m_gameArea.m_blocks[pos.x, pos.y].RefreshBlockSprite();
        }
    }
    #endregion

    #region Goals and score
    /// <summary>Counts a piece toward a goal of the logic-only board.</summary>
    public void AICollect(TBlockColor color)
    {
        AICollect(FindGoal(color));
    }

    public void AICollect(int collectIndex)
    {
        if (collectIndex > -1)
        {
            m_aiArea.PlayingStageData.CollectCount[collectIndex]++;
        }
    }

    int FindGoal(TBlockColor color)
    {
        for (int i = 0; i < 4; i++)
        {
            if (PlayingStageData.CollectColors[i] == color && GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>Counts a piece of the kind toward its goal, if the stage has one, and flies it to the head.</summary>
    public void TriggerCollect(TBlockColor color, string effectName, Position pos)
    {
        int index = FindGoal(color);
        AddCollect(pos.x, pos.y, index, effectName, pos, null, null);
    }

    public void TriggerCollect(TBlockColor color, string effectName, Position pos, Position flyFrom)
    {
        int index = FindGoal(color);
        AddCollect(pos.x, pos.y, index, effectName, flyFrom, null, null);
    }

    /// <summary>
    /// Counts a piece toward the goal at collectIndex while it is unfinished, and flies its icon
    /// (imgName, or the goal's icon) from the cell to the goal on the head; onArrived runs when
    /// it lands.
    /// </summary>
    public void AddCollect(int x, int y, int collectIndex, string effectName, Position flyFrom, string imgName, Action onArrived)
    {
        if (collectIndex < 0 || PlayingStageData.CollectCount[collectIndex] >= GlobalVars.CurStageData.CollectCount[collectIndex])
        {
            return;
        }
        PlayingStageData.CollectCount[collectIndex]++;
        m_scoreToShow[x, y] += 100;
        string icon = imgName ?? GameUitil.CollectColorToIcon(PlayingStageData.CollectColors[collectIndex], false);
        Vector3 from = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[flyFrom.x, flyFrom.y].trans, m_gameHeadUI.CurCamera);
        int generation = m_generation;
        int index = collectIndex;
        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite1, icon, from, CollectTargetUIPos[index], CollectFlyTime, 0f, () =>
        {
            if (generation != m_generation)
            {
                return;
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                if (UIWindowManager.Singleton.IsVisible<UIGameChallengeHead>())
                {
                    UIGameChallengeHead head = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
                    head.m_collectCountToShow[index]++;
                    head.PlayCollectAnim(index);
                }
            }
            else if (UIWindowManager.Singleton.IsVisible<UIGameHead>())
            {
                UIGameHead head = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
                head.m_collectCountToShow[index]++;
                head.PlayCollectAnim(index);
            }
            if (onArrived != null)
            {
                onArrived();
            }
        });
    }

    /// <summary>Keeps score earned on a cell, to be shown there.</summary>
    public void AddScoreToShow(int score, int x, int y)
    {
        m_scoreToShow[x, y] += score;
    }

    /// <summary>Adds to the score at once.</summary>
    public void AddProgress(int score, int x, int y)
    {
        m_progress += score;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            if (UIWindowManager.Singleton.IsVisible<UIGameChallengeHead>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeProgress(score);
            }
        }
        else if (UIWindowManager.Singleton.IsVisible<UIGameHead>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeProgress(score);
        }
    }

    /// <summary>Shows the score kept on a cell and adds it to the score.</summary>
    public void ShowProgress(int x, int y)
    {
        int score = m_scoreToShow[x, y];
        if (score > 0)
        {
            m_scoreToShow[x, y] = 0;
            AddProgress(score, x, y);
        }
    }

    void FlushScores()
    {
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                ShowProgress(x, y);
            }
        }
    }

    /// <summary>
    /// A line of count blocks was eaten at pos: each line of a turn scores more than the one
    /// before, and a line that made a special (factor 1 to 3) more than a plain one (4).
    /// </summary>
    public void AddCombo(int count, Position pos, int scoreKItem)
    {
        m_comboCount++;
        m_scoreToShow[pos.x, pos.y] += count * 10 * (5 - scoreKItem) * m_comboCount;
        PlaySound("Combo" + Math.Min(m_comboCount, 8));
    }

    /// <summary>A swap made a special.</summary>
    public void TriggerGetBomb()
    {
        m_noBombCount = 0;
    }

    /// <summary>A swap made a line without a special.</summary>
    public void TriggerMatchWithoutBomb()
    {
        m_noBombCount++;
    }

    /// <summary>A swap set a special off.</summary>
    public void ClearNoBombCount()
    {
        m_noBombCount = 0;
    }

    void RefreshStep()
    {
        int step = PlayingStageData.StepLimit;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            if (UIWindowManager.Singleton.IsVisible<UIGameChallengeHead>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeStep(step);
            }
        }
        else if (UIWindowManager.Singleton.IsVisible<UIGameHead>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(step);
        }
    }
    #endregion

    #region View
    /// <summary>Finds the parts of the board's view and makes its cells, once.</summary>
    void BindView()
    {
        if (m_view != null)
        {
            return;
        }
        m_view = gameObject;
        m_board = m_view.transform.Find("Board");
        m_blockRoot = m_board.Find("Blocks");
        m_capsPool = m_board.Find("CapsPool").gameObject;
        m_gameTransporter = m_board.Find("Transporter").GetComponent<GameTransporter>();
        m_blockTemplate = m_view.transform.Find("Templates/Block").gameObject;
        // Blocks of an earlier GameLogic on the same view are not this one's.
        foreach (Transform old in m_blockRoot)
        {
            Object.Destroy(old.gameObject);
        }
        Transform gridRoot = m_board.Find("GridBack");
        GameObject gridTemplate = m_view.transform.Find("Templates/Grid").gameObject;
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                string name = "Grid" + x + "_" + y;
                Transform node = gridRoot.Find(name);
                if (node == null)
                {
                    node = Object.Instantiate(gridTemplate, gridRoot).transform;
                    node.name = name;
                    node.localPosition = CellPos(x, y);
                }
                GridBack grid = new GridBack();
                grid.trans = node;
                grid.sprite = node.GetComponent<UISprite>();
                grid.layer2 = node.Find("Layer2").GetComponent<UISprite>();
                grid.flowerBg = node.Find("FlowerBg").GetComponent<UISprite>();
                grid.bigGridNode = node.Find("BigGrid");
                m_gridBackImage[x, y] = grid;
            }
        }
    }

    /// <summary>Makes the node of a new block from the view's block template.</summary>
    public GameObject CreateBlockNode()
    {
        GameObject node = Object.Instantiate(m_blockTemplate, m_blockRoot);
        node.name = "Block";
        return node;
    }

    /// <summary>Places every block's node: its cell, its fall, the swap, a conveyor's move and blast pushes.</summary>
    void UpdateBlockNodes()
    {
        float now = m_gameArea.CurTime;
        float swapT = timerMoveBlock.GetState() == TimerState.TimerStart ? timerMoveBlock.GetProgress(now) : 1f;
        float autoT = -1f;
        if (m_gameArea.m_autoMoveStartTime > 0.1f && m_gameArea.m_autoMoveList.Count > 0)
        {
            autoT = Mathf.Clamp01((now - m_gameArea.m_autoMoveStartTime) / GameArea.AutoMoveDuration);
        }
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                GameBlock block = m_gameArea.m_blocks[x, y] as GameBlock;
                if (block == null)
                {
                    continue;
                }
                Vector3 pos = CellPos(x, y) + new Vector3(block.x_move, -block.y_move, 0f);
                Position cell = new Position(x, y);
                if (swapT < 1f && (cell == m_swapP0 || cell == m_swapP1))
                {
                    Position other = cell == m_swapP0 ? m_swapP1 : m_swapP0;
                    pos += (CellPos(other.x, other.y) - CellPos(x, y)) * (1f - swapT);
                }
                if (autoT >= 0f)
                {
                    foreach (GameArea.AutoMoveBlock move in m_gameArea.m_autoMoveList)
                    {
                        if (move.block == block && move.from == cell)
                        {
                            pos += (CellPos(move.to.x, move.to.y) - CellPos(x, y)) * autoT;
                        }
                    }
                }
                pos += (Vector3)block.GetImpactOffset(now);
                block.m_blockTransform.localPosition = pos;
                block.m_blockTransform.name = m_blockNames[x, y];
                if (!block.m_blockTransform.gameObject.activeSelf)
                {
                    block.SetVisible(true);
                }
            }
        }
        HideFreeBlocks();
    }

    void HideFreeBlocks()
    {
        foreach (LogicBlock free in m_gameArea.m_capBlockFreeList)
        {
            GameBlock block = free as GameBlock;
            if (block != null && block.m_blockTransform.gameObject.activeSelf)
            {
                block.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Shows a cell as its flags are: its ground (jelly, double jelly, fruit exit), the obstacle
    /// over it (stone layers, chocolate, its machine, jet bottle, cage), its flower and its big
    /// block; refreshBlock shows its block again too.
    /// </summary>
    public void ProcessGridSprites(int x, int y, bool refreshBlock = false)
    {
        GridBack grid = m_gridBackImage[x, y];
        StageData stage = PlayingStageData;
        grid.trans.gameObject.SetActive(stage.GridData[x, y] != 0);
        if (stage.CheckFlag(x, y, GridFlag.JellyDouble))
        {
            grid.sprite.spriteName = "JellyDouble";
        }
        else if (stage.CheckFlag(x, y, GridFlag.Jelly))
        {
            grid.sprite.spriteName = "Jelly";
        }
        else if (stage.CheckFlag(x, y, GridFlag.FruitExit))
        {
            grid.sprite.spriteName = "FruitExit";
        }
        else
        {
            grid.sprite.spriteName = "Grid";
        }

        string layer = null;
        for (int i = 5; i >= 0 && layer == null; i--)
        {
            if (stage.CheckFlag(x, y, (GridFlag)((int)GridFlag.Stone << i)))
            {
                layer = i == 0 ? "Stone" : "Stone" + (i + 1);
            }
        }
        if (layer == null)
        {
            if (stage.CheckFlag(x, y, GridFlag.Chocolate))
            {
                layer = "Chocolate";
            }
            else if (stage.CheckFlag(x, y, GridFlag.ChocolateMachine))
            {
                layer = "ChocolateMachine";
            }
            else if (stage.CheckFlag(x, y, GridFlag.JetBottle))
            {
                layer = "Bottle" + (int)m_gameArea.m_gridDatas[x, y].gridColor + "_" + m_gameArea.m_gridDatas[x, y].hp;
            }
            else if (stage.CheckFlag(x, y, GridFlag.Cage))
            {
                layer = "Cage";
            }
        }
        grid.layer2.gameObject.SetActive(layer != null);
        if (layer != null)
        {
            grid.layer2.spriteName = layer;
        }

        grid.flowerBg.gameObject.SetActive(stage.CheckFlag(x, y, GridFlag.Flower));
        if (stage.CheckFlag(x, y, GridFlag.Flower))
        {
            RefreshFlowers(x, y);
        }

        grid.bigGridNode.gameObject.SetActive(grid.bigGrid != null);
        if (grid.bigGrid != null)
        {
            grid.bigGrid.GetComponent<UISprite>().spriteName = "BigGrid" + m_gameArea.m_gridDatas[x, y].bigGridData.ID;
        }

        if (refreshBlock && m_gameArea.m_blocks[x, y] != null)
        {
            m_gameArea.m_blocks[x, y].RefreshBlockSprite();
        }
    }

    /// <summary>Shows how many colours a flower has left.</summary>
    public void RefreshFlowers(int x, int y)
    {
        List<TBlockColor> colors = m_gameArea.m_gridDatas[x, y].flowerColor;
        int left = 0;
        if (colors != null)
        {
            foreach (TBlockColor color in colors)
            {
                if (color != TBlockColor.None)
                {
                    left++;
                }
            }
        }
        m_gridBackImage[x, y].flowerBg.spriteName = "Flower" + left;
    }

    /// <summary>A jelly layer was cleared: the cell shows it and the jelly (or syrup) goal counts it.</summary>
    public void HitJelly(Position pos, bool wasDouble)
    {
        ProcessGridSprites(pos.x, pos.y);
        AddScoreToShow(wasDouble ? 50 : 100, pos.x, pos.y);
        TriggerCollect(Array.IndexOf(PlayingStageData.CollectColors, TBlockColor.Syrup) >= 0 ? TBlockColor.Syrup : TBlockColor.Jelly, "Jelly", pos);
    }

    /// <summary>A cage breaks: its sprite goes.</summary>
    public void EatCage(int x, int y)
    {
        m_gridBackImage[x, y].layer2.gameObject.SetActive(false);
        AddGridParticleEffect("CageEffect", "Cage", new Position(x, y), 0f);
    }

    /// <summary>A block starts being eaten: it counts toward its goal and plays its eat effect.</summary>
    public void PlayEatEffect(GameBlock block, int x, int y)
    {
        Position pos = new Position(x, y);
        if (block.CollectIndex > -1)
        {
            AddCollect(x, y, block.CollectIndex, block.EatEffectName, pos, null, null);
        }
        if (!string.IsNullOrEmpty(block.EatEffectName) || !string.IsNullOrEmpty(block.EatAudio))
        {
            AddGridParticleEffect(block.EatEffectName, block.EatAudio, pos, 0f);
        }
        if (!string.IsNullOrEmpty(block.EatAnimationName))
        {
            block.EnableAndPlayAnim(block.EatAnimationName);
        }
    }

    /// <summary>A block's eat is over; the board frees it (its node leaves the board) or, for a virus, changes it.</summary>
    public void OnBlockEated(GameBlock block, int x, int y)
    {
        block.StopAnim();
    }

    public void PlayDropSound()
    {
        PlaySound("Drop");
    }

    public void PlayNutDropSound()
    {
        PlaySound("NutDrop");
    }

    /// <summary>Plays a blast of eatRange cells at pos, and pushes the blocks up to impactRange cells beyond it.</summary>
    public void BombExplodeEffect(Position pos, int eatRange, int impactRange, bool big)
    {
        AddGridParticleEffect(big ? "BigBombEffect" : CapsConfig.BombEffect, "BlockBomb", pos, 0f);
        int range = eatRange + impactRange;
        for (int x = pos.x - range; x <= pos.x + range; x++)
        {
            for (int y = pos.y - range; y <= pos.y + range; y++)
            {
                Position p = new Position(x, y);
                int distance = Math.Abs(x - pos.x) + Math.Abs(y - pos.y);
                if (!p.IsAvailable() || distance <= eatRange || distance > range)
                {
                    continue;
                }
                GameBlock block = m_gameArea.m_blocks[x, y] as GameBlock;
                if (block != null)
                {
                    block.AddImpact(new Vector2(x - pos.x, pos.y - y).normalized * 35f, CapsConfig.EatBigBombEffectStartDelay);
                }
            }
        }
    }

    /// <summary>Plays a particle effect and its sound on a cell after the delay.</summary>
    public void AddGridParticleEffect(string effectName, string audioName, Position pos, float delay = 0f)
    {
        FlyEffectManager.Singleton.AddPartile(effectName, audioName, (int)GetXPos(pos), (int)GetYPos(pos), m_capsPool.transform, delay, 1);
    }

    public void AddGridFlash(Position pos, float delay)
    {
        AddGridParticleEffect("GridFlash", null, pos, delay);
    }

    /// <summary>A match made a special on the cell.</summary>
    public void AddCollectSpecialEffect(TSpecialBlock special, Position pos)
    {
        AddGridParticleEffect("Gen" + special, "GetSpecial", pos, 0f);
    }

    /// <summary>Flies an effect from one cell to another (a rainbow's shot), after the delay.</summary>
    public void AddFlyParticleEffect(string effectName, string audioName, Position from, Position to, float flyDuration, float delay, float eatDuration)
    {
        Vector3 start = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[from.x, from.y].trans, m_gameHeadUI.CurCamera);
        Vector3 end = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[to.x, to.y].trans, m_gameHeadUI.CurCamera);
        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite1, effectName, effectName, start, end, flyDuration, delay, null);
        if (!string.IsNullOrEmpty(audioName))
        {
            FlyEffectManager.Singleton.AddPartile(null, audioName, (int)GetXPos(to), (int)GetYPos(to), m_capsPool.transform, delay, 1);
        }
    }

    /// <summary>Plays an image with a tween preset over a cell.</summary>
    public void AddBlockTweenerAnim(string imgName, string effectName, Position pos, float delay)
    {
        FlyEffectManager.Singleton.AddTweenerImgAnim(EffectSprite.GameElemSprite1, imgName, effectName, m_gridBackImage[pos.x, pos.y].trans, delay, null);
    }

    /// <summary>Plays the sprite the parameter describes over a cell; returns the node it plays on.</summary>
    public Transform AddBlockTweenerAnim(AnimParameter parameter, Position pos)
    {
        FlyEffectManager.Singleton.AddFlyEffect(parameter);
        return m_gridBackImage[pos.x, pos.y].trans;
    }

    /// <summary>Where a cell is in the world.</summary>
    public Vector3 GetTransPos(int x, int y)
    {
        return m_gridBackImage[x, y].trans.position;
    }

    static void PlaySound(string name)
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play(name);
        }
    }

    void ForEachBlock(Action<LogicBlock, int, int> action)
    {
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                if (m_gameArea.m_blocks[x, y] != null)
                {
                    action(m_gameArea.m_blocks[x, y], x, y);
                }
            }
        }
    }
    #endregion
}
