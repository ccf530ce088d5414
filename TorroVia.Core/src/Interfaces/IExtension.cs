/*
 * Describes one browser extension by its id, name, type and browser, along with its status and the
 * info providers it lists.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Interfaces;

public interface IExtension
{
    string GetId();
    ExtensionType GetExtensionType();
    BrowserType GetBrowserType();
    List<IExtensionInfoProvider> GetProviders();
    bool IsInstalled();
    bool IsActive();
    string GetName();
}
