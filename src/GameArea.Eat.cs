/*
 * Resolves hits and eats on the board: EatBlock decides whether a block at a position is damaged,
 * eaten or deferred, fires the area effects of specials such as bombs, line blasts, rainbow and
 * fly bomb, and then hands the cell to AddDelayProceedGrid. That grid step either runs
 * ProcessEatChanges at once or queues it by start time in m_delayProcessGridSet. ProcessEatChanges
 * hits the cell's obstacle (cage, flower, jet bottle, chocolate, stone, big block) or jelly, and
 * for eaten coloured blocks calls EatAround to hit neighbouring obstacles and specials. The file
 * also moves dropping blocks by offsets, builds chains of automatic portal moves, copies a whole
 * area for AI simulation and clears pending work when a stage ends. Shared state includes
 * m_blocks, m_gridDatas, the eating and dropping counters and several m_need* flags read
 * elsewhere.
 */
using UnityEngine;
using System.Linq;
using Random = System.Random;

public partial class GameArea
{
    /// <summary>
    /// Entry point for hitting one cell; delay is added to CurTime to schedule both the block's eat
    /// and the grid processing. Several early exits still queue grid processing so cell obstacles
    /// get hit, while the non-fatal hit path and the change-skin path return without it.
    /// </summary>
    public void EatBlock( Position position , 
                            string eatEffectName = null , 
                            string audioName = null , 
                            string animName = null , 
                            float delay = 0.0f , 
                            bool onlyChangeGridOnce = false , 
                            bool eatSpecial = true )
    {
        //if the eat position is out of game area , then return
        if (position.x >= GameLogic.BlockCountX || position.y >= GameLogic.BlockCountY || position.x < 0 || position.y < 0)
            return;

        //if the eat action only let the position to change onece , and the posion has been changed , then return
        if (onlyChangeGridOnce == true)
        {
            if (m_gridDatas[position.x, position.y].hasChangedByEat == true)
                return;
            else
                m_gridDatas[position.x, position.y].hasChangedByEat = true;
        }

        //get the block in the game area
        LogicBlock block = m_blocks[position.x, position.y];

        //if there is no block , return
        if (block == null)
        {
            AddDelayProceedGrid(position.x, position.y, delay);
            return;
        }


        // True when the block's pending eat is due more than 0.05 after this hit, e.g. CurTime 10,
        // delay 0.2 and m_eatStartTime 10.5 gives 10.5 > 10.25, so a block already eating may be
        // eaten again at the earlier time.
        bool CanEat = block.m_eatStartTime > CurTime + delay + 0.05f;

        if (block.special != TSpecialBlock.Normal)
        {
            //if the block can't eat directly
            if (block.special == TSpecialBlock.Nut)
            {
                // A nut is never eaten by a hit here; only the grid under it is processed.
                AddDelayProceedGrid(position.x, position.y, delay);
                return;
            }
            else
            {
                SpecialCounter counter = GetSpecialCounter(block.special);
                // Change-skin specials with no hits left only restart their eat when CanEat and
                // count the hit, skipping grid processing.
                if (counter.config.changeSkin)//if the block is changeskin , just change it skin and return
                {
                    if (block.specialHitCount == 0)
                    {
                        if (CanEat)
                            block.Eat(delay);

                        block.hittingCount++;
                        return;
                    }

                }               
            }
            
        }

        //if the block is in elimination , just return
        if (block.CurState == BlockState.Moving ||
            (block.CurState == BlockState.Eating && !CanEat))
        {
            // A moving block, or one already eating at an earlier or close time, is left alone;
            // only the cell is processed after the delay.
            AddDelayProceedGrid(position.x, position.y, delay);
            return;
        }

        // Counts the hit and reports whether the block has run out of hits; see HitToEatBlock.
        bool eatByHit = HitToEatBlock(block);

        bool needGenEffect = false;

        if (!eatByHit)//if the block can't be eat , just set the effect on block
        {
            // The block survives this hit, so only its hit effect plays; SuperVirus and Syrup get
            // their own hit handling with the same delay.
            block.SetEatEffect(eatEffectName, audioName, animName);

            if (block.special == TSpecialBlock.SuperVirus)
                HitSuperVirus(position, delay);

            if (block.special == TSpecialBlock.Syrup)
                HitSyrup(position,delay);
            
            return;
        }

        // needGenEffect is true only on the first eat of a block, so Rainbow and FlyBomb below
        // trigger once even if the block is hit again while eating.
        if (block.CurState != BlockState.Eating)
        {
            block.SetEatEffect(eatEffectName, audioName, animName);
            needGenEffect = true;
        }
        block.Eat(delay);

        // With eatSpecial false the block is eaten as a plain block and its area effect is not
        // triggered.
        if (eatSpecial)
        {
            switch (block.special)
            {
                case TSpecialBlock.Bomb:
                    // Each bomb-type special eaten during a player swap resets the no-bomb counter
                    // in game mode, and m_curEatingID is advanced before the chain effect starts.
                    if (m_isExchangeMatch && IsGameType())
                        GameLogic.Singleton.ClearNoBombCount();
                    m_curEatingID++;
                    // The explosion is scheduled after EatBombEffectStartDelay on top of this
                    // eat's delay, so its hits land after the bomb itself is eaten.
                    BombExplode(position , 2 , 2 , delay + CapsConfig.EatBombEffectStartDelay , false);
                    block.SetEatEffect(CapsConfig.BombEffect , "BlockBomb" , null);
                    break;
                case TSpecialBlock.XBomb:
                    if (m_isExchangeMatch && IsGameType())
                        GameLogic.Singleton.ClearNoBombCount();

                    m_curEatingID++;

                    // Four diagonal lines start together at the same delay, each stepping outward
                    // by EatLineEffectInterval; onlyChangeGridOnce is passed on so shared cells
                    // are not processed twice.
                    EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight, onlyChangeGridOnce);
                    EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight, onlyChangeGridOnce);
                    EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown, onlyChangeGridOnce);
                    EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp, onlyChangeGridOnce);

                    block.SetEatEffect("XBombEffect" , "BombX" , CapsConfig.BombEatAnim);
                    break;


                // Both line specials share this branch; Dir0 clears up and down, Dir1 clears left
                // and right.
                case TSpecialBlock.EatLineDir0:
                case TSpecialBlock.EatLineDir1:
                    if (m_isExchangeMatch && IsGameType())
                        GameLogic.Singleton.ClearNoBombCount();

                    m_curEatingID++;

                    if (block.special == TSpecialBlock.EatLineDir0)
                    {
                        EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up, onlyChangeGridOnce);
                        EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down, onlyChangeGridOnce);
                        // The effect name is built from the special's offset from EatLineDir0, so
                        // EatLineDir0 gives "Dir0Effect".
                        block.SetEatEffect("Dir" + (block.special - TSpecialBlock.EatLineDir0) + "Effect" , "LineBomb" , CapsConfig.LineEatDir0Anim);
                    }
                    else
                    {
                        EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left, onlyChangeGridOnce);
                        EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right, onlyChangeGridOnce);
                        block.SetEatEffect("Dir" + (block.special - TSpecialBlock.EatLineDir0) + "Effect" , "LineBomb" , CapsConfig.LineEatDir1Anim);
                    }

                    break;
                // Rainbow eats every block of one random colour, but only on its first eat.
                case TSpecialBlock.Rainbow:
                    if (needGenEffect)
                    {
                        m_curEatingID++;
                        EatAColor(GetRandomColor(), position, false, delay);
                        if (m_isExchangeMatch && IsGameType())
                            GameLogic.Singleton.ClearNoBombCount();
                    }
                    break;
                case TSpecialBlock.FlyBomb:
                    if (needGenEffect)
                        StartFlyBomb(position, delay);
                    break;
            }
        }

        // The block is passed along so ProcessEatChanges treats the cell as eaten by a block
        // rather than as a bare jelly hit.
        AddDelayProceedGrid(position.x, position.y, delay, block);
    }
    /// <summary>
    /// Records one hit and returns whether the block should be eaten. Normal blocks always return
    /// true. For specials, a hit counts only if the config allows it: successionHit lets every hit
    /// count, otherwise only the first while HasBeenHit is false, and onlyHitByBomb further limits
    /// counting hits to bomb, line bomb, rainbow and fly bomb. A counted hit lowers
    /// specialHitCount, never below zero.
    /// </summary>
    bool HitToEatBlock(LogicBlock block)
    {
        bool eatByhit = false;
        // hittingCount rises on every call, counted or not.
        block.hittingCount++;
        if (block.special != TSpecialBlock.Normal)
        {
            bool hitEffectiveness = false;
            var counter = GetSpecialCounter(block.special);
            if (counter.config.successionHit == true)
            {
                if (counter.config.onlyHitByBomb)
                    hitEffectiveness = (block.hitBy == HitType.Bomb || 
                        block.hitBy == HitType.LineBomb ||
                        block.hitBy == HitType.Rainbow ||
                        block.hitBy == HitType.FlyBomb) ;
                else
                    hitEffectiveness = true;
            }
            else
                if (block.HasBeenHit == false)
                {
                    if (counter.config.onlyHitByBomb)
                        hitEffectiveness = (block.hitBy == HitType.Bomb || 
                            block.hitBy == HitType.LineBomb ||
                            block.hitBy == HitType.Rainbow ||
                            block.hitBy == HitType.FlyBomb);
                    else
                        hitEffectiveness = true;
                }

            if (hitEffectiveness)
            {
                if (block.specialHitCount > 0)
                {
                    block.HasBeenHit = true;
                    block.specialHitCount--;
                }
            }
            // Example: specialHitCount 2 without successionHit: the first counted hit leaves 1 and
            // sets HasBeenHit, returning false; further hits are ignored while HasBeenHit stays
            // true.
            eatByhit = block.specialHitCount == 0;


        }
        else//for block just eat when hitted
        {
            eatByhit = true;
        }
        return eatByhit;
    }
    /// <summary>
    /// Puts a fission virus back to a resting state after a hit and raises m_needVirusFission and
    /// m_needProcessDropDownEnd so the fission and drop-end steps run later; hittingCount is reset
    /// to zero.
    /// </summary>
    void HitFissionVirus(Position pos)
    {
        if (m_blocks[pos.x, pos.y] == null)
            return;

        m_blocks[pos.x, pos.y].hitBy = HitType.None;
        m_needProcessDropDownEnd = true;
        m_blocks[pos.x, pos.y].EnableAndPlayAnim("FissionVirusHit");
        m_blocks[pos.x, pos.y].RefreshBlockSprite();
        m_blocks[pos.x, pos.y].CurState = BlockState.Normal;
        m_needVirusFission = true;
        m_blocks[pos.x, pos.y].hittingCount = 0;
    }
    

    /// <summary>
    /// In game mode a collected nut adds FruitDropDown to the cell's shown score, plays its effect
    /// and counts a collected bottle before the block is eaten.
    /// </summary>
    public void EatNut(int x, int y)
    {
        if (IsGameType())
        {
            GameLogic.Singleton.m_scoreToShow[x, y] += CapsConfig.FruitDropDown;
            GameLogic.Singleton.AddGridParticleEffect("EatNutEffect", "GetDiamond", new Position(x,y));
            GameLogic.Singleton.m_eatBootleCount++;
        }

        m_blocks[x, y].Eat();
    }

    /// <summary>
    /// Cycles through colours 1..ColorCount: with ColorCount 5, colour 2 gives (1+1)%5+1 = 3 and
    /// colour 5 gives (4+1)%5+1 = 1.
    /// </summary>
    public TBlockColor GetNextColor(TBlockColor color)
    {
        int index = (int)color - 1;
        return (TBlockColor)((index + 1) % PlayingStageData.ColorCount + 1);
    }

    /// <summary>
    /// A cell may take an indirect (slope) drop only when its row is above the lock row recorded
    /// for its column.
    /// </summary>
    public bool CheckPosCanDropIndirect(int x,int y)
    {
        return m_slopeDropLock[x] > y;
    }

    public LogicBlock GetBlock(Position p)
    {
        return m_blocks[p.x, p.y];
    }
   
    /// <summary>
    /// Swaps only the references in m_blocks; the blocks' own x and y are not changed here.
    /// </summary>
    public void ExchangeBlock(Position position1,Position position2 )
    {
        LogicBlock tempBlock = m_blocks[position1.x,position1.y] ;
        m_blocks[position1.x,position1.y] = m_blocks[position2.x,position2.y] ;
        m_blocks[position2.x, position2.y] = tempBlock;
    }

    /// <summary>
    /// Returns None for unavailable cells, empty cells, colourless specials and normal blocks that
    /// are still dropping; specials whose config has a colour report it even while dropping.
    /// </summary>
    public TBlockColor GetBlockColor(Position p)
    {
        if (CheckPosAvailable(p) == false)
        {            
            return TBlockColor.None;
        }
        else
        {
            LogicBlock block = m_blocks[p.x, p.y];

            if (block != null)
            {
                if (block.special != TSpecialBlock.Normal)
                {
                    if (GetSpecialCounter(block.special).config.hasColor)
                        return block.color;
                    else
                        return TBlockColor.None;
                }
                else if (!block.IsDroping())
                    return block.color;
              
            }
        }
        return TBlockColor.None;
    }

    
    /// <summary>
    /// Queues the cell's after-eat processing; startTime is absolute, CurTime plus delay.
    /// </summary>
    void AddDelayProceedGrid(int x, int y, float delay, LogicBlock block = null)
    {
        DelayProceedGrid grid = new DelayProceedGrid();

        grid.x = x;
        grid.y = y;
        grid.startTime = CurTime + delay;
        grid.block = block;
     
        // A zero delay runs the processing immediately, without showing progress; any other delay
        // waits in m_delayProcessGridSet for its startTime.
        if (delay == 0.0f)
            ProcessEatChanges(grid, false, false);
        else
        {
            m_delayProcessGridSet.Add(grid);
            

        }
    }
    /// <summary>
    /// Applies what an eat does to the cell itself. Grid obstacles are checked in a fixed order and
    /// only the first one present is hit, absorbing the eat. Without an obstacle, a block not yet
    /// marked IsRealEat is resolved once; otherwise the jelly under the cell is hit.
    /// </summary>
    void ProcessEatChanges(DelayProceedGrid processGrid,bool showProgress,bool addBlockProgress = false)
    { 
        bool eatAround = false;
        // Cells with no grid data are not part of the board and take no processing.
        if (PlayingStageData.GridData[processGrid.x, processGrid.y] == 0)
            return;
        int x = processGrid.x;
        int y = processGrid.y;
        Position pos = new Position(x, y);
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
            HitCage(pos);
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Flower))
            HitFlower(pos , TBlockColor.None);
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.JetBottle))
            HitJetBottle(processGrid.x, processGrid.y);
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Chocolate))
        {
            if (IsGameType())
                GameLogic.Singleton.m_eatCreameCount++;
            HitChocolate(pos);
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.StoneUp | GridFlag.StoneDown | GridFlag.StoneLeft | GridFlag.StoneRight))
        {            
            HitStone(pos);
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.BigBlock))
        {
            HitBigGrid(pos);
        }
        else
        {
            // IsRealEat set below makes a second processing of the same block fall through to the
            // jelly hit instead of repeating its effects.
            if (processGrid.block !=null && processGrid.block.IsRealEat == false)
            {
                if (processGrid.block.special == TSpecialBlock.Normal)
                    eatAround = true;
                else
                {
                    SpecialCounter counter = GetSpecialCounter(processGrid.block.special);
                    if (counter.config.hasColor)
                    {
                        // A random item box with a colour registers its item here and then, like
                        // normal blocks, eats around.
                        if (counter.special == TSpecialBlock.RandomItemBox)
                            HitRandomItemBox(pos);

                        eatAround = true;
                    }
                    else
                    {
                        if (counter.special == TSpecialBlock.WenXiang)
                        {
                            HitWenXiang(pos);
                        }
                        if (counter.special == TSpecialBlock.Syrup)
                            HitSyrup(pos);
                        else if (counter.special == TSpecialBlock.Bee)
                            HitBee(pos.x, pos.y);
                        else if (counter.special == TSpecialBlock.SuperVirus)
                            HitSuperVirus(pos);
                    }
                }
                processGrid.block.IsRealEat = true;
            }
            else //HitJelly
            {

                // Reached for an empty cell or an already processed block: the eat only strips
                // jelly.
                HitJelly(pos);

            }


        }   

        // Only blocks that eat around also remove jelly and earn score here; colourless specials
        // do neither.
        if (eatAround)
        {
            HitJelly(pos);

            if (IsGameType())
            {
                // In game mode the block is used as a GameBlock; EatProgressAdded keeps the score
                // from being added twice for the same block.
                GameBlock gameBlock = processGrid.block as GameBlock;
                if (addBlockProgress && !gameBlock.EatProgressAdded)
                {
                    gameBlock.EatProgressAdded = true;
                    // Score is 50 passed through the pet bonus for the block's colour, plus 300
                    // more when the block has a collect index.
                    GameLogic.Singleton.AddScoreToShow(PetManager.Singleton.AddPetScore(processGrid.block.color, 50), processGrid.x, processGrid.y);  //pet skill

                    if (gameBlock.CollectIndex > -1)
                        GameLogic.Singleton.AddScoreToShow(300, processGrid.x, processGrid.y);  //pet skill
                }
                gameBlock.m_dropDownStartTime = 0.0f;
            }
        }
        
       

        // Runs after the jelly hit so neighbours are hit only once the centre cell is resolved.
        if ( eatAround)
            EatAround(processGrid.x, processGrid.y , processGrid);

        // Any eat resets the cell's count of steps without action.
        m_gridDatas[x, y].noActionStep = 0;

        if (showProgress && IsGameType())
            GameLogic.Singleton.ShowProgress( processGrid.x, processGrid.y);       
        RefreshGridData(x, y);
    }

    /// <summary>
    /// Frees a block from its cage. An eating block has its eat cancelled and EatingBlockCount
    /// lowered; a dropping block lowers DropingBlockCount. The block is left Normal with its eat
    /// time cleared, and hitBy is set to Bomb, which makes EatAround return early for this cell
    /// while it stays so.
    /// </summary>
    void HitCage(Position pos)
    {
        if (IsGameType())
        {
            GameLogic.Singleton.AddScoreToShow(CapsConfig.EatCagePoint, pos.x, pos.y);
            GameLogic.Singleton.EatCage(pos.x, pos.y);
        }

        LogicBlock block = m_blocks[pos.x, pos.y];
        if (block == null)
            return;

        if (block.IsEating())
            EatingBlockCount--;

        bool dropping = block.IsDroping();
        m_blocks[pos.x, pos.y].CurState = BlockState.Normal;
        m_blocks[pos.x, pos.y].m_eatStartTime = 0.0f ;
        m_blocks[pos.x, pos.y].hitBy = HitType.Bomb;


        if (dropping)
        {
            DropingBlockCount -= 1;
            m_blocks[pos.x, pos.y].CurState = BlockState.Normal;
        }
        SetIdleStateEatPos(new Position (pos.x,pos.y));

        PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Cage);
        // When nothing is eating or dropping any longer, drop-end processing is requested so the
        // board can settle.
        if (EatingBlockCount == 0 && DropingBlockCount == 0)
            m_needProcessDropDownEnd = true;

    }


    /// <summary>
    /// A hit bee spreads jelly to its cell if none is there, counts one bee destroyed and removes
    /// the bee's need to be hit indirectly.
    /// </summary>
    void HitBee(int x, int y)
    {
        if (m_blocks[x, y] == null)
            return;

        if (IsGameType())
            GameLogic.Singleton.AddProgress(CapsConfig.EatWenXiang, x, y);     //鼓励成就

        if (!PlayingStageData.CheckFlag(x, y, GridFlag.Jelly))
        {
            PlayingStageData.AddFlag(x, y, GridFlag.Jelly);
            PlayingStageData.RefreshJellyCount(  );
            RefreshGridData(x , y);
            if (IsGameType())
                GameLogic.Singleton.ProcessGridSprites(x, y);

            GetGameCounter(TBlockColor.Bee).totalDestoryCount += 1;
            GetGameCounter(TBlockColor.Bee).currentCount -= 1;
        }

        // Clearing IndirectionEat lets EatAround work from this cell again.
        m_blocks[x, y].IndirectionEat = false;
    }

    /// <summary>
    /// A grid takes indirect hits when its count is positive or equals -1.
    /// </summary>
    private bool IsIndirectionEatGrid(int x , int y)
    {
        if (m_gridDatas[x, y].IndirectionEatCount > 0 || m_gridDatas[x, y].IndirectionEatCount == -1 )
            return true;
        else
            return false;
    }
    /// <summary>
    /// Hits the neighbours of an eaten cell. It does nothing when the cell cannot take drops, was
    /// already processed, holds a block hit by a bomb, line bomb or fly bomb, or holds a block
    /// still waiting for an indirect eat. Each neighbour is either an obstacle grid, hit once, or a
    /// special block that needs indirect eating.
    /// </summary>
    void EatAround(int x, int y , DelayProceedGrid grid )
    {
        if (!PlayingStageData.CheckDropAble(x, y))
            return;

        if (m_gridDatas[x, y].hasProcessThingsAround == true)
            return;

        if (m_blocks[x, y] != null && (m_blocks[x, y].hitBy == HitType.LineBomb ||
                                       m_blocks[x, y].hitBy == HitType.Bomb ||
                                       m_blocks[x, y].hitBy == HitType.FlyBomb))
            return;

        if( m_blocks[x, y] != null && m_blocks[x, y].IndirectionEat)
            return;

        // Visits the first four TDirection values, one step from the cell each.
        for (int i = 0; i < 4; i++)
        {
            bool processed = false;

            Position pos = GameLogic.GoTo(new Position(x, y), (TDirection)i, 1);
            if (CheckPosAvailable(pos))
            {
                if (m_gridDatas[pos.x, pos.y].hasProcessThingsAround)
                    continue;

                // Obstacles are hit only on grids that accept indirect eats; caged grids,
                // chocolate machines and a source cell with no grid data are skipped.
                if (IsIndirectionEatGrid (pos.x, pos.y))
                {
                    if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Cage) ||
                        PlayingStageData.GridData[x,y] == 0 )
                        continue;


                    if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.ChocolateMachine))
                        continue;

                    if ( PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.BigBlock))
                    {
                        HitBigGrid(pos ,true);
                        processed = true;
                    }
                    else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Flower) && grid.block != null)
                    {
                        // A flower is hit with the colour of the block eaten in the centre cell.
                        HitFlower(pos , grid.block.color);
                        processed = true;
                    }
                    else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.JetBottle))
                    {
                        HitJetBottle(pos.x, pos.y);
                        processed = true;
                    }
                    else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Chocolate))
                    {
                        HitChocolate(pos); 
                        processed = true;
                    }
                    else if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.StoneUp | GridFlag.StoneDown | GridFlag.StoneLeft | GridFlag.StoneRight))
                    {
                        HitStone(pos);
                        processed = true;
                    }


                    
                }


                LogicBlock neighbourBlock = m_blocks[pos.x, pos.y];

                // Neighbour specials are hit only when no obstacle absorbed the hit and they are
                // neither eating nor dropping.
                if (!processed && neighbourBlock != null && !(neighbourBlock.special == TSpecialBlock.Normal))
                {
                    if (neighbourBlock.IsEating())
                        continue;
                    if (neighbourBlock.IsDroping())
                        continue;
                    SpecialCounter counter = GetSpecialCounter(neighbourBlock.special);
                    
                        // Specials that do not need indirect eating, that were hit by bombs, or
                        // that only bombs can hurt are skipped.
                        if (!counter.config.needIndirectionEat)
                            continue;

                        if (neighbourBlock.hitBy == HitType.LineBomb ||
                            neighbourBlock.hitBy == HitType.Bomb ||
                            neighbourBlock.hitBy == HitType.FlyBomb)
                            continue;

                        if (counter.config.onlyHitByBomb == true)
                            continue;
                        // Without successionHit the neighbour grid is marked processed, so later
                        // eats around it skip it this round.
                        if (counter.config.successionHit == false)
                            m_gridDatas[pos.x, pos.y].hasProcessThingsAround = true;

                        // When this indirect hit uses up the block's hits it is eaten at once with
                        // its default effect, audio and animation.
                        if (HitToEatBlock(neighbourBlock))
                        {
                            neighbourBlock.SetEatEffect(GameUitil.GetEatEffectStr(neighbourBlock.special), GameUitil.GetEatAudioStr(neighbourBlock.special), GameUitil.GetEatAnimStr(neighbourBlock.special));
                            neighbourBlock.Eat();
                        }

                        // Type-specific handlers run whether or not the block was eaten.
                        if (m_blocks[pos.x, pos.y].special == TSpecialBlock.WenXiang)
                            HitWenXiang(pos);
                        else if (m_blocks[pos.x, pos.y].special == TSpecialBlock.Syrup)
                            HitSyrup(pos);
                        else if (m_blocks[pos.x, pos.y].special == TSpecialBlock.Bee)
                            HitBee(pos.x, pos.y);
                        else if (m_blocks[pos.x, pos.y].special == TSpecialBlock.SuperVirus)
                            HitSuperVirus(pos);
                    
                }
            }
        }
    }
    /// <summary>
    /// Peels one jelly layer: double jelly becomes single, single is removed, and a cell without
    /// jelly is untouched.
    /// </summary>
    void HitJelly(Position pos)
    {       int gridData = PlayingStageData.GridData[pos.x, pos.y];

        bool jellyDouble = (gridData & (int)GridFlag.JellyDouble) > 0;
        bool jelly = (gridData & (int)GridFlag.Jelly) > 0;


        if (!jellyDouble && !jelly)
            return;

        if (jellyDouble)
        {
            PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.JellyDouble);
            PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Jelly);

           
        }
        else if (jelly)
            PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Jelly);


        
        // Game mode reports the hit to GameLogic; otherwise the AI records a jelly collection.
        if (IsGameType() )
            GameLogic.Singleton.HitJelly(pos ,jellyDouble);
        else 
            GameLogic.Singleton.AICollect(TBlockColor.Jelly);
      
        // Stages collecting syrup count jelly hits against the syrup counter instead of the jelly
        // counter.
        if (PlayingStageData.CollectColors.Contains(TBlockColor.Syrup))
        {
            GetGameCounter(TBlockColor.Syrup).currentCount -= 1;
            GetGameCounter(TBlockColor.Syrup).totalDestoryCount += 1;
        }
        else
        {
                GetGameCounter(TBlockColor.Jelly).currentCount -= 1;
                GetGameCounter(TBlockColor.Jelly).totalDestoryCount += 1;
        }

        PlayingStageData.RefreshJellyCount();

    }
    /// <summary>
    /// Adds progress in game mode and ends the block's wait for an indirect eat.
    /// </summary>
    void HitWenXiang(Position pos)
    {

        if (m_blocks[pos.x, pos.y] == null)
            return;
        
        if (IsGameType())
            GameLogic.Singleton.AddProgress(CapsConfig.EatWenXiang, pos.x, pos.y);     //鼓励成就
        m_blocks[pos.x, pos.y].IndirectionEat = false;
    }

    /// <summary>
    /// Records the item the box generates, keyed by pos.ToInt(), only when the cell really holds a
    /// random item box.
    /// </summary>
    void HitRandomItemBox(Position pos)
    {
        if (m_blocks[pos.x, pos.y] == null)
            return;

        LogicBlock block = m_blocks[pos.x, pos.y];

        if (block.special != TSpecialBlock.RandomItemBox)
            return;

        m_genItems.Add(pos.ToInt(), (PurchasedItem)PlayingStageData.RandItemID);
       
    }

     /// <summary>
     /// Removes chocolate from a cell, switching it from NotGenerateCap to GenerateCap and lowering
     /// the self-grow counts.
     /// </summary>
     public void HitChocolate(Position pos)
     {
        PlayingStageData.ClearFlag(pos.x,pos.y,GridFlag.Chocolate);
        PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.NotGenerateCap);
        PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.GenerateCap);
        PlayingStageData.SelfGrowBlockCount--;

        GetGameCounter(TBlockColor.SelfGrowBlock).currentCount -= 1;
        GetGameCounter(TBlockColor.SelfGrowBlock).totalDestoryCount += 1;


        if (IsGameType())
        {
            GameLogic.Singleton.AddGridParticleEffect("ChocolateEffect", "EatCream", pos);
            GameLogic.Singleton.AddScoreToShow(CapsConfig.EatChocolate, pos.x, pos.y);            
            GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.gameObject.SetActive(false);            
            GameLogic.Singleton.TriggerCollect(TBlockColor.SelfGrowBlock, "SelfGrowInBottle",  pos, pos);

            ArchivementManager.Instance.AddEatBlock(TBlockColor.SelfGrowBlock, 1);            //吃泡泡成就
        }
        
        // Eating chocolate stops chocolate growth for this step.
        m_needGrowChocolate = false;

        
        // Once no chocolate remains but machines do, the machine countdown is set to 1.
        if (PlayingStageData.CalcChocoCount() == 0 && PlayingStageData.CalcChocolateMachineCount() > 0)
            m_chocolateMachineGrownLeftStep = 1;
     }

    /// <summary>
    /// Damages a jet bottle. When the stage is finished, pending bottle hits are dropped and
    /// nothing happens.
    /// </summary>
    public void HitJetBottle(int x, int y)
    {
        if (GameLogic.Singleton.IsStageFinish())
        {
            m_bottleHitMap.Clear();
            m_needJetingBlock = false;
            return;
        }

        Position pos = new Position(x, y);
        // m_bottleHitMap counts hits per cell in this round; a cell already hit 3 times or with no
        // hp left is ignored.
        if (m_bottleHitMap.ContainsKey(pos) && m_bottleHitMap[pos] == 3)
            return;
        
        if (m_gridDatas[x, y].hp <= 0)
            return;

        if (!m_bottleHitMap.ContainsKey(pos))
            m_bottleHitMap.Add(pos, 1);
        else
            m_bottleHitMap[pos] += 1;

        // Example: hp 2 goes to 1 on the first hit; the second sets hp 0 and raises
        // m_needJetingBlock and m_needProcessDropDownEnd; a third returns early at the hp check.
        if (m_gridDatas[pos.x, pos.y].hp > 1)
        {
            m_gridDatas[pos.x, pos.y].hp -= 1;
        }
        else
        {
            m_gridDatas[pos.x, pos.y].hp = 0;
            m_needJetingBlock = true;
            m_needProcessDropDownEnd = true;
        }

    }

  
    

    /// <summary>
    /// Updates the drawing offsets of every Moving block while any block is dropping.
    /// </summary>
    public void ProcessDropDownMove()
    {
        if (DropingBlockCount > 0)
        {
            for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            {
                for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
                {
                    if (m_blocks[x, y] == null )
                        continue;

                    if (m_blocks[x, y].CurState == BlockState.Moving)
                    {
                        
                        ProcessBlockOffsetMove(m_blocks[x, y].droppingFrom, new Position(x, y));
                    }
                }
            }
        }
    }
   
    
    /// <summary>
    /// Offsets are negative distances back to the start cell that shrink over time; the move ends
    /// when y_move reaches zero.
    /// </summary>
    public void ProcessBlockOffsetMove(Position from, Position to)
    {
        float deltaTime = (CurTime - m_blocks[to.x, to.y].DropingStartTime);

        // A drop scheduled for the future has not started yet.
        if (deltaTime < 0.0f)
            return;

        // Sideways slides start at -(to.x - from.x) block widths and close at SlideSpeed widths
        // per second.
        if (from.x != to.x)
            m_blocks[to.x, to.y].x_move = (int)((to.x - from.x) * (deltaTime * CapsConfig.Instance.SlideSpeed * GameLogic.BLOCKWIDTH - GameLogic.BLOCKWIDTH));
        

        // A straight drop starts at -(to.y - from.y) block heights and closes with speed DropSpeed
        // plus acceleration from DropAcc times deltaTime squared.
        if (from.x - to.x == 0)
            m_blocks[to.x, to.y].y_move = (int)(CapsConfig.Instance.DropSpeed * deltaTime * GameLogic.BLOCKHEIGHT + deltaTime * deltaTime * CapsConfig.Instance.DropAcc * GameLogic.BLOCKHEIGHT - 
                 (to.y - from.y) * GameLogic.BLOCKHEIGHT);
        else
        {
            // A slide always covers one row: at deltaTime 0 the offset is minus one block height.
            m_blocks[to.x, to.y].y_move =(int) (CapsConfig.Instance.SlideSpeed * deltaTime * GameLogic.BLOCKHEIGHT - GameLogic.BLOCKHEIGHT);
        }

        // The block has arrived: offsets and scale are reset, its coordinates updated and state
        // set to MovingEnd, and drop-end processing is requested.
        if (m_blocks[to.x, to.y].y_move >= 0)
        {
            m_blocks[to.x, to.y].x_move = 0;
            m_blocks[to.x, to.y].y_move = 0;
            if (IsGameType())
                GetGameBlocks()[to.x, to.y].m_blockTransform.localScale = Vector3.one;
          
            m_blocks[to.x, to.y].CurState = BlockState.MovingEnd;
            m_blocks[to.x, to.y].x = to.x;
            m_blocks[to.x, to.y].y = to.y;
            if (!m_needProcessDropDownEnd)
                m_needProcessDropDownEnd = true;



            
        }        
    }

    /// <summary>
    /// Builds m_autoMoveList for automatic portals, those with flag &gt; 1. Portals are linked
    /// through to.ToInt() into chains; a chain with any destination that cannot take drops is
    /// marked stopped as a whole. Each unstopped chain adds one move per portal. Returns true when
    /// any move was added.
    /// </summary>
    bool ProcessPortalMoveStart()
    {     
        m_autoMoveList.Clear();

        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
           
            if (pair.Value.flag > 1)
            {
                pair.Value.bStoped = false;
                pair.Value.bProcessed = false;
              
            }
        }

        // First pass walks each chain from its start until it loops back, meets a processed portal
        // or finds a blocked destination.
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
          
            if (pair.Value.flag > 1 )
            {
                int originIndex = pair.Key;
                int index = pair.Key;
                bool hasStop = false;
                while (true)
                {
                    Portal port ;
                    if (!PlayingStageData.TransporterFromMap.TryGetValue(index,out port ))
                    {
                        Position errPos = Position.CreatePosition(index);
                        Debug.LogError("The PortalAuto breaks at " + errPos.x + "," + errPos.y);
                        break;
                    }
                    
                    if (port.bProcessed)
                        break;
                    if (!hasStop && !PlayingStageData.CheckDropAble(port.to.x, port.to.y))
                    {
                        hasStop = true;
                        break;
                    }
                    
                    port.bProcessed = true;

                    if (port.to.ToInt() == originIndex)
                        break;
                    index = port.to.ToInt();
                    
                }

                // A blocked chain is walked again from its start and every portal in it is marked
                // stopped.
                if (hasStop == true)
                {
                    index = originIndex;
                    while (true)
                    {
                        Portal port;
                        if (!PlayingStageData.TransporterFromMap.TryGetValue(index, out port))
                        {
                            Position errPos = Position.CreatePosition(index);
                            Debug.LogError("The PortalAuto breaks at " + errPos.x + "," + errPos.y);
                            break;
                        }
                        
                        port.bStoped = true;
                        if (port.to.ToInt() == originIndex)
                            break;
                        index = port.to.ToInt();

                    }

                }
            }          
        }

        // bProcessed is reset so the move-building pass can use it to visit each portal only once.
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
            if (pair.Value.flag > 1)
            {
                pair.Value.bProcessed = false;
            }
        }
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
            if (pair.Value.flag > 1 && !pair.Value.bStoped && !pair.Value.bProcessed)
            {
                int originIndex = pair.Key;
                int index = pair.Key;

                while (true)
                {
                    Portal port;
                    if (!PlayingStageData.TransporterFromMap.TryGetValue(index, out port))
                    {
                        Position errPos = Position.CreatePosition(index);
                        Debug.LogError("The PortalAuto breaks at " + errPos.x + "," + errPos.y);
                        break;
                    }
                   
                    AutoMoveBlock autoMoveBlock = new AutoMoveBlock();
                    autoMoveBlock.from = port.from;
                    autoMoveBlock.to = port.to;
                    autoMoveBlock.block = m_blocks[port.from.x, port.from.y];

                    // A move whose Manhattan distance exceeds 1.5, i.e. at least 2 cells, is a gap
                    // jump rather than a step to a neighbour.
                    if (Mathf.Abs(autoMoveBlock.from.x - autoMoveBlock.to.x) + Mathf.Abs(autoMoveBlock.from.y - autoMoveBlock.to.y) > 1.5f)//slope teleport
                        autoMoveBlock.bGap = true;
                    else
                        autoMoveBlock.bGap = false;

                    m_autoMoveList.Add(autoMoveBlock);

                    // Each destination is added to the idle-state check list so it is checked
                    // after the move.
                    SetIdleStateEatPos(port.to);
                    port.bProcessed = true;

                    if (port.to.ToInt() == originIndex)
                        break;

                    index = port.to.ToInt();
                }
            }
        }


        // Moving starts now; in game mode the transporter animation loops.
        if (m_autoMoveList.Count > 0)
        {
            m_autoMoveStartTime = CurTime;
            if (IsGameType())
                GameLogic.Singleton.m_gameTransporter.SetFramedLoop(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Makes this area a copy of another for simulation: blocks, counters, flags, stage data,
    /// special drop counters, seed, times, grid data and pending lists are copied over.
    /// </summary>
    public void AICopyArea(GameArea area)
    {


        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
            {
                if (area.m_blocks[i, j] == null)
                    m_blocks[i, j] = null;
                else
                {
                    // Each block is a new instance filled by Copy, so changes here do not touch
                    // the source's blocks.
                    m_blocks[i, j] = CreateBlock();
                    m_blocks[i, j].Copy(area.m_blocks[i, j]);
                }
            }
        }

        EatingBlockCount = area.EatingBlockCount;
        DropingBlockCount = area.DropingBlockCount;

        m_bDropFromLeft = area.m_bDropFromLeft;
        m_needProcessDropDownEnd = area.m_needProcessDropDownEnd;
        for (int i = 0; i < GameLogic.BlockCountX; i++)
        {
            m_slopeDropLock[i] = area.m_slopeDropLock[i];
        }
        m_bSlopeLocked = area.m_bSlopeLocked;

        m_needGrowChocolate = area.m_needGrowChocolate;
        PlayingStageData.CopyStageData(area.PlayingStageData , false);
        
        m_isExchangeMatch = area.m_isExchangeMatch;

        for (int i = 0; i < area.m_specialDropCounter.Length; i++)
        {
            if (area.m_specialDropCounter[i] != null)
                m_specialDropCounter[i] = area.m_specialDropCounter[i].GetCopy(this);
        }

        m_curEatingID = area.m_curEatingID;
        m_hasAutoPortal = area.m_hasAutoPortal;
        m_needAutoPortalMove = area.m_needAutoPortalMove;
        m_chocolateMachineGrownLeftStep = area.m_chocolateMachineGrownLeftStep;
        m_gameSeed.SetSeed(area.m_gameSeed.GetSeed());
        m_autoMoveStartTime = area.m_autoMoveStartTime;
        Dropping = area.Dropping;
        CurTime = area.CurTime;

        // Copies BlockCountX * BlockCountY elements across the two-dimensional grid arrays.
        System.Array.Copy(area.m_gridDatas, m_gridDatas, GameLogic.BlockCountX * GameLogic.BlockCountY);


        m_autoMoveList.Clear();
        foreach (var a in area.m_autoMoveList)
            m_autoMoveList.Add(a);

        m_delayProcessGridSet.Clear();
        foreach (var p in area.m_delayProcessGridSet)
        {
            m_delayProcessGridSet.Add(p);
        }

        // Idle-state positions are re-added through SetIdleStateEatPos rather than by copying the
        // list directly.
        m_idleStateCheckList.Clear();
        foreach (var i in area.m_idleStateCheckList)
            SetIdleStateEatPos(i);
       
    }

    /// <summary>
    /// Drops all pending growth, jet, virus and item work and clears StopDropping so nothing
    /// carries past the end of the stage.
    /// </summary>
    public void OnStageFinished()
    {
     

        m_needGrowChocolate = false;

        m_needJetingBlock = false;
        m_needSuperVirusRecovery = false;
        m_needVirusFission = false;
        m_needVirusInfect = false;

        m_genItems.Clear();
        m_virusInfects.Clear();
        m_virusFissions.Clear();
        m_jetMap.Clear();
        m_bottleHitMap.Clear();
        m_genAreaBlocks.Clear();
        StopDropping = false;
        
            

    }

}
