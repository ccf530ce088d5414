/*
 * Values 0 to 2 that serve as the TrackingContent setting's value type.
 */
namespace TorroVia.Core.Enums;

public enum TrackingProtectionContentState
{
    Disabled,
    Private,
    All,
}
