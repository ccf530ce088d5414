/*
 * Declares callback signatures for reporting found threat entries, progress percentages and scan
 * completion; the variants ending in Internally also pass a ServiceType.
 */
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using System.Collections.Generic;

namespace AntiLoggerScanner.Delegates
{
    public class ScanDelegates
    {
        public delegate void EntryFound(ThreatEntry entry);
        /// <summary>
        /// Hands over a whole batch of entries in one call.
        /// </summary>
        public delegate void EntryFoundInBackground(List<ThreatEntry> entries);
        public delegate void ProgressUpdate(int percent);
        public delegate void ProgressUpdateInternally(ServiceType serviceType, int percent);
        public delegate void ScanFinished();
        public delegate void ScanFinishedInternally(ServiceType serviceType);
    }
}
