/*
 * Keeps one BrowserPathData entry per browser type, with the saved executable and profiles paths,
 * in the Data list of a BrowserStorage object persisted by StorageEndpoint. Every operation reads
 * the whole file, changes it and writes it back under one static lock, so all instances in the
 * process are serialized. Lookups for an unknown browser type return a new, unsaved entry rather
 * than null.
 */
using TorroVia.Core.Endpoint;
using TorroVia.Core.Enums;
using TorroVia.Core.Models.Storage;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace TorroVia.Core.Service
{
    public class BrowserStorageService
    {
        /// <summary>
        /// Static, so the lock covers every instance; Monitor locks are reentrant, which lets the
        /// setters call GetBrowserPathData and SetBrowserPathData while already holding it.
        /// </summary>
        private static readonly object _storageLock = new object();

        private readonly IAbLog _log;
        private readonly StorageEndpoint<BrowserStorage> _storageEndpoint;

        public BrowserStorageService(IAbLog log, StorageEndpoint<BrowserStorage> storageEndpoint)
        {
            _log = log;
            _storageEndpoint = storageEndpoint;

            _log?.Info("Initialized browser storage Service");
        }

        public void SetExecutablePath(BrowserType browserType, string path)
        {
            // Read and write share one lock, so two concurrent setters for the same browser keep
            // each other's field.
            lock (_storageLock)
            {
                var data = GetBrowserPathData(browserType);
                data.ExecutablePath = path;
                SetBrowserPathData(data);
            }
        }
        public void SetProfilesPath(BrowserType browserType, string path)
        {
            lock (_storageLock)
            {
                var data = GetBrowserPathData(browserType);
                data.ProfilePath = path;
                SetBrowserPathData(data);
            }
        }
        public BrowserPathData GetBrowserPathData(BrowserType browserType)
        {
            lock (_storageLock)
            {
                var entry = ReadFromFile()?.FirstOrDefault(x => x.BrowserType == browserType);

                if (entry == null)
                {
                    entry = new BrowserPathData
                    {
                        BrowserType = browserType
                    };
                }
                return entry;
            }

        }
        public void SetBrowserPathData(BrowserPathData data)
        {
            lock (_storageLock)
            {
                var entries = ReadFromFile();

                if (entries != null)
                {
                    // An existing entry is removed and the new one appended, so the updated
                    // browser moves to the end of the list.
                    var entry = entries.FirstOrDefault(x => x.BrowserType == data.BrowserType);
                    if (entry != null)
                    {
                        entries.Remove(entry);
                    }
                    entries.Add(data);
                }
                else
                {
                    entries = new List<BrowserPathData>() { data };
                }

                WriteToFile(entries);
            }
        }

        public void ResetToDefault()
        {
            lock (_storageLock)
            {
                WriteToFile(new List<BrowserPathData>());
                _log?.Info("Browser storage reseted");
            }
        }


        private List<BrowserPathData> ReadFromFile()
        {
            // Data may be null when the stored object has no list yet; SetBrowserPathData starts a
            // new list in that case.
            return _storageEndpoint.Read().Data;
        }
        private void WriteToFile(List<BrowserPathData> entries)
        {
            // Re-reads the stored object and replaces only its Data, so any other fields of
            // BrowserStorage are written back unchanged.
            var data = _storageEndpoint.Read();
            data.Data = entries;
            _storageEndpoint.Write(data);
        }
    }
}
