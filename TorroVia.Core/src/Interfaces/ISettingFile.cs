/*
 * One settings file with its path, encoding and text content, whose loading is tracked by
 * ContentLoaded. The typed reads take a fallback value, the writes and RemoveSetting report
 * success as a bool, and ReadValuesFromArray returns string values found along a path and an array
 * path.
 */
using System.Text;

namespace TorroVia.Core.Interfaces;

public interface ISettingFile
{
    string FullPath { get; }
    string? Content { get; }
    Encoding Encoding { get; }
    bool ContentLoaded { get; }
    string? LoadContent();
    bool ReadBoolSetting(string settingName, bool fallbackValue);
    int ReadIntSetting(string settingName, int fallbackValue);
    long ReadLongSetting(string settingName, long fallbackValue);
    string? ReadStringSetting(string settingName, string? fallbackValue);
    IEnumerable<string?>? ReadValuesFromArray(string path, string arrayPath);
    bool RemoveSetting(string settingName);
    bool WriteBoolSetting(string settingName, bool value);
    bool WriteIntSetting(string settingName, int value);
    bool WriteStringSetting(string settingName, string? value);
}
