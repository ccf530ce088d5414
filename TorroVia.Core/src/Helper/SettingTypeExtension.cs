using TorroVia.Core.Enums;

namespace TorroVia.Core.Helper;

public static class SettingTypeExtension
{
    /// <summary>
    /// True for settings shown as on/off; TrackingPrevention has its own enum, so it is not one.
    /// </summary>
    public static bool IsBoolSetting(this SettingType settingType)
    {
        return settingType switch
        {
            SettingType.ReferrerHeader or SettingType.TrackingProtection or SettingType.TrackingContent
                or SettingType.Cookies or SettingType.TrackingPrevention => false,
            _ => true,
        };
    }
}
