/*
 * Drives the map screen and its HUD in two ways and checks what they print. MapTests starts the
 * host on a fresh data folder, gives it a list of commands, and reads the printed trees and the
 * keys saved afterwards. MapRuleTests works on the shared game fixture instead. Its constructor
 * records the progress keys and the counts of two items, SetProgress reloads the game and
 * re-enters the map, and Dispose closes pop-ups, writes the recorded keys back and reloads. The
 * helpers Tree, Point and Popup turn the printed tree and the open pop-up into strings that the
 * tests can assert on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The map and HUD jobs, each through the host on a save of its own (the HUD's coin and my-info
    /// buttons are covered by the store and cloud tests).
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void FreshMapShowsStageOneOpenAndCurrentAndItsClickOpensTheStageInfo()
        {
            // Each command string is one host step. "tree X" prints the hierarchy under X, "click
            // X" presses it, and "wait" or "frames" let time pass. Stage2 is clicked first, so the
            // first UIStageInfo tree shows what a locked stage opens.
            var run = HostRun.Start(HostRun.NewDataFolder(), "wait 1", "tree Map3D", "click Stage2", "frames 3",
                "tree UIStageInfo", "click Stage1", "wait 1", "tree UIStageInfo", "quit");

            // Cuts the output at the first echoed "clicked", so the checks below see only the map
            // as it was printed before any click.
            var map = run.Output.Substring(0, run.Output.IndexOf("clicked", StringComparison.Ordinal));
            Assert.Matches(@"Stage1 \(.*\n +Point \(.*sprite=MapPointStar0\n +Current ", map);
            Assert.Matches(@"Stage2 \(.*\n +Point \(.*sprite=MapPointLock\n", map);
            // Only one stage on the map may carry the Current marker.
            Assert.Single(map.Split('\n'), l => l.Trim().StartsWith("Current "));
            Assert.Contains("Head (-150,", map);
            // The locked stage opens nothing; the open one opens its info.
            Assert.Single(run.Output.Split('\n'), l => l.StartsWith("UIStageInfo"));
            Assert.Contains("StageLabel (0,0) label=\"Level 1\"", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void HudShowsTheSavedHeartsAndItsMusicAndSoundSwitchesSurviveARestart()
        {
            var data = HostRun.NewDataFolder();
            // Adds tab-separated entries of the form type letter, key, value. They set two hearts
            // and a heart time of the current UTC tick count, and the HUD's count must show the 2.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"),
                "i\tHeartCount\t2\ns\tHeartTime\t" + DateTime.UtcNow.Ticks + "\n");
            // Music is switched off in the HUD's menu, sound in the settings window.
            var first = HostRun.Start(data, "wait 1", "tree UIHud", "click MainBtn", "frames 3", "click MusicBtn",
                "click SettingBtn", "wait 1", "click UISetting/Board/SoundBtn", "quit");
            Assert.Contains("HeartCount (0,0) label=\"2\"", first.Output);
            Assert.Contains("MoneyNumber (0,0) label=\"0\"", first.Output);
            // Saved reads a key back from the data folder after the run. Here "0" for both Music
            // and SFX is what the switches wrote.
            Assert.Equal("0", HostRun.Saved(data, "Music"));
            Assert.Equal("0", HostRun.Saved(data, "SFX"));

            // A second run on the same folder acts as the restart, so the off state must come from
            // the saved keys alone.
            var second = HostRun.Start(data, "wait 1", "click MainBtn", "frames 3", "tree MainMenu",
                "click SettingBtn", "wait 1", "tree UISetting", "quit");
            Assert.Contains("MusicBtn (0,0) sprite=BtnMusicOff", second.Output);
            Assert.Contains("SoundBtn (0,0) sprite=BtnSoundOff", second.Output);
            // Each switch also has a State child, and the regex needs it directly on the line
            // after the button with the SettingOff sprite.
            Assert.Matches(@"MusicBtn \(0,0\)\n +State \(0,0\) sprite=SettingOff", second.Output);
            Assert.Matches(@"SoundBtn \(0,0\)\n +State \(0,0\) sprite=SettingOff", second.Output);
            Assert.DoesNotContain("Exception", first.Errors + second.Errors);
        }

        [Fact]
        public void HudButtonsOpenTheirWindowsAndQuitEndsTheGame()
        {
            var data = HostRun.NewDataFolder();
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"),
                "i\tHeartCount\t2\ns\tHeartTime\t" + DateTime.UtcNow.Ticks + "\n");
            // Every window is closed by its own close button before the next HUD button is
            // clicked. MainBtn is clicked again where the menu has to be reopened to reach
            // AddHeartBtn and OutBtn.
            var run = HostRun.Start(data, "wait 1", "click MainBtn", "frames 3",
                "click HelpBtn", "wait 1", "tree UIHowToPlay", "click UIHowToPlay/Board/CloseBtn", "wait 1",
                "click BagBtn", "wait 1", "tree UIBaggage", "click UIBaggage/Body/CloseBtn", "wait 1",
                "click ArchivementBtn", "wait 1", "tree UIArchivement", "click UIArchivement/CancelBtn", "wait 1",
                "click MainBtn", "wait 1",
                "click AddHeartBtn", "wait 1", "tree UINoMoreHearts", "click UINoMoreHearts/Body/CloseBtn", "wait 1",
                "click MainBtn", "frames 3", "click OutBtn", "wait 1", "tree UIQuitConfirm",
                "click UIQuitConfirm/Board/ConfirmBtn", "frames 3", "tree UIHud");

            var lines = run.Output.Split('\n');
            // Each window must have printed its root line at least once, which shows that its
            // button opened it.
            foreach (var window in new[] { "UIHowToPlay", "UIBaggage", "UIArchivement", "UINoMoreHearts", "UIQuitConfirm" })
            {
                Assert.Contains(lines, l => l.StartsWith(window + " "));
            }
            // Confirming the quit ends the application: the last tree is never printed.
            Assert.DoesNotContain(lines, l => l.StartsWith("UIHud "));
            Assert.DoesNotContain("Exception", run.Errors);
        }
    }

    /// <summary>The rules beneath the map and HUD jobs, on the shared game; each test puts the progress back.</summary>
    [Collection("Game")]
    public class MapRuleTests : IDisposable
    {
        /// <summary>
        /// The integer keys that the tests change. They are read with GetInt and written back with
        /// SetInt.
        /// </summary>
        static readonly string[] IntKeys = { "StageAvailableCount", "FinishedStageCount", "PassedBlockerStage", "NeedMoveHeadToNextStage", "Coins", "HeartCount", "DailyGetRewardDay", "DailyRewardedDay", "NeedPlayArearTip" };
        /// <summary>
        /// The text keys, read and restored as strings. Their order follows IntKeys in m_saved and
        /// in the key list that Dispose builds, so the two lists must stay in step.
        /// </summary>
        static readonly string[] TextKeys = { "StageStars", "HeartTime", "EveryDayFlag" };

        /// <summary>
        /// Items the tests may add, whose surplus Dispose uses up again.
        /// </summary>
        static readonly PurchasedItem[] Items = { PurchasedItem.ItemPreGame_UnlockLevel, PurchasedItem.ItemInGame_Hammer };

        readonly GameFixture m_game;
        /// <summary>
        /// One entry per key, IntKeys first and then TextKeys. Each entry is a boxed int, a string,
        /// or null when the key was absent.
        /// </summary>
        readonly object[] m_saved;
        readonly int[] m_items;

        public MapRuleTests(GameFixture game)
        {
            m_game = game;
            // The (object) cast gives the conditional a type that can also hold null, so an absent
            // integer key can be told apart from one holding 0.
            m_saved = IntKeys.Select(k => DB.HasKey(k) ? (object)DB.GetInt(k) : null)
                .Concat(TextKeys.Select(k => DB.HasKey(k) ? DB.GetString(k) : null)).ToArray();
            // The starting count of each item, in the same order as Items.
            m_items = Items.Select(GameUserItemManager.Instance.GetItemCount).ToArray();
        }

        public void Dispose()
        {
            // Pop-ups are closed before the keys are restored, so a window closing late cannot
            // write over the restored progress.
            CloseAll();
            var keys = IntKeys.Concat(TextKeys).ToArray();
            for (int i = 0; i < keys.Length; i++)
            {
                // A key that did not exist before is deleted rather than zeroed. The "is int" test
                // picks the setter that matches how the value was read.
                if (m_saved[i] == null) DB.DeleteKey(keys[i]);
                else if (m_saved[i] is int n) DB.SetInt(keys[i], n);
                else DB.SetString(keys[i], (string)m_saved[i]);
            }
            for (int i = 0; i < Items.Length; i++)
            {
                // Only a surplus is removed, by using the extra items up.
                int extra = GameUserItemManager.Instance.GetItemCount(Items[i]) - m_items[i];
                if (extra > 0) GameUserItemManager.Instance.UseItem(Items[i], extra);
            }
            // Passing no values and no stars writes no key. It only reloads the game and the map
            // from the keys just restored.
            SetProgress(null, null);
            DB.Save();
        }

        /// <summary>Saves the progress (when given) and brings the game and its map up to date through the game's own calls.</summary>
        void SetProgress(int? available, int? finished, params int[] stars)
        {
            // A null argument leaves its key as it is. With no stars given, StageStars is left
            // alone, so a later call can reuse the earlier stars.
            if (available.HasValue) DB.SetInt("StageAvailableCount", available.Value);
            if (finished.HasValue) DB.SetInt("FinishedStageCount", finished.Value);
            if (stars.Length > 0) DB.SetIntArray("StageStars", stars);
            // The game's copies of the progress, the coins and the hearts are read again from the
            // keys, so the map is built from the new values.
            Match3Application.Singleton.LoadLocalData();
            PaymentManager.GetInstance().ReloadCoins();
            HeartManager.ReadHeart();
            // As after a level: the HUD leaves for the level's menu, then the map shows.
            HudManager.Instance.JustShowMainMenu();
            // One frame lets the HUD leave for the main menu before the map is entered.
            m_game.Frames(1);
            LoginState.Instance.EnterMap();
            // The map is given 150 frames to build and settle before any pop-up it shows is
            // closed.
            m_game.Frames(150);
            CloseAll();
        }

        /// <summary>
        /// Closes the open pop-ups, and those the map pops in their place, and leaves the challenge
        /// screen that a new helper's pop-up opens when it closes.
        /// </summary>
        void CloseAll()
        {
            // At most eight rounds, so a map that keeps popping windows still lets the test go on.
            for (int i = 0; i < 8; i++)
            {
                // A pop-up is closed first. The challenge list is not a pop-up, so it is left
                // through its own cancel button.
                if (LoginState.Instance.GetPopUpWindow() != null) LoginState.Instance.ClosePopUpWindow(true, false);
                else if (UIWindowManager.Singleton.IsVisible<UIChallengeList>()) m_game.Do("click UIChallengeList/Top/CancelBtn");
                else break;
                // After each close the map gets 30 frames in which it may pop the next window,
                // which the following round then closes.
                m_game.Frames(30);
            }
        }

        /// <summary>What the host's tree prints under the path.</summary>
        string Tree(string path)
        {
            return m_game.Print("tree " + path);
        }

        /// <summary>The stage point's sprite name as the tree prints it.</summary>
        string Point(int stage)
        {
            // Takes the first run of non-space characters after "sprite=". The result is null when
            // the printed point has no sprite.
            var m = Regex.Match(Tree("Stage" + stage + "/Point"), "sprite=(\\S+)");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>The name of the open pop-up, or null.</summary>
        string Popup()
        {
            var window = LoginState.Instance.GetPopUpWindow();
            // The window's GameObject name is what the tests compare, for example "UIBlocker".
            return window == null ? null : window.name;
        }

        [Fact]
        public void SavedProgressOpensTheNextStageWhereTheHeadWalksAndPointsShowTheirStars()
        {
            // The save is written by the shared game (its progress keys are encoded), then played by the host.
            DB.SetInt("StageAvailableCount", 8);
            DB.SetInt("FinishedStageCount", 7);
            DB.SetIntArray("StageStars", new[] { 3, 2, 1, 0, 3, 2, 1 });
            DB.SetInt("NeedMoveHeadToNextStage", 1);
            // Save writes the shared game's keys into persistentDataPath, and that file is copied
            // into the host's new folder.
            DB.Save();
            var data = HostRun.NewDataFolder();
            File.Copy(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), Path.Combine(data, "PlayerPrefs.txt"), true);

            // Head is printed one frame after the start, while it is still walking, and again
            // after two seconds with the whole map.
            var run = HostRun.Start(data, "wait 1", "click StartBtn", "frames 1", "tree Head", "wait 2", "tree Map3D", "quit");

            // The head sets off from stage 7 (x 150) and ends on stage 8 (0,890 and its offset 6).
            Assert.Matches(@"Head \((1[0-4]\d|150)(\.\d)?,", run.Output.Substring(run.Output.IndexOf("clicked", StringComparison.Ordinal)));
            // The final position adds up as 890 plus 6, which gives 896.
            Assert.Contains("    Head (0,896)", run.Output);
            // Stage 1 with 3 stars shows Star3, and stage 4 with 0 shows Star0. Stage 8 is open
            // but unplayed, and stages beyond the available count of 8 show the lock.
            foreach (var (stage, sprite) in new[] { (1, "MapPointStar3"), (2, "MapPointStar2"), (4, "MapPointStar0"), (7, "MapPointStar1_hard"), (8, "MapPointStar0"), (9, "MapPointLock"), (14, "MapPointLock") })
            {
                Assert.Matches("Stage" + stage + @" \(.*\n +Point \(0,0\) sprite=" + sprite + "\n", run.Output);
            }
            // The Current marker sits two lines under Stage8, below its Point.
            Assert.Matches(@"Stage8 \(.*\n.*\n +Current ", run.Output);
            // Once the walk has run, the request key is written back as 0.
            Assert.Equal("0", HostRun.Saved(data, "NeedMoveHeadToNextStage"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void BlockerPassesWithAnOwnedItemOrCoinsAndRefusesTooFewCoins()
        {
            // Twenty stages at one star each give 20 stars, short of the 30 shown on the blocker.
            SetProgress(21, 20, Enumerable.Repeat(1, 20).ToArray());
            int coins = LocalUser.Current.Coins;
            // More than 150 coins are brought down to exactly 100. In both cases the coins end
            // below the blocker's price.
            if (coins >= 150) PaymentManager.GetInstance().ConsumeCoins(coins - 100);

            m_game.Do("click Blocker1");
            Assert.Equal("UIBlocker", Popup());
            Assert.Contains("StarCountLabel (0,0) label=\"20/30\"", Tree("UIBlocker"));
            m_game.Do("click BuyBtn");
            m_game.Frames(30);
            // Too few coins: the store opens and the blocker holds.
            Assert.Equal("UIStore", Popup());
            // The blocker stays unpassed and the map still shows the first area.
            Assert.Equal(0, DB.GetInt("PassedBlockerStage"));
            Assert.Contains("MapArea1 ", Tree("Map3D"));
            CloseAll();

            // One unlock item and 100 extra coins, so both ways to pay are open. The item has to
            // win.
            GameUserItemManager.Instance.AddItem(PurchasedItem.ItemPreGame_UnlockLevel, 1);
            PaymentManager.GetInstance().AddCoins(100);
            int before = LocalUser.Current.Coins;
            m_game.Do("click Blocker1");
            m_game.Do("click BuyBtn");
            // The owned item is used first; the coins stay.
            Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_UnlockLevel));
            Assert.Equal(before, LocalUser.Current.Coins);
            Assert.Equal(21, DB.GetInt("PassedBlockerStage"));
            // The flash effect plays under CenterAnchor as the blocker is passed.
            Assert.Contains("UIFlash", Tree("NGUIRootUI/CenterAnchor"));
            Assert.Null(Popup());
            m_game.Frames(100);
            Assert.Equal("MapPointStar0", Point(21));
            Assert.Matches(@"Stage21 \(.*\n.*\n +Current ", Tree("Stage21"));
            // The head has moved onto stage 21's point.
            Assert.Contains("Head (-150,126)", Tree("Areas/Head"));

            DB.DeleteKey("PassedBlockerStage");
            // Stars are not passed, so the twenty single stars from earlier stay in place.
            SetProgress(21, 20);
            PaymentManager.GetInstance().AddCoins(100);
            m_game.Do("click Blocker1");
            m_game.Do("click BuyBtn");
            // No item is left, so the coins pay. For example, before 500 plus 100 minus 150 leaves
            // 450, which shows a price of 150.
            Assert.Equal(before + 100 - 150, LocalUser.Current.Coins);
            Assert.Equal(21, DB.GetInt("PassedBlockerStage"));
        }

        [Fact]
        public void StarsShortOfTheBlockerListStagesToReplayAndEnoughStarsPassIt()
        {
            // The stars 3,1,3,2 and sixteen 1s add up to 25 of 30. Stages 1 and 3 are full, so the
            // replay list must skip stage 1 and offer stages 2 and 4.
            SetProgress(21, 20, new[] { 3, 1, 3, 2 }.Concat(Enumerable.Repeat(1, 16)).ToArray());
            m_game.Do("click Blocker1");
            m_game.Do("click CollectMoreStar");
            Assert.Equal("UIGetMoreStar", Popup());
            var list = Tree("ListLevel");
            Assert.DoesNotContain("label=\"1\"", list);
            Assert.Contains("LevelTxt (0,0) label=\"2\"", list);
            Assert.Contains("LevelTxt (0,0) label=\"4\"", list);
            Assert.Contains("sprite=MapPointStar1_hard", list);
            // The first row is clicked, and the stage info that opens is Level 2's.
            m_game.Do("click Level(Clone)");
            m_game.Do("click UIGetMoreStar/Board/PlayBtn");
            m_game.Frames(40);
            Assert.Equal("UIStageInfo", Popup());
            Assert.Contains("label=\"Level 2\"", Tree("UIStageInfo/StageBoard/StageLabel"));
            CloseAll();

            // Twenty stages at two stars make 40 of 30, so the blocker offers completion instead
            // of the star list.
            SetProgress(21, 20, Enumerable.Repeat(2, 20).ToArray());
            m_game.Do("click Blocker1");
            Assert.Equal("UIBlockComplete", Popup());
            Assert.Contains("label=\"[88ff88]40[-]/30\"", Tree("UIBlockComplete"));
            m_game.Do("click UIBlockComplete/Board/ConfirmBtn");
            Assert.Equal(21, DB.GetInt("PassedBlockerStage"));
            Assert.Null(Popup());
            m_game.Frames(100);
            Assert.Equal("MapPointStar0", Point(21));
        }

        [Fact]
        public void PassingTheAreaBlockerTellsTheNewAreasStoryOnceInItsFirstLevelWhichCanThenBeQuit()
        {
            SetProgress(21, 20, Enumerable.Repeat(2, 20).ToArray());
            // A heart is added so that stage 21 can be started after the blocker.
            HeartManager.AddHeart();
            m_game.Do("click Blocker1");
            m_game.Do("click UIBlockComplete/Board/ConfirmBtn");
            // Passing the blocker sets the request to tell the new area's story.
            Assert.Equal(1, DB.GetInt("NeedPlayArearTip"));

            // Print runs the commands in order and returns what they print. This one plays stage
            // 21 and prints the story window.
            var story = m_game.Print("wait 2", "click Stage21", "frames 30", "click PlayBtn", "frames 30", "tree UIStory");
            Assert.Contains("DialogContent (0,0) label=\"A new land!", story);
            // The level cannot be quit while the story is told; each tap shows the next tip once the last is typed.
            m_game.Do("click MainBtn");
            m_game.Do("click OutBtn1");
            // The attempt to quit is checked on the level's state, GameState, where no pop-up
            // opened.
            Assert.Null(GameState.Instance.GetPopUpWindow());
            Assert.Contains("label=\"The stages get harder", m_game.Print("wait 4", "click UIStory/Dialog", "wait 4", "tree UIStory"));
            var level = m_game.Print("click UIStory/Dialog", "frames 100", "tree");
            Assert.DoesNotContain("UIStory (", level);
            Assert.Contains("MoveStep (", level);
            // The story has been told, so the request is cleared and will not be repeated.
            Assert.Equal(0, DB.GetInt("NeedPlayArearTip"));

            // Quitting the level and choosing the map leaves the game in the Login state, which is
            // the map.
            m_game.Print("click MainBtn", "click OutBtn1", "frames 30", "click QuitBtn", "wait 2", "click MapBtn", "frames 100");
            Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
        }

        [Fact]
        public void TheNextAreaOpensWithTheHeadFlyingInAndTheOverviewAndPortalsChangeAreas()
        {
            // With the blocker saved as passed, reloading shows area 2 instead of area 1's
            // blocker.
            DB.SetInt("PassedBlockerStage", 21);
            SetProgress(21, 20, Enumerable.Repeat(3, 20).ToArray());
            var map = Tree("Map3D");
            Assert.Contains("MapArea2 ", map);
            Assert.DoesNotContain("MapArea1 ", map);
            Assert.Contains("Background (0,0) sprite=bg2", map);
            // Only the current area's stages are built, so stage 20 of area 1 is absent.
            Assert.DoesNotContain("Stage20 ", map);
            Assert.Matches(@"Stage21 \(-150,120\)\n.*sprite=MapPointStar0\n +Current ", map);
            // The area's stages beyond the open one wait hidden until they open.
            Assert.DoesNotContain("Stage22 ", map);
            Assert.Contains("    Head (-150,126)", map);
            // The head flew in: the egg of the newly opened stage shows.
            Assert.Contains("EggEffect(Clone)", map);
            Assert.Contains("PortalPrev ", map);
            Assert.DoesNotContain("PortalNext ", map);

            // The map overview's HUD button (shown only with the mini map setting) opens one column per area.
            HudManager.Instance.OnMapBtnClick();
            Assert.Equal("UIBlockerSelector", Popup());
            // Area 1's column is chosen, which rebuilds the map for that area.
            m_game.Do("click Map1/Map");
            m_game.Frames(60);
            map = Tree("Map3D");
            Assert.Contains("MapArea1 ", map);
            Assert.Contains("Stage20 ", map);
            Assert.Contains("PortalNext ", map);
            // The head stays with the current stage, which is in area 2, so area 1 has no head.
            Assert.DoesNotContain("    Head ", map);

            m_game.Do("click PortalNext");
            m_game.Frames(60);
            Assert.Contains("MapArea2 ", Tree("Map3D"));
        }

        [Fact]
        public void QueuedWindowWaitsForTheOpenPopUpAndShowsWhenItCloses()
        {
            // One window is opened as the pop-up while a second is queued for the map.
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISetting>());
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());
            m_game.Frames(10);
            Assert.Equal("UISetting", Popup());
            m_game.Do("click UISetting/Board/CloseBtn");
            m_game.Frames(10);
            Assert.Equal("UIHowToPlay", Popup());
            // Showing the queued window took it off the queue.
            Assert.Empty(GlobalVars.InMapNeedPopWindowQueue);
        }

        [Fact]
        public void HudMissionAndDailyButtonsShowFromTheirStagesAndDailyCoinsFlyIntoTheCounter()
        {
            // Daily rewards show from this progress, while missions do not yet.
            SetProgress(4, 3);
            var menu = Tree("LeftMenu");
            Assert.Contains("DailyRewardBtn", menu);
            Assert.DoesNotContain("MissionBtn", menu);
            // Other tests of the shared game may have collected today's reward already.
            DB.SetInt("DailyGetRewardDay", 0);
            DB.SetInt("DailyRewardedDay", 0);
            // One more available stage brings the mission button.
            SetProgress(5, 4);
            m_game.Do("click MissionBtn");
            Assert.Equal("UIMission", Popup());
            CloseAll();

            int coins = LocalUser.Current.Coins;
            m_game.Do("click DailyRewardBtn");
            Assert.Equal("UIDailyRewards", Popup());
            m_game.Do("click GetBtn");
            // Credited as the coins land (0.6 s), then counted up on the HUD in ten 0.2 s steps.
            m_game.Frames(150);
            // A DailyRewardedDay of 0 gives 10 coins.
            Assert.Equal(coins + 10, LocalUser.Current.Coins);
            Assert.Contains("MoneyNumber (0,0) label=\"" + (coins + 10) + "\"", Tree("CoinsBoard"));
            // The end of the flight closes the window.
            Assert.Null(Popup());

            // An item flies into the bag; its landing closes the window too.
            int hammers = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer);
            DB.SetInt("DailyGetRewardDay", 0);
            // With DailyRewardedDay at 2 the reward collected is a hammer, as the count below
            // checks.
            DB.SetInt("DailyRewardedDay", 2);
            SetProgress(5, 4);
            m_game.Do("click DailyRewardBtn");
            m_game.Do("click GetBtn");
            Assert.Equal(hammers + 1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
            // The item is added right away, but the window stays open until its flight lands.
            Assert.Equal("UIDailyRewards", Popup());
            m_game.Frames(100);
            Assert.Null(Popup());
        }

        [Fact]
        public void GetMoreStarListsItsLevelsOnceWhenOpenedAgainAfterACancel()
        {
            SetProgress(21, 20, new[] { 3, 1, 3, 2 }.Concat(Enumerable.Repeat(1, 16)).ToArray());
            var counts = new int[2];
            for (int i = 0; i < 2; i++)
            {
                m_game.Print("click Blocker1", "click CollectMoreStar", "frames 2");
                // Counts the list's rows after each opening.
                counts[i] = Regex.Matches(Tree("ListLevel"), @"Level\(Clone\) ").Count;
                m_game.Do("click UIGetMoreStar/Board/CancelBtn");
                CloseAll();
            }
            // The first opening must list 18 or 19 rows and the second the same number, so rows
            // are never added a second time.
            Assert.InRange(counts[0], 18, 19);
            Assert.Equal(counts[0], counts[1]);
        }

        [Fact]
        public void OverviewCountsEachBlockersStarsFromItsOwnAreasStages()
        {
            // Areas of unequal size: the second area's blocker counts stages 16 to 35.
            SetProgress(21, 20, Enumerable.Repeat(0, 15).Concat(Enumerable.Repeat(3, 5)).ToArray());
            // The area ends are swapped in for the test and put back in finally, even when the
            // check fails.
            var ends = CapsConfig.MapAreaEndStageArray;
            CapsConfig.MapAreaEndStageArray = new[] { 15, 40 };
            try
            {
                HudManager.Instance.OnMapBtnClick();
                Assert.Contains("Level (0,0) label=\"15/60\"", Tree("Map2/BlockerItem1"));
            }
            finally
            {
                CapsConfig.MapAreaEndStageArray = ends;
            }
        }

        [Fact]
        public void RiddlePointerPlacedBesideARiddleIsRemovedFromThere()
        {
            // A riddle object under its own parent. The pointer is expected as a sibling of the
            // riddle under that parent.
            var area = new GameObject("PointerArea");
            var riddle = new GameObject("Riddle");
            riddle.transform.parent = area.transform;
            MapController.Instance.RefreshRiddleFTUE(riddle.transform, 8);
            Assert.NotNull(area.transform.Find("RiddlePoint"));
            // A value of -1 removes the pointer. Destroy takes effect only at the end of the
            // frame, so a frame passes before the lookup.
            MapController.Instance.RefreshRiddleFTUE(riddle.transform, -1);
            m_game.Frames(1);
            Assert.Null(area.transform.Find("RiddlePoint"));
            UnityEngine.Object.Destroy(area);
        }

        [Fact]
        public void FishCrushBaseColorLabelKeepsItsSkinColorWithoutGradient()
        {
            // The current skin is restored and the test object destroyed in finally before the
            // assertions run, so neither carries over to other tests.
            var skin = GameEnviroment.Instance.CurSkin;
            var go = new GameObject("SkinLabel");
            var label = go.AddComponent<UILabel>();
            var color = go.AddComponent<LabelColor>();
            color.MyColor = ColorEnum.BaseColor;
            label.applyGradient = true;
            GameEnviroment.Instance.CurSkin = SkinName.FishCrush;
            try
            {
                // Refreshed while FishCrush is the skin, with gradient on beforehand, so both the
                // colour and the gradient switch are tested.
                color.RefreshColor();
            }
            finally
            {
                GameEnviroment.Instance.CurSkin = skin;
                UnityEngine.Object.Destroy(go);
            }
            Assert.Equal(label.color, color.SkinColor);
            Assert.False(label.applyGradient);
        }
    }
}
