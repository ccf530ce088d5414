using AbLog.Commons.Interfaces;
using TorroVia.Core.Enums;
using TorroVia.Core.Models.Backup;

namespace TorroVia.Chromium.Models.Backup
{
    /// <summary>
    /// Backs up and restores one kind of profile data that is kept in plain profile files.
    /// </summary>
    public class ChromiumFileBackupStrategy : FileBackupStrategyBase
    {
        public ChromiumFileBackupStrategy(BackupDataType backupDataType, string[] fileNames, IAbLog log) : base(backupDataType, fileNames, log)
        {
        }
    }
}
