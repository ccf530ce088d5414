/*
 * Explicit values 0 to 5, declared out of order, for the Cookies setting; Enum.GetValues returns
 * them sorted.
 */
namespace TorroVia.Core.Enums;

public enum TrackingProtectionCookiesState
{
    Disabled,
    CrossSiteAndSocialMediaTrackers = 4,
    CrossSiteCookies = 5,
    FromUnvisitedWebsites = 3,
    ThirdParty = 1,
    All = 2,
}
