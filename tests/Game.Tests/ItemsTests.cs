/*
 * Checks items, hearts, gift offers and reward strings. ItemsTests builds a fresh data folder for
 * each case by appending typed PlayerPrefs lines, starts a host run with scripted clicks and
 * waits, and reads back the printed trees and the saved keys. ItemsTestsInGame drives the shared
 * GameFixture directly. It sets coins, hearts, stages, purchases and item stock through the game's
 * managers and DB, clicks through the windows, and restores every changed value in finally blocks,
 * because later tests in the same game read them. Several helpers set up state, call a single game
 * entry point, and then put the state back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>Items, gift offers and hearts through the host, and the reward strings.</summary>
    public class ItemsTests
    {
        /// <summary>A saved stock of an item (GameUserItemManager's JSON under "UserItems").</summary>
        static string Stock(PurchasedItem item, int count, string timedUntil = null)
        {
            // For example, a stock with a count of 1 and no end time gives {"Item":<enum
            // value>,"Count":1}. Adding an end time also writes "Type":1 and the EndTime text.
            return "{\"Item\":" + (int)item + ",\"Count\":" + count
                + (timedUntil == null ? "}" : ",\"Type\":1,\"EndTime\":\"" + timedUntil + "\"}");
        }

        static string Prepare(params string[] lines)
        {
            var data = HostRun.NewDataFolder();
            // Each line is a tab-separated type tag ("i" or "s"), key and value, appended after
            // whatever the new folder already holds.
            File.AppendAllLines(Path.Combine(data, "PlayerPrefs.txt"), lines);
            return data;
        }

        /// <summary>The labels of the printed nodes with this name, in the order printed.</summary>
        static string[] Labels(string output, string node)
        {
            // The node name is placed into the pattern as written, and group 1 captures the quoted
            // label. For example, "NameLabel (0,0) label=\"Bobby\"" yields "Bobby".
            return Regex.Matches(output, "\\b" + node + " \\([^)]*\\) label=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void NoHeartsWindowCountsDownAndAnOwnedHeartItemRefillsToPlay()
        {
            // No hearts and one one-heart item in stock make Stage1 open the no-hearts window
            // instead of the stage.
            var data = Prepare("i\tHeartCount\t0", "s\tUserItems\t[" + Stock(PurchasedItem.Item_AddOneHeart, 1) + "]");
            var run = HostRun.Start(data, "click Stage1", "frames 5", "tree UINoMoreHearts", "wait 60",
                "tree CountLabel", "click Heart1Btn", "frames 5", "tree UINoMoreHearts", "click PlayGameBtn",
                "frames 30", "tree UIStageInfo", "quit");

            // CountLabel is printed twice, 60 seconds apart, and each label is parsed as a time
            // span in seconds.
            var countDown = Labels(run.Output, "CountLabel").Select(p => TimeSpan.Parse(p).TotalSeconds).ToArray();
            // The first countdown starts close to a full half hour, 1800 seconds. The second one
            // is about 60 seconds lower.
            Assert.InRange(countDown[0], 1790, 1800);
            Assert.InRange(countDown[0] - countDown[1], 59, 61);
            // HeartNum goes from 0 to 1 after Heart1Btn, which uses the owned item instead of
            // buying one.
            Assert.Equal(new[] { "0", "1" }, Labels(run.Output, "HeartNum"));
            // No video is ready: the board of other ways to a life instead of the free-life video.
            Assert.Contains("AdBoard", run.Output);
            Assert.DoesNotContain("WatchVideoBtn", run.Output);
            Assert.Contains("StageLabel (0,0) label=\"Level 1\"", run.Output);
            // The saved count is 1, and the used item is gone from the saved stock.
            Assert.Equal("1", HostRun.Saved(data, "HeartCount"));
            Assert.DoesNotContain("\"Item\":21", HostRun.Saved(data, "UserItems"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void BagUsesAHeartItemAndATimedItemLeavesWhenItsTimeEnds()
        {
            // The end time is written in round-trip ("o") format, 45 seconds ahead, so the
            // 60-second wait later in the run outlasts it.
            var end = DateTime.UtcNow.AddSeconds(45).ToString("o");
            var data = Prepare("i\tHeartCount\t3", "s\tUserItems\t[" + Stock(PurchasedItem.Item_AddOneHeart, 2) + ","
                + Stock(PurchasedItem.ItemInGame_Hammer, 1, end) + "]");
            var run = HostRun.Start(data, "frames 100", "click MainBtn", "frames 30", "click BagBtn", "frames 30",
                "tree UIBaggage", "click Item1/ItemBtn", "frames 30", "click UseBtn", "frames 30", "tree UIBaggage",
                "tree HeartBoard", "wait 60", "tree UIBaggage", "quit");

            // Each "tree UIBaggage" prints one block. Splitting on the block's header line and
            // skipping the text before the first block leaves the three bag snapshots in order.
            var bags = run.Output.Split("UIBaggage (0,0)").Skip(1).ToArray();
            // The first snapshot lists the timed hammer before the heart item and marks the hammer
            // with a TimeItem node.
            Assert.Equal(new[] { "Hammer", "One Life" }, Labels(bags[0], "ItemName"));
            Assert.Contains("TimeItem", bags[0]);
            Assert.Equal(new[] { "x1", "x1" }, Labels(bags[1], "ItemNum"));
            // Using one heart item raises the hearts from 3 to 4 and leaves one heart item.
            Assert.Equal(new[] { "4" }, Labels(bags[1], "HeartCount"));
            // After the wait the hammer's time has run out, so only the heart item is left.
            Assert.Equal(new[] { "One Life" }, Labels(bags[2], "ItemName"));
            Assert.Equal("4", HostRun.Saved(data, "HeartCount"));
            // The saved stock must begin with the remaining heart-item entry, with a count of 1.
            Assert.Matches("^\\[\\{\"Item\":21,\"Count\":1,[^\\]]*\\]$", HostRun.Saved(data, "UserItems"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void RewardStringsReadKindAmountAndHours()
        {
            // Entries are separated by commas and written as kind:amount, with an optional third
            // field for hours. The space after the first comma is accepted.
            var rewards = CapsConfig.TranslateStrToRewards("Gold:100, ItemInGame_Hammer:2,Item_InfiniteHeart:1:24,PetPoint:5").Items;

            // Gold and PetPoint carry ItemId None. Only the entries named after an item are of
            // type Item.
            Assert.Equal(new[] { GameRewardType.Gold, GameRewardType.Item, GameRewardType.Item, GameRewardType.PetPoint }, rewards.Select(p => p.Type));
            Assert.Equal(new[] { PurchasedItem.None, PurchasedItem.ItemInGame_Hammer, PurchasedItem.Item_InfiniteHeart, PurchasedItem.None }, rewards.Select(p => p.ItemId));
            Assert.Equal(new[] { 100, 2, 1, 5 }, rewards.Select(p => p.Value));
            Assert.Equal(new[] { 0, 0, 24, 0 }, rewards.Select(p => p.TimeLimit));
            // An empty string produces an empty list, not an error.
            Assert.Empty(CapsConfig.TranslateStrToRewards("").Items);
        }
    }

    /// <summary>
    /// Issue 7 in the shared game: the jobs that need saved progress under encoded keys (coins,
    /// stages), and the rules beneath. Each test puts back what it changed.
    /// </summary>
    [Collection("Game")]
    public class ItemsTestsInGame
    {
        readonly GameFixture m_game;

        public ItemsTestsInGame(GameFixture game)
        {
            m_game = game;
        }

        static T Window<T>() where T : UIWindow, new()
        {
            return UIWindowManager.Singleton.GetUIWindow<T>();
        }

        static string Text<T>(string node) where T : UIWindow, new()
        {
            return Window<T>().GetChildComponent<UILabel>(node).text;
        }

        static int Coins
        {
            // The coin count is read from the local user.
            get { return LocalUser.Current.Coins; }
            set
            {
                // The setter moves the total to the target through the payment manager. For
                // example, going from 80 to 100 adds 20, going from 100 to 75 consumes 25, and an
                // equal value does nothing.
                if (value > Coins) PaymentManager.GetInstance().AddCoins(value - Coins, false);
                else if (value < Coins) PaymentManager.GetInstance().ConsumeCoins(Coins - value);
            }
        }

        static int Count(PurchasedItem item)
        {
            return GameUserItemManager.Instance.GetItemCount(item);
        }

        static void SetHearts(int count, double minutesAgo)
        {
            // Both keys are written before ReadHeart, so the manager reloads the count together
            // with the time the last heart was counted from.
            DB.SetInt("HeartCount", count);
            DB.SetLong("HeartTime", GlobalVars.TimeUtcNow.AddMinutes(-minutesAgo).Ticks);
            HeartManager.ReadHeart();
        }

        void AssertBackOnTheMap()
        {
            m_game.Frames(60);
            // Sixty frames let any closing animation finish; after that no popup may remain over
            // the map.
            Assert.Null(LoginState.Instance.GetPopUpWindow());
        }

        [Fact]
        public void NoHeartsRefillIsBoughtWithCoinsOneOrThreeAtADiscount()
        {
            int coins = Coins;
            // Starting from exactly 100 coins makes the prices readable from the differences.
            Coins = 100;
            SetHearts(0, 0);
            try
            {
                m_game.Do("click Stage1");
                m_game.Frames(10);
                m_game.Do("click Heart1Btn");
                m_game.Frames(10);
                // With no heart item owned, Heart1Btn opens the purchase window instead of filling
                // a heart. One heart costs 25.
                Assert.True(Window<UIGetItem>().Visible);
                Assert.Equal("25", Text<UIGetItem>("NeedGold"));
                m_game.Do("click Buy1Btn");
                m_game.Frames(10);
                Assert.Equal(75, Coins);
                Assert.Equal(1, Count(PurchasedItem.Item_AddOneHeart));

                // The second click of Heart1Btn uses the bought item, giving 1 heart and leaving
                // none in stock.
                m_game.Do("click Heart1Btn");
                m_game.Frames(10);
                Assert.Equal(1, HeartManager.HeartCount);
                Assert.Equal("1", Text<UINoMoreHearts>("HeartNum"));
                Assert.Equal(0, Count(PurchasedItem.Item_AddOneHeart));

                m_game.Do("click Heart1Btn");
                m_game.Frames(10);
                m_game.Do("click Buy3Btn");
                m_game.Frames(10);
                // Three hearts cost 63, less than 3 × 25 = 75, leaving 75 − 63 = 12 coins.
                Assert.Equal(75 - 63, Coins);
                Assert.Equal(3, Count(PurchasedItem.Item_AddOneHeart));
                m_game.Do("click UINoMoreHearts/Body/CloseBtn");
                AssertBackOnTheMap();
            }
            finally
            {
                // The finally block uses up the leftover heart items, fills the hearts and puts
                // the coins back, so later tests see the shared game unchanged.
                GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart, Count(PurchasedItem.Item_AddOneHeart));
                HeartManager.AddHeart(HeartManager.MaxHeartCount);
                Coins = coins;
            }
        }

        [Fact]
        public void GiftGuideGrantsItsBoxOnce()
        {
            var user = LocalUser.Current;
            // Everything the box can change is saved first so the finally block can restore it.
            int coins = Coins, available = user.StageAvailableCount, finished = user.FinishedStageCount;
            int hammers = Count(PurchasedItem.ItemInGame_Hammer), level = DB.GetInt("GuideRewardLevel");
            Coins = 0;
            DB.SetInt("GuideRewardLevel", 0);
            user.FinishedStageCount = 4;
            try
            {
                // Twice as the player who has just finished stage 4 (5 open): the box grants once.
                for (int round = 0; round < 2; round++)
                {
                    user.StageAvailableCount = 5;
                    m_game.Do("click Stage1");
                    m_game.Frames(150);
                    m_game.Do("click BackroundBox");
                    m_game.Frames(100);
                    m_game.Do("click BtOK");
                    m_game.Frames(100);
                    // The totals are the same after both rounds (50 coins, one extra hammer, level
                    // 4), so the second round granted nothing.
                    Assert.Equal(50, Coins);
                    Assert.Equal(hammers + 1, Count(PurchasedItem.ItemInGame_Hammer));
                    // The guide level jumps from 0 to 4 with one claim. It advances by a group of
                    // four stages.
                    Assert.Equal(4, DB.GetInt("GuideRewardLevel"));
                    // Put back before closing, or the map pops the daily reward of stage 3 on.
                    user.StageAvailableCount = available;
                    m_game.Do("click UIStageInfo/StageBoard/CloseBtn");
                    AssertBackOnTheMap();
                }
            }
            finally
            {
                user.StageAvailableCount = available;
                user.FinishedStageCount = finished;
                DB.SetInt("GuideRewardLevel", level);
                // Only the hammers gained during the test are used up, which restores the original
                // count.
                GameUserItemManager.Instance.UseItem(PurchasedItem.ItemInGame_Hammer, Count(PurchasedItem.ItemInGame_Hammer) - hammers);
                Coins = coins;
            }
        }

        [Fact]
        public void GiftGuideUnderAWonReplayGrantsPastItsLastRewardThenShowsNoGift()
        {
            // This is the shared reward list. Removing the last entry affects every later use
            // until it is appended back in the finally block.
            var rewards = CustomConfig.GuideRewards;
            var last = rewards[rewards.Count - 1];
            var guide = Window<UIGiftGuide>();
            int level = DB.GetInt("GuideRewardLevel"), swaps = Count(PurchasedItem.ItemInGame_Exchange);
            using (var kept = new Kept())
            {
                Kept.NoStarsAndNoCoins();
                // One reward fewer than the 40 stages have groups; shown as UIRetry shows it after a
                // won replay of an early stage, all stages finished and the groups to 32 claimed.
                rewards.Remove(last);
                DB.SetInt("GuideRewardLevel", 32);
                LocalUser.Current.FinishedStageCount = 40;
                GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
                try
                {
                    // The last reward (200 coins, a swap, 50 pet points), the same for the group past
                    // it, then stages 41 to 44, which do not exist, with no gift.
                    for (int round = 1; round <= 3; round++)
                    {
                        guide.ShowWindow();
                        m_game.Frames(150);
                        // In rounds 1 and 2 both buttons are enabled. In round 3 the level has
                        // passed the last stage, so both buttons are disabled and nothing is
                        // clicked.
                        Assert.Equal(round < 3, guide.GetChildComponent<UIButton>("BtOK").isEnabled);
                        Assert.Equal(round < 3, guide.GetChildComponent<UIButton>("BtnDouble").isEnabled);
                        if (round < 3)
                        {
                            m_game.Do("click BackroundBox");
                            m_game.Frames(100);
                            m_game.Do("click BtOK");
                            m_game.Frames(100);
                            Assert.Equal(200 * round, Coins);
                            // Each claim adds 200 coins and 4 levels: 32 → 36 → 40.
                            Assert.Equal(32 + 4 * round, DB.GetInt("GuideRewardLevel"));
                        }
                    }
                    guide.HideWindow(true);
                }
                finally
                {
                    // The reward is appended at the end, which is where it was removed from.
                    rewards.Add(last);
                    DB.SetInt("GuideRewardLevel", level);
                    GameUserItemManager.Instance.UseItem(PurchasedItem.ItemInGame_Exchange, Count(PurchasedItem.ItemInGame_Exchange) - swaps);
                }
                Assert.Equal(0, kept.Exceptions);
            }
            AssertBackOnTheMap();
        }

        [Fact]
        public void TimedItemCountdownKeepsWholeDays()
        {
            // Whole days stay in the days field; two days print as "2d 0h 0min", not as 48 hours.
            Assert.Equal("2d 0h 0min", UIBaggage.GetTimeCountDownString(TimeSpan.FromDays(2)));
            Assert.Equal("1d 3h 5min", UIBaggage.GetTimeCountDownString(new TimeSpan(1, 3, 5, 0)));
        }

        /// <summary>Runs PopGitBag as the HUD's gift button does, for a player with these stages, coins and purchases.</summary>
        bool PopGiftBag(int bagId, bool limited, int stages, int coins, float maxPurchase)
        {
            // Stages, coins, the payment flag and the largest purchase are saved and then set for
            // the call. All of them are restored even if PopGitBag throws.
            var statistics = LocalUser.Current.GameStatistics;
            int oldStages = LocalUser.Current.StageAvailableCount, oldCoins = Coins;
            bool hasPayment = statistics.HasPayment;
            float oldMax = statistics.MaxPurchase;
            LocalUser.Current.StageAvailableCount = stages;
            Coins = coins;
            // A maxPurchase of 0 makes the player a non-payer; any positive value makes them a
            // payer.
            statistics.HasPayment = maxPurchase > 0;
            statistics.MaxPurchase = maxPurchase;
            try
            {
                return UIGift.PopGitBag(bagId, limited, false, false);
            }
            finally
            {
                LocalUser.Current.StageAvailableCount = oldStages;
                Coins = oldCoins;
                statistics.HasPayment = hasPayment;
                statistics.MaxPurchase = oldMax;
            }
        }

        /// <summary>Lets the map pop the queued offer; returns its title and closes it after 2 s (sooner lowers the pay score).</summary>
        string ShownGiftAndClose()
        {
            m_game.Frames(10);
            // The title is null when no offer window became visible.
            var title = Window<UIGift>().Visible ? Text<UIGift>("TitleTxt") : null;
            m_game.Do("wait 2.1");
            m_game.Do("click UIGift/Body/CancelBtn");
            AssertBackOnTheMap();
            return title;
        }

        [Fact]
        public void GiftOfferShowsItsPackAndClosesUnboughtWhenTheStoreDoesNotPay()
        {
            int coins = Coins, hammers = Count(PurchasedItem.ItemInGame_Hammer);
            // A non-payer on stage 2 with no coins and no specific bag id gets the default offer.
            Assert.True(PopGiftBag(-1, false, 2, 0, 0f));
            m_game.Frames(10);
            Assert.Equal("Super_Valuable_1", Text<UIGift>("TitleTxt"));
            // The first reward on the second reward board shows the pack's 150 gold as "x150".
            Assert.Equal("x150", Window<UIGift>().GetChildComponent<Transform>("RewardBoard2").Find("RewardItem1/Num").GetComponent<UILabel>().text);

            m_game.Do("click UIGift/Body/ConfirmBtn");
            m_game.Frames(60);
            // The failed purchase leaves coins and hammers unchanged, shows a message, and returns
            // to the open offer.
            Assert.Equal(coins, Coins);
            Assert.Equal(hammers, Count(PurchasedItem.ItemInGame_Hammer));
            Assert.Equal("The purchase failed.", Text<UIMessageBox>("MessageLabel"));
            m_game.Do("click UIMessageBox/Board/OkBoard/OKBtn");
            m_game.Frames(10);
            Assert.Same(Window<UIGift>(), LoginState.Instance.GetPopUpWindow());
            m_game.Do("click UIGift/Body/CancelBtn");
            AssertBackOnTheMap();
        }

        [Fact]
        public void GiftPackChoiceFollowsStagesCoinsPurchasesAndLimits()
        {
            var bought = LocalUser.Current.HasBuyGiftBags;
            // The purchase count of bag 5 is saved because the test overwrites it to exhaust that
            // limited pack.
            int limitedBought = bought[5];
            try
            {
                // One open stage gets no offer, and neither does a player holding 101 coins.
                Assert.False(PopGiftBag(-1, false, 1, 0, 0f));
                Assert.False(PopGiftBag(-1, false, 2, 101, 0f));
                // A payer is offered nothing cheaper than the largest purchase (2.99).
                Assert.True(PopGiftBag(-1, false, 2, 0, 2.99f));
                // A payer whose largest purchase is 2.99 is offered Economy_Pack_5.
                Assert.Equal("Economy_Pack_5", ShownGiftAndClose());
                Assert.True(PopGiftBag(-1, true, 2, 0, 0f));
                Assert.Equal("Limited_Valuable_5", ShownGiftAndClose());
                // Bought as often as it may be: no limited pack is left, and asked for by id a plain one comes instead.
                bought[5] = 1;
                Assert.False(PopGiftBag(-1, true, 2, 0, 0f));
                // Asking for id 5 after its limit is reached opens the plain default pack instead
                // of failing.
                Assert.True(PopGiftBag(5, false, 2, 0, 0f));
                Assert.Equal("Super_Valuable_1", ShownGiftAndClose());
            }
            finally
            {
                bought[5] = limitedBought;
            }
        }

        [Fact]
        public void TimedOfferCountsDownAndClosesAtZeroDroppingTheOffer()
        {
            // A pending timed bag (13) that expires 20 seconds from now takes priority over the
            // normal offer, so UIGiftTime opens instead of UIGift.
            DB.SetInt("TimeBag", 13);
            DB.SetLong("TimeBagExpireDate", GlobalVars.TimeNow.AddSeconds(20).Ticks);
            try
            {
                Assert.True(PopGiftBag(-1, false, 2, 0, 0f));
                m_game.Frames(10);
                Assert.Same(Window<UIGiftTime>(), LoginState.Instance.GetPopUpWindow());
                Assert.InRange(TimeSpan.Parse(Text<UIGiftTime>("TimeCountDown")).TotalSeconds, 19, 20);
                m_game.Do("wait 10");
                Assert.InRange(TimeSpan.Parse(Text<UIGiftTime>("TimeCountDown")).TotalSeconds, 9, 10);
                // Halfway through, the key still exists. When the countdown reaches zero the
                // window closes itself and the key is deleted.
                Assert.True(DB.HasKey("TimeBag"));
                m_game.Do("wait 10");
                Assert.False(DB.HasKey("TimeBag"));
                AssertBackOnTheMap();
            }
            finally
            {
                // The key is deleted again in case an assertion failed before the countdown ran
                // out.
                DB.DeleteKey("TimeBag");
            }
        }

        [Fact]
        public void PackContentsShowAndTheirGoldEndsInTheCoins()
        {
            var statistics = LocalUser.Current.GameStatistics;
            bool hasPayment = statistics.HasPayment;
            float maxPurchase = statistics.MaxPurchase, total = PaymentManager.PurchaseInTotal;
            int coins = Coins, bought = LocalUser.Current.HasBuyGiftBags[13];
            // The test switches TestPays on and then off again in the finally block. With it on,
            // the purchase succeeds, unlike in the offer test above.
            StandardPurchasingModule.TestPays = true;
            try
            {
                // As the timed offer's PayBtn buys it: Limited_Fans_30 holds two gold rewards, 300 and 100.
                Window<UIStore>().BuyGiftBag(13);
                m_game.Frames(60);
                var item1 = Window<UINewItem>().GetChildComponent<Transform>("Item1");
                // Both gold rewards are merged into one entry, x400 (300 + 100), and the second
                // item slot stays hidden.
                Assert.Equal("x400", item1.FindComponent<UILabel>("ItemNum").text);
                Assert.False(Window<UINewItem>().GetChildComponent<Transform>("Item2").gameObject.activeSelf);
                m_game.Do("click UINewItem/Body/OKBtn");
                m_game.Do("wait 2");
                // The gold reaches the coins only after OK and a short wait.
                Assert.Equal(coins + 400, Coins);
                AssertBackOnTheMap();
            }
            finally
            {
                StandardPurchasingModule.TestPays = false;
                // The statistics, the total purchased, the bag's purchase count and the coins are
                // all put back, so later tests in the shared game see the earlier values.
                statistics.HasPayment = hasPayment;
                statistics.MaxPurchase = maxPurchase;
                PaymentManager.PurchaseInTotal = total;
                LocalUser.Current.HasBuyGiftBags[13] = bought;
                Coins = coins;
            }
        }

        [Fact]
        public void ComingSoonAndHeartsFullCloseWithTheirButtons()
        {
            // Each window is pushed onto the login state's popup stack and must be the top popup
            // until its own button closes it.
            LoginState.Instance.PopUpWindow(Window<UIComeingSoon>());
            m_game.Frames(10);
            Assert.Same(Window<UIComeingSoon>(), LoginState.Instance.GetPopUpWindow());
            m_game.Do("click UIComeingSoon/Board/OKBtn");
            AssertBackOnTheMap();

            LoginState.Instance.PopUpWindow(Window<UIHeartFull>());
            m_game.Frames(10);
            Assert.Same(Window<UIHeartFull>(), LoginState.Instance.GetPopUpWindow());
            m_game.Do("click UIHeartFull/Body/BackBtn");
            AssertBackOnTheMap();
        }

        [Fact]
        public void HeartsComeBackOneEveryHalfHourUpToTheMaximum()
        {
            try
            {
                // Other tests of the shared game may have left an unlimited-heart item running.
                GameUserItemManager.Instance.UseItem(PurchasedItem.Item_InfiniteHeart, Count(PurchasedItem.Item_InfiniteHeart));
                SetHearts(1, 600);
                // 600 minutes since the last heart is 20 half hours, far more than needed, so the
                // count is capped at the maximum instead of going past it.
                Assert.Equal(HeartManager.MaxHeartCount, HeartManager.HeartCount);

                SetHearts(3, 0);
                // Adding 6 hearts to 3 also stops at the maximum.
                HeartManager.AddHeart(6);
                Assert.Equal(HeartManager.MaxHeartCount, HeartManager.HeartCount);
                // A stage takes one; from full hearts the half hour starts now.
                HeartManager.EnterStage();
                Assert.Equal(HeartManager.MaxHeartCount - 1, HeartManager.HeartCount);
                Assert.InRange((GlobalVars.TimeUtcNow - HeartManager.GetHeartTime).TotalSeconds, 0, 0.1);
                SetHearts(0, 0);
                HeartManager.EnterStage();
                // Entering a stage with 0 hearts leaves the count at 0 rather than going negative.
                Assert.Equal(0, HeartManager.HeartCount);
            }
            finally
            {
                GameUserItemManager.Instance.UseItem(PurchasedItem.Item_InfiniteHeart, Count(PurchasedItem.Item_InfiniteHeart));
                // The finally block clears any unlimited-heart item and resets the hearts to full,
                // so the next test starts with full hearts.
                SetHearts(HeartManager.MaxHeartCount, 0);
            }
        }

        [Fact]
        public void ItemsUseTimedStockFirstAndNothingWhenTooFewAreOwned()
        {
            var items = GameUserItemManager.Instance;
            var item = PurchasedItem.ItemInGame_TimeStoper;
            try
            {
                // With none owned, UseItem returns false.
                Assert.False(items.UseItem(item, 1));
                items.AddItem(item, 1);
                // The third argument is a time limit in hours. The first call adds one item with
                // no time limit; the second adds one timed item with 2 hours.
                items.AddItem(item, 1, 2);
                // Added to the running timed stock, whose time is extended by the new limit.
                items.AddItem(item, 1, 3);
                var timed = items.GetBagItems().Single(p => p.Item == item && p.Type == GameUserItemManager.UserItemType.Time);
                Assert.Equal(2, timed.Count);
                // The timed stock now holds 2 items, and its time is 2 + 3 = 5 hours, less the
                // moment that has passed.
                Assert.InRange(timed.LeftTime.TotalHours, 4.99, 5);
                Assert.True(items.UseItem(item, 2));
                // Using 2 items took both from the timed stock, leaving only the stock with no
                // time limit.
                Assert.Equal(GameUserItemManager.UserItemType.Normal, items.GetBagItems().Single(p => p.Item == item).Type);
                Assert.False(items.UseItem(item, 2));
                // Asking for 2 when only 1 is owned fails and uses nothing.
                Assert.Equal(1, Count(item));
            }
            finally
            {
                items.UseItem(item, Count(item));
            }
        }

        [Fact]
        public void EncodedKeysAreSavedUnreadableAndReadBack()
        {
            int coins = Coins;
            try
            {
                Coins = coins + 1234;
                // The raw PlayerPrefs value under "Coins" does not contain the decimal number, yet
                // DB decodes it back to the same value.
                Assert.DoesNotContain((coins + 1234).ToString(), PlayerPrefs.GetString("Coins"));
                Assert.Equal(coins + 1234, DB.GetInt("Coins"));
            }
            finally
            {
                Coins = coins;
            }
        }
    }
}
