using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Ads through the adapter to the ad SDK stand-in, where no ad is ever ready.</summary>
    public class AdsTests
    {
        [Fact]
        public void WithNoVideoReadyTheVideoOffersStayHiddenAndTheGameGoesOn()
        {
            // The commands run in order, and tree prints the UI hierarchy after the store is
            // closed.
            var run = HostRun.Start(HostRun.NewDataFolder(), "wait 2", "click AddCoinBtn", "frames 30", "click CloseBtn", "frames 30", "tree", "quit");
            // Splitting on the host's clicked lines gives parts[0] before the first click,
            // parts[1] between the AddCoinBtn and CloseBtn clicks, and parts[2] after CloseBtn,
            // which holds the tree output.
            var parts = Regex.Split(run.Output, "^clicked .*$", RegexOptions.Multiline);

            // Fewer than 100 coins: closing the store closes it instead of offering the coins video.
            Assert.DoesNotContain("UIStore", parts[2]);
            Assert.DoesNotContain("UIAdsGetCoins", parts[2]);
            Assert.DoesNotContain("VideoADBtn", parts[2]);
            // The trailing space keeps Stage1 from matching a longer name such as Stage10; a map
            // stage in the tree means the game went back to the map.
            Assert.Contains("Stage1 ", parts[2]);
            // An exception anywhere in the run shows in its error stream and fails the test.
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void RemovedAdsShowNoAdWhenALevelPauses()
        {
            // Opens Stage1, starts it with PlayBtn, and after three seconds pauses with MainBtn;
            // the same commands run twice below.
            string[] pause = { "wait 2", "click Stage1", "frames 30", "click PlayBtn", "wait 3", "click MainBtn", "frames 10", "quit" };
            // The first run, with no pref set, proves a pause does write the native ad line to the
            // error stream, so its absence in the second run means something.
            Assert.Contains("show native ad", HostRun.Start(HostRun.NewDataFolder(), pause).Errors);

            var data = HostRun.NewDataFolder();
            // A tab-separated int pref line, AdsRemoved set to 1, added to the data folder before
            // the second run starts.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "i\tAdsRemoved\t1\n");
            var run = HostRun.Start(data, pause);
            // MainMenu/MainBtn in the output proves the pause menu did open, so the missing ad
            // line is not just a pause that never happened.
            Assert.Contains("MainMenu/MainBtn", run.Output);
            Assert.DoesNotContain("show native ad", run.Errors);
        }
    }

    /// <summary>The ad windows and the interstitial rules, on the shared game (it stays on the map).</summary>
    [Collection("Game")]
    public class AdsRuleTests
    {
        private readonly GameFixture m_game;

        public AdsRuleTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>An ad network whose interstitial and video readiness the test sets.</summary>
        private sealed class ReadyAds : AdsAdapter
        {
            public bool InsertReady;
            public bool VideoReady;
            /// <summary>
            /// Inserts and Videos count only the calls that reach these overrides, that is the ads
            /// the base rules let through.
            /// </summary>
            public int Inserts;
            public int Videos;

            public override bool IsInsertADReady(string id = "")
            {
                return InsertReady;
            }

            public override bool DoCanPlayVideo(string id = "")
            {
                return VideoReady;
            }

            public override bool ShowInsertAD(string id = "")
            {
                Inserts++;
                return true;
            }

            /// <summary>
            /// The callback is never run, so no reward that waits on a finished video is ever given
            /// with this network.
            /// </summary>
            public override void ShowVideo(Action callBack, string videoid = "")
            {
                Videos++;
            }
        }

        [Fact]
        public void InterstitialIsSkippedAfterRemoveAdsWithinTheIntervalAndWhenNoneIsReady()
        {
            float now = Time.realtimeSinceStartup;
            // longAgo is one second past ADInterval, so the interval alone would allow an ad; the
            // first call is refused only for the bought ad removal.
            float longAgo = now - GlobalVars.ADInterval - 1;
            var ads = new ReadyAds { InsertReady = true, LastTime = longAgo, HasBuyRemoveAds = true };
            Assert.False(ads.ShowInsertAD(false, "pause"));
            ads.HasBuyRemoveAds = false;
            // Now ADInterval minus 5 seconds have passed since the last ad, still inside the
            // interval, so this call is refused too.
            ads.LastTime = now - GlobalVars.ADInterval + 5;
            Assert.False(ads.ShowInsertAD(false, "pause"));
            Assert.Equal(0, ads.Inserts);

            ads.LastTime = longAgo;
            // With the interval passed and nothing removed the ad shows once; the call right after
            // it is refused, so the test expects a shown ad to start a new interval.
            Assert.True(ads.ShowInsertAD(false, "pause"));
            Assert.Equal(1, ads.Inserts);
            Assert.False(ads.ShowInsertAD(false, "pause"));
            Assert.Equal(1, ads.Inserts);

            // None ready: a ready video stands in, unless only a normal ad may show.
            ads.InsertReady = false;
            ads.VideoReady = true;
            ads.LastTime = longAgo;
            // Passing true allows only a normal interstitial, so the ready video is not used; the
            // call after it succeeds without a reset, so a refused call leaves LastTime as it was.
            Assert.False(ads.ShowInsertAD(true, "pause"));
            Assert.True(ads.ShowInsertAD(false, "pause"));
            Assert.Equal(1, ads.Videos);
            ads.VideoReady = false;
            // Reset so that only the lack of any ready ad can refuse the next call.
            ads.LastTime = longAgo;
            Assert.False(ads.ShowInsertAD(false, "pause"));
            Assert.Equal(1, ads.Videos);
        }

        [Fact]
        public void AdWindowsWithNoVideoGiveNothingAndClose()
        {
            // Coins are read first so the check below shows the video button paid nothing.
            int coins = LocalUser.Current.Coins;
            var getCoins = UIWindowManager.Singleton.GetUIWindow<UIAdsGetCoins>();
            LoginState.Instance.PopUpWindow(getCoins);
            m_game.Frames(5);
            m_game.Do("click VideoBtn");
            m_game.Frames(50);
            Assert.Equal(coins, LocalUser.Current.Coins);
            // The pop-up is still this window after the video attempt: with no video it neither
            // closes nor pays.
            Assert.Same(getCoins, LoginState.Instance.GetPopUpWindow());
            m_game.Do("click UIAdsGetCoins/CloseBtn");
            m_game.Frames(10);
            Assert.Null(LoginState.Instance.GetPopUpWindow());

            var watch = UIWindowManager.Singleton.GetUIWindow<UIGameEndWatchVideo>();
            watch.ShowWindow();
            m_game.Frames(5);
            m_game.Do("click PlayVideoBtn");
            m_game.Frames(50);
            // PlayVideoBtn still in the tree after its click shows the window stayed open; only
            // its CloseBtn hides it.
            Assert.Contains("PlayVideoBtn", Ui.Tree(m_game, "UIGameEndWatchVideo"));
            m_game.Do("click UIGameEndWatchVideo/Board/CloseBtn");
            m_game.Frames(10);
            Assert.DoesNotContain("PlayVideoBtn", Ui.Tree(m_game, "UIGameEndWatchVideo"));

            UIWindowManager.Singleton.GetUIWindow<UIMockADS>().MockADS("An advert");
            m_game.Frames(5);
            // The tree line carries the text passed to MockADS; CancelBtn then removes the
            // message.
            Assert.Contains("MockMsg (0,0) label=\"An advert\"", Ui.Tree(m_game, "UIMockADS"));
            m_game.Do("click UIMockADS/CancelBtn");
            m_game.Frames(10);
            Assert.DoesNotContain("MockMsg", Ui.Tree(m_game, "UIMockADS"));
        }
    }
}
