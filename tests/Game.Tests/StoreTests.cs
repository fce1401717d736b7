/*
 * Exercises the store in two ways. StoreTests starts a separate host for each test with a scripted
 * command list, then reads its printed output, cut at each "clicked" line, and its error stream.
 * StorePurchaseTests drive one shared running game through GameFixture: they open the store
 * directly, click nodes and read saved values. Each of these tests sets
 * StandardPurchasingModule.TestPays or edits the gift-bag catalogue, then restores it and closes
 * every popup in finally, so the next test in the collection starts from the same state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>The store from the HUD: its tabs and close, the timed offer, money purchases that the store answers unpaid, too few coins.</summary>
    public class StoreTests
    {
        /// <summary>Starts the host, opens the store from the HUD, runs the commands and quits.</summary>
        static HostRun InStore(string data, params string[] commands)
        {
            // The fixed prefix makes the HUD's AddCoinBtn the first "clicked" line of every run,
            // and every script ends with quit so the host exits.
            return HostRun.Start(data, new[] { "frames 50", "click AddCoinBtn", "frames 5" }.Concat(commands).Concat(new[] { "quit" }).ToArray());
        }

        /// <summary>What the host printed after the n-th "clicked" line (1: the HUD's click that opens the store), up to the next one.</summary>
        static string AfterClick(HostRun run, int n)
        {
            // Element 0 of the split is the text before any click, so index n is the text after
            // the n-th click. An index past the last click throws IndexOutOfRangeException rather
            // than returning an empty string.
            return Regex.Split(run.Output, "^clicked .*$", RegexOptions.Multiline)[n];
        }

        static int Requests(HostRun run, string productId)
        {
            // Counts whole lines of the form "[IAPManager] purchase <id>" in the error stream. The
            // optional \r allows CRLF line endings, and Regex.Escape makes the dots in the id
            // match only literal dots.
            return Regex.Matches(run.Errors, @"^\[IAPManager\] purchase " + Regex.Escape(productId) + @"\r?$", RegexOptions.Multiline).Count;
        }

        [Fact]
        public void StoreOpensFromTheHudOnCoinsSwitchesItsThreeTabsAndCloses()
        {
            // The clicks are numbered 1 AddCoinBtn, 2 TabBtn1, 3 TabBtn2, 4 TabBtn3 and 5
            // CloseBtn, and each AfterClick below reads the tree dump printed after one of them.
            var run = InStore(HostRun.NewDataFolder(),
                "tree UIStore", "click TabBtn1", "tree UIStore", "click TabBtn2", "tree UIStore",
                "click TabBtn3", "tree UIStore", "click CloseBtn", "frames 5", "tree UIStore");

            // After the opening click the store shows the coin tab by default, with no gift bags.
            var coins = AfterClick(run, 1);
            Assert.Contains("PriceBtnText1 (0,0) label=\"￥6\"", coins);
            Assert.Contains("LabelCoin (0,0) label=\"x 18000\"", coins);
            Assert.DoesNotContain("GiftBagTrans", coins);
            // TabBtn1 is the gift tab and TabBtn2 the item tab; TabBtn3 brings the coin buttons
            // back.
            var gifts = AfterClick(run, 2);
            Assert.Contains("GiftBagName (0,0) label=\"Super_Valuable_1\"", gifts);
            Assert.DoesNotContain("CoinBtn1", gifts);
            var items = AfterClick(run, 3);
            Assert.Contains("ItemPrice (0,0) label=\"80\"", items);
            Assert.DoesNotContain("GiftBagTrans", items);
            Assert.Contains("CoinBtn6", AfterClick(run, 4));
            // Below 100 coins the store offers coins for a video, but no video is ever ready.
            Assert.DoesNotContain("UIStore", AfterClick(run, 5));
            // After CloseBtn, neither the store nor the video-coins window appears in the output.
            Assert.DoesNotContain("UIAdsGetCoins", AfterClick(run, 5));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void TimedOfferCountsDownIsAskedForOnceAndEnds()
        {
            var data = HostRun.NewDataFolder();
            var expires = DateTime.Now.AddSeconds(120).Ticks;
            // PlayerPrefs.txt takes one tab-separated line per key: a type letter, the key and the
            // value. The expiry is written as local-time DateTime ticks, 120 seconds ahead of now.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "i\tTimeBag\t13\ns\tTimeBagExpireDate\t" + expires + "\n");

            // The coin tab is shown twice before the offer is bought.
            var run = InStore(data, "tree BuyItem0Btn", "click TabBtn1", "click TabBtn3", "click TimeBagBtn", "frames 10",
                "tree UIMessageBox", "click OKBtn", "wait 130", "tree UIStore");

            // Clicks: 1 AddCoinBtn, 2 TabBtn1, 3 TabBtn3, 4 TimeBagBtn, 5 OKBtn. The offer dump
            // follows the first click.
            var offer = AfterClick(run, 1);
            Assert.Contains("TimeBagBtnTxt (0,0) label=\"￥108\"", offer);
            // The 50 startup frames run before the dump, so the test expects between 60 and 119
            // seconds left, printed as 00:01:ss.
            Assert.Matches("TimeBagCountDown \\(0,0\\) label=\"00:01:\\d\\d\"", offer);
            // Showing the coin tab twice must not send a second purchase request for the offer.
            Assert.Equal(1, Requests(run, "com.lorrofen.candyworld.pack9"));
            Assert.Contains("The purchase failed.", AfterClick(run, 4));
            // After waiting 130 seconds the offer has expired, so the store shows plain coin
            // buttons and no offer button.
            var ended = AfterClick(run, 5);
            Assert.Contains("CoinBtn1", ended);
            Assert.DoesNotContain("BuyItem0Btn", ended);
            Assert.Null(HostRun.Saved(data, "TimeBag"));
        }

        [Fact]
        public void MoneyPurchasesAnsweredUnpaidShowTheFailureAndGrantNothing()
        {
            var data = HostRun.NewDataFolder();
            // The gift tab is shown twice before a bag is bought.
            var run = InStore(data, "click CoinBtn1", "frames 10", "tree UIMessageBox", "click OKBtn",
                "click TabBtn1", "click TabBtn3", "click TabBtn1", "click GiftItem1/Texture", "frames 10", "tree UIMessageBox",
                "click OKBtn", "frames 5", "tree MoneyNumber");

            // Clicks: 1 AddCoinBtn, 2 CoinBtn1, 3 OKBtn, 4 TabBtn1, 5 TabBtn3, 6 TabBtn1, 7 the
            // gift bag, 8 the last OKBtn.
            Assert.Contains("The purchase failed.", AfterClick(run, 2));
            Assert.Equal(1, Requests(run, "com.lorrofen.candyworld.coins100"));
            Assert.Contains("The purchase failed.", AfterClick(run, 7));
            Assert.Equal(1, Requests(run, "com.lorrofen.candyworld.pack3"));
            // The final MoneyNumber dump must show 0, and neither purchase total nor bag counts
            // may be saved, since nothing was paid.
            Assert.Contains("MoneyNumber (0,0) label=\"0\"", AfterClick(run, 8));
            Assert.Null(HostRun.Saved(data, "PurchaseInTotal"));
            Assert.Null(HostRun.Saved(data, "HasBuyGiftBags"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void StoreItemWithTooFewCoinsOffersTheCoinTab()
        {
            // Clicks: 1 AddCoinBtn, 2 TabBtn2 (items), 3 the first item, 4 ConfirmBtn on the
            // shortage message.
            var run = InStore(HostRun.NewDataFolder(), "click TabBtn2", "click Item0/ItemBtn", "frames 5", "tree UIMessageBox",
                "click ConfirmBtn", "frames 5", "tree UIStore");

            Assert.Contains("You do not have enough coins.", AfterClick(run, 3));
            // Confirming the shortage message closes it and switches the store to the coin tab,
            // and it opens no item window.
            var after = AfterClick(run, 4);
            Assert.Contains("CoinBtn1", after);
            Assert.DoesNotContain("ItemBtn", after);
            Assert.DoesNotContain("UIMessageBox", after);
            Assert.DoesNotContain("UIGetItem", after);
        }
    }

    /// <summary>
    /// Purchases in the shared game: paid ones (the store stand-in set to pay), coin-priced bags,
    /// store items, what PaymentManager.Update grants, and the catalogue's lookups.
    /// </summary>
    [Collection("Game")]
    public class StorePurchaseTests
    {
        readonly GameFixture m_game;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test first lets the shared game run
        /// 60 frames.
        /// </summary>
        public StorePurchaseTests(GameFixture game)
        {
            m_game = game;
            m_game.Frames(60);
        }

        static State Popups
        {
            get { return BaseApplication.BaseSingleton.mCurGameState; }
        }

        static UIStore Store
        {
            get { return UIWindowManager.Singleton.GetUIWindow<UIStore>(); }
        }

        static bool Shown(UIWindow window, string node)
        {
            // True only when the window is visible and the named child is active in the hierarchy,
            // so a node hidden by its parent counts as not shown.
            return window.Visible && window.GetChildComponent<Transform>(node).gameObject.activeInHierarchy;
        }

        /// <summary>The coins saved; the HUD's amount holds back what a window still flies to it.</summary>
        static int Wallet
        {
            get { return DB.GetInt("Coins"); }
        }

        static int Hammers
        {
            get { return GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer); }
        }

        void CloseAll()
        {
            // Closes the top popup one at a time until none is left, then runs frames so the
            // closing takes effect.
            while (Popups.GetPopUpWindow() != null)
            {
                Popups.ClosePopUpWindow(true, false);
            }
            m_game.Frames(5);
        }

        [Fact]
        public void PaidCoinPackIsGrantedOnceAndAddsToPurchaseInTotal()
        {
            int coins = Wallet;
            float total = PaymentManager.PurchaseInTotal;
            StandardPurchasingModule.TestPays = true;
            try
            {
                LoginState.Instance.PopUpStoreUI();
                m_game.Do("click CoinBtn1");
                m_game.Frames(10);
                // The pack adds 100 coins, and its price of 6 is added to the saved purchase
                // total.
                Assert.Equal(coins + 100, Wallet);
                Assert.Equal(total + 6f, DB.GetFloat("PurchaseInTotal"));
                Assert.Equal("Purchase complete! You got 100 coins.", UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().GetChildComponent<UILabel>("MessageLabel").text);
                m_game.Frames(10);
                // After ten more frames the wallet is unchanged, so the paid purchase was granted
                // only once.
                Assert.Equal(coins + 100, Wallet);
            }
            finally
            {
                StandardPurchasingModule.TestPays = false;
                CloseAll();
            }
        }

        [Fact]
        public void PaidGiftBagGrantsItsRewardsOnceAndShowsThem()
        {
            int coins = Wallet;
            int hammers = Hammers;
            // HasBuyGiftBags is indexed by bag id, and the saved string is a comma-separated list
            // in the same order.
            int bought = LocalUser.Current.HasBuyGiftBags[1];
            StandardPurchasingModule.TestPays = true;
            try
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
                m_game.Do("click GiftItem1/Texture");
                m_game.Frames(10);
                // Super_Valuable_1: 150 coins and a hammer.
                Assert.Equal(coins + 150, Wallet);
                Assert.Equal(hammers + 1, Hammers);
                Assert.Equal(bought + 1, LocalUser.Current.HasBuyGiftBags[1]);
                Assert.Equal((bought + 1).ToString(), DB.GetString("HasBuyGiftBags").Split(',')[1]);
                var shown = UIWindowManager.Singleton.GetUIWindow<UINewItem>();
                Assert.Equal("x150", shown.GetChildComponent<UILabel>("ItemNum").text);
                Assert.True(Shown(shown, "Item2"));
                // The coins fly to the HUD after OK.
                m_game.Do("click UINewItem/Body/OKBtn");
                // Waits 150 frames for the coins to fly to the HUD, after which LocalUser.Coins
                // has caught up with the saved value.
                m_game.Frames(150);
                Assert.False(shown.Visible);
                Assert.Equal(coins + 150, Wallet);
                Assert.Equal(Wallet, LocalUser.Current.Coins);

                // Bag 12, as the other windows buy it through the store, also removes the ads.
                Store.BuyGiftBag(12);
                m_game.Frames(10);
                // The test expects bag 12 to add 1500 coins on top of the first bag's 150, and to
                // set AdsRemoved.
                Assert.Equal(coins + 150 + 1500, Wallet);
                Assert.Equal(1, DB.GetInt("AdsRemoved"));
                Assert.True(GlobalVars.Ads.HasBuyRemoveAds);
            }
            finally
            {
                StandardPurchasingModule.TestPays = false;
                CloseAll();
            }
        }

        [Fact]
        public void CoinPricedBagTakesItsPriceOnceAndWithTooFewCoinsOffersTheCoinTab()
        {
            // The price is 40 more than the current wallet, so the first try must fail. After
            // AddCoins(100) the wallet is 60 above the price.
            var bag = new GiftBag
            {
                Id = 98, Name = "Coin_Bag", PayType = 0, Price = Wallet + 40, PayIndex = 0, BuyCount = -1,
                ShowInStore = true, IsOpen = true, Order = 0, ImgBg = "GiftBg1",
                Rewards = CapsConfig.TranslateStrToRewards("PetPoint:5,ItemInGame_Hammer:2"),
            };
            // The bag goes into the shared catalogue, and finally removes it again so later tests
            // never see it.
            CapsConfig.GiftBags.Add(bag);
            try
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
                int coins = Wallet;
                m_game.Do("click GiftItem1/Texture");
                m_game.Do("click ConfirmBtn");
                m_game.Frames(5);
                Assert.Equal(coins, Wallet);
                // A failed coin purchase switches the store to the coin tab, whose GoldTrans node
                // is then shown.
                Assert.True(Shown(Store, "GoldTrans"));

                PaymentManager.GetInstance().AddCoins(100);
                coins = Wallet;
                int hammers = Hammers;
                int petPoints = LocalUser.Current.PetPoint;
                // The failure left the coin tab open, so the gift tab is selected again before
                // retrying. The confirmation text checked next shows the click reached this bag.
                Store.SetTab(UIStore.StoreTab.GIFT);
                m_game.Do("click GiftItem1/Texture");
                Assert.Equal("Buy Coin_Bag with coins?", UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().GetChildComponent<UILabel>("MessageLabel").text);
                m_game.Do("click ConfirmBtn");
                m_game.Frames(5);
                // Worked example with wallet W before the top-up: the price is W+40, the wallet
                // becomes W+100, and 60 coins are left after buying.
                Assert.Equal(coins - (int)bag.Price, Wallet);
                Assert.Equal(hammers + 2, Hammers);
                Assert.Equal(petPoints + 5, LocalUser.Current.PetPoint);
                Assert.Equal(1, LocalUser.Current.HasBuyGiftBags[98]);
                // The hammers are shown; pet points take no slot.
                var shown = UIWindowManager.Singleton.GetUIWindow<UINewItem>();
                Assert.True(Shown(shown, "Item1"));
                Assert.False(Shown(shown, "Item2"));
            }
            finally
            {
                CapsConfig.GiftBags.Remove(bag);
                CloseAll();
            }
        }

        [Fact]
        public void SecondBagIsTheCoinPackWhoseItemsCloseTheirWindowOnOk()
        {
            // The 300 coins added here cover the price that the bag clicked below is expected to
            // take.
            PaymentManager.GetInstance().AddCoins(300);
            int coins = Wallet;
            int hammers = Hammers;
            int exceptions = Engine.ExceptionCount;
            try
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
                m_game.Do("click GiftItem1/Texture 2");
                m_game.Do("click ConfirmBtn");
                m_game.Frames(5);
                // The test expects 300 coins taken and two hammers granted.
                Assert.Equal(coins - 300, Wallet);
                Assert.Equal(hammers + 2, Hammers);
                var shown = UIWindowManager.Singleton.GetUIWindow<UINewItem>();
                Assert.True(Shown(shown, "Item2"));
                m_game.Do("click UINewItem/Body/OKBtn");
                m_game.Frames(100);
                Assert.False(shown.Visible);
                // An unchanged Engine.ExceptionCount shows that closing the items window with OK
                // raised no exception.
                Assert.Equal(exceptions, Engine.ExceptionCount);
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void StoreItemTakesItsPriceForOneOrThreeAtTheDiscount()
        {
            // Adds enough coins for both buys: 80 for one item, then 204 for three.
            PaymentManager.GetInstance().AddCoins(300);
            int coins = Wallet;
            int hammers = Hammers;
            try
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.ITEM);
                m_game.Do("click Item0/ItemBtn");
                m_game.Frames(5);
                m_game.Do("click Buy1Btn");
                m_game.Frames(5);
                Assert.Equal(coins - 80, Wallet);
                Assert.Equal(hammers + 1, Hammers);

                m_game.Do("click Item0/ItemBtn");
                m_game.Frames(5);
                m_game.Do("click Buy3Btn");
                m_game.Frames(5);
                // Three items cost 204 instead of 3 × 80 = 240, so the total taken is 284 and the
                // player has four more hammers.
                Assert.Equal(coins - 80 - 204, Wallet);
                Assert.Equal(hammers + 4, Hammers);
                Assert.False(UIWindowManager.Singleton.GetUIWindow<UIGetItem>().Visible);
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void UpdateGrantsADeliveredPurchaseOnceAndOnlyForTheItemBeingPaid()
        {
            var payment = PaymentManager.GetInstance();
            // TestPays is false here, so this leaves an unpaid purchase of CoinPackage2 open;
            // CloseAll then dismisses its failure popup.
            payment.BuyCoins((int)PayIndex.CoinPackage2);
            m_game.Frames(5);
            CloseAll();
            int coins = Wallet;

            // Restoring clears the purchase's callback; the store stand-in holds nothing to restore.
            payment.Restore();
            m_game.Frames(5);
            Assert.Equal(coins, Wallet);

            // A late delivery of the pack being paid gets the default coin grant; another product is dropped.
            payment.OnPurchased(payment.GetPaymentSubItem((int)PayIndex.CoinPackage2).ProductId);
            payment.OnPurchased(payment.GetPaymentSubItem((int)PayIndex.CoinPackage6).ProductId);
            m_game.Frames(3);
            // Only the CoinPackage2 delivery is granted, 700 coins. The CoinPackage6 delivery adds
            // nothing.
            Assert.Equal(coins + 700, Wallet);
            m_game.Frames(3);
            // Three more frames leave the wallet unchanged, so the late delivery is granted once.
            Assert.Equal(coins + 700, Wallet);
            CloseAll();
        }
    }
}
