using System;
using System.IO;

namespace XrostellaLink
{
    /// <summary>
    /// Folders under the user's local application data.
    /// </summary>
    public static class Path
    {
        public static string GetUserDataPath()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XrostellaLink");
        }

        /// <summary>
        /// Holds Launcher.db, ImageCache and the app-list cache, so it is created here before the
        /// database opens.
        /// </summary>
        public static string LauncherPath()
        {
            string path = System.IO.Path.Combine(GetUserDataPath(), "Launcher");
            Directory.CreateDirectory(path);
            return path;
        }

        public static string SettingPath()
        {
            return System.IO.Path.Combine(GetUserDataPath(), "Setting");
        }
    }
}
