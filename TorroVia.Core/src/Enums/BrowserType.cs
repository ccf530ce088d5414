/*
 * Names the browser an implementation targets, as exposed through BrowserType properties and
 * getters.
 */
namespace TorroVia.Core.Enums;

public enum BrowserType
{
    GoogleChrome,
    MozillaFirefox,
    MicrosoftEdge,
    Opera,
    TOnline
}
