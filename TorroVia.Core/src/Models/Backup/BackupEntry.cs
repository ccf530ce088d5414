/*
 * Records one backed-up item in a backup's metadata by tying its BackupDataInfo to a browser type
 * and a file id.
 */
using System;
using TorroVia.Core.Enums;

namespace TorroVia.Core.Models.Backup
{
    public class BackupEntry
    {
        public BrowserType BrowserType { get; set; }
        
        public string FileId { get; set; }
        
        public BackupDataInfo BackupDataInfo { get; set; }
        
        /// <summary>
        /// Constructor for serialization, don't use.
        /// </summary>
        [Obsolete("Do not use. Only here for deserialization.")]
        public BackupEntry()
        {
            // Deserialized entries start with an empty info object rather than null.
            BackupDataInfo = new BackupDataInfo();
        }

        internal BackupEntry(BackupDataInfo backupDataInfo, BrowserType browserType, string fileId)
        {
            BackupDataInfo = backupDataInfo;
            BrowserType = browserType;
            FileId = fileId;
        }
    }
}
