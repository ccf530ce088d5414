/*
 * Central per-browser contract. It covers executable and profile paths, process state, profiles
 * and their setting files, and the recommendation, backup and cleaning strategies.
 * ProfileSettingHelper builds its all-profile reads and writes on GetAllProfileSettingFiles.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Service;

namespace TorroVia.Core.Interfaces;

public interface IBrowser
{
    BrowserType BrowserType { get; }
    ICookieInformationProvider CookieProvider { get; }
    string BrowserDownloadUrl { get; }
    string ExecutablePath { get; }
    string ProfilesPath { get; }
    bool UpdateExecutablePath(string path);
    bool UpdateProfilesPath(string path);
    string GetVersion();
    bool IsActive();
    bool IsInstalled();
    bool IsDefaultBrowser();
    IEnumerable<IProfile> GetProfiles();
    IEnumerable<ISettingFile> GetAllSettingFiles();
    IEnumerable<ISettingFile> GetAllProfileSettingFiles();
    IEnumerable<ISetting> GetAllSettings();
    void LaunchBrowser(string? args = null);
    void CloseBrowser();
    RecommendationService GetRecommendationService();
    List<IBackupStrategy> GetBackupStrategies();
    List<ICleaningStrategy> GetCleaningStrategies();
    string? GetDefaultExecutablePath();
    string? GetDefaultProfilesPath();
}
