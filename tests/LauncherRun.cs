using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The program's runs share this machine's process names (the SteamVR stand-in), so the tests
    /// that run it go one at a time.
    /// </summary>
    [CollectionDefinition("launcher")]
    public class LauncherCollection { }

    /// <summary>
    /// Runs the built program from its start, as a user would, with its settings in a temporary
    /// folder and frames unpaced, and talks to it through its console.
    /// </summary>
    internal sealed class LauncherRun : IDisposable
    {
        internal static readonly string RepoRoot = FindRoot();
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly StringBuilder log = new StringBuilder();
        internal readonly string Dir = TestSupport.NewFolder();

        static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Launcher.csproj"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        internal string HmdState => Path.Combine(Dir, "hmd.state");
        internal string SteamState => Path.Combine(Dir, "steamapi.state");

        /// <summary>Mono's registry for this run: the Steam install path.</summary>
        internal string Registry => Path.Combine(Dir, "registry");

        void SetSteamInstallPath(string path)
        {
            var key = Path.Combine(Registry, "LocalMachine", "software", "wow6432node", "valve", "steam");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), $"<values>\n<value name=\"InstallPath\"\ntype=\"string\">{path}</value>\n</values>\n");
        }

        internal LauncherRun(string hmd, string steam = "running=0\n", string prefs = "", string web = "http://127.0.0.1:9/", IDictionary<string, string> env = null, string dir = null, string steamInstall = null)
        {
            if (dir != null) Dir = dir;
            if (hmd != null) File.WriteAllText(HmdState, hmd);
            File.WriteAllText(SteamState, steam);
            File.WriteAllText(Path.Combine(Dir, "prefs.txt"), prefs);
            var info = new ProcessStartInfo("mono", Path.Combine(RepoRoot, "bin", "Release", "net48", "Launcher.exe"))
            {
                WorkingDirectory = Path.Combine(RepoRoot, "example"),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            info.EnvironmentVariables["SHARPHMD_STATE"] = HmdState;
            info.EnvironmentVariables["STEAMAPI_STATE"] = SteamState;
            info.EnvironmentVariables["UNITY_PLAYERPREFS"] = Path.Combine(Dir, "prefs.txt");
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Dir, "data");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["UNITY_UNPACED"] = "1";
            info.EnvironmentVariables["UNITY_URL_REWRITE"] = web;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            SetSteamInstallPath(steamInstall ?? Path.Combine(Dir, "nosteam"));
            foreach (var kv in env ?? new Dictionary<string, string>()) info.EnvironmentVariables[kv.Key] = kv.Value;
            process = new Process { StartInfo = info };
            process.Start();
            // Read on threads of their own, so a busy thread pool cannot hold the answers back.
            new System.Threading.Thread(() => { string l; while ((l = process.StandardOutput.ReadLine()) != null) lines.Add(l); }) { IsBackground = true }.Start();
            new System.Threading.Thread(() => { string l; while ((l = process.StandardError.ReadLine()) != null) lock (log) log.AppendLine(l); }) { IsBackground = true }.Start();
        }

        /// <summary>Sets one key of the headset's state file, as the device would change it.</summary>
        internal void SetState(string key, string value) => TestSupport.SetKey(HmdState, key, value);

        internal string State(string key) => TestSupport.GetKey(HmdState, key);

        internal string Log { get { lock (log) return log.ToString(); } }

        /// <summary>Waits up to 10 s for the log (standard error, read on its own) to hold the text.</summary>
        internal void Logged(string text)
        {
            for (int i = 0; i < 100 && !Log.Contains(text); i++) System.Threading.Thread.Sleep(100);
            if (!Log.Contains(text)) throw new Exception($"not logged: {text}\n{Log}");
        }

        /// <summary>Sends one console command; returns what it printed, ending with ok or error.</summary>
        internal string Send(string command, int seconds = 120)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            var sb = new StringBuilder();
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                if (!lines.TryTake(out var line, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
                    throw new TimeoutException($"no answer to '{command}'\n{sb}\n{Log}");
                sb.AppendLine(line);
                if (line == "ok" || line.StartsWith("error:")) return sb.ToString();
            }
        }

        /// <summary>Runs frames until the window shows the text; fails with the window and log otherwise.</summary>
        internal void Until(string text, int seconds = 60)
        {
            var r = Send($"until {seconds} {text}");
            if (!r.TrimEnd().EndsWith("ok")) throw new Exception(r + "\n" + Send("tree") + "\n" + Log);
        }

        internal string Tree(string path = "") => Send("tree " + path);

        /// <summary>The pid of the launcher's child process of that name, waiting up to 10 s for it.</summary>
        internal int ChildPid(string name)
        {
            for (int i = 0; i < 100; i++)
            {
                foreach (var p in Process.GetProcessesByName(name))
                {
                    var stat = File.ReadAllText($"/proc/{p.Id}/stat");
                    var ppid = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                    if (ppid == process.Id) return p.Id;
                }
                System.Threading.Thread.Sleep(100);
            }
            return -1;
        }

        internal int Quit()
        {
            Send("quit");
            if (!process.WaitForExit(30000)) throw new TimeoutException("did not quit\n" + Log);
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>Sends a command whose answer may never come, as when the program quits meanwhile.</summary>
        internal void SendOnly(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        internal bool WaitForExit(int ms) => process.WaitForExit(ms);

        internal int ExitCode => process.ExitCode;

        public void Dispose()
        {
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>The SteamVR stand-in, started as a user starts SteamVR, running until disposed.</summary>
    internal sealed class SteamVR : IDisposable
    {
        readonly Process process = Process.Start(new ProcessStartInfo(Path.Combine(LauncherRun.RepoRoot, "bin", "Release", "net48", "vrmonitor")) { UseShellExecute = false, RedirectStandardError = true });

        internal SteamVR()
        {
            for (int i = 0; i < 50 && !Process.GetProcessesByName("vrmonitor").Any(x => x.Id == process.Id); i++) System.Threading.Thread.Sleep(100);
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }
}
