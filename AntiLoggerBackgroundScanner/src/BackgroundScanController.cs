using System;
using System.Threading;
using System.Collections.Generic;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Models;
using static AntiLoggerScanner.Delegates.ScanDelegates;

namespace AntiLoggerBackgroundScanner
{
    public class BackgroundScanController
    {
        public EntryFoundInBackground BackgroundScanFinished;
        public ProgressUpdate UpdateBackgroundProgress;
        private readonly AntiLoggerScanner.ScanController _scanController;
        private readonly System.Timers.Timer _timer;
        private readonly BackgroundScanConfiguration _config;
        // Timed and on-demand scans start, and their threads add entries, under this lock.
        private readonly object _scanLock = new object();
        public List<ThreatEntry> Entries { get; set; }

        public BackgroundScanController(AppInformation appInfo, IAbLog log, BackgroundScanConfiguration config)
        {
            // The scan controller is built before the null check below, so a null config throws
            // NullReferenceException here rather than ArgumentNullException.
            _scanController = new AntiLoggerScanner.ScanController(appInfo, log, config.Whitelist)
            {
                FoundEntry = DetectedEntry,
                FinishScan = FinishScan,
                UpdateProgress = UpdateProgress
            };

            _config = config ?? throw new ArgumentNullException("Background Scan Configuration is null");

            Entries = new List<ThreatEntry>();
            _timer = new System.Timers.Timer();
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            // System.Timers.Timer.Interval is in milliseconds; a zero or negative span falls back
            // to 10000 ms.
            _timer.Interval = config.ScanInterval.Ticks <= 0 ? 10000 : config.ScanInterval.TotalMilliseconds;
            _timer.Enabled = true;
        }

        private void UpdateProgress(int percent)
        {
            UpdateBackgroundProgress?.Invoke(percent);
        }

        public void Scan()
        {
            lock (_scanLock)
            {
                Entries.Clear();
                // The timer is paused so a timed scan cannot start while this on-demand scan
                // starts; it restarts only if GetThreats returns without throwing.
                _timer.Stop();
                _scanController.GetThreats(_config.IncludeLoggers, _config.IncludeClipboard, _config.IncludeCertificates);
                _timer.Start();
            }
        }

        public void CancelBackgroundScan()
        {
            _scanController.CancelScan();
        }

        private void FinishScan()
        {
            BackgroundScanFinished?.Invoke(Entries);
        }

        private void DetectedEntry(ThreatEntry entry)
        {
            lock (_scanLock)
            {
                Entries.Add(entry);
            }
        }

        private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Timed scans do not clear Entries, so results from earlier timed scans stay in the
            // list reported by FinishScan. GetThreats returns at once while a scan still runs.
            lock (_scanLock)
            {
                _scanController.GetThreats(_config.IncludeLoggers, _config.IncludeClipboard, _config.IncludeCertificates);
            }
        }

        public void StopTimer()
        {
            // After Close and Dispose the timer cannot be restarted; a later Scan call would fail
            // at Start.
            _timer.Close();
            _timer.Dispose();
        }
    }
}
