using UnityEngine;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using BuildAdapter;
using System.Collections;
using Newtonsoft.Json;

namespace Steams
{
    public abstract class BaseSteamManager
    {
        /// <summary>
        /// Install root set by Init; used for the vdf path and as the fallback library.
        /// </summary>
        protected string _SteamPath;
        /// <summary>
        /// Library roots taken from libraryfolders.vdf; null when that file is missing.
        /// </summary>
        protected List<string> _SteamAppsPaths;
        public abstract bool IsAppInstalled(int appId);
        public abstract long GetEarliestPurchaseUnixTime(int appId);
        public abstract bool IsSteamRunning();
        public abstract bool IsUserLoggedOn();
        public abstract IEnumerator LaunchAppDetail(int appId);

        /// <summary>
        /// The install path comes first, because the library lookup builds its file path from it.
        /// </summary>
        public void Init()
        {
            _SteamPath = GetSteamInstallPath();
            _SteamAppsPaths = GetSteamAppsInstallPath();
        }

        protected List<string> GetSteamAppsInstallPath()
        {
            // The path is built by string concatenation, giving
            // "<install>\steamapps\libraryfolders.vdf"; Path.Combine receives a single argument.
            var libraryFolderPath = Path.Combine(_SteamPath + "\\steamapps\\libraryfolders.vdf");
            
            if (!File.Exists(libraryFolderPath)) 
                return null;

            var paths = ExtractValuesByKey(libraryFolderPath, "path");
            // An existing file with no path entries, or one that could not be read, still yields
            // the install folder as the only library.
            if(paths.Count == 0)
            {
                paths.Add(_SteamPath);
            }
            return paths;
        }
        
        /// <summary>
        /// Returns the first library whose steamapps folder holds appmanifest_&lt;appId&gt;.acf.
        /// With no match or no library list, it returns the path under the install folder even
        /// though that file may not exist, so callers still check existence.
        /// </summary>
        public string GetManifestFilePath(int appId)
        {
            foreach (var path in _SteamAppsPaths ?? new List<string>())
            {
                var filePath = Path.Combine(path + "\\steamapps", $"appmanifest_{appId}.acf");
            
                if (File.Exists(filePath))
                { 
                    return filePath;
                }
            }
            return Path.Combine(_SteamPath + "\\steamapps", $"appmanifest_{appId}.acf");
        }

        private static string GetSteamInstallPath()
        {
            // Reads the 32-bit registry view under HKLM; a missing key or value falls through to
            // the default install folder.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Valve\Steam"))
            {
                if (key != null)
                {
                    var installPath = key.GetValue("InstallPath");
                    if (installPath != null)
                    {
                        return installPath.ToString();
                    }
                }
            }

            return @"C:\Program Files (x86)\Steam";
        }

        /// <summary>
        /// Returns each quoted value that follows the quoted key with whitespace between them. For
        /// example, "path" "D:\\Games" yields D:\\Games, with escapes left as written. Read or
        /// match errors are logged, and whatever was collected is returned, which is empty on a
        /// read failure.
        /// </summary>
        private static List<string> ExtractValuesByKey(string filePath, string key)
        {
            var values = new List<string>();

            try
            {
                string fileContent = System.IO.File.ReadAllText(filePath);
                // key is inserted without Regex.Escape, so it is treated as pattern text.
                string pattern = "\"" + key + "\"\\s+\"([^\"]+)\"";
                
                var matches = Regex.Matches(fileContent, pattern);

                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        values.Add(match.Groups[1].Value);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Info("ExtractValuesByKey error: " + e.Message);
            }

            return values;
        }

        /// <summary>
        /// Turns VDF text into JSON-shaped text through regex passes. Comments outside quoted
        /// strings are dropped, a quoted name before a brace becomes "name": {, and quoted pairs
        /// become "key": "value",. Commas before closing brackets are removed, commas are added
        /// between adjacent blocks, and the whole text is wrapped in one outer pair of braces.
        /// </summary>
        private static string ValueVdf2Json(string filePath)
        {
            string valueVdfData = File.ReadAllText(filePath);
            // Remove comments
            valueVdfData = Regex.Replace(valueVdfData,
                @"(@(?:""[^""]*"")+|""(?:[^""\n\\]+|\\.)*""|'(?:[^'\n\\]+|\\.)*')|//.*|/\*(?s:.*?)\*/", "$1");

            valueVdfData = Regex.Replace(valueVdfData,
                @"(@(?:""[^""]*"")+|""(?:[^""\n\\]+|\\.)*""|'(?:[^'\n\\]+|\\.)*')|/.*|/\*(?s:.*?)\*/", "$1");

            // Replace "...\n" with "...": {,
            valueVdfData = Regex.Replace(valueVdfData, @"""([^""]*)""(\s*){", @"""${1}"": {");
            // Replace "key" "value" with "key": "value",
            valueVdfData = Regex.Replace(valueVdfData, @"""([^""]*)""\s*""([^""]*)""", @"""${1}"": ""${2}"",");
            // Replace ,} and ,] with }
            valueVdfData = Regex.Replace(valueVdfData, @",(\s*[}\]])", @"${1}");

            // Add , between ""],""[ or "]{"
            valueVdfData = Regex.Replace(valueVdfData, @"([}\]])(\s*)(""[^""]*"":\s*)?([{\[])", @"${1},${2}${3}${4}"); 
            // Add , between }("key":)
            valueVdfData = Regex.Replace(valueVdfData, @"}(\s*""[^""]*"":)", @"},${1}");
            
            var jsonData = "{\n" + valueVdfData + "\n}";
            
            return jsonData;
        }

        /// <summary>
        /// Returns the value from the first line that contains the quoted key and a quoted value.
        /// The quoted key is removed, and the text between the first and last remaining quotes is
        /// returned. For example, with key installdir, the line "installdir" "Foo Game" returns Foo
        /// Game. Gives null when the file is missing or no line matches.
        /// </summary>
        public static string ParseManifestFile(string filePath, string key)
        {
            if (!File.Exists(filePath))
                return null;
                
            string[] lines = File.ReadAllLines(filePath);

            foreach (string line in lines)
            {
                if (line.Contains("\"" + key + "\""))
                {
                    var result = line.Replace("\"" + key + "\"", "");
                    // 找到 `"key"` 和对应的 `value` 之间的部分
                    var firstQuote = result.IndexOf('"');
                    var lastQuote = result.LastIndexOf('"');

                    if (firstQuote != -1 && lastQuote != -1 && firstQuote < lastQuote)
                    {
                        return result.Substring(firstQuote + 1, lastQuote - firstQuote - 1);
                    }
                }
            }

            return null;
        }

        public static IEnumerator LaunchApp(int appId)
        {
            SteamShell.ShellExeW(string.Format("steam://launch/{0}", appId));
            yield return null;
        }

        /// <summary>
        /// Returns the int result of ShellExeW unchanged.
        /// </summary>
        public static int OnLaunchSteam()
        {
            return SteamShell.ShellExeW("steam://open/main");
        }

        /// <summary>
        /// Opens the store login page, waits half a second of scaled game time, then opens the main
        /// Steam window.
        /// </summary>
        public static IEnumerator OnLogin()
        {
            SteamShell.ShellExeW("steam://openurl/https://store.steampowered.com/login/");
            yield return new WaitForSeconds(0.5f);
            OnLaunchSteam();
        }

        /// <summary>
        /// The loop returns on its first pass, so only the first process named steam is searched;
        /// gives false when none is running.
        /// </summary>
        public static bool IsSteamAppRunning(string appName)
        {
            Process[] processes = Process.GetProcessesByName("steam");
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    return IsInSteamSubProcess(process.Id, appName);
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first search of the process tree below appPid. Each direct child's image path is
        /// checked for appPathName ignoring case; for example, "foo" matches
        /// C:\...\common\Foo\Foo.exe. Otherwise the child's own children are searched. Each level
        /// takes a fresh snapshot.
        /// </summary>
        static bool IsInSteamSubProcess(int appPid, string appPathName)
        {
            var childProcesses = SteamPlugins.ProcessHelper.GetChildProcesses((uint)appPid);
            
            foreach(var childProcess in childProcesses)
            {
                string processPath = null;
                try
                {
                    // Disposing releases the Process object once its path has been read.
                    using (var process = Process.GetProcessById((int)childProcess.th32ProcessID))
                    {
                        processPath = SteamPlugins.ProcessHelper.GetMainModuleFilePath(process);
                    }
                }
                catch (ArgumentException)
                {
                    // The child exited during the walk; its own children are still walked below.
                }
                // A null path, from an exited child or a failed read, only skips the name test;
                // the recursion still runs.
                if(processPath != null && processPath.ToLower().Contains(appPathName.ToLower()))
                {
                    return true;
                }

                if(IsInSteamSubProcess((int)childProcess.th32ProcessID, appPathName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
