using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbLog.Commons.Interfaces;
using Microsoft.Win32;
using TorroVia.Chromium.Models.Backup;
using TorroVia.Chromium.Models.Cleaning;
using TorroVia.Chromium.Models.Settings;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;

namespace TorroVia.Chromium.Models
{
    /// <summary>
    /// What Chrome, Edge and Opera share: their install lookup, cleaning and backup strategies and
    /// settings.
    /// </summary>
    internal static class ChromiumBrowserDefaults
    {
        internal const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The InstallLocation of the first Uninstall key (current user first) that has one, or null
        /// when there is none or no registry.
        /// </summary>
        internal static object GetInstallLocationFromRegistry(IEnumerable<string> uninstallKeyNames)
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }
            foreach (string keyName in uninstallKeyNames)
            {
                foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
                {
                    using RegistryKey key = RegistryViewHelper.Get32BitOr64BitRegistryKey($@"{UninstallKey}\{keyName}", hive);
                    object installLocation = key?.GetValue("InstallLocation");
                    if (!string.IsNullOrWhiteSpace(installLocation?.ToString()))
                    {
                        return installLocation;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first of the folders (an environment variable and a path below it) that exists, or
        /// else the first that can be named.
        /// </summary>
        internal static string GetDefaultInstallPath(params (string Variable, string Folder)[] candidates)
        {
            List<string> paths = candidates
                .Select(c => Environment.GetEnvironmentVariable(c.Variable))
                .Zip(candidates, (root, c) => string.IsNullOrEmpty(root) ? null : Path.Combine(root, c.Folder))
                .Where(p => p != null)
                .ToList();
            return paths.FirstOrDefault(Directory.Exists) ?? paths.FirstOrDefault();
        }

        internal static List<ICleaningStrategy> CreateCleaningStrategies(ChromiumBrowserBase browser, IAbLog log, IAppSettings appSettings)
        {
            return new List<ICleaningStrategy>
            {
                new ChromiumCacheCleaningStrategy(browser, log),
                new ChromiumCookieCleaningStrategy(browser, log, appSettings),
                new ChromiumDomCookieCleaningStrategy(browser, log),
                new ChromiumSiteDataCleaningStrategy(browser, log)
            };
        }

        internal static List<IBackupStrategy> CreateBackupStrategies(IAbLog log)
        {
            return new List<IBackupStrategy>
            {
                new ChromiumFileBackupStrategy(BackupDataType.Bookmark, new[] { "Bookmarks" }, log),
                new ChromiumFileBackupStrategy(BackupDataType.Setting, new[] { "Preferences", "Secure Preferences" }, log),
                new ChromiumFileBackupStrategy(BackupDataType.Cookie, new[] { @"Network\Cookies" }, log),
                new ChromiumFileBackupStrategy(BackupDataType.History, new[] { "History" }, log),
                new ChromiumFileBackupStrategy(BackupDataType.Password, new[] { "Login Data" }, log),
                new ChromiumFileBackupStrategy(BackupDataType.Formdata, new[] { "Web Data" }, log)
            };
        }

        internal static List<ISetting> CreateSettings(ChromiumBrowserBase browser, IAbLog log)
        {
            return new List<ISetting>
            {
                new ChromiumDoNotTrackSetting(browser, log, null),
                new ChromiumSavePasswordsSetting(browser, log, null),
                new ChromiumAutoFillAddressesSetting(browser, log, null),
                new ChromiumAutoFillPaymentInfoSetting(browser, log, null),
                new ChromiumPaymentInfoCheckSetting(browser, log, null)
            };
        }
    }
}
