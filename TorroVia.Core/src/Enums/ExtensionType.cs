/*
 * Extension kinds returned by IExtension.GetExtensionType; only one member is defined.
 */
namespace TorroVia.Core.Enums;

public enum ExtensionType
{
    StealthBrowser
}
