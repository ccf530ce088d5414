/*
 * Kinds of browser data that an IBackupStrategy reports it backs up.
 */
namespace TorroVia.Core.Enums;

public enum BackupDataType
{
    Bookmark,
    Setting,
    Cookie,
    History,
    Password,
    Formdata,
    Extension,
    Certificate
}
