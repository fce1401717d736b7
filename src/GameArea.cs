/*
 * Runs per-frame board upkeep for a match-three grid: color-bubble recoloring and flag resets
 * after a drop ends, block pooling, the eat, drop and portal-move phases, collect-goal queries, an
 * AI move estimator and fly-bomb targeting and explosions. The board state lives in m_blocks,
 * m_gridDatas and PlayingStageData, and m_needProcessDropDownEnd is the shared signal: eating,
 * portal moves and bubble recoloring set it, and ProcessDropDown consumes it to drop blocks and,
 * once the board settles, call OnDropEnd. Every random pick here draws from m_gameSeed, so
 * reseeding through SetSeed repeats the same picks. IsGameType separates the visual game board
 * from a logic-only board; on the latter, animations, sprites and flight delays are skipped.
 */
using PassCurveUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GameArea
{
    /// <summary>
    /// Recolors a color bubble at (x,y) after a drop, picking a random usable color different from
    /// its current one and retrying while the new color would form a line, then eats any line that
    /// still forms.
    /// </summary>
    private void OnDropEndChangeBubbleColor(int x, int y)
    {
        // Nothing happens unless m_stepChange is set.
        if (!this.m_stepChange)
        {
            return;
        }
        if (this.m_blocks[x, y] == null)
        {
            return;
        }
        if (this.m_blocks[x, y].special != TSpecialBlock.ColorBubble)
        {
            return;
        }
        Position pos = new Position(x, y);
        TBlockColor curColor = this.m_blocks[x, y].color;
        // canUse collects every color the stage allows except the bubble's current one, so the
        // first pick always changes the color.
        List<TBlockColor> canUse = new List<TBlockColor>();
        for (int i = 0; i < GameLogic.Singleton.m_canUseColorList.Count; i++)
        {
            if (curColor == GameLogic.Singleton.m_canUseColorList[i])
            {
                continue;
            }
            canUse.Add(GameLogic.Singleton.m_canUseColorList[i]);
        }
        TBlockColor tryC = canUse[this.m_gameSeed.Next(0, canUse.Count)];
        this.m_blocks[x, y].color = tryC;
        // The retry loop runs only when the first pick already forms a line at pos.
        if (this.IsHaveLine(pos))
        {
            // A color is dropped from canUse only when it is picked again while already set. So
            // each color is tried at most once and then removed on its next draw. The loop ends
            // either on a color with no line or when canUse is empty, and in the second case the
            // last color tried stays on the bubble.
            while (canUse.Count > 0)
            {
                tryC = canUse[this.m_gameSeed.Next(0, canUse.Count)];
                if (this.m_blocks[x, y].color == tryC)
                {
                    canUse.Remove(tryC);
                }
                else
                {
                    this.m_blocks[x, y].color = tryC;
                    if (!this.IsHaveLine(pos))
                    {
                        break;
                    }
                }
            }
        }
        // Caged cells also get their grid sprites reprocessed, so the cage is drawn over the new
        // color.
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
        {
            if (this.IsGameType())
            {
                GameLogic.Singleton.ProcessGridSprites(x, y, true);
            }
        }
        if (this.IsGameType())
        {
            this.m_blocks[x, y].RefreshBlockSprite();
        }
        else
        {
            this.m_blocks[x, y].RefreshBlockSprite();
        }
        // If the final color still forms a line, EatLine clears it and the drop cycle is flagged
        // to run again.
        if (this.EatLine(new Position(x, y)))
        {
            this.m_needProcessDropDownEnd = true;
        }
    }

    /// <summary>
    /// Returns true only when a time bomb exists on the board (its special counter is non-zero) and
    /// the block at (x,y) is a time bomb whose countdown has reached zero or below. Null cells and
    /// other specials give false.
    /// </summary>
    private bool OnDropEndValidateTimeBombIsBombed(int x, int y)
    {
        if (this.GetSpecialCounter(TSpecialBlock.TimeBomb).currentCount == 0)
        {
            return false;
        }
        if (this.m_blocks[x, y] == null)
        {
            return false;
        }
        if (this.m_blocks[x, y].special != TSpecialBlock.TimeBomb)
        {
            return false;
        }
        if (this.m_blocks[x, y].TimeBombCountDown <= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the per-step hit and eat flags on both the block and the grid cell at (x,y) after a
    /// drop ends. It also advances the cell's idle-step counter.
    /// </summary>
    public void OnDropEndResetLogicFlag(int x, int y)
    {
        this.m_gridDatas[x, y].hasChangedByEat = false;
        if (this.m_blocks[x, y] != null)
        {
            this.m_blocks[x, y].hitBy = HitType.None;
            this.m_blocks[x, y].HasBeenHit = false;
            this.m_blocks[x, y].IsRealEat = false;
            this.m_blocks[x, y].eatLinePos = Position.UnAvailablePos;
            this.m_blocks[x, y].hittingCount = 0;
        }
        this.m_gridDatas[x, y].hitBy = HitType.None;
        this.m_gridDatas[x, y].hasProcessThingsAround = false;
        // noActionStep counts drop ends since ClearLogic last zeroed it. GetFlyBombTarget treats a
        // cell with a count above 4 as idle and prefers it as a target.
        this.m_gridDatas[x, y].noActionStep = this.m_gridDatas[x, y].noActionStep + 1;
    }

    public bool IsGameType()
    {
        return this.type == BlockAreaType.GameBlock;
    }

    /// <summary>
    /// Returns the block array cast to GameBlock only for the game board type; logic-only boards
    /// get null.
    /// </summary>
    public GameBlock[,] GetGameBlocks()
    {
        if (this.type == BlockAreaType.GameBlock)
        {
            return (GameBlock[,])this.m_blocks;
        }
        return null;
    }

    /// <summary>
    /// Reseeds the shared generator that drives bubble recoloring, random colors and fly-bomb
    /// target choice, so the same seed reproduces those choices.
    /// </summary>
    public void SetSeed(int seed)
    {
        Debug.Log("Game Seed:" + seed);
        this.m_gameSeed.SetSeed(seed);
    }

    /// <summary>
    /// Resets the per-stage counters, pending-action flags and work lists. It does not touch the
    /// per-cell grid data, which ClearLogic resets.
    /// </summary>
    public void Clear()
    {
        this.m_isExchangeMatch = false;
        this.GetSpecialCounter(TSpecialBlock.Nut).Reset();
        int i;
        // Every special listed in SpecialDropPrioritylevel has its counter reset along with the
        // nut counter.
        for (i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
        {
            this.GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[i]).Reset();
        }
        this.m_timeBombIsBombed = false;
        this.m_needAutoPortalMove = false;
        this.m_needVirusInfect = false;
        this.m_needSuperVirusRecovery = false;
        this.m_needVirusFission = false;
        this.m_needJetingBlock = false;
        this.m_needGrowChocolate = false;
        this.m_needProcessDropDownEnd = false;
        this.m_needCheckStageFinished = false;
        this.StopDropping = false;
        this.m_delayProcessGridSet.Clear();
        this.m_idleStateCheckList.Clear();
        this.m_genAreaBlocks.Clear();
        this.m_genAreaGrid.Clear();
        this.m_virusFissions.Clear();
        this.m_genItems.Clear();
        this.m_virusInfects.Clear();
        this.m_superVirusInfectToList.Clear();
        this.m_normalVirusInfectToList.Clear();
        this.m_jetMap.Clear();
    }

    /// <summary>
    /// Resets every grid cell's per-step and per-stage fields across the full BlockCountX by
    /// BlockCountY array, not just the playable range.
    /// </summary>
    public void ClearLogic()
    {
        int i;
        for (i = 0; i < GameLogic.BlockCountX; i++)
        {
            int j;
            for (j = 0; j < GameLogic.BlockCountY; j++)
            {
                this.m_gridDatas[i, j].hasProcessThingsAround = false;
                this.m_gridDatas[i, j].hitBy = HitType.None;
                this.m_gridDatas[i, j].hasChangedByEat = false;
                this.m_gridDatas[i, j].IndirectionEatCount = 0;
                this.m_gridDatas[i, j].hp = 0;
                this.m_gridDatas[i, j].IsCollectTarget = false;
                this.m_gridDatas[i, j].gridColor = TBlockColor.None;
                // flowerColor may be null on a cell, so it is cleared only when present.
                if (this.m_gridDatas[i, j].flowerColor != null)
                {
                    this.m_gridDatas[i, j].flowerColor.Clear();
                }
                this.m_gridDatas[i, j].noActionStep = 0;
            }
        }
        for (i = 0; i < GameLogic.BlockCountX; i++)
        {
            // Each column's slope drop lock starts at 10, and the global slope lock flag is
            // cleared.
            this.m_slopeDropLock[i] = 10;
        }
        this.m_bSlopeLocked = false;
        this.m_needProcessDropDownEnd = false;
    }

    /// <summary>
    /// Returns the block at (x,y) to the reusable pool and empties the cell. Game blocks are moved
    /// off-screen to (1000,1000) before Reset, so a pooled block is not left visible on the board.
    /// </summary>
    public void MakeBlockFree(int x, int y)
    {
        if (this.m_blocks[x, y] != null)
        {
            // The pool is used last-in-first-out: blocks go onto the end here and GetFreeCapBlock
            // takes them from the end.
            this.m_capBlockFreeList.AddLast(this.m_blocks[x, y]);
            if (this.IsGameType())
            {
                ((GameBlock)this.m_blocks[x, y]).m_blockTransform.localPosition = new Vector3(1000f, 1000f);
            }
            this.m_blocks[x, y].Reset();
            this.m_blocks[x, y] = null;
        }
    }

    /// <summary>
    /// Makes a fresh logic block bound to this area. The method is virtual, so a subclass can
    /// return its own block type when the pool is empty.
    /// </summary>
    public virtual LogicBlock CreateBlock()
    {
        return new LogicBlock
        {
            m_myArea = this
        };
    }

    /// <summary>
    /// Hands out a pooled block, or a new one when the pool is empty. A reused block is made
    /// visible and given the configured eat effect, animation and duration, and its state is set to
    /// Normal, because Reset in MakeBlockFree may have left these changed.
    /// </summary>
    public LogicBlock GetFreeCapBlock()
    {
        if (this.m_capBlockFreeList.Count == 0)
        {
            return this.CreateBlock();
        }
        LogicBlock result = this.m_capBlockFreeList.Last.Value;
        result.SetVisible(true);
        result.SetEatEffect(CapsConfig.EatEffect, "Eat", CapsConfig.EatAnim);
        result.EatDuration = CapsConfig.Instance.EatTime;
        result.CurState = BlockState.Normal;
        this.m_capBlockFreeList.RemoveLast();
        return result;
    }

    /// <summary>
    /// Scans the four collect slots in order and returns the color of the first slot whose
    /// collected count is still below the stage target, or None when all are met.
    /// </summary>
    public TBlockColor GetUnFinishedCollectColor()
    {
        int i;
        for (i = 0; i < 4; i++)
        {
            if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                return PlayingStageData.CollectColors[i];
            }
        }
        return TBlockColor.None;
    }

    /// <summary>
    /// Returns the remaining count of the first unfinished collect slot only, because it returns
    /// from inside the loop. For targets {10,5} with {10,2} collected, the result is 3. With all
    /// slots met it returns 0.
    /// </summary>
    public int GetUnFinishedCountToCollect()
    {
        int count = 0;
        int i;
        for (i = 0; i < 4; i++)
        {
            if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                count += GlobalVars.CurStageData.CollectCount[i] - PlayingStageData.CollectCount[i];
                return count;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts how many of the four collect slots are still short of their target. Unlike the method
    /// above, it counts every unfinished slot.
    /// </summary>
    public int GetUnFinishedCollectColorCount()
    {
        int count = 0;
        int i;
        for (i = 0; i < 4; i++)
        {
            if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Rates the best single swap on the board for the AI. A swap next to a rainbow scores 100, and
    /// a swap of two specials scores 200. A swap whose matches cover exactly the remaining count of
    /// the first unfinished collect goal returns 999 at once. Otherwise the highest of 100 and 200
    /// found is returned, or 0.
    /// </summary>
    public int EstimateAIScore()
    {
        int bestScore = 0;
        int scoreKItem = 0;
        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
            {
                // Only selectable blocks whose color is at or below Purple are tried as the swap
                // source.
                if (this.m_blocks[i, j] != null && this.m_blocks[i, j].SelectAble() && this.m_blocks[i, j].color <= TBlockColor.Purple)
                {
                    Position pos = new Position(i, j);
                    // Checks the four orthogonal neighbours, from EDir_Up through EDir_Right, in
                    // enum order.
                    for (TDirection dir = TDirection.EDir_Up; dir <= TDirection.EDir_Right; dir++)
                    {
                        Position neighbour = GameLogic.GoTo(pos, dir, 1);
                        if (this.CheckPosAvailable(neighbour))
                        {
                            if (this.m_blocks[neighbour.x, neighbour.y] != null)
                            {
                                if (this.m_blocks[neighbour.x, neighbour.y].SelectAble())
                                {
                                    TSpecialBlock neighbourSpecial = this.m_blocks[neighbour.x, neighbour.y].special;
                                    TSpecialBlock special = this.m_blocks[pos.x, pos.y].special;
                                    // Time bombs and random boxes are scored as plain blocks on
                                    // either side of the swap.
                                    if (neighbourSpecial == TSpecialBlock.TimeBomb || neighbourSpecial == TSpecialBlock.RandomBox || neighbourSpecial == TSpecialBlock.RandomItemBox)
                                    {
                                        neighbourSpecial = TSpecialBlock.Normal;
                                    }
                                    if (special == TSpecialBlock.TimeBomb || special == TSpecialBlock.RandomBox || special == TSpecialBlock.RandomItemBox)
                                    {
                                        special = TSpecialBlock.Normal;
                                    }
                                    // Pairs skip scoring only when both cells have the same
                                    // special and it is Bee or WenXiang.
                                    if (neighbourSpecial != special || (neighbourSpecial != TSpecialBlock.Bee && neighbourSpecial != TSpecialBlock.WenXiang))
                                    {
                                        // scoresCombo suppresses the 100 and 200 bonuses whenever
                                        // either cell is Bee or WenXiang, but the goal test below
                                        // still runs.
                                        bool scoresCombo = true;
                                        if (neighbourSpecial == TSpecialBlock.WenXiang || special == TSpecialBlock.WenXiang)
                                        {
                                            scoresCombo = false;
                                        }
                                        if (neighbourSpecial == TSpecialBlock.Bee || special == TSpecialBlock.Bee)
                                        {
                                            scoresCombo = false;
                                        }
                                        if (neighbourSpecial == TSpecialBlock.Rainbow)
                                        {
                                            if (scoresCombo && bestScore < 100)
                                            {
                                                bestScore = 100;
                                            }
                                        }
                                        if (neighbourSpecial != TSpecialBlock.Normal && special != TSpecialBlock.Normal)
                                        {
                                            if (scoresCombo && bestScore < 200)
                                            {
                                                bestScore = 200;
                                            }
                                        }
                                        TBlockColor color = this.GetBlockColor(pos);
                                        TBlockColor neighbourColor = this.GetBlockColor(neighbour);
                                        // A trial swap is made only for cells of different colors;
                                        // same-colored neighbours cannot create a new match by
                                        // swapping.
                                        if (color != neighbourColor)
                                        {
                                            // The cells are swapped for real so CheckEatLine sees
                                            // the post-swap board. The second ExchangeBlock below
                                            // swaps them back.
                                            this.ExchangeBlock(neighbour, pos);
                                            TBlockColor unFinishedCollectColor = this.GetUnFinishedCollectColor();
                                            int goalCount = 0;
                                            TSpecialBlock genSpecial;
                                            Position posToGenSpecial;
                                            int maxCountInSameDir;
                                            int sameColorCount;
                                            // CheckEatLine fills allEatBlockPos with the cells a
                                            // match at neighbour would eat. Entry 0 is then
                                            // overwritten with pos, the other cell of the swap,
                                            // before goal cells are counted.
                                            if (this.CheckEatLine(neighbour, this.allEatBlockPos, out genSpecial, out posToGenSpecial, out maxCountInSameDir, out sameColorCount, out scoreKItem))
                                            {
                                                this.allEatBlockPos[0] = pos;
                                                // For a jelly goal, every eaten cell whose grid
                                                // flags include Jelly or JellyDouble counts once.
                                                if (unFinishedCollectColor == TBlockColor.Jelly)
                                                {
                                                    for (int k = 0; k < this.allEatBlockPos.Length; k++)
                                                    {
                                                        Position position = this.allEatBlockPos[k];
                                                        int gridData = PlayingStageData.GridData[position.x, position.y];
                                                        bool jellyDouble = (gridData & (int)GridFlag.JellyDouble) > 0;
                                                        bool jelly = (gridData & (int)GridFlag.Jelly) > 0;
                                                        if (jellyDouble || jelly)
                                                        {
                                                            goalCount++;
                                                        }
                                                    }
                                                }
                                                else if (unFinishedCollectColor >= TBlockColor.Red && unFinishedCollectColor <= TBlockColor.Clean)
                                                {
                                                    for (int k = 0; k < this.allEatBlockPos.Length; k++)
                                                    {
                                                        Position position = this.allEatBlockPos[k];
                                                        if (this.m_blocks[position.x, position.y].color == unFinishedCollectColor)
                                                        {
                                                            goalCount++;
                                                        }
                                                    }
                                                }
                                            }
                                            // The match at pos is checked the same way, with entry
                                            // 0 overwritten by neighbour, and its goal cells are
                                            // added to the same goalCount.
                                            if (this.CheckEatLine(pos, this.allEatBlockPos, out genSpecial, out posToGenSpecial, out maxCountInSameDir, out sameColorCount, out scoreKItem))
                                            {
                                                this.allEatBlockPos[0] = neighbour;
                                                if (unFinishedCollectColor == TBlockColor.Jelly)
                                                {
                                                    for (int k = 0; k < this.allEatBlockPos.Length; k++)
                                                    {
                                                        Position position = this.allEatBlockPos[k];
                                                        int gridData = PlayingStageData.GridData[position.x, position.y];
                                                        bool jellyDouble = (gridData & (int)GridFlag.JellyDouble) > 0;
                                                        bool jelly = (gridData & (int)GridFlag.Jelly) > 0;
                                                        if (jellyDouble || jelly)
                                                        {
                                                            goalCount++;
                                                        }
                                                    }
                                                }
                                                else if (unFinishedCollectColor >= TBlockColor.Red && unFinishedCollectColor <= TBlockColor.Clean)
                                                {
                                                    for (int k = 0; k < this.allEatBlockPos.Length; k++)
                                                    {
                                                        Position position = this.allEatBlockPos[k];
                                                        if (this.m_blocks[position.x, position.y].color == unFinishedCollectColor)
                                                        {
                                                            goalCount++;
                                                        }
                                                    }
                                                }
                                            }
                                            // Returns while the test swap is still applied, so the
                                            // board is left swapped. With no goal left, goalCount is 0
                                            // and nothing is met.
                                            if (goalCount > 0 && goalCount == this.GetUnFinishedCountToCollect())
                                            {
                                                return 999;
                                            }
                                            this.ExchangeBlock(neighbour, pos);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Reached when no swap finished the goal. The result is 0, 100 or 200.
        return bestScore;
    }

    /// <summary>
    /// Runs each delayed grid change whose start time has passed, then drops those entries from the
    /// pending set.
    /// </summary>
    public void ProcessDelayProcessGrid()
    {
        if (this.m_delayProcessGridSet.Count > 0)
        {
            foreach (DelayProceedGrid current in this.m_delayProcessGridSet)
            {
                if (Timer.GetGameTimeSinceStartUp() > current.startTime)
                {
                    this.ProcessEatChanges(current, true, true);
                    // Finished entries are gathered in m_delayProceedClears and removed after the
                    // foreach ends, rather than changing the set while it is being enumerated.
                    this.m_delayProceedClears.Add(current);
                }
            }
            if (this.m_delayProceedClears.Count > 0)
            {
                int i;
                for (i = 0; i < this.m_delayProceedClears.Count; i++)
                {
                    this.m_delayProcessGridSet.Remove(this.m_delayProceedClears[i]);
                }
                this.m_delayProceedClears.Clear();
            }
        }
    }

    /// <summary>
    /// Drives one round of dropping when a drop-end is pending. It drops and settles blocks,
    /// retries idle-state matches, and calls OnDropEnd only once nothing is dropping, eating,
    /// slope-locked, timer-moving or eating a big block.
    /// </summary>
    public void ProcessDropDown()
    {
        if (this.m_needProcessDropDownEnd)
        {
            // The flag is cleared first so that only the calls below, or other steps, can request
            // another round.
            this.m_needProcessDropDownEnd = false;
            this.DropDown();
            this.ProcessMoveEnd();
            // When the board is still and idle-state checks are queued, IdleStateCheckEat may
            // start new eats. In that case another round is requested, provided nothing began
            // dropping.
            if (this.DropingBlockCount == 0 && this.EatingBlockCount == 0 && this.m_idleStateCheckList.Count > 0 && this.IdleStateCheckEat())
            {
                if (this.IsGameType())
                {
                    GameLogic.Singleton.ProcessTempBlocks();
                }
                if (this.DropingBlockCount == 0)
                {
                    this.m_needProcessDropDownEnd = true;
                }
            }
            // A change in slope lock this frame also postpones OnDropEnd, because blocks may still
            // slide.
            bool slopeLockChanged = this.UpdateSlopeLock();
            if (!slopeLockChanged && this.DropingBlockCount == 0 && this.EatingBlockCount == 0 && !this.m_bSlopeLocked && GameLogic.Singleton.timerMoveBlock.GetState() != TimerState.TimerStart && !this.m_isEatingBigBlock)
            {
                this.m_needProcessDropDownEnd = false;
                this.OnDropEnd();
            }
        }
    }

    /// <summary>
    /// Builds a board checksum as the sum of (x+y) times the color value of each block in the
    /// playable range. A block at (3,4) with color value 2 adds 14; empty cells add nothing.
    /// Different boards can give the same code.
    /// </summary>
    public int CalcAICode()
    {
        int code = 0;
        for (int i = GameLogic.BlockYStart; i <= GameLogic.BlockYEnd; i++)
        {
            for (int j = GameLogic.BlockXStart; j <= GameLogic.BlockXEnd; j++)
            {
                if (this.m_blocks[j, i] != null)
                {
                    code += (j + i) * (int)this.m_blocks[j, i].color;
                }
            }
        }
        return code;
    }

    /// <summary>
    /// Finishes a portal auto-move once AutoMoveDuration has passed since its start.
    /// m_autoMoveStartTime above 0.1 marks a move in progress, and it is reset to 0 at the end.
    /// </summary>
    public void ProcessPortalMoveEnd()
    {
        if (this.m_autoMoveStartTime > 0.1f && this.CurTime - this.m_autoMoveStartTime > AutoMoveDuration)
        {
            foreach (AutoMoveBlock autoMoveBlock in this.m_autoMoveList)
            {
                // Each moved block is written into its destination cell, and a null block also
                // overwrites that cell.
                this.m_blocks[autoMoveBlock.to.x, autoMoveBlock.to.y] = autoMoveBlock.block;
                if (autoMoveBlock.block != null)
                {
                    // The counters follow the state change to MovingEnd: a block not already
                    // counted as dropping is now counted, and a block that was eating stops being
                    // counted as eating.
                    if (!autoMoveBlock.block.IsDroping())
                    {
                        this.DropingBlockCount++;
                    }
                    if (autoMoveBlock.block.IsEating())
                    {
                        this.EatingBlockCount--;
                    }
                    autoMoveBlock.block.CurState = BlockState.MovingEnd;
                    autoMoveBlock.block.x = autoMoveBlock.to.x;
                    autoMoveBlock.block.y = autoMoveBlock.to.y;
                    autoMoveBlock.block.ResetMove();
                }
            }
            if (this.IsGameType())
            {
                GameLogic.Singleton.m_gameTransporter.SetFramedLoop(false);
            }
            // A drop-end round is requested so the moved blocks settle and any new lines are
            // checked.
            this.m_needProcessDropDownEnd = true;
            this.m_autoMoveList.Clear();
            this.m_autoMoveStartTime = 0f;
        }
    }

    /// <summary>
    /// Advances every eating block in two stages. The first frame after its eat start time collects
    /// it once, either by playing the effect or by the AI collect. Once EatDuration has passed, the
    /// eat ends and the block is freed or handed to its special's hit logic.
    /// </summary>
    public void ProcessEatUpdate()
    {
        // EatingBlockCount is the number of blocks in the eating state, so a count of zero skips
        // the scan.
        if (this.EatingBlockCount <= 0)
        {
            return;
        }
        bool eatEnded = false;
        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
            {
                if (this.m_blocks[i, j] != null)
                {
                    LogicBlock logicBlock = this.m_blocks[i, j];
                    if (logicBlock.IsEating())
                    {
                        // HasBeenCollected makes the collect step run only once per eat, however
                        // many frames the eat lasts.
                        if (this.CurTime > logicBlock.m_eatStartTime && !logicBlock.HasBeenCollected)
                        {
                            logicBlock.HasBeenCollected = true;
                            if (this.IsGameType())
                            {
                                GameLogic.Singleton.PlayEatEffect(logicBlock as GameBlock, i, j);
                            }
                            else
                            {
                                GameLogic.Singleton.AICollect(logicBlock.CollectIndex);
                            }
                        }
                        if (this.CurTime - logicBlock.m_eatStartTime > logicBlock.EatDuration)
                        {
                            this.EatingBlockCount--;
                            if (this.IsGameType())
                            {
                                GameLogic.Singleton.OnBlockEated(logicBlock as GameBlock, i, j);
                            }
                            // Specials whose config has changeSkin are not freed here. Their board
                            // counters drop by one and the random box, virus or fission-virus hit
                            // logic runs on the cell instead.
                            if (logicBlock.special != TSpecialBlock.Normal)
                            {
                                GameArea.SpecialCounter specialCounter = this.GetSpecialCounter(logicBlock.special);
                                if (specialCounter.config.changeSkin)
                                {
                                    specialCounter.currentCount--;
                                    specialCounter.dropDownCount--;
                                    if (logicBlock.special == TSpecialBlock.RandomBox)
                                    {
                                        this.HitRandomBox(new Position(i, j));
                                    }
                                    else if (logicBlock.special == TSpecialBlock.Virus)
                                    {
                                        this.HitVirus(new Position(i, j));
                                    }
                                    else if (logicBlock.special == TSpecialBlock.FissionVirus)
                                    {
                                        this.HitFissionVirus(new Position(i, j));
                                    }
                                    eatEnded = true;
                                    // When the stage is finished the block is freed anyway. If its
                                    // hittingCount is above 1, the cell is eaten again at once.
                                    if (GameLogic.Singleton.IsStageFinish())
                                    {
                                        this.MakeBlockFree(i, j);
                                    }
                                    else if (this.m_blocks[i, j] != null && this.m_blocks[i, j].hittingCount > 1)
                                    {
                                        this.EatBlock(new Position(i, j), null, null, null, 0f, false, true);
                                    }
                                    // continue skips the MakeBlockFree below, so a changeSkin
                                    // special stays on the board.
                                    continue;
                                }
                            }
                            this.MakeBlockFree(i, j);
                            eatEnded = true;
                        }
                    }
                }
            }
        }
        // Any finished eat updates the swap lock and requests a drop-end round to fill emptied
        // cells.
        if (eatEnded)
        {
            this.UpdateSwapLock();
            this.m_needProcessDropDownEnd = true;
        }
    }

    /// <summary>
    /// Maps the generator's output into 1..ColorCount. With ColorCount 5 and a non-negative draw of
    /// 12, the result is 1 + 12 % 5 = 3. Color 0 is never produced.
    /// </summary>
    public TBlockColor GetRandomColor()
    {
        return (TBlockColor)(1 + this.m_gameSeed.Next() % PlayingStageData.ColorCount);
    }

    /// <summary>
    /// Bounds check against the full array size, which can be wider than the playable
    /// BlockXStart..BlockXEnd range.
    /// </summary>
    public bool CheckPosAvailable(Position p)
    {
        return p.x >= 0 && p.x < GameLogic.BlockCountX && p.y >= 0 && p.y < GameLogic.BlockCountY;
    }

    /// <summary>
    /// A cell can receive a falling block only if it is in bounds, empty, part of the stage grid
    /// and drop-able. It must also not be blocked by a rope in direction dir, though that rope
    /// check is skipped when checkRopes is false or the stage has no ropes.
    /// </summary>
    public bool CheckPosCanDropDown(int x, int y, bool checkRopes = true, TDirection dir = TDirection.EDir_Up)
    {
        return this.CheckPosAvailable(new Position(x, y)) && this.m_blocks[x, y] == null && PlayingStageData.GridData[x, y] != 0 && (PlayingStageData.Ropes.Count <= 0 || (!checkRopes || !this.HasRopes(x, y, dir))) && PlayingStageData.CheckDropAble(x, y);
    }

    /// <summary>
    /// Recounts the board's specials from scratch: every counter in the priority list is zeroed,
    /// then each block adds one to the counter of its special. Specials missing from the list are
    /// not counted.
    /// </summary>
    public void CalcSpecialCount()
    {
        int i;
        for (i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
        {
            this.GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[i]).currentCount = 0;
        }
        for (i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            int j;
            for (j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
            {
                if (this.m_blocks[i, j] != null)
                {
                    int k;
                    for (k = 0; k < GameUitil.SpecialDropPrioritylevel.Length; k++)
                    {
                        if (GameUitil.SpecialDropPrioritylevel[k] == this.m_blocks[i, j].special)
                        {
                            this.GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[k]).currentCount++;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks a fly-bomb target by GetFlyBomScore. A cell qualifies if it is on the stage grid, not
    /// already targeted by a fly bomb, not dropping or eating, not the start cell, and not in the
    /// exception list. Cells within distance 5 and cells farther away each keep their own best
    /// score.
    /// </summary>
    private Position GetFlyBombTarget(Position startPos)
    {
        int farBestScore = 0;
        List<Position> farTargets = new List<Position>();
        List<Position> zeroScoreCells = new List<Position>();
        List<Position> nearTargets = new List<Position>();
        List<Position> idleCells = new List<Position>();
        int nearBestScore = 0;
        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
            {
                if (PlayingStageData.GridData[i, j] != 0)
                {
                    if (this.m_gridDatas[i, j].hitBy != HitType.FlyBomb)
                    {
                        if (this.m_blocks[i, j] == null || (this.m_blocks[i, j].hitBy != HitType.FlyBomb && !this.m_blocks[i, j].IsDroping() && !this.m_blocks[i, j].IsEating()))
                        {
                            if (startPos.x != i || startPos.y != j)
                            {
                                Position item = new Position(i, j);
                                if (!this.m_flyBombTargetExceptList.Contains(item))
                                {
                                    // Euclidean distance in cells. From (2,2), cell (5,6) is
                                    // sqrt(9+16) = 5, so it still counts as near.
                                    float distance = Mathf.Sqrt(Mathf.Pow(startPos.x - i, 2f) + Mathf.Pow(startPos.y - j, 2f));
                                    int flyBomScore = this.GetFlyBomScore(i, j);
                                    // Cells of equal top score are collected, and a higher score
                                    // clears the list. Cells with score 0 become a last-resort
                                    // pool.
                                    if (flyBomScore > 0)
                                    {
                                        if (distance <= 5f)
                                        {
                                            if (flyBomScore > nearBestScore)
                                            {
                                                nearBestScore = flyBomScore;
                                                nearTargets.Clear();
                                            }
                                            if (flyBomScore == nearBestScore)
                                            {
                                                nearTargets.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            if (flyBomScore > farBestScore)
                                            {
                                                farTargets.Clear();
                                                farBestScore = flyBomScore;
                                            }
                                            if (flyBomScore == farBestScore)
                                            {
                                                farTargets.Add(item);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        zeroScoreCells.Add(item);
                                    }
                                    // Cells with more than four drop ends without action are noted
                                    // as idle. Among the best candidates, idle ones are picked
                                    // first.
                                    if (this.m_gridDatas[i, j].noActionStep > 4)
                                    {
                                        idleCells.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        Position result = Position.UnAvailablePos;
        List<Position> idleTargets = new List<Position>();
        // Far targets win ties with near ones, because the test is >= nearBestScore.
        if (farTargets.Count > 0 && farBestScore >= nearBestScore)
        {
            if (idleCells.Count > 0)
            {
                foreach (Position current in farTargets)
                {
                    if (idleCells.Contains(current))
                    {
                        idleTargets.Add(current);
                    }
                }
            }
            if (idleTargets.Count > 0)
            {
                result = idleTargets[this.m_gameSeed.Next(0, idleTargets.Count)];
            }
            else
            {
                result = farTargets[this.m_gameSeed.Next(0, farTargets.Count)];
            }
        }
        else if (nearTargets.Count > 0)
        {
            if (idleCells.Count > 0)
            {
                foreach (Position current in nearTargets)
                {
                    if (idleCells.Contains(current))
                    {
                        idleTargets.Add(current);
                    }
                }
            }
            if (idleTargets.Count > 0)
            {
                result = idleTargets[this.m_gameSeed.Next(0, idleTargets.Count)];
            }
            else
            {
                result = nearTargets[this.m_gameSeed.Next(0, nearTargets.Count)];
            }
        }
        else if (zeroScoreCells.Count > 0)
        {
            result = zeroScoreCells[this.m_gameSeed.Next(0, zeroScoreCells.Count)];
        }
        else
        {
            result = startPos;
        }
        // On nut stages a nut should not be hit directly. A nut on the bottom row is excluded and
        // the search repeats, while a higher nut is swapped for a random hittable cell below it in
        // the same column.
        if (PlayingStageData.IsNutStage() && this.m_blocks[result.x, result.y] != null && this.m_blocks[result.x, result.y].special == TSpecialBlock.Nut)
        {
            if (result.y == GameLogic.BlockYEnd)
            {
                this.m_flyBombTargetExceptList.Add(result);
                // The recursion runs with this nut excluded, and the exception list is emptied
                // once it returns.
                result = this.GetFlyBombTarget(startPos);
                this.m_flyBombTargetExceptList.Clear();
            }
            else
            {
                List<Position> cellsBelowNut = new List<Position>();
                for (int k = result.y + 1; k <= GameLogic.BlockYEnd; k++)
                {
                    if (PlayingStageData.GridData[result.x, k] != 0)
                    {
                        if (this.m_gridDatas[result.x, k].hitBy != HitType.FlyBomb)
                        {
                            if (!PlayingStageData.CheckFlag(result.x, k, GridFlag.ChocolateMachine | GridFlag.JetBottle))
                            {
                                // A cell below the nut qualifies if it holds a non-nut block or is
                                // an indirect-eat grid cell. Cells with a chocolate machine or jet
                                // bottle, or already hit by a fly bomb, are skipped.
                                if (this.m_blocks[result.x, k] != null || this.IsIndirectionEatGrid(result.x, k))
                                {
                                    if (this.m_blocks[result.x, k] == null || this.m_blocks[result.x, k].special != TSpecialBlock.Nut)
                                    {
                                        cellsBelowNut.Add(new Position(result.x, k));
                                    }
                                }
                            }
                        }
                    }
                }
                if (cellsBelowNut.Count == 0)
                {
                    this.m_flyBombTargetExceptList.Add(result);
                    result = this.GetFlyBombTarget(startPos);
                    this.m_flyBombTargetExceptList.Clear();
                }
                else
                {
                    result = cellsBelowNut[this.m_gameSeed.Next(0, cellsBelowNut.Count)];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Launches one fly bomb from starPos at a chosen target, animates it on the game board, and
    /// applies the effect of the special it carries when it lands. With flySpecial FlyBomb it
    /// instead launches three plain bombs at delays 0, 0.3 and 0.6 s.
    /// </summary>
    private void StartFlyBomb(Position starPos, float dely = 0f, TSpecialBlock flySpecial = TSpecialBlock.Normal, TBlockColor specialColor = TBlockColor.None)
    {
        if (flySpecial == TSpecialBlock.FlyBomb)
        {
            for (int i = 0; i < 3; i++)
            {
                // Each of the three calls marks its target as hit by a fly bomb before the next
                // one searches, so they normally pick different cells.
                this.StartFlyBomb(starPos, i * 0.3f, TSpecialBlock.Normal, TBlockColor.None);
            }
            return;
        }
        Position flyBombTarget = this.GetFlyBombTarget(starPos);
        LogicBlock logicBlock = this.m_blocks[flyBombTarget.x, flyBombTarget.y];
        if (!flyBombTarget.IsAvailable())
        {
            return;
        }
        if (logicBlock != null)
        {
            // The target is marked on both the block and the grid cell, which GetFlyBombTarget
            // checks to avoid picking it again.
            logicBlock.hitBy = HitType.FlyBomb;
        }
        // The bomb takes its sprite color from the block still at the start cell.
        TBlockColor bombColor = this.m_blocks[starPos.x, starPos.y].color;
        this.m_gridDatas[flyBombTarget.x, flyBombTarget.y].hitBy = HitType.FlyBomb;
        // flyTime stays 0 outside the game type, so AI boards resolve the hit with no flight delay.
        float flyTime = 0f;
        if (this.IsGameType())
        {
            string specialSprite = string.Empty;
            Vector3 scale = Vector3.zero;
            // A carried special first gets its own sprite tween at the start cell, and the rest of
            // the animation waits 0.3 s longer.
            if (flySpecial != TSpecialBlock.Normal)
            {
                if (flySpecial == TSpecialBlock.EatLineDir0)
                {
                    specialSprite = "Line" + specialColor.ToInt() + "_0";
                    scale = new Vector3(1.3f, 1.3f, 1.3f);
                }
                else if (flySpecial == TSpecialBlock.EatLineDir1)
                {
                    specialSprite = "Line" + specialColor.ToInt() + "_1";
                    scale = new Vector3(1.3f, 1.3f, 1.3f);
                }
                else if (flySpecial == TSpecialBlock.XBomb)
                {
                    specialSprite = flySpecial.ToString() + specialColor.ToInt();
                    scale = new Vector3(1.6f, 1.6f, 1.6f);
                }
                else if (flySpecial == TSpecialBlock.Bomb)
                {
                    specialSprite = flySpecial.ToString() + specialColor.ToInt();
                    scale = new Vector3(2f, 2f, 2f);
                }
                GameLogic.Singleton.AddBlockTweenerAnim(specialSprite, "SpecialFlyBomb", starPos, dely);
                dely += 0.3f;
            }
            // The spin-up rotates the bomb to face the target over 0.5 s. Any carried special is
            // also scaled up: 1.3 for lines, 1.6 for XBomb, 2 for Bomb.
            float rotation = FlyEffectManager.Singleton.angle_360(GameLogic.Singleton.GetTransPos(starPos.x, starPos.y), GameLogic.Singleton.GetTransPos(flyBombTarget.x, flyBombTarget.y));
            AnimParameter animParameter = new AnimParameter();
            animParameter.spriteAtlast = EffectSprite.GameElemSprite1;
            animParameter.justImg = true;
            animParameter.duration = 1f;
            animParameter.delay = dely;
            animParameter.imgName = "FlyBomb" + bombColor.ToInt();
            animParameter.effectName = "FlyBombRotation";
            animParameter.rotationFrom = Vector3.zero;
            animParameter.rotationTo = new Vector3(0f, 0f, rotation);
            animParameter.roattionDuration = 0.5f;
            if (!string.IsNullOrEmpty(specialSprite))
            {
                animParameter.scaleFrom = new Vector3(1f, 1f, 1f);
                animParameter.scaleTo = scale;
                animParameter.scaleDuration = 0.5f;
            }
            Transform tween = GameLogic.Singleton.AddBlockTweenerAnim(animParameter, starPos);
            AnimParameter parameter = new AnimParameter();
            parameter.spriteAtlast = EffectSprite.GameElemSprite1;
            parameter.effectName = "FlyBomb1";
            parameter.imgName = "FlyBomb" + bombColor.ToInt();
            // The flight begins only after the 1 s spin-up animation ends. flyTime becomes the travel
            // time that the explosion delays below are based on.
            dely += animParameter.duration;
            parameter.delay = dely;
            parameter.rotationFrom = new Vector3(0f, 0f, rotation);
            parameter.rotationTo = new Vector3(0f, 0f, rotation);
            if (!string.IsNullOrEmpty(specialSprite))
            {
                parameter.scaleFrom = animParameter.scaleTo;
                parameter.scaleTo = animParameter.scaleTo;
            }
            Vector3 tweenScreenPos = UIToolkits.GetUIObjectScreenPos(tween, GameLogic.Singleton.m_gameHeadUI.CurCamera);
            // The flight starts 30 screen units above the spin-up sprite and ends at the target
            // cell's background image.
            parameter.posFrom = new Vector3(tweenScreenPos.x, tweenScreenPos.y + 30f, tweenScreenPos.z);
            parameter.posTo = UIToolkits.GetUIObjectScreenPos(GameLogic.Singleton.m_gridBackImage[flyBombTarget.x, flyBombTarget.y].trans, GameLogic.Singleton.m_gameHeadUI.CurCamera);
            flyTime = FlyEffectManager.Singleton.AddFlyEffect(parameter);
        }
        // Landing effects depend on the carried special. A plain bomb eats only its target, while
        // Bomb blasts a diamond of radius 2 around it.
        if (flySpecial == TSpecialBlock.Normal)
        {
            if (this.IsGameType())
            {
                FlyEffectManager.Singleton.AddPartile(CapsConfig.PlaneBomb, "BlockBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, flyTime, 1);
            }
            this.FlyBombExplode(flyBombTarget, flyTime, false);
            return;
        }
        if (flySpecial == TSpecialBlock.Bomb)
        {
            if (this.IsGameType())
            {
                FlyEffectManager.Singleton.AddPartile(CapsConfig.BombEffect, "BlockBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, flyTime, 1);
            }
            this.BombExplode(flyBombTarget, 2, 2, flyTime, false);
            return;
        }
        // EatLineDir0 eats the target and then the vertical line, up and down. EatLineDir1 eats
        // the horizontal line, left and right.
        if (flySpecial == TSpecialBlock.EatLineDir0)
        {
            if (this.IsGameType())
            {
                FlyEffectManager.Singleton.AddPartile(CapsConfig.LineDir0BombEffect, "LineBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, flyTime, 1);
            }
            this.EatBlock(flyBombTarget, null, null, null, flyTime, true, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down, false);
            return;
        }
        if (flySpecial == TSpecialBlock.EatLineDir1)
        {
            if (this.IsGameType())
            {
                FlyEffectManager.Singleton.AddPartile(CapsConfig.LineDir1BombEffect, "LineBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, flyTime, 1);
            }
            this.EatBlock(flyBombTarget, null, null, null, flyTime, true, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right, false);
            return;
        }
        // XBomb eats the target and all four diagonals. The line eats start after the configured
        // start delay plus the flight time.
        if (flySpecial == TSpecialBlock.XBomb)
        {
            if (this.IsGameType())
            {
                FlyEffectManager.Singleton.AddPartile(CapsConfig.LineXBombEffect, "BombX", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, flyTime, 1);
            }
            this.EatBlock(flyBombTarget, null, null, null, flyTime, true, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown, false);
            this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + flyTime, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp, false);
        }
    }

    /// <summary>
    /// Marks the cell and any block on it as hit by a fly bomb and eats it after delay.
    /// Out-of-bounds positions are ignored.
    /// </summary>
    private void FlyBombExplode(Position position, float delay, bool onlyChangeGridOnce = false)
    {
        if (!this.CheckPosAvailable(position))
        {
            return;
        }
        if (this.m_blocks[position.x, position.y] != null)
        {
            this.m_blocks[position.x, position.y].hitBy = HitType.FlyBomb;
        }
        this.m_gridDatas[position.x, position.y].hitBy = HitType.FlyBomb;
        this.EatBlock(position, CapsConfig.EatEffect, null, null, delay, onlyChangeGridOnce, true);
    }

    /// <summary>
    /// Eats every in-bounds cell within Manhattan distance eatRange of position, with the delay
    /// growing by BombEffectInterval per step from the center. With eatRange 2 that covers 13
    /// cells: 1 at distance 0, 4 at 1 and 8 at 2.
    /// </summary>
    private void BombExplode(Position position, int eatRange, int impactRange, float delay, bool onlyChangeGridOnce)
    {
        // The scan square is eatRange + impactRange wide, but only cells within eatRange are eaten
        // here.
        int scanRange = eatRange + impactRange;
        for (int i = position.x - scanRange; i <= position.x + scanRange; i++)
        {
            for (int j = position.y - scanRange; j <= position.y + scanRange; j++)
            {
                int distance = Mathf.Abs(i - position.x) + Mathf.Abs(j - position.y);
                if (distance <= eatRange)
                {
                    if (i < GameLogic.BlockCountX && j < GameLogic.BlockCountY && i >= 0 && j >= 0)
                    {
                        if (this.m_blocks[i, j] != null)
                        {
                            this.m_blocks[i, j].hitBy = HitType.Bomb;
                        }
                        this.m_gridDatas[i, j].hitBy = HitType.Bomb;
                        // The center cell eats after exactly delay, and a cell two steps away eats
                        // after 2 * BombEffectInterval + delay.
                        this.EatBlock(new Position(i, j), CapsConfig.EatEffect, null, null, distance * CapsConfig.BombEffectInterval + delay, onlyChangeGridOnce, true);
                    }
                }
            }
        }
    }
}
