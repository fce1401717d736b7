/*
 * Board rules that spread or change things after a turn: drop rules for each special, counters for
 * each special, area generation when a configured special is destroyed, virus fission and
 * infection, super virus recovery, jet bottles that recolour blocks, and chocolate growth.
 * GenAreaElements walks a line, cross or spiral through CreateReachElements. That applies jelly at
 * once and queues stones, chocolate and specials, keyed by the parent cell, in m_genAreaBlocks;
 * GenAreaBlockWhenDropEnd applies them later. VirusFission, VirusInfect and JetBlock record their
 * changes in m_virusFissions, m_virusInfects and m_jetMap and raise DropingBlockCount by that
 * many. The matching On...End callbacks lower it again by the count they are given. The random
 * choices in this code all draw from m_gameSeed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using gamecore;

public partial class GameArea
{
	/// <summary>
	/// Rules for one special kind, all derived in the constructor from the TSpecialBlock; the
	/// parameterless constructor leaves every flag false and hitCount at 1.
	/// </summary>
	public class SepcialDropConfig{
		public bool hasColor;
		public bool needIndirectionEat;
		public bool exchange;
		public int hitCount = 1;
		public bool successionHit = false;
		public bool onlyHitByBomb;
		public bool areaGen;
		public bool canRestore;
		public bool changeSkin;
		//生成炸弹用的原来颜色的位置
		public bool genBombOriginalPlace;




		public SepcialDropConfig(){}

		/// <summary>
		/// Each flag is set by its own switch or test. changeSkin and areaGen are only ever set to
		/// true, so kinds not listed keep the default false.
		/// </summary>
		public SepcialDropConfig(TSpecialBlock sp){
			switch(sp){
			case(TSpecialBlock.WenXiang):
			case(TSpecialBlock.Bee):
			case(TSpecialBlock.Syrup):
			case(TSpecialBlock.Nut):
			case( TSpecialBlock.FissionVirus):
			case( TSpecialBlock.Virus):
			case( TSpecialBlock.SuperVirus):
			case TSpecialBlock.Rainbow:
				hasColor = false;
				break;
			default:
				hasColor = true;
				break;
			}

			if (sp == TSpecialBlock.FissionVirus || sp == TSpecialBlock.Virus || sp == TSpecialBlock.SuperVirus) {
                exchange = false;

			}
			else {
				exchange = true;
			}


			switch(sp){
			case TSpecialBlock.WenXiang :
			case TSpecialBlock.Bee:
			case TSpecialBlock.Syrup:
			case TSpecialBlock.SuperVirus:
			case TSpecialBlock.Virus :
			case TSpecialBlock.FissionVirus:
				needIndirectionEat = true;
				break;
			default:
				needIndirectionEat = false;
				break;
			}

			// Syrup and SuperVirus take 2 hits and Nut gets -1; every other kind takes 1.
			hitCount = 1;
			if(sp == TSpecialBlock.SuperVirus || sp == TSpecialBlock.Syrup){
				hitCount = 2;
			}
			if (sp == TSpecialBlock.Nut) {
				hitCount = -1;
			}

			if (sp == TSpecialBlock.Virus || sp == TSpecialBlock.RandomBox || sp == TSpecialBlock.FissionVirus) {
				changeSkin = true;
			}


			if (sp == TSpecialBlock.FissionVirus) {
				onlyHitByBomb = true;
			} else {
				onlyHitByBomb = false;
			}

			switch(sp){
			case(TSpecialBlock.WenXiang):
			case(TSpecialBlock.Bee):
			case(TSpecialBlock.Nut):
			case(TSpecialBlock.FissionVirus):
			case TSpecialBlock.Syrup:
			case TSpecialBlock.Virus:
				successionHit = false;
				break;
			default:
				successionHit = true;
				break;
			}

			if (sp == TSpecialBlock.Syrup) {
				areaGen = true;
			}

			switch(sp){
			case TSpecialBlock.RandomBox:
			case TSpecialBlock.RandomItemBox:
			case TSpecialBlock.EatLineDir0:
			case TSpecialBlock.EatLineDir1:
			case TSpecialBlock.Bomb:
			case TSpecialBlock.XBomb:
			case TSpecialBlock.Rainbow:
				canRestore = true;
				break;
			default:
				canRestore = false;
				break;
			}

			// genBombOriginalPlace is assigned only for kinds with colour; colourless kinds keep
			// the default false.
			if (hasColor) {
				if (sp == TSpecialBlock.TimeBomb || sp == TSpecialBlock.ColorBubble) {
					genBombOriginalPlace = true;
				} else {
					genBombOriginalPlace = false;
				}
			}
		}
	}

	public partial class SpecialCounter{
		/// <summary>
		/// The board whose game counter for the special's colour the currentCount setter keeps in
		/// step.
		/// </summary>
		private GameArea m_gameArea;
		public TSpecialBlock special;
		/// <summary>
		/// VirusFission raises this, and VirusInfect lowers it when a super virus lands on a
		/// special.
		/// </summary>
		public int dropDownCount;
		private int m_currentCount;
		public int lastDropStep;
		private int m_stepCounter;
		private int spaceCount;
		public int nut1;
		public int nut2;
		public int nutIndex;
		public bool genLastTime;
		public SepcialDropConfig config;

		public SpecialCounter(GameArea gameArea){
			m_gameArea = gameArea;
		}

		public SpecialCounter(TSpecialBlock sp, GameArea gameArea) : this(gameArea){
			special = sp;
			config = new SepcialDropConfig (sp);
		}

		/// <summary>
		/// Copies the counter into another board. config is a class, so the copy shares the same
		/// instance rather than a new one. The currentCount assignment goes through the setter, so
		/// it also writes into the new board's game counter. spaceCount, m_stepCounter and
		/// genLastTime are not copied and start at their defaults.
		/// </summary>
		public SpecialCounter GetCopy(GameArea gameArea){
			SpecialCounter copy = new SpecialCounter (gameArea);
			copy.special = special;
			copy.lastDropStep = lastDropStep;
			copy.destoryCount = destoryCount;
			copy.currentCount = currentCount;
			copy.dropDownCount = dropDownCount;
			copy.nut1 = nut1;
			copy.nut2 = nut2;
			copy.nutIndex = nutIndex;
			copy.config = config;
			return copy;
		}

		public int currentCount{
			get{
				return m_currentCount;
			}
			// Every write also goes to the GameCounter for the special's block colour, so both
			// counts stay equal.
			set{
				m_currentCount = value;
				m_gameArea.GetGameCounter (GameUitil.GetBlockColor (special)).currentCount = m_currentCount;
			}
		}
	}

	/// <summary>
	/// Queues what a destroyed special spreads. When the stage is finished, both queues are emptied
	/// and nothing is generated. Otherwise the cell must still hold a block whose special has an
	/// AreaGenConfig.
	/// </summary>
	void GenAreaElements(Position pos){
		if (GameLogic.Singleton.IsStageFinish ()) {
			m_genAreaGrid.Clear ();
			m_genAreaBlocks.Clear ();
			return;
		}

		if (m_blocks [pos.x, pos.y] == null) {
			return;
		}
		TSpecialBlock parentSpecial = m_blocks [pos.x, pos.y].special;
		if (!PlayingStageData.SpecialAreaGenTypes.ContainsKey (parentSpecial)) {
			return;
		}


		int parentID = pos.ToInt ();
		// A parent already queued in m_genAreaBlocks does not spread again; only that queue is
		// checked, not m_genAreaGrid.
		if (m_genAreaBlocks.ContainsKey (parentID)) {
			return;
		}

		AreaGenConfig genConfig = PlayingStageData.SpecialAreaGenTypes [parentSpecial];
		int startX = 0;
		int startY =0;
		int endX = 0;
		int endY = 0;
		int ringCount = 1;
		// Range 0 spans the whole board. Any other range spans one cell either side and gives the
		// ring count, which only the spiral uses. Example: pos (4,4) with range 2 gives a row of x
		// 3..5 and a spiral of 2 rings.
		if (genConfig.range == 0) {
			startX = GameLogic.BlockXStart;
			endX = GameLogic.BlockXEnd;
			startY = GameLogic.BlockYStart;
			endY = GameLogic.BlockYEnd;
		} else {
			startX = pos.x - 1;
			endX = pos.x + 1;
			startY = pos.y - 1;
			endY = pos.y + 1;
			ringCount = genConfig.range;
		}



		// 1 is a row, 2 a column, 3 both, 4 a spiral; any other actionType generates nothing.
		if (genConfig.actionType == 1) {
			CreateLine (false, pos.x, pos.y, startX, endX, genConfig, pos);
		} else if (genConfig.actionType == 2) {
			CreateLine (true, pos.y, pos.x, startY, endY, genConfig , pos);
		} else if (genConfig.actionType == 3) {
			CreateLine (false, pos.x, pos.y, startX, endX, genConfig , pos);
			CreateLine (true, pos.y, pos.x, startY, endY, genConfig, pos);
		} else if (genConfig.actionType == 4) {
			CreateCircle(pos, ringCount, genConfig, pos);
		}
	}

	/// <summary>
	/// Walks from x to posEnd, then from x-1 down to posStart. For a column, isColumn swaps the
	/// roles so that i is the y. dealIndex restarts for each side, so both halves animate outward
	/// from the centre at the same time. Example: on a full 9-wide row from x=4, generated cells
	/// 4..8 get delays 0, 0.1, 0.2... and cells 3..0 get 0, 0.1...
	/// </summary>
	void CreateLine (bool isColumn, int x, int y, int posStart, int posEnd, AreaGenConfig data, Position centerPos) {
		int parentId = centerPos.ToInt ();
		int dealIndex = 0;
		// A cross's column starts past the trigger cell, which its row has already taken.
		for (int i = isColumn && data.actionType == 3 ? x + 1 : x; i <= posEnd; i++) {
			GameArea.DelyGen genData = null;
			if (!isColumn) {
				genData = CreateReachElements (data, ref dealIndex, i, y, centerPos, 0.1f);
			} else {
				genData = CreateReachElements (data, ref dealIndex, y, i, centerPos, 0.1f);
			}
			// Deferred entries (stones, chocolate, specials) go to m_genAreaBlocks for
			// GenAreaBlockWhenDropEnd. Jelly entries, already applied, go to m_genAreaGrid.
			if (genData != null) {
				if (genData.genInStopDroping) {
					if (!m_genAreaBlocks.ContainsKey (parentId)) {
						m_genAreaBlocks.Add (parentId, new List<DelyGen> ());
					}
					m_genAreaBlocks [parentId].Add (genData);
				} else {
					if (!m_genAreaGrid.ContainsKey (parentId)) {
						m_genAreaGrid.Add (parentId, new List<DelyGen> ());
					}
					m_genAreaGrid [parentId].Add (genData);
				}
			}
		}

		// The leftward or upward half starts its delays from zero again.
		dealIndex = 0;
		for (int i = x - 1; i >= posStart; i--) {
			GameArea.DelyGen genData = null;
			if (i < 0) {
				continue;
			}
			if (!isColumn) {
				genData = CreateReachElements (data, ref dealIndex, i, y, centerPos, 0.1f);
			} else {
				genData = CreateReachElements (data, ref dealIndex, y, i, centerPos, 0.1f);
			}
			if (genData != null) {
				if (genData.genInStopDroping) {
					if (!m_genAreaBlocks.ContainsKey (parentId)) {
						m_genAreaBlocks.Add (parentId, new List<DelyGen> ());
					}
					m_genAreaBlocks [parentId].Add (genData);
				} else {
					if (!m_genAreaGrid.ContainsKey (parentId)) {
						m_genAreaGrid.Add (parentId, new List<DelyGen> ());
					}
					m_genAreaGrid [parentId].Add (genData);
				}
			}
		}
	}


	/// <summary>
	/// Visits the square of 2*circleNum+1 cells around posStart in the order of spiral, ring by
	/// ring from the centre. Off-board cells are skipped, and each generated cell adds 0.05 s of
	/// delay.
	/// </summary>
	void CreateCircle(Position posStart, int circleNum, AreaGenConfig data, Position centerPos){
		int parentID = Position.ToInt (posStart.x, posStart.y);


		// The walk stops after this cell, offset (-(n-1), n). Example: for n=1 the order is (0,0),
		// (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1), (1,-1). Stopping at (0,1) leaves
		// only the first four. An off-board destination is skipped before the test, so the walk
		// then covers the whole square.
		Position destPos = new Position(posStart.x - (circleNum - 1), posStart.y + (circleNum - 1) + 1);
		Dictionary<int, Position> dic = new Dictionary<int, Position> ();
		List<Position> posList = new List<Position> ();
		for (int i = -circleNum; i <= circleNum; i++) {
			for (int j = -circleNum; j <= circleNum; j++) {
				// spiral gives every offset in the square a distinct key, so Add never meets a
				// duplicate.
				dic.Add (spiral (j, i), new Position (j, i));
			}
		}
		foreach (var k in dic.Keys.OrderBy(p => p)) {
			posList.Add (dic [k]);
		}


		int dealIndex = 0;
		for (int i = 0; i < posList.Count; i++) {
			Position realPos = new Position (posStart.x + posList[i].x, posStart.y+posList[i].y);
			if (realPos.x < GameLogic.BlockXStart || realPos.x > GameLogic.BlockXEnd || realPos.y < GameLogic.BlockYStart || realPos.y > GameLogic.BlockYEnd) {
				continue;
			}
			GameArea.DelyGen genData = CreateReachElements (data, ref dealIndex, realPos.x, realPos.y, centerPos, 0.05f);
			if (genData != null) {
				if (genData.genInStopDroping) {
					if (!m_genAreaBlocks.ContainsKey (parentID)) {
						m_genAreaBlocks.Add (parentID, new List<DelyGen> ());
					}
					m_genAreaBlocks [parentID].Add (genData);
				} else {
					if (!m_genAreaGrid.ContainsKey (parentID)) {
						m_genAreaGrid.Add (parentID, new List<DelyGen> ());
					}
					m_genAreaGrid [parentID].Add (genData);
				}
			}
			if (realPos.x == destPos.x && realPos.y == destPos.y) {
				break;
			}
		}

	}




	/// <summary>
	/// Applies or queues one element at (x,y) and returns its DelyGen, or null when off the board
	/// or when nothing is generated. Grid flags need a cell with GridData above 0. Specials are
	/// queued on any cell in range.
	/// </summary>
	DelyGen CreateReachElements (AreaGenConfig data, ref int dealIndex, int x, int y, Position centerPos, float animSpace = 0.1f) {
		if (x < GameLogic.BlockXStart || x > GameLogic.BlockXEnd || y < GameLogic.BlockYStart || y > GameLogic.BlockYEnd) {
			return null;
		}

		GridFlag f = GridFlag.NotGenerateCap;
		TSpecialBlock sp = TSpecialBlock.Normal;
		GetGenData (data, out f, out sp);

		GameArea.DelyGen genData = new DelyGen {
			genFlag = f,
			genSpecial = sp
		};

		bool generated = false;
		if (f != GridFlag.NotGenerateCap) {
			if (GameLogic.Singleton.PlayingStageData.GridData [x, y] > 0) {
				// Jelly rules: a missing JellyDouble replaces Jelly, and an existing Jelly is
				// upgraded to JellyDouble. Jelly on a JellyDouble cell, or a flag the cell already
				// has, produces nothing.
				if (f == GridFlag.Jelly || f == GridFlag.JellyDouble) {
					//check jelly single & double
					bool needUpdate = !PlayingStageData.CheckFlag (x, y, f);
					if (needUpdate) {
						if (f == GridFlag.JellyDouble) {
							PlayingStageData.ClearFlag (x, y, GridFlag.Jelly);
						}
						// Single jelly never downgrades a double.
						if (f == GridFlag.Jelly && PlayingStageData.CheckFlag (x, y, GridFlag.JellyDouble)) {
							return null;
						}

						PlayingStageData.AddFlag (x, y, f);
						if (IsGameType()) {
							GameLogic.Singleton.ProcessGridSprites (x, y);
						}

						PlayingStageData.RefreshJellyCount ();

						generated = true;
						genData.genInStopDroping = false;
					} else if (f == GridFlag.Jelly) {
						PlayingStageData.ClearFlag (x, y, GridFlag.Jelly);
						PlayingStageData.AddFlag (x, y, GridFlag.JellyDouble);
						if (IsGameType()) {
							GameLogic.Singleton.ProcessGridSprites (x, y);
						}

						PlayingStageData.RefreshJellyCount ();

						generated = true;
						genData.genInStopDroping = false;
					}
				} else {
					// Stone, Stone2 and Chocolate are not set here; they wait for
					// GenAreaBlockWhenDropEnd.
					generated = true;
					genData.genInStopDroping = true; 
				}

				if (generated) {
					CalcPowerDownAndGridElements ();
				}
			}
		} else if (sp != TSpecialBlock.Normal) {
			// A special is only queued; the block is changed at the end of the drop.
			generated = true;
			genData.genInStopDroping = true;
		}

		if (generated) {
			// dealIndex advances only for generated cells, so skipped cells leave no gap: three
			// generated cells get 0, 0.1 and 0.2 s.
			genData.genTime = animSpace * (dealIndex);
			genData.x = x;
			genData.y = y;
			dealIndex++;
			return genData;
		}
		return null;
	}

	/// <summary>
	/// Maps the config's elementType to a grid flag or a special. Unknown types leave
	/// NotGenerateCap and Normal, which CreateReachElements treats as nothing to generate.
	/// </summary>
	static void GetGenData(AreaGenConfig data , out GridFlag genFLag, out TSpecialBlock genSp ){
		genFLag = GridFlag.NotGenerateCap;
		genSp = TSpecialBlock.Normal;
		if (data.elementType == 1 || data.elementType == 13 || data.elementType == 14) { // Jelly&JellyDouble
			genFLag = GridFlag.Jelly;
		} else if (data.elementType == 2) {
			genFLag = GridFlag.JellyDouble;
		} else if (data.elementType == 3) {
			genFLag = GridFlag.Stone;
		} else if (data.elementType == 4) {
			genFLag = GridFlag.Stone2;
		} else if (data.elementType == 5) {
			genFLag = GridFlag.Chocolate;
		} else if (data.elementType == 6) {
			genSp = TSpecialBlock.Bomb;
		} else if (data.elementType == 7) {
			genSp = TSpecialBlock.EatLineDir0;
		} else if (data.elementType == 8) {
			genSp = TSpecialBlock.EatLineDir1;
		} else if (data.elementType == 9) {
			genSp = TSpecialBlock.WenXiang;
		} else if (data.elementType == 10) {
			genSp = TSpecialBlock.Bee;
		} else if (data.elementType == 11) {
			genSp = TSpecialBlock.Virus;
		} else if (data.elementType == 12) {
			genSp = TSpecialBlock.FissionVirus;
		}
	}


	/// <summary>
	/// Applies the queued elements once dropping has ended. An entry is set to null when its cell
	/// is caged, empty, already holds a special, or already has the flag. A grid flag replaces the
	/// block: the block is freed and GenerateCap is switched to NotGenerateCap so that nothing
	/// refills the cell. A special is copied onto the plain block together with its hit count and
	/// IndirectionEat, and its counter rises.
	/// </summary>
	void GenAreaBlockWhenDropEnd(){
		foreach (int id in m_genAreaBlocks.Keys) {
			List<DelyGen> gens = m_genAreaBlocks [id];
			for (int i = 0; i < gens.Count; i++) {
				DelyGen data = gens [i];

				LogicBlock b = m_blocks [data.x, data.y];
				// The cage test reads only grid flags, so it is safe on an empty cell before b is
				// checked.
				if (PlayingStageData.CheckFlag (data.x, data.y, GridFlag.Cage) || b == null || ( b != null && b.special != TSpecialBlock.Normal)) {
					gens [i] = null;
					continue;
				}

				if (data.genFlag != GridFlag.NotGenerateCap) {
					//check gridflag single & double
					if (PlayingStageData.CheckFlag (data.x, data.y, data.genFlag)) {
						gens [i] = null;
						continue;
					}

					PlayingStageData.AddFlag (data.x, data.y, data.genFlag);
					PlayingStageData.ClearFlag (data.x, data.y, GridFlag.GenerateCap);
					PlayingStageData.AddFlag (data.x, data.y, GridFlag.NotGenerateCap);
					MakeBlockFree (data.x, data.y);
					RefreshGridData (data.x, data.y);
				} else if (data.genSpecial != TSpecialBlock.Normal) {
					if (b.special == data.genSpecial) {
						gens [i] = null;
						continue;
					}

					SpecialCounter c = GetSpecialCounter (data.genSpecial);

					b.special = data.genSpecial;
					b.specialHitCount = c.config.hitCount;
					b.IndirectionEat = c.config.needIndirectionEat;
					c.currentCount++;
				}
			}
		}

		// Renumbers delays over the surviving entries so the show has no gaps. Example: [A, null,
		// B] gives A 0 and B 0.05. The queue itself is not cleared here.
		foreach (int id in m_genAreaBlocks.Keys) {
			List<DelyGen> gens = m_genAreaBlocks [id];
			int index = 0;
			for (int i = 0; i < gens.Count; i++) {
				DelyGen data = gens [i];
				if (data == null) {
					continue;
				}
				data.genTime = 0.05f * index;
				index++;
			}

		}

		// Stone and chocolate totals are recounted after new ones are placed.
		PlayingStageData.CalcStoneCount ();
		PlayingStageData.CalcChocoCount ();
	}
	/// <summary>
	/// Numbers a cell by its ring m = max(|x|,|y|). Ring m takes the keys (2m-1)^2+1 to (2m+1)^2
	/// and the centre takes 1. Each ring starts at (m,-m+1), runs along x=m, then y=m, then x=-m,
	/// then y=-m, and ends at (m,-m). Example ring 1: (1,0)=2, (1,1)=3, (0,1)=4, (1,-1)=9.
	/// </summary>
	static int spiral(int x, int y) {
		int m = Mathf.Max (Mathf.Abs (x), Mathf.Abs (y));
		int d = (2 * m + 1) * (2 * m + 1);
		if (y == -m) return d + (x + y);
		if (x == -m) return d + (3 * x - y);
		if (y ==  m) return d + (-x - 5 * y);
		return d + (-7 * x + y);
	}

	/// <summary>
	/// Each FissionVirus whose hits have run out (specialHitCount 0 or less) becomes a plain Virus
	/// and infects one neighbour. It returns true when any fission was recorded. Each converted
	/// cell no longer matches FissionVirus, so the scan never processes it twice.
	/// </summary>
	public bool VirusFission () {
		m_needVirusFission = false;
		m_virusFissions.Clear ();
		if (IsGameType() && GameLogic.Singleton.IsStageFinish ()) {
			return false;
		}

		for (int xLoop = GameLogic.BlockXStart; xLoop <= GameLogic.BlockXEnd; xLoop++) {
			for (int yLoop = GameLogic.BlockYStart; yLoop <= GameLogic.BlockYEnd; yLoop++) {
				Position posLoop = new Position (xLoop, yLoop);
				LogicBlock block = m_blocks [posLoop.x, posLoop.y];
				LogicBlock newBlock = null;

				if (block == null) {
					continue;
				} else if (block.special != TSpecialBlock.FissionVirus) {
					continue;
				} else if (block.specialHitCount > 0) {
					continue;
				}

				// The source cell counts as one more virus.
				SpecialCounter virusCounter = GetSpecialCounter (TSpecialBlock.Virus);
				virusCounter.currentCount++;
				virusCounter.dropDownCount++;

				block.special = TSpecialBlock.Virus;
				block.IndirectionEat = virusCounter.config.needIndirectionEat;
				block.specialHitCount = virusCounter.config.hitCount;

				// The source is recorded before its neighbour is known; UnAvailablePos stays when
				// no neighbour qualifies.
				m_virusFissions.Add (posLoop, Position.UnAvailablePos);
				Position availableDir = Position.UnAvailablePos;
				// Directions are tried in enum order, and the first neighbour that qualifies wins,
				// so this choice is not random. A neighbour converted earlier in the scan has
				// colour None and is passed over.
				for (var dirLoop = 0; dirLoop < 4; dirLoop++) {
					availableDir = GameLogic.GoTo (new Position (posLoop.x, posLoop.y), (TDirection)(dirLoop % 4), 1);
					if (!CheckPosAvailable (availableDir)) {
						availableDir = Position.UnAvailablePos;
					} else if (PlayingStageData.CheckFlag (availableDir.x, availableDir.y, GridFlag.Cage)) {
						availableDir = Position.UnAvailablePos;
					} else {
						newBlock = m_blocks [availableDir.x, availableDir.y];
						if (newBlock == null) {
							availableDir = Position.UnAvailablePos;
						} else if (newBlock.color == TBlockColor.None) {
							availableDir = Position.UnAvailablePos;
						} else if (newBlock.IsDroping ()) {
							availableDir = Position.UnAvailablePos;
						} else {
							virusCounter.currentCount++;
							virusCounter.dropDownCount++;

							// The neighbour's special, colour and hit count are saved; VirusInfect
							// puts them back when the virus moves away from this block.
							newBlock.saveSpecial = newBlock.special;
							newBlock.saveColor = newBlock.color;
							newBlock.saveSpecialHitCount = newBlock.specialHitCount;
							newBlock.special = TSpecialBlock.Virus;
							newBlock.color = TBlockColor.None;
							newBlock.IndirectionEat = true;
							newBlock.specialHitCount = virusCounter.config.hitCount;
							break;
						}
					}
				} //for 

				// If no direction succeeds, the last iteration leaves UnAvailablePos here.
				m_virusFissions [posLoop] = availableDir;
			}
		} //for



		// One is added per fission source, not per infected cell.
		DropingBlockCount += m_virusFissions.Count;

		return m_virusFissions.Count > 0;
	}

	/// <summary>
	/// Animation callback: lowers the drop count by the count given and asks for drop-end
	/// processing again.
	/// </summary>
	public void OnVirusFissionEnd(int fissionCount){
		m_needProcessDropDownEnd = true;

		DropingBlockCount -= fissionCount;
	}

	/// <summary>
	/// Also clears StopDropping, which VirusInfect sets when a super virus jumped, and restarts
	/// DropDown.
	/// </summary>
	public void OnVirusInfectEnd(int infectCount){
		m_needProcessDropDownEnd = true;
		DropingBlockCount -= infectCount;
		StopDropping = false;
		DropDown ();
	}

	public void OnJetBlockEnd(int jetCount){
		m_needProcessDropDownEnd = true;
		DropingBlockCount -= jetCount;
	}

	/// <summary>
	/// A super virus at 1 hit heals one call later. From WaitingStep 0, the first call raises it to
	/// 1, and the second restores specialHitCount to 2 and resets WaitingStep to 0.
	/// </summary>
	void SuperVirusRecovery(){
		m_needSuperVirusRecovery = false;

		for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++) {
			for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++) {
				if (m_blocks[x, y] == null) {
					continue;
				}

				LogicBlock curBlock = m_blocks [x, y];
				if (curBlock.special != TSpecialBlock.SuperVirus) {
					continue;
				}
				if (curBlock.specialHitCount == 1) {
					if (curBlock.WaitingStep == 1) {
						curBlock.specialHitCount = 2;
						curBlock.WaitingStep = 0;
						if (IsGameType()) {
							curBlock.RefreshBlockSprite ();
							((GameBlock)curBlock).m_eyeAnim.isPlaying = false;
							((GameBlock)curBlock).Wink ();
						}
					} else {
						curBlock.WaitingStep++;
					}
				}
			}
		}
	}
  
	/// <summary>
	/// Moves every virus once. The first pass lists the pieces a super virus may land on: coloured,
	/// uncaged, selectable and not RandomBox, split into bomb specials and the rest. The second
	/// pass moves each virus and records target to source in m_virusInfects.
	/// </summary>
	bool VirusInfect() {
		m_needVirusInfect = false;
		if (GameLogic.Singleton.IsStageFinish ()) {
			return false;
		}

		bool infected = false;
		m_virusInfects.Clear ();
		LogicBlock curBlock = null;
		LogicBlock virusBlock = null;

		m_superVirusInfectToList.Clear ();
		m_normalVirusInfectToList.Clear ();

		List<int> nomalElements = new List<int> ();
		List<int> bombElements = new List<int> ();

		for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++) {
			for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++) {
				curBlock = m_blocks [x, y];
				if (curBlock == null) {
					continue;
				}
				if (curBlock.color == TBlockColor.None) {
					continue;
				}
				if (PlayingStageData.CheckFlag (x, y, GridFlag.Cage)) {
					continue;
				}
				if (!curBlock.SelectAble ()) {
					continue;
				}

				if (curBlock.special ==TSpecialBlock.RandomBox) {
					continue;
				}
				if (curBlock.special == TSpecialBlock.Bomb || curBlock.special == TSpecialBlock.EatLineDir0 || 
					curBlock.special == TSpecialBlock.EatLineDir1 || curBlock.special == TSpecialBlock.Rainbow ||
					curBlock.special == TSpecialBlock.XBomb) {
					bombElements.Add (Position.ToInt(x, y));
				} else {
					nomalElements.Add (Position.ToInt(x, y));
				}
			}
		}


		for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++) {
			int xData = x;
			for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++) {
				// A cell that is already a target this pass holds a virus that has just moved, so
				// it does not move again later in the scan.
				if (m_virusInfects.ContainsKey (Position.ToInt (xData, y))) {
					continue;
				}

				virusBlock = m_blocks[xData, y];
				if (virusBlock == null) {
					continue;
				}

				if (virusBlock.special != TSpecialBlock.Virus && virusBlock.special != TSpecialBlock.FissionVirus && 
					virusBlock.special != TSpecialBlock.SuperVirus) {
					continue;
				}
				// A fission virus with no hits left is handled by VirusFission instead.
				if (virusBlock.special == TSpecialBlock.FissionVirus && virusBlock.specialHitCount == 0) {
					continue;
				}

				Position availablePos = Position.UnAvailablePos;
				if (virusBlock.special == TSpecialBlock.SuperVirus) {
					// A damaged super virus (1 hit or fewer) does not jump until
					// SuperVirusRecovery heals it.
					if (virusBlock.specialHitCount <= 1) {
						continue;
					}

					// Super viruses jump to any random selectable piece on the board and prefer
					// plain pieces over bombs. With neither left, the virus stays where it is.
					if (nomalElements.Count > 0) {
						availablePos = Position.CreatePosition (nomalElements [m_gameSeed.Next (0, nomalElements.Count)]);
						nomalElements.Remove (availablePos.ToInt ());
					} else if (bombElements.Count > 0) {
						availablePos = Position.CreatePosition (bombElements [m_gameSeed.Next (0, bombElements.Count)]);
						bombElements.Remove (availablePos.ToInt ());
					} else {
						continue;
					}

					m_virusInfects.Add (availablePos.ToInt (), Position.ToInt(xData,y));

					m_superVirusInfectToList.Add(availablePos.ToInt());

					// The source cell's block is freed, so the super virus leaves it empty.
					MakeBlockFree (xData, y);

					if (m_blocks[availablePos.x, availablePos.y].special != TSpecialBlock.Normal) {
						SpecialCounter c = GetSpecialCounter (m_blocks [availablePos.x, availablePos.y].special);
						c.currentCount--;
						c.dropDownCount --;
					}
					// saveSpecial becomes Normal, so the target's former special is not restored
					// if this virus later moves on as a normal virus would.
					m_blocks[availablePos.x, availablePos.y].saveSpecial = TSpecialBlock.Normal;
					m_blocks[availablePos.x, availablePos.y].special = TSpecialBlock.SuperVirus;
					m_blocks[availablePos.x, availablePos.y].color = TBlockColor.None;
					m_blocks[availablePos.x, availablePos.y].specialHitCount = GetSpecialCounter(TSpecialBlock.SuperVirus).config.hitCount;
					m_blocks[availablePos.x, availablePos.y].IndirectionEat = true;
					infected = true;
					continue;
				}
				// Candidates for a normal virus are the four neighbours that are on the board, not
				// behind a rope, not already a target, uncaged, coloured and selectable; one is
				// picked at random.
				List<Position> targets = new List<Position>();
				for (var i = 0; i < 4; i++) {
					var dir = (TDirection)(i % 4);
					availablePos = GameLogic.GoTo (new Position(xData, y), dir, 1);


					if (!CheckPosAvailable (availablePos)) {
						continue;
					} 
					if (HasRopes (xData, y, dir)) {
						continue;
					}
					if (m_virusInfects.ContainsKey (availablePos.ToInt ())) {
						continue;
					}
					if (PlayingStageData.CheckFlag (availablePos.x, availablePos.y, GridFlag.Cage)) {
						continue;
					}
					if (m_blocks [availablePos.x, availablePos.y] == null) {
						continue;
					}
					curBlock = m_blocks [availablePos.x, availablePos.y];
					if (curBlock.color == TBlockColor.None) {
						continue;
					}
					if (!curBlock.SelectAble ()) {
						continue;
					}
					curBlock = m_blocks [availablePos.x, availablePos.y];
					targets.Add (availablePos);
				}
				if (targets.Count > 0) {
					int targetIndex = m_gameSeed.Next (0, targets.Count);
					availablePos = targets [targetIndex];


					curBlock = m_blocks[availablePos.x, availablePos.y];

					m_virusInfects.Add (availablePos.ToInt (), Position.ToInt(xData,y));
					m_normalVirusInfectToList.Add (availablePos.ToInt());

					SetIdleStateEatPos (new Position(xData, y));

					// The target is taken out of both lists so that no later super virus lands on
					// it.
					nomalElements.Remove(availablePos.ToInt());
					bombElements.Remove(availablePos.ToInt());


					// The virus leaves its block. The source gets back its saved special, colour
					// and hit count, and the target saves its own before taking the virus's
					// special.
					TSpecialBlock special = virusBlock.special;
					virusBlock.CurState = BlockState.Normal;
					virusBlock.special = virusBlock.saveSpecial;
					virusBlock.color = virusBlock.saveColor;
					virusBlock.specialHitCount = virusBlock.saveSpecialHitCount;
					virusBlock.IndirectionEat = false;

					curBlock.saveSpecialHitCount = curBlock.specialHitCount;
					curBlock.saveSpecial = curBlock.special;
					curBlock.saveColor = curBlock.color;
					curBlock.special = special;
					curBlock.color = TBlockColor.None;
					curBlock.IndirectionEat = true;
					curBlock.specialHitCount = GetSpecialCounter(curBlock.special).config.hitCount;
					infected = true;
					continue;
				}
			}
		}

		// Dropping is held only while a super virus jump plays; the drop count covers every
		// recorded move.
		StopDropping = m_superVirusInfectToList.Count > 0;
		DropingBlockCount += m_virusInfects.Count;
		return infected;
	}

	/// <summary>
	/// Bottles with hp 0 each recolour up to three random candidate blocks to the bottle's
	/// gridColor; those blocks are then checked for eating and each adds one to the drop count.
	/// Candidates are coloured, selectable blocks that are not Rainbow, ColorBubble or Cyan.
	/// </summary>
	bool JetBlock(){
		m_needJetingBlock = false;
		m_jetMap.Clear ();
		bool jetted = false;
		GameLogic.Singleton.ClearHelpPoint ();
		List<Position> allPositions = new List<Position> ();
		for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++) {
			for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++) {
				if (PlayingStageData.CheckFlag (x, y, GridFlag.JetBottle) && m_gridDatas[x, y].hp == 0) {
					m_jetMap.Add (new Position(x, y), new List<Position> ());
				} 
				LogicBlock b = m_blocks [x, y];
				if (b == null) {
					continue;
				}
				if (b.color == TBlockColor.None) {
					continue;
				}
				if (b.special == TSpecialBlock.Rainbow) {
					continue;
				}
				if (b.special == TSpecialBlock.ColorBubble) {
					continue;
				}
				if (!b.SelectAble ()) {
					continue;
				}
				if (b.color == TBlockColor.Cyan) {
					continue;
				}
				allPositions.Add (new Position (x, y));
			}
		}
		// When there are three or fewer candidate pieces, all of them go to one randomly chosen
		// bottle. An empty m_jetMap here makes Next(0, 0) return 0, and indexing the empty key
		// list throws.
		if (allPositions.Count <= 3) { // total block is le than 3, so random treat one.
			List<Position> bottles = m_jetMap.Keys.ToList ();
			m_jetMap [bottles[m_gameSeed.Next (0, bottles.Count)]] = allPositions;
		} else {
			// Each bottle fills to three from the pool in turn, and the filling stops once the
			// pool is empty. Example: 2 bottles and 7 candidates give each bottle 3 and leave 1
			// untouched.
			foreach (Position keyPos in m_jetMap.Keys) {
				while (m_jetMap[keyPos].Count < 3) {
					// When the pool cannot bring the bottle to three, the bottle takes everything
					// that is left.
					if (allPositions.Count + m_jetMap [keyPos].Count < 3) {
						m_jetMap [keyPos].AddRange (allPositions);
						allPositions.Clear ();
						break;
					}

					// A round makes at most as many random draws as the pool holds and skips
					// repeats, so it can end short of three; the while loop then runs another
					// round.
					for (int i = 0; i < allPositions.Count; i++) {
						int index = m_gameSeed.Next (0, allPositions.Count);
						if (!m_jetMap[keyPos].Contains(allPositions[index])) {
							m_jetMap [keyPos].Add (allPositions [index]);
						}
						if (m_jetMap [keyPos].Count == 3) {
							break;
						}
					}

					// Chosen cells leave the pool; removing cells from earlier rounds that are
					// already gone does nothing.
					for(int i = 0; i < m_jetMap[keyPos].Count; i ++){
						allPositions.Remove (m_jetMap [keyPos] [i]);

					}
				}
				if (allPositions.Count == 0) {
					break;
				}
			}
		}

		// A bottle with an empty list, including the one chosen when there are no candidates,
		// changes nothing and keeps hp 0.
		foreach (Position keyPos in m_jetMap.Keys) {
			if (m_jetMap [keyPos].Count > 0) {
				List<Position> value = m_jetMap [keyPos];
				for (int i = 0; i < value.Count; i++) {
					m_blocks[value [i].x, value[i].y].color = m_gridDatas[keyPos.x, keyPos.y].gridColor;
					m_blocks[value [i].x, value[i].y].IsJetBlock = true;
					SetIdleStateEatPos (value [i]);
					DropingBlockCount ++;
				}
				jetted = true;
				m_gridDatas [keyPos.x, keyPos.y].hp = 3;
			}
		}
		return jetted;
	}

	/// <summary>
	/// Grows chocolate into one cell per call. It collects the neighbours of chocolate and
	/// chocolate machine cells that are reachable (on the board, no rope, uncaged) and hold a
	/// coloured block. Normal and TimeBomb blocks are preferred over other specials.
	/// </summary>
	void GenChocolate () {
		m_needGrowChocolate = false;
		PlayingStageData.CalcChocoCount ();
		List<Position> reachableItems = new List<Position>();
		List<Position> specialItems = new List<Position> ();
		Dictionary<int, int> parentID = new Dictionary<int, int> ();
		Position posTemp = Position.UnAvailablePos;
		for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++) {
			for (int yloop = GameLogic.BlockYStart; yloop <= GameLogic.BlockYEnd; yloop++) {
				if (PlayingStageData.CheckFlag (x, yloop, GridFlag.Chocolate) || PlayingStageData.CheckFlag (x, yloop, GridFlag.ChocolateMachine)) {
					for (var i = 0; i < 4; i++) {
						TDirection di = (TDirection)(i%4);
						posTemp = GameLogic.GoTo (new Position(x, yloop), di, 1);

						if (!CheckPosAvailable (posTemp)) {
							continue;
						} 
						if (HasRopes (x, yloop, di)) {
							continue;
						}
						if (PlayingStageData.CheckFlag (posTemp.x, posTemp.y, GridFlag.Cage)) {
							continue;
						}
						LogicBlock b = m_blocks [posTemp.x, posTemp.y];
						if (b == null) {
							continue;
						} else if (b.color == TBlockColor.None) {
							continue;
						} else if (b.special == TSpecialBlock.Normal || b.special == TSpecialBlock.TimeBomb) {
							// A cell is listed once, under the first chocolate cell that reached
							// it, so parentID.Add never repeats a key.
							if (!reachableItems.Contains (posTemp)) {
								reachableItems.Add (posTemp);
								parentID.Add (posTemp.ToInt (), Position.ToInt (x, yloop));
							}
						} else if (!specialItems.Contains (posTemp)) {
							specialItems.Add (posTemp);
							parentID.Add (posTemp.ToInt (), Position.ToInt (x, yloop));
						}  
					}
				}
			}
		}
		if (reachableItems.Count > 0 || specialItems.Count > 0) {
			if (reachableItems.Count > 0) {
				posTemp = reachableItems [m_gameSeed.Next (0, reachableItems.Count)];
			} else {
				posTemp = specialItems [m_gameSeed.Next (0, specialItems.Count)];
			}

			// The parent decides whether the machine cell is refreshed as the source; otherwise
			// m_chocolateMachinePos is cleared.
			Position posParent = Position.CreatePosition(parentID[posTemp.ToInt()]);
			// The block is freed and GenerateCap is switched to NotGenerateCap, so the new
			// chocolate cell receives no falling blocks.
			MakeBlockFree (posTemp.x, posTemp.y);
			PlayingStageData.AddFlag (posTemp.x, posTemp.y, GridFlag.Chocolate);
			PlayingStageData.ClearFlag (posTemp.x, posTemp.y, GridFlag.GenerateCap);
			PlayingStageData.AddFlag (posTemp.x, posTemp.y, GridFlag.NotGenerateCap);

			m_chocolateGrowPos = posTemp;
			RefreshGridData (posTemp.x, posTemp.y);
			if (PlayingStageData.CheckFlag (posParent.x, posParent.y, GridFlag.ChocolateMachine)) {
				m_chocolateMachinePos = posParent;
				RefreshGridData (posParent.x, posParent.y);
			} else {
				m_chocolateMachinePos = Position.UnAvailablePos;
			}

			// Counts every cell grown this way.
			PlayingStageData.SelfGrowBlockCount ++;
		}
 	
	}

}
