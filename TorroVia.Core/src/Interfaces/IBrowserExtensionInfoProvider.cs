/*
 * Checks whether an extension is installed or active in one browser, across all profiles by
 * default.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Interfaces;

public interface IBrowserExtensionInfoProvider
{
    BrowserType BrowserType { get; }
    bool IsExtensionInstalled(string extensionId, bool checkForAllProfiles = true);
    bool IsExtensionActive(string extensionId, bool checkForAllProfiles = true);
}
