/*
 * Checks the game's cloud side while no server answers. CloudTests launches separate host runs
 * through HostRun, drives them with scripted commands, and reads their printed node trees, error
 * log and saved PlayerPrefs.txt. CloudWindowTests works inside the shared GameFixture instead. It
 * opens the social, profile, report and connection windows directly, and it fires failing cloud
 * requests and head downloads, then waits on frames for their callbacks. Every shared-game test
 * ends by closing all popups, so the next test starts from the bare map.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The cloud at the start (its server does not answer), the player's card and name, the downloaded configuration.</summary>
    public class CloudTests
    {
        [Fact]
        public void StartRegistersOverHttpFailsAtOnceAndTheGamePlaysOffline()
        {
            // Five commands in one run: let the HUD settle, print it, open the player's card,
            // print the card, then quit.
            var run = HostRun.Start(HostRun.NewDataFolder(), "frames 50", "tree UIHud", "click MyInfoBtn", "tree UIUserInfo", "quit");

            // The server URL points at port 1 on the loopback address, so registration fails at
            // once rather than waiting for a timeout.
            Assert.Contains("[Cloud] try to register with:", run.Errors);
            Assert.Contains("can't connect server! http://127.0.0.1:1/api/apps/match3game/users", run.Errors);
            // Offline the HUD hides the social board and the connection indicator shows nothing.
            Assert.Contains("MoneyNumber", run.Output);
            Assert.DoesNotContain("SocialBtn", run.Output);
            Assert.DoesNotContain("UICloudConnect", run.Output);
            // With no cloud user the card falls back to the placeholder name "User" and an id of
            // "--".
            Assert.Contains("NameLabel (0,0) label=\"User\"", run.Output);
            Assert.Contains("UserIdLabel (0,0) label=\"--\"", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void NameAndHeadChosenInUIChangeNameAreKeptAfterARestartAndATooShortNameIsRefused()
        {
            // Both runs share this data folder, so the second one reads what the first one saved.
            var data = HostRun.NewDataFolder();
            // "Bo" has two letters, so OKBtn is refused and the window stays open. That is why the
            // tree printed after it still shows NameTxt with "Bo", and why "Bobby" never appears
            // in the printed output.
            var run = HostRun.Start(data, "frames 50", "click MyInfoBtn", "click ChangeNameBtn", "type NameTxt Bo", "click OKBtn",
                "tree UIChangeName", "click Heads/Head1(Clone)", "type NameTxt Bobby", "click OKBtn", "frames 5", "tree UIChangeName", "quit");

            Assert.Contains("EnterNameLabel (0,0) label=\"Enter a name of more than 3 letters\"", run.Output);
            Assert.Contains("NameTxt (0,0) label=\"Bo\"", run.Output);
            Assert.DoesNotContain("label=\"Bobby\"", run.Output);
            // The accepted name is checked in the saved file, because after OKBtn succeeds the
            // change-name window is gone from the tree.
            Assert.Equal("Bobby", HostRun.Saved(data, "DisplayName"));

            var again = HostRun.Start(data, "frames 50", "click MyInfoBtn", "tree UIUserInfo", "quit");
            Assert.Contains("NameLabel (0,0) label=\"Bobby\"", again.Output);
            // The head picked as Head1(Clone) shows on the card as sprite Head2 after the restart.
            Assert.Contains("BeforeLoadingImg (0,0) sprite=Head2", again.Output);
            Assert.DoesNotContain("Exception", run.Errors + again.Errors);
        }

        [Fact]
        public void SavedDownloadedConfigurationReplacesTheBuiltInTable()
        {
            var data = HostRun.NewDataFolder();
            // A run that only quits sets up PlayerPrefs.txt before the downloaded configuration is
            // appended to it.
            HostRun.Start(data, "quit");
            // The table text is one tab-separated GiftBag row; its name column, Downloaded_Pack,
            // is what the store must show.
            var tables = new JObject { ["GiftBag"] = "31\tDownloaded_Pack\t0\t3.99\t0.99\t7\t1\t-1\t1\t1\t1\tGiftBg1\tGold:150" };
            // A string entry has the form "s", key and value, separated by tabs. The value is the
            // table JSON, gzip-compressed and then Base64-encoded by Gzip.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "s\tDownloadedConfigContent\t" + Gzip(tables.ToString()) + "\n");

            var run = HostRun.Start(data, "frames 50", "click AddCoinBtn", "click TabBtn1", "tree GiftBagTrans", "quit");

            Assert.Contains("GiftBagName (0,0) label=\"Downloaded_Pack\"", run.Output);
            // Super_Valuable_1 appears only when the built-in table is used, so its absence shows
            // the downloaded table replaced it instead of adding to it.
            Assert.DoesNotContain("Super_Valuable_1", run.Output);
        }

        static string Gzip(string text)
        {
            // The MemoryStream is not disposed here, because ToArray still has to read it after
            // the gzip stream closes.
            var output = new MemoryStream();
            // Disposing the GZipStream at the end of the using block writes the last compressed
            // block and the gzip footer. Reading the bytes before that point would give truncated
            // data.
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    /// <summary>The social and profile windows and the cloud client's failures, in the shared game (offline).</summary>
    [Collection("Game")]
    public class CloudWindowTests
    {
        readonly GameFixture m_game;

        /// <summary>
        /// xUnit creates a new instance for every test, so each test first runs 60 frames of the
        /// shared game.
        /// </summary>
        public CloudWindowTests(GameFixture game)
        {
            m_game = game;
            m_game.Frames(60);
        }

        static State Popups
        {
            // The current game state owns the popup stack that the tests open, inspect and close.
            get { return BaseApplication.BaseSingleton.mCurGameState; }
        }

        static T Window<T>() where T : UIWindow, new()
        {
            return UIWindowManager.Singleton.GetUIWindow<T>();
        }

        static bool Shown(UIWindow window, string node)
        {
            // A node counts as shown only when its window is visible and the node is active in the
            // hierarchy. A child that is active while its parent is hidden does not count.
            return window.Visible && window.GetChildComponent<Transform>(node).gameObject.activeInHierarchy;
        }

        void CloseAll()
        {
            // Popups are closed one at a time until none remain. The 5 frames afterwards let the
            // closing finish before the next test starts.
            while (Popups.GetPopUpWindow() != null)
            {
                Popups.ClosePopUpWindow(true, false);
            }
            m_game.Frames(5);
        }

        [Fact]
        public void AddFriendFallsBackToAddByNumberWhenTheSuggestionsFail()
        {
            try
            {
                var window = Window<UIAddFriend>();
                window.ShowAddFriendUI();
                // The AddFriend board shows only after the suggestion request fails, so the test
                // waits for it through Until and does not check on the first frame.
                Assert.True(m_game.Until(() => Shown(window, "AddFriend")));
                Assert.False(Shown(window, "Users"));
                // Even offline, the add-by-number board shows the current cloud user's NumberId.
                Assert.Equal(CloudLoginManager.Instance.CurrentUser.NumberId.ToString(), window.GetChildComponent<UILabel>("UserID").text);
                m_game.Do("click UIAddFriend/Body/CancelBtn");
                m_game.Frames(5);
                Assert.Null(Popups.GetPopUpWindow());
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void CommentSavesNeedPopRateOnlyForFiveStarsAndClosesItself()
        {
            // Deleting the key first means HasKey below can only become true through this test's
            // own rating.
            DB.DeleteKey("NeedPopRate");
            try
            {
                var window = Window<UIComment>();
                foreach (var star in new[] { "Star4", "Star5" })
                {
                    Popups.PopUpWindow(window);
                    // Pressing OK before a star is chosen leaves the prompt text in place, as the
                    // next assertion checks.
                    m_game.Do("click UIComment/Body/OKBtn");
                    Assert.Equal("Do you like the game? Rate it!", window.GetChildComponent<UILabel>("CommentInfoTxt").text);
                    m_game.Do("click " + star);
                    m_game.Do("click UIComment/Body/OKBtn");
                    Assert.Equal("Thank you for your rating!", window.GetChildComponent<UILabel>("CommentInfoTxt").text);
                    // The four-star pass must not create the key; the five-star pass must.
                    Assert.Equal(star == "Star5", DB.HasKey("NeedPopRate"));
                    // The window closes itself after the thank-you text; 250 frames gives it time
                    // to do so.
                    m_game.Frames(250);
                    Assert.False(window.Visible);
                }
                // Only the five-star pass wrote NeedPopRate, and it wrote 1.
                Assert.Equal(1, DB.GetInt("NeedPopRate"));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void ReportWaitsForItsUploadAndForgetsTheTextOnClose()
        {
            try
            {
                var window = Window<UIReport>();
                Popups.PopUpWindow(window);
                m_game.Do("type InputLabel Someone cheats");
                m_game.Do("click UIReport/Body/OKBtn");
                var wait = Window<UIWait>();
                Assert.True(wait.Visible);
                Assert.Equal("Sending your report...", wait.GetChildComponent<UILabel>("WaitLabel").text);
                // The upload cannot reach a server, so the wait window stays up until it gives up,
                // which happens within 550 frames.
                m_game.Frames(550);
                Assert.False(wait.Visible);
                m_game.Do("click UIReport/Body/CloseBtn");
                Assert.Equal(string.Empty, window.GetChildComponent<UIInput>("InputLabel").value);
                Assert.Null(Popups.GetPopUpWindow());
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void SocialOfflineListsNoFriendsAsksToSignInToInviteAndOpensCards()
        {
            try
            {
                var social = Window<UISocial>();
                social.ShowSocialUI();
                Assert.True(Shown(social, "NoFriendLabel"));
                Assert.False(Shown(social, "FriendItem1"));

                m_game.Do("click InviteBtn");
                Assert.True(Window<UINeedLogin>().Visible);
                m_game.Do("click UINeedLogin/Body/CancelBtn");
                m_game.Frames(5);
                Assert.False(Window<UINeedLogin>().Visible);
                // Cancelling the sign-in prompt returns to the social window as the top popup, not
                // to the map.
                Assert.Same(social, Popups.GetPopUpWindow());

                var card = Window<UIUserInfo>();
                // An arbitrary id with an empty third argument shows another player's card. It
                // shows only the given name, "--" for the stage, and no rename button.
                card.ShowDetailsByUserId("someone", "Ann", string.Empty);
                Assert.Equal("Ann", card.GetChildComponent<UILabel>("NameLabel").text);
                Assert.Equal("--", card.GetChildComponent<UILabel>("StageLabel").text);
                Assert.False(Shown(card, "ChangeNameBtn"));
                m_game.Do("click UIUserInfo/Body/CloseBtn");
                m_game.Do("click UISocial/Body/MyInfoBtn");
                // Reopening the card from MyInfoBtn switches it to the local player, which brings
                // the rename button back.
                Assert.Equal(LocalUser.Current.GetDisplayName(), card.GetChildComponent<UILabel>("NameLabel").text);
                Assert.True(Shown(card, "ChangeNameBtn"));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void InviteListsTheSocialFriendsSelectedAndSendCloses()
        {
            // This is the shared singleton list; the finally block clears it so other tests see no
            // friends.
            var friends = SocialDatas.Instance.FriendsOutsideGameList;
            friends.Add(new SocialUser { Id = "f1", Name = "Ann" });
            friends.Add(new SocialUser { Id = "f2", Name = "Ben" });
            try
            {
                var window = Window<UIInviteFriendsPop>();
                Popups.PopUpWindow(window);
                var heads = window.mUIObject.GetComponentsInChildren<UIToggle>();
                // Two friends produce three toggles, and all of them start selected. Index 2 is
                // the second friend, Ben.
                Assert.Equal(3, heads.Length);
                Assert.All(heads, toggle => Assert.True(toggle.value));
                Assert.Equal("Ben", heads[2].GetComponentInChildren<UILabel>().text);
                m_game.Do("click SendBtn");
                m_game.Frames(5);
                Assert.False(window.Visible);
            }
            finally
            {
                friends.Clear();
                CloseAll();
            }
        }

        [Fact]
        public void ConnectionWindowsWaitForALoginThatTheOfflineGameNeverReports()
        {
            try
            {
                var connect = Window<UICloudConnect>();
                connect.ShowWifiState();
                // The connection indicator stays hidden while the game is offline.
                Assert.False(connect.Visible);

                bool called = false;
                var waiting = Window<UIConnectWaitting>();
                waiting.ShowConnecting(() => called = true);
                Assert.True(waiting.Visible);
                CloudLoginManager.Instance.ChangeLoginState(KiiLoginState.LoginSuccess);
                // Asking for LoginSuccess does not move the offline state, so the waiting window
                // never gets its login and stays open.
                Assert.Equal(KiiLoginState.OffLine, CloudLoginManager.Instance.CurrLoginState);
                Assert.True(waiting.Visible);
                m_game.Do("click UIConnectWaitting/Body/CloseBtn");
                m_game.Frames(5);
                Assert.False(waiting.Visible);
                // Closing the waiting window by hand does not run the callback it was given.
                Assert.False(called);
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void FailedCloudRequestsReachTheirCallbacks()
        {
            // The non-null starting values mean the null checks below can only pass if the
            // callbacks really set them.
            CloudRequestState login = null, code = null;
            CloudGameUser loggedIn = new CloudGameUser();
            JObject answer = new JObject();
            new CloudGameUser { Account = "nobody", Passward = "none" }.Login((user, state) =>
            {
                loggedIn = user;
                login = state;
            });
            new CloudServerCodeEntry().Execute("getScore", new JObject { ["stage"] = 1 }, (json, state) =>
            {
                answer = json;
                code = state;
            });

            Assert.True(m_game.Until(() => login != null && code != null));
            Assert.Null(loggedIn);
            Assert.False(login.ResponseSuccess);
            // Both the login and the server-code call report the same code, -9999, when the
            // request fails.
            Assert.Equal(-9999, login.ResponseCode);
            Assert.Null(answer);
            Assert.Equal(-9999, code.ResponseCode);
            // The server-code URL is built from the app path and the function name given to
            // Execute.
            Assert.EndsWith("/api/apps/match3game/server-code/versions/current/getScore", code.Url);
        }

        [Fact]
        public void AHeadWhoseDownloadFailedOrWhoseTextureWentIsDownloadedForTheNextRequest()
        {
            // Nothing answers at ServerUrl, so this download always fails. Asking twice shows that
            // the failure is not cached as an answer.
            string failed = CloudInitializing.ServerUrl + "/failed.png";
            Assert.True(Answered(failed));
            Assert.True(Answered(failed));

            // A head server that takes its time: the texture goes before the download ends.
            var server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port. The listener accepts connections but
            // never replies, so the download hangs until the server is stopped.
            server.Start();
            string gone = "http://127.0.0.1:" + ((System.Net.IPEndPoint)server.LocalEndpoint).Port + "/gone.png";
            var head = new GameObject("GoneHead").AddComponent<SocialHeadTexture>();
            head.TryDisplayHead(gone);
            // The head's object is destroyed while its download is still running. One frame later
            // the server stops, so the download ends with no texture to show.
            UnityEngine.Object.Destroy(head.gameObject);
            m_game.Frames(1);
            server.Stop();
            Assert.True(Answered(gone));
        }

        /// <summary>Asks for the head each frame until a request is answered (one asked while it downloads is not).</summary>
        bool Answered(string url)
        {
            bool answered = false;
            // Until runs the check repeatedly, with a limit of 10. A request made while the same
            // URL is still downloading gets no callback, so the loop keeps asking until one does.
            return m_game.Until(() =>
            {
                CloudLoginManager.Instance.DownLoadHead(url, img => answered = true);
                return answered;
            }, 10);
        }
    }
}
