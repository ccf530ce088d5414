/*
 * Watches WMI process start and stop traces and scans each newly started process for threats in
 * the background. A start event runs the internal handler first and then the caller's handler; it
 * skips names that are whitelisted, already blocked or whose process can't be fetched. The shared
 * name lists are guarded by one lock, since the two watchers raise events on their own threads.
 * Names that keep restarting are blocked for the instance and escalated through stored
 * periodic-violation entries until they join the banned list. StartTracing must be called before
 * any event arrives.
 */
using System;
using System.Management;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;
using AntiLoggerScanner;
using System.Collections.Generic;
using AntiLoggerScanner.Delegates;
using System.Windows;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;

namespace AntiLoggerBackgroundScanner
{
    public class ProcessTraceService
    {
        private readonly IAbLog _log;
        private readonly ScanController _scanController;
        private readonly ProcessHelper _processHelper;
        private readonly Whitelist _whitelist;
        private readonly List<string> _tracedStartedProcesses;
        private readonly List<string> _tracedStoppedProcesses;
        private readonly List<string> _blockedProcesses;
        private readonly List<ProcessViolationEntry> _bannedProcesses;
        // Start and stop events arrive on separate WMI threads; the lists are only used under it.
        private readonly object _tracedProcessesLock = new object();
        public ProcessBehavior RaiseProcessBehaviorAwareness;
        public NotifyProcessThreat ProcessThreatFound;
        private readonly ManagementEventWatcher _processStartEvent = new ManagementEventWatcher("SELECT * FROM Win32_ProcessStartTrace");
        private readonly ManagementEventWatcher _processStopEvent = new ManagementEventWatcher("SELECT * FROM Win32_ProcessStopTrace");

        public ProcessTraceService(IAbLog log, AppInformation appInfo, EventArrivedEventHandler startEvent, EventArrivedEventHandler stopEvent)
        {
            _log = log;
            _processHelper = new ProcessHelper(appInfo, log);
            // Banned names come from stored violations, so a process banned in an earlier run is
            // never scanned again.
            _bannedProcesses = _processHelper.GetPeriodicProcessViolations();

            var counter = 0;
            // Loading the local whitelist is tried up to 10 times; if every try returns null,
            // _whitelist stays null and only the internal whitelist applies.
            do
            {
                _whitelist = WhitelistHelper.LoadLocalWhitelist(appInfo, _log);
                counter++;
            }
            while(_whitelist == null && counter < 10);
            _scanController = new ScanController(appInfo, _log, _whitelist)
            {
                FoundEntry = FoundEntry,
                FinishSingleScan = FinishedScan
            };
            
            // Handlers run in the order they are added, so the internal start and stop handlers
            // always run before the caller's.
            _processStartEvent.EventArrived += new EventArrivedEventHandler(processStartEvent_EventArrived);
            _processStartEvent.EventArrived += startEvent.Invoke;
            _processStopEvent.EventArrived += new EventArrivedEventHandler(processStopEvent_EventArrived);
            _processStopEvent.EventArrived += stopEvent.Invoke;
            _tracedStartedProcesses = new List<string>();
            _tracedStoppedProcesses = new List<string>();
            _blockedProcesses = new List<string>();
        }

        private void FoundEntry(ThreatEntry entry)
        {
            ProcessThreatFound?.Invoke(entry);
            _log?.Info("Found threat from starting process");
        }

        private void FinishedScan()
        {
            _log?.Info("Finished single scan from starting process");
        }

        private void processStartEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var processName = e.NewEvent.Properties["ProcessName"].Value.ToString();
            var pid = Convert.ToInt32(e.NewEvent.Properties["ProcessID"].Value);
            // A null process skips the name entirely, so it is neither counted nor scanned.
            var process = ProcessHelper.GetProcess(pid, _log);

            lock (_tracedProcessesLock)
            {
                // A blocked name is ignored for the rest of this instance, so its restarts are no
                // longer counted and it is not scanned again.
                if (process != null && !_blockedProcesses.Contains(processName) && IsRelevant(processName))
                {
                    // The start is recorded before CheckProcessBehavior counts starts, so the
                    // current start is included in the count.
                    _tracedStartedProcesses.Add(processName);
                    CheckProcessBehavior(processName);
                    if (_bannedProcesses.Any(x => x.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase)) == false)
                    {
                        _log?.Info($"Process started. Name: {processName} | ID: {pid}");
                        // The scan is not awaited, so the WMI thread and the lock are released at
                        // once; results arrive through FoundEntry.
                        _ = Task.Run(async () => { await _scanController.GetThreat(process, true, true, true); });
                    }
                    else
                    {
                        _log?.Info($"{processName} is already on banned list. No need to check again.");
                    }
                }
            }
        }

        private void processStopEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var processName = e.NewEvent.Properties["ProcessName"].Value.ToString();
            // The ID is converted only for the log line.
            var processId = Convert.ToInt32(e.NewEvent.Properties["ProcessID"].Value).ToString();
            lock (_tracedProcessesLock)
            {
                // Stops are recorded for every name, whitelisted or not; only starts are filtered.
                _tracedStoppedProcesses.Add(processName);
            }
            _log?.Info($"Process stopped. Name: {processName} | ID: {processId}");
        }

        private void CheckProcessBehavior(string process)
        {

                // Both counts must exceed 5: with six recorded stops, the sixth start of the same
                // name (case-insensitive) blocks it, while a sixth start with only five stops does
                // not.
                if ((_tracedStartedProcesses.Where(x => x.Equals(process, StringComparison.OrdinalIgnoreCase)).Count() > 5) && (_tracedStoppedProcesses != null && _tracedStoppedProcesses.Where(x => x.Equals(process, StringComparison.OrdinalIgnoreCase)).Count() > 5))
                {
                    _blockedProcesses.Add(process);
                    var sessionEntry = _processHelper.GetPeriodicProcessViolation(process);
                    // The stored entry tracks escalation across instances: a first block creates
                    // it, and later blocks raise its count until the reported ban.
                    if (sessionEntry == null)
                    {
                        _processHelper.AddPeriodicProcessViolation(process);
                    }
                    else if (sessionEntry != null && sessionEntry.BlacklistingCount < 5)
                    {
                        sessionEntry.BlacklistingCount++;
                        _processHelper.UpdatePeriodicProcessViolation(sessionEntry);
                        // The restart warning is raised once, when the count reaches exactly 5.
                        if (sessionEntry.BlacklistingCount == 5)
                        {
                            RaiseProcessBehaviorAwareness(process, (string)Application.Current.FindResource("BackgroundScanner.Processtrace.PeriodicRestarts"));                        }
                    }
                    else if (sessionEntry != null && !sessionEntry.IsReported)
                    {
                        RaiseProcessBehaviorAwareness(process, string.Format((string)Application.Current.FindResource("BackgroundScanner.Processtrace.PeriodicRestarts.Banned"), process));
                        sessionEntry.BlacklistingCount++;
                        sessionEntry.IsReported = true;
                        _processHelper.UpdatePeriodicProcessViolation(sessionEntry);
                        _bannedProcesses.Add(sessionEntry);
                    }
                }
        }

        /// <summary>
        /// A ManagementException is only logged, so tracing can stay off without the caller
        /// knowing.
        /// </summary>
        public void StartTracing()
        {
            try
            {
                _processStartEvent.Start();
                _processStopEvent.Start();
            }
            catch (ManagementException e)
            {
                _log?.Error(e.Message);
            }
        }

        /// <summary>
        /// If stopping the first watcher throws, the remaining stop and both disposals are skipped.
        /// </summary>
        public void StopTracing()
        {
            try
            {
                _processStartEvent.Stop();
                _processStopEvent.Stop();
                _processStartEvent.Dispose();
                _processStopEvent.Dispose();
            }
            catch (ManagementException e)
            {
                _log?.Error(e.Message);
            }
        }

        private bool IsRelevant(string processName)
        {
            if (WhitelistHelper.InternalProcessWhitelist.Contains(processName))
                return false;

            // A null local whitelist counts as no match, so only the internal whitelist filters
            // names.
            if (_whitelist?.Entries.Contains(processName) == true)
                return false;

            return true;
        }

    }
}
