/*
 * One browser profile with its name, path, and default and relative flags, plus its cookie and
 * extension providers.
 */
namespace TorroVia.Core.Interfaces;

public interface IProfile
{
    string Name { get; set; }
    string FullPath { get; set; }
    bool IsDefault { get; set; }
    bool IsRelative { get; set; }
    ICookieInformationProvider CookieProvider { get; }
    IExtensionInfoProvider ExtensionInfoProvider { get; }
}
