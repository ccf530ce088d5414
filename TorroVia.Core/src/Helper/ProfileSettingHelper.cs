/*
 * Extension methods on IBrowser that read or write one setting across every file returned by
 * GetAllProfileSettingFiles. Reads collapse the per-file values with Distinct and return a value
 * only when all files agree. Writes return true only if every file's write succeeds.
 */
using TorroVia.Core.Interfaces;

namespace TorroVia.Core.Helper;

public static class ProfileSettingHelper
{
    public static bool? GetBoolSettingValueFromAllProfileSettingFiles(
        this IBrowser browser,
        string settingName,
        bool fallbackValue)
    {
        // Every file is read with the same fallback, so a file lacking the setting counts as
        // holding the fallback. Example: files reading true, true and false give two distinct
        // values and the result is null, and having no files at all gives null as well. The query
        // is deferred, so Count and First each read the files again.
        var settingValues = browser.GetAllProfileSettingFiles().Select(x => x.ReadBoolSetting(settingName, fallbackValue)).Distinct();
        if (settingValues.Count() != 1)
        {
            return null;
        }

        return settingValues.First();
    }

    public static string? GetStringSettingValueFromAllProfileSettingFiles(
        this IBrowser browser,
        string settingName,
        string? fallbackValue)
    {
        var settingValues = browser.GetAllProfileSettingFiles().Select(x => x.ReadStringSetting(settingName, fallbackValue)).Distinct();
        if (settingValues.Count() != 1)
        {
            return null;
        }

        return settingValues.First();
    }

    public static int? GetIntSettingValueFromAllProfileSettingFiles(
        this IBrowser browser,
        string settingName,
        int fallbackValue)
    {
        var settingValues = browser.GetAllProfileSettingFiles().Select(x => x.ReadIntSetting(settingName, fallbackValue)).Distinct();
        if (settingValues.Count() != 1)
        {
            return null;
        }

        return settingValues.First();
    }

    public static bool WriteBoolSettingToAllProfileSettingFiles(this IBrowser browser, string settingName, bool value)
    {
        // All stops at the first write that fails, leaving later files untouched, and returns true
        // when there are no files.
        return browser.GetAllProfileSettingFiles().All(x => x.WriteBoolSetting(settingName, value));
    }

    public static bool WriteStringSettingToAllProfileSettingFiles(this IBrowser browser, string settingName, string? value)
    {
        return browser.GetAllProfileSettingFiles().All(x => x.WriteStringSetting(settingName, value));
    }

    public static bool WriteIntSettingToAllProfileSettingFiles(this IBrowser browser, string settingName, int value)
    {
        return browser.GetAllProfileSettingFiles().All(x => x.WriteIntSetting(settingName, value));
    }
}
