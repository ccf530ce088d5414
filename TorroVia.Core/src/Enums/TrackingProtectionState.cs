/*
 * Standard, Strict and Custom, valued 0 to 2, the TrackingProtection setting's value type.
 */
namespace TorroVia.Core.Enums;

public enum TrackingProtectionState
{
    Standard,
    Strict,
    Custom
}
