/*
 * One backup strategy per BackupDataType: it collects BackupData from a profile and restores it
 * into a profile for a given browser.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Models.Backup;

namespace TorroVia.Core.Interfaces;

public interface IBackupStrategy
{
    BackupDataType GetBackupDataType();
    List<BackupData>? GetBackupData(IProfile profile);
    RestoreResult RestoreFromBackup(BackupData backupData, IProfile profile, BrowserType browserType);
}
