using System;
using System.Diagnostics;
using System.IO;
using System.Text;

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

        /// <summary>
        /// A data folder whose save is a new player's who has seen the intro comic (else a start
        /// opens it) and stage 1's guidance (else it holds the map's menu).
        /// </summary>
        public static string NewDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "m3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "i\tStarterStep_FinishComic\t1\ni\tStageFTUEFinished\t1\n");
            return dir;
        }

        /// <summary>Starts the host on the data folder, its standard streams redirected.</summary>
        internal static Process Launch(string dataFolder)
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
            return Process.Start(info);
        }

        public static HostRun Start(string dataFolder, params string[] commands)
        {
            using (var process = Launch(dataFolder))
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

    /// <summary>
    /// The host as a child process driven a batch of commands at a time, for play that reads the
    /// board before each move. A click on a node that does not exist marks the end of a batch.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly Process m_process;
        private readonly StringBuilder m_errors = new StringBuilder();
        private int m_batch;

        public HostSession(string dataFolder)
        {
            m_process = HostRun.Launch(dataFolder);
            m_process.ErrorDataReceived += (sender, e) => { lock (m_errors) m_errors.AppendLine(e.Data); };
            m_process.BeginErrorReadLine();
        }

        /// <summary>What the game wrote to standard error so far.</summary>
        public string Errors
        {
            get { lock (m_errors) return m_errors.ToString(); }
        }

        /// <summary>Runs the commands and returns what they printed.</summary>
        public string Do(params string[] commands)
        {
            string end = "__end" + ++m_batch;
            foreach (var command in commands)
            {
                m_process.StandardInput.WriteLine(command);
            }
            m_process.StandardInput.WriteLine("click " + end);
            var output = new StringBuilder();
            string line;
            while ((line = m_process.StandardOutput.ReadLine()) != null && line != "no active node " + end)
            {
                output.AppendLine(line);
            }
            return output.ToString();
        }

        /// <summary>Quits the game as a phone would (it saves) and returns what it wrote to standard error.</summary>
        public string Quit()
        {
            if (!m_process.HasExited)
            {
                m_process.StandardInput.WriteLine("quit");
                m_process.StandardInput.Close();
                m_process.StandardOutput.ReadToEnd();
                if (!m_process.WaitForExit(60000))
                {
                    m_process.Kill();
                }
            }
            return Errors;
        }

        public void Dispose()
        {
            Quit();
            m_process.Dispose();
        }
    }
}
