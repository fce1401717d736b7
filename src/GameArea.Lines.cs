/*
 * Resolves what happens when blocks on the board are hit or matched. Multi-hit special blocks
 * (super virus, syrup, virus, random box) are either updated or turned into ordinary pieces.
 * Same-colored runs are found and eaten. CheckEatLine scans outward from one position, fills
 * allEatBlockPos and decides which special block the match creates and where, and EatLine then
 * applies that result. Line bombs, X bombs and rainbow blocks spread through EatDirLine,
 * EatALLDirLine and EatAColor, which schedule EatBlock calls with growing delays. Visual effects
 * run only when IsGameType() is true, and HitVirus and EatLine call AICollect instead when it is
 * false.
 */
using UnityEngine;
using System;

public partial class GameArea
 {

	/// <summary>
	/// Returns early once the stage has finished or the cell is empty. With one hit left the block
	/// only winks, at once when dely is 0 or after dely seconds otherwise. With zero hits left it
	/// loses its indirect-eat flag, and dropping is re-enabled when no super virus is counted any
	/// more.
	/// </summary>
	public void HitSuperVirus(Position pos, float dely = 0.0f)
	{
		if (GameLogic.Singleton.IsStageFinish ())
		{
			return;
		}

		LogicBlock b = m_blocks [pos.x, pos.y];
		if (b == null)
		{
			return;
		}
		if (b.specialHitCount == 1)
		{
			if (IsGameType()) {
				if(dely == 0){
					((GameBlock)b).Wink ();
				}else{
					Timer.AddDelayFunc(dely, delegate{
						// The delayed callback checks the cell again because the block may be gone
						// by then, but it still winks the captured b rather than whatever now sits
						// in the cell.
						if(m_blocks [pos.x, pos.y]!=null)
					    ((GameBlock)b).Wink();
					});
				}
			} 
				
		}
		else if (b.specialHitCount == 0)
		{
			// StopDropping is only cleared when the super virus counter has reached zero, so while
			// another super virus is still counted the flag keeps its current value.
			if (GetSpecialCounter (TSpecialBlock.SuperVirus).currentCount <= 0)
			{
				StopDropping = false;
			}
			m_blocks[pos.x, pos.y].IndirectionEat = false;
		}
	}

	/// <summary>
	/// Acts only on a syrup block. At zero remaining hits it clears the indirect-eat flag and calls
	/// GenAreaElements at pos. Otherwise it refreshes the sprite, after dely seconds when in game
	/// mode with a positive dely, and immediately in every other case.
	/// </summary>
	public void HitSyrup(Position pos, float dely = 0.0f)
	{
		if (m_blocks [pos.x, pos.y] == null) {
			return;
		}
		if (m_blocks [pos.x, pos.y].special != TSpecialBlock.Syrup) {
			return;
		}
		LogicBlock b = m_blocks[pos.x, pos.y];

		if (b == null)
		{
			return;
		}
		if (b.specialHitCount == 0)
		{
			b.IndirectionEat = false;
			GenAreaElements (pos);

		} else if (IsGameType () && dely>0) {
			Timer.AddDelayFunc(dely, delegate{
				if(b!=null)
				{
					b.RefreshBlockSprite();
				}
			});
		}else{

			b.RefreshBlockSprite ();
		}
	}

	/// <summary>
	/// Expects a block at pos. The block is reset with no hit source, GenRandomBox picks and
	/// applies the outcome, and m_needProcessDropDownEnd is set so drop-end processing runs
	/// afterwards.
	/// </summary>
	void HitRandomBox(Position pos)
	{
		if (GameLogic.Singleton.IsStageFinish ())
		{
			return;
		}

		LogicBlock b = m_blocks[pos.x, pos.y];
		b.hitBy = HitType.None;
		b.Reset();

		GenRandomBox(b, new Position(pos.x, pos.y));
		m_needProcessDropDownEnd = true;

		if (IsGameType()) {
			b.StopAnim();
			GameLogic.Singleton.AddGridParticleEffect(CapsConfig.AddSpecialEffect, GameUitil.GetEatAudioStr(b.special), new Position(pos.x, pos.y));
		}
		b.RefreshBlockSprite();
	}

	/// <summary>
	/// Expects a block at pos. The block is restored, put back into the Normal state, and queued
	/// for the idle-state check; in game mode it also plays an effect and adds progress.
	/// </summary>
	public void HitVirus(Position pos)
	{
        LogicBlock b = m_blocks[pos.x, pos.y];
        b.IndirectionEat = false;
		// A saved special of Virus means there is nothing underneath, so the block becomes Normal.
		// Otherwise the special, color and hit count saved before infection are put back.
		if (b.saveSpecial == TSpecialBlock.Virus)
		{
			b.special = TSpecialBlock.Normal;
        }
		else
		{
			b.special = b.saveSpecial;
			b.color = b.saveColor;
			b.specialHitCount = b.saveSpecialHitCount;
		}
        b.CurState = BlockState.Normal;
        b.hitBy = HitType.None;
        b.IndirectionEat = false;        
        m_needProcessDropDownEnd = true;
        b.RefreshBlockSprite();
        SetIdleStateEatPos(pos);
        if (IsGameType())
        {
			GameLogic.Singleton.AddGridParticleEffect(CapsConfig.WenXingEatEffect, "EatHex", pos);
			GameLogic.Singleton.AddProgress(CapsConfig.EatWenXiang, pos.x, pos.y);
		}
		else
		{
			GameLogic.Singleton.AICollect(TBlockColor.Virus);//文星
		}
    }

	//生成随机道具
	void GenRandomBox(LogicBlock block, Position p)
	{
		/*
		0.消除线
		1.普通炸
		2.XBOMB
		3.彩炸
		4.石头DirtyStone
		5.硬石头 DirtyStone2
		6.冰　DirtyStone3
		7.文星 
		8.笼子
		9.钟表
		*/
		int randomResult = 0;

		// Without a stage config the outcome is uniform over 0 to 9. With RandBoxConfig the array
		// is read as (outcome, weight) pairs: even indices hold outcome ids and odd indices hold
		// weights.
		if (PlayingStageData.RandBoxConfig == null) {
			randomResult = m_gameSeed.Next() % 10;
		} else {
			// The weight sum covers at most the first 10 pairs. Example: config {1,2, 3,1} gives
			// countSum 3. randVal 0 or 1 drops below zero at the first pair and yields outcome 1
			// (Bomb). randVal 2 reaches 0 at the first pair and -1 at the second, yielding outcome
			// 3 (Rainbow).
			int pairCount = 0;
			int countSum = 0;
			for (int i=0; i<PlayingStageData.RandBoxConfig.Length/2; i++) {
				if (pairCount == 10) {
					break;
				}
				countSum += PlayingStageData.RandBoxConfig [i * 2 + 1];
				pairCount++;
			}
			int randVal = m_gameSeed.Next (0, countSum);
			pairCount = 0;
			for (int i=0; i<PlayingStageData.RandBoxConfig.Length/2; i++) {
				randVal -= PlayingStageData.RandBoxConfig [i * 2 + 1];
				// The first pair whose running subtraction takes randVal below zero wins. If no
				// pair does, randomResult stays 0, which is the line bomb case.
				if (randVal < 0) {
					randomResult = PlayingStageData.RandBoxConfig [i * 2];
					break;
				}
			}
		}

		switch (randomResult)
		{
			// Outcome 10 is not in the listed table and produces a plain piece of a random color.
			case 10:
				block.special = TSpecialBlock.Normal;
				block.color = GetRandomColor();
				block.RefreshBlockSprite();
				break;
			case 0:
				// The line bomb's direction is chosen by a coin flip on the game seed.
				int t = m_gameSeed.Next() % 2;
				if (t == 0)
				{
					block.special = TSpecialBlock.EatLineDir0;
				}
				else
				{
					block.special = TSpecialBlock.EatLineDir1;
				}
				block.color = GetRandomColor();
				block.RefreshBlockSprite();
				break;
			case 1:
				block.special = TSpecialBlock.Bomb;
				block.color = GetRandomColor();
				block.RefreshBlockSprite();
				break;
			case 2:
				block.special = TSpecialBlock.XBomb;
				block.color = GetRandomColor();
				block.RefreshBlockSprite();
				break;
			case 3:
				block.special = TSpecialBlock.Rainbow;
				block.RefreshBlockSprite();
				break;
			case 4:
				// The three stone outcomes remove the block and set a grid flag instead. Setting
				// block to null skips the special-counter update below and routes to
				// RefreshGridData.
				MakeBlockFree(p.x, p.y);
				PlayingStageData.AddFlag(p.x, p.y, GridFlag.Stone);
				if (IsGameType())
				{
					GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
				}
				block = null;
				break;
			case 5:
				MakeBlockFree(p.x, p.y);
				PlayingStageData.AddFlag(p.x, p.y, GridFlag.Stone2);
				if (IsGameType())
				{
					GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
				}
				block = null;
				break;
			case 6:
				MakeBlockFree(p.x, p.y);
				PlayingStageData.AddFlag(p.x, p.y, GridFlag.Stone3);
				if (IsGameType())
				{
					GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
				}
				block = null;
				break;
			case 7:
				block.special = TSpecialBlock.WenXiang;
				block.RefreshBlockSprite();
				break;
			case 8:
				block.color = GetRandomColor();
				block.special = TSpecialBlock.Normal;
				// The cage outcome keeps a plain colored block but locks it under a Cage grid
				// flag.
				block.CurState = BlockState.Locked;
				PlayingStageData.AddFlag(p.x, p.y, GridFlag.Cage);
				block.RefreshBlockSprite();
				if (IsGameType())
				{
					GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
				}
				break;
			case 9:
				block.special = TSpecialBlock.TimeBomb;
				block.color = GetRandomColor();
				// A stage TimeBombCountDown of 0 counts as unset and falls back to 10.
				if (GlobalVars.CurStageData.TimeBombCountDown == 0)
				{
					block.TimeBombCountDown = 10;
				}
				else
				{
					block.TimeBombCountDown = GlobalVars.CurStageData.TimeBombCountDown;
				}
				if (IsGameType())
				{
					block.RefreshBlockSprite();
				}
				break;
		}

		// Any special produced here is added to its SpecialCounter, raising both current and
		// dropped-down totals. It also takes its indirect-eat flag and hit count from the
		// counter's config.
		if (block != null)
		{
			if (block.special != TSpecialBlock.Normal)
			{
				SpecialCounter counter = GetSpecialCounter(block.special);
				counter.currentCount++;
				counter.dropDownCount++;
				block.IndirectionEat = counter.config.needIndirectionEat;
				block.specialHitCount = counter.config.hitCount;
			}

			block.m_eatStartTime = 0;
			SetIdleStateEatPos(p);
		}
		else
		{
			if (randomResult != 8)
			{
				// Only the stone outcomes reach this branch, since they are the only cases that
				// null block.
				RefreshGridData(p.x, p.y);
			}
		}
	}

	//当前块是否有色连
	public bool IsHaveLine(Position position)
	{
		// Counts from 1 for the block itself. Each direction from EDir_Up through EDir_Left is
		// walked together with its opposite, and the method returns true as soon as three
		// same-colored cells line up. Example: two matching cells to the left give count 3, which
		// returns true before the right side is walked.
		int count = 1;
		TBlockColor color = GetBlockColor(position);
		if (color == TBlockColor.Null)
		{
			return false;
		}

		Position p;

		for (TDirection i = TDirection.EDir_Up; i <= TDirection.EDir_Left; i++)
		{
			count = 1;
			p = position;
			while (true)
			{
				p = GameLogic.GoTo(p, i, 1);
				if (GetBlockColor(p) != color)
				{
					break;
				}
				count++;

				if (count >= 3)
				{
					return true;
				}
			}
			p = position;
			while (true)
			{
				p = GameLogic.GoTo(p, GameLogic.GetOtherDirection(i), 1);
				if (GetBlockColor(p) != color)
				{
					break;
				}
				count++;

				if (count >= 3)
				{
					return true;
				}
			}
		}

		return false;
	}
    
    /// <summary>
    /// Maps index 0 to 3 onto one of the four 2x2 squares around a cell. It returns that square's
    /// diagonal and sets dir1 and dir2 to the two orthogonal sides bordering it; every index above
    /// 2 gives the down-right square.
    /// </summary>
    TDirection GetSquareCheckDir(int i, out TDirection dir1, out TDirection dir2)
    {
        if (i == 0)
        {
            dir1 = TDirection.EDir_Up;
            dir2 = TDirection.EDir_Left;
            return TDirection.EDir_LeftUp;
        }
        else if (i == 1)
        {
            dir1 = TDirection.EDir_Down;
            dir2 = TDirection.EDir_Left;
            return TDirection.EDir_LeftDown;
        }
        else if (i == 2)
        {
            dir1 = TDirection.EDir_Up;
            dir2 = TDirection.EDir_Right;
            return TDirection.EDir_UpRight;
        }
        else
        {
            dir1 = TDirection.EDir_Down;
            dir2 = TDirection.EDir_Right;
            return TDirection.EDir_DownRight;
        }
    }

	/// <summary>
	/// allEatBlockPos receives the matched cells with position at index 0, and sameColorCount tells
	/// how many entries are valid. eatBlockPos is a shared scratch buffer that is overwritten on
	/// each axis. The method returns false when the color is Null or above Dynamic_1, or when no
	/// match is found.
	/// </summary>
	public bool CheckEatLine(Position position, Position[] allEatBlockPos, out TSpecialBlock genSpecial, out Position posToGenSpecial, out int maxCountInSameDir, out int sameColorCount, out int scoreKItem)
	{
		genSpecial = TSpecialBlock.Normal;
		posToGenSpecial = Position.UnAvailablePos;
		maxCountInSameDir = 1;
		sameColorCount = 1;

		// scoreKItem stays 4 for a plain match or a fly bomb. It is set to 1 for a line bomb, 2
		// for a bomb or X bomb, and 3 for a rainbow.
		scoreKItem = 4;

		int searchCount = 1;
		eatBlockPos[0] = position;
		allEatBlockPos[0] = position;

		TBlockColor color = GetBlockColor(position);

		if (color > TBlockColor.Dynamic_1 || color == TBlockColor.Null)
		{
			return false;
		}

		bool foundOnBothSides = false;
		Position p;
		TDirection maxDir = TDirection.EDir_Up;

		// For each direction the scan walks forward and then backward while cells are available
		// and share the color, and searchCount includes the center. foundOnBothSides is set only
		// when both walks of the same axis find cells, meaning the center sits inside the run
		// rather than at its end.
		for (TDirection i = TDirection.EDir_Up; i <= TDirection.EDir_Left; i++) {
			searchCount = 1;
			p = position;
			bool foundOnFirstSide = false;

			while (true) {
				p = GameLogic.GoTo (p, i, 1);

				if (!CheckPosAvailable (p)) {
					break;
				}
				if (GetBlockColor (p) != color) {
					break;
				}
				eatBlockPos [searchCount] = p;
				searchCount++;
				foundOnFirstSide = true;
			}
			p = position;

			while (true) {
				p = GameLogic.GoTo (p, GameLogic.GetOtherDirection (i), 1);
				if (!CheckPosAvailable (p)) {
					break;
				}
				if (GetBlockColor (p) != color) {
					break;
				}
				eatBlockPos [searchCount] = p;
				searchCount++;
				if (foundOnFirstSide) {
					foundOnBothSides = true;
				}
			}
			if (searchCount > maxCountInSameDir) {
				maxCountInSameDir = searchCount;
				maxDir = i;
			}

			// Only runs of 3 or more are merged. Offset j + sameColorCount - 1 appends after
			// earlier entries and skips the center at j = 0. Example: a first run of 3 writes
			// indices 1 and 2 and sameColorCount becomes 3; a second run of 3 then writes indices
			// 3 and 4 and it becomes 5.
			if (searchCount >= 3) {
				for (int j = 1; j < searchCount; j++) {
					allEatBlockPos [j + sameColorCount - 1] = eatBlockPos [j];
				}

				sameColorCount = sameColorCount + (searchCount - 1);
			}
		}

		// If no axis has even one same-colored neighbour there is no match. A longest run of 2
		// continues only so that the square check below can still succeed.
		if (maxCountInSameDir < 2)
		{
			return false;
		}

		// Checks are tried in priority order. Five in one line gives a rainbow; five or more cells
		// with the center mid-run gives an X bomb; exactly five otherwise gives a bomb. Four in a
		// line gives a line bomb, with EatLineDir1 for a vertical run and EatLineDir0 for a
		// horizontal one.
		if (maxCountInSameDir >= 5)
        {
            genSpecial = TSpecialBlock.Rainbow;
			scoreKItem = 3;
        }
        else if (sameColorCount >= 5 && foundOnBothSides)
        {
            genSpecial = TSpecialBlock.XBomb;
			scoreKItem = 2;
        }
        else if (sameColorCount == 5)
        {
            genSpecial = TSpecialBlock.Bomb;
			scoreKItem = 2;
        }
        else if (maxCountInSameDir == 4)
        {
            if (maxDir == TDirection.EDir_Up || maxDir == TDirection.EDir_Down)
            {
                genSpecial = TSpecialBlock.EatLineDir1;
            }
            if (maxDir == TDirection.EDir_Right || maxDir == TDirection.EDir_Left)
            {
                genSpecial = TSpecialBlock.EatLineDir0;
            }
            scoreKItem = 1;
        }
        else if (GameEnviroment.Instance.OpenPlaneBomb)
        {
            bool hasTowLine = false;
            TDirection dir1 = TDirection.EDir_Left;
            TDirection dir2 = TDirection.EDir_Left;
            Position p1, p2, p3;
            // The four squares are tried in GetSquareCheckDir order, and the first whose diagonal
            // and both sides match is used. The diagonal is always added. With a longest run of 2
            // both sides are added. With a run of 3 only the side off the run's axis is added,
            // because dir1 is always up or down and the side along the axis is already in the
            // list.
            for (int i = 0; i < 4; i++)
            {
                TDirection checkDir = GetSquareCheckDir(i, out dir1, out dir2);
                p1 = GameLogic.GoTo(position, checkDir, 1);
                p2 = GameLogic.GoTo(position, dir1, 1);
                p3 = GameLogic.GoTo(position, dir2, 1);

                if (GetBlockColor(p1) == color && GetBlockColor(p2) == color && GetBlockColor(p3) == color)
                {
                    hasTowLine = true;
                    allEatBlockPos[sameColorCount++] = p1;
                    if (maxCountInSameDir == 2)
                    {
                        allEatBlockPos[sameColorCount++] = p2;
                        allEatBlockPos[sameColorCount++] = p3;
                    }
                    else
                    {
                        if (maxDir == TDirection.EDir_Up || maxDir == TDirection.EDir_Down)
                        {
                            if (dir1 == TDirection.EDir_Left || dir1 == TDirection.EDir_Right)
                            {
                                allEatBlockPos[sameColorCount++] = p2;
                            }
                            else
                            {
                                allEatBlockPos[sameColorCount++] = p3;
                            }
                        }
                        if (maxDir == TDirection.EDir_Right || maxDir == TDirection.EDir_Left)
                        {
                            if (dir1 == TDirection.EDir_Up || dir1 == TDirection.EDir_Down)
                            {
                                allEatBlockPos[sameColorCount++] = p2;
                            }
                            else
                            {
                                allEatBlockPos[sameColorCount++] = p3;
                            }
                        }
                    }
                    break;
                }
            }

            if (hasTowLine)
            {
                genSpecial = TSpecialBlock.FlyBomb;
            }
            else if (maxCountInSameDir < 3)
            {
                return false;
            }
        }
        else if (maxCountInSameDir < 3)
        {
            return false;
        }

		// The spawn cell is the center if it is plain or its special's config allows generating in
		// place. Otherwise it is the first matched cell meeting either test. If no cell qualifies,
		// genSpecial reverts to Normal but the method still returns true.
		if (genSpecial != TSpecialBlock.Normal) {
			if (m_blocks [position.x, position.y].special == TSpecialBlock.Normal) {
				posToGenSpecial = position;
			}
			else {
				SpecialCounter counter = GetSpecialCounter (m_blocks [position.x, position.y].special);
				if (counter.config.genBombOriginalPlace) {
					posToGenSpecial = position;
				}
				else {
					for (int i = 0; i < sameColorCount; i++)
					{
						counter = GetSpecialCounter (m_blocks [allEatBlockPos [i].x, allEatBlockPos [i].y].special);
						if (!posToGenSpecial.IsAvailable ())
						{
							if (counter.special == TSpecialBlock.Normal) {
								posToGenSpecial = allEatBlockPos [i];
								break;
							}
							if (counter.config.genBombOriginalPlace)
							{
								posToGenSpecial = allEatBlockPos [i];
								break;
							}
						}
					}
					if (!posToGenSpecial.IsAvailable ())
					{
						genSpecial = TSpecialBlock.Normal;
					}
				}

			}
		}

        return true;

    }

	/// <summary>
	/// m_curEatingID advances once per successful match. When a spawn cell exists, its jelly is
	/// hit, EatAround handles its neighbours, and the special it held is uncounted and collected if
	/// needed before genSpecial overwrites it.
	/// </summary>
	public bool EatLine(Position position)
	{
		int sameColorCount = 1;
		int maxCountInSameDir = 1;
		Position posToGenSpecial = Position.UnAvailablePos;
		TSpecialBlock genSpecial = TSpecialBlock.Normal;
		int scoreKItem;

		if (!CheckEatLine(position, allEatBlockPos, out genSpecial, out posToGenSpecial, out maxCountInSameDir, out sameColorCount, out scoreKItem))
		{
			return false;
		}

		m_curEatingID++;

		if (genSpecial != TSpecialBlock.Normal)
		{
			if (m_isExchangeMatch && IsGameType())
			{
				GameLogic.Singleton.TriggerGetBomb();
			}
			if (IsGameType())
			{
				for (int i = 0; i < sameColorCount; i++)
				{
					GameLogic.Singleton.AddGridFlash(allEatBlockPos[i], 0f);
				}
			}
			if (posToGenSpecial.IsAvailable())
			{
				DelayProceedGrid grid = new DelayProceedGrid();
				grid.x = posToGenSpecial.x;
				grid.y = posToGenSpecial.y;
				grid.startTime = CurTime;
				HitJelly(posToGenSpecial);
				EatAround(grid.x, grid.y, grid);

				// The counters must be read from the old special before the later assignment
				// replaces it. The old block is overwritten rather than eaten, so this is where it
				// leaves the counts.
				GetSpecialCounter(m_blocks[posToGenSpecial.x, posToGenSpecial.y].special).currentCount--;
				GetSpecialCounter(m_blocks[posToGenSpecial.x, posToGenSpecial.y].special).dropDownCount--;

				if (IsGameType())
				{
					GameLogic.Singleton.AddCollectSpecialEffect(genSpecial, posToGenSpecial);
				}

				// Only a block with a CollectIndex whose special maps to a real color is
				// collected: as an on-screen collect in game mode, or through AICollect otherwise.
				if (m_blocks[posToGenSpecial.x, posToGenSpecial.y].CollectIndex != -1)
				{
					TBlockColor collectColor = GameUitil.GetBlockColor(m_blocks[posToGenSpecial.x, posToGenSpecial.y].special);
					if (collectColor != TBlockColor.Null)
					{
						if (IsGameType())
						{
							GameLogic.Singleton.AddCollect(posToGenSpecial.x, posToGenSpecial.y, m_blocks[posToGenSpecial.x, posToGenSpecial.y].CollectIndex, "ColorBubble", posToGenSpecial, null, null);
						}
						else
						{
							GameLogic.Singleton.AICollect(m_blocks[posToGenSpecial.x, posToGenSpecial.y].CollectIndex);
						}
					}
				}

				m_blocks[posToGenSpecial.x, posToGenSpecial.y].special = genSpecial;
				m_blocks[posToGenSpecial.x, posToGenSpecial.y].RefreshBlockSprite();
			}
		}
		else if (m_isExchangeMatch && IsGameType())
		{
			GameLogic.Singleton.TriggerMatchWithoutBomb();
		}

		for (int i = 0; i < sameColorCount; i++)
		{
			Position eatPos = allEatBlockPos[i];
			// The spawn cell is skipped so the new special survives. When posToGenSpecial is
			// unavailable, its coordinates match no cell and the whole run is eaten.
			if (eatPos.x != posToGenSpecial.x || eatPos.y != posToGenSpecial.y)
			{
				if (IsGameType() && m_blocks[eatPos.x, eatPos.y].CollectIndex > -1)
				{
					GameLogic.Singleton.AddScoreToShow(300, eatPos.x, eatPos.y);
				}
				if (genSpecial == TSpecialBlock.Normal)
				{
					EatBlock(eatPos, CapsConfig.EatEffect, "Eat", CapsConfig.EatAnim, 0f, false, true);
				}
				else
				{
					EatBlock(eatPos, null, null, null, 0f, false, true);
				}
				m_blocks[eatPos.x, eatPos.y].hitBy = HitType.Match;
				// Every eaten cell records the match origin and whether the match created a
				// special, alongside the Match hit type set on both block and grid data.
				m_blocks[eatPos.x, eatPos.y].eatLinePos = position;
				m_blocks[eatPos.x, eatPos.y].m_bEatByGenSpecial = genSpecial != TSpecialBlock.Normal;
				m_gridDatas[eatPos.x, eatPos.y].hitBy = HitType.Match;
			}
		}

		// Clearing the flag here means only the first match after a swap fires TriggerGetBomb or
		// TriggerMatchWithoutBomb.
		m_isExchangeMatch = false;

		// hasProcessThingsAround is cleared on every board cell after the match is applied.
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				m_gridDatas[i, j].hasProcessThingsAround = false;
			}
		}

		if (IsGameType())
		{
			GameLogic.Singleton.AddCombo(sameColorCount, position, scoreKItem);
		}
		return true;
	}

	/// <summary>
	/// A position already queued is not added again, so repeated hits on one cell give a single
	/// idle-state check.
	/// </summary>
	public void SetIdleStateEatPos(Position pos)
	{
		if (!m_idleStateCheckList.Contains (pos)) {
			m_idleStateCheckList.Add (pos);
		}
	}

	/// <summary>
	/// Sweeps outward in all eight directions with line bomb timing. In game mode it also gives the
	/// center block the bomb animation, X bomb effect and audio, and plays both line effects there.
	/// </summary>
	void BigXBomb(Position pos, bool onlyChangeGridOnce = false)
	{
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left, onlyChangeGridOnce);
		EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right, onlyChangeGridOnce);

		if (IsGameType())
		{
			GetGameBlocks()[pos.x, pos.y].EatAnimationName = CapsConfig.BombEatAnim;
			GetGameBlocks()[pos.x, pos.y].EatEffectName = "XBombEffect";
			GetGameBlocks()[pos.x, pos.y].EatAudio = "BombX";
			GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir0BombEffect, null, pos, 0f);
			GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir1BombEffect, null, pos, 0f);
		}
	}

	/// <summary>
	/// Walks from startPos in dir, excluding startPos itself, for at most the larger board
	/// dimension minus one steps, and returns at the first unavailable position. Cell i is eaten
	/// after i * intervalTime + startDelay, so the sweep moves outward. Example: startDelay 0.1 and
	/// interval 0.05 give the third cell 0.25.
	/// </summary>
	void EatDirLine(Position startPos, float startDelay, float intervalTime, TDirection dir, bool onlyChangeGridOnce = false)
	{
		bool stopped = false;
		Position p = startPos;
		int maxLength = GameLogic.BlockAreaWidth <= GameLogic.BlockAreaHeight ? GameLogic.BlockAreaHeight : GameLogic.BlockAreaWidth;

		for (int i = 1; i < maxLength; i++)
		{
			p = GameLogic.GoTo(p, dir, 1);
			if (!CheckPosAvailable(p))
			{
				return;
			}

			// During effect time or end-of-special eating in game mode, some cells are passed over
			// untouched. Line bombs or X bombs of the color being bombed are skipped under the
			// matching combined effect, and every special is skipped while end-of-special eating
			// runs.
			if (m_blocks[p.x, p.y] != null && IsGameType() && (GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_EffectTime || GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_EndEatingSpecial))
			{
				if (GameLogic.Singleton.GetCurSpecialEffect() == TSpecialEffect.EEatAColorNDDir &&
					(m_blocks[p.x, p.y].special == TSpecialBlock.EatLineDir0 || m_blocks[p.x, p.y].special == TSpecialBlock.EatLineDir1) &&
					m_blocks[p.x, p.y].color == GameLogic.Singleton.m_colorToBomb)
				{
					continue;
				}
				if (GameLogic.Singleton.GetCurSpecialEffect() == TSpecialEffect.EEatAColorNDXBomb &&
					m_blocks[p.x, p.y].special == TSpecialBlock.XBomb &&
					m_blocks[p.x, p.y].color == GameLogic.Singleton.m_colorToBomb)
				{
					continue;
				}
				if (GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_EndEatingSpecial && m_blocks[p.x, p.y].special != TSpecialBlock.Normal)
				{
					continue;
				}
			}

			// A WenXiang block absorbs the line: it is eaten with its own effect and stopped is
			// set. Cells beyond it in this direction are then left uneaten, although the loop
			// keeps stepping to the edge.
			if (m_blocks[p.x, p.y] != null && !stopped && m_blocks[p.x, p.y].special == TSpecialBlock.WenXiang)
			{
				m_blocks[p.x, p.y].SetEatEffect(CapsConfig.WenXingEatEffect, "EatHex", null);
				m_blocks[p.x, p.y].Eat(i * intervalTime + startDelay);
				if (IsGameType())
				{
					if (GameEnviroment.Instance.CurSkin == 0)
					{
						GameLogic.Singleton.AddGridParticleEffect("LineEatStopEffect", null, p, i * intervalTime + startDelay);
					}
					else
					{
						GameLogic.Singleton.AddBlockTweenerAnim("WenXiang", "WenXiangHit", p, i * intervalTime + startDelay);
					}
				}
				stopped = true;
			}
			else if (!stopped)
			{
				// Empty cells are still marked LineBomb in grid data and passed to EatBlock, so
				// grid layers without a block are hit too.
				if (m_blocks[p.x, p.y] != null)
				{
					m_blocks[p.x, p.y].hitBy = HitType.LineBomb;
				}
				m_gridDatas[p.x, p.y].hitBy = HitType.LineBomb;
				EatBlock(p, CapsConfig.EatEffect, null, null, i * intervalTime + startDelay, onlyChangeGridOnce, true);

				if (IsGameType())
				{
					// Each block in the 3x3 around an eaten cell gets an impact of length 35
					// pointing away from it, timed with the eat. The cell itself gets a zero
					// vector because normalizing a zero Vector2 gives zero.
					for (int x = p.x - 1; x <= p.x + 1; x++)
					{
						for (int y = p.y - 1; y <= p.y + 1; y++)
						{
							Position around = new Position(x, y);
							if (!CheckPosAvailable(around) || m_blocks[around.x, around.y] == null)
							{
								continue;
							}
							Vector2 impact = new Vector2(x - p.x, y - p.y);
							impact = impact.normalized * 35f;
							((GameBlock)m_blocks[around.x, around.y]).AddImpact(impact, i * intervalTime + startDelay);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// dir -1 sweeps both axes, 3 only the row and 2 only the column, and any other value does
	/// nothing. extraEat widens the sweep to three rows or columns by eating each neighbour beside
	/// startPos and sweeping from it.
	/// </summary>
	public void EatALLDirLine(Position startPos, bool extraEat, float startDelay, float intervalTime, int dir)
	{
		if (dir == -1 || dir == 3)
		{
			EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Right);
			EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Left);
			if (extraEat)
			{
				// Only the y + 1 extra row gets a grid flash; the y - 1 row is eaten and swept
				// without one. The vertical branch below treats x + 1 and x - 1 the same way.
				Position p = new Position(startPos.x, startPos.y + 1);
				EatBlock(p, CapsConfig.BombEatEffect, null, null, 0f, false, true);
				if (IsGameType())
				{
					GameLogic.Singleton.AddGridFlash(p, 0f);
				}
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Right);
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Left);

				p = new Position(startPos.x, startPos.y - 1);
				EatBlock(p, CapsConfig.BombEatEffect, null, null, 0f, false, true);
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Right);
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Left);
			}
			if (type == BlockAreaType.GameBlock)
			{
				if (extraEat)
				{
					if (IsGameType())
					{
						GameLogic.Singleton.AddGridParticleEffect("Dir1BigEffect", "DoubleLineBomb", startPos, startDelay);
					}
				}
				else if (dir == -1 && IsGameType())
				{
					GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir1BombEffect, "LineBomb", startPos, startDelay);
				}
			}
		}
		if (dir == -1 || dir == 2)
		{
			EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Up);
			EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Down);
			if (extraEat)
			{
				Position p = new Position(startPos.x + 1, startPos.y);
				EatBlock(p, CapsConfig.BombEatEffect, null, null, 0f, false, true);
				if (IsGameType())
				{
					GameLogic.Singleton.AddGridFlash(p, 0f);
				}
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Up);
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Down);

				p = new Position(startPos.x - 1, startPos.y);
				EatBlock(p, CapsConfig.BombEatEffect, null, null, 0f, false, true);
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Up);
				EatDirLine(p, startDelay, intervalTime, TDirection.EDir_Down);
			}
			if (type == BlockAreaType.GameBlock)
			{
				if (extraEat)
				{
					if (IsGameType())
					{
						GameLogic.Singleton.AddGridParticleEffect("Dir0BigEffect", "DoubleLineBomb", startPos, startDelay);
					}
				}
				else if (dir == -1 && IsGameType())
				{
					GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir0BombEffect, "LineBomb", startPos, startDelay);
				}
			}
		}
	}

	/// <summary>
	/// A Null color means every cell is targeted and uses the rainbow-on-rainbow timings. The first
	/// pass counts targets so the eat duration can be spread evenly: interval =
	/// Rainbow_Eat_Duration / totalCount. Example: 1.0 over 4 targets gives 0.25 between shots.
	/// </summary>
	public void EatAColor(TBlockColor color, Position startPos, bool bExchange = false, float delay = 0f)
	{
		float startDelay = CapsConfig.Rainbow_EffectStartDelay + delay;
		float flyDuration = CapsConfig.Rainbow_EffectFlyDuration;
		if (color == TBlockColor.Null)
		{
			startDelay = CapsConfig.Rainbow_Rainbow_StartDelay;
			flyDuration = CapsConfig.Rainbow_Rainbow_EffectFlyDuration;
		}

		int totalCount = 0;
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				// In the Null case every board cell counts, and its neighbour-processing flag is
				// set to true.
				if (color == TBlockColor.Null)
				{
					m_gridDatas[i, j].hasProcessThingsAround = true;
					totalCount++;
				}
				else
				{
					if (m_blocks[i, j] == null)
					{
						continue;
					}
					if (m_blocks[i, j].color == TBlockColor.Null)
					{
						continue;
					}
					if (m_blocks[i, j].special == TSpecialBlock.Rainbow)
					{
						continue;
					}
					if (PlayingStageData.CheckFlag(i, j, GridFlag.Cage) && m_blocks[i, j].CurState != BlockState.Locked)
					{
						continue;
					}
					if (m_blocks[i, j].color == color)
					{
						totalCount++;
					}
				}
			}
		}

		float interval = CapsConfig.Rainbow_Eat_Duration / totalCount;
		int eatCount = 0;
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				// In the Null case this pass only launches shots at cells with nonzero GridData
				// and marks every cell and block as hit by Rainbow; no EatBlock is called.
				if (color == TBlockColor.Null)
				{
					if (PlayingStageData.GridData[i, j] != 0)
					{
						if (IsGameType())
						{
							GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect", "BombRainbowShot", startPos, new Position(i, j), flyDuration, startDelay + interval * eatCount, CapsConfig.Rainbow_Eat_Duration);
						}
						eatCount++;
					}
					if (m_blocks[i, j] != null)
					{
						m_blocks[i, j].hitBy = HitType.Rainbow;
					}
					m_gridDatas[i, j].hitBy = HitType.Rainbow;
				}
				else
				{
					if (m_blocks[i, j] == null)
					{
						continue;
					}
					if (m_blocks[i, j].color == TBlockColor.Null || m_blocks[i, j].color >= TBlockColor.Dynamic_1)
					{
						continue;
					}
					if (m_blocks[i, j].special == TSpecialBlock.Rainbow)
					{
						continue;
					}
					if (!GetSpecialCounter(m_blocks[i, j].special).config.hasColor)
					{
						continue;
					}
					if (PlayingStageData.CheckFlag(i, j, GridFlag.Cage) && m_blocks[i, j].CurState != BlockState.Locked)
					{
						continue;
					}
					if (m_blocks[i, j].color == color)
					{
						m_gridDatas[i, j].hitBy = HitType.Rainbow;
						m_blocks[i, j].hitBy = HitType.Rainbow;
						// With bExchange, shots are staggered by interval and the targets are not
						// eaten here. Without it, all shots leave together and every target is
						// eaten once the flight ends, at flyDuration + startDelay.
						if (bExchange)
						{
							if (IsGameType())
							{
								GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect", "BombRainbowShot", startPos, new Position(i, j), flyDuration, startDelay + interval * eatCount, CapsConfig.Rainbow_Eat_Duration);
							}
						}
						else
						{
							if (IsGameType())
							{
								GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect", "BombRainbowShot", startPos, new Position(i, j), flyDuration, startDelay, CapsConfig.Rainbow_Eat_Duration);
							}
							EatBlock(new Position(i, j), CapsConfig.RainbowEatEffect, null, null, flyDuration + startDelay, false, true);
						}
						eatCount++;
					}
				}
			}
		}

		float selfEatDelay = 0f;
		if (bExchange)
		{
			// After a swap the rainbow itself waits for the full sweep plus two flights, and game
			// mode enters EEatAColor effect time for that span with the color and position
			// recorded.
			selfEatDelay = CapsConfig.Rainbow_Eat_Duration + flyDuration * 2f;
			if (IsGameType())
			{
				GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_EffectTime);
				GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColor, flyDuration * 2f + startDelay + CapsConfig.Rainbow_Eat_Duration);
				GameLogic.Singleton.SetSpecialEffectColorAndPos(color, startPos);
			}
		}
		else
		{
			selfEatDelay = startDelay;
		}

		// The rainbow's own animation plays only when no extra delay was requested.
		if (delay == 0f)
		{
			m_blocks[startPos.x, startPos.y].EnableAndPlayAnim(CapsConfig.RainbowEatAnim);
		}
		EatBlock(startPos, CapsConfig.EatEffect, "Bomb", null, selfEatDelay, false, false);
	}
}
