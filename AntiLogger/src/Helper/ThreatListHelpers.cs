using System;
using System.Collections.Generic;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;

namespace AntiLogger.Helper
{
    /// <summary>A list of entries stored as JSON, one entry per path (any case).</summary>
    public abstract class StoredThreatList<T> where T : ThreatEntry
    {
        private readonly AppInformation _appInfo;
        private readonly IAbLog _log;
        private readonly string _fileName;

        protected StoredThreatList(AppInformation appInfo, IAbLog log, string fileName)
        {
            _appInfo = appInfo;
            _log = log;
            _fileName = fileName;
        }

        protected List<T> Load()
        {
            // When the store yields null, callers get an empty list, never null.
            return StorageHelper.Load<List<T>>(_appInfo, _fileName, _log) ?? new List<T>();
        }

        /// <summary>Stores the entry in place of one with the same path.</summary>
        public void Add(T entry)
        {
            // Each call loads the file afresh and saves the whole list back. Nothing is cached
            // between calls.
            var entries = Load();
            // Removing first keeps at most one entry per path, compared ignoring case. The new
            // entry goes to the end.
            entries.RemoveAll(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase));
            entries.Add(entry);
            StorageHelper.Save(_appInfo, _fileName, entries, _log);
        }

        /// <summary>
        /// Takes the base type, so a plain ThreatEntry can remove a BlockedEntry with the same
        /// path.
        /// </summary>
        public void Remove(ThreatEntry entry)
        {
            var entries = Load();
            // Saves only when something matched, so removing an unlisted path leaves the file
            // untouched.
            if (entries.RemoveAll(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                StorageHelper.Save(_appInfo, _fileName, entries, _log);
            }
        }
    }

    /// <summary>The threats the user ignores.</summary>
    public class IgnorelistHelper : StoredThreatList<ThreatEntry>
    {
        public IgnorelistHelper(AppInformation appInfo, IAbLog log) : base(appInfo, log, "ignorelist.json")
        {
        }

        public List<ThreatEntry> GetList() => Load();
    }

    /// <summary>The threats the user blocked.</summary>
    public class BlocklistHelper : StoredThreatList<BlockedEntry>
    {
        public BlocklistHelper(AppInformation appInfo, IAbLog log) : base(appInfo, log, "blocklist.json")
        {
        }

        public List<BlockedEntry> GetBlockedEntries() => Load();
    }
}
