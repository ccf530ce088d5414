/*
 * Creates, lists, deletes and restores browser backups through a BackupEndpoint that can be
 * replaced while the service is running. CreateBackup walks each browser's profiles and backup
 * strategies through LoadBackupData. It gives every piece of backup data a fresh GUID that links
 * its BackupEntry in the metadata to its content bytes, and hands both to the endpoint. It then
 * removes the oldest automatic backup once their number exceeds the limit. RestoreBackup works the
 * other way: it fetches each requested entry from the endpoint and passes it to the target
 * browser's strategy for that data type. Failures are logged and returned as false or as a
 * RestoreResult rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroVia.Core.Endpoint;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Backup;
using AbLog.Commons.Interfaces;
using Ionic.Zip;

namespace TorroVia.Core.Service
{
    public class BackupService
    {
        /// <summary>
        /// Not readonly because ChangeBackupEndpoint can swap it, and every later call then goes to
        /// the new endpoint.
        /// </summary>
        private BackupEndpoint _backupEndpoint;

        /// <summary>
        /// Upper bound on automatic backups only; manual backups are never counted or removed by
        /// the pruning step.
        /// </summary>
        private readonly int _maxBackups;

        private readonly IAbLog _log;

        public BackupService(BackupEndpoint backupEndpoint, int maxBackups, IAbLog log)
        {
            _backupEndpoint = backupEndpoint;
            _maxBackups = maxBackups;
            _log = log;
        }

        /// <summary>
        /// A null endpoint is refused with false, and the current endpoint stays in use.
        /// </summary>
        public bool ChangeBackupEndpoint(BackupEndpoint backupEndpoint)
        {
            if (backupEndpoint == null)
            {
                _log.Info("Backup endpoint is null");
                return false;
            }
            _backupEndpoint = backupEndpoint;
            return true;
        }

        public List<BackupData> LoadBackupData(IBrowser browser)
        {
            var backupData = new List<BackupData>();

            var profiles = browser.GetProfiles().ToList();
            var strategies = browser.GetBackupStrategies();

            // A browser with no profiles or no strategies yields an empty list instead of an
            // error, so CreateBackup simply adds nothing for it.
            if (profiles == null || profiles.Count == 0 || strategies == null || strategies.Count == 0)
            {
                _log.Info($"No profiles or strategies found. Profiles: {profiles?.Count}, Strategies: {strategies?.Count}");
                return backupData;
            }

            // Every strategy runs for every profile: 2 profiles and 3 strategies give 6
            // GetBackupData calls, all flattened into one list.
            foreach (var profile in profiles)
            foreach (var strategy in strategies)
            {
                backupData.AddRange(strategy.GetBackupData(profile));
            }

            return backupData;
        }

        public bool CreateBackup(List<IBrowser> browsers, string password, bool isAutomatic)
        {
            try
            {
                // The metadata records only whether a non-blank password was given; the password
                // itself goes to the endpoint.
                var backupMetaData = BackupMetaDataFactory.Create(DateTime.Now,
                    !string.IsNullOrWhiteSpace(password), browsers, isAutomatic);

                var compressedData = new Dictionary<string, byte[]>();

                foreach (var browser in browsers)
                {
                    try
                    {
                        var backupDataList = LoadBackupData(browser);

                        foreach (var backupData in backupDataList)
                        {
                            // The same id keys the bytes in compressedData and is stored in the
                            // BackupEntry, which lets the endpoint pair each entry with its
                            // content; a new GUID per item keeps Add from meeting a duplicate key.
                            var backupDataId = Guid.NewGuid().ToString();

                            var backupEntry = new BackupEntry(backupData.BackupDataInfo, browser.BrowserType,
                                backupDataId);

                            compressedData.Add(backupDataId, backupData.Content);
                            backupMetaData.BackupEntries.Add(backupEntry);
                        }
                    }
                    catch (Exception e)
                    {
                        _log?.Error($"Error while loading BackupData for {browser.BrowserType}", e);
                        // One failing browser aborts the whole backup before anything is handed to
                        // the endpoint.
                        return false;
                    }
                }

                try
                {
                    _backupEndpoint.AddBackup(backupMetaData, compressedData, password);
                }
                catch (Exception e)
                {
                    _log?.Error("Add Backup", e);
                    return false;
                }

                // Pruning runs after every backup, manual or automatic, and its result becomes
                // CreateBackup's result, so a pruning error returns false even though the backup
                // was added.
                return DeleteIfNecessary();
            }
            catch (Exception e)
            {
                _log?.Error(e);
                return false;
            }
        }

        private bool DeleteIfNecessary()
        {
            try
            {
                var automaticBackups = _backupEndpoint.GetBackups().Where(back => back.IsAutomatic);

                // At most one backup is removed per call: with a limit of 5 and 7 automatic
                // backups, the oldest goes and 6 remain.
                if (automaticBackups.Count() > _maxBackups)
                {
                    var oldestBackup = automaticBackups.OrderBy(b => b.TimeStamp).First();

                    _backupEndpoint.DeleteBackup(oldestBackup);
                }

                return true;
            }
            catch (Exception e)
            {
                _log?.Error("Error while deleting oldest backups", e);
                return false;
            }
        }

        public List<BackupMetaData> GetBackups()
        {
            return _backupEndpoint.GetBackups();
        }

        public void DeleteBackup(BackupMetaData backupMetaData)
        {
            _backupEndpoint.DeleteBackup(backupMetaData);
        }

        public RestoreResult RestoreBackup(BackupMetaData backup,
            List<RestoreDataRequest> restoreDataRequest, string password)
        {
            // Entries are matched by browser type and data type. Restoring stops at the first
            // result that is not Successful, and entries restored before it stay restored. An
            // empty request list returns Successful.
            foreach (var restoreRequest in restoreDataRequest)
            foreach (var dataType in restoreRequest.BackupDataTypes)
            foreach (var be in backup.BackupEntries.Where(be =>
                         be.BrowserType == restoreRequest.Browser.BrowserType && be.BackupDataInfo.BackupDataType == dataType))
            {
                try
                {
                    var backupData = _backupEndpoint.GetBackupData(backup, be, password);
                    var result = RestoreDataFromBackup(backupData, restoreRequest.Browser);
                    if (result != RestoreResult.Successful)
                    {
                        return result;
                    }
                }
                catch (BadPasswordException e)
                {
                    _log?.Info("Error while .", e);
                    return RestoreResult.BadPassword;
                }
                catch (Exception e)
                {
                    _log?.Error("Error while restoring backup.", e);
                    return RestoreResult.Failed;
                }
            }

            return RestoreResult.Successful;
        }

        public RestoreResult RestoreDataFromBackup(BackupData backupData, IBrowser browser)
        {
            // The strategy is picked by data type and the profile by a name equal to ProfileId;
            // when called from RestoreBackup, any exception here becomes Failed.
            var backupStrategy = browser.GetBackupStrategies()
                .FirstOrDefault(x => x.GetBackupDataType() == backupData.BackupDataType);
            var profile = browser.GetProfiles().FirstOrDefault(x => x.Name == backupData.ProfileId);
            return backupStrategy.RestoreFromBackup(backupData, profile, browser.BrowserType);
        }
    }
}
