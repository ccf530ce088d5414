/*
 * Callback signatures for one process threat, a process behavior report with its reason, and a
 * list of background-found entries.
 */
using AntiLoggerGlobal.Models;
using System.Collections.Generic;
using System.Windows;

namespace AntiLoggerBackgroundScanner
{
    public delegate void NotifyProcessThreat(ThreatEntry entry);
    public delegate void ProcessBehavior(string processname, string reason);
    public delegate void EntryFoundInBackground(List<ThreatEntry> entries);

}
