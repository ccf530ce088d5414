/*
 * Shared base for the browser types: it holds the executable and profiles paths, the process name
 * derived from the executable, and the services subclasses use. The constructor calls InitPaths,
 * which prefers the paths saved in BrowserStorageService and falls back to the abstract default
 * getters when a saved path is blank or no longer exists. The process name drives IsActive and
 * CloseBrowser. Subclasses supply the defaults, settings, profiles, strategies and launching.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Storage;
using TorroVia.Core.Service;
using AbLog.Commons.Interfaces;
using AbProcessManager;
using System;
using System.Collections.Generic;
using System.IO;

namespace TorroVia.Core.Models
{
    public abstract class BrowserBase : IBrowser
    {
        protected readonly IAbLog _log;
        protected readonly BrowserStorageService _storageService;
        protected readonly RecommendationService _recommendationService;
        protected readonly IAppSettings _appSettings;
        protected readonly string _defaultUserDataPathPart;

        protected readonly BrowserType _browserType;

        private readonly string _defaultProcessName;
        protected string _processName;

        protected string _executablePath;
        protected string _profilesPath;
        protected string _version;

        public abstract string GetDefaultProfilesPath();
        public abstract string GetDefaultExecutablePath();

        public abstract string BrowserDownloadUrl { get; }


        public abstract IEnumerable<ISettingFile> GetAllProfileSettingFiles();
        public abstract IEnumerable<ISettingFile> GetAllSettingFiles();
        public abstract IEnumerable<ISetting> GetAllSettings();
        public abstract List<IBackupStrategy> GetBackupStrategies();
        public abstract List<ICleaningStrategy> GetCleaningStrategies();
        public abstract IEnumerable<IProfile> GetProfiles();
        public abstract RecommendationService GetRecommendationService();
        public abstract bool IsInstalled();
        public abstract void LaunchBrowser(string args = null);


        /// <summary>
        /// _processName is set only by SetExecutablePath; while it is null or empty, the default
        /// name given to the constructor is used.
        /// </summary>
        protected string ProcessName
        {
            get
            {
                if (!string.IsNullOrEmpty(_processName))
                {
                    return _processName;
                }

                return _defaultProcessName;
            }
        }

        public BrowserType BrowserType { get { return _browserType; } }

        /// <summary>
        /// InitPaths runs here, so the overridden default path getters are called before the
        /// derived constructor body runs and must not rely on fields that constructor assigns.
        /// </summary>
        public BrowserBase(IAbLog log, BrowserStorageService storageService, RecommendationService recommendationService, IAppSettings appSettings,
            BrowserType browserType, string defaultProcessName, string defaultUserDataPathPart)
        {
            _log = log;
            _storageService = storageService;
            _recommendationService = recommendationService;
            _appSettings = appSettings;
            _browserType = browserType;
            _defaultProcessName = defaultProcessName;
            _defaultUserDataPathPart = defaultUserDataPathPart;

            InitPaths();
        }

        /// <summary>
        /// The path is stored even when it is blank or missing; the result only tells whether a
        /// file exists there. Unlike SetExecutablePath, the process name is left unchanged.
        /// </summary>
        public virtual bool UpdateExecutablePath(string path)
        {
            try
            {
                _executablePath = path;

                if (string.IsNullOrWhiteSpace(path))
                {
                    return false;
                }

                if (!File.Exists(path))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _log?.Error("Error while updating executable path.", ex);
                return false;
            }
        }
        /// <summary>
        /// Same pattern as UpdateExecutablePath, but the check is for an existing directory.
        /// </summary>
        public virtual bool UpdateProfilesPath(string path)
        {
            try
            {
                _profilesPath = path;

                if (string.IsNullOrWhiteSpace(path))
                {
                    return false;
                }

                if (!Directory.Exists(path))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _log?.Error("Error while updating profiles path.", ex);
                return false;
            }
        }
        public bool IsActive()
        {
            return ProcessChecker.IsActive(ProcessName);
        }

        public void CloseBrowser()
        {
            ProcessChecker.ExitAndKillProcess(ProcessName, _log);
        }

        protected void SetExecutablePath(string executablePath)
        {
            _executablePath = executablePath;
            // Example: an executable path ending in app\browser.exe yields the process name
            // browser.
            _processName = Path.GetFileNameWithoutExtension(_executablePath);
        }
        protected void SetProfilesPath(string profilesPath)
        {
            _profilesPath = profilesPath;
        }

        /// <summary>
        /// Each saved path is used only if it is non-blank and exists on disk; otherwise the
        /// matching default is taken. The constructor ignores the returned bool.
        /// </summary>
        private bool InitPaths()
        {
            try
            {
                var browserPathData = _storageService?.GetBrowserPathData(_browserType);
                if (string.IsNullOrWhiteSpace(browserPathData?.ProfilePath) || !Directory.Exists(browserPathData.ProfilePath))
                {
                    SetProfilesPath(GetDefaultProfilesPath());
                }
                else
                {
                    SetProfilesPath(browserPathData.ProfilePath);
                }

                if (string.IsNullOrWhiteSpace(browserPathData?.ExecutablePath) || !File.Exists(browserPathData.ExecutablePath))
                {
                    SetExecutablePath(GetDefaultExecutablePath());
                }
                else
                {
                    SetExecutablePath(browserPathData.ExecutablePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                // On failure each default is tried separately, and a default getter that throws
                // leaves its path null. The fields are set directly here, so the process name is
                // not derived again.
                _log?.Error("Error while updating browser paths. Switching back to default values.", ex);

                try
                {
                    _profilesPath = GetDefaultProfilesPath();
                }
                catch
                {
                    _profilesPath = null;
                }
                try
                {
                    _executablePath = GetDefaultExecutablePath();
                }
                catch
                {
                    _executablePath = null;
                }

                return false;
            }
            finally
            {
                // Runs whichever branch was taken, so the final paths, saved or default, are
                // always logged.
                _log?.Info($"Setting profile path for {_browserType} to '{_profilesPath}'");
                _log?.Info($"Setting executable path for {_browserType} to '{_executablePath}'");
            }
        }
        public ICookieInformationProvider CookieProvider { get; protected set; }

        public string ExecutablePath { get { return _executablePath; } }
        public string ProfilesPath { get { return _profilesPath; } }

        public string GetVersion()
        {
            return _version;
        }

        public bool IsDefaultBrowser()
        {
            // The executable path is lower-cased before an ordinal Equals, so a match needs the
            // helper to return a lower-case path as well; a null executable path throws here.
            return ExternalBrowserHelper.GetSystemDefaultBrowserExecutablePath(_log).Equals(_executablePath.ToLower());
        }
    }
}
