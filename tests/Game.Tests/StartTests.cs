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
            var run = HostRun.Start(data, "tree", "quit");

            Assert.Contains("loading 100%", run.Output);
            Assert.Contains("loaded", run.Output);
            Assert.Contains("Stage1 ", run.Output);
            Assert.Contains("UIHud", run.Output);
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
