/*
 * Drives the challenge mode through host commands and direct calls, checking its windows, a paid
 * run from start to quitting, and the rules in ChallengeManager and RankManager. Most window tests
 * open the lobby with OpenLobby, which waits for the rank load to fail, and end with LeaveLobby,
 * which checks the game is back on the map so the next test in the Game collection starts there.
 * Tests that change shared state, such as the finished stage count, the run progress, today's best
 * result or an open window, put it back in finally. The rule tests call manager methods directly
 * with chosen inputs and compare whole results at once.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The challenge: its lobby, the windows it opens, a run, and the rules beneath.
    /// Offline (always here) the HUD hides its challenge board, so the host cannot click into the
    /// lobby; and the lobby hides its own ChallengeBtn on every show. The tests in the shared game
    /// therefore open the lobby through the HUD button's own handler and start a run through the
    /// ChallengeBtn's own onClick list, then go on with the host's clicks.
    /// </summary>
    [Collection("Game")]
    public class ChallengeTests
    {
        /// <summary>
        /// Coins a paid start costs when no challenge ticket item is held; the run tests check
        /// coins drop by exactly this much, and QuitAfter records it as the run's cost.
        /// </summary>
        private const int TicketPrice = 30;
        private readonly GameFixture m_game;

        public ChallengeTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>Runs host commands in the shared game and returns what they print.</summary>
        private string Run(params string[] commands)
        {
            // Any host error, or a click on a node that is hidden or absent, fails the test here,
            // so later asserts never read output from a command that did nothing.
            string text = m_game.Print(commands);
            Assert.DoesNotContain("error:", text);
            Assert.DoesNotContain("no active node", text);
            return text;
        }

        /// <summary>Runs frames until the cloud's (failed) answer, which comes from another thread, is in.</summary>
        private void FramesUntil(Func<bool> answered)
        {
            // Up to 1000 one-frame steps with a 1 ms sleep each, giving the answering thread time
            // to run; the final assert fails the test if the answer never came.
            for (int i = 0; i < 1000 && !answered(); i++)
            {
                m_game.Frames(1);
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(answered());
        }

        /// <summary>The HUD's challenge button handler, as its click runs it; the lobby then tries its load.</summary>
        private string OpenLobby()
        {
            HudManager.Instance.OnChallengeBtnClick();
            // Waiting for the load to end means the failed answer is already applied before the 20
            // frames run and the tree is taken.
            FramesUntil(() => !RankManager.Singleton.IsLoadingRank());
            return Run("frames 20", "tree UIChallengeList");
        }

        private void LeaveLobby()
        {
            string map = Run("click UIChallengeList/Top/CancelBtn", "wait 2", "tree NGUIRootUI");
            Assert.DoesNotContain("UIChallengeList (", map);
            // MoneyNumber belongs to the map HUD; with no pop-up and the flow back at Map, the
            // next test in the shared game starts from the map.
            Assert.Contains("MoneyNumber", map);
            Assert.Null(LoginState.Instance.GetPopUpWindow());
            Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
        }

        [Fact]
        public void HudKeepsTheChallengeEntryHiddenWhileOffline()
        {
            var data = HostRun.NewDataFolder();
            // HasOpenChallenge set to 1 unlocks the challenge, so a hidden entry cannot come from
            // a locked challenge.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "i\tHasOpenChallenge\t1\n");
            // A separate host run is used because the expected no active node line would fail the
            // Run helper.
            var run = HostRun.Start(data, "frames 100", "tree UIHud", "click ChallengeBtn", "quit");

            Assert.Contains("MoneyNumber", run.Output);
            Assert.DoesNotContain("ChallengeBoard (", run.Output);
            Assert.Contains("no active node ChallengeBtn", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void LobbyShowsItsRankLoadingForEverWhenTheCloudFailsAndGoesBackToTheMap()
        {
            // The engine's exception count is taken before and compared at the end, so an
            // exception logged anywhere in between fails the test.
            int exceptions = Engine.ExceptionCount;
            string lobby = OpenLobby();

            // With the load failed, the lobby keeps its first labels: room 0, no users, an empty
            // notice, no chances, and the LoadingData text it never replaces.
            Assert.Equal(RankManager.LoadingState.Failed, RankManager.Singleton.CurLoadingState);
            Assert.Contains("SectionLabel (0,0) label=\"Room 0\"", lobby);
            Assert.Contains("UserCount (0,0) label=\"0\"", lobby);
            Assert.Contains("Notice (0,0) label=\"\"", lobby);
            Assert.Contains("label=\"LoadingData\"", lobby);
            Assert.Contains("ChanceTxt (0,0) label=\"0\"", lobby);
            Assert.DoesNotContain("ChallengeBtn (", lobby);

            LeaveLobby();
            Assert.Equal(exceptions, Engine.ExceptionCount);
        }

        [Fact]
        public void RoomListShowsTheOwnRoomAndNoOtherWhenNoRoomsCameFromTheCloud()
        {
            OpenLobby();
            string rooms = Run("click RoomBtn", "frames 20", "tree UIChallengeRoomList");

            Assert.Contains("RankHead (0,0)", rooms);
            Assert.Contains("Name (0,0) label=\"Room 0\"", rooms);
            // RankHead and Name form the player's own room row; NoRoomLabel stands where other
            // rooms would be, so there is no JoinBtn to press.
            Assert.Contains("NoRoomLabel (", rooms);
            Assert.DoesNotContain("JoinBtn (", rooms);

            Assert.DoesNotContain("UIChallengeRoomList (", Run("click UIChallengeRoomList/CloseBtn", "frames 20", "tree CenterAnchor"));
            LeaveLobby();
        }

        [Fact]
        public void RuleAndRewardListsTheElevenBandsAndSwitchesToTheRules()
        {
            OpenLobby();
            string rewards = Run("click RewardBtn", "frames 20", "tree UIChallengeRuleAndReward");

            Assert.Contains("Title (0,0) label=\"Rewards by rank\"", rewards);
            // Each band row has a code label, and rows keep tree order, so index 0 is the top band
            // and index 10 the last.
            string[] codes = rewards.Split('\n').Where(l => l.Contains("code (")).ToArray();
            Assert.Equal(11, codes.Length);
            Assert.Contains("\"No.1\"", codes[0]);
            Assert.Contains("\"No.6~10\"", codes[5]);
            Assert.Contains("\"No.>200\"", codes[10]);
            // No player is known offline, so only the first place is in the rewarded half.
            string[] gold = rewards.Split('\n').Where(l => l.Contains("GoldTxt (")).ToArray();
            Assert.Contains("label=\"500\"", gold[0]);
            Assert.Contains("label=\"0\"", gold[1]);

            // ChangeBtn swaps the window to its rules page: the title changes, the button now
            // offers Rewards to switch back, and the gold rows go.
            string rules = Run("click UIChallengeRuleAndReward/ChangeBtn", "frames 5", "tree UIChallengeRuleAndReward");
            Assert.Contains("Title (0,0) label=\"Challenge rules\"", rules);
            Assert.Contains("ChangeBtnLabel (0,0) label=\"Rewards\"", rules);
            Assert.DoesNotContain("GoldTxt (", rules);

            Run("click UIChallengeRuleAndReward/CancelBtn", "frames 20");
            LeaveLobby();
        }

        [Fact]
        public void WeekRankClosesOnTheServerTimeOutMessage()
        {
            OpenLobby();
            Assert.Contains("UIWeekRankList (", Run("click WeekRankBtn", "tree CenterAnchor"));

            // The week rank load fails on the cloud thread, so the test waits for the message box
            // instead of a fixed frame count; by then the list has closed itself.
            FramesUntil(() => UIWindowManager.Singleton.IsVisible<UIMessageBox>());
            string answer = Run("frames 20", "tree CenterAnchor");
            Assert.DoesNotContain("UIWeekRankList (", answer);
            Assert.Contains("MessageLabel (0,0) label=\"The server did not answer. Please try again later.\"", answer);

            Assert.DoesNotContain("UIMessageBox (", Run("click UIMessageBox/Board/OkBoard/OKBtn", "frames 20", "tree CenterAnchor"));
            LeaveLobby();
        }

        [Fact]
        public void PetSlotsOpenThePickerAndOfferTheLockedOneFromFortyStagesAndCloseBeforeThem()
        {
            var user = LocalUser.Current;
            int finished = user.FinishedStageCount;
            // Preconditions on the shared player: fewer than 40 finished stages, so the closed
            // case is its real state, and one pet taken along, so slot 1 is the open slot and slot
            // 2 the first locked one.
            Assert.True(finished < 40);
            Assert.Equal(1, user.ChallengeTakePetCount);
            OpenLobby();
            var lobby = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
            try
            {
                // Shown before 40 finished stages, then again from 40: the open slot opens the
                // picker and the first locked slot offers to buy it.
                lobby.RefreshPetPosition();
                // Raising the count on the in-memory user and refreshing the lobby is enough to
                // open the slots; finally puts the real count back for later tests.
                user.FinishedStageCount = 40;
                lobby.RefreshPetPosition();
                // CancelPetBtn and CancelPositionBtn close the picker and the buy window so the
                // next click reaches the lobby again.
                Assert.Contains("PetPanel (", Run("click Pet1Btn", "frames 20", "tree CenterAnchor"));
                Run("click CancelPetBtn", "frames 20");
                Assert.Contains("UIBuyPetPosition (", Run("click Pet2Btn", "frames 20", "tree CenterAnchor"));
                Run("click CancelPositionBtn", "frames 20");

                // Before them every slot closes.
                user.FinishedStageCount = finished;
                lobby.RefreshPetPosition();
                // Both slots are clicked; neither opens a window, and the lobby's slot text states
                // the 40 stage rule instead.
                string slots = Run("click Pet1Btn", "click Pet2Btn", "frames 30", "tree CenterAnchor");
                Assert.Contains("SelectPetTxt (0,0) label=\"Pets can join the challenge after 40 stages.\"", slots);
                Assert.DoesNotContain("PetPanel (", slots);
                Assert.DoesNotContain("UIBuyPetPosition (", slots);
            }
            finally
            {
                user.FinishedStageCount = finished;
            }
            LeaveLobby();
        }

        /// <summary>Runs the lobby's ChallengeBtn handler (the button is hidden, see the class summary).</summary>
        private static void PressStart()
        {
            var lobby = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
            // Runs the button's onClick delegates directly, without the host click, which refuses
            // inactive nodes.
            var button = UIToolkits.FindChild(lobby.mUIObject.transform, "ChallengeBtn").GetComponent<UIButton>();
            EventDelegate.Execute(button.onClick);
        }

        [Fact]
        public void StartWithTooFewCoinsOpensTheCoinStore()
        {
            // No challenge ticket is held, so starting must pay coins; spending every coin leaves
            // the player unable to pay the ticket.
            Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge));
            PaymentManager.GetInstance().ConsumeCoins(LocalUser.Current.Coins);
            OpenLobby();

            PressStart();
            // The coin store opens in place of a run: coins stay at 0 and the app state is still
            // Login, so no level was started.
            Assert.Contains("UIStore (", Run("frames 20", "tree CenterAnchor"));
            Assert.Equal(0, LocalUser.Current.Coins);
            Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);

            // The store is closed by its own CloseBtn so LeaveLobby finds only the lobby open.
            Run("click UIStore/Body/Other/CloseBtn", "frames 20");
            LeaveLobby();
        }

        [Fact]
        public void PaidStartPlaysRoundOneAndGivingUpQuitsThroughTheRoundResultToTheLobby()
        {
            int exceptions = Engine.ExceptionCount;
            Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge));
            // Tops coins up to exactly TicketPrice when short, so the start is always paid with
            // coins.
            if (LocalUser.Current.Coins < TicketPrice)
            {
                PaymentManager.GetInstance().AddCoins(TicketPrice - LocalUser.Current.Coins, false);
            }
            int coins = LocalUser.Current.Coins;
            OpenLobby();

            PressStart();
            // A round on one of the first stages opens with the stage's talk.
            m_game.Print(LevelTests.EndTalk);
            string level = Run("frames 200", "tree UIGameChallengeHead");
            Assert.Equal(StateEnum.Game, BaseApplication.BaseSingleton.CurStateEnum);
            Assert.Equal(TAppFlow.GameMode_Challenge, GlobalVars.CurAppFlow);
            Assert.Equal(coins - TicketPrice, LocalUser.Current.Coins);
            // Rounds draw only from stage 1 up to OpenChallengeStageNum.
            Assert.InRange(GlobalVars.CurStageNum, 1, CapsConfig.Instance.OpenChallengeStageNum);
            Assert.Contains("RoundLabel (0,0) label=\"Round 1\"", level);
            Assert.Contains("ScoreNumber (0,0) label=\"0\"", level);
            // The moves label starts at the stage's StepLimit, and RankChange shows 1 since
            // offline the player is the only ranked entry.
            Assert.Contains("MoveStep (0,0) label=\"" + GlobalVars.CurStageData.StepLimit + "\"", level);
            Assert.Contains("RankChange (0,0) label=\"1\"", level);
            Assert.Contains("Collect0 (0,0) sprite=", level);
            Assert.Contains("PetSlot1 (", level);
            // Clicking a pet slot opens a tip naming it, and clicking the tip closes it again.
            string tip = Run("click UIGameChallengeHead/Pets/PetSlot1", "frames 20", "tree UIGameChallengeHead/UITip");
            Assert.Contains("TipContent1 (0,0) label=\"Pet slot\"", tip);
            Assert.DoesNotContain("UITip (", Run("click UIGameChallengeHead/UITip", "frames 30", "tree UIGameChallengeHead"));

            // Giving up: pause with MainBtn, leave with OutBtn1, confirm in UIQuitGame, and the
            // round result then shows round 1 as failed with a Quit button.
            string result = Run("click MainBtn", "frames 20", "click MainMenu/OutBtn1", "frames 20",
                "click UIQuitGame/BackBoard/QuitBtn", "wait 3", "tree UIChallengeStage");
            Assert.Contains("Title (0,0) label=\"Stage 1 failed\"", result);
            Assert.Contains("BtTxt (0,0) label=\"Quit\"", result);
            Assert.Contains("CurPosLabel (0,0) label=\"1\"", result);
            // The result shows current gold as the coins after the ticket, so quitting refunds
            // nothing.
            Assert.Contains("CurrGoldNum (0,0) label=\"" + (coins - TicketPrice) + "\"", result);

            string lobby = Run("click UIChallengeStage/ConfirmBtn", "wait 3", "tree NGUIRootUI");
            Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
            Assert.Contains("UIChallengeList (", lobby);
            Assert.DoesNotContain("UIGameChallengeHead (", lobby);
            // CostCoinsInChallenge is back at 0 once the run ends, and coins keep their
            // post-ticket value both in the lobby and after leaving it.
            Assert.Equal(0, ChallengeManager.CostCoinsInChallenge);
            Assert.Equal(coins - TicketPrice, LocalUser.Current.Coins);

            LeaveLobby();
            Assert.Equal(coins - TicketPrice, LocalUser.Current.Coins);
            Assert.Equal(exceptions, Engine.ExceptionCount);
        }

        [Fact]
        public void AWonRoundAddsItsScoreToTheRunPaysItsFirstPassCoinsAndIsKeptOnQuitting()
        {
            PaymentManager.GetInstance().AddCoins(TicketPrice, false);
            // -1 is below any level a run can reach, so a run ending after one round is better and
            // gets saved.
            CloudLoginManager.Instance.CurrentUser.ChallengeLevel = -1;
            OpenLobby();
            PressStart();
            m_game.Print(LevelTests.EndTalk);
            Run("frames 200");
            // Clearing the pass flags of rounds 1 and 2 and today's reward mark at index 0 makes
            // round 1 pay its first-pass coins again, whatever earlier tests did.
            LocalUser.Current.HasPassedChallenge[0] = 0;
            LocalUser.Current.HasPassedChallenge[1] = 0;
            ChallengeManager.CanGetChallengeRewardLevelToday[0] = 0;
            // Coins are read after the ticket was paid, so the only later change is the first-pass
            // reward.
            int coins = LocalUser.Current.Coins;
            // Every goal met: the next swap wins the round.
            GlobalVars.CurStageData.CollectCount.CopyTo(GameLogic.Singleton.PlayingStageData.CollectCount, 0);
            // The commands FindSwap builds from the printed Blocks tree are run to make the
            // winning swap.
            Run(LevelTests.FindSwap(Run("tree Blocks"), false));
            // The assert fails if the result window's ConfirmBtn never appears.
            Assert.True(m_game.Until(() => m_game.Print("tree UIChallengeStage/ConfirmBtn").Contains("ConfirmBtn (")));
            // The round's score is the level's progress, and both the result window and the head
            // show that same number.
            int score = GameLogic.Singleton.GetProgress();
            Assert.Contains("TotalScore (0,0) label=\"" + score + "\"", Run("tree UIChallengeStage"));
            Assert.Contains("ScoreNumber (0,0) label=\"" + score + "\"", Run("tree UIGameChallengeHead"));
            Assert.Equal(coins + CapsConfig.ChallengeFirstReward[0], LocalUser.Current.Coins);

            // The result worked out again keeps round 2 unpassed and pays nothing more.
            GameState.Instance.PopUpChallengeStageUI(true);
            Assert.True(m_game.Until(() => m_game.Print("tree UIChallengeStage/ConfirmBtn").Contains("ConfirmBtn (")));
            // Progress, round 1's pass flag and round 2's pass flag are packed into one assert;
            // progress 1 means one round done.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { ChallengeManager.CurrChallengeProgress, LocalUser.Current.HasPassedChallenge[0], LocalUser.Current.HasPassedChallenge[1] });
            Assert.Equal(coins + CapsConfig.ChallengeFirstReward[0], LocalUser.Current.Coins);

            // Giving up round 2 ends the run with round 1's score.
            Run("click UIChallengeStage/ConfirmBtn");
            m_game.Print(LevelTests.EndTalk);
            Run("frames 200");
            Run("click MainBtn", "frames 20", "click MainMenu/OutBtn1", "frames 20",
                "click UIQuitGame/BackBoard/QuitBtn", "wait 3", "click UIChallengeStage/ConfirmBtn", "wait 3");
            // The saved best becomes level 1 with round 1's score, since round 2 was given up.
            Assert.Equal(new[] { 1, score }, new[] { CloudLoginManager.Instance.CurrentUser.ChallengeLevel, CloudLoginManager.Instance.CurrentUser.ChallengeScore });
            LeaveLobby();
        }

        [Fact]
        public void RewardBandsPayOnlyTheTopHalfAndNameTheRankToReach()
        {
            // users, rank => gold, reputation, rank to reach
            int[][] cases =
            {
                new[] { 100, 1, 500, 100, 1 },
                new[] { 100, 5, 200, 40, 4 },
                new[] { 100, 6, 150, 30, 5 },
                new[] { 100, 10, 150, 30, 5 },
                new[] { 100, 11, 100, 20, 10 },
                new[] { 100, 50, 80, 15, 20 },
                new[] { 100, 51, 0, 0, 50 },
                new[] { 100, 0, 0, 0, 50 },
                new[] { 1000, 201, 20, 2, 200 },
                new[] { 1000, 500, 20, 2, 200 },
                new[] { 1000, 501, 0, 0, 500 },
                new[] { 0, 1, 500, 100, 1 },
                new[] { 1, 2, 0, 0, 1 },
            };
            // Worked rows: with 100 users, rank 50 is inside the top half and gets 80 gold, 15
            // reputation and rank 20 to reach, while rank 51 is past it and gets nothing, with
            // rank 50 to reach. Rank 0 is paid like a rank below half. With zero users rank 1
            // still gets the top band; with one user rank 2 gets nothing and must reach rank 1.
            foreach (var c in cases)
            {
                int gold, reputation, next, bigGold, bigReputation;
                ChallengeManager.GetChallengeReward(c[0], c[1], out gold, out reputation, out next, out bigGold, out bigReputation);
                // The last two outputs are the top band's reward, 500 gold and 100 reputation, in
                // every case.
                Assert.Equal(new[] { c[2], c[3], c[4], 500, 100 }, new[] { gold, reputation, next, bigGold, bigReputation });
            }
        }

        [Fact]
        public void HeadRankEnlargesTheOwnEntryAndPutsBigTicksOnHundredThousands()
        {
            var head = UIWindowManager.Singleton.GetUIWindow<UIGameHeadRank>();
            // Init builds the head rank in the shared game; Release in finally removes it again
            // for the tests that follow.
            head.Init();
            try
            {
                // Offline the ranking is empty: the player's own entry, at score 0, is the only one.
                var panel = UIToolkits.FindChild(head.mUIObject.transform, "RankPanel");
                // The own entry's crown is scaled to 1.2, checked to three decimals.
                Assert.Equal(1.2f, panel.Find("RankCrown(Clone)").localScale.x, 3);
                var ruler = panel.Find("Ruler");
                // Big ticks are the ruler's children named Big(Clone); their y positions are
                // rounded to whole units before checking.
                var big = Enumerable.Range(0, ruler.childCount).Select(ruler.GetChild).Where(t => t.name == "Big(Clone)")
                    .Select(t => Mathf.RoundToInt(t.localPosition.y)).ToList();
                Assert.Contains(0, big);
                // One big tick sits at y 0, where the own entry's score of 0 lies, and every big
                // tick falls on a multiple of 300.
                Assert.All(big, y => Assert.Equal(0, y % 300));
            }
            finally
            {
                head.Release();
            }
        }

        [Fact]
        public void PassOthersCountsItsRankDownOverASecondAfterAFallEndedOnce()
        {
            var pass = UIWindowManager.Singleton.GetUIWindow<UIPassOthers>();
            pass.ShowWindow();
            try
            {
                // A fall: the avatar lies fallen for two seconds, then the run ends; the next run goes on.
                pass.ChangeRunState(RunState.FailedRunning);
                m_game.Frames(230);
                pass.ChangeRunState(RunState.Outside);
                pass.SetMyPos(10, 4);
                // The near rival is set at x -300 and the far one at 3000; LocalPositionX moves
                // each competitor's parent.
                pass.AddCompetitor("near").transform.parent.LocalPositionX(-300);
                pass.AddCompetitor("far").transform.parent.LocalPositionX(3000);
                pass.ChangeRunState(RunState.Passing);
                var label = pass.mUIObject.transform.Find("Dog/NoLabel").GetComponent<UILabel>();
                var shown = new System.Collections.Generic.List<string>();
                // The rank label is sampled once a frame for 80 frames.
                for (int i = 0; i < 80; i++)
                {
                    m_game.Frames(1);
                    shown.Add(label.text);
                }
                // Past the near rival, with the far one still ahead, the rank counts down to 5.
                Assert.Equal(new[] { "No.10", "No.9", "No.8", "No.7", "No.6", "No.5" }, shown.Distinct());
                // The scene speed is back at 2 after the fall that ended before this run.
                Assert.Equal(2f, UIPassOthers.SceneMoveSpeed);
            }
            finally
            {
                // Outside and a hidden window leave no run going in the shared game.
                pass.ChangeRunState(RunState.Outside);
                pass.HideWindow(true);
            }
        }

        [Fact]
        public void TodaysFiveStagesAreDrawnAgainAlikeAndPlayedInOrder()
        {
            try
            {
                // A score left as if from an earlier run; starting a run with
                // GetChallengStage(true) must reset it to 0.
                ChallengeManager.CurrChallengeScore = 1234;
                int first = ChallengeManager.GetChallengStage(true);
                Assert.Equal(0, ChallengeManager.CurrChallengeScore);
                var run = new int[ChallengeManager.ChallengeLevelCount];
                for (int i = 0; i < run.Length; i++)
                {
                    ChallengeManager.CurrChallengeProgress = i;
                    run[i] = ChallengeManager.GetChallengStage(false);
                }
                Assert.Equal(first, run[0]);
                // Comparing with the distinct sorted copy checks that the rounds are all different
                // stages in rising order.
                Assert.Equal(run.Distinct().OrderBy(s => s), run);
                Assert.All(run, s => Assert.InRange(s, 1, CapsConfig.Instance.OpenChallengeStageNum));

                // A second start draws the same first stage, and round 4 draws its same stage, so
                // the draw repeats instead of changing per start.
                Assert.Equal(first, ChallengeManager.GetChallengStage(true));
                ChallengeManager.CurrChallengeProgress = 4;
                Assert.Equal(run[4], ChallengeManager.GetChallengStage(false));
            }
            finally
            {
                // Progress goes back to -1 in every case so later tests see the same starting
                // value.
                ChallengeManager.CurrChallengeProgress = -1;
            }
        }

        [Fact]
        public void FailedRankLoadEndsFailedWithoutItsCallbackAndKeepsNoCache()
        {
            bool called = false;
            // The callback would set called; a failed load must never run it.
            RankManager.Singleton.InitChallengeData(() => called = true);
            // The load is under way right after the call and ends only on a later frame, when the
            // failed answer arrives.
            Assert.True(RankManager.Singleton.IsLoadingRank());

            FramesUntil(() => !RankManager.Singleton.IsLoadingRank());
            Assert.Equal(RankManager.LoadingState.Failed, RankManager.Singleton.CurLoadingState);
            Assert.False(called);
            Assert.False(RankManager.Singleton.IsCachedDataAvailable());
            Assert.Empty(RankManager.Singleton.GetRankList());
            Assert.Equal(0, RankManager.Singleton.MyRank);
        }

        [Fact]
        public void QuittingARunKeepsTodaysBestResult()
        {
            var user = CloudLoginManager.Instance.CurrentUser;
            // Today's saved best is read first and put back in finally, since the shared user is
            // changed.
            int level = user.ChallengeLevel;
            int score = user.ChallengeScore;
            try
            {
                user.ChallengeLevel = -1;
                user.ChallengeScore = 0;
                // Trace from level -1, score 0: level 2 with 500 replaces it; level 1 with 900 is
                // kept out by the lower level despite the higher score; level 2 with 400 loses on
                // score; level 2 with 600 wins on score. The level is compared first and the score
                // only breaks a tie.
                QuitAfter(2, 500);
                Assert.Equal(new[] { 2, 500 }, new[] { user.ChallengeLevel, user.ChallengeScore });
                QuitAfter(1, 900);
                Assert.Equal(new[] { 2, 500 }, new[] { user.ChallengeLevel, user.ChallengeScore });
                QuitAfter(2, 400);
                Assert.Equal(new[] { 2, 500 }, new[] { user.ChallengeLevel, user.ChallengeScore });
                QuitAfter(2, 600);
                Assert.Equal(new[] { 2, 600 }, new[] { user.ChallengeLevel, user.ChallengeScore });
                // Every quit resets the run's coin cost to 0, whatever QuitAfter set.
                Assert.Equal(0, ChallengeManager.CostCoinsInChallenge);
            }
            finally
            {
                user.ChallengeLevel = level;
                user.ChallengeScore = score;
                ChallengeManager.CurrChallengeProgress = -1;
                ChallengeManager.CurrChallengeScore = 0;
            }
        }

        private static void QuitAfter(int progress, int score)
        {
            // Sets up a run as QuitChallenge finds it at its end, with rounds done, the score so
            // far and the ticket paid, then quits it.
            ChallengeManager.CurrChallengeProgress = progress;
            ChallengeManager.CurrChallengeScore = score;
            ChallengeManager.CostCoinsInChallenge = TicketPrice;
            RankManager.Singleton.QuitChallenge(false);
        }
    }
}
