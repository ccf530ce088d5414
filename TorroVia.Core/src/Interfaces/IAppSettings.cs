/*
 * Supplies one application setting, ProtectedCookieDomains, as a string.
 */
namespace TorroVia.Core.Interfaces;

public interface IAppSettings
{
    string ProtectedCookieDomains { get; }
}
