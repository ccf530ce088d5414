/*
 * Backs up and restores a fixed set of files inside a browser profile as BackupData. GetBackupData
 * reads each listed file through GetBackupDataFromFiles, which stores its location as the profile
 * name plus the path inside the profile. RestoreFromBackup maps that location back onto the target
 * profile's folder and rewrites the file with its stored bytes and write time. Derived classes can
 * add sources by calling GetBackupDataFromFiles, as the folder variant does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Backup
{
    public abstract class FileBackupStrategyBase : IBackupStrategy
    {
        protected readonly BackupDataType _backupDataType;
        protected readonly IAbLog _log;

        protected readonly string[] _fileNames;

        public FileBackupStrategyBase(BackupDataType backupDataType, string[] fileNames, IAbLog log)
        {
            _fileNames = fileNames;
            _backupDataType = backupDataType;
            _log = log;
        }
        
        public BackupDataType GetBackupDataType()
        {
            return _backupDataType;
        }

        public virtual List<BackupData> GetBackupData(IProfile profile)
        {
            if (profile == null)
            {
                _log.Info($"Profile is null.");
                // Null, not an empty list, signals a missing profile.
                return null;
            }
            List<BackupData> result = new List<BackupData>();
            result.AddRange(GetBackupDataFromFiles(profile, _fileNames));
            return result;
        }

        public virtual RestoreResult RestoreFromBackup(BackupData backupData, IProfile profile, BrowserType browserType)
        {
            if (profile == null)
            {
                _log.Info($"Profile is null.");
                return RestoreResult.Failed;
            }

            try
            {
                // The stored location has the form profileName\relative path. Restoring replaces
                // the profile name with the target profile's full path. For example,
                // "Default\Cookies" becomes "<FullPath>\Cookies". Only the leading name is
                // replaced, not ones further along the path.
                var location = backupData.BackupLocation;
                // A location that does not start with the profile name is used as it stands.
                var fileInfo = new FileInfo(location.StartsWith(profile.Name) ? profile.FullPath + location.Substring(profile.Name.Length) : location);
                // The target folder must already exist; otherwise the write throws and Failed is
                // returned.
                File.WriteAllBytes(fileInfo.FullName, backupData.Content);
                // This puts back the timestamp the file had at backup time.
                File.SetLastWriteTime(fileInfo.FullName, backupData.LastWriteTime);
            }
            catch (Exception e)
            {
                _log?.Error($"Error while restoring {backupData.BackupDataType} for profile {backupData.ProfileId} for browser {browserType}", e);
                return RestoreResult.Failed;
            }
            
            return RestoreResult.Successful;
        }

        protected IEnumerable<BackupData> GetBackupDataFromFiles(IProfile profile, string[] fileNames)
        {
            List<BackupData> result = new List<BackupData>();
            
            foreach (string fileName in fileNames)
            {
                string fullFilePath = Path.Combine(profile.FullPath, fileName);
                // For example, Name "Default" and file "Cookies" give the location
                // "Default\Cookies", which RestoreFromBackup maps back to the profile folder.
                string relativeFilePath = Path.Combine(profile.Name, fileName);

                try
                {
                    FileInfo fileInfo = new FileInfo(fullFilePath);
                    // A file that doesn't exist is skipped without a log entry.
                    if (fileInfo.Exists)
                    {
                        result.Add(BackupDataFactory.CreateFromFile(_backupDataType, profile.Name, File.ReadAllBytes(fileInfo.FullName), relativeFilePath, fileInfo.LastWriteTime));
                    }
                }
                catch (Exception e)
                {
                    // A read failure is logged and only that file is left out; the loop goes on.
                    _log?.Error($"Can't backup Google Chrome {_backupDataType} for profile {profile.Name}: {fullFilePath} " + e);
                }
            }
            
            return result;
        }
    }
}
