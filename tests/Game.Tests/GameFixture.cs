using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One game started in this test process the way the host starts it, shared by the tests of
    /// the "Game" collection (the game's singletons allow one start per process). Those tests run
    /// one after another and must leave the game on the map.
    /// </summary>
    public sealed class GameFixture
    {
        public GameFixture()
        {
            Program.Start(HostRun.NewDataFolder());
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        /// <summary>Runs frames until done, waiting in real time for work on other threads.</summary>
        public bool Until(System.Func<bool> done, double seconds = 20)
        {
            var end = System.DateTime.UtcNow.AddSeconds(seconds);
            while (!done() && System.DateTime.UtcNow < end)
            {
                System.Threading.Thread.Sleep(2);
                Frames(1);
            }
            return done();
        }

        /// <summary>Runs host commands and returns what they print.</summary>
        public string Print(params string[] commands)
        {
            var old = System.Console.Out;
            var text = new System.IO.StringWriter();
            System.Console.SetOut(text);
            try
            {
                foreach (var command in commands)
                {
                    Do(command);
                }
            }
            finally
            {
                System.Console.SetOut(old);
            }
            return text.ToString();
        }

        /// <summary>Runs one host command, e.g. "click CloseBtn".</summary>
        public void Do(string command)
        {
            Program.Execute(command);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
