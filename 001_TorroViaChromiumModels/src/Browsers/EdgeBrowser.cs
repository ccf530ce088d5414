using System.Collections.Generic;
using AbLog.Commons.Interfaces;
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Service;

namespace TorroVia.Edge.Models
{
    /// <summary>
    /// Microsoft Edge: installed under "Microsoft\Edge", with its profiles in
    /// %LOCALAPPDATA%\Microsoft\Edge\User Data.
    /// </summary>
    public class EdgeBrowser : ChromiumBrowserBase
    {
        private static readonly string[] _uninstallKeyNames = { "Microsoft Edge" };

        private List<ISetting> _settings;

        public EdgeBrowser(IAbLog log) : this(log, null, null, null)
        {
        }

        public EdgeBrowser(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings)
            : base(log, storageService, recommendationService, appSettings, BrowserType.MicrosoftEdge, "msedge", @"Microsoft\Edge\User Data")
        {
            InitCleaningStrategies();
            InitBackupStrategies();
        }

        public override string BrowserDownloadUrl => "https://www.microsoft.com/edge";

        public override IEnumerable<ISetting> GetAllSettings() => _settings ??= ChromiumBrowserDefaults.CreateSettings(this, _log);

        protected override void InitBackupStrategies() => _backupStrategies = ChromiumBrowserDefaults.CreateBackupStrategies(_log);

        protected override void InitCleaningStrategies() => _cleaningStrategies = ChromiumBrowserDefaults.CreateCleaningStrategies(this, _log, _appSettings);

        protected override string GetBrowserInstallPath()
        {
            object installLocation = ChromiumBrowserDefaults.GetInstallLocationFromRegistry(_uninstallKeyNames);
            return installLocation != null
                ? RemoveInstallPathSuffix(installLocation)
                : ChromiumBrowserDefaults.GetDefaultInstallPath(("ProgramFiles(x86)", @"Microsoft\Edge"), ("ProgramFiles", @"Microsoft\Edge"));
        }

        protected override IEnumerable<string> GetRegistryUninstallPathSuffixes() => _uninstallKeyNames;
    }
}
