using System.Collections.Generic;
using AbLog.Commons.Interfaces;
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Service;

namespace TorroVia.Chrome.Models
{
    /// <summary>
    /// Google Chrome: installed under "Google\Chrome", with its profiles in
    /// %LOCALAPPDATA%\Google\Chrome\User Data.
    /// </summary>
    public class ChromeBrowser : ChromiumBrowserBase
    {
        private static readonly string[] _uninstallKeyNames = { "Google Chrome" };

        private List<ISetting> _settings;

        public ChromeBrowser(IAbLog log) : this(log, null, null, null)
        {
        }

        public ChromeBrowser(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings)
            : base(log, storageService, recommendationService, appSettings, BrowserType.GoogleChrome, "chrome", @"Google\Chrome\User Data")
        {
            InitCleaningStrategies();
            InitBackupStrategies();
        }

        public override string BrowserDownloadUrl => "https://www.google.com/chrome/";

        public override IEnumerable<ISetting> GetAllSettings() => _settings ??= ChromiumBrowserDefaults.CreateSettings(this, _log);

        protected override void InitBackupStrategies() => _backupStrategies = ChromiumBrowserDefaults.CreateBackupStrategies(_log);

        protected override void InitCleaningStrategies() => _cleaningStrategies = ChromiumBrowserDefaults.CreateCleaningStrategies(this, _log, _appSettings);

        protected override string GetBrowserInstallPath()
        {
            object installLocation = ChromiumBrowserDefaults.GetInstallLocationFromRegistry(_uninstallKeyNames);
            return installLocation != null
                ? RemoveInstallPathSuffix(installLocation)
                : ChromiumBrowserDefaults.GetDefaultInstallPath(("ProgramFiles", @"Google\Chrome"), ("ProgramFiles(x86)", @"Google\Chrome"), ("LOCALAPPDATA", @"Google\Chrome"));
        }

        protected override IEnumerable<string> GetRegistryUninstallPathSuffixes() => _uninstallKeyNames;
    }
}
