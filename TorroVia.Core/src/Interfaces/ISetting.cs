/*
 * One browser setting, which can sit under a parent and hold children. Its current value is
 * IntValue and its value enum is ValueType. Toggle, Switch and SwitchToRecommendation return a
 * Result, and recommendation queries can skip a cache.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using System.Text.Json;

namespace TorroVia.Core.Interfaces;

public interface ISetting
{
    SettingType SettingType { get; }
    ISetting? ParentSetting { get; }
    List<ISetting> Children { get; }
    Type ValueType { get; }
    bool HasToggle { get; }
    int IntValue { get; }
    bool IsSetToRecommendation(bool skipCache = false);
    object? GetRecommendation(bool skipCache = false);
    Result Toggle();
    Result Switch(int newValue);
    Result SwitchToRecommendation();
    bool IsEnabled();
    bool IsSettable();
    void Refresh();
}
