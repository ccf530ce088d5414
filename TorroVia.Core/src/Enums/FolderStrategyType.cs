/*
 * Contents shares the value 0 with DeleteFolderContentOnly, so the two compare equal.
 */
namespace TorroVia.Core.Enums;

public enum FolderStrategyType
{
    DeleteFolderContentOnly,
    DeleteFolderAndContent,
    Contents = DeleteFolderContentOnly
}
