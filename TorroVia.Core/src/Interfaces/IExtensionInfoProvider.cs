/*
 * Per-browser lookup of installed extension ids, extension names, and installed or active state;
 * GetExtensionName accepts and may return null.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Interfaces;

public interface IExtensionInfoProvider
{
    BrowserType GetBrowserType();
    string? GetExtensionName(string? extensionId);
    IEnumerable<string> GetInstalledExtensions();
    bool IsExtensionInstalled(string extensionId);
    bool IsExtensionActive(string extensionId);
}
