/*
 * Provides the installation, version, profile and setting-file logic shared by Chromium-family
 * browsers on top of BrowserBase, while subclasses supply the install path, the registry uninstall
 * sub-keys and the strategy lists. The version is read once in the constructor from the
 * executable's file version, and falls back to the per-user and per-machine uninstall keys in the
 * registry. Profiles come from the profile.info_cache object in the Local State JSON in the
 * user-data folder, and only folders that hold a Preferences file are kept. That profile list
 * feeds the preference-file lists and the installation check. Extension queries go to a
 * BrowserExtensionInfoProvider built over this instance, and the cookie-deletion list comes from
 * whichever cleaning strategy in _cleaningStrategies handles cookies.
 */
using System.IO;
using System.Text.Json;
using TorroVia.Chromium.Interfaces;
using TorroVia.Chromium.Models.Cleaning;
using TorroVia.Chromium.Models.Settings;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models;
using TorroVia.Core.Models.Cleaning;
using TorroVia.Core.Models.Cookies;
using TorroVia.Core.Models.Extensions;
using TorroVia.Core.Service;
using AbLog.Commons.Interfaces;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Linq;
using TorroVia.Core.Enums;

namespace TorroVia.Chromium.Models
{
    public abstract class ChromiumBrowserBase : BrowserBase, ILocalStateProvider, IBrowserExtensionInfoProvider, ICookieStatisticsProvider
    {
        /// <summary>
        /// Makes concurrent GetProfiles calls read and parse the Local State file one at a time.
        /// </summary>
        private readonly object _lockLocalStateFile = new();

        /// <summary>
        /// A folder counts as a valid profile only if it contains a file with this name, and this
        /// file is also the profile's settings file.
        /// </summary>
        protected const string _preferenceFileName = "Preferences";
        /// <summary>
        /// Sits in the user-data root. IsInstalled requires it, and GetProfiles reads the profile
        /// list from it.
        /// </summary>
        private const string _localStateFileName = "Local State";

        protected readonly IBrowserExtensionInfoProvider _extensionInfoProvider;

        /// <summary>
        /// Null until a subclass assigns it. GetBackupStrategies returns this list itself, not a
        /// copy.
        /// </summary>
        protected List<IBackupStrategy> _backupStrategies;
        /// <summary>
        /// Null until a subclass assigns it. GetCleaningStrategies and GetToBeDeletedCookies read
        /// it directly.
        /// </summary>
        protected List<ICleaningStrategy> _cleaningStrategies;

        protected ChromiumBrowserBase(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings, BrowserType browserType, string defaultProcessName, string defaultUserDataPathPart)
            : base(log, storageService, recommendationService, appSettings, browserType, defaultProcessName, defaultUserDataPathPart)
        {
            // The version is set once here from _executablePath, with the subclass's
            // GetRegistryUninstallPathSuffixes used on fallback. IsInstalled calls
            // GetChromiumVersion again instead of reading this field.
            _version = GetChromiumVersion();
            _extensionInfoProvider = new BrowserExtensionInfoProvider(this);
            CookieProvider = new BrowserCookieProvider(this, _log);
        }

        protected abstract void InitBackupStrategies();
        protected abstract void InitCleaningStrategies();

        /// <summary>
        /// Expected to exclude the Application folder: GetDefaultExecutablePath appends
        /// Application\&lt;ProcessName&gt;.exe, and IsInstalled requires this folder to exist.
        /// </summary>
        protected abstract string GetBrowserInstallPath();
        /// <summary>
        /// Each suffix is looked up under Software\Microsoft\Windows\CurrentVersion\Uninstall in
        /// both hives and both registry views.
        /// </summary>
        protected abstract IEnumerable<string> GetRegistryUninstallPathSuffixes();

        /// <summary>
        /// The argument must not be null, because ToString is called on it directly. The result is
        /// always lowercased, e.g. " C:\Foo\Application\ " is trimmed and lowered to
        /// "c:\foo\application\", matches the second suffix and becomes "c:\foo".
        /// </summary>
        protected static string RemoveInstallPathSuffix(object installLocationObject)
        {
            string installLocation = installLocationObject.ToString();
            installLocation = installLocation.ToLower().Trim();

            if (installLocation.EndsWith(@"\application"))
            {
                installLocation = installLocation.Substring(0, installLocation.Length - @"\application".Length);
            }
            else if (installLocation.EndsWith(@"\application\"))
            {
                installLocation = installLocation.Substring(0, installLocation.Length - @"\application\".Length);
            }

            // Runs after the suffix checks, so at most one trailing backslash is dropped, e.g.
            // "c:\foo\" becomes "c:\foo".
            if (installLocation.EndsWith(@"\"))
            {
                installLocation = installLocation.Substring(0, installLocation.Length - 1);
            }

            return installLocation;
        }

        /// <summary>
        /// Returns the file version unless it is blank or one of the two rejected values below. A
        /// missing executable returns null without searching the registry. Any other exception, or
        /// an invalid version, falls through to the registry search.
        /// </summary>
        protected string GetChromiumVersion()
        {
            try
            {
                string version = FileVersionInfo.GetVersionInfo(_executablePath)?.FileVersion;

                if (!string.IsNullOrWhiteSpace(version) && !version.Equals("0.0.0.0") && !version.Equals("1.0.0.0"))
                {
                    return version;
                }
            }
            catch (FileNotFoundException)
            {
                // Returning null here means IsInstalled's final version check fails for a missing
                // executable.
                _log?.Debug($"Could not get version from non-existing {_executablePath}. Assuming not installed.");

                return null;
            }
            catch (Exception ex)
            {
                _log?.Error($"Unexpected error getting version info from {_executablePath}", ex);
            }

            _log?.Debug($"Failed to get valid version number from {_executablePath}. Falling back to registry search.");

            return GetChromiumVersionFromRegistry();
        }

        /// <summary>
        /// Opens four keys per suffix in this order: HKCU 32-bit, HKCU 64-bit, HKLM 32-bit, HKLM
        /// 64-bit. It returns the first non-blank DisplayVersion, or null. With two suffixes, up to
        /// eight keys are tried, and every key of the first suffix comes before any key of the
        /// second.
        /// </summary>
        protected string GetChromiumVersionFromRegistry()
        {
            IEnumerable<string> directories = GetRegistryUninstallPathSuffixes();

            string version = null;

            List<RegistryKey> keys = new();
            foreach (string directory in directories)
            {
                keys.Add(RegistryViewHelper.Get32BitRegistryKey($"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{directory}", RegistryHive.CurrentUser));
                keys.Add(RegistryViewHelper.Get64BitRegistryKey($"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{directory}", RegistryHive.CurrentUser));
                keys.Add(RegistryViewHelper.Get32BitRegistryKey($"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{directory}", RegistryHive.LocalMachine));
                keys.Add(RegistryViewHelper.Get64BitRegistryKey($"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{directory}", RegistryHive.LocalMachine));
            }

            // Null keys are skipped. An exception on one key is logged at debug level, and the
            // search moves on to the next key.
            foreach (RegistryKey key in keys.Where(x => x != null))
            {
                try
                {
                    // The current value is passed in, so a key without DisplayVersion keeps it.
                    // Only a non-blank result stops the loop, so a blank DisplayVersion still lets
                    // later keys be tried.
                    version = CheckForVersion(version, key);

                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    _log?.Debug($"Suppressed exception determining {_browserType} version.", ex);
                }
            }

            // Every opened key is disposed here, including the ones after the break that were
            // never read.
            keys.ForEach(key => key?.Dispose());
            return version;
        }

        /// <summary>
        /// The profile folder is the info_cache key name under the user-data path. The profile is
        /// marked last used when the name equals profile.last_used, and the final flag is true only
        /// for Opera. Subclasses may override this method.
        /// </summary>
        protected virtual IProfile GetChromiumProfileFromJson(string name, string lastUsedProfile, IAbLog log)
        {
            return new ChromiumProfile(
                name,
                Path.Combine(GetDefaultProfilesPath(), name),
                _browserType,
                lastUsedProfile.Equals(name),
                log,
                BrowserType == BrowserType.Opera);
        }

        #region Utility
        /// <summary>
        /// GetProfiles uses this to drop info_cache entries whose folder or Preferences file is
        /// missing.
        /// </summary>
        private bool IsValidProfile(string profilePath)
        {
            if (!Directory.Exists(profilePath)) return false;
            if (!File.Exists(Path.Combine(profilePath, _preferenceFileName))) return false;

            return true;
        }

        private SettingFile GetProfileSettingFile(IProfile browserProfile)
        {
            ChromiumSettingFile chromiumPreferenceFile = new(
                fullPath: Path.Combine(browserProfile.FullPath, _preferenceFileName),
                _log
                );

            // Returning null for content that cannot be loaded makes GetAllProfileSettingFiles
            // skip that profile.
            if (!chromiumPreferenceFile.ContentLoaded) return null;

            return chromiumPreferenceFile;
        }

        /// <summary>
        /// Keeps the incoming version when the key has no DisplayVersion value.
        /// </summary>
        private static string CheckForVersion(string browserVersion, RegistryKey key)
        {
            if (key != null)
            {
                // Any non-null value replaces the incoming version, even one whose ToString is
                // empty.
                object displayVersion = key.GetValue("DisplayVersion");

                if (displayVersion != null)
                {
                    browserVersion = displayVersion.ToString();
                }
            }

            return browserVersion;
        }
        #endregion Utility

        #region BrowserBase
        public override string GetDefaultProfilesPath()
        {
            // Both the Local State file and the profile folders are resolved under this path.
            return Path.Combine(EnvironmentHelper.LoggedInLocalAppDataPath, _defaultUserDataPathPart);
        }

        public override string GetDefaultExecutablePath()
        {
            // For example, with ProcessName "browser" the path is <install
            // path>\Application\browser.exe.
            return Path.Combine(GetBrowserInstallPath(), "Application", $"{ProcessName}.exe");
        }

        /// <summary>
        /// The checks run in order, and the first failure returns false with an info log:
        /// executable path set, executable present, install folder present, user-data folder
        /// present, Local State present, at least one valid profile. The version check comes last.
        /// </summary>
        public override bool IsInstalled()
        {
            try
            {
                if (_executablePath == null)
                {
                    _log?.Info($"No {_browserType} installation found. No executable found.");
                    return false;
                }

                if (!File.Exists(_executablePath))
                {
                    _log?.Info($"No {_browserType} installation found. Executable {_executablePath} does not exist.");
                    return false;
                }

                string installLocation = GetBrowserInstallPath();
                if (string.IsNullOrWhiteSpace(installLocation) || !Directory.Exists(installLocation))
                {
                    _log?.Info($"No {_browserType} installation found: No installation dir found [{installLocation}]");

                    return false;
                }

                string userDataPath = GetDefaultProfilesPath();
                if (!Directory.Exists(userDataPath))
                {
                    _log?.Info($"No {_browserType} installation found: No User Data dir found [{userDataPath}]");
                    return false;
                }

                if (!File.Exists(Path.Combine(userDataPath, _localStateFileName)))
                {
                    _log?.Info($"No {_browserType} installation found: No Local State file found in {userDataPath}");
                    return false;
                }

                // This reads and parses Local State under the profile lock, so the installation
                // check depends on the profile data being readable.
                if (!GetProfiles().Any())
                {
                    _log?.Info($"No {_browserType} installation found: No profiles found");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during the checks above counts as not installed.
                _log?.Debug("Suppressed exception while checking browser installation state. Returning `false`...", ex);
                return false;
            }

            // This runs outside the try block and recomputes the version instead of reading
            // _version.
            if (string.IsNullOrEmpty(GetChromiumVersion()))
            {
                _log?.Info($"No {_browserType} installation found: No version found");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Never returns null. A Local State file that is missing or empty yields an empty list. A
        /// failure reading info_cache logs an error and returns the profiles collected so far. A
        /// failure on one profile skips only that profile.
        /// </summary>
        public override IEnumerable<IProfile> GetProfiles()
        {
            List<IProfile> profiles = new();

            lock (_lockLocalStateFile)
            {
                var localState = GetLocalStateFile();
                if (localState != null && !string.IsNullOrEmpty(localState.Content))
                {
                    try
                    {
                        // A missing last_used becomes an empty string, so the Equals call in
                        // GetChromiumProfileFromJson is never made on null.
                        string lastUsedProfile = JsonHelper.GetStringValuefromJson(localState.Content, "profile.last_used") ?? "";
                        using JsonDocument infoCache = JsonDocument.Parse(JsonHelper.GetRawStringfromJsonElement(localState.Content, "profile.info_cache"));
                        foreach (JsonProperty property in infoCache.RootElement.EnumerateObject())
                        {
                            try
                            {
                                IProfile profile = GetChromiumProfileFromJson(property.Name, lastUsedProfile, _log);
                                if (IsValidProfile(profile.FullPath))
                                {
                                    profiles.Add(profile);
                                }
                            }
                            catch (Exception ex)
                            {
                                _log?.Debug($"Suppressed exception reading profile '{property.Name}'.", ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($"Error while reading local state file for {_browserType}", ex);
                    }
                }

                // Returning inside the lock means the list is finished before another caller can
                // read Local State.
                return profiles;
            }
        }

        /// <summary>
        /// Profile Preferences files come first and Local State is added last. Unlike the profile
        /// files, Local State is added even when its content did not load.
        /// </summary>
        public override IEnumerable<ISettingFile> GetAllSettingFiles()
        {
            List<ISettingFile> settingFiles = new();
            settingFiles.AddRange(GetAllProfileSettingFiles());
            settingFiles.Add(GetLocalStateFile());
            return settingFiles;
        }

        public override IEnumerable<ISettingFile> GetAllProfileSettingFiles()
        {
            List<SettingFile> preferenceFiles = new();
            IEnumerable<IProfile> profiles = GetProfiles();
            foreach (IProfile profile in profiles)
            {
                SettingFile profilePreferenceFile = GetProfileSettingFile(profile);
                if (profilePreferenceFile != null)
                {
                    preferenceFiles.Add(profilePreferenceFile);
                }
            }

            return preferenceFiles;
        }

        public override void LaunchBrowser(string args = null)
        {
            // A missing executable only logs an error and returns without throwing. A null args
            // value starts the browser without arguments.
            if (!File.Exists(_executablePath))
            {
                _log?.Error($"{_browserType} executable not found ({_executablePath})");
                return;
            }

            try
            {
                ProcessStartInfo processStartInfo = new()
                {
                    FileName = _executablePath,
                    Arguments = args,
                    UseShellExecute = false
                };

                using Process startedProcess = new()
                {
                    StartInfo = processStartInfo,
                    EnableRaisingEvents = true
                };

                // The process is not awaited, only disposed once started; failures are only logged.
                startedProcess.Start();
            }
            catch (Exception ex)
            {
                _log?.Error($"Error while starting {_browserType} process ({_executablePath} {args})", ex);
            }
        }

        /// <summary>
        /// Returns the service the base class was constructed with.
        /// </summary>
        public override RecommendationService GetRecommendationService()
        {
            return _recommendationService;
        }

        public override List<IBackupStrategy> GetBackupStrategies()
        {
            return _backupStrategies;
        }

        public override List<ICleaningStrategy> GetCleaningStrategies()
        {
            return _cleaningStrategies;
        }

        #endregion BrowserBase

        public ISettingFile GetLocalStateFile()
        {
            // Each call builds a new wrapper. If the user-data path is null, the empty fallback
            // leaves the relative name "Local State".
            return new ChromiumSettingFile(Path.Combine(GetDefaultProfilesPath() ?? "", _localStateFileName), _log);
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through
        /// IBrowserExtensionInfoProvider. It delegates to the provider built in the constructor.
        /// </summary>
        bool IBrowserExtensionInfoProvider.IsExtensionInstalled(string extensionId, bool checkForAllProfiles)
        {
            return _extensionInfoProvider.IsExtensionInstalled(extensionId, checkForAllProfiles);
        }

        /// <summary>
        /// Delegates to the same provider as IsExtensionInstalled, with the same all-profiles flag.
        /// </summary>
        bool IBrowserExtensionInfoProvider.IsExtensionActive(string extensionId, bool checkForAllProfiles)
        {
            return _extensionInfoProvider.IsExtensionActive(extensionId, checkForAllProfiles);
        }

        /// <summary>
        /// Asks the first strategy whose data type is Cookies for its pending entries by the
        /// host_key column. Returns null when no such strategy exists.
        /// </summary>
        public IEnumerable<string> GetToBeDeletedCookies()
        {
            return _cleaningStrategies.FirstOrDefault(x => x.CleaningDataType == CleaningDataType.Cookies)?.GetToBeDeletedEntries("host_key");
        }
    }
}
