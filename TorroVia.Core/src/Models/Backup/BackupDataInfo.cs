/*
 * Describes one backup item: what kind of data it is, where it came from and in which form, its
 * last write time and the profile it belongs to. All properties are settable so that a serializer
 * can fill them through the parameterless constructor.
 */
using System;
using TorroVia.Core.Enums;

namespace TorroVia.Core.Models.Backup
{
    public class BackupDataInfo
    {
        public BackupDataType BackupDataType { get; set; }
        
        public string BackupLocation { get; set; }
        
        public BackupLocationType BackupLocationType { get; set; }
        
        public DateTime LastWriteTime { get; set; }
        
        public string ProfileId { get; set; }

        /// <summary>
        /// Constructor for serialization, don't use.
        /// </summary>
        [Obsolete("Do not use. Only here for deserialization.")]
        public BackupDataInfo(){}
        
        internal BackupDataInfo(BackupDataType backupDataType, string backupLocation, BackupLocationType backupLocationType, DateTime lastWriteTime, string profileId)
        {
            BackupDataType = backupDataType;
            BackupLocation = backupLocation;
            BackupLocationType = backupLocationType;
            LastWriteTime = lastWriteTime;
            ProfileId = profileId;
        }
    }
}
