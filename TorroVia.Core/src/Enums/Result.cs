/*
 * Outcome returned by ISetting's Toggle, Switch and SwitchToRecommendation operations.
 */
namespace TorroVia.Core.Enums;

public enum Result
{
    Successful,
    BrowserActive,
    Failed
}
