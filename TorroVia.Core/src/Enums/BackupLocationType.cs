/*
 * Two backup location kinds, File and Setting, with the values 0 and 1.
 */
namespace TorroVia.Core.Enums;

public enum BackupLocationType
{
    File,
    Setting,
}
