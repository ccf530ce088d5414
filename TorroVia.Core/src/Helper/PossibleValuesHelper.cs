/*
 * Maps a SettingType to the enum that lists its allowed values and turns that enum into plain
 * integers. Five settings have their own state enums; all others fall back to BoolEnum, giving 0
 * and 1.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Helper;

public static class PossibleValuesHelper
{
    public static Type GetValueType(SettingType settingType)
    {
        return settingType switch
        {
            SettingType.ReferrerHeader => typeof(ReferrerHeaderState),
            SettingType.TrackingProtection => typeof(TrackingProtectionState),
            SettingType.TrackingContent => typeof(TrackingProtectionContentState),
            SettingType.TrackingPrevention => typeof(TrackingPreventionState),
            SettingType.Cookies => typeof(TrackingProtectionCookiesState),
            _ => typeof(BoolEnum),
        };
    }

    /// <summary>
    /// The (int) unboxing cast requires an int-backed enum. Values come back sorted, so
    /// TrackingProtectionCookiesState yields 0 through 5.
    /// </summary>
    public static IEnumerable<int> GetValueList(Type type)
    {
        Array values = Enum.GetValues(type);
        List<int> valueList = [];
        foreach (var value in values)
        {
            valueList.Add((int)value);
        }
        return valueList;
    }
}
