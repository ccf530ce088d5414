/*
 * Counts cookie deletions per browser, once by domain and once by day, and keeps the counts both
 * in two in-memory caches and in a storage endpoint. Registered providers supply the hosts of
 * cookies to be deleted. PullCookieDataFromDatabase reduces those hosts to domains and turns them
 * into a per-domain tally and a total for today. It merges both into the stored counts for that
 * browser and refreshes the cache. Readers get either the cached or the freshly read counts, for
 * one browser or summed over all browsers. The constructor fills the caches from storage, so
 * storage must be readable before the service is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroVia.Core.Endpoint;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Storage;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Service
{
    public class CookieStatisticsService
    {
        private readonly IAbLog _log;
        /// <summary>
        /// Static, so all instances share it; every storage read and write, and the read, merge and
        /// write in the update methods, goes through it.
        /// </summary>
        private static readonly object StorageLock = new object();
        private readonly StorageEndpoint<CookieStatisticsStorage> _storageEndpoint;
        private readonly List<ICookieStatisticsProvider> _cookieStatisticsProviders;
        /// <summary>
        /// Per-browser maps of domain to deletion count, matching what was last written to storage.
        /// </summary>
        private readonly Dictionary<BrowserType, Dictionary<string, int>> _cookieDeletionCountByDomainCache =
            new Dictionary<BrowserType, Dictionary<string, int>>();
        /// <summary>
        /// Per-browser maps of day key to deletion count; a key is the tick count of a day's
        /// midnight as a string, the form ConvertDateTimeToString produces.
        /// </summary>
        private readonly Dictionary<BrowserType, Dictionary<string, int>> _cookieDeletionCountByDateCache =
            new Dictionary<BrowserType, Dictionary<string, int>>();

        public CookieStatisticsService(IAbLog log, StorageEndpoint<CookieStatisticsStorage> storageEndpoint)
        {
            _log = log;
            _storageEndpoint = storageEndpoint;

            _cookieStatisticsProviders = new List<ICookieStatisticsProvider>();

            InitCookieStatisticsFromFile();
            _log?.Info("Initialized CookieStatistics Service");
        }

        public void AddCookieStatisticsProvider(ICookieStatisticsProvider cookieStatisticsProvider)
        {
            // Providers are neither locked nor deduplicated; a provider added twice has its data
            // merged twice on each pull.
            _cookieStatisticsProviders.Add(cookieStatisticsProvider);
        }

        public void PullCookieDataFromDatabase(BrowserType? browserType)
        {
            // A null type does nothing here, unlike FetchCookieDataFromDatabase, where null means
            // all providers.
            if (browserType == null)
            {
                return;
            }

            foreach (var cookieStatisticsProvider in _cookieStatisticsProviders)
            {
                // Every provider of this type is processed, not only the first. An error is logged
                // as a warning and the loop goes on, and any merge already written for that
                // provider stays.
                if (browserType == cookieStatisticsProvider.BrowserType)
                {
                    try
                    {
                        var domains = CookieHelper.GetDomainsFromHosts(
                            cookieStatisticsProvider.GetToBeDeletedCookies(), false, 1
                        );

                        // Example: domains a.com, a.com, b.com give {a.com: 2, b.com: 1} by domain
                        // and {today: 3} by date.
                        var byDomain = OrganizeDeletionCountByDomain(domains);
                        var byDate = OrganizeDeletionCountByDate(domains);

                        UpdateCookieDeletionCountByDomain(cookieStatisticsProvider.BrowserType, byDomain);
                        UpdateCookieDeletionCountByDate(cookieStatisticsProvider.BrowserType, byDate);
                    }
                    catch (Exception e)
                    {
                        _log?.Warn($"Error while pulling cookie data from db for {browserType}", e);
                    }
                }
            }
        }

        public IEnumerable<string> FetchCookieDataFromDatabase(BrowserType? browserType)
        {
            var cookieDataHosts = new List<string>();
            foreach (var cookieStatisticsProvider in _cookieStatisticsProviders)
            {
                try
                {
                    // With no type, the hosts of all providers are combined; with a type, only the
                    // first matching provider is read before the loop ends.
                    if (browserType == null)
                    {
                        cookieDataHosts.AddRange(cookieStatisticsProvider.GetToBeDeletedCookies());
                    }
                    else if (browserType.Value == cookieStatisticsProvider.BrowserType)
                    {
                        cookieDataHosts.AddRange(cookieStatisticsProvider.GetToBeDeletedCookies());
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A failing provider is skipped and the hosts gathered so far are still
                    // returned.
                    _log?.Warn($"Error while fetching cookie data from db for {browserType}", e);
                }
            }

            return CookieHelper.GetDomainsFromHosts(cookieDataHosts, false, 1);
        }

        public static string ConvertDateTimeToString(DateTime dateTime)
        {
            // The time of day is dropped: 09:00 and 23:59 on the same day give the same key.
            return dateTime.Date.Ticks.ToString();
        }

        public Dictionary<string, int> GetCookieDeletionCountByDomain(
            BrowserType? browserType, bool skipCache = false)
        {
            // With skipCache, storage is read on every call instead of the cache. Both branches
            // return null when the type has no entry, and the file branch also does so when
            // storage holds no map.
            if (skipCache)
            {
                // read from file
                var result = ReadCookieDeletionCountByDomainFromFile();
                if (result != null)
                {
                    if (!browserType.HasValue)
                    {
                        return GetSummarizedStatistics(result);
                    }

                    if (result.ContainsKey(browserType.Value))
                    {
                        return result[browserType.Value];
                    }
                }
            }
            else
            {
                // read from cache
                if (!browserType.HasValue)
                {
                    return GetSummarizedStatistics(_cookieDeletionCountByDomainCache);
                }

                if (_cookieDeletionCountByDomainCache.ContainsKey(browserType.Value))
                {
                    // The cached dictionary itself is returned, so a caller's changes to it show
                    // up in the cache.
                    return _cookieDeletionCountByDomainCache[browserType.Value];
                }
            }

            return null;
        }

        public Dictionary<string, int> GetCookieDeletionCountByDate(
            BrowserType? browserType = null, bool skipCache = false
        )
        {
            if (skipCache)
            {
                // read from file
                var result = ReadCookieDeletionCountByDateFromFile();
                if (result != null)
                {
                    if (!browserType.HasValue)
                    {
                        // With no type, the counts are summed per day over all browsers.
                        return GetSummarizedStatistics(result);
                    }

                    if (result.ContainsKey(browserType.Value))
                    {
                        return result[browserType.Value];
                    }
                }
            }
            else
            {
                // read from cache
                if (!browserType.HasValue)
                {
                    return GetSummarizedStatistics(_cookieDeletionCountByDateCache);
                }

                if (_cookieDeletionCountByDateCache.ContainsKey(browserType.Value))
                {
                    return _cookieDeletionCountByDateCache[browserType.Value];
                }
            }

            return null;
        }

        public static Dictionary<string, int> OrganizeDeletionCountByDomain(
            IEnumerable<string> domainList
        )
        {
            var resultDictionary = new Dictionary<string, int>();

            foreach (var domain in domainList)
            {
                // Example: [a, b, a] gives {a: 2, b: 1}; an empty list gives an empty map.
                if (resultDictionary.ContainsKey(domain))
                {
                    resultDictionary[domain]++;
                }
                else
                {
                    resultDictionary.Add(domain, 1);
                }
            }

            return resultDictionary;
        }

        public static Dictionary<string, int> OrganizeDeletionCountByDate(
            IEnumerable<string> domainList
        )
        {
            var resultDictionary = new Dictionary<string, int>();

            // Only today's key is set, and it counts every entry, duplicates included: three
            // domains give {today's ticks: 3}.
            var key = DateTime.Now.Date.Ticks;
            resultDictionary.Add(key.ToString(), domainList.Count());

            return resultDictionary;
        }

        private void UpdateCookieDeletionCountByDomain(
            BrowserType browserType, Dictionary<string, int> browserData
        )
        {
            // An empty map is skipped and storage is left as it is. From
            // PullCookieDataFromDatabase the date map always has today's key, so a pull that finds
            // no cookies still writes a zero for today.
            if (browserData == null || browserData.Keys.Count == 0)
            {
                return;
            }

            // Merges onto the counts read from the file, not onto the cache, so the file is the
            // base for accumulation; the lock spans the read and the write.
            lock (StorageLock)
            {
                // The read and write helpers take StorageLock again inside this block; Monitor
                // locks are reentrant, so this thread is not blocked.
                var entries = ReadCookieDeletionCountByDomainFromFile() ?? new Dictionary<BrowserType, Dictionary<string, int>>();
                var currentData = entries.ContainsKey(browserType)
                    ? entries[browserType]
                    : new Dictionary<string, int>();

                // The summary is currentData itself after the merge, so the cache and the written
                // entries hold the same dictionary object.
                var summary = SummarizeBrowserStatistics(currentData, browserData);

                if (_cookieDeletionCountByDomainCache.ContainsKey(browserType))
                {
                    _cookieDeletionCountByDomainCache[browserType] = summary;
                }
                else
                {
                    _cookieDeletionCountByDomainCache.Add(browserType, summary);
                }

                // Only this browser's entry in the file is replaced; the others keep their stored
                // counts.
                entries[browserType] = summary;
                WriteCookieDeletionCountByDomainToFile(entries);
            }
        }

        private void UpdateCookieDeletionCountByDate(
            BrowserType browserType, Dictionary<string, int> browserData
        )
        {
            if (browserData == null || browserData.Keys.Count == 0)
            {
                return;
            }

            lock (StorageLock)
            {
                var entries = ReadCookieDeletionCountByDateFromFile() ?? new Dictionary<BrowserType, Dictionary<string, int>>();
                var currentData = entries.ContainsKey(browserType)
                    ? entries[browserType]
                    : new Dictionary<string, int>();

                // Example: stored {today: 4} plus {today: 3} gives {today: 7}; on a new day a key
                // is added and older days keep theirs.
                var summary = SummarizeBrowserStatistics(currentData, browserData);

                if (_cookieDeletionCountByDateCache.ContainsKey(browserType))
                {
                    _cookieDeletionCountByDateCache[browserType] = summary;
                }
                else
                {
                    _cookieDeletionCountByDateCache.Add(browserType, summary);
                }

                entries[browserType] = summary;
                WriteCookieDeletionCountByDateToFile(entries);
            }
        }

        /// <summary>
        /// Both caches and both stored maps are emptied, one storage write per map.
        /// </summary>
        public void ResetToDefault()
        {
            _cookieDeletionCountByDateCache.Clear();
            _cookieDeletionCountByDomainCache.Clear();
            WriteCookieDeletionCountByDomainToFile(new Dictionary<BrowserType, Dictionary<string, int>>());
            WriteCookieDeletionCountByDateToFile(new Dictionary<BrowserType, Dictionary<string, int>>());
            _log?.Info("Cookie statistics reseted");
        }

        private void InitCookieStatisticsFromFile()
        {
            // Load cache
            var countByDomain = ReadCookieDeletionCountByDomainFromFile();
            var countByDate = ReadCookieDeletionCountByDateFromFile();

            // Storage maps are put into the caches as they are, not copied.
            foreach (var pair in countByDomain)
            {
                _cookieDeletionCountByDomainCache.Add(pair.Key, pair.Value);
            }

            foreach (var pair in countByDate)
            {
                _cookieDeletionCountByDateCache.Add(pair.Key, pair.Value);
            }

            // init data for all available cookieStatisticsProvider
            foreach (var cookieStatisticsProvider in _cookieStatisticsProviders)
            {
                if (!_cookieDeletionCountByDomainCache.ContainsKey(cookieStatisticsProvider.BrowserType))
                {
                    _cookieDeletionCountByDomainCache.Add(cookieStatisticsProvider.BrowserType,
                        new Dictionary<string, int>());
                }

                if (!_cookieDeletionCountByDateCache.ContainsKey(cookieStatisticsProvider.BrowserType))
                {
                    _cookieDeletionCountByDateCache.Add(cookieStatisticsProvider.BrowserType,
                        new Dictionary<string, int>());
                }
            }
        }
        
        private Dictionary<BrowserType, Dictionary<string, int>> ReadCookieDeletionCountByDomainFromFile()
        {
            lock (StorageLock)
            {
                // Each read loads the whole storage object through the endpoint and keeps only one
                // of its maps.
                return _storageEndpoint.Read().CookieDeletionCountByDomain;
            }
        }

        private Dictionary<BrowserType, Dictionary<string, int>> ReadCookieDeletionCountByDateFromFile()
        {
            lock (StorageLock)
            {
                return _storageEndpoint.Read().CookieDeletionCountByDate;
            }
        }

        private void WriteCookieDeletionCountByDomainToFile(Dictionary<BrowserType, Dictionary<string, int>> entries)
        {
            lock (StorageLock)
            {
                // Read, modify, write: the other map in storage is kept and only this one is
                // replaced.
                var storage = _storageEndpoint.Read();
                storage.CookieDeletionCountByDomain = entries;
                _storageEndpoint.Write(storage);
            }
        }

        private void WriteCookieDeletionCountByDateToFile(Dictionary<BrowserType, Dictionary<string, int>> entries)
        {
            lock (StorageLock)
            {
                var storage = _storageEndpoint.Read();
                storage.CookieDeletionCountByDate = entries;
                _storageEndpoint.Write(storage);
            }
        }

        private Dictionary<string, int> GetSummarizedStatistics(
            Dictionary<BrowserType, Dictionary<string, int>> data)
        {
            var result = new Dictionary<string, int>();

            // Example: Chrome {a: 2} and Firefox {a: 1, b: 3} give {a: 3, b: 3}; date maps are
            // summed per day in the same way. The result is a new dictionary and the inputs stay
            // unchanged.
            foreach (var browserType in data.Keys)
            {
                foreach (var pair in data[browserType].Where(x =>
                             result.Keys.Contains(x.Key)))
                {
                    result[pair.Key] += pair.Value;
                }

                data[browserType].Where(x => !result.ContainsKey(x.Key)).ToList()
                    .ForEach(y => result.Add(y.Key, y.Value));
            }

            return result;
        }

        private Dictionary<string, int> SummarizeBrowserStatistics(
            Dictionary<string, int> currentData, Dictionary<string, int> newData)
        {
            // Mutates and returns currentData: {a: 2} merged with {a: 1, b: 4} becomes {a: 3, b:
            // 4}. Keys only in currentData keep their values, and newData is unchanged.
            foreach (var pair in newData.Where(x => currentData.Keys.Contains(x.Key)))
            {
                currentData[pair.Key] += pair.Value;
            }

            newData.Where(x => !currentData.Keys.Contains(x.Key)).ToList()
                .ForEach(y => currentData.Add(y.Key, y.Value));

            return currentData;
        }
    }
}
