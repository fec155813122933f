/*
 * Shared test helpers: a module initializer that gives each test run its own temporary user-data
 * root, key=value editing of state files, fresh folders, and a reset of the database singletons.
 */
using System;
using System.IO;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so the compiler honours [ModuleInitializer] on a target framework that lacks
    /// the attribute, since the compiler matches it by full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Launcher.Tests
{
    internal static class TestSupport
    {
        internal static string Root;

        /// <summary>Points the user-data root at a temporary folder before Common loads.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // A new GUID per run keeps separate test runs from sharing files.
            Root = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // These are set at module load, so the user-data and registry paths are in place
            // before any launcher code reads them.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        internal static void SetKey(string file, string key, string value)
        {
            var lines = new System.Collections.Generic.List<string>(File.ReadAllLines(file));
            // Every existing line for the key is dropped and the new value is appended at the end;
            // a null value only deletes.
            lines.RemoveAll(l => l.StartsWith(key + "="));
            if (value != null) lines.Add(key + "=" + value);
            File.WriteAllLines(file, lines);
        }

        internal static string GetKey(string file, string key)
        {
            foreach (var l in File.ReadAllLines(file))
                if (l.StartsWith(key + "=")) return l.Substring(key.Length + 1);
            return null;
        }

        internal static string NewFolder()
        {
            var dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Drops the database singletons and points the database at a fresh file.</summary>
        internal static string FreshDatabase()
        {
            var helper = typeof(SQLiteHelper).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            ((SQLiteHelper)helper.GetValue(null))?.CloseConnection();
            helper.SetValue(null, null);
            typeof(SteamAppDao).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(DBVersionDao).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var path = Path.Combine(NewFolder(), "Launcher.db");
            Common.DATABASE_PATH = path;
            Common.DATABASE_URI = "URI=file:" + path;
            return path;
        }
    }
}
