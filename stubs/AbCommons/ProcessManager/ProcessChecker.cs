// Stand-in for the maker's process library (AbProcessManager): finds and ends processes by name.
using System;
using System.Diagnostics;
using AbLog.Commons.Interfaces;

namespace AbProcessManager
{
    public static class ProcessChecker
    {
        public static bool IsActive(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }

        /// <summary>Asks each process of that name to close, and kills those still running after five seconds.</summary>
        public static bool ExitAndKillProcess(string processName, IAbLog log)
        {
            var allEnded = true;
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    try
                    {
                        if (!process.CloseMainWindow() || !process.WaitForExit(5000))
                        {
                            process.Kill(true);
                            process.WaitForExit(5000);
                        }
                    }
                    catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
                    {
                        allEnded = false;
                        log?.Warn($"Can't end process {processName}", e);
                    }
                }
            }
            return allEnded;
        }
    }
}
