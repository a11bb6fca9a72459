/*
 * Stores the application path as the "Path" value under HKEY_CURRENT_USER\Software\DownloadPlayer.
 * Registry.SetValue creates the key if it is missing, and any failure is logged with the full
 * exception text.
 */
using Torrino.Shared.Logging;
using Microsoft.Win32;
using System;

namespace DownloadPlayerWindows {
    public static class WindowsRegistry {
        public static void UpdatePath(string applicationPath) {
            try {
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\DownloadPlayer", "Path", applicationPath);
            } catch (Exception ex) {
                LogWriter.WriteLine("Main() " + ex, LogMode.Error, SourceThread.System);
            }
        }
    }
}
