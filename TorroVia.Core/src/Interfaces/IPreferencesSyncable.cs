/*
 * A browser whose preference sync can be queried and turned off.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Interfaces;

public interface IPreferencesSyncable
{
    BrowserType BrowserType { get; }
    bool IsPreferencesSyncEnabled();
    bool DisablePreferencesSync();
}
