using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Before and after a level, through the host: stage info, the level's windows, quitting and
    /// retrying, winning, and the hearts.
    /// </summary>
    public class LevelTests
    {
        /// <summary>Taps through stage 1's opening talk: each line is finished, then passed.</summary>
        internal static readonly string[] EndTalk = { "frames 30", "click UIDialog/Dialog", "click UIDialog/Dialog", "click UIDialog/Dialog", "click UIDialog/Dialog" };
        internal static readonly string[] PlayStage1 = Script("frames 100", "click Stage1", "frames 30", "click PlayBtn", EndTalk, "frames 100");

        [Fact]
        public void StageInfoShowsTheStageClosesAndPlaySpendsAHeartToStartTheLevel()
        {
            var data = HostRun.NewDataFolder();
            var run = HostRun.Start(data, Script("frames 100", "click Stage1", "frames 30", "tree UIStageInfo",
                "click CloseBtn", "frames 30", "click PlayBtn",
                "click Stage1", "frames 30", "click PlayBtn", EndTalk, "frames 10", "tree UIStageTarget",
                "frames 100", "tree NGUIRootGameArea", "quit"));

            Assert.Contains("StageLabel (0,0) label=\"Level 1\"", run.Output);
            Assert.Contains("TargetItem1 (0,0) sprite=Block1", run.Output);
            Assert.Contains("Item3Btn", run.Output);
            Assert.Contains("no active node PlayBtn", run.Output);
            Assert.Contains("Target1Num (0,0) label=\"9\"", run.Output);
            Assert.Contains("MoveStep (0,0) label=\"20\"", run.Output);
            Assert.Contains("Collect0Num (0,0) label=\"9\"", run.Output);
            Assert.Contains("Block4_4 (0,0) sprite=Block3", run.Output);
            Assert.Contains("ItemInGame_Rainbow", run.Output);
            Assert.Equal("4", HostRun.Saved(data, "HeartCount"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void Stage1TalksBeforeItStartsLineByLineAtEachTap()
        {
            var run = HostRun.Start(HostRun.NewDataFolder(), "frames 100", "click Stage1", "frames 30", "click PlayBtn", "frames 30",
                "tree UIDialog", "click UIDialog/Dialog", "tree UIDialog", "click UIDialog/Dialog", "frames 10", "tree UIDialog", "click UIDialog/Dialog",
                "tree NGUIRootGameArea", "click UIDialog/Dialog", "frames 50", "tree UIGameHead", "quit");

            var taps = run.Output.Split("clicked NGUIRootUI/CenterAnchor/UIDialog/Dialog");
            Assert.Contains("DialogImg (0,0) sprite=StoryHead1", taps[0]);
            Assert.DoesNotContain("DialogContent (0,0) label=\"Hello! The candy shop is empty and the sweets are all mixed up.\"", taps[0]);
            // The first tap shows all of the line being typed; the next one goes on to the next line.
            Assert.Contains("DialogContent (0,0) label=\"Hello! The candy shop is empty and the sweets are all mixed up.\"", taps[1]);
            Assert.Contains("DialogContent (0,0) label=\"Help", taps[2]);
            Assert.DoesNotContain("UIGameHead", taps[3]);
            Assert.Contains("MoveStep (0,0) label=\"20\"", taps[4]);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void Stage1GuidanceShowsItsStepsOneATapOnceForGood()
        {
            var data = HostRun.NewDataFolder();
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "i\tStarterStep_FinishComic\t1\n");
            var run = HostRun.Start(data, Script(PlayStage1, "tree UIFTUE", "click UIFTUE/Mask", "tree UIFTUE",
                "click UIFTUE/Mask", "frames 10", "tree UIFTUE", "quit"));

            var steps = run.Output.Split("clicked NGUIRootUI/CenterAnchor/UIFTUE/Mask");
            Assert.Contains("DialogContent (0,0) label=\"Swap two pieces to make a line of three.\"", steps[0]);
            Assert.Contains("DialogContent (0,0) label=\"Reach the target before the moves run out!\"", steps[1]);
            Assert.DoesNotContain("UIFTUE", steps[2]);
            Assert.Equal("1", HostRun.Saved(data, "StageFTUEFinished"));

            var again = HostRun.Start(data, Script(PlayStage1, "tree UIFTUE", "quit"));
            Assert.DoesNotContain("UIFTUE", again.Output);
        }

        [Fact]
        public void QuitWindowResumesOrQuitsToTheRetryWindowWhichPlaysAgain()
        {
            var data = HostRun.NewDataFolder();
            var run = HostRun.Start(data, Script(PlayStage1,
                "click MainBtn", "click OutBtn1", "frames 30", "tree UIQuitGame", "click GoBackBtn", "frames 30",
                "drag 320 638 320 568", "frames 100", "tree UIGameHead",
                "click MainBtn", "click OutBtn1", "frames 30", "click QuitBtn", "wait 2", "tree UIRetry",
                "click RetryBtn", "frames 30", "click PlayBtn", EndTalk, "frames 100", "tree MoveStep", "quit"));

            Assert.Contains("LevelBoardText (0,0) label=\"Level 1\"", run.Output);
            // Back in the level, a swap counts a step and the red it took.
            Assert.Contains("MoveStep (0,0) label=\"19\"", run.Output);
            Assert.Contains("Collect0Num (0,0) label=\"6\"", run.Output);
            int failed = run.Output.IndexOf("ResultLabel (0,0) label=\"Level failed\"", StringComparison.Ordinal);
            Assert.True(failed > 0);
            // Retry opened the stage info, whose Play starts the level again in place.
            Assert.True(run.Output.LastIndexOf("MoveStep (0,0) label=\"20\"", StringComparison.Ordinal) > failed);
            Assert.Matches("\"1\":\\{[^}]*\"QuitCount\":1,\"QuitStep\":1", HostRun.Saved(data, "GameStatistics"));
            Assert.Equal("3", HostRun.Saved(data, "HeartCount"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void TheHeadCountsUpToTheScoreTheRetryWindowShows()
        {
            var run = HostRun.Start(HostRun.NewDataFolder(), Script(PlayStage1, "drag 320 638 320 568", "wait 10", "tree ScoreNumber",
                "click MainBtn", "click OutBtn1", "frames 30", "click QuitBtn", "wait 2", "tree ScoreLabel", "quit"));

            var score = Regex.Match(run.Output, "Score: (\\d+)").Groups[1].Value;
            Assert.Contains("ScoreNumber (0,0) label=\"" + score + "\"", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void AWinKeepsTheStarsAndScoreAndOpensTheNextStageAfterARestart()
        {
            var data = HostRun.NewDataFolder();
            string score;
            using (var game = new HostSession(data))
            {
                game.Do(PlayStage1);
                var result = PlayToTheResult(game);
                Assert.Contains("ResultLabel (0,0) label=\"Level complete!\"", result);
                Assert.Contains("Star3 (0,0)", result);
                score = Regex.Match(result, "Score: (\\d+)").Groups[1].Value;
                Assert.DoesNotContain("Exception", game.Quit());
            }
            Assert.StartsWith("3,0,", HostRun.Saved(data, "StageStars"));
            Assert.StartsWith(score + ",0,", HostRun.Saved(data, "StageScores"));
            Assert.Equal("1", HostRun.Saved(data, "NeedMoveHeadToNextStage"));

            var run = HostRun.Start(data, "frames 100", "click StartBtn", "frames 200", "tree Stages",
                "click Stage1", "frames 50", "tree UIStageInfo", "quit");
            Assert.Contains("Point (0,0) sprite=MapPointStar3", run.Output);
            Assert.Matches("Stage2 .*\\s+Point \\(0,0\\) sprite=MapPointStar0\\s+Current", run.Output);
            Assert.Contains("Star3 (0,0)", run.Output);
            Assert.DoesNotContain("Horn1", run.Output);
            Assert.Equal("0", HostRun.Saved(data, "NeedMoveHeadToNextStage"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void HeartsComeBackOverTimeAndTheInfiniteHeartItemKeepsThem()
        {
            var data = DataWith("i\tHeartCount\t2",
                "s\tHeartTime\t" + DateTime.UtcNow.AddMinutes(-65).Ticks,
                "s\tUserItems\t[{\"Item\":\"Item_InfiniteHeart\",\"Count\":1,\"Type\":\"Time\",\"EndTime\":\"2099-01-01T00:00:00Z\"}]");
            var run = HostRun.Start(data, Script("frames 100", "tree HeartBoard", PlayStage1, "tree MoveStep", "quit"));

            // 65 minutes bring two hearts back; the next is due in the 25 minutes left.
            Assert.Contains("HeartCount (0,0) label=\"4\"", run.Output);
            Assert.Matches("HeartTime \\(0,0\\) label=\"2[45]:\\d\\d\"", run.Output);
            Assert.Contains("MoveStep (0,0) label=\"20\"", run.Output);
            Assert.Equal("4", HostRun.Saved(data, "HeartCount"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void RetryWithoutHeartsOpensTheNoMoreHeartsWindow()
        {
            var data = DataWith("i\tHeartCount\t1");
            var run = HostRun.Start(data, Script(PlayStage1,
                "click MainBtn", "click OutBtn1", "frames 30", "click QuitBtn", "wait 2",
                "click RetryBtn", "frames 30", "tree NGUIRootUI", "quit"));

            Assert.Contains("UINoMoreHearts", run.Output);
            Assert.DoesNotContain("UIStageInfo (0,0)", run.Output);
            Assert.Equal("0", HostRun.Saved(data, "HeartCount"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        /// <summary>A host script of the commands and command lists given.</summary>
        internal static string[] Script(params object[] parts)
        {
            return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        }

        /// <summary>A data folder whose save holds the given PlayerPrefs lines.</summary>
        static string DataWith(params string[] lines)
        {
            var data = HostRun.NewDataFolder();
            File.AppendAllLines(Path.Combine(data, "PlayerPrefs.txt"), lines);
            return data;
        }

        /// <summary>
        /// Makes lines of red, the goal of stage 1, until the result window shows; returns what the
        /// level printed on the way (its notices) and the result window.
        /// </summary>
        internal static string PlayToTheResult(HostSession game)
        {
            var printed = new StringBuilder();
            for (int turn = 0; turn < 40; turn++)
            {
                var output = game.Do(FindSwap(game.Do("tree Blocks"), true) ?? "wait 1", "frames 150", "tree UIInGameNotice", "tree UIRetry");
                printed.Append(output);
                if (output.Contains("UIRetry"))
                {
                    return printed.ToString();
                }
            }
            Assert.Fail("no result window");
            return null;
        }

        /// <summary>
        /// A drag that swaps two plain blocks of the printed board into a line: one of red (Block1)
        /// when red, the lowest first (its fall may make more), else one of another colour, the
        /// highest first; any line when there is none such; null when there is none. Cells are 70 px apart, the board's centre at
        /// the screen's (320, 568), y up.
        /// </summary>
        internal static string FindSwap(string tree, bool red)
        {
            var board = new int[11, 11];
            foreach (Match m in Regex.Matches(tree, "Block\\d+_\\d+ \\((-?\\d+),(-?\\d+)\\) sprite=Block(\\d)\\s*$", RegexOptions.Multiline))
            {
                int x = int.Parse(m.Groups[1].Value), y = int.Parse(m.Groups[2].Value);
                if (x % 70 == 0 && y % 70 == 0 && Math.Abs(x) <= 280 && Math.Abs(y) <= 280)
                {
                    board[x / 70 + 5, 5 - y / 70] = m.Groups[3].Value[0] - '0';
                }
            }
            string any = null;
            for (int row = 0; row < 9; row++)
            {
                int y = red ? 9 - row : 1 + row;
                for (int x = 1; x <= 9; x++)
                {
                    for (int down = 0; down < 2; down++)
                    {
                        int x2 = x + 1 - down, y2 = y + down;
                        if (board[x, y] == 0 || board[x2, y2] == 0)
                        {
                            continue;
                        }
                        Swap(board, x, y, x2, y2);
                        int a = Line(board, x, y), b = Line(board, x2, y2);
                        Swap(board, x, y, x2, y2);
                        if (a + b == 0)
                        {
                            continue;
                        }
                        string drag = string.Format("drag {0} {1} {2} {3}", 320 + (x - 5) * 70, 568 + (5 - y) * 70, 320 + (x2 - 5) * 70, 568 + (5 - y2) * 70);
                        if ((a == 1 || b == 1) == red)
                        {
                            return drag;
                        }
                        any = any ?? drag;
                    }
                }
            }
            return any;
        }

        static void Swap(int[,] board, int x, int y, int x2, int y2)
        {
            int c = board[x, y];
            board[x, y] = board[x2, y2];
            board[x2, y2] = c;
        }

        /// <summary>The colour of the line of three or more through the cell, or 0.</summary>
        static int Line(int[,] board, int x, int y)
        {
            int c = board[x, y];
            if (c == 0)
            {
                return 0;
            }
            int across = 1, up = 1;
            for (int i = x - 1; board[i, y] == c; i--) across++;
            for (int i = x + 1; board[i, y] == c; i++) across++;
            for (int j = y - 1; board[x, j] == c; j--) up++;
            for (int j = y + 1; board[x, j] == c; j++) up++;
            return across >= 3 || up >= 3 ? c : 0;
        }
    }

    /// <summary>
    /// The lost end of a level, in the game shared by the "Game" collection, where the steps left
    /// can be set: out of moves, what going on costs by the reason and the continues taken, and
    /// the end that only lets the player give up. Each test plays stage 1 from no coins and goes
    /// back to the map; the coins are given back after.
    /// </summary>
    [Collection("Game")]
    public class LevelEndTests : IDisposable
    {
        readonly GameFixture m_game;
        readonly int m_coins = LocalUser.Current.Coins;

        public LevelEndTests(GameFixture game)
        {
            m_game = game;
            PaymentManager.GetInstance().ConsumeCoins(m_coins);
        }

        public void Dispose()
        {
            PaymentManager.GetInstance().ConsumeCoins(LocalUser.Current.Coins);
            PaymentManager.GetInstance().AddCoins(m_coins);
        }

        [Fact]
        public void OutOfMovesOffersToGoOnForCoinsOrToGiveUpForTheRetryWindow()
        {
            PlayStage1();
            // Three pieces short of the goal, so that giving up asks first.
            GameLogic.Singleton.PlayingStageData.CollectCount[0] = 6;
            var end = RunOutOfMoves();
            Assert.Contains("AlertInfo (0,0) label=\"Out of moves!\"", end);
            Assert.Contains("Item (0,0) sprite=ItemAfterGame_PlusStep", end);
            Assert.Contains("GoldNum (0,0) label=\"90\"", end);

            // No coins: the store opens on its coin tab, over the window.
            var store = Run("click PlayOnWithPayBtn", "frames 30", "tree UIStore");
            Assert.Contains("GoldItemTrans", store);
            Assert.DoesNotContain("GiftBagTrans", store);

            var confirm = Run("click UIStore/Body/Other/CloseBtn", "frames 30", "click GiveUpBtn", "frames 30", "tree UIGameEndConfirm");
            Assert.Contains("TargetLabel (0,0) label=\"仅剩 ", confirm);
            var retry = Run("click ConfirmBtn", "wait 2", "tree UIRetry", "click MapBtn", "frames 100");
            Assert.Contains("ResultLabel (0,0) label=\"Level failed\"", retry);
            AssertOnTheMap();
        }

        [Fact]
        public void GoingOnCostsByTheFailReasonMoreEachTimeAndGivesFiveSteps()
        {
            PaymentManager.GetInstance().AddCoins(90 + 173 + 180);
            PlayStage1();

            // A time bomb went off: 90 for more bomb turns.
            var end = FailWith(TGameFailReason.TimeBombIsBombed);
            Assert.Contains("Item (0,0) sprite=5MoreMoveBomb", end);
            Assert.Contains("GoldNum (0,0) label=\"90\"", end);
            Run("click PlayOnWithPayBtn", "frames 30");
            Assert.Equal(173 + 180, LocalUser.Current.Coins);

            // Bomb and steps both: 120, raised by 130/90 for the second continue.
            end = FailWith(TGameFailReason.StepLimitAndTimeBombIsBombed);
            Assert.Contains("BombAndStep", end);
            Assert.Contains("GoldNum (0,0) label=\"173\"", end);
            Run("click PlayOnWithPayBtn", "frames 30");
            Assert.Equal(180, LocalUser.Current.Coins);
            Assert.Equal(25, GameLogic.Singleton.PlayingStageData.StepLimit);

            // Out of moves: the third continue costs twice the 90, and the level goes on.
            end = RunOutOfMoves();
            Assert.Contains("GoldNum (0,0) label=\"180\"", end);
            var head = Run("click PlayOnWithPayBtn", "frames 30", "tree MoveStep");
            Assert.Contains("MoveStep (0,0) label=\"5\"", head);
            Assert.Equal(0, LocalUser.Current.Coins);
            Assert.Equal(TGameFlow.EGameState_Playing, GameLogic.Singleton.GetGameFlow());

            Run("click MainBtn", "click OutBtn1", "frames 30", "click QuitBtn", "wait 2", "click MapBtn", "frames 100");
            AssertOnTheMap();
        }

        [Fact]
        public void ALevelThatCannotGoOnOnlyOffersToGiveUp()
        {
            PlayStage1();
            var end = FailWith(TGameFailReason.CanNotRestore);
            Assert.Contains("UIGameEndSpecial", end);
            Assert.DoesNotContain("UIGameEnd (0,0)", end);

            var retry = Run("click UIGameEndSpecial/Board/GiveUpBtn", "wait 2", "tree UIRetry", "click MapBtn", "frames 100");
            Assert.Contains("ResultLabel (0,0) label=\"Level failed\"", retry);
            AssertOnTheMap();
        }

        void PlayStage1()
        {
            HeartManager.AddHeart();
            Run(LevelTests.PlayStage1);
        }

        /// <summary>Plays the last step, with a swap that takes no red.</summary>
        string RunOutOfMoves()
        {
            GameLogic.Singleton.PlayingStageData.StepLimit = 1;
            return Run(LevelTests.FindSwap(Run("tree Blocks"), false), "frames 150", "tree NGUIRootUI");
        }

        static void AssertOnTheMap()
        {
            Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
            Assert.Null(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow());
        }

        /// <summary>Ends the level for the reason as the board does, and returns the windows then shown.</summary>
        string FailWith(TGameFailReason reason)
        {
            GameLogic.Singleton.SetGameFailReason(reason);
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_End);
            GameState.Instance.PopUpGameEndUI();
            return Run("frames 30", "tree NGUIRootUI");
        }

        /// <summary>Runs host commands in the shared game and returns what they printed.</summary>
        string Run(params string[] commands)
        {
            string output = m_game.Print(commands);
            Assert.DoesNotContain("error:", output);
            return output;
        }
    }
}
