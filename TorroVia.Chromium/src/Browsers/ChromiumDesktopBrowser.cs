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
using TorroVia.Core.Service;

namespace TorroVia.Chromium.Models
{
    /// <summary>
    /// What Chrome, Edge and Opera share: the install found through the Uninstall key or in a
    /// default folder, the four Chromium cleaning strategies, one file backup per kind of profile
    /// file, and the five Chromium settings.
    /// </summary>
    public abstract class ChromiumDesktopBrowser : ChromiumBrowserBase
    {
        protected const string _uninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        private List<ISetting> _settings;

        protected ChromiumDesktopBrowser(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings,
            BrowserType browserType, string defaultProcessName, string defaultUserDataPathPart)
            : base(log, storageService, recommendationService, appSettings, browserType, defaultProcessName, defaultUserDataPathPart)
        {
            // The base class calls neither, so every browser gets its strategies here.
            InitCleaningStrategies();
            InitBackupStrategies();
        }

        /// <summary>
        /// Folders the browser installs to, each an environment variable and a path below it. Read
        /// while the base class is constructed, so it may only return constants.
        /// </summary>
        protected abstract (string Variable, string Folder)[] DefaultInstallFolders { get; }

        /// <summary>Built once: each setting adds itself to its parent's children.</summary>
        public override IEnumerable<ISetting> GetAllSettings() => _settings ??= new List<ISetting>
        {
            new ChromiumDoNotTrackSetting(this, _log, null),
            new ChromiumSavePasswordsSetting(this, _log, null),
            new ChromiumAutoFillAddressesSetting(this, _log, null),
            new ChromiumAutoFillPaymentInfoSetting(this, _log, null),
            new ChromiumPaymentInfoCheckSetting(this, _log, null)
        };

        protected override void InitCleaningStrategies()
        {
            _cleaningStrategies = new List<ICleaningStrategy>
            {
                new ChromiumCacheCleaningStrategy(this, _log),
                new ChromiumCookieCleaningStrategy(this, _log, _appSettings),
                new ChromiumDomCookieCleaningStrategy(this, _log),
                new ChromiumSiteDataCleaningStrategy(this, _log)
            };
        }

        protected override void InitBackupStrategies()
        {
            _backupStrategies = new List<IBackupStrategy>
            {
                new ChromiumFileBackupStrategy(BackupDataType.Bookmark, new[] { "Bookmarks" }, _log),
                new ChromiumFileBackupStrategy(BackupDataType.Setting, new[] { "Preferences", "Secure Preferences" }, _log),
                new ChromiumFileBackupStrategy(BackupDataType.Cookie, new[] { @"Network\Cookies" }, _log),
                new ChromiumFileBackupStrategy(BackupDataType.History, new[] { "History" }, _log),
                new ChromiumFileBackupStrategy(BackupDataType.Password, new[] { "Login Data" }, _log),
                new ChromiumFileBackupStrategy(BackupDataType.Formdata, new[] { "Web Data" }, _log)
            };
        }

        /// <summary>
        /// The InstallLocation of the first Uninstall key (current user first) that has one;
        /// without one, or without a registry, the first default folder that exists, or else the
        /// first that can be named.
        /// </summary>
        protected override string GetBrowserInstallPath()
        {
            if (OperatingSystem.IsWindows())
            {
                foreach (string keyName in GetRegistryUninstallPathSuffixes())
                {
                    foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
                    {
                        using RegistryKey key = RegistryViewHelper.Get32BitOr64BitRegistryKey($@"{_uninstallKey}\{keyName}", hive);
                        object installLocation = key?.GetValue("InstallLocation");
                        if (!string.IsNullOrWhiteSpace(installLocation?.ToString()))
                        {
                            return RemoveInstallPathSuffix(installLocation);
                        }
                    }
                }
            }

            List<string> paths = DefaultInstallFolders
                .Select(c => (Root: Environment.GetEnvironmentVariable(c.Variable), c.Folder))
                .Where(c => !string.IsNullOrEmpty(c.Root))
                .Select(c => Path.Combine(c.Root, c.Folder))
                .ToList();
            return paths.FirstOrDefault(Directory.Exists) ?? paths.FirstOrDefault();
        }
    }
}
