/*
 * Per-browser source of the cookies reported as to be deleted, given as strings.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Interfaces;

public interface ICookieStatisticsProvider
{
    BrowserType BrowserType { get; }
    IEnumerable<string> GetToBeDeletedCookies();
}
