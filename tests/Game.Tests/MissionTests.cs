/*
 * Checks missions, achievements, the daily reward, in-game notices and notifications. MissionTests
 * uses host runs on fresh data folders, changing PlayerPrefs.txt between runs to move the saved
 * leave time. MissionRuleTests works on the shared game fixture, which stays on the map. Each rule
 * test saves the user values it changes and puts them back in finally, closing pop-ups through
 * Ui.CloseAll. Ui reads the fixture's printed trees and polls a tree until some text appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Missions, achievements, the daily reward, in-game notices and notifications.
    /// </summary>
    public class MissionTests
    {
        [Fact]
        public void PassingAStageMakesAnAchievementClaimableOnce()
        {
            var data = HostRun.NewDataFolder();
            // The session stays open across the calls, so each Do acts on the same running game.
            using (var host = new HostSession(data))
            {
                host.Do(LevelTests.PlayStage1);
                Assert.Contains("label=\"Pass 1 stages\"", LevelTests.PlayToTheResult(host));
                host.Do("click MapBtn");
                host.Do("wait 3");
                host.Do("click MainBtn");
                host.Do("frames 20");
                host.Do("click ArchivementBtn");
                host.Do("frames 30");
                // The stage-passing achievement stands at 1 of 1 and can be claimed.
                Assert.Contains("[34ab1e]1[-]/1", host.Do("tree UIArchivement"));

                // Two clicks claim only once. The row then shows the next step and the coins reach
                // 20.
                host.Do("click GetRewardBtn");
                host.Do("click GetRewardBtn");
                host.Do("wait 3");
                Assert.Contains("label=\"Pass 10 stages\"", host.Do("tree UIArchivement"));
                Assert.Contains("MoneyNumber (0,0) label=\"20\"", host.Do("tree CoinsBoard"));
                Assert.DoesNotContain("Exception", host.Errors);
            }
            // Saved is read after the session is disposed, once the claimed state has been
            // written.
            Assert.Equal("1:1", HostRun.Saved(data, "ArchivementClaimed"));
        }

        [Fact]
        public void ComingBackThroughANotificationPaysTheLatestOneOnce()
        {
            var data = HostRun.NewDataFolder();
            // The first run quits at once, which schedules three notifications and saves
            // PushBackTime.
            Assert.Contains("Notifications scheduled: 3", HostRun.Start(data, "quit").Errors);
            // The player left four days ago: the notifications of days 1 and 3 have shown.
            var file = Path.Combine(data, "PlayerPrefs.txt");
            var left = HostRun.Saved(data, "PushBackTime");
            // Four days of ticks are subtracted, and the saved text is edited in place so that
            // only that value changes.
            var earlier = (long.Parse(left) - TimeSpan.FromDays(4).Ticks).ToString();
            File.WriteAllText(file, File.ReadAllText(file).Replace("PushBackTime\t" + left, "PushBackTime\t" + earlier));

            // MidBtn is clicked twice to test a single payment.
            var back = HostRun.Start(data, "wait 2", "tree UINoticeAlert", "click MidBtn", "click MidBtn", "wait 3", "tree NGUIRootUI", "quit");
            // Splits on the echoed click lines. parts[0] is before the first click, and parts[2]
            // is after the second.
            var parts = Regex.Split(back.Output, "^clicked .*$", RegexOptions.Multiline);
            Assert.Contains("We miss you!", parts[0]);
            Assert.Contains("Num (0,0) label=\"50\"", parts[0]);
            Assert.Contains("sprite=ItemInGame_Hammer", parts[0]);
            // The 50 coins are paid once despite the two clicks, and the alert is gone.
            Assert.Contains("MoneyNumber (0,0) label=\"50\"", parts[2]);
            Assert.DoesNotContain("UINoticeAlert", parts[2]);
            Assert.DoesNotContain("Exception", back.Errors);

            // A third run shows no alert, so the payment is not repeated.
            Assert.DoesNotContain("UINoticeAlert", HostRun.Start(data, "wait 2", "tree", "quit").Output);
        }

        [Fact]
        public void TheWeekNoticesUnlimitedHeartsLastTheirTwoHours()
        {
            var data = HostRun.NewDataFolder();
            // PushBackTime is eight days back, written in local ticks.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "s\tPushBackTime\t" + DateTime.Now.AddDays(-8).Ticks + "\n");
            var run = HostRun.Start(data, "wait 2", "tree UINoticeAlert", "click MidBtn", "wait 3", "quit");

            Assert.Contains("sprite=Item_InfiniteHeart", run.Output);
            // Finds item 19's EndTime in the saved JSON.
            var end = Regex.Match(HostRun.Saved(data, "UserItems"), "\"Item\":19,\"Count\":1,\"Type\":1,\"EndTime\":\"([^\"]+)\"").Groups[1].Value;
            // Rounded to a tenth of an hour, the end lies two hours from now.
            Assert.Equal(2, Math.Round((DateTime.Parse(end).ToUniversalTime() - DateTime.UtcNow).TotalHours, 1));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void WithPushOffQuitSchedulesNothing()
        {
            var data = HostRun.NewDataFolder();
            // With UsePush at 0, quitting neither schedules notifications nor saves PushBackTime.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "i\tUsePush\t0\n");
            var run = HostRun.Start(data, "quit");
            Assert.DoesNotContain("Notifications scheduled", run.Errors);
            Assert.Null(HostRun.Saved(data, "PushBackTime"));
        }
    }

    /// <summary>The rules beneath the jobs, on the shared game (it stays on the map).</summary>
    [Collection("Game")]
    public class MissionRuleTests
    {
        private readonly GameFixture m_game;

        public MissionRuleTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void MissionFromPassedStagesPaysOnceAndTheNextCountsItsOwnBlocks()
        {
            var user = LocalUser.Current;
            // These values are saved so that finally can put the stage count back.
            int finished = user.FinishedStageCount;
            int coins = user.Coins;
            try
            {
                // Other tests of the shared game may have moved the first mission on already.
                Assert.Equal(1, MissionManager.Instance.GetCurMissionID());
                // Progress starts from 0, so only the stage counts set below add to it.
                user.CurMissionProgress = 0;
                // Passed stages count their best: going back to fewer does not lower the progress.
                user.FinishedStageCount = 3;
                m_game.Frames(2);
                // The count drops to 2, but the progress stays at 3. It then reaches 6 of 6.
                user.FinishedStageCount = 2;
                m_game.Frames(2);
                Assert.Equal(3, MissionManager.Instance.GetCurMissionProgress());
                user.FinishedStageCount = 6;
                m_game.Frames(2);
                Assert.Contains("Mission complete!", Ui.WaitFor(m_game, "UIInGameNotice", "MissionBoard"));

                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
                m_game.Frames(5);
                var window = Ui.Tree(m_game, "UIMission");
                Assert.Contains("ProgressLabel (0,0) label=\"6/6\"", window);
                Assert.Contains("OKBtnLabel (0,0) label=\"Collect\"", window);
                m_game.Do("click OKBtn");
                // A second click pays nothing more. The total rises by 30 once and the next
                // mission starts at 0/20.
                m_game.Do("click OKBtn");
                m_game.Frames(150);
                Assert.Equal(coins + 30, user.Coins);
                Assert.Contains("ProgressLabel (0,0) label=\"0/20\"", Ui.Tree(m_game, "UIMission"));

                // The next one breaks stones: blocks of another colour do not count.
                ArchivementManager.Instance.AddEatBlock(TBlockColor.Red, 5);
                ArchivementManager.Instance.AddEatBlock(TBlockColor.Stone, 4);
                Assert.Equal(4, MissionManager.Instance.GetCurMissionProgress());
                Assert.Equal(coins + 30, user.Coins);
            }
            finally
            {
                user.FinishedStageCount = finished;
                Ui.CloseAll(m_game);
            }
        }

        [Fact]
        public void AchievementButtonClaimsOnlyItsOwnRow()
        {
            var user = LocalUser.Current;
            int finished = user.FinishedStageCount;
            try
            {
                // Three claimable: stages passed, bubbles and big blocks.
                user.FinishedStageCount = Math.Max(finished, 1);
                ArchivementManager.Instance.AddEatBlock(TBlockColor.SelfGrowBlock, 50);
                ArchivementManager.Instance.AddEatBlock(TBlockColor.BigGrid1, 10);
                m_game.Frames(2);
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIArchivement>());
                m_game.Frames(30);
                // The first row is claimed, after which the rows are rebuilt.
                m_game.Do("click Item/GetRewardBtn");
                m_game.Frames(2);
                int coins = user.Coins;
                // The rows are rebuilt: the second now holds the big blocks.
                var secondRow = Regex.Match(Ui.Tree(m_game, "Item(Clone)"), "CollectInfo \\S+ label=\"([^\"]*)\"");
                Assert.Equal("Break 10 big blocks", secondRow.Groups[1].Value);
                m_game.Do("click Item(Clone)/GetRewardBtn");
                m_game.Frames(2);
                // The coins are taken after the first claim, and they must still be the same after
                // this click.
                Assert.Equal(coins, user.Coins);
                var bubbles = ArchivementManager.Instance.ArchivementList.Find(p => p.id == "4");
                // The bubbles achievement, with id "4", is still waiting to be claimed.
                Assert.Equal(ArchivementState.CanGetReward, bubbles.state);
            }
            finally
            {
                user.FinishedStageCount = finished;
                Ui.CloseAll(m_game);
            }
        }

        [Fact]
        public void DailyRewardPopsAndPaysOnceADay()
        {
            var user = LocalUser.Current;
            int available = user.StageAvailableCount;
            int coins = user.Coins;
            try
            {
                user.StageAvailableCount = 3;
                // The map looks for what to pop when its last pop-up closes.
                m_game.Do("click Stage1");
                m_game.Frames(30);
                m_game.Do("click CloseBtn");
                var window = Ui.WaitFor(m_game, "UIDailyRewards", "GetBtnLabel");
                Assert.Contains("GetBtnLabel (0,0) label=\"Collect\"", window);
                m_game.Do("click GetBtn");
                // The double click pays 10 coins once and saves today's day of the year.
                m_game.Do("click GetBtn");
                m_game.Frames(200);
                Assert.Equal(coins + 10, user.Coins);
                Assert.Equal(GlobalVars.TimeNow.DayOfYear, DB.GetInt(DbKeys.DAILY_GET_REWARD_DAY));
                Assert.Null(LoginState.Instance.GetPopUpWindow());

                // A second close on the same day pops nothing.
                m_game.Do("click Stage1");
                m_game.Frames(30);
                m_game.Do("click CloseBtn");
                m_game.Frames(30);
                Assert.Null(LoginState.Instance.GetPopUpWindow());

                // The next day brings the second day's reward.
                user.DailyGetRewardDay = GlobalVars.TimeNow.DayOfYear - 1;
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
                m_game.Frames(5);
                m_game.Do("click GetBtn");
                m_game.Frames(200);
                Assert.Equal(coins + 30, user.Coins);
            }
            finally
            {
                user.StageAvailableCount = available;
                Ui.CloseAll(m_game);
            }
        }

        [Fact]
        public void MessageNoticeShowsOnTheMapBoardForAWhile()
        {
            InGameNoticeManager.Instance.AddNotice("Friend added");
            Assert.Contains("label=\"Friend added\"", Ui.WaitFor(m_game, "NoticeMap", "Friend added"));
            // After 150 frames the notice has left the board.
            m_game.Frames(150);
            Assert.DoesNotContain("Friend added", Ui.Tree(m_game, "UIInGameNotice"));
        }
    }

    /// <summary>Reading the shared game's screen as the host prints it.</summary>
    internal static class Ui
    {
        public static string Tree(GameFixture game, string path)
        {
            return game.Print("tree " + path);
        }

        /// <summary>Runs frames until the tree under path shows what, for up to 20 s of game time.</summary>
        public static string WaitFor(GameFixture game, string path, string what)
        {
            string tree = Tree(game, path);
            // Polls for at most 1000 frames. The last tree is returned even if the text never
            // appears, so the caller's assertion fails with that tree.
            for (int i = 0; i < 1000 && !tree.Contains(what); i++)
            {
                game.Frames(1);
                tree = Tree(game, path);
            }
            return tree;
        }

        public static void CloseAll(GameFixture game)
        {
            // Closes at most five pop-ups, giving each 10 frames, and stops as soon as none is
            // open.
            for (int i = 0; i < 5 && LoginState.Instance.GetPopUpWindow() != null; i++)
            {
                LoginState.Instance.ClosePopUpWindow();
                game.Frames(10);
            }
        }
    }
}
