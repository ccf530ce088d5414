using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbLog.Commons.Interfaces;
using Microsoft.Win32;
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Service;

namespace TorroVia.Opera.Models
{
    /// <summary>
    /// Opera: installed in %LOCALAPPDATA%\Programs\Opera with opera.exe directly in it; its data
    /// folder %APPDATA%\Opera Software\Opera Stable is at once the single profile.
    /// </summary>
    public class OperaBrowser : ChromiumDesktopBrowser
    {
        /// <summary>
        /// Serves as both the profile's name and the last segment of the data path, so the two
        /// always match.
        /// </summary>
        private const string _profileName = "Opera Stable";

        public OperaBrowser(IAbLog log) : this(log, null, null, null)
        {
        }

        public OperaBrowser(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings)
            : base(log, storageService, recommendationService, appSettings, BrowserType.Opera, "opera", $@"Opera Software\{_profileName}")
        {
        }

        public override string BrowserDownloadUrl => "https://www.opera.com/";

        /// <summary>
        /// opera.exe sits directly in this folder, which is why GetDefaultExecutablePath builds its
        /// path from here.
        /// </summary>
        protected override (string Variable, string Folder)[] DefaultInstallFolders => new[] { ("LOCALAPPDATA", @"Programs\Opera") };

        public override string GetDefaultProfilesPath()
        {
            // Opera keeps its data in roaming AppData, not in LOCALAPPDATA. The special folder is
            // the fallback when the variable is unset.
            string roamingAppData = Environment.GetEnvironmentVariable("APPDATA") ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(roamingAppData, _defaultUserDataPathPart);
        }

        public override string GetDefaultExecutablePath()
        {
            return Path.Combine(GetBrowserInstallPath(), $"{ProcessName}.exe");
        }

        /// <summary>The data folder itself, when it holds Preferences.</summary>
        public override IEnumerable<IProfile> GetProfiles()
        {
            // Opera has no "User Data" folder with profiles below it. The data folder itself is
            // the only profile.
            string profilePath = GetDefaultProfilesPath();
            // Without a Preferences file there is no profile, and the result is an empty list
            // rather than null.
            if (!File.Exists(Path.Combine(profilePath, _preferenceFileName)))
            {
                return Array.Empty<IProfile>();
            }
            return new[] { new ChromiumProfile(_profileName, profilePath, _browserType, true, _log, true) };
        }

        /// <summary>Opera's Uninstall key carries its version ("Opera 105.0..."), so it is looked up by that start.</summary>
        protected override IEnumerable<string> GetRegistryUninstallPathSuffixes()
        {
            // The registry exists only on Windows; elsewhere no uninstall key can be found.
            if (!OperatingSystem.IsWindows())
            {
                return Array.Empty<string>();
            }
            var keyNames = new List<string>();
            // Both hives are searched, so a per-user install and a machine-wide install can each
            // add a name.
            foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                using RegistryKey key = RegistryViewHelper.Get32BitOr64BitRegistryKey(_uninstallKey, "Opera", hive);
                if (key != null)
                {
                    // Keeps only the last path segment, e.g. "...\Uninstall\Opera 105.0" gives
                    // "Opera 105.0".
                    keyNames.Add(key.Name.Substring(key.Name.LastIndexOf('\\') + 1));
                }
            }
            return keyNames;
        }
    }
}
