using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
    /// <summary>
    /// Runs the host as a child process with a command script and a data folder, as a player's
    /// session: the game's singletons allow one start per process.
    /// </summary>
    public sealed class HostRun
    {
        public string Output { get; private set; }
        public string Errors { get; private set; }

        public static string NewDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "m3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static HostRun Start(string dataFolder, params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(dataFolder);
            using (var process = Process.Start(info))
            {
                var errors = process.StandardError.ReadToEndAsync();
                foreach (var command in commands)
                {
                    process.StandardInput.WriteLine(command);
                }
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                }
                return new HostRun { Output = output, Errors = errors.Result };
            }
        }

        /// <summary>The saved value of a PlayerPrefs key in the data folder, or null.</summary>
        public static string Saved(string dataFolder, string key)
        {
            var file = Path.Combine(dataFolder, "PlayerPrefs.txt");
            if (!File.Exists(file))
            {
                return null;
            }
            foreach (var line in File.ReadAllLines(file))
            {
                var parts = line.Split('\t');
                if (parts.Length == 3 && parts[1] == key)
                {
                    return parts[2];
                }
            }
            return null;
        }
    }
}
