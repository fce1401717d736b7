using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The board's job through the host: stage 1 entered from the map and played with drag.</summary>
    public class BoardJobTest
    {
        [Fact]
        public void AStageFromTheMapIsPlayedByDragging()
        {
            var run = HostRun.Start(HostRun.NewDataFolder(), LevelTests.Script(LevelTests.PlayStage1, "frames 100", "tree UIGameHead",
                "drag 40 848 110 848", "frames 50", "tree UIGameHead", "tree Blocks",
                "drag 320 638 320 568", "frames 100", "tree UIGameHead", "tree Blocks", "quit"));

            // Before the swaps, after the swap that makes no line, after the line.
            var parts = run.Output.Split("dragged");
            Assert.Equal(3, parts.Length);
            Assert.Contains("clicked NGUIRootUI/CenterAnchor/UIStageInfo/StageBoard/PlayBtn", parts[0]);
            Assert.Contains("MoveStep (0,0) label=\"20\"", parts[0]);
            Assert.Contains("Collect0Num (0,0) label=\"9\"", parts[0]);

            // (0,0) and (1,0) make no line: they are back in place and no step is used.
            Assert.Contains("MoveStep (0,0) label=\"20\"", parts[1]);
            Assert.Contains("Block0_0 (-280,280) sprite=Block1", parts[1]);
            Assert.Contains("Block1_0 (-210,280) sprite=Block2", parts[1]);

            // The red line in row 4 is eaten (three reds collected), the board is full again, a step is used.
            Assert.Contains("MoveStep (0,0) label=\"19\"", parts[2]);
            Assert.Contains("Collect0Num (0,0) label=\"6\"", parts[2]);
            Assert.Equal(81, Regex.Matches(parts[2], @"Block\d_\d \S+ sprite=Block").Count);
            Assert.DoesNotContain("Exception", run.Errors);
        }
    }

    /// <summary>
    /// The board's rules on small stages of their own (Stages/*.txt, read by StageData.Parse), each
    /// played as the Game state plays a stage it is given, and left for the map after the test.
    /// </summary>
    [Collection("Game")]
    public class BoardTests : IDisposable
    {
        readonly GameFixture m_game;

        public BoardTests(GameFixture game)
        {
            m_game = game;
        }

        static GameLogic Logic
        {
            get { return GameLogic.Singleton; }
        }

        /// <summary>Starts the stage file's level and runs it until the player may swap.</summary>
        void Enter(string stageName)
        {
            Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
            var stage = StageData.CreateStageData();
            stage.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Stages", stageName + ".txt")));
            GlobalVars.CurStageData = stage;
            GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
            BaseApplication.BaseSingleton.ChangeState((int)StateEnum.Game);
            m_game.Print(LevelTests.EndTalk);
            for (int i = 0; i < 500 && Logic.GetGameFlow() != TGameFlow.EGameState_Playing; i++)
            {
                m_game.Frames(1);
            }
            Assert.Equal(TGameFlow.EGameState_Playing, Logic.GetGameFlow());
        }

        /// <summary>Leaves the level for the map at once, as the game does when a level must end.</summary>
        public void Dispose()
        {
            if (BaseApplication.BaseSingleton.CurStateEnum != StateEnum.Game)
            {
                return;
            }
            GameState.Instance.PopUpQuitGameUI(false);
            for (int i = 0; i < 500 && BaseApplication.BaseSingleton.CurStateEnum != StateEnum.Login; i++)
            {
                m_game.Frames(1);
            }
            m_game.Frames(20);
            Assert.Null(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow());
        }

        /// <summary>Drags from one cell to another (the same cell: a touch), then lets the board settle.</summary>
        void Swap(int x0, int y0, int x1, int y1, int frames = 100)
        {
            m_game.Do("drag " + (40 + 70 * x0) + " " + (848 - 70 * y0) + " " + (40 + 70 * x1) + " " + (848 - 70 * y1));
            m_game.Frames(frames);
        }

        /// <summary>Chooses an in-level item on the bottom window, one given to the player first.</summary>
        static void Choose(PurchasedItem item)
        {
            GameUserItemManager.Instance.AddItem(item, 1);
            UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ChooseUseItem(item);
        }

        /// <summary>The sprites of the blocks shown on the board, by cell (null for none).</summary>
        static string[,] Blocks()
        {
            var blocks = new string[9, 9];
            Transform root = Logic.transform.Find("Board/Blocks");
            for (int i = 0; i < root.childCount; i++)
            {
                Transform node = root.GetChild(i);
                if (node.gameObject.activeSelf)
                {
                    string[] cell = node.name.Substring("Block".Length).Split('_');
                    blocks[int.Parse(cell[0]), int.Parse(cell[1])] = node.GetComponent<UISprite>().spriteName;
                }
            }
            return blocks;
        }

        static int Count(string sprite)
        {
            return Blocks().Cast<string>().Count(s => s == sprite);
        }

        /// <summary>A cell's node: its ground sprite, or Layer2 / FlowerBg / BigGrid below it ("" for hidden).</summary>
        static string Cell(int x, int y, string part = null)
        {
            Transform node = Logic.transform.Find("Board/GridBack/Grid" + x + "_" + y);
            if (part != null)
            {
                node = node.Find(part);
            }
            return node.gameObject.activeSelf ? node.GetComponent<UISprite>().spriteName : "";
        }

        static int CountLayer(string sprite)
        {
            int count = 0;
            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 9; y++)
                {
                    count += Cell(x, y) != "" && Cell(x, y, "Layer2") == sprite ? 1 : 0;
                }
            }
            return count;
        }

        /// <summary>The jelly on the board, a row a line: ' ' no cell, 'j' jelly, 'o' none.</summary>
        static string[] JellyMap()
        {
            var rows = new string[9];
            for (int y = 0; y < 9; y++)
            {
                var row = new char[9];
                for (int x = 0; x < 9; x++)
                {
                    string ground = Cell(x, y);
                    row[x] = ground == "" ? ' ' : ground == "Jelly" ? 'j' : 'o';
                }
                rows[y] = new string(row);
            }
            return rows;
        }

        /// <summary>The countdown a time bomb shows (blocks no longer on the board keep their last cell's name, hidden).</summary>
        static string TimeBombCount(int x, int y)
        {
            Transform root = Logic.transform.Find("Board/Blocks");
            for (int i = 0; i < root.childCount; i++)
            {
                Transform node = root.GetChild(i);
                if (node.gameObject.activeSelf && node.name == "Block" + x + "_" + y)
                {
                    return node.Find("Count").GetComponent<UILabel>().text;
                }
            }
            return null;
        }

        /// <summary>The blocks playing an animation (the hint, once the board has rested), by node name.</summary>
        static string Playing()
        {
            Transform root = Logic.transform.Find("Board/Blocks");
            return string.Join(" ", Enumerable.Range(0, root.childCount).Select(root.GetChild)
                .Where(n => n.gameObject.activeSelf && n.GetComponent<Animation>().isPlaying).Select(n => n.name).OrderBy(n => n));
        }

        [Fact]
        public void MatchesMakeTheSpecialOfTheirShape()
        {
            Enter("Shapes");

            Swap(8, 4, 8, 3);
            Assert.Null(Blocks()[6, 3]);
            Assert.Null(Blocks()[7, 3]);
            Assert.Null(Blocks()[8, 3]);

            Swap(2, 1, 2, 0);
            Assert.Equal("Line1_0", Blocks()[2, 0]);
            Assert.Null(Blocks()[0, 0]);
            Assert.Null(Blocks()[3, 0]);

            Swap(2, 4, 2, 3);
            Assert.Equal("Rainbow", Blocks()[2, 3]);
            Assert.Null(Blocks()[0, 3]);

            // The L's corner becomes the bomb, which falls into the column's eaten cells.
            Swap(3, 6, 2, 6);
            Assert.Equal("Bomb1", Blocks()[2, 8]);
            Assert.Null(Blocks()[0, 6]);

            Swap(4, 7, 5, 7);
            Assert.Equal("XBomb2", Blocks()[5, 8]);
            Assert.Null(Blocks()[7, 7]);

            Swap(7, 1, 6, 1);
            Assert.Equal("FlyBomb3", Blocks()[6, 1]);
            Assert.Null(Blocks()[5, 0]);
            Assert.Null(Blocks()[5, 1]);

            Assert.Equal(14, Logic.PlayingStageData.StepLimit);
        }

        public static TheoryData<string, int, int, int, int, string[]> SpecialAreas = new TheoryData<string, int, int, int, int, string[]>
        {
            // Two line bombs swapped: the row and the column of the one moved onto.
            { "LineBombs", 5, 4, 4, 4, new[]
            {
                "    o    ",
                "    o    ",
                "    o    ",
                "   joj   ",
                "ooooooooo",
                "   joj   ",
                "    o    ",
                "    o    ",
                "    o    ",
            } },
            // A bomb in a line: every cell up to two steps away.
            { "Bomb", 6, 5, 6, 4, new[]
            {
                "         ",
                "    j    ",
                "   joj   ",
                "  joooj  ",
                " joooooj ",
                "  joooj  ",
                "   joj   ",
                "    j    ",
                "         ",
            } },
        };

        [Theory]
        [MemberData(nameof(SpecialAreas))]
        public void SpecialsClearTheCellsTheirKindReaches(string stage, int x0, int y0, int x1, int y1, string[] jelly)
        {
            Enter(stage);
            Swap(x0, y0, x1, y1, 200);

            Assert.Equal(jelly, JellyMap());
        }

        [Fact]
        public void ARainbowSwappedWithAPieceEatsEveryPieceOfItsColour()
        {
            Enter("RainbowPiece");
            Swap(4, 0, 5, 0, 200);

            // Goals count what was eaten: the four reds, nothing else.
            Assert.Equal(new[] { 4, 0, 0, 0 }, Logic.PlayingStageData.CollectCount);
        }

        [Fact]
        public void TwoRainbowsSwappedClearTheWholeBoard()
        {
            Enter("Rainbows");
            Swap(4, 0, 3, 0, 250);

            Assert.Equal(0, Blocks().Cast<string>().Count(s => s != null));
            Assert.Equal(19, Logic.PlayingStageData.StepLimit);
        }

        [Fact]
        public void BlocksFallIntoTheGapsThroughPortalsAndNewOnesDropIn()
        {
            Enter("Falling");
            Swap(4, 8, 3, 8, 150);

            // Row 8 of columns 1 to 3 is eaten; the columns move down one cell, column 2 across
            // its gap through the portal from (2,3) to (2,5), and the top row gets new blocks.
            string[,] blocks = Blocks();
            Assert.Equal(new[] { "Block1", "Block3", "Block5", "Block2", "Block4", "Block1", "Block3", "Block5" },
                Enumerable.Range(1, 8).Select(y => blocks[1, y]));
            Assert.Equal(new[] { "Block2", "Block4", "Block1", null, "Block3", "Block5", "Block2", "Block4" },
                Enumerable.Range(1, 8).Select(y => blocks[2, y]));
            Assert.NotNull(blocks[1, 0]);
            Assert.NotNull(blocks[2, 0]);
            Assert.NotNull(blocks[3, 0]);
        }

        [Fact]
        public void GroundsUnderAndBesideAMatchReact()
        {
            Enter("Grounds");
            Swap(3, 3, 3, 2, 150);

            Assert.Equal("Grid", Cell(2, 2));
            Assert.Equal("Jelly", Cell(3, 2));
            Assert.Equal("Stone", Cell(2, 1, "Layer2"));
            Assert.Equal("", Cell(3, 1, "Layer2"));
            Assert.Equal("", Cell(4, 1, "BigGrid"));
            Assert.Equal("Flower2", Cell(1, 2, "FlowerBg"));
            Assert.Equal("Bottle1_2", Cell(5, 2, "Layer2"));
        }

        [Fact]
        public void PiecesBesideAndInAMatchReact()
        {
            Enter("Pieces");
            Swap(3, 2, 3, 1);
            Swap(4, 5, 4, 4);

            string[,] blocks = Blocks();
            Assert.Equal("Jelly", Cell(1, 1));
            Assert.Null(blocks[1, 1]);
            Assert.Equal("Syrup1", blocks[5, 1]);
            Assert.StartsWith("Block", blocks[2, 2]);
            Assert.StartsWith("Bomb", blocks[4, 1]);
            // The caged piece stays, without its cage.
            Assert.Equal("Block4", blocks[2, 4]);
            Assert.Equal("", Cell(2, 4, "Layer2"));
        }

        [Fact]
        public void ANutThatReachesAFruitExitIsCollected()
        {
            Enter("Nut");
            Swap(2, 8, 1, 8, 150);

            Assert.Equal(1, Logic.PlayingStageData.CollectCount[0]);
            Assert.Equal(0, Count("Nut1"));
        }

        [Fact]
        public void AfterAStepChocolateGrowsVirusSpreadsAndTimeBombsCountDown()
        {
            Enter("TurnEnd");
            Swap(2, 7, 2, 6, 150);

            Assert.Equal(2, CountLayer("Chocolate"));
            Assert.Equal(2, Count("Virus"));
            Assert.Equal("4", TimeBombCount(8, 0));
        }

        [Fact]
        public void TheLevelIsWonWhenItsGoalsAreMet()
        {
            Enter("Win");
            Swap(2, 1, 2, 0, 60);

            Assert.Equal(TGameFailReason.Success, Logic.GetFailReason());
            Assert.NotEqual(TGameFlow.EGameState_Playing, Logic.GetGameFlow());
        }

        [Fact]
        public void TheLevelIsLostWhenTheStepsRunOut()
        {
            Enter("OutOfSteps");
            Swap(2, 1, 2, 0);

            Assert.Equal(TGameFailReason.StepLimit, Logic.GetFailReason());
            Assert.IsType<UIGameEnd>(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow());
        }

        [Fact]
        public void TheLevelIsLostWhenATimeBombGoesOff()
        {
            Enter("TimeBombLoss");
            Swap(2, 1, 2, 0);

            Assert.Equal(TGameFailReason.TimeBombIsBombed, Logic.GetFailReason());
            Assert.IsType<UIGameEnd>(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow());
        }

        [Fact]
        public void PreGameItemsAreAppliedAtTheStartAndCleared()
        {
            var items = GameUserItemManager.Instance;
            int steps = items.GetItemCount(PurchasedItem.ItemPreGame_PlusStep);
            int bombs = items.GetItemCount(PurchasedItem.ItemPreGame_AddBomb);
            int rainbows = items.GetItemCount(PurchasedItem.ItemPreGame_AddEatColor);
            items.AddItem(PurchasedItem.ItemPreGame_PlusStep, 1);
            items.AddItem(PurchasedItem.ItemPreGame_AddBomb, 1);
            GlobalVars.StartStageItem[0] = PurchasedItem.ItemPreGame_PlusStep;
            GlobalVars.StartStageItem[2] = PurchasedItem.ItemPreGame_AddBomb;
            GlobalVars.FreeStartStageItem = PurchasedItem.ItemPreGame_AddEatColor;

            Enter("Items");

            Assert.Equal(23, Logic.PlayingStageData.StepLimit);
            Assert.Equal(1, Blocks().Cast<string>().Count(s => s != null && s.StartsWith("Bomb")));
            Assert.Equal(1, Count("Rainbow"));
            // The chosen ones are used from the bag, the free one is not.
            Assert.Equal(steps, items.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
            Assert.Equal(bombs, items.GetItemCount(PurchasedItem.ItemPreGame_AddBomb));
            Assert.Equal(rainbows, items.GetItemCount(PurchasedItem.ItemPreGame_AddEatColor));
            Assert.All(GlobalVars.StartStageItem, item => Assert.Equal(PurchasedItem.None, item));
            Assert.Equal(PurchasedItem.None, GlobalVars.FreeStartStageItem);
        }

        [Fact]
        public void InLevelItemsWorkOnTheNextTouchWithoutAStep()
        {
            var items = GameUserItemManager.Instance;
            var used = new[] { PurchasedItem.ItemInGame_Hammer, PurchasedItem.ItemInGame_Rainbow, PurchasedItem.ItemInGame_Exchange, PurchasedItem.ItemInGame_Resort };
            int[] before = used.Select(items.GetItemCount).ToArray();
            Enter("Items");

            Choose(PurchasedItem.ItemInGame_Hammer);
            Swap(0, 0, 0, 0);
            Assert.Null(Blocks()[0, 0]);

            Choose(PurchasedItem.ItemInGame_Rainbow);
            Swap(1, 0, 1, 0);
            Assert.Equal("Rainbow", Blocks()[1, 0]);

            // (2,0) and (3,0) make no line, and stay swapped.
            Choose(PurchasedItem.ItemInGame_Exchange);
            Swap(2, 0, 3, 0);
            Assert.Equal("Block4", Blocks()[2, 0]);
            Assert.Equal("Block3", Blocks()[3, 0]);

            string[,] unshuffled = Blocks();
            Choose(PurchasedItem.ItemInGame_Resort);
            Swap(4, 4, 4, 4);
            string[,] shuffled = Blocks();
            Assert.NotEqual(unshuffled.Cast<string>(), shuffled.Cast<string>());
            Assert.Equal(unshuffled.Cast<string>().OrderBy(s => s), shuffled.Cast<string>().OrderBy(s => s));

            Assert.Equal(20, Logic.PlayingStageData.StepLimit);
            Assert.Equal(before, used.Select(items.GetItemCount).ToArray());
            Assert.Equal(PurchasedItem.None, UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ChosenItem);
        }

        [Fact]
        public void StopperItemsHoldTheChocolateAndTheTimeBombsForAStep()
        {
            Enter("TurnEnd");
            Choose(PurchasedItem.ItemInGame_ChocoStoper);
            Swap(2, 0, 2, 0, 10);
            Choose(PurchasedItem.ItemInGame_TimeStoper);
            Swap(2, 0, 2, 0, 10);
            Swap(2, 7, 2, 6, 150);

            Assert.Equal(19, Logic.PlayingStageData.StepLimit);
            Assert.Equal(1, CountLayer("Chocolate"));
            Assert.Equal("5", TimeBombCount(8, 0));
        }

        [Fact]
        public void AJetBottleFiresOnTheLastThreePieces()
        {
            Enter("Jet");
            foreach (var cell in new[] { (0, 1), (2, 1), (1, 2) })
            {
                Choose(PurchasedItem.ItemInGame_Hammer);
                Swap(cell.Item1, cell.Item2, cell.Item1, cell.Item2);
            }

            // The three pieces left take the bottle's red, and the bottle fills again.
            string[,] blocks = Blocks();
            Assert.Equal(new[] { "Block1", "Block1", "Block1" }, new[] { blocks[4, 4], blocks[6, 4], blocks[4, 6] });
            Assert.Equal("Bottle1_3", Cell(1, 1, "Layer2"));
        }

        [Fact]
        public void ASuperVirusWithNoPieceLeftToJumpToStays()
        {
            Enter("SuperVirus");
            int exceptions = Engine.ExceptionCount;
            Swap(2, 0, 2, 1, 150);

            // The turn ends, and with no move left the level is lost.
            Assert.Equal(exceptions, Engine.ExceptionCount);
            Assert.Equal("SuperVirus2", Blocks()[8, 5]);
            Assert.Equal(TGameFailReason.CanNotRestore, Logic.GetFailReason());
        }

        [Fact]
        public void ABrokenSyrupSpreadsSingleJellyAlongItsRow()
        {
            Enter("SyrupCross");
            Swap(0, 2, 1, 2);
            Choose(PurchasedItem.ItemInGame_Hammer);
            Swap(2, 2, 2, 2);

            // Its own cell is on its row and on its column, and takes one jelly too.
            Assert.Equal("jjjjj    ", JellyMap()[2]);
        }

        [Fact]
        public void WithoutGoalsTheHintShowsTheLongestLine()
        {
            Enter("Hint");
            m_game.Frames(50);
            for (int i = 0; i < 400 && Playing() == ""; i++)
            {
                m_game.Frames(1);
            }

            // Not the line of three that the first swap the goal estimate meets makes.
            Assert.Equal("Block3_3 Block3_4", Playing());
        }
    }
}
