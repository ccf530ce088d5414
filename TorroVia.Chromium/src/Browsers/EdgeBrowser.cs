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
    public class EdgeBrowser : ChromiumDesktopBrowser
    {
        /// <summary>
        /// Passes null for the storage service, recommendation service and app settings; only the
        /// log is required here.
        /// </summary>
        public EdgeBrowser(IAbLog log) : this(log, null, null, null)
        {
        }

        /// <summary>
        /// "msedge" is the process name without ".exe"; the last argument is the user data folder
        /// below %LOCALAPPDATA%.
        /// </summary>
        public EdgeBrowser(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings)
            : base(log, storageService, recommendationService, appSettings, BrowserType.MicrosoftEdge, "msedge", @"Microsoft\Edge\User Data")
        {
        }

        public override string BrowserDownloadUrl => "https://www.microsoft.com/edge";

        /// <summary>
        /// Only the two Program Files locations are listed. Unlike Chrome, there is no per-user
        /// LOCALAPPDATA entry.
        /// </summary>
        protected override (string Variable, string Folder)[] DefaultInstallFolders =>
            new[] { ("ProgramFiles(x86)", @"Microsoft\Edge"), ("ProgramFiles", @"Microsoft\Edge") };

        /// <summary>
        /// Edge's Uninstall subkey has a fixed name, so no registry lookup is needed.
        /// </summary>
        protected override IEnumerable<string> GetRegistryUninstallPathSuffixes() => new[] { "Microsoft Edge" };
    }
}
