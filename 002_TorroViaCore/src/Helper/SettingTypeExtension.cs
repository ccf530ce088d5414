using TorroVia.Core.Enums;

namespace TorroVia.Core.Helper;

public static class SettingTypeExtension
{
    /// <summary>
    /// True for settings shown as on/off; TrackingPrevention is not listed, so it counts as a bool
    /// here although it has its own enum.
    /// </summary>
    public static bool IsBoolSetting(this SettingType settingType)
    {
        return settingType switch
        {
            SettingType.ReferrerHeader or SettingType.TrackingProtection or SettingType.TrackingContent
                or SettingType.Cookies => false,
            _ => true,
        };
    }
}
