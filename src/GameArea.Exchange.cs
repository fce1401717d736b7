/*
 * Resolves two board events: falling blocks coming to rest, and a player swap of two blocks. It
 * also applies hits to grid obstacles: flowers, layered stones and multi-cell big grids.
 * ProcessMoveEnd settles blocks, and ProcessExchange either fires a special-block combination or
 * tests both cells with EatLine, exchanging the pair again when nothing clears. UpdateSwapLock and
 * UpdateSlopeLock record, per column, the row of a moving or eating block in
 * GameLogic.Singleton.m_swapLock and m_slopeDropLock. All methods share m_blocks, m_gridDatas,
 * PlayingStageData and the game counters. IsGameType() separates the path with animation, sound
 * and effects from the AICollect path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class GameArea
    {
        /// <summary>
        /// Finds blocks in MovingEnd state and either keeps them falling or settles them in place.
        /// A settled block is then tested for a line, or eaten if it is a nut on a FruitExit cell.
        /// Returns true when at least one block came to rest during this pass.
        /// </summary>
        private bool ProcessMoveEnd()
        {
            // Reported to the caller; it stays false when every MovingEnd block could still fall
            // or slide.
            bool bSettled = false;
            // Gathered across the whole scan so ProcessTempBlocks runs at most once per call, not
            // once per settled block.
            bool bNeedProcessCollect = false;
            for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; ++i)
            {
                // The cell below a block is at j + 1, so this walks each column from the bottom
                // row upward and handles lower blocks before the blocks above them.
                for (int j = GameLogic.BlockYEnd; j >= GameLogic.BlockYStart; --j)
                {
                    if (m_blocks[i, j] != null && m_blocks[i, j].CurState == BlockState.MovingEnd)
                    {
                        Position pos = new Position(i, j);
                        // The two slide targets are the diagonal cells one row lower, one column
                        // to the left and one to the right.
                        Position slideLeft = new Position(i - 1, j + 1);
                        Position slideRight = new Position(i + 1, j + 1);
                        // A straight fall is tested first, so a block only considers a diagonal
                        // slide when the cell directly below is blocked.
                        if (CheckPosCanDropDown(i, j + 1, true, TDirection.EDir_Up))
                        {
                            // The block is still moving, so DropingBlockCount is not decremented
                            // on this path.
                            KeepDroping(i, j);
                        }
                        else if (CheckPosCanDropDown(slideLeft.x, slideLeft.y, false, TDirection.EDir_Up) && CheckPosCanDropIndirect(slideLeft.x, slideLeft.y) && !RopeStopIndirect(pos, slideLeft, TDirection.EDir_UpRight))
                        {
                            //root-not stop left-down
                        }
                        else if (CheckPosCanDropDown(slideRight.x, slideRight.y, false, TDirection.EDir_Up) && CheckPosCanDropIndirect(slideRight.x, slideRight.y) && !RopeStopIndirect(pos, slideRight, TDirection.EDir_LeftUp))
                        {
                            //root-not stop right-down
                        }
                        else
                        {
                            //根据情况翻动层状态
                           
                            m_blocks[i, j].CurState = BlockState.Normal;
                            // Only blocks in MovingEnd reach here, and the state is switched to
                            // Normal first, so a later pass cannot settle the same block twice and
                            // decrement the count again.
                            DropingBlockCount--;
                            bSettled = true;

                            // With IsGameType() false, only the state, nut and line logic below
                            // runs, with no animation or sound.
                            if (IsGameType())
                            {
                                // Colours whose enum value is below Cyan use the ordinary drop
                                // animation and sound. Cyan and every later value use the nut
                                // variants.
                                if (m_blocks[i, j].color < TBlockColor.Cyan)
                                {
                                    m_blocks[i, j].EnableAndPlayAnim("DropDown");
                                    if (m_blocks[i, j].special == TSpecialBlock.Bee)
                                    {
                                        // Bees additionally emit their attached particle when they
                                        // land.
                                        m_blocks[i, j].EmitAttachedParticle();
                                    }
                                    GameLogic.Singleton.PlayDropSound();
                                }
                                else
                                {
                                    m_blocks[i, j].EnableAndPlayAnim("NutDropDown");
                                    GameLogic.Singleton.PlayNutDropSound();
                                }
                                ((GameBlock)(m_blocks[i, j])).m_dropDownStartTime = CurTime;
                            }
                            
                            // Nuts never go through EatLine. They are only removed when they
                            // settle on a FruitExit cell.
                            if(m_blocks[i, j].special == TSpecialBlock.Nut)
                            {
                                if (PlayingStageData.CheckFlag(i, j, GridFlag.FruitExit))
                                {
                                    EatNut(i, j);
                                    bNeedProcessCollect = true;
                                }
                            }
                            else
                            {
                                // Every other settled block checks for a line through its resting
                                // cell. A hit means new blocks may need collecting.
                                if (EatLine(new Position(i, j)))
                                {
                                    bNeedProcessCollect = true;
                                }
                            }
                        }
                    }
                }
            }

            // Temporary blocks are only processed on the game path.
            if (bNeedProcessCollect && IsGameType())
            {
                GameLogic.Singleton.ProcessTempBlocks();
            }
            // The caller can use a false result to learn that blocks are still in motion.
            return bSettled;
        }

        /// <summary>
        /// Drains m_idleStateCheckList from its end and runs EatLine for each listed position that
        /// holds a block not already being eaten. Empty cells and eating blocks are dropped without
        /// a check. Returns true if any EatLine call found a line, and always leaves the list
        /// empty.
        /// </summary>
        private bool IdleStateCheckEat()
        {
            bool bHit = false;
            while(m_idleStateCheckList.Count > 0)
            {
                // The last entry is processed first, so positions are handled in reverse order of
                // insertion.
                var pos = m_idleStateCheckList[m_idleStateCheckList.Count - 1];
                if (m_blocks[pos.x, pos.y] != null && m_blocks[pos.x, pos.y].CurState != BlockState.Eating)
                {
                    if (EatLine(pos))
                    {
                        bHit = true;
                    }
                }
                // Remove deletes the first entry equal to pos. The count therefore drops by one
                // each pass, and the loop ends even when the list holds duplicates.
                m_idleStateCheckList.Remove(pos);
            }
            // Remove has already emptied the list by this point; Clear leaves it empty.
            m_idleStateCheckList.Clear();
            return bHit;
        }

        //检查某一列上是否有正在掉落的块,如果有，就锁定交换
        public void UpdateSwapLock()
        {
            //锁住交换功能
            for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; ++i)
            {
                // A column keeps -1 when it holds no dropping or eating block.
                GameLogic.Singleton.m_swapLock[i] = -1;
                // The scan runs from the bottom row up and stops at the first hit, so the lock is
                // the lowest moving row. Example: dropping blocks at rows 3 and 6 give a lock of
                // 6.
                for (int j = GameLogic.BlockYEnd; j >= GameLogic.BlockYStart; --j)
                {
                    if (m_blocks[i, j] != null)
                    {
                        if (m_blocks[i, j].IsDroping() || m_blocks[i, j].IsEating())
                        {
                            GameLogic.Singleton.m_swapLock[i] = j;
                            // Only the first (lowest) moving or eating block in the column is
                            // recorded.
                            break;
                        }
                    }
                    
                }
            }
        }

        //如果m_slopeDropLock上面放生变化了，就重新设置直接掉落的层，锁定交换的层
        //滑动条层不包含新块了，直接从当前层开始掉落就行了
        //层有变化，就需要判定是否非空。
        private bool UpdateSlopeLock()
        {
            // Becomes true if any column has a moving or eating block, or an empty spawn cell,
            // during this scan.
            m_bSlopeLocked = false;
            bool bChanged = false;
            for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; ++i)
            {
                if (IsGameType())
                {
                    // On the game path the swap lock is reset to 0 here. The loop below may raise
                    // it.
                    GameLogic.Singleton.m_swapLock[i] = 0; //下一次下移从 0开始
                }
                
                // Unlike UpdateSwapLock, this scan runs from the top row down, so each column
                // records its topmost moving block or spawn cell.
                for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; ++j)
                {
                    if (m_blocks[i, j] != null)
                    {
                        if (m_blocks[i, j].IsDroping() || m_blocks[i, j].IsEating())
                        {
                            int slopeLock = j;
                            // Any column whose recorded row differs from the previous call marks
                            // the whole update as changed.
                            if (m_slopeDropLock[i] != slopeLock)
                            {
                                bChanged = true;
                            }
                            m_slopeDropLock[i] = slopeLock;

                            // Because the value was just reset to 0, this stores j whenever j is
                            // above 0. A block in row 0 leaves the lock at 0.
                            if (IsGameType() && GameLogic.Singleton.m_swapLock[i] < j) //下一次下移我们应该先掉动态的，所以不检查
                            {
                                GameLogic.Singleton.m_swapLock[i] = j; //正在运动的要锁住，不能交换
                            }
                            m_bSlopeLocked = true;
                            break;
                        }
                    }
                    else
                    {
                        //Special condition: new cap.
                        if (PlayingStageData.CheckBirth(i, j, TSpecialBlock.Normal)
                            && PlayingStageData.CheckFlag(i, j, GridFlag.GenerateCap) && PlayingStageData.CheckDropAble(i, j) )
                        {
                            // An empty cell counts as a lock row when it spawns normal blocks, has
                            // GenerateCap and can receive drops.
                            if (m_slopeDropLock[i] != j)
                            {
                                bChanged = true;
                            }
                            m_slopeDropLock[i] = j;
                            m_bSlopeLocked = true;
                            break;
                        }
                    }

                    // This runs only if the scan reached the last row without a break: the column
                    // has no moving block or spawn cell, and its lock is set to 10.
                    if (j == GameLogic.BlockYEnd)
                    {
                        // Reaching the last row without a moving block or spawn cell also counts
                        // as a change when the previous lock was a different row.
                        if (m_slopeDropLock[i] != 10)
                        {
                            bChanged = true;
                        }
                        m_slopeDropLock[i] = 10;
                    }
                }
            }
            // A change in any column requests drop-end processing. This method only ever sets the
            // flag and never clears it.
            if (bChanged && !m_needProcessDropDownEnd)
            {
                m_needProcessDropDownEnd = true;
            }
            // Callers receive true when at least one column's slope lock moved.
            return bChanged;
        }

        /// <summary>
        /// Resolves a swap of p0 and p1. If both blocks are exchangeable, a bomb-with-bomb pair or
        /// a rainbow with a coloured partner triggers a combination effect. Any other exchangeable
        /// pair is accepted only if EatLine finds a line at either cell. Rejected swaps call
        /// ExchangeBlock on the pair again, reset the step flags and return false without using a
        /// step. Accepted swaps use one step from StepLimit, raise the per-step flags and return
        /// true.
        /// </summary>
        public bool ProcessExchange(Position p0, Position p1)
        {
            //调用前保证p0,p1不会为空，目标不是不可交换的类型
            m_isExchangeMatch = true;
            // Assumes the move uses a step. The two rejection paths below clear it again before
            // returning false.
            m_stepChange = true;

            #region for chocolate and ray anim
            // Chocolate growth is requested only when the stage has chocolate machines or
            // chocolate. Both rejection paths reset it.
            m_needGrowChocolate = PlayingStageData.CalcChocolateMachineCount() > 0 || PlayingStageData.CalcChocoCount() > 0;
            #endregion

            TSpecialBlock block0 = m_blocks[p0.x, p0.y].special;
            TSpecialBlock block1 = m_blocks[p1.x, p1.y].special;

            // The counters supply each block type's config: config.exchange decides whether the
            // pair may swap, and config.hasColor decides whether a rainbow can take a colour from
            // its partner.
            SpecialCounter special0 = GetSpecialCounter(block0);
            SpecialCounter special1 = GetSpecialCounter(block1);

            // True only when GameUitil.IsBomb accepts both specials.
            bool allbombs = GameUitil.IsBomb(block0) && GameUitil.IsBomb(block1);
            // Needs a rainbow on either side, plus at least one side whose config has a colour.
            // Two rainbows qualify only if their config has one.
            bool hasray = (block0 == TSpecialBlock.Rainbow || block1 == TSpecialBlock.Rainbow) && (special0.config.hasColor || special1.config.hasColor);
            
            //throught
            bool throught = special0.config.exchange && special1.config.exchange;  //两边都是可交换类型。

            // A single non-exchangeable side sends the swap to the rejection branch at the bottom.
            if (throught)
            {
                // Combinations skip ordinary line matching. m_isExchangeMatch is set to false to
                // record that this move was not a plain match.
                if (allbombs || hasray)
                {
                    m_isExchangeMatch = false;
                    #region basical
                    if (IsGameType())
                    {
                        GameLogic.Singleton.ClearNoBombCount();
                        // Every combination shows a fixed 300 score at p1 and resets the no-bomb
                        // count on the game path.
                        GameLogic.Singleton.AddScoreToShow(300, p1.x, p1.y);
                    }

                    #region ray
                    if ((block0 == TSpecialBlock.Rainbow || block1 == TSpecialBlock.Rainbow))
                    {
                        // Inside the rainbow branch, equal specials mean two rainbows. The first
                        // is eaten and EatAColor runs with TBlockColor.Null from p1.
                        if (block0 == block1)
                        {
                            EatBlock(p0, CapsConfig.RainbowEatEffect, null, null);
                            EatAColor(TBlockColor.Null, p1, true);
                            if (IsGameType())
                            {
                                GameLogic.Singleton.TriggerCollect(TBlockColor.ColorBomb_ColorBomb, "Ex_ColorToColor", p1);
                            }
                            else
                            {
                                GameLogic.Singleton.AICollect(TBlockColor.ColorBomb_ColorBomb);
                            }
                            
                        }
                        else if (allbombs)
                        {
                            // A rainbow paired with another bomb type. The frame effect only runs
                            // when shader effects are enabled.
                            if (IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                            {
                                CameraEffectManager.Singleton.StartFrameEffect();
                            }
                            Position pos = Position.UnAvailablePos;
                            TBlockColor changedColor = TBlockColor.None;
                            TSpecialBlock bomb = TSpecialBlock.Normal;
                            // The rainbow's cell becomes pos, and the other block supplies the
                            // colour and bomb type. Example: red Bomb at p0 with the rainbow at p1
                            // gives pos = p1, changedColor = red and bomb = Bomb.
                            if (block1 == TSpecialBlock.Rainbow)
                            {
                                pos = p1;
                                changedColor = m_blocks[p0.x, p0.y].color;
                                bomb = block0;
                            }
                            else
                            {
                                pos = p0;
                                changedColor = m_blocks[p1.x, p1.y].color;
                                bomb = block1;
                            }

                            //animation
                            if (IsGameType())
                            {
                                // Each partner bomb type selects its own rainbow-combination
                                // effect state. Types not listed set no state here.
                                if (bomb == TSpecialBlock.EatLineDir0 || bomb == TSpecialBlock.EatLineDir1)
                                {
                                    GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDDir, 0);
                                }
                                else if (bomb == TSpecialBlock.Bomb)
                                {
                                    GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDBomb, 0);
                                }
                                else if (bomb == TSpecialBlock.XBomb)
                                {
                                    GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDXBomb, 0);
                                }
                                else if (bomb == TSpecialBlock.FlyBomb)
                                {
                                    GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDFlyBomb, 0);
                                }
                                // The colour and position are set after the effect state is
                                // chosen, and are used by that state.
                                GameLogic.Singleton.SetSpecialEffectColorAndPos(changedColor, pos);
                            }
                            // Only the rainbow's cell is eaten directly here, with the
                            // rainbow-bomb animation.
                            EatBlock(pos, CapsConfig.EatEffect, null, CapsConfig.Rainbow_Bomb_EatAnim);
                        }
                        else
                        {
                            // A rainbow with a coloured, non-bomb partner. The partner side is
                            // found the same way as above.
                            Position pos = Position.UnAvailablePos;
                            TBlockColor changedColor = TBlockColor.None;
                            TSpecialBlock bomb = TSpecialBlock.Normal;
                            if (block1 == TSpecialBlock.Rainbow)
                            {
                                pos = p1;
                                changedColor = m_blocks[p0.x, p0.y].color;
                                bomb = block0;
                            }
                            else
                            {
                                pos = p0;
                                changedColor = m_blocks[p1.x, p1.y].color;
                                bomb = block1;
                            }
                            // Eats the partner's colour, starting from the rainbow's cell.
                            EatAColor(changedColor, pos, true);
                        }
                    }
                    #endregion
                    #region fly line and slope to bomb
                    else if (block0 == TSpecialBlock.FlyBomb || block1 == TSpecialBlock.FlyBomb)
                    {
                        // Both swapped cells are eaten first, then a fly bomb is launched from p1.
                        EatBlock(p0, CapsConfig.EatEffect, null, null);
                        EatBlock(p1, CapsConfig.EatEffect, null, null);
                        // bombPos is the side that is not the FlyBomb. Its colour is passed to the
                        // launched fly bomb.
                        Position bombPos = Position.UnAvailablePos;
                        if (block0 == TSpecialBlock.FlyBomb)
                        {
                            bombPos = p1;
                        }
                        else
                        {
                            bombPos = p0;
                        }

                        // The first listed type found on either side decides the payload. Two fly
                        // bombs launch a plain FlyBomb with no colour.
                        if (block0 == block1)
                        {
                            StartFlyBomb(p1, 0, TSpecialBlock.FlyBomb, TBlockColor.None);
                        }
                        else if (block0 == TSpecialBlock.Bomb || block1 == TSpecialBlock.Bomb)
                        {
                            StartFlyBomb(p1, 0, TSpecialBlock.Bomb, m_blocks[bombPos.x, bombPos.y].color);
                        }
                        else if (block0 == TSpecialBlock.EatLineDir0 || block1 == TSpecialBlock.EatLineDir0)
                        {
                            StartFlyBomb(p1, 0, TSpecialBlock.EatLineDir0, m_blocks[bombPos.x, bombPos.y].color);
                        }
                        else if (block0 == TSpecialBlock.EatLineDir1 || block1 == TSpecialBlock.EatLineDir1)
                        {
                            StartFlyBomb(p1, 0, TSpecialBlock.EatLineDir1, m_blocks[bombPos.x, bombPos.y].color);
                        }
                        else if(block0 == TSpecialBlock.XBomb || block1 == TSpecialBlock.XBomb)
                        {
                            StartFlyBomb(p1, 0, TSpecialBlock.XBomb, m_blocks[bombPos.x, bombPos.y].color);
                        }
                    }
                    #endregion
                    #region bomb x with slope
                    else if (block0 == TSpecialBlock.XBomb || block1 == TSpecialBlock.XBomb)
                    {
                        // Reached for an XBomb paired with any bomb type not handled above.
                        EatBlock(p0, CapsConfig.EatEffect);
                        EatBlock(p1, CapsConfig.EatEffect);
                        
                        // The large X explosion is centred on p1, the second position.
                        BigXBomb(p1);
                        if (IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                        {
                            CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(p1), (int)GameLogic.GetYPos(p1), 0.25f, 0.5f, -0.05f, 0.15f);
                        }
                    }
                    #endregion
                    #region bomb with dir
                    else if (block0 == TSpecialBlock.Bomb || block1 == TSpecialBlock.Bomb)
                    {
                        // Two plain bombs: both cells are eaten and a larger explosion is centred
                        // on p1.
                        if (block0 == block1)
                        {
                            EatBlock(p0, CapsConfig.EatEffect);
                            EatBlock(p1, "BigBombEffect", "BigBomb", null);
                            // The explosion and its visual effect are given the same pair of size
                            // arguments, 3 and 4.
                            BombExplode(p1, 3, 4, CapsConfig.EatBigBombEffectStartDelay, false);
                            if(IsGameType())
                            {
                                GameLogic.Singleton.BombExplodeEffect(p1, 3, 4, true);
                            }
                            
                            if(IsGameType())
                            {
                                GameLogic.Singleton.TriggerCollect(TBlockColor.Bomb_Bomb, "Ex_BombToBomb", p1);
                            }else
                            {
                                GameLogic.Singleton.AICollect(TBlockColor.Bomb_Bomb);
                            }

                            if (IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                            {
                                CameraEffectManager.Singleton.AddShockWavesEffect((int)GameLogic.GetXPos(p1), (int)GameLogic.GetYPos(p1));
                                // Copied into a local for the delayed focus and shake callback
                                // that runs after the 0.2 delay.
                                Position explodepos = p1;
                                // Launch AddForcusEffect() later
                                Timer.AddDelayFunc(0.2f, () =>
                                {
                                    CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(explodepos), (int)GameLogic.GetYPos(explodepos), 0.2f, 0.7f, 0.13f, 0f);
                                    CameraEffectManager.Singleton.AddShakeCameraEffect(0.15f, 0.15f, 15f, 1.0f);
                                }
                                );

                            }
                        }
                        else
                        {
                            // A bomb with a line block. Both cells are eaten, and on the game path
                            // the all-direction effect is played at p1 for EffectAllDirBigTime.
                            EatBlock(p0, CapsConfig.EatEffect);
                            EatBlock(p1, CapsConfig.EatEffect, "LineBomb", null, CapsConfig.EffectAllDirBigTime);
                            if (IsGameType())
                            {
                                if (GameEnviroment.Instance.UseShaderEffects)
                                {
                                    CameraEffectManager.Singleton.StartFrameEffect();
                                }
                                GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EAllDirBig, CapsConfig.EffectAllDirBigTime);
                                // The effect takes Cyan as its colour, not the colour of either
                                // swapped block.
                                GameLogic.Singleton.SetSpecialEffectColorAndPos(TBlockColor.Cyan, p1);
                            }
                        }
                    }
                    #endregion
                    #region dir with dir
                    else if (block0 == TSpecialBlock.EatLineDir0 || block0 == TSpecialBlock.EatLineDir1)
                    {
                        // Two line blocks of either direction clear lines in all directions from
                        // p1.
                        if (block1 == TSpecialBlock.EatLineDir0 || block1 == TSpecialBlock.EatLineDir1)
                        {
                            EatBlock(p0, CapsConfig.EatEffect);
                            EatBlock(p1, CapsConfig.EatEffect);
                            EatALLDirLine(p1, false, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, -1);
                            if (IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                            {
                                CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(p1), (int)GameLogic.GetYPos(p1), 0.25f, 0.5f, -0.05f, 0.15f);
                            }
                        }
                    }
                    #endregion

                    #endregion
                }
                else
                {
                    //不消除，变回去，再交换一次，如果有可消除的，再消除吧。
                    bool hit = EatLine(p0);
                    // Both cells are always checked, so each side of the swap can clear its own
                    // line.
                    bool hit2 = EatLine(p1);
                    
                    // No line at either cell: the pair is exchanged again and the move is
                    // rejected.
                    if (!hit && !hit2)
                    {
                        ExchangeBlock(p0, p1);
                        // The rejected move does not count as a step, so later code sees no step
                        // change.
                        m_stepChange = false;

                        #region for chocolate and ray anim
                        m_needGrowChocolate = false;
                        #endregion

                        if (IsGameType())
                        {
                            GameLogic.Singleton.ChangeBackSelected(p0, p1);
                        }
                        // StepLimit is left untouched on a rejected swap.
                        return false;
                    }

                    //解决下移交换下，芽瓜不能下移的问题，（下移交换 不会触发DropDownEnd。现成代码需要在交换时，修改空块扩散 和 芽瓜下移，较为隐蔽），这里作为一个折中方案
                    if (m_blocks[p0.x, p0.y] != null && m_blocks[p0.x, p0.y].special == TSpecialBlock.Nut)
                    {
                        // A nut that lands on a FruitExit cell through the swap is eaten here,
                        // mirroring the check in ProcessMoveEnd.
                        if (PlayingStageData.CheckFlag(p0.x, p0.y, GridFlag.FruitExit))
                        {
                            EatNut(p0.x, p0.y);
                        }
                    }

                    if (m_blocks[p1.x, p1.y] != null && m_blocks[p1.x, p1.y].special == TSpecialBlock.Nut)
                    {
                        if (PlayingStageData.CheckFlag(p1.x, p1.y, GridFlag.FruitExit))
                        {
                            EatNut(p1.x, p1.y);
                        }
                    }

                    // Pending idle checks run at once, but only when nothing is being eaten. If
                    // nothing is falling either, drop-end processing is requested so the board
                    // still resolves.
                    if (EatingBlockCount == 0 && m_idleStateCheckList.Count > 0)
                    {
                        if (DropingBlockCount == 0)
                        {
                            m_needProcessDropDownEnd = true;
                        }
                        IdleStateCheckEat();
                    }
                }

            }
            else
            {
                // At least one block is not exchangeable: the swap is undone the same way as a
                // move with no match.
                ExchangeBlock(p0, p1);
                m_stepChange = false;

                #region for chocolate and ray anim
                m_needGrowChocolate = false;
                #endregion

                if (IsGameType())
                {
                    GameLogic.Singleton.ChangeBackSelected(p0, p1);
                }
                return false;
            }

            // Reached only after a combination or a successful line match. Each accepted swap uses
            // exactly one step here.
            PlayingStageData.StepLimit--;

            // m_stepChange is set at the start of this method and cleared in it only on the two
            // rejection paths.
            if (m_stepChange)
            {
                if (m_hasAutoPortal)
                {
                    m_needAutoPortalMove = true;
                }
                //virus here
                m_needVirusInfect = GetSpecialCounter(TSpecialBlock.Virus).currentCount > 0 || GetSpecialCounter(TSpecialBlock.FissionVirus).currentCount > 0 || GetSpecialCounter(TSpecialBlock.SuperVirus).currentCount > 0;

                m_needSuperVirusRecovery = true;
            }

            if (IsGameType())
            {
                GameLogic.Singleton.OnExchanged();
            }

            // Raised on every accepted move, whether it was a combination or a line match.
            Dropping = true;
            return true;
        }

        /// <summary>
        /// Gives each Flower cell its list of colours. With no fixed stage data, each cell gets
        /// every collectable flower colour in random order, padded with distinct random colours to
        /// at least three entries. Otherwise the stage's stored list for that cell is copied.
        /// </summary>
        public void InitFlowers()
        {
            if (PlayingStageData.Flowers.Count == 0) //random
            {
                List<TBlockColor> flowers = new List<TBlockColor>();
                // The loop covers collect targets from Flower1 up to, not including, Flower6.
                for (int i = TypeExtend.ToInt(TBlockColor.Flower1); i < TypeExtend.ToInt(TBlockColor.Flower6); i++)
                {
                    if (PlayingStageData.CollectColors.Contains((TBlockColor)i))
                    {
                        // Each collected flower target is turned into a block colour by
                        // subtracting 35 from its enum value.
                        flowers.Add((TBlockColor)(i - 35));
                    }
                }

                for (int i = 0; i < GameLogic.BlockCountX; ++i)
                {
                    for (int j = 0; j < GameLogic.BlockCountY; ++j)
                    {
                        if (PlayingStageData.CheckFlag(i, j, GridFlag.Flower))
                        {
                            m_gridDatas[i, j].flowerColor = new List<TBlockColor>();
                            // Draws random indices until every candidate colour is in the list.
                            // This ends because the candidates are distinct. With no candidates,
                            // nothing is drawn.
                            while (m_gridDatas[i, j].flowerColor.Count < flowers.Count)
                            {
                                int index = m_gameSeed.Next(0, flowers.Count);
                                if (!m_gridDatas[i, j].flowerColor.Contains(flowers[index]))
                                {
                                    m_gridDatas[i, j].flowerColor.Add(flowers[index]);
                                }
                            }
                            // If fewer than three candidates exist, distinct random colours fill
                            // the rest. Example: one flower target yields that colour plus two
                            // other colours. With three or more candidates, no padding is added.
                            while (m_gridDatas[i, j].flowerColor.Count < 3)
                            {
                                TBlockColor color = GetRandomColor();
                                if (!m_gridDatas[i, j].flowerColor.Contains(color))
                                {
                                    m_gridDatas[i, j].flowerColor.Add(color);
                                }
                            }
                        }
                    }
                }
            }
            else //init with fixed data
            {
                for (int i = 0; i < GameLogic.BlockCountX; ++i)
                {
                    for (int j = 0; j < GameLogic.BlockCountY; ++j)
                    {
                        if (PlayingStageData.CheckFlag(i, j, GridFlag.Flower))
                        {
                            // Stage flower data is keyed by the cell's integer position, not by
                            // its x and y.
                            int pos = Position.ToInt(i, j);
                            // Each stored entry is cast to TBlockColor and copied into a new list
                            // for the cell.
                            m_gridDatas[i, j].flowerColor = PlayingStageData.Flowers[pos].Cast<TBlockColor>().ToList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strikes one colour off the flower at pos. Returns false when no hit lands, and true when
        /// one colour is removed. Removing the last colour clears the Flower flag and triggers
        /// collection.
        /// </summary>
        public bool HitFlower(Position pos, TBlockColor hitColor)
        {
            int index = -1;
            int count = 0;//除去黑色已经擦掉的颜色，随机一个攻击
            var flowerColors = m_gridDatas[pos.x, pos.y].flowerColor;

            // A flower with exactly three entries already set to None counts as finished and takes
            // no hit.
            if (flowerColors.Count(p => { return p == TBlockColor.None; }) == 3)
            {
                return false;
            }

            if (IsGameType())
            {
                // The cage score is shown before the colour check, so a hit with a colour the
                // flower lacks still shows the score before returning false.
                GameLogic.Singleton.AddScoreToShow(CapsConfig.EatCagePoint, pos.x, pos.y);
            }

            if (hitColor != TBlockColor.None)
            {
                if (m_gridDatas[pos.x, pos.y].flowerColor.Contains(hitColor))
                {
                    // A named colour removes the first entry that matches it.
                    index = flowerColors.FindIndex(delegate(TBlockColor p)
                    {
                        return p == hitColor;
                    });
                }
                else
                {
                    return false;
                }
            }
            else
            {
                //优先打掉未收集完的颜色块
                List<TBlockColor> avaiableColors = new List<TBlockColor>();
                // Collects the flower colours whose targets are not yet met, by comparing the
                // current collected count with the stage's required count.
                for (int i = TypeExtend.ToInt(TBlockColor.Flower1); i < TypeExtend.ToInt(TBlockColor.Flower6); i++)
                {
                    int colorIndex = Array.IndexOf(PlayingStageData.CollectColors, (TBlockColor)i);
                    if (PlayingStageData.CollectColors.Contains((TBlockColor)i) && PlayingStageData.CollectCount[colorIndex] < GlobalVars.CurStageData.CollectCount[colorIndex])
                    {
                        avaiableColors.Add((TBlockColor)(i - 35));
                    }
                }
                // Counts the entries still on the flower. None marks a colour already removed.
                count = flowerColors.Count(p => { return p != TBlockColor.None; });
                if (avaiableColors.Count > 0)
                {
                    // This picks the last remaining entry whose colour is in avaiableColors. If no
                    // remaining entry is in it, the first remaining entry is used instead.
                    if (count > 1)
                    {
                        for (int i = 0; i < flowerColors.Count; ++i)
                        {
                            if (!avaiableColors.Contains(flowerColors[i]))
                            {
                                continue;
                            }
                            if (flowerColors[i] == TBlockColor.None)
                            {
                                continue;
                            }
                            index = i;
                        }
                        if(index == -1)
                        {
                            index = flowerColors.FindIndex(delegate(TBlockColor p)
                            {
                                return p != TBlockColor.None;
                            });
                        }
                    }
                    else
                    {
                        // With a single colour left, that one is taken whatever its collect
                        // status.
                        index = flowerColors.FindIndex(delegate(TBlockColor p)
                        {
                            return p != TBlockColor.None;
                        });
                    }
                }
                else
                {
                    // Once every flower target is met, the first remaining colour is struck.
                    index = flowerColors.FindIndex(delegate(TBlockColor p)
                    {
                        return p != TBlockColor.None;
                    });
                }
            }

            TBlockColor hitFlower = (TBlockColor)Enum.ToObject(typeof(TBlockColor), (TypeExtend.ToInt(m_gridDatas[pos.x, pos.y].flowerColor[index]) + 35));

            // The entry is set to None rather than removed, so the list keeps its length and the
            // None counts above stay meaningful.
            m_gridDatas[pos.x, pos.y].flowerColor[index] = TBlockColor.None;

            //是否只剩下黑色花
            if (flowerColors.Count(p => { return p != TBlockColor.None; }) == 0)
            {
                // The last colour is gone: the cell loses its Flower flag and its flower
                // background is hidden on the game path.
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Flower);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].flowerBg.gameObject.SetActive(false);
                    GameLogic.Singleton.TriggerCollect(TBlockColor.Flower, "Flower", pos);
                }
                else
                {
                    GameLogic.Singleton.AICollect(TBlockColor.Flower);
                }
            }
            else
            {
                if (IsGameType())
                {
                    GameLogic.Singleton.RefreshFlowers(pos.x, pos.y);
                }
            }

            if (IsGameType())
            {
                GameLogic.Singleton.AddGridParticleEffect("CageEffect", "Stone", pos, 0f);
            }
            
            // The Flower counter changes once per successful hit, not once per finished flower.
            GetGameCounter(TBlockColor.Flower).currentCount -= 1;
            GetGameCounter(TBlockColor.Flower).totalDestoryCount += 1;
            return true;
        }

        /// <summary>
        /// Lowers a stone by one layer per call: Stone6 to Stone5 to Stone4 to Stone3 to Stone2 to
        /// Stone, then removed. Only the first matching flag in the chain below changes, and on the
        /// game path the layer sprite is updated to match.
        /// </summary>
        public void HitStone(Position pos)
        {
            #region GridFlag
            if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone4))
            {
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone4);
                PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone3);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.spriteName = "Stone3";
                }
            }
            else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone5))
            {
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone5);
                PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone4);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.spriteName = "Stone4";
                }
            }
            else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone6))
            {
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone6);
                PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone5);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.spriteName = "Stone5";
                }
            }
            else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone3))
            {
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone3);
                PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone2);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.spriteName = "Stone2";
                }
            }
            else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone2))
            {
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone2);
                PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.spriteName = "Stone";
                }
            }
            else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone))
            {
                // The final layer clears the stone, swaps NotGenerateCap for GenerateCap so the
                // cell can spawn blocks, and hides the layer sprite.
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone);
                PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.NotGenerateCap);
                PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.GenerateCap);
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.gameObject.SetActive(false);
                }
            }
            #endregion

            // The counters change on every call, so a stone of level N is counted N times.
            // Example: Stone4 takes four hits and adds four to totalDestoryCount.
            PlayingStageData.StoneCount--;
            GetGameCounter(TBlockColor.Stone).currentCount -= 1;
            GetGameCounter(TBlockColor.Stone).totalDestoryCount += 1;
            if (IsGameType())
            {
                GameLogic.Singleton.AddProgress(CapsConfig.EatStonePoint, pos.x, pos.y);
                GameLogic.Singleton.TriggerCollect(TBlockColor.Stone, "StoneInbottle", pos);

                GameLogic.Singleton.AddGridParticleEffect("StoneEffect", "Stone", pos, 0f);
            }
            else
            {
                GameLogic.Singleton.AICollect(TBlockColor.Stone);
            }

            // Grid data is refreshed after the flags change, so it reflects the new layer.
            RefreshGridData(pos.x, pos.y);
            ArchivementManager.Instance.AddEatBlock(TBlockColor.Stone, 1);
        }

        /// <summary>
        /// Damages the multi-cell big grid covering pos. Its cells are listed as offsets in
        /// bigGridData.PositionArray from the origin in bigGridAttachTo, and its hp is kept on the
        /// origin cell. Above 1 hp it loses one point; otherwise it is removed, after an animation
        /// on the game path or at once otherwise.
        /// </summary>
        public void HitBigGrid(Position pos, bool bChangeClearAroundFlag = false)
        {
            // Cells that are not part of a big grid are ignored.
            if (m_gridDatas[pos.x, pos.y].bigGridData == null)
            {
                return;
            }
            
            Position oriPos = m_gridDatas[pos.x, pos.y].bigGridAttachTo;

            if(bChangeClearAroundFlag)
            {
                foreach (var t in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
                {
                    // Each covered cell is the origin plus an offset. Example: origin (2,3) with
                    // offset (1,0) gives (3,3).
                    Position p = new Position(m_gridDatas[pos.x, pos.y].bigGridAttachTo.x + t.x, m_gridDatas[pos.x, pos.y].bigGridAttachTo.y + t.y);
                    // When bChangeClearAroundFlag is set, a grid that already has any cell marked
                    // this frame takes no further hit.
                    if (m_gridDatas[p.x, p.y].hasProcessThingsAround)
                    {
                        return; //本帧已经处理过碰撞了
                    }
                }

                // Every covered cell is marked, so a later call for any of the grid's cells in the
                // same frame is rejected.
                foreach (var t in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
                {
                    Position p = new Position(m_gridDatas[pos.x, pos.y].bigGridAttachTo.x + t.x, m_gridDatas[pos.x, pos.y].bigGridAttachTo.y + t.y);
                    m_gridDatas[p.x, p.y].hasProcessThingsAround = true; //本帧已经处理过碰撞了
                }
            }

            // An hp of 1 or less means this hit destroys the grid.
            if (m_gridDatas[oriPos.x, oriPos.y].hp > 1)
            {
                // Records which eating pass caused the hit.
                m_gridDatas[oriPos.x, oriPos.y].hitID = m_curEatingID;
                m_gridDatas[oriPos.x, oriPos.y].hp--;
                if (IsGameType())
                {
                    GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid.GetComponent<Animation>().Play("BigGridHit" + m_gridDatas[pos.x, pos.y].bigGridData.ID);
                    // The child looked up uses the hp after the decrement. Example: hp 3 drops to
                    // 2 and plays "Life2".
                    var life = GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid.Find("Life" + m_gridDatas[oriPos.x, oriPos.y].hp);
                    var particle = life.GetComponentInChildren<ParticleSystem>();
                    if (particle != null)
                    {
                        particle.Play();
                    }
                    var tween = life.GetComponent<TweenAlpha>();
                    tween.PlayForward();
                }
            }
            else
            {
                if (IsGameType())
                {
                    // Cleared by RemoveBigGrid once the removal callback runs.
                    m_isEatingBigBlock = true;

                    GameLogic.Singleton.AddProgress(2000, pos.x, pos.y);

                    foreach (var t in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
                    {
                        Position p = new Position(m_gridDatas[pos.x, pos.y].bigGridAttachTo.x + t.x, m_gridDatas[pos.x, pos.y].bigGridAttachTo.y + t.y);
                        GameLogic.Singleton.AddGridParticleEffect("EatEffect", string.Empty, p, 0.1f);
                    }

                    // Kept in a local because RemoveBigGrid sets the bigGrid field to null, while
                    // the callback still has to hide this object.
                    Transform tempBigGrid = GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid;
                    FlyEffectManager.Singleton.AddTweenerAnim("BigGridRemove", GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid,
                        () =>
                        {
                            tempBigGrid.gameObject.SetActive(false);
                            RemoveBigGrid(oriPos, true);
                        });
                }
                else
                {
                    // Without the game path there is no animation, so removal and the follow-up
                    // drop happen immediately.
                    RemoveBigGrid(oriPos, true);
                }
            }
        }

        /// <summary>
        /// Removes a big grid after delay: it counts the collection, frees every covered cell as a
        /// spawn cell and removes the grid from BigGridsMap. With bDropDown set, it also starts a
        /// drop.
        /// </summary>
        public void RemoveBigGrid(Position pos, bool bDropDown = false, float delay = 0)
        {
            // The origin is read now, while the grid data at pos is still read inside the delayed
            // callback.
            Position oriPos = m_gridDatas[pos.x, pos.y].bigGridAttachTo;
            Timer.AddDelayFunc(delay, () =>
            {
                // The first removal clears bigGridData on every covered cell, so a repeat
                // scheduled for the same grid does nothing.
                if (m_gridDatas[pos.x, pos.y].bigGridData != null)
                {
                    if (IsGameType()) //add 1 to card count
                    {
                        // The card colour comes from the grid ID plus 13. Example: ID 1 gives enum
                        // value 14.
                        ArchivementManager.Instance.AddEatBlock((TBlockColor)(13 + m_gridDatas[pos.x, pos.y].bigGridData.ID), 1);
                        GameLogic.Singleton.TriggerCollect((TBlockColor)(13 + m_gridDatas[pos.x, pos.y].bigGridData.ID), "BigGridCard" + m_gridDatas[pos.x, pos.y].bigGridData.ID, pos);
                    }
                    else
                    {
                        GameLogic.Singleton.AICollect((TBlockColor)(13 + m_gridDatas[pos.x, pos.y].bigGridData.ID));
                    }

                    //目标计数
                    if (m_gridDatas[pos.x, pos.y].bigGridData.ID == 1)
                    {
                        GetGameCounter(TBlockColor.BigGrid1).currentCount -= 1;
                        GetGameCounter(TBlockColor.BigGrid1).totalDestoryCount += 1;
                    }
                    else
                    {
                        GetGameCounter(TBlockColor.BigGrid2).currentCount -= 1;
                        GetGameCounter(TBlockColor.BigGrid2).totalDestoryCount += 1;
                    }

                    // Each covered cell loses its BigBlock flag and gains GenerateCap, so it can
                    // spawn blocks.
                    foreach (var t in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
                    {
                        Position p = new Position(t.x + oriPos.x , t.y + oriPos.y );
                        m_gridDatas[p.x, p.y].bigGridData = null;
                        PlayingStageData.ClearFlag(p.x, p.y, GridFlag.BigBlock);
                        PlayingStageData.AddFlag(p.x, p.y, GridFlag.GenerateCap);
                    }

                    if (IsGameType())
                    {
                        if (GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y] != null)
                        {
                            if (GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid != null)
                            {
                                GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid.gameObject.gameObject.SetActive(false);
                            }
                            GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid = null;
                        }
                    }
                    // BigGridsMap is keyed by the origin's integer position.
                    PlayingStageData.BigGridsMap.Remove(oriPos.ToInt());

                    if (bDropDown)
                    {
                        // The drop only runs when the caller asks for it, as HitBigGrid does.
                        DropDown();
                    }
                    // Reset here, and only when the grid data was still present.
                    m_isEatingBigBlock = false;
                }
            }
                );
        }
    }
