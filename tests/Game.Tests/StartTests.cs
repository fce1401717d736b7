using Xunit;

namespace Game.Tests
{
    /// <summary>The start: loading to 100 %, then the map with the HUD; progress survives a restart.</summary>
    public class StartTests
    {
        [Fact]
        public void FreshStartLoadsToTheMapWithTheHud()
        {
            var data = HostRun.NewDataFolder();
            var run = HostRun.Start(data, "frames 100", "tree", "quit");

            Assert.Contains("loading 100%", run.Output);
            Assert.Contains("loaded", run.Output);
            Assert.Contains("Stage1 ", run.Output);
            Assert.Contains("HeartCount (0,0) label=\"5\"", run.Output);
            Assert.Contains("MoneyNumber (0,0) label=\"0\"", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void QuitSavesAndASecondStartKeepsTheProgress()
        {
            var data = HostRun.NewDataFolder();
            HostRun.Start(data, "quit");
            var firstStart = HostRun.Saved(data, "StartDate");
            Assert.NotNull(firstStart);

            HostRun.Start(data, "quit");
            Assert.Equal(firstStart, HostRun.Saved(data, "StartDate"));
        }
    }
}
