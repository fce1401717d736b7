/*
 * Tests the riddle boxes and the timed stage event in two ways. Host runs start from a prepared
 * save: Session.Save builds a data folder, Session.Run drives the host with click, frame and tree
 * commands, and HostRun.Saved reads keys back from that folder afterwards. The other tests call
 * the shared game's managers and windows directly through m_game and Session.Print. Those tests
 * change state that the whole "Game" collection shares, so they undo their changes with
 * try/finally or a Kept block and check that no popup is left open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Riddles (UIRiddle, UIRiddleBottom, UIRiddleReduceTime, UIRiddleRetry) and the timed event
    /// (UITimeStage, UITimeStageInfo). A fresh save reaches none of them (riddles open at stage 8,
    /// the event past stage 30), so the host runs on a prepared save: plain keys written as they
    /// are, encoded ones made by the game's own DB in the shared game. UITimeStageInfo is opened by
    /// nothing in the game, so it is shown in the shared game.
    /// </summary>
    [Collection("Game")]
    public class RiddleTests
    {
        // Riddle 1's first sub-level plays stage 1, whose board is seeded: these swaps (found by
        // playing it) collect its nine reds. A change to the board's rules may need them found anew.
        static readonly string[] WinStage1 =
        {
            "drag 320 638 390 638", "drag 320 708 390 708", "drag 390 708 390 638", "drag 320 638 390 638",
            "drag 390 638 460 638", "drag 390 568 460 568", "drag 460 708 460 638", "drag 460 638 530 638",
            "drag 390 568 460 568", "drag 250 848 250 778", "drag 390 848 390 778", "drag 250 638 250 568",
        };

        /// <summary>
        /// The shared game from the collection fixture. Everything done through it or through its
        /// singletons stays visible to the other tests in the collection.
        /// </summary>
        readonly GameFixture m_game;

        public RiddleTests(GameFixture game)
        {
            m_game = game;
            // xUnit builds a new instance for each test, so every test waits here for the shared
            // game to reach the map. Once it is there, this returns after the first check.
            Session.OnMap(game);
        }

        [Fact]
        public void RiddleSubLevelIsPlayedThroughStageInfoAndTheBoardAndPassed()
        {
            var data = Session.Save(new[] { "FinishedStageCount=8", "StageAvailableCount=9" });
            // SelectMany puts a "wait 3" after each winning swap. After the win the run goes back
            // to the map and reopens the riddle list, so the trees show the progress the pass has
            // saved.
            var run = Session.Run(data, new[] { "click RiddleBtn", "frames 30", "click Stage1Btn", "frames 30", "tree UIStageInfo", "click PlayBtn", "frames 200" }
                .Concat(WinStage1.SelectMany(drag => new[] { drag, "wait 3" }))
                .Concat(new[] { "wait 10", "tree UIRetry", "click MapBtn", "frames 300", "click RiddleBtn", "frames 60", "tree UIRiddle", "tree UIRiddleBottom" }).ToArray());

            Assert.Contains("StageLabel (0,0) label=\"Riddle level 1\"", run.Output);
            Assert.Contains("LevelLabel (0,0) label=\"Riddle level 1\"", run.Output);
            Assert.Contains("ResultLabel (0,0) label=\"Level complete!\"", run.Output);
            Assert.Contains("PassedStar1 (0,0) sprite=Box_Key3_3h", run.Output);
            Assert.Contains("Stage2Btn", run.Output);
            // Three stars out of the first box's twelve, and three out of riddle 1's nine (three
            // sub-levels at three stars each).
            Assert.Contains("ProgressTxt (0,0) label=\"3/12\"", run.Output);
            Assert.Contains("StarTxt (0,0) label=\"3/9\"", run.Output);
            // Both keys are saved as comma lists with riddle 1's entry first: one sub-level
            // passed, with three stars.
            Assert.StartsWith("1,0,", HostRun.Saved(data, "RiddleProgress"));
            Assert.StartsWith("3,0,", HostRun.Saved(data, "RiddleStars"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void PassedRiddlesBoxCountsDownOpensWithCoinsAndItsRewardsLandInTheBag()
        {
            // Coins go through the encoded path because Session.Save sends every Key=value pair
            // through DB. The riddle keys are written as plain tab-separated lines.
            var data = Session.Save(new[] { "FinishedStageCount=8", "StageAvailableCount=9", "Coins=100" },
                "s\tRiddleProgress\t3", "s\tRiddleStars\t3,3,3", "s\tStageStars\t3");
            // OpeningBoard is printed twice, 2 seconds apart, so the countdown can be seen to move
            // before the time-cut window opens the box for coins.
            var run = Session.Run(data, "click RiddleBtn", "frames 30", "tree UIRiddle", "click OpenBoxBtn", "frames 30", "tree OpeningBoard",
                "wait 2", "tree OpeningBoard", "click ReduceTimeBtn", "frames 30", "tree UIRiddleReduceTime", "click OpenImmediateBtn", "frames 30",
                "tree GetBoard", "click GetRewardBtn", "frames 30", "tree UIUnlockItem", "click UIUnlockItem/Body/OKBtn", "frames 200",
                "tree UIRiddleBottom", "click UIRiddle/Body/CloseBtn", "frames 60", "tree MoneyNumber", "click MainBtn", "frames 30",
                "click BagBtn", "frames 30", "tree UIBaggage");

            Assert.Contains("Hint (0,0) label=\"Tap the button to open the box!\"", run.Output);
            Assert.Contains("OpenBoxTimeTxt (0,0) label=\"00:30:00\"", run.Output);
            // Only a prefix is matched, because the exact second depends on how long the wait
            // took.
            Assert.Contains("OpenBoxTimeTxt (0,0) label=\"00:29:5", run.Output);
            Assert.Contains("UnlockGoldTxt (0,0) label=\"30\"", run.Output);
            Assert.Contains("GetRewardBtn", run.Output);
            Assert.Contains("UnlockitemImg (0,0) sprite=BoxGold", run.Output);
            Assert.Contains("UnlockitemCount (0,0) label=\" x 50\"", run.Output);
            Assert.Contains("UnlockitemImg (0,0) sprite=ItemInGame_Hammer", run.Output);
            // The strip shows the first box's two rewards as won, the others still closed.
            Assert.Contains("ItemIcon (0,0) sprite=BoxGold", run.Output);
            Assert.Contains("ItemIcon (0,0) sprite=ItemInGame_Hammer", run.Output);
            // 100 coins, minus 30 to open the box at once, plus the box's 50 gold gives 120.
            Assert.Contains("MoneyNumber (0,0) label=\"120\"", run.Output);
            Assert.Contains("ItemName (0,0) label=\"Hammer\"", run.Output);
            Assert.Contains("ItemNum (0,0) label=\"x1\"", run.Output);
            // The first field is now 1 because the first box has been claimed.
            Assert.StartsWith("1,0,", HostRun.Saved(data, "RiddleBoxProgress"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void RiddleRetryListsEachRiddleByItsStateAndReplaysOne()
        {
            // The riddle-stars mission sends its "go" to the riddle list.
            var data = Session.Save(new[] { "FinishedStageCount=8", "StageAvailableCount=9", "CurMission=8" });
            // The mission's OK button opens UIRiddleRetry, and the item's PlayBtn then opens that
            // riddle in UIRiddle.
            var run = Session.Run(data, "click MissionBtn", "frames 60", "click UIMission/OKBtn", "frames 60", "tree UIRiddleRetry",
                "click List/Item/PlayBtn", "frames 60", "tree UIRiddle");

            Assert.Contains("NumberProgress (0,0) label=\"0/3\"", run.Output);
            // Riddles that are not yet reached show the level to finish instead of their progress.
            Assert.Contains("UnlockLevelTxt (0,0) label=\"Finish level 16 to reach this riddle.\"", run.Output);
            Assert.Contains("UnlockLevelTxt (0,0) label=\"Finish level 32 to reach this riddle.\"", run.Output);
            Assert.Contains("HeadTitle (0,0) label=\"Riddle 1\"", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void FinishedTimedTargetsRewardsAreCollectedOnceAndTheHudComesBackAfter()
        {
            // The end time is saved as local DateTime ticks one day ahead, so the event is still
            // running. Level 34 is finished, so the first target, 34, is already met.
            var data = Session.Save(new[] { "FinishedStageCount=34", "StageAvailableCount=35", "Coins=100" },
                "s\tMyPets\t1:1,2:1,3:1", "s\tTimeStageTargets\t34,37,40", "s\tTimeStageEndTime\t" + DateTime.Now.AddDays(1).Ticks);
            // Clicking Stage35 opens its stage board, and UITimeStage comes up with it. Closing
            // the board must bring the HUD back.
            var run = Session.Run(data, "click Stage35", "frames 300", "tree UITimeStage", "click BtCollect", "frames 300",
                "click UIStageInfo/StageBoard/CloseBtn", "frames 100", "tree UIHud");
            // The next session shows the coins on the map, and the box stays open with nothing to collect.
            var next = Session.Run(data, "tree MoneyNumber", "click Stage35", "frames 300", "tree UITimeStage");

            Assert.Contains("lblAlert (0,0) label=\"You finished level 34! Collect your rewards.\"", run.Output);
            Assert.Contains("CountLabel (0,0) label=\"x50\"", run.Output);
            Assert.Contains("StageNum (0,0) label=\"37\"", run.Output);
            Assert.Contains("BtCollect", run.Output);
            // Index 0 records that the first target's reward has been collected.
            Assert.Equal("0", HostRun.Saved(data, "TimeStageRewardIndex"));
            Assert.Contains("HeartCount (0,0) label=\"5\"", run.Output);
            // 100 coins plus the collected x50 makes 150.
            Assert.Contains("MoneyNumber (0,0) label=\"150\"", next.Output);
            Assert.Contains("Box1_1", next.Output);
            Assert.DoesNotContain("BtCollect", next.Output);
            Assert.DoesNotContain("Exception", run.Errors + next.Errors);
        }

        [Fact]
        public void TimedEventStartsWhenFirstAskedForThreeDaysWithTargetsAheadAndRestartsWhenOver()
        {
            // An old event is over: the first stage board past stage 30 starts a new one.
            var data = Session.Save(new[] { "FinishedStageCount=31", "StageAvailableCount=32" },
                "s\tMyPets\t1:1,2:1,3:1", "s\tTimeStageTargets\t10,13,17", "s\tTimeStageEndTime\t" + DateTime.Now.AddDays(-1).Ticks,
                "i\tTimeStageRewardIndex\t2", "i\tTimeStageClosed\t1");
            // The saved end time is a day in the past, so clicking a stage past 30 replaces the
            // event. The new targets are counted from 32, giving 34 and 37.
            var run = Session.Run(data, "click Stage32", "frames 150", "tree UITimeStage");

            // Three days is 72 hours, so right after the start the timer reads 71:59:5x.
            Assert.Contains("Time (0,0) label=\"71:59:5", run.Output);
            Assert.Contains("StageNum (0,0) label=\"34\"", run.Output);
            Assert.Contains("StageNum (0,0) label=\"37\"", run.Output);
            // 32 + 9 is past the last stage, 40.
            Assert.Contains("StageNum (0,0) label=\"40\"", run.Output);
            Assert.Equal("34,37,40", HostRun.Saved(data, "TimeStageTargets"));
            // -1 means that no reward of the new event has been collected. It replaces the saved
            // 2, and TimeStageClosed is reset from 1 to 0.
            Assert.Equal("-1", HostRun.Saved(data, "TimeStageRewardIndex"));
            Assert.Equal("0", HostRun.Saved(data, "TimeStageClosed"));
            var end = new DateTime(long.Parse(HostRun.Saved(data, "TimeStageEndTime")));
            // The half-hour margin covers the time the run itself takes.
            Assert.InRange((end - DateTime.Now).TotalHours, 71.5, 72.5);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void TimeStageInfoPagesTheThreeTargetsAndTheirRewards()
        {
            // Only exceptions raised from here on count, because the shared game may already hold
            // some from earlier tests.
            int exceptions = Engine.ExceptionCount;
            // This needs the event to be active in the shared game already, since its targets are
            // read from the manager.
            Assert.True(TimeStageManager.Instance.Active);
            var targets = TimeStageManager.Instance.TargetStages;
            var info = UIWindowManager.Singleton.GetUIWindow<UITimeStageInfo>();
            // Nothing in the game opens this window, so it is popped up directly and its rewards
            // are filled from the first target's stage.
            LoginState.Instance.PopUpWindow(info);
            info.RefreshRewards(targets[0].Stage);
            m_game.Frames(30);
            var first = Session.Print(m_game, "tree UITimeStageInfo");
            // With three targets, two RightBtn clicks reach the last page. The third must leave it
            // there, which the LeftBtn check below confirms by landing on target 1 rather than
            // target 2.
            var last = Session.Print(m_game, "click RightBtn", "click RightBtn", "click RightBtn", "tree UITimeStageInfo");
            var back = Session.Print(m_game, "click LeftBtn", "tree UITimeStageInfo", "click UITimeStageInfo/Body/CloseBtn");
            m_game.Frames(30);

            Assert.Contains("RewardInfo (0,0) label=\"Finish level " + targets[0].Stage + " to win these rewards.\"", first);
            Assert.Contains("PlayBtn", first);
            Assert.Contains("Reward2", first);
            Assert.DoesNotContain("Reward3", first);
            Assert.Contains("RewardInfo (0,0) label=\"Finish level " + targets[2].Stage + " to win these rewards.\"", last);
            Assert.Contains("Reward4", last);
            Assert.Contains("CountLabel (0,0) label=\"x200\"", last);
            Assert.Contains("RewardInfo (0,0) label=\"Finish level " + targets[1].Stage + " to win these rewards.\"", back);
            // Closing must leave no popup behind, so later tests start with a clear screen.
            Assert.Null(LoginState.Instance.GetPopUpWindow());
            Assert.Equal(exceptions, Engine.ExceptionCount);
        }

        [Fact]
        public void FriendsHelpComesFromTheirReduceTimeMessagesAndCountsForItsRiddle()
        {
            // This changes the current cloud user that every test shares, so the finally block
            // removes the friend and all of f1's messages even when an assert fails.
            var user = CloudLoginManager.Instance.CurrentUser;
            var friend = new CloudFriendData { FriendUserId = "f1", DisplayName = "Ann" };
            user.Friends.Add(friend);
            // MsgData names the riddle the help is for, here 2. The AskHeart message from the same
            // friend must not count as help.
            user.Messages.Add(new CloudMessageData { FromUserId = "f1", MsgType = KiiMsgType.SendReduceRiddleTime, MsgData = "2" });
            user.Messages.Add(new CloudMessageData { FromUserId = "f1", MsgType = KiiMsgType.AskHeart });
            try
            {
                Assert.Equal(new[] { friend }, RiddleManager.Singleton.GetHelpedFriends());
                // f1's help counts only for riddle 2, and riddle 1 gets none.
                Assert.Equal(new[] { "f1" }, RiddleManager.Singleton.GetRecievedHelpFriends(2));
                Assert.Empty(RiddleManager.Singleton.GetRecievedHelpFriends(1));
            }
            finally
            {
                user.Friends.Remove(friend);
                user.Messages.RemoveAll(p => p.FromUserId == "f1");
            }
        }

        [Fact]
        public void RiddleStatesRunInOrderAndTheOpenPriceFollowsTheTimeLeft()
        {
            var riddles = RiddleManager.Singleton;
            var user = LocalUser.Current;
            using (var kept = new Kept())
            {
                // Kept.NoStarsAndNoCoins sets the starting point for this test, and at the end the
                // test checks that kept.Exceptions is 0.
                Kept.NoStarsAndNoCoins();
                // Each sub-level is entered and passed with 3 stars and 1000. CurStageNum is then
                // set back to 1, so the calls that act on the current riddle go back to riddle 1.
                Action<int, int[]> pass = (riddle, subs) =>
                {
                    riddles.CurStageNum = riddle;
                    foreach (var sub in subs)
                    {
                        riddles.EnterSubLevel(sub);
                        riddles.PassCurrentSubLevel(3, 1000);
                    }
                    riddles.CurStageNum = 1;
                };
                // Takes a box that can be opened all the way to claimed. ImmediateGetReward must
                // move it to CAN_GET before GetReward is called.
                Action claim = () =>
                {
                    Assert.True(riddles.OpenCurrentBox());
                    riddles.ImmediateGetReward();
                    Assert.Equal(RiddleManager.LevelState.CAN_GET, riddles.GetLevelState(1));
                    riddles.GetReward();
                };

                // With 7 levels finished riddle 1 is NOT_ARRIVED, and clicking it is refused
                // without showing UIRiddle. With 8 it turns LOCKED.
                user.FinishedStageCount = 7;
                Assert.Equal(RiddleManager.LevelState.NOT_ARRIVED, riddles.GetLevelState(1));
                Assert.False(riddles.OnRiddleStageClick(1));
                Assert.False(UIWindowManager.Singleton.IsVisible<UIRiddle>());
                user.FinishedStageCount = 8;
                Assert.Equal(RiddleManager.LevelState.LOCKED, riddles.GetLevelState(1));
                // Two sub-levels leave riddle 1 LOCKED. The third passes it with 9 stars, which
                // moves it to CAN_NOT_OPEN.
                pass(1, new[] { 1, 2 });
                Assert.Equal(RiddleManager.LevelState.LOCKED, riddles.GetLevelState(1));
                pass(1, new[] { 3 });
                // Nine stars are short of the first box's twelve.
                Assert.Equal(RiddleManager.LevelState.CAN_NOT_OPEN, riddles.GetLevelState(1));
                Assert.False(riddles.OpenCurrentBox());
                // Reaching level 16 lets riddle 2's first sub-level be played. Its 3 stars raise
                // the total from 9 to 12, and the box becomes CAN_OPEN.
                user.FinishedStageCount = 16;
                pass(2, new[] { 1 });
                Assert.Equal(RiddleManager.LevelState.CAN_OPEN, riddles.GetLevelState(1));

                // The box counts down 30 minutes; opening it now costs its 30 coins for the share of
                // time left, so a cut of 15 minutes (as a watched video cuts 6) halves the price.
                Assert.True(riddles.OpenCurrentBox());
                Assert.Equal(RiddleManager.LevelState.OPENING, riddles.GetLevelState(1));
                // 1800 seconds is the 30-minute countdown, and 30 coins is the price of opening it
                // at once.
                Assert.Equal(1800, riddles.GetCountDownLeftTime());
                Assert.Equal(30, riddles.GetImmediateOpenGold());
                // Cutting 15 minutes leaves 900 seconds, and the price becomes 30 × 900 / 1800 =
                // 15.
                riddles.ReduceTime(15);
                Assert.Equal(900, riddles.GetCountDownLeftTime());
                Assert.Equal(15, riddles.GetImmediateOpenGold());

                // Clicking the riddle now opens UIRiddle, so the rest is driven through its
                // buttons in the shared game.
                Assert.True(riddles.OnRiddleStageClick(1));
                var shown = Session.Print(m_game, "frames 30", "click ReduceTimeBtn", "frames 30", "tree UIRiddleReduceTime", "click WatchVideoBtn", "frames 30");
                Assert.Contains("UnlockGoldTxt (0,0) label=\"15\"", shown);
                // No video ever plays, so the video button cuts nothing.
                Assert.InRange(riddles.GetCountDownLeftTime(), 890, 899);
                Session.Print(m_game, "click OpenImmediateBtn", "frames 30");
                // Too few coins: the coin store opens and the box keeps counting down.
                Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
                Assert.Equal(RiddleManager.LevelState.OPENING, riddles.GetLevelState(1));
                Session.Print(m_game, "click UIStore/Body/Other/CloseBtn", "frames 30");
                // 20 coins cover the 15-coin price and leave 5.
                PaymentManager.GetInstance().AddCoins(20, false);
                Session.Print(m_game, "click OpenImmediateBtn", "frames 30");
                Assert.Equal(5, user.Coins);
                Assert.Equal(RiddleManager.LevelState.CAN_GET, riddles.GetLevelState(1));
                Assert.False(UIWindowManager.Singleton.IsVisible<UIRiddleReduceTime>());
                Session.Print(m_game, "click UIRiddle/Body/CloseBtn", "frames 30");

                riddles.GetReward();
                // 18 is the star target for the next box. Riddle 2's other two sub-levels add the
                // six stars that reach it, and riddle 3's first two add six more for 24.
                Assert.Equal(18, riddles.GetTotalStar(1));
                Assert.Equal(RiddleManager.LevelState.CAN_NOT_OPEN, riddles.GetLevelState(1));
                pass(2, new[] { 2, 3 });
                claim();
                user.FinishedStageCount = 24;
                pass(3, new[] { 1, 2 });
                claim();
                // After the third box is claimed the state is EMPTY, and there is no box left to
                // open.
                Assert.Equal(RiddleManager.LevelState.EMPTY, riddles.GetLevelState(1));
                Assert.Equal(24, riddles.GetTotalStar(1));
                Assert.False(riddles.OpenCurrentBox());
                Assert.Equal(0, kept.Exceptions);
            }
            // Checked after the using block ends, so nothing the test opened stays on screen.
            Assert.Null(LoginState.Instance.GetPopUpWindow());
        }
    }

    /// <summary>What the riddle and pet tests share: prepared saves and host runs.</summary>
    internal static class Session
    {
        /// <summary>
        /// A data folder whose save holds the encoded keys ("Key=value"), encoded by the shared
        /// game's DB and then put back there, and the plain lines as PlayerPrefs.txt writes them.
        /// </summary>
        public static string Save(string[] encoded, params string[] plain)
        {
            // Plain lines go in unchanged, and each encoded pair is added after them.
            var lines = new List<string>(plain);
            foreach (var pair in encoded)
            {
                // The key is the text before the first '=', and the value is everything after it,
                // so a value may itself contain '='. A pair with no '=' makes Substring throw.
                var key = pair.Substring(0, pair.IndexOf('='));
                var old = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
                // DB.SetString stores the encoded form in the shared game's PlayerPrefs. The
                // stored string is read back and saved as a string line, whatever the value's
                // type.
                DB.SetString(key, pair.Substring(key.Length + 1));
                lines.Add("s\t" + key + "\t" + PlayerPrefs.GetString(key));
                // The shared game's earlier value is put back, or the key is removed, so preparing
                // a save leaves the shared game as it was.
                if (old == null)
                {
                    PlayerPrefs.DeleteKey(key);
                }
                else
                {
                    PlayerPrefs.SetString(key, old);
                }
            }
            var folder = HostRun.NewDataFolder();
            // The lines are appended to PlayerPrefs.txt in the new folder, and AppendAllLines
            // creates the file if it is not there.
            File.AppendAllLines(Path.Combine(folder, "PlayerPrefs.txt"), lines);
            return folder;
        }

        /// <summary>Runs the host on a save with progress: it starts on the login screen, and the daily reward may pop up.</summary>
        public static HostRun Run(string data, params string[] commands)
        {
            // These clicks go past the login screen and close the daily reward popup. "quit" is
            // added after the test's commands so the host ends.
            var start = new[] { "click StartBtn", "frames 100", "click UIDailyRewards/CloseBtn", "frames 30" };
            return HostRun.Start(data, start.Concat(commands).Concat(new[] { "quit" }).ToArray());
        }

        /// <summary>
        /// Runs the shared game's frames until its start has entered the map: loading waits on
        /// worker threads, so it can go on after the host's start has given up counting frames.
        /// </summary>
        public static void OnMap(GameFixture game)
        {
            // This gives up after 60 seconds without failing, and the test then runs on whatever
            // state the game has reached.
            var until = DateTime.UtcNow.AddSeconds(60);
            while ((HudManager.Instance == null || GlobalVars.CurAppFlow != TAppFlow.Map) && DateTime.UtcNow < until)
            {
                game.Frames(1);
                // The short sleep gives the loading threads time between frames.
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>Runs host commands in the shared game and returns what they printed.</summary>
        public static string Print(GameFixture game, params string[] commands)
        {
            // Only forwards to the fixture, so the shared game's output stays separate from any
            // host run's output.
            return game.Print(commands);
        }
    }
}
