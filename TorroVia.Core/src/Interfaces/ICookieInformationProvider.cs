/*
 * Supplies cookie records together with a list of distinct hosts.
 */
namespace TorroVia.Core.Interfaces;

public interface ICookieInformationProvider
{
    IEnumerable<ICookieInformation> Cookies { get; }
    IEnumerable<string> GetDistinctHosts();
}
