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
    public class ChromeBrowser : ChromiumDesktopBrowser
    {
        /// <summary>
        /// Passes null for the storage service, recommendation service and app settings; only the
        /// log is required here.
        /// </summary>
        public ChromeBrowser(IAbLog log) : this(log, null, null, null)
        {
        }

        /// <summary>
        /// "chrome" is the process name without ".exe"; the last argument is the user data folder
        /// below %LOCALAPPDATA%.
        /// </summary>
        public ChromeBrowser(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings)
            : base(log, storageService, recommendationService, appSettings, BrowserType.GoogleChrome, "chrome", @"Google\Chrome\User Data")
        {
        }

        public override string BrowserDownloadUrl => "https://www.google.com/chrome/";

        /// <summary>
        /// Each pair is an environment variable and a folder below it. The LOCALAPPDATA entry
        /// covers a per-user install.
        /// </summary>
        protected override (string Variable, string Folder)[] DefaultInstallFolders =>
            new[] { ("ProgramFiles", @"Google\Chrome"), ("ProgramFiles(x86)", @"Google\Chrome"), ("LOCALAPPDATA", @"Google\Chrome") };

        /// <summary>
        /// Chrome's Uninstall subkey has a fixed name, so no registry lookup is needed.
        /// </summary>
        protected override IEnumerable<string> GetRegistryUninstallPathSuffixes() => new[] { "Google Chrome" };
    }
}
