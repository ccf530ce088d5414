/*
 * Holds a backed-up item's bytes together with its descriptive BackupDataInfo, whose values the
 * read-only properties pass through. The factory is the way to build instances: from an existing
 * BackupEntry, from a file read along with its write time, or from a setting stamped with the
 * current time.
 */
using System;
using TorroVia.Core.Enums;

namespace TorroVia.Core.Models.Backup
{
    public class BackupData
    {
        public byte[] Content { get; }

        internal BackupDataType BackupDataType => BackupDataInfo.BackupDataType;
        internal string ProfileId => BackupDataInfo.ProfileId;
        internal string BackupLocation => BackupDataInfo.BackupLocation;
        public BackupLocationType BackupLocationType => BackupDataInfo.BackupLocationType;
        internal DateTime LastWriteTime => BackupDataInfo.LastWriteTime;

        internal BackupDataInfo BackupDataInfo { get; }

        internal BackupData(byte[] content, BackupDataInfo backupDataInfo)
        {
            BackupDataInfo = backupDataInfo;
            Content = content;
        }
    }

    public static class BackupDataFactory
    {
        internal static BackupData Create(BackupEntry backupEntry, byte[] content)
        {
            // The entry's BackupDataInfo object itself is shared, so later changes to it show in
            // both.
            return new BackupData(content, backupEntry.BackupDataInfo);
        }

        internal static BackupData CreateFromFile(BackupDataType backupDataType, string profileId, byte[] content,
            string backupLocation, DateTime lastWriteTime)
        {
            return new BackupData(content, new BackupDataInfo(backupDataType, backupLocation, BackupLocationType.File, lastWriteTime, profileId));
        }

        public static BackupData CreateFromSetting(BackupDataType backupDataType, string profileId, byte[] content, string backupLocation)
        {
            // A setting carries no file time, so the moment of creation is stored as
            // LastWriteTime.
            return new BackupData(content, new BackupDataInfo(backupDataType, backupLocation, BackupLocationType.Setting, DateTime.Now, profileId));
        }
    }
}
