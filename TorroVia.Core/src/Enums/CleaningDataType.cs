/*
 * Categories of browser data that an ICleaningStrategy names through its CleaningDataType
 * property.
 */
namespace TorroVia.Core.Enums;

public enum CleaningDataType
{
    DownloadList,
    Password,
    Cache,
    DomCookie,
    History,
    Cookies,
    FormData,
    OfflineContent,
    SiteData
}
