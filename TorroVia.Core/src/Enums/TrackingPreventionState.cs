/*
 * Levels 0 to 3 that serve as the TrackingPrevention setting's value type.
 */
namespace TorroVia.Core.Enums;

public enum TrackingPreventionState
{
    Disabled,
    Basic,
    Balanced,
    Strict
}
