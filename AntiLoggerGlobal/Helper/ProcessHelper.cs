using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Models;

namespace AntiLoggerGlobal.Helper
{
    /// <summary>Running processes, and the stored list of processes that keep restarting.</summary>
    public class ProcessHelper
    {
        private const string _fileName = "processviolations.json";
        private readonly AppInformation _appInfo;
        private readonly IAbLog _log;

        public ProcessHelper(AppInformation appInfo, IAbLog log)
        {
            _appInfo = appInfo;
            _log = log;
        }

        /// <summary>The process with that id, or null when it has already exited.</summary>
        public static Process GetProcess(int pid, IAbLog log)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that id. Other
                // exceptions reach the caller.
                return Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                log?.Info($"Process {pid} is not running anymore.");
                return null;
            }
        }

        /// <summary>Never null.</summary>
        public List<ProcessViolationEntry> GetPeriodicProcessViolations()
        {
            // A null store result becomes an empty list.
            return StorageHelper.Load<List<ProcessViolationEntry>>(_appInfo, _fileName, _log) ?? new List<ProcessViolationEntry>();
        }

        public ProcessViolationEntry GetPeriodicProcessViolation(string processName)
        {
            // Names compare ignoring case. When the file holds several matches, the first wins.
            return GetPeriodicProcessViolations().FirstOrDefault(x => x.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase));
        }

        public void AddPeriodicProcessViolation(string processName)
        {
            var violations = GetPeriodicProcessViolations();
            // Appends without looking for an entry of that name. UpdatePeriodicProcessViolation
            // replaces every match.
            violations.Add(new ProcessViolationEntry { ProcessName = processName });
            StorageHelper.Save(_appInfo, _fileName, violations, _log);
        }

        public void UpdatePeriodicProcessViolation(ProcessViolationEntry entry)
        {
            var violations = GetPeriodicProcessViolations();
            // Every entry with that name, in any case, is replaced by the one given.
            violations.RemoveAll(x => x.ProcessName.Equals(entry.ProcessName, StringComparison.OrdinalIgnoreCase));
            violations.Add(entry);
            StorageHelper.Save(_appInfo, _fileName, violations, _log);
        }
    }
}
