/*
 * Opens Windows registry keys through an explicit 32-bit or 64-bit view; the combined lookups try
 * the 32-bit view first. A lookup takes a single path, a path plus a subkey-name prefix, or a
 * collection of candidate paths of which the first one that opens wins. The 64-bit variants return
 * null on a 32-bit operating system. Each returned key belongs to the caller, who must dispose it.
 */
using Microsoft.Win32;

namespace TorroVia.Core.Helper;

public static class RegistryViewHelper
{
    public static RegistryKey? GetKeyFrom32BitRegistry(List<KeyValuePair<string, RegistryHive>> keysToBeChecked)
    {
        return GetKeyFromRegistry(keysToBeChecked, RegistryView.Registry32);
    }

    public static RegistryKey? GetKeyFrom64BitRegistry(List<KeyValuePair<string, RegistryHive>> keysToBeChecked)
    {
        if (!Environment.Is64BitOperatingSystem)
        {
            return null;
        }

        return GetKeyFromRegistry(keysToBeChecked, RegistryView.Registry64);
    }

    /// <summary>
    /// Candidates are tried read-only in list order and the first existing one is returned, so list
    /// order sets the priority.
    /// </summary>
    private static RegistryKey? GetKeyFromRegistry(List<KeyValuePair<string, RegistryHive>> keysToBeChecked, RegistryView view)
    {
        foreach (var keyValuePair in keysToBeChecked)
        {
            var appPathKey = RegistryKey.OpenBaseKey(keyValuePair.Value, view).OpenSubKey(keyValuePair.Key);
            if (appPathKey is not null)
            {
                return appPathKey;
            }
        }

        return null;
    }

    /// <summary>
    /// Because the 32-bit view is tried first, a key present in both views is returned from the
    /// 32-bit view.
    /// </summary>
    public static RegistryKey? Get32BitOr64BitRegistryKey(string keyString, RegistryHive hive, bool writeable = false)
        => Get32BitRegistryKey(keyString, hive, writeable) ?? Get64BitRegistryKey(keyString, hive, writeable);

    /// <summary>
    /// A key that does not exist yields null from OpenSubKey rather than an exception; writeable
    /// requests write access.
    /// </summary>
    public static RegistryKey? Get32BitRegistryKey(string keyString, RegistryHive hive, bool writeable = false)
        => RegistryKey.OpenBaseKey(hive, RegistryView.Registry32).OpenSubKey(keyString, writeable);

    public static RegistryKey? Get64BitRegistryKey(string keyString, RegistryHive hive, bool writeable = false)
    {
        // On a 32-bit OS there is no separate 64-bit view; a 32-bit process on a 64-bit OS still
        // reaches it.
        if (!Environment.Is64BitOperatingSystem)
        {
            return null;
        }

        return RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(keyString, writeable);
    }

    public static RegistryKey? Get32BitOr64BitRegistryKey(string keyString, string startsWith, RegistryHive hive, bool writeable = false)
        => Get32BitRegistryKey(keyString, startsWith, hive, writeable) ?? Get64BitRegistryKey(keyString, startsWith, hive, writeable);

    public static RegistryKey? Get32BitRegistryKey(string keyString, string startsWith, RegistryHive hive, bool writeable = false)
        => GetSubKeyStartsWith(keyString, startsWith, hive, RegistryView.Registry32, writeable);

    public static RegistryKey? Get64BitRegistryKey(string keyString, string startsWith, RegistryHive hive, bool writeable = false)
    {
        if (!Environment.Is64BitOperatingSystem)
        {
            return null;
        }

        return GetSubKeyStartsWith(keyString, startsWith, hive, RegistryView.Registry64, writeable);
    }

    /// <summary>
    /// Returns the first child of keyString whose name starts with startsWith, in the order
    /// GetSubKeyNames lists them. The base and parent keys are closed on return; only the child is
    /// handed back.
    /// </summary>
    private static RegistryKey? GetSubKeyStartsWith(string keyString, string startsWith, RegistryHive hive, RegistryView registry,
        bool writeable)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, registry);
        using var key = baseKey.OpenSubKey(keyString, writeable);

        if (key != null)
        {
            // StartsWith with a single string argument compares case-sensitively under the current
            // culture, so a prefix that differs only in letter case is not found.
            var subKey = key.GetSubKeyNames().FirstOrDefault(x => x.StartsWith(startsWith));
            if (subKey is not null)
            {
                return key.OpenSubKey(subKey, writeable);
            }
        }

        return null;
    }

    /// <summary>
    /// Both views are tried for each path before the next path. Dictionary enumeration order is
    /// unspecified, so the priority among several existing paths is not guaranteed.
    /// </summary>
    public static RegistryKey? Get32BitOr64BitRegistryKey(Dictionary<string, RegistryHive> keysToBeChecked, bool writeable = false)
    {
        foreach (var keyValuePair in keysToBeChecked)
        {
            var key = Get32BitOr64BitRegistryKey(keyValuePair.Key, keyValuePair.Value, writeable);
            if (key is not null)
            {
                return key;
            }
        }

        return null;
    }
}
