/*
 * Serves recommended values of three kinds: bool and int values per SettingType, and bool values
 * per CleaningDataType. Stored overrides live in one storage object, in three dictionaries keyed
 * by lower-cased enum names, and are copied into enum-keyed caches once at construction. Getters
 * check the cache, or storage when skipCache is set, and otherwise fall back to the hard-coded
 * defaults. Setters read the stored dictionary, change it, write it back and then update the
 * cache. Each write re-reads the whole storage object and replaces only one dictionary, so the
 * other two keep their stored content.
 */
using TorroVia.Core.Endpoint;
using TorroVia.Core.Enums;
using TorroVia.Core.Models.Storage;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;

namespace TorroVia.Core.Service
{
    /// <summary>
    /// Serves recommended setting and cleaning values, with stored overrides cached in memory and
    /// hard-coded defaults used as the fallback.
    /// </summary>
    public class RecommendationService
    {
        /// <summary>
        /// Static lock shared by all instances; it guards only single file reads and writes, not
        /// the read-modify-write in the setters.
        /// </summary>
        private static readonly object _storageLock = new object();

        private readonly IAbLog _log;
        private readonly StorageEndpoint<RecommendationStorage> _storageEndpoint;

        /// <summary>
        /// The caches are filled once in the constructor and after that are changed only by the
        /// setters and by ResetToDefault.
        /// </summary>
        private readonly Dictionary<CleaningDataType, bool> _cleaningRecommendationCache = new Dictionary<CleaningDataType, bool>();
        private readonly Dictionary<SettingType, bool> _boolRecommendationCache = new Dictionary<SettingType, bool>();
        private readonly Dictionary<SettingType, int> _intRecommendationCache = new Dictionary<SettingType, int>();

        /// <summary>
        /// Construction reads storage three times through InitRecommendations, so a storage object
        /// whose dictionaries are null makes the constructor throw.
        /// </summary>
        public RecommendationService(IAbLog log, StorageEndpoint<RecommendationStorage> storageEndpoint)
        {
            _log = log;
            _storageEndpoint = storageEndpoint;

            InitRecommendations();

            _log?.Info("Initialized Recommendation Service");
        }

        /// <summary>
        /// With skipCache the cache is neither read nor refreshed, so a value set only in the cache
        /// is not seen. Example: if nothing is stored or cached for SavePasswords, both paths
        /// return true from the default switch.
        /// </summary>
        public bool GetBoolRecommendation(SettingType settingType, bool skipCache = false)
        {
            if (skipCache)
            {
                // Stored keys are the lower-cased enum names, for example "savepasswords".
                string settingName = settingType.ToString().ToLower();
                var fromStorage = ReadBoolRecommendationsFromFile();
                // A null dictionary or a missing key falls through to the default, even when
                // skipCache is set.
                if (fromStorage != null && fromStorage.ContainsKey(settingName))
                {
                    return fromStorage[settingName];
                }
            }
            else
            {
                if (_boolRecommendationCache.ContainsKey(settingType))
                {
                    return _boolRecommendationCache[settingType];
                }
            }
            return GetDefaultBoolRecommendation(settingType);
        }

        /// <summary>
        /// Works the same way as the bool getter. Example: with no override, Cookies gives 1, and a
        /// setting with no int default gives -1.
        /// </summary>
        public int GetIntRecommendation(SettingType settingType, bool skipCache = false)
        {
            if (skipCache)
            {
                string settingName = settingType.ToString().ToLower();
                var fromStorage = ReadIntRecommendationsFromFile();
                if (fromStorage != null && fromStorage.ContainsKey(settingName))
                {
                    return fromStorage[settingName];
                }
            }
            else
            {
                if (_intRecommendationCache.ContainsKey(settingType))
                {
                    return _intRecommendationCache[settingType];
                }
            }
            return GetDefaultIntRecommendation(settingType);
        }

        /// <summary>
        /// The file key is lower-cased, while the cache is keyed by the enum value, so one setting
        /// has two spellings across the two stores.
        /// </summary>
        public void SetBoolRecommendation(SettingType settingType, bool recommendedValue)
        {
            string settingName = settingType.ToString().ToLower();
            // When the stored dictionary is null, nothing is written to the file, yet the cache is
            // still updated, so the value lasts only for this process.
            var recommendation = ReadBoolRecommendationsFromFile();
            if (recommendation != null)
            {
                if (recommendation.ContainsKey(settingName))
                {
                    recommendation[settingName] = recommendedValue;
                }
                else
                {
                    recommendation.Add(settingName, recommendedValue);
                }
                WriteBoolRecommendationsToFile(recommendation);
            }
            // The cache is updated only after the write returns, so if the write throws, the cache
            // keeps its old value.
            _boolRecommendationCache[settingType] = recommendedValue;
        }

        public void SetIntRecommendation(SettingType settingType, int recommendedValue)
        {
            string settingName = settingType.ToString().ToLower();
            var recommendation = ReadIntRecommendationsFromFile();
            if (recommendation != null)
            {
                if (recommendation.ContainsKey(settingName))
                {
                    recommendation[settingName] = recommendedValue;
                }
                else
                {
                    recommendation.Add(settingName, recommendedValue);
                }
                WriteIntRecommendationsToFile(recommendation);
            }
            _intRecommendationCache[settingType] = recommendedValue;
        }

        /// <summary>
        /// Any setting not listed returns false, including ones that only have an int default, such
        /// as Cookies. TrackingProtection has both a bool default of true and an int default of 0.
        /// </summary>
        public bool GetDefaultBoolRecommendation(SettingType settingType)
        {
            switch (settingType)
            {
                // Values 0 and 1 have no named member in the shown code and are matched by their
                // numeric value.
                case (SettingType)0:
                case (SettingType)1:
                case SettingType.SavePasswords:
                case SettingType.DomCookies:
                case SettingType.TrackingProtection:
                case SettingType.BlockDangerousDownloads:
                case SettingType.WarnAboutSoftware:
                case SettingType.Cryptominers:
                case SettingType.Fingerprinters:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same lookup order as the bool getter, so an unset Password entry gives false and every
        /// other cleaning type gives true.
        /// </summary>
        public bool GetCleaningRecommendation(CleaningDataType cleaningDataType, bool skipCache = false)
        {
            if (skipCache)
            {
                string settingName = cleaningDataType.ToString().ToLower();
                var fromStorage = ReadCleaningRecommendationsFromFile();
                if (fromStorage != null && fromStorage.ContainsKey(settingName))
                {
                    return fromStorage[settingName];
                }
            }
            else
            {
                if (_cleaningRecommendationCache.ContainsKey(cleaningDataType))
                {
                    return _cleaningRecommendationCache[cleaningDataType];
                }
            }
            return GetDefaultCleaningRecommendation(cleaningDataType);
        }

        /// <summary>
        /// Works like the bool setter but writes to the cleaning dictionary, so the same
        /// lower-cased name can appear in both stored bool dictionaries without a clash.
        /// </summary>
        public void SetCleaningRecommendation(CleaningDataType cleaningDataType, bool recommendedValue)
        {
            string cleaningDataName = cleaningDataType.ToString().ToLower();
            var recommendation = ReadCleaningRecommendationsFromFile();
            if (recommendation != null)
            {
                if (recommendation.ContainsKey(cleaningDataName))
                {
                    recommendation[cleaningDataName] = recommendedValue;
                }
                else
                {
                    recommendation.Add(cleaningDataName, recommendedValue);
                }
                WriteCleaningRecommendationsToFile(recommendation);
            }
            _cleaningRecommendationCache[cleaningDataType] = recommendedValue;
        }

        public bool GetDefaultCleaningRecommendation(CleaningDataType cleaningDataType)
        {
            // Passwords are the only cleaning type not recommended for cleaning by default.
            if(cleaningDataType == CleaningDataType.Password)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The caches are cleared and the three dictionaries are written one after another, each
        /// under its own lock, so another thread can see a partly reset state.
        /// </summary>
        public void ResetToDefault()
        {
            // Clearing the caches makes every later getter fall back to the defaults until new
            // values are set.
            _boolRecommendationCache.Clear();
            _cleaningRecommendationCache.Clear();
            _intRecommendationCache.Clear();

            // Empty dictionaries are written rather than null. Each write re-reads the storage
            // object, so only the recommendation dictionaries are replaced.
            WriteBoolRecommendationsToFile(new Dictionary<string, bool>());
            WriteCleaningRecommendationsToFile(new Dictionary<string, bool>());
            WriteIntRecommendationsToFile(new Dictionary<string, int>());

            _log?.Info("Recommendation reseted");
        }

        /// <summary>
        /// A result of -1 means that no int default exists for the setting.
        /// </summary>
        public int GetDefaultIntRecommendation(SettingType settingType)
        {
            // TrackingProtection returns 0 here, yet it returns true from the bool default, so
            // which value applies depends on which getter is called.
            switch (settingType)
            {
                case SettingType.ReferrerHeader:
                case SettingType.TrackingProtection:
                    return 0;
                case SettingType.Cookies:
                case SettingType.TrackingContent:
                    return 1;
                case SettingType.TrackingPrevention:
                    return 2;
                case SettingType.SessionStoreInterval:
                    // The enum member is cast to its numeric value, so the result follows the
                    // numbering of SessionStoreInterval.
                    return (int)SessionStoreInterval.Long;
                default:
                    return -1;
            }
        }


        /// <summary>
        /// Each stored entry is compared with every enum name, so keys that match no enum member
        /// are ignored without any log entry.
        /// </summary>
        private void InitRecommendations()
        {
            var boolRecommendationsFromFile = ReadBoolRecommendationsFromFile();

            // Throws if the stored dictionary is null, since the constructor enumerates it without
            // a null check.
            foreach (var entry in boolRecommendationsFromFile)
            {
                foreach (SettingType settingType in Enum.GetValues(typeof(SettingType)))
                {
                    // Matching ignores case, so "SavePasswords" and "savepasswords" both map; a
                    // duplicate key differing only in case would make Add throw.
                    if (settingType.ToString().Equals(entry.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        _boolRecommendationCache.Add(settingType, entry.Value);
                    }
                }
            }

            // Like the bool dictionary, the cleaning and int dictionaries are enumerated without a
            // null check.
            var cleaningRecommendationsFromFile = ReadCleaningRecommendationsFromFile();
            foreach (var entry in cleaningRecommendationsFromFile)
            {
                foreach (CleaningDataType cleaningType in Enum.GetValues(typeof(CleaningDataType)))
                {
                    if (cleaningType.ToString().Equals(entry.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        _cleaningRecommendationCache.Add(cleaningType, entry.Value);
                    }
                }
            }

            var intRecommendationsFromFile = ReadIntRecommendationsFromFile();
            foreach (var entry in intRecommendationsFromFile)
            {
                foreach (SettingType settingType in Enum.GetValues(typeof(SettingType)))
                {
                    if (settingType.ToString().Equals(entry.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        _intRecommendationCache.Add(settingType, entry.Value);
                    }
                }
            }
        }


        /// <summary>
        /// The lock covers only the read itself, and the caller uses the returned dictionary after
        /// the lock has been released.
        /// </summary>
        private Dictionary<string, bool> ReadBoolRecommendationsFromFile()
        {
            lock (_storageLock)
            {
                return _storageEndpoint.Read().BoolRecommendations;
            }
        }

        private void WriteBoolRecommendationsToFile(Dictionary<string, bool> entries)
        {
            lock (_storageLock)
            {
                // The re-read happens inside the lock, so the two dictionaries that are not being
                // replaced are written back with their latest stored content.
                var storage = _storageEndpoint.Read();
                storage.BoolRecommendations = entries;
                _storageEndpoint.Write(storage);
            }
        }

        private Dictionary<string, int> ReadIntRecommendationsFromFile()
        {
            lock (_storageLock)
            {
                return _storageEndpoint.Read().IntRecommendations;
            }
        }

        private void WriteIntRecommendationsToFile(Dictionary<string, int> entries)
        {
            lock (_storageLock)
            {
                var storage = _storageEndpoint.Read();
                storage.IntRecommendations = entries;
                _storageEndpoint.Write(storage);
            }
        }

        private Dictionary<string, bool> ReadCleaningRecommendationsFromFile()
        {
            lock (_storageLock)
            {
                return _storageEndpoint.Read().CleaningRecommendations;
            }
        }

        private void WriteCleaningRecommendationsToFile(Dictionary<string, bool> entries)
        {
            lock (_storageLock)
            {
                var storage = _storageEndpoint.Read();
                storage.CleaningRecommendations = entries;
                _storageEndpoint.Write(storage);
            }
        }
    }
}
