using System;
using System.Runtime.InteropServices;

namespace Steams
{
    /// <summary>
    /// Hands a steam:// URL to the Windows shell.
    /// </summary>
    public static class SteamShell
    {
        private const int SW_SHOWNORMAL = 1;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ShellExecuteW(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Returns the shell's result; above 32 means success.
        /// </summary>
        public static int ShellExeW(string url)
        {
            return (int)ShellExecuteW(IntPtr.Zero, "open", url, null, null, SW_SHOWNORMAL);
        }
    }
}
