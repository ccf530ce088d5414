/*
 * Finds the executable registered on Windows for opening .htm files, and checks whether the legacy
 * Edge browser exists. The browser lookup reads the current user's ProgId choice, resolves its
 * open command under HKEY_CLASSES_ROOT and cuts the quoted executable path out of it. The Edge
 * check tests the Windows version first, then the presence of a fixed file under the Windows
 * folder.
 */
using System;
using AbCommons.Helper;
using Microsoft.Win32;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Helper
{
    public static class ExternalBrowserHelper
    {
        public static string GetSystemDefaultBrowserExecutablePath(IAbLog log)
        {
            // This stays empty whenever the lookup can't finish, so callers must handle an empty
            // string.
            string result = String.Empty;

            try
            {
                using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.htm\UserChoice"))
                {
                    // If the UserChoice key is missing, this call throws and the catch below logs
                    // it.
                    object progId = userChoiceKey.GetValue("ProgId");
                    using (RegistryKey progIdKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command", false))
                    {
                        if (progIdKey == null)
                        {
                            return result;
                        }
                        // The default value holds the command line; it is lowercased here, so the
                        // returned path is lowercased too.
                        string path = progIdKey.GetValue(null).ToString().ToLower();

                        var start = path.IndexOf("\"") + 1;
                        // Example: for "c:\app\browser.exe" --x "%1", start is 1 and end is the
                        // position of the next quote, giving c:\app\browser.exe.
                        var end = path.IndexOf("\"", start + 3);
                        result = path.Substring(start, end - start);
                    }
                }
                
            }
            catch (Exception e)
            {
                log?.Error("Error while retrieving default browser.", e);
            }

            return result;
        }

        public static bool IsOldMicrosoftEdgeInstalled(IAbLog log, bool enableLogging)
        {
            if (enableLogging)
            {
                log?.Info("Checking MS Edge Legacy installation");
            }

            // Earlier Windows versions are reported as lacking it without touching the file
            // system.
            if (WindowsVersionHelper.Version < WindowsVersion.Windows10)
            {
                if (enableLogging)
                {
                    log?.Info("No MS Edge Legacy installation found. #1");
                }
                return false;
            }

            // The "#1" and "#2" in the log messages tell which of the two checks ruled the
            // installation out.
            if (!System.IO.File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\MicrosoftEdge.exe")))
            {
                if (enableLogging)
                {
                    log?.Info("No MS Edge Legacy installation found. #2");
                }
                return false;
            }

            return true;
        }
    }
}
