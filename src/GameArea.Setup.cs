using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board's rules: its blocks and cells, the swap, the matches, the specials and obstacles,
/// the falling and refilling of blocks, and the jobs at the end of each turn. GameLogic plays the
/// real board (type GameBlock, blocks with nodes, see GameBlockArea); the hint search plays a
/// logic-only copy (type LogicOnly).
/// This part holds the fields, the constructor, the set-up of a stage, the refill (DropDown) and
/// the end of a turn (OnDropEnd).
/// </summary>
public partial class GameArea
{
    /// <summary>The seeded random numbers of a board, so that a stage plays the same each time.</summary>
    public class GameRandom
    {
        uint m_state;

        public GameRandom(int seed)
        {
            SetSeed(seed);
        }

        public void SetSeed(int seed)
        {
            m_state = (uint)seed;
            if (m_state == 0)
            {
                m_state = 0x9E3779B9;
            }
        }

        /// <summary>The state the numbers continue from; SetSeed with it repeats what follows.</summary>
        public int GetSeed()
        {
            return (int)m_state;
        }

        /// <summary>A number from 0 up.</summary>
        public int Next()
        {
            m_state ^= m_state << 13;
            m_state ^= m_state >> 17;
            m_state ^= m_state << 5;
            return (int)(m_state & 0x7fffffff);
        }

        /// <summary>A number from min up to max - 1, or min when the range is empty.</summary>
        public int Next(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return min + Next() % (max - min);
        }
    }

    /// <summary>How often a colour or a goal kind is on the board, and how often it was destroyed.</summary>
    public class GameCounter
    {
        public int currentCount;
        public int totalDestoryCount;
    }

    /// <summary>A cell whose eat is still to be processed, at startTime, with the block that was eaten there.</summary>
    public class DelayProceedGrid
    {
        public int x;
        public int y;
        public float startTime;
        public LogicBlock block;
    }

    /// <summary>A block that a conveyor portal moves from one cell to another.</summary>
    public class AutoMoveBlock
    {
        public Position from;
        public Position to;
        public LogicBlock block;
        /// <summary>True when the two cells are not neighbours.</summary>
        public bool bGap;
    }

    /// <summary>
    /// What a spreading special puts on a cell: a flag or a special, at genTime after the turn ends.
    /// genInStopDroping marks what waits until the blocks stop falling.
    /// </summary>
    public class DelyGen
    {
        public GridFlag genFlag;
        public TSpecialBlock genSpecial;
        public bool genInStopDroping;
        public float genTime;
        public int x;
        public int y;
    }

    public partial class SpecialCounter
    {
        /// <summary>How many of the special were destroyed.</summary>
        public int destoryCount;

        public void Reset()
        {
            currentCount = 0;
            dropDownCount = 0;
            destoryCount = 0;
            lastDropStep = -1000;
            m_stepCounter = 0;
            spaceCount = 0;
            nut1 = 0;
            nut2 = 0;
            nutIndex = 0;
            genLastTime = false;
        }

        /// <summary>
        /// True when a generator should drop this special now, in the given step: fewer than the
        /// rule's most are on the board, fewer than its total were dropped, its interval has
        /// passed since the last drop, and plain blocks were born since, so that two do not drop
        /// side by side.
        /// </summary>
        public bool NeedDrop(StageData.DropRule rule, int step)
        {
            if (rule == null)
            {
                return false;
            }
            if (currentCount >= rule.maxOnBoard)
            {
                return false;
            }
            if (rule.total > 0 && destoryCount + currentCount >= rule.total)
            {
                return false;
            }
            if (step - lastDropStep < Math.Max(rule.interval, 1) && m_stepCounter > 0)
            {
                return false;
            }
            if (genLastTime && spaceCount < 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>Counts a drop of this special in the given step.</summary>
        public void OnDrop(int step)
        {
            if (lastDropStep != step)
            {
                m_stepCounter = 0;
            }
            lastDropStep = step;
            m_stepCounter++;
            genLastTime = true;
            spaceCount = 0;
        }

        /// <summary>Counts a plain block born since this special last dropped.</summary>
        public void OnPlainBirth()
        {
            spaceCount++;
        }
    }

    /// <summary>Seconds a conveyor portal takes to move its blocks.</summary>
    public const float AutoMoveDuration = 0.4f;

    public BlockAreaType type;
    public LogicBlock[,] m_blocks;
    public GridData[,] m_gridDatas;
    /// <summary>The stage as this board plays it: its flags change and its steps count down.</summary>
    public StageData PlayingStageData;
    public GameRandom m_gameSeed;
    /// <summary>The board's clock, in seconds; GameLogic sets it from the game time every frame.</summary>
    public float CurTime;
    /// <summary>The steps this board has played (the turns that ended).</summary>
    public int m_curStep;

    public int DropingBlockCount;
    public int EatingBlockCount;
    public bool Dropping;
    public bool StopDropping;

    public bool m_stepChange;
    public bool m_isExchangeMatch;
    public bool m_needProcessDropDownEnd;
    public bool m_needAutoPortalMove;
    public bool m_needVirusInfect;
    public bool m_needSuperVirusRecovery;
    public bool m_needVirusFission;
    public bool m_needJetingBlock;
    public bool m_needGrowChocolate;
    public bool m_needCheckStageFinished;
    public bool m_timeBombIsBombed;
    public bool m_isEatingBigBlock;
    public bool m_bSlopeLocked;
    public bool m_hasAutoPortal;
    public bool m_bDropFromLeft;

    public int m_curEatingID;
    public int m_chocolateMachineGrownLeftStep;
    public float m_autoMoveStartTime;
    public int[] m_slopeDropLock;
    public Position m_chocolateGrowPos = Position.UnAvailablePos;
    public Position m_chocolateMachinePos = Position.UnAvailablePos;

    public LinkedList<LogicBlock> m_capBlockFreeList = new LinkedList<LogicBlock>();
    public List<DelayProceedGrid> m_delayProcessGridSet = new List<DelayProceedGrid>();
    public List<DelayProceedGrid> m_delayProceedClears = new List<DelayProceedGrid>();
    public List<Position> m_idleStateCheckList = new List<Position>();
    public List<Position> m_flyBombTargetExceptList = new List<Position>();
    public List<AutoMoveBlock> m_autoMoveList = new List<AutoMoveBlock>();
    public Dictionary<int, List<DelyGen>> m_genAreaBlocks = new Dictionary<int, List<DelyGen>>();
    public Dictionary<int, List<DelyGen>> m_genAreaGrid = new Dictionary<int, List<DelyGen>>();
    /// <summary>The items that random item boxes gave in this turn, by cell.</summary>
    public Dictionary<int, PurchasedItem> m_genItems = new Dictionary<int, PurchasedItem>();
    /// <summary>Each fission virus that split, and the cell it infected (UnAvailablePos for none).</summary>
    public Dictionary<Position, Position> m_virusFissions = new Dictionary<Position, Position>();
    /// <summary>Each cell a virus infected in this turn, and the cell the virus came from.</summary>
    public Dictionary<int, int> m_virusInfects = new Dictionary<int, int>();
    public List<int> m_superVirusInfectToList = new List<int>();
    public List<int> m_normalVirusInfectToList = new List<int>();
    /// <summary>Each jet bottle that fired, and the cells it recoloured.</summary>
    public Dictionary<Position, List<Position>> m_jetMap = new Dictionary<Position, List<Position>>();
    public Dictionary<Position, int> m_bottleHitMap = new Dictionary<Position, int>();
    public SpecialCounter[] m_specialDropCounter;
    public Position[] allEatBlockPos;
    public Position[] eatBlockPos;

    readonly Dictionary<TBlockColor, GameCounter> m_gameCounters = new Dictionary<TBlockColor, GameCounter>();

    public GameArea(BlockAreaType type)
    {
        this.type = type;
        if (type == BlockAreaType.GameBlock)
        {
            m_blocks = new GameBlock[GameLogic.BlockCountX, GameLogic.BlockCountY];
        }
        else
        {
            m_blocks = new LogicBlock[GameLogic.BlockCountX, GameLogic.BlockCountY];
        }
        m_gridDatas = new GridData[GameLogic.BlockCountX, GameLogic.BlockCountY];
        PlayingStageData = StageData.CreateStageData();
        m_gameSeed = new GameRandom(0);
        m_slopeDropLock = new int[GameLogic.BlockCountX];
        // A cross of two full lines, and the three cells of a square beside it.
        allEatBlockPos = new Position[GameLogic.BlockCountX + GameLogic.BlockCountY + 4];
        eatBlockPos = new Position[GameLogic.BlockCountX + GameLogic.BlockCountY + 4];
        Array values = Enum.GetValues(typeof(TSpecialBlock));
        m_specialDropCounter = new SpecialCounter[values.Length];
        foreach (TSpecialBlock sp in values)
        {
            m_specialDropCounter[(int)sp] = new SpecialCounter(sp, this);
        }
    }

    /// <summary>The counter of a special; every special has one, Normal included.</summary>
    public SpecialCounter GetSpecialCounter(TSpecialBlock sp)
    {
        return m_specialDropCounter[(int)sp];
    }

    /// <summary>The counter of a colour or a goal kind, made on first use.</summary>
    public GameCounter GetGameCounter(TBlockColor color)
    {
        GameCounter counter;
        if (!m_gameCounters.TryGetValue(color, out counter))
        {
            counter = new GameCounter();
            m_gameCounters.Add(color, counter);
        }
        return counter;
    }

    #region Set-up
    /// <summary>
    /// Sets the board up for PlayingStageData: frees the blocks of the last game, resets the
    /// working data, seeds the random numbers, fills every cell that holds a block (with the block
    /// the stage names, or a random colour that makes no line) and lays out the flowers, jet
    /// bottles and big blocks.
    /// </summary>
    public void InitStage(int seed)
    {
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                MakeBlockFree(x, y);
            }
        }
        foreach (TSpecialBlock sp in Enum.GetValues(typeof(TSpecialBlock)))
        {
            GetSpecialCounter(sp).Reset();
        }
        m_gameCounters.Clear();
        Clear();
        ClearLogic();
        m_autoMoveList.Clear();
        m_delayProceedClears.Clear();
        m_bottleHitMap.Clear();
        m_flyBombTargetExceptList.Clear();
        DropingBlockCount = 0;
        EatingBlockCount = 0;
        Dropping = false;
        m_stepChange = false;
        m_isEatingBigBlock = false;
        m_curEatingID = 0;
        m_curStep = 0;
        m_chocolateMachineGrownLeftStep = 0;
        m_autoMoveStartTime = 0f;
        m_chocolateGrowPos = Position.UnAvailablePos;
        m_chocolateMachinePos = Position.UnAvailablePos;
        SetSeed(seed);

        m_hasAutoPortal = false;
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
            if (pair.Value.flag > 1)
            {
                m_hasAutoPortal = true;
            }
        }

        InitGridDatas();
        InitFlowers();

        for (int y = 0; y < GameLogic.BlockCountY; y++)
        {
            for (int x = 0; x < GameLogic.BlockCountX; x++)
            {
                if (!PlayingStageData.CheckDropAble(x, y))
                {
                    continue;
                }
                LogicBlock block = GetFreeCapBlock();
                block.m_myArea = this;
                block.x = x;
                block.y = y;
                m_blocks[x, y] = block;
                TSpecialBlock sp = PlayingStageData.BlockSpecials[x, y];
                TBlockColor color = PlayingStageData.BlockColors[x, y];
                SetBirthSpecial(block, sp, color == TBlockColor.Clean ? 2 : color == TBlockColor.Cyan ? 1 : 0);
                if (color != TBlockColor.Null)
                {
                    block.color = color;
                }
                else if (sp == TSpecialBlock.Normal)
                {
                    // The random colour is tried again (the next colour round) while it makes a line.
                    for (int i = 0; i < PlayingStageData.ColorCount && IsHaveLine(new Position(x, y)); i++)
                    {
                        block.color = GetNextColor(block.color);
                    }
                }
                block.InitLockState(PlayingStageData.GridData[x, y]);
                RefreshCollectIndex(block);
            }
        }
        CalcSpecialCount();
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                if (m_blocks[x, y] != null)
                {
                    m_blocks[x, y].RefreshBlockSprite();
                }
            }
        }
    }

    /// <summary>Sets the working data of every cell from the stage: the jet bottles' hits and colours, the big blocks.</summary>
    void InitGridDatas()
    {
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                m_gridDatas[x, y] = new GridData();
                m_gridDatas[x, y].gridColor = TBlockColor.None;
                m_gridDatas[x, y].bigGridAttachTo = Position.UnAvailablePos;
                RefreshGridData(x, y);
                if (PlayingStageData.CheckFlag(x, y, GridFlag.JetBottle))
                {
                    m_gridDatas[x, y].hp = 3;
                }
            }
        }
        foreach (var pair in PlayingStageData.BigGridsMap)
        {
            Position anchor = Position.CreatePosition(pair.Key);
            foreach (Position offset in pair.Value.PositionArray)
            {
                Position p = new Position(anchor.x + offset.x, anchor.y + offset.y);
                m_gridDatas[p.x, p.y].bigGridData = pair.Value;
                m_gridDatas[p.x, p.y].bigGridAttachTo = anchor;
            }
            m_gridDatas[anchor.x, anchor.y].hp = pair.Value.HP;
        }
    }

    /// <summary>
    /// Gives a block its special and what goes with it: a random colour, the special's hits and
    /// indirect eat, the counters, a nut's kind and colour, a time bomb's countdown. A nut is of the kind
    /// given (1 or 2), or with 0 of a kind the goals still need.
    /// </summary>
    void SetBirthSpecial(LogicBlock block, TSpecialBlock sp, int nutKind = 0)
    {
        block.special = sp;
        block.color = GetRandomColor();
        if (sp == TSpecialBlock.Normal)
        {
            return;
        }
        SpecialCounter counter = GetSpecialCounter(sp);
        block.specialHitCount = counter.config.hitCount;
        block.IndirectionEat = counter.config.needIndirectionEat;
        counter.currentCount++;
        counter.dropDownCount++;
        switch (sp)
        {
            case TSpecialBlock.Nut:
                if (nutKind != 0)
                {
                    block.nutIndex = nutKind;
                }
                else if (NeedNut(1) && (counter.nutIndex != 1 || !NeedNut(2)))
                {
                    block.nutIndex = 1;
                }
                else if (NeedNut(2))
                {
                    block.nutIndex = 2;
                }
                else
                {
                    block.nutIndex = 1;
                }
                counter.nutIndex = block.nutIndex;
                if (block.nutIndex == 1)
                {
                    counter.nut1++;
                    block.color = TBlockColor.Cyan;
                }
                else
                {
                    counter.nut2++;
                    block.color = TBlockColor.Clean;
                }
                break;
            case TSpecialBlock.Virus:
            case TSpecialBlock.FissionVirus:
            case TSpecialBlock.SuperVirus:
                // A virus over nothing: cured, it turns into a plain block of its colour.
                block.saveSpecial = TSpecialBlock.Virus;
                break;
            case TSpecialBlock.TimeBomb:
                block.TimeBombCountDown = PlayingStageData.TimeBombCountDown == 0 ? 10 : PlayingStageData.TimeBombCountDown;
                break;
        }
    }

    /// <summary>True when more nuts of the kind (1: Cyan, 2: Clean) are needed than are on the board.</summary>
    bool NeedNut(int kind)
    {
        TBlockColor color = kind == 1 ? TBlockColor.Cyan : TBlockColor.Clean;
        int index = Array.IndexOf(PlayingStageData.CollectColors, color);
        if (index < 0 || GlobalVars.CurStageData == null)
        {
            return false;
        }
        int onBoard = kind == 1 ? GetSpecialCounter(TSpecialBlock.Nut).nut1 : GetSpecialCounter(TSpecialBlock.Nut).nut2;
        return GlobalVars.CurStageData.CollectCount[index] - PlayingStageData.CollectCount[index] - onBoard > 0;
    }

    /// <summary>
    /// Sets the goal a block counts toward when it is eaten: the index of the goal of its colour
    /// (a nut's colour names its kind), or of its special's goal, or -1.
    /// </summary>
    public void RefreshCollectIndex(LogicBlock block)
    {
        block.CollectIndex = -1;
        TBlockColor goal = GameUitil.GetBlockColor(block.special);
        if (goal == TBlockColor.Null)
        {
            if (block.special != TSpecialBlock.Normal && block.special != TSpecialBlock.Nut && !GetSpecialCounter(block.special).config.hasColor)
            {
                return;
            }
            goal = block.color;
        }
        for (int i = 0; i < 4; i++)
        {
            if (PlayingStageData.CollectColors[i] == goal && GlobalVars.CurStageData != null && GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                block.CollectIndex = i;
                return;
            }
        }
    }
    #endregion

    #region Cells
    /// <summary>
    /// Sets a cell's working data again from its flags: whether a neighbour's eat hits it, the
    /// colour of its jet bottle, and drops its big block once the flag is gone. Hit points are
    /// kept, since they count down.
    /// </summary>
    public void RefreshGridData(int x, int y)
    {
        bool indirect = PlayingStageData.CheckFlag(x, y, GridFlag.StoneUp | GridFlag.Chocolate | GridFlag.JetBottle | GridFlag.BigBlock | GridFlag.Flower);
        m_gridDatas[x, y].IndirectionEatCount = indirect ? -1 : 0;
        if (PlayingStageData.CheckFlag(x, y, GridFlag.JetBottle))
        {
            TBlockColor color;
            m_gridDatas[x, y].gridColor = PlayingStageData.BottleColors.TryGetValue(Position.ToInt(x, y), out color) ? color : TBlockColor.Red;
        }
        else
        {
            m_gridDatas[x, y].gridColor = TBlockColor.None;
        }
        if (!PlayingStageData.CheckFlag(x, y, GridFlag.BigBlock))
        {
            m_gridDatas[x, y].bigGridData = null;
        }
    }

    /// <summary>Counts the stone, chocolate and jelly again and refreshes every cell, after a special spread flags.</summary>
    void CalcPowerDownAndGridElements()
    {
        PlayingStageData.CalcStoneCount();
        PlayingStageData.CalcChocoCount();
        PlayingStageData.RefreshJellyCount();
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                RefreshGridData(x, y);
            }
        }
    }

    /// <summary>
    /// How much a fly bomb landing on the cell helps: an unfinished goal there counts most, then
    /// obstacles, then specials that block the board, then any block. 0 when nothing is there to
    /// hit.
    /// </summary>
    int GetFlyBomScore(int x, int y)
    {
        int score = 0;
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Jelly | GridFlag.JellyDouble))
        {
            score += IsGoalUnfinished(TBlockColor.Jelly) || IsGoalUnfinished(TBlockColor.Syrup) ? 20 : 2;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.StoneUp))
        {
            score += IsGoalUnfinished(TBlockColor.Stone) ? 20 : 8;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Chocolate))
        {
            score += IsGoalUnfinished(TBlockColor.SelfGrowBlock) ? 20 : 8;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Flower))
        {
            score += IsGoalUnfinished(TBlockColor.Flower) ? 20 : 8;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.BigBlock))
        {
            score += 10;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage | GridFlag.JetBottle))
        {
            score += 8;
        }
        LogicBlock block = m_blocks[x, y];
        if (block != null)
        {
            if (block.CollectIndex > -1 && PlayingStageData.CollectCount[block.CollectIndex] < GlobalVars.CurStageData.CollectCount[block.CollectIndex])
            {
                score += 10;
            }
            switch (block.special)
            {
                case TSpecialBlock.Normal:
                    score += 1;
                    break;
                case TSpecialBlock.Nut:
                    break;
                case TSpecialBlock.TimeBomb:
                    score += block.TimeBombCountDown <= 3 ? 15 : 5;
                    break;
                case TSpecialBlock.WenXiang:
                case TSpecialBlock.Bee:
                case TSpecialBlock.Syrup:
                case TSpecialBlock.Virus:
                case TSpecialBlock.FissionVirus:
                case TSpecialBlock.SuperVirus:
                    score += 6;
                    break;
                default:
                    score += 3;
                    break;
            }
        }
        return score;
    }

    bool IsGoalUnfinished(TBlockColor goal)
    {
        int index = Array.IndexOf(PlayingStageData.CollectColors, goal);
        return index >= 0 && GlobalVars.CurStageData != null && PlayingStageData.CollectCount[index] < GlobalVars.CurStageData.CollectCount[index];
    }

    /// <summary>True when a rope lies on the dir side of the cell (set on this cell or on the neighbour's facing side).</summary>
    public bool HasRopes(int x, int y, TDirection dir)
    {
        if (PlayingStageData.Ropes.Count == 0)
        {
            return false;
        }
        Position pos = new Position(x, y);
        Position next = GameLogic.GoTo(pos, dir, 1);
        TDirection back = GameLogic.GetOtherDirection(dir);
        foreach (StageData.Rope rope in PlayingStageData.Ropes)
        {
            if ((rope.pos == pos && rope.dir == dir) || (rope.pos == next && rope.dir == back))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when ropes stop a block sliding from "from" down to the diagonal cell "to"; dir points
    /// from "to" back to "from". The slide passes the corner between the two cells, and is stopped
    /// by ropes that close that corner: under "from" and over "to" (one wall across), on the facing
    /// sides of the two (one wall down), or two ropes meeting round either cell.
    /// </summary>
    bool RopeStopIndirect(Position from, Position to, TDirection dir)
    {
        if (PlayingStageData.Ropes.Count == 0)
        {
            return false;
        }
        TDirection side = to.x < from.x ? TDirection.EDir_Left : TDirection.EDir_Right;
        bool fromDown = HasRopes(from.x, from.y, TDirection.EDir_Down);
        bool fromSide = HasRopes(from.x, from.y, side);
        bool toUp = HasRopes(to.x, to.y, TDirection.EDir_Up);
        bool toSide = HasRopes(to.x, to.y, GameLogic.GetOtherDirection(side));
        return (fromDown && toUp) || (fromSide && toSide) || (fromDown && fromSide) || (toUp && toSide);
    }
    #endregion

    #region Falling
    /// <summary>
    /// Fills the empty cells one row a pass. From the bottom of each column up, an empty cell takes
    /// the block above it (or the block at the "from" of a portal that falls into it); a generator
    /// cell that nothing above will fill is given a new block. Then a cell that nothing can fill
    /// from above takes a resting block from a diagonal cell above it. Nothing falls while
    /// StopDropping is set.
    /// </summary>
    public void DropDown()
    {
        if (StopDropping)
        {
            return;
        }
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            for (int y = GameLogic.BlockYEnd; y >= GameLogic.BlockYStart; y--)
            {
                if (!CheckPosCanDropDown(x, y, true, TDirection.EDir_Up))
                {
                    continue;
                }
                Position src = GetDropSource(x, y);
                bool srcIsCell = CheckPosAvailable(src) && PlayingStageData.CheckDropAble(src.x, src.y);
                LogicBlock above = srcIsCell ? m_blocks[src.x, src.y] : null;
                if (above != null && above.CurState != BlockState.Locked)
                {
                    // A block still falling or being eaten there comes (or leaves room) later.
                    if (above.IsDropDownAble())
                    {
                        MoveBlock(src, new Position(x, y));
                    }
                    continue;
                }
                if (above == null && srcIsCell && CanBeFilledStraight(src.x, src.y, 0))
                {
                    // The empty cell above is filled first.
                    continue;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.GenerateCap) && PlayingStageData.CheckBirth(x, y, TSpecialBlock.Normal))
                {
                    BirthBlock(x, y);
                }
            }
        }

        for (int y = GameLogic.BlockYEnd; y >= GameLogic.BlockYStart; y--)
        {
            for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            {
                if (!CheckPosCanDropDown(x, y, false, TDirection.EDir_Up) || !CheckPosCanDropIndirect(x, y) || CanBeFilledStraight(x, y, 0))
                {
                    continue;
                }
                Position target = new Position(x, y);
                Position left = new Position(x - 1, y - 1);
                Position right = new Position(x + 1, y - 1);
                Position first = m_bDropFromLeft ? left : right;
                Position second = m_bDropFromLeft ? right : left;
                if (CanSlideFrom(first, target))
                {
                    MoveBlock(first, target);
                    m_bDropFromLeft = !m_bDropFromLeft;
                }
                else if (CanSlideFrom(second, target))
                {
                    MoveBlock(second, target);
                    m_bDropFromLeft = !m_bDropFromLeft;
                }
            }
        }
    }

    /// <summary>The cell a falling block comes from into (x, y): the "from" of a falling portal ending there, or the cell above.</summary>
    Position GetDropSource(int x, int y)
    {
        int key = Position.ToInt(x, y);
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
            if (pair.Value.flag == 1 && pair.Value.to.ToInt() == key)
            {
                return pair.Value.from;
            }
        }
        return new Position(x, y - 1);
    }

    /// <summary>
    /// True when the empty cell will be filled from above: a block (not a caged one) is in the cell
    /// above, or that cell is empty and will be filled itself, or the cell is a generator.
    /// </summary>
    bool CanBeFilledStraight(int x, int y, int depth)
    {
        if (PlayingStageData.Ropes.Count > 0 && HasRopes(x, y, TDirection.EDir_Up))
        {
            return false;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.GenerateCap))
        {
            return true;
        }
        Position src = GetDropSource(x, y);
        if (!CheckPosAvailable(src) || !PlayingStageData.CheckDropAble(src.x, src.y) || depth > GameLogic.BlockCountY)
        {
            return false;
        }
        LogicBlock block = m_blocks[src.x, src.y];
        if (block != null)
        {
            return block.CurState != BlockState.Locked;
        }
        return CanBeFilledStraight(src.x, src.y, depth + 1);
    }

    /// <summary>True when the block at from may slide down to the diagonal cell target.</summary>
    bool CanSlideFrom(Position from, Position target)
    {
        if (!CheckPosAvailable(from) || m_blocks[from.x, from.y] == null || !m_blocks[from.x, from.y].IsDropDownAble())
        {
            return false;
        }
        if (PlayingStageData.CheckFlag(from.x, from.y, GridFlag.Cage))
        {
            return false;
        }
        // A block that can still fall straight does so.
        if (CheckPosCanDropDown(from.x, from.y + 1, true, TDirection.EDir_Up))
        {
            return false;
        }
        TDirection dir = target.x < from.x ? TDirection.EDir_UpRight : TDirection.EDir_LeftUp;
        return !RopeStopIndirect(from, target, dir);
    }

    /// <summary>Starts a block falling from one cell into another.</summary>
    void MoveBlock(Position from, Position to)
    {
        LogicBlock block = m_blocks[from.x, from.y];
        m_blocks[to.x, to.y] = block;
        m_blocks[from.x, from.y] = null;
        if (!block.IsDroping())
        {
            DropingBlockCount++;
        }
        block.droppingFrom = from;
        block.DropingStartTime = CurTime;
        block.CurState = BlockState.Moving;
    }

    /// <summary>A block that reached (x, y) falls on into the cell below.</summary>
    void KeepDroping(int x, int y)
    {
        LogicBlock block = m_blocks[x, y];
        m_blocks[x, y + 1] = block;
        m_blocks[x, y] = null;
        block.droppingFrom = new Position(x, y);
        block.DropingStartTime = CurTime;
        block.CurState = BlockState.Moving;
    }

    /// <summary>
    /// A generator cell gets a new block falling in from above: a nut or a special when the stage
    /// drops one now, otherwise a plain block of a random colour.
    /// </summary>
    void BirthBlock(int x, int y)
    {
        LogicBlock block = GetFreeCapBlock();
        block.m_myArea = this;
        block.x = x;
        block.y = y;
        m_blocks[x, y] = block;

        TSpecialBlock sp = TSpecialBlock.Normal;
        if (PlayingStageData.IsNutStage() && (NeedNut(1) || NeedNut(2)) && PlayingStageData.CheckBirth(x, y, TSpecialBlock.Nut))
        {
            StageData.DropRule rule;
            if (!PlayingStageData.SpecialDrops.TryGetValue(TSpecialBlock.Nut, out rule))
            {
                rule = new StageData.DropRule();
            }
            if (GetSpecialCounter(TSpecialBlock.Nut).NeedDrop(rule, m_curStep))
            {
                sp = TSpecialBlock.Nut;
            }
        }
        if (sp == TSpecialBlock.Normal)
        {
            for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
            {
                TSpecialBlock candidate = GameUitil.SpecialDropPrioritylevel[i];
                StageData.DropRule rule;
                if (PlayingStageData.SpecialDrops.TryGetValue(candidate, out rule) && PlayingStageData.CheckBirth(x, y, candidate) && GetSpecialCounter(candidate).NeedDrop(rule, m_curStep))
                {
                    sp = candidate;
                    break;
                }
            }
        }
        SetBirthSpecial(block, sp);
        if (sp == TSpecialBlock.Normal)
        {
            foreach (SpecialCounter counter in m_specialDropCounter)
            {
                counter.OnPlainBirth();
            }
        }
        else
        {
            GetSpecialCounter(sp).OnDrop(m_curStep);
        }
        RefreshCollectIndex(block);

        block.droppingFrom = new Position(x, y - 1);
        block.DropingStartTime = CurTime;
        block.CurState = BlockState.Moving;
        DropingBlockCount++;
        block.RefreshBlockSprite();
    }
    #endregion

    #region End of a turn
    /// <summary>
    /// Runs when the board has settled. The turn's jobs run one at a time, each only once: the
    /// conveyor portals, the fission viruses, the viruses spreading, the super viruses healing, the
    /// jet bottles, the chocolate growing, the spreading of destroyed specials, then once a step
    /// the colour bubbles and the time bombs. A job that moves blocks returns, and the next settle
    /// runs the rest. Then every cell's marks are cleared and GameLogic checks the stage.
    /// </summary>
    void OnDropEnd()
    {
        if (m_needAutoPortalMove)
        {
            m_needAutoPortalMove = false;
            if (ProcessPortalMoveStart())
            {
                return;
            }
        }
        if (m_needVirusFission)
        {
            if (VirusFission())
            {
                int count = m_virusFissions.Count;
                if (IsGameType())
                {
                    GameLogic.Singleton.PlayVirusFission(this, count);
                }
                else
                {
                    OnVirusFissionEnd(count);
                }
                return;
            }
        }
        if (m_needVirusInfect)
        {
            if (VirusInfect())
            {
                int count = m_virusInfects.Count;
                if (IsGameType())
                {
                    GameLogic.Singleton.PlayVirusInfect(this, count);
                }
                else
                {
                    OnVirusInfectEnd(count);
                }
                return;
            }
        }
        if (m_needSuperVirusRecovery)
        {
            SuperVirusRecovery();
        }
        if (m_needJetingBlock)
        {
            if (JetBlock())
            {
                int count = 0;
                foreach (var pair in m_jetMap)
                {
                    count += pair.Value.Count;
                }
                if (IsGameType())
                {
                    GameLogic.Singleton.PlayJetBlock(this, count);
                }
                else
                {
                    OnJetBlockEnd(count);
                }
                return;
            }
        }
        if (m_needGrowChocolate)
        {
            if (m_chocolateMachineGrownLeftStep > 0)
            {
                m_chocolateMachineGrownLeftStep--;
                m_needGrowChocolate = false;
            }
            else
            {
                m_chocolateGrowPos = Position.UnAvailablePos;
                GenChocolate();
                if (IsGameType() && m_chocolateGrowPos.IsAvailable())
                {
                    GameLogic.Singleton.ProcessGridSprites(m_chocolateGrowPos.x, m_chocolateGrowPos.y, true);
                    if (m_chocolateMachinePos.IsAvailable())
                    {
                        GameLogic.Singleton.ProcessGridSprites(m_chocolateMachinePos.x, m_chocolateMachinePos.y, true);
                    }
                }
            }
        }
        if (m_genAreaBlocks.Count > 0 || m_genAreaGrid.Count > 0)
        {
            GenAreaBlockWhenDropEnd();
            if (IsGameType())
            {
                GameLogic.Singleton.ShowGenArea(this);
            }
            m_genAreaBlocks.Clear();
            m_genAreaGrid.Clear();
        }
        if (m_stepChange)
        {
            for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            {
                for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
                {
                    OnDropEndChangeBubbleColor(x, y);
                }
            }
            for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            {
                for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
                {
                    LogicBlock block = m_blocks[x, y];
                    if (block != null && block.special == TSpecialBlock.TimeBomb && !block.IsEating())
                    {
                        block.TimeBombCountDown--;
                        block.RefreshBlockSprite();
                    }
                    if (OnDropEndValidateTimeBombIsBombed(x, y))
                    {
                        m_timeBombIsBombed = true;
                    }
                }
            }
            m_stepChange = false;
            m_curStep++;
            if (m_needProcessDropDownEnd)
            {
                // A bubble's new colour made a line: the board settles again first.
                return;
            }
        }

        CalcSpecialCount();
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                OnDropEndResetLogicFlag(x, y);
            }
        }
        Dropping = false;
        m_needCheckStageFinished = true;
        if (IsGameType())
        {
            GameLogic.Singleton.OnDropEndFinished();
        }
        else
        {
            m_genItems.Clear();
        }
    }
    #endregion
}
