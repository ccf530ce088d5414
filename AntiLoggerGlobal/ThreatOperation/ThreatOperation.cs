using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;

namespace AntiLoggerThreatOperation
{
    /// <summary>
    /// Blocks a finding by ending its process and renaming its file, and restores it by renaming
    /// the file back. A browser extension's files are left as they are.
    /// </summary>
    public static class ThreatOperation
    {
        public const string BlockedFileSuffix = ".antilogger.blocked";

        public static string GetBlockedFilename(ThreatEntry entry)
        {
            // A BlockedEntry keeps the name stored when it was blocked. Anything else gets the
            // path plus the suffix, e.g. C:\x\a.exe becomes C:\x\a.exe.antilogger.blocked.
            return (entry as BlockedEntry)?.BlockedFilename ?? entry.Path + BlockedFileSuffix;
        }

        public static bool Block(ThreatEntry entry, IAbLog log)
        {
            // Extensions report success without any change, so callers still record them as
            // blocked.
            if (entry.Type == ThreatType.Extension)
            {
                return true;
            }
            try
            {
                // Processes are ended first. If that throws, the file keeps its name.
                KillProcesses(entry, log);
                // File.Move throws IOException when the target exists, so a file already at the
                // blocked name makes the block fail.
                File.Move(entry.Path, GetBlockedFilename(entry));
                log?.Info($"Blocked {entry.Path}");
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Win32Exception || e is InvalidOperationException)
            {
                log?.Error($"Can't block {entry.Path}", e);
                return false;
            }
        }

        public static bool Restore(ThreatEntry entry, IAbLog log)
        {
            if (entry.Type == ThreatType.Extension)
            {
                return true;
            }
            try
            {
                // Fails with IOException when a file exists at the original path again.
                File.Move(GetBlockedFilename(entry), entry.Path);
                log?.Info($"Restored {entry.Path}");
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log?.Error($"Can't restore {entry.Path}", e);
                return false;
            }
        }

        /// <summary>Ends the entry's process and every other process that runs the same image.</summary>
        private static void KillProcesses(ThreatEntry entry, IAbLog log)
        {
            // Process names carry no extension, so the candidates are found by file name alone.
            // The id or full path then narrows the match.
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(entry.Path)))
            {
                using (process)
                {
                    try
                    {
                        // Reading MainModule can throw for a process this one can't open. That
                        // candidate is logged and skipped, and the loop goes on.
                        if (process.Id == entry.Process?.Id || string.Equals(process.MainModule?.FileName, entry.Path, StringComparison.OrdinalIgnoreCase))
                        {
                            Kill(process, log);
                        }
                    }
                    catch (Exception e) when (e is Win32Exception || e is InvalidOperationException)
                    {
                        log?.Warn($"Can't check process {process.Id}: {e.Message}");
                    }
                }
            }
            // The entry's own process is ended even when its name matched none of the candidates
            // above.
            if (entry.Process != null && !HasExited(entry.Process))
            {
                Kill(entry.Process, log);
            }
        }

        private static void Kill(Process process, IAbLog log)
        {
            process.Kill();
            // Waits at most 5000 ms for the exit.
            process.WaitForExit(5000);
            log?.Info($"Ended process {process.Id}");
        }

        private static bool HasExited(Process process)
        {
            try
            {
                return process.HasExited;
            }
            catch (InvalidOperationException)
            {
                // A Process object with no associated process counts as exited.
                return true;
            }
        }
    }
}
