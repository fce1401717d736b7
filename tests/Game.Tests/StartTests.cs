/*
 * Starts the game with HostRun.Start or a HostSession, each test over its own fresh folder from
 * HostRun.NewDataFolder, then checks the printed output, the error text and the saved keys. The
 * checks cover loading to the map, loading with a slow statistics save, the comic that a player
 * without a prefs file sees first, and play time and start date kept across two starts.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start: loading to 100 %, then the map with the HUD (a new player's first start opens the
    /// intro comic instead); progress survives a restart.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FreshStartLoadsToTheMapWithTheHud()
        {
            var data = HostRun.NewDataFolder();
            var run = HostRun.Start(data, "frames 100", "tree", "quit");

            Assert.Contains("loading 100%", run.Output);
            Assert.Contains("loaded", run.Output);
            // The trailing space keeps "Stage1" from matching Stage10 and later stages.
            Assert.Contains("Stage1 ", run.Output);
            // A fresh save shows 5 hearts and 0 coins.
            Assert.Contains("HeartCount (0,0) label=\"5\"", run.Output);
            Assert.Contains("MoneyNumber (0,0) label=\"0\"", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void SavedStatisticsThatTakeAWhileToReadStillLoadToTheMap()
        {
            // Loading's finish waits for the statistics that a worker thread parses; a long save
            // keeps it parsing past the other loading steps.
            var data = HostRun.NewDataFolder();
            // Three million '1' digits joined by commas make an array of about six million
            // characters.
            string statistics = "{\"Padding\":[" + string.Join(",", new string('1', 3000000).ToCharArray()) + "]}";
            // Saves use tab-separated lines of type, key and value.
            File.AppendAllText(Path.Combine(data, "PlayerPrefs.txt"), "s\tGameStatistics\t" + statistics + "\n");
            // Only 10 frames, while the worker may still be parsing.
            var run = HostRun.Start(data, "frames 10", "tree Map3D", "quit");

            Assert.Contains("loaded", run.Output);
            Assert.Contains("Stage1 ", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void ANewPlayersFirstStartShowsTheComicWhoseSkipPlaysStage1AndTheMapFollowsTheLevel()
        {
            var data = HostRun.NewDataFolder();
            // Without the prefs file the player counts as new, so the comic opens instead of the
            // map.
            File.Delete(Path.Combine(data, "PlayerPrefs.txt"));
            using (var game = new HostSession(data))
            {
                var comic = game.Do("frames 100", "tree");
                Assert.Contains("SkipLabel (0,0) label=\"Tap to go on\"", comic);
                // While the comic is up, the map is not shown.
                Assert.DoesNotContain("Stage1 ", comic);
                game.Do(LevelTests.Script("click BtSkip", LevelTests.EndTalk, "click UIFTUE/Mask", "click UIFTUE/Mask", "frames 100"));
                Assert.Contains("ResultLabel (0,0) label=\"Level complete!\"", LevelTests.PlayToTheResult(game));
                var map = game.Do("click MapBtn", "frames 100", "tree");
                // After finishing stage 1, the map shows stage 2.
                Assert.Contains("Stage2 ", map);
                Assert.Contains("HeartCount (0,0) label=", map);
                Assert.DoesNotContain("Exception", game.Quit());
            }

            // A second start on the same folder does not show the comic again and keeps the stage
            // 2 progress.
            var again = HostRun.Start(data, "frames 100", "tree", "click StartBtn", "frames 100", "tree Map3D", "quit");
            Assert.DoesNotContain("UIComic", again.Output);
            Assert.Contains("Stage2 ", again.Output);
        }

        [Fact]
        public void TheComicLeftUntappedEndsByItselfAndPlaysStage1()
        {
            var data = HostRun.NewDataFolder();
            File.Delete(Path.Combine(data, "PlayerPrefs.txt"));
            // Five seconds with no tap lets the comic end by itself.
            var run = HostRun.Start(data, "wait 5", "tree", "quit");

            Assert.DoesNotContain("UIComic", run.Output);
            Assert.Contains("UIDialog", run.Output);
            // The comic is marked as finished in the save.
            Assert.Equal("1", HostRun.Saved(data, "StarterStep_FinishComic"));
        }

        [Fact]
        public void QuitSavesAndASecondStartKeepsTheProgress()
        {
            var data = HostRun.NewDataFolder();
            // Ten seconds of play must save a play time between 10 and 30.
            HostRun.Start(data, "wait 10", "quit");
            var firstStart = HostRun.Saved(data, "StartDate");
            // InvariantCulture parses the saved decimal point whatever the machine's locale.
            float played = float.Parse(HostRun.Saved(data, "PlayTime"), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(played, 10f, 30f);

            // The second session adds its play time to the first's and keeps the first start date.
            HostRun.Start(data, "wait 10", "quit");
            // The second start keeps the first start date.
            Assert.Equal(firstStart, HostRun.Saved(data, "StartDate"));
            Assert.InRange(float.Parse(HostRun.Saved(data, "PlayTime"), System.Globalization.CultureInfo.InvariantCulture), played + 10f, played + 30f);
        }
    }
}
