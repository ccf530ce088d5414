/*
 * Stores browser backups as pairs of files in one folder: a JSON metadata file and an AES-256
 * encrypted, password-protected zip archive, both named from a prefix and the backup timestamp as
 * a UTC file time. AddBackup writes the archive, which records its path on the metadata, and then
 * serializes that metadata. GetBackups lists and deserializes the metadata files, and
 * GetBackupData extracts one entry from the matching archive by its file id. DeleteBackup removes
 * both files of a pair, and backups with equal timestamps share the same two names.
 */
using TorroVia.Core.Models.Backup;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorroVia.Core.Endpoint
{
    public class BackupEndpoint
    {
        /// <summary>
        /// Metadata names are this prefix followed directly by an underscore, so the GetBackups
        /// pattern never matches archive names, where the prefix continues with further letters.
        /// </summary>
        private const string _backupFileNamePrefix = "BrowserBackup";
        private const string _backupArchiveFileNamePrefix = "BrowserBackupArchiv";
        private readonly string _backupStorageBasePath;
        private readonly IAbLog _log;


        public BackupEndpoint(IAbLog log, string backupStorageBasePath)
        {
            _log = log;
            _backupStorageBasePath = backupStorageBasePath;

            if (!Directory.Exists(_backupStorageBasePath))
            {
                _log?.Info($"Backup Storage directory not existing. Creating it now. ({_backupStorageBasePath})");
                Directory.CreateDirectory(_backupStorageBasePath);
            }
        }

        public void AddBackup(BackupMetaData backup, Dictionary<string, byte[]> backupArchiveData, string password)
        {
            // Example: a timestamp whose UTC file time is 133000000000000000 gives
            // BrowserBackup_133000000000000000 in the base folder.
            string path = Path.Combine(_backupStorageBasePath, $"{_backupFileNamePrefix}_{backup.TimeStamp.ToFileTimeUtc()}");
            var backupStorageBasePathInfo = new DirectoryInfo(_backupStorageBasePath);
            if (!backupStorageBasePathInfo.Exists)
            {
                backupStorageBasePathInfo.Create();
            }

            // The archive is written first because it sets ArchivePath on the metadata, which the
            // following serialization then stores.
            WriteBackupArchiveZipFile(backup, backupArchiveData, password);
            SerializationHelper.JsonSerializeToFile(backup, path);
        }

        public void DeleteBackup(BackupMetaData backup)
        {
            // Each file is deleted only if present, so a half-written or already deleted backup
            // does not throw.
            FileInfo fileInfo = new FileInfo(Path.Combine(_backupStorageBasePath, $"{_backupFileNamePrefix}_{backup.TimeStamp.ToFileTimeUtc()}"));
            FileInfo backupArchiveFileInfo = new FileInfo(Path.Combine(_backupStorageBasePath, $"{_backupArchiveFileNamePrefix}_{backup.TimeStamp.ToFileTimeUtc()}"));
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
            if (backupArchiveFileInfo.Exists)
            {
                backupArchiveFileInfo.Delete();
            }
        }

        public List<BackupMetaData> GetBackups()
        {
            var backups = new List<BackupMetaData>();
            try
            {
                var files = Directory.GetFiles(_backupStorageBasePath, $"{_backupFileNamePrefix}_*");
                foreach (var backupFilePath in files)
                {
                    // An unreadable file is logged and skipped, so the other backups are still
                    // returned.
                    try
                    {
                        backups.Add(SerializationHelper.JsonDeserializeFromFile<BackupMetaData>(backupFilePath));
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($"Error while reading backup '{backupFilePath}'", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the folder cannot be enumerated, the error is logged and the list gathered so
                // far, usually empty, is returned instead of throwing.
                _log?.Error($"Error while retrieving backups from '{_backupStorageBasePath}'", ex);
            }
            return backups;
        }

        public BackupData GetBackupData(BackupMetaData backup, BackupEntry backupEntry, string password)
        {
            return BackupDataFactory.Create(backupEntry, GetFileFromZipArchive(backup, backupEntry, password));
        }

        private byte[] GetFileFromZipArchive(BackupMetaData backup, BackupEntry backupEntry, string password)
        {
            var zipFilePath = Path.Combine(_backupStorageBasePath, $"{_backupArchiveFileNamePrefix}_{backup.TimeStamp.ToFileTimeUtc()}");
            using (var zip = new ZipFile(zipFilePath))
            {
                // The password is set before extraction so the encrypted entry can be decrypted; a
                // wrong one makes extraction fail.
                zip.Password = password;
                // FileId is passed as the selection expression; if no entry matches, First throws
                // InvalidOperationException.
                var entry = zip.SelectEntries(backupEntry.FileId);
                using (var ms = new MemoryStream())
                {
                    entry.First().Extract(ms);
                    return ms.ToArray();
                }
            }
        }

        private void WriteBackupArchiveZipFile(BackupMetaData backup, Dictionary<string, byte[]> backupArchiveData, string password)
        {
            var backupArchiveBackupFileName = Path.Combine(_backupStorageBasePath, $"{_backupArchiveFileNamePrefix}_{backup.TimeStamp.ToFileTimeUtc()}");
            using (var zip = new ZipFile(backupArchiveBackupFileName))
            {
                // Password and Encryption are set before any entry is added, so each added entry
                // is encrypted with them.
                zip.Password = password;
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                foreach (var kvp in backupArchiveData)
                {
                    zip.AddEntry(kvp.Key, kvp.Value);
                }
                zip.Save();
            }
            backup.ArchivePath = backupArchiveBackupFileName;
        }
    }
}
