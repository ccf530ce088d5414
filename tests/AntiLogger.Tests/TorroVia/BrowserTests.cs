using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbLog.Commons.Interfaces;
using Ionic.Zip;
using TorroVia.Chrome.Models;
using TorroVia.Core.Endpoint;
using TorroVia.Core.Helper;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Backup;
using TorroVia.Core.Models.Storage;
using TorroVia.Core.Service;
using TorroVia.Edge.Models;
using TorroVia.Opera.Models;
using Xunit;

namespace AntiLogger.Tests.TorroVia
{
    public class BrowserTests
    {
        /// <summary>
        /// Only ProtectedCookieDomains is read by the tests.
        /// </summary>
        private class AppSettings : IAppSettings
        {
            public string ProtectedCookieDomains { get; set; }
        }

        /// <summary>
        /// A second provider with one fixed host, used to share the statistics file with Chrome.
        /// </summary>
        private class Cookies : ICookieStatisticsProvider
        {
            public BrowserType BrowserType { get; init; }

            public IEnumerable<string> GetToBeDeletedCookies() => new[] { "ads.example.com" };
        }

        /// <summary>
        /// Covers the profile's Extensions folder and no single files.
        /// </summary>
        private class FolderBackup : FileAndFolderBackupStrategyBase
        {
            public FolderBackup(IAbLog log) : base(BackupDataType.Setting, new string[0], new[] { "Extensions" }, log)
            {
            }
        }

        [Fact]
        public void ChromeWithTwoProfilesIsFoundWithTheirExtensions()
        {
            using var tree = new BrowserTree();
            tree.InstallChrome(("Default", new[] { ("aaa", "Alpha") }), ("Profile 1", new[] { ("bbb", "Beta"), ("ccc", "Gamma") }));
            // The user disabled Gamma: Chromium stores state 0.
            string preferences = Path.Combine(tree.ChromeUserData, "Profile 1", "Preferences");
            // This relies on the exact spacing InstallChrome writes ("ccc": {). If that format
            // changes, Replace matches nothing and the check that ccc is inactive fails.
            File.WriteAllText(preferences, File.ReadAllText(preferences).Replace("\"ccc\": {", "\"ccc\": { \"state\": 0,"));

            var chrome = new ChromeBrowser(tree.Folder.Log);

            Assert.True(chrome.IsInstalled());
            var profiles = chrome.GetProfiles().ToList();
            Assert.Equal(new[] { "Default", "Profile 1" }, profiles.Select(p => p.Name));
            // Default is also the profile InstallChrome writes as last_used in Local State.
            Assert.True(profiles[0].IsDefault);
            var second = profiles[1].ExtensionInfoProvider;
            // The disabled extension is still listed, because installed and active are checked
            // separately.
            Assert.Equal(new[] { "bbb", "ccc" }, second.GetInstalledExtensions());
            Assert.Equal("Gamma", second.GetExtensionName("ccc"));
            Assert.True(second.IsExtensionActive("bbb"));
            Assert.False(second.IsExtensionActive("ccc"));
        }

        [Fact]
        public void OperaListsOnlyExtensionsThatAreNotBlacklisted()
        {
            using var tree = new BrowserTree();
            // "bad" has blacklist_state 1 and is dropped. "plain" has no blacklist_state at all
            // and is still listed.
            tree.InstallOpera("{ \"bad\": { \"blacklist_state\": 1 }, \"good\": { \"blacklist_state\": 0 }, \"plain\": { \"manifest\": { \"name\": \"Plain\" } } }");

            var opera = new OperaBrowser(tree.Folder.Log);

            Assert.True(opera.IsInstalled());
            var profile = Assert.Single(opera.GetProfiles());
            Assert.Equal(tree.OperaProfile, profile.FullPath);
            Assert.Equal(new[] { "good", "plain" }, profile.ExtensionInfoProvider.GetInstalledExtensions());
            Assert.Equal("Plain", profile.ExtensionInfoProvider.GetExtensionName("plain"));
        }

        [Fact]
        public void BrowserThatIsNotInstalledIsReportedSo()
        {
            using var tree = new BrowserTree();

            // BrowserTree lays out no Edge executable or profile, so nothing under the redirected
            // folders can be found.
            var edge = new EdgeBrowser(tree.Folder.Log);

            Assert.False(edge.IsInstalled());
            Assert.Empty(edge.GetProfiles());
        }

        [Fact]
        public void SettingIsReadAndWrittenInEveryProfile()
        {
            using var tree = new BrowserTree();
            // Two profiles, so the switch has to reach both Preferences files.
            tree.InstallChrome(("Default", new (string, string)[0]), ("Profile 1", new (string, string)[0]));
            var chrome = new ChromeBrowser(tree.Folder.Log);

            var doNotTrack = chrome.GetAllSettings().Single(s => s.SettingType == SettingType.DoNotTrack);
            // The Preferences written by InstallChrome have no enable_do_not_track key, so the
            // setting reads as off.
            doNotTrack.Refresh();
            Assert.False(doNotTrack.IsEnabled());

            Assert.Equal(Result.Successful, doNotTrack.Switch(1));

            // GetAllSettings must hand back the same instance rather than a fresh one.
            Assert.Same(doNotTrack, chrome.GetAllSettings().Single(s => s.SettingType == SettingType.DoNotTrack));
            // Null would mean that the profiles disagree.
            Assert.Equal(true, chrome.GetBoolSettingValueFromAllProfileSettingFiles("enable_do_not_track", false));
            Assert.False(SettingType.TrackingPrevention.IsBoolSetting());
        }

        [Fact]
        public void JsonPathPartThatMatchesNoItemSelectsNothing()
        {
            const string json = "{ \"a\": { \"list\": [ { \"k\": \"x\", \"n\": 1 } ], \"names\": [ \"x\" ] } }";

            // [k=x] selects the array item whose k equals x, and the path then continues into it.
            Assert.Equal("1", JsonHelper.GetRawStringfromJsonElement(json, "a.list[k=x].n"));
            // A selector that matches no item returns null instead of throwing.
            Assert.Null(JsonHelper.GetRawStringfromJsonElement(json, "a.list[k=y]"));
            Assert.Null(JsonHelper.GetRawStringfromJsonElement(json, "a.list[*]"));
            // [=y] compares plain string items in the array.
            Assert.Null(JsonHelper.GetRawStringfromJsonElement(json, "a.names[=y]"));
        }

        [Fact]
        public void BrowserPathsAreStoredInAnEmptyStore()
        {
            using var folder = new TempFolder();
            // The store file exists, but its Data is null. Setting a path must create the data
            // instead of failing.
            folder.Write("browsers.json", "{ \"Data\": null }");
            var storage = new BrowserStorageService(folder.Log, new StorageEndpoint<BrowserStorage>(folder.Log, folder.Path, "browsers.json"));

            storage.SetExecutablePath(BrowserType.GoogleChrome, "chrome.exe");

            Assert.Equal("chrome.exe", storage.GetBrowserPathData(BrowserType.GoogleChrome).ExecutablePath);
        }

        [Fact]
        public void CleaningEmptiesFoldersDeletesFilesAndKeepsProtectedCookies()
        {
            using var tree = new BrowserTree();
            tree.InstallChrome(("Default", new (string, string)[0]));
            string profile = Path.Combine(tree.ChromeUserData, "Default");
            tree.Folder.Write(Path.Combine(profile, "Cache", "data_0"), "x");
            tree.Folder.Write(Path.Combine(profile, "Local Storage", "leveldb", "000003.log"), "x");
            string journal = tree.Folder.Write(Path.Combine(profile, "History-journal"), "x");
            // keep.com protects ".keep.com" and "a.keep.com". It does not protect "my-keep.com",
            // which only ends in the same text and is not a subdomain.
            string cookies = tree.WriteCookies("Default", ".keep.com", "a.keep.com", "my-keep.com", "track.net");
            var chrome = new ChromeBrowser(tree.Folder.Log, null, null, new AppSettings { ProtectedCookieDomains = "keep.com" });

            // Sorted, so the check does not depend on the order the provider returns.
            Assert.Equal(new[] { "my-keep.com", "track.net" }, chrome.GetToBeDeletedCookies().OrderBy(h => h));
            // The message names the cleaning data type, so a failing strategy can be identified.
            Assert.All(chrome.GetCleaningStrategies(), strategy => Assert.True(strategy.CleanUp(), strategy.CleaningDataType.ToString()));

            // Cache and Local Storage must still exist but be empty. Only History-journal is
            // removed as a file.
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(profile, "Cache")));
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(profile, "Local Storage")));
            Assert.False(File.Exists(journal));
            // ReadHosts sorts by host_key, so this order is fixed.
            Assert.Equal(new[] { ".keep.com", "a.keep.com" }, BrowserTree.ReadHosts(cookies));
        }

        [Fact]
        public void BackupIsCreatedAndRestored()
        {
            using var tree = new BrowserTree();
            tree.InstallChrome(("Default", new (string, string)[0]));
            string bookmarks = tree.Folder.Write(Path.Combine(tree.ChromeUserData, "Default", "Bookmarks"), "{ \"roots\": 1 }");
            var chrome = new ChromeBrowser(tree.Folder.Log);
            var service = new BackupService(new BackupEndpoint(tree.Folder.Log, tree.Folder.Combine("backups")), 3, tree.Folder.Log);

            Assert.True(service.CreateBackup(new List<IBrowser> { chrome }, "secret", false));
            // Bookmarks are changed after the backup, so a successful restore can be seen.
            File.WriteAllText(bookmarks, "changed");

            var backup = Assert.Single(service.GetBackups());
            Assert.Contains(BackupDataType.Bookmark, backup.GetBackupDataTypes(BrowserType.GoogleChrome));
            var request = new RestoreDataRequest(chrome, new List<BackupDataType> { BackupDataType.Bookmark });
            // A wrong password must report BadPassword, not success.
            Assert.Equal(RestoreResult.BadPassword, service.RestoreBackup(backup, new List<RestoreDataRequest> { request }, "wrong"));
            Assert.Equal(RestoreResult.Successful, service.RestoreBackup(backup, new List<RestoreDataRequest> { request }, "secret"));
            Assert.Equal("{ \"roots\": 1 }", File.ReadAllText(bookmarks));
            using (var zip = ZipFile.Read(backup.ArchivePath))
            {
                // Every entry in the archive is expected to use WinZip AES-256.
                Assert.All(zip, entry => Assert.Equal(EncryptionAlgorithm.WinZipAes256, entry.Encryption));
            }
        }

        [Fact]
        public void FolderBackupKeepsFilesInSubfolders()
        {
            using var tree = new BrowserTree();
            tree.InstallChrome(("Default", new (string, string)[0]));
            tree.Folder.Write(Path.Combine(tree.ChromeUserData, "Default", "Extensions", "abc", "manifest.json"), "{}");
            var profile = new ChromeBrowser(tree.Folder.Log).GetProfiles().Single();

            // manifest.json lies two levels below Extensions and must still be included.
            var data = Assert.Single(new FolderBackup(tree.Folder.Log).GetBackupData(profile));

            Assert.Equal("{}", System.Text.Encoding.UTF8.GetString(data.Content));
        }

        [Fact]
        public void CookieStatisticsAreCountedByDomainAndDateAndStored()
        {
            using var tree = new BrowserTree();
            tree.InstallChrome(("Default", new (string, string)[0]));
            // a.track.net and b.track.net count as track.net = 2. shop.example.co.uk counts as
            // example.co.uk = 1. .keep.com is protected and not counted, giving 3 for today.
            tree.WriteCookies("Default", "a.track.net", "b.track.net", "shop.example.co.uk", ".keep.com");
            var chrome = new ChromeBrowser(tree.Folder.Log, null, null, new AppSettings { ProtectedCookieDomains = "keep.com" });
            var storage = new StorageEndpoint<CookieStatisticsStorage>(tree.Folder.Log, tree.Folder.Combine("stats"), "cookies.json");
            var statistics = new CookieStatisticsService(tree.Folder.Log, storage);
            statistics.AddCookieStatisticsProvider(chrome);
            // A second service on the same file must not write back its older view of Chrome.
            var other = new CookieStatisticsService(tree.Folder.Log, storage);
            other.AddCookieStatisticsProvider(new Cookies { BrowserType = BrowserType.MicrosoftEdge });

            statistics.PullCookieDataFromDatabase(BrowserType.GoogleChrome);
            other.PullCookieDataFromDatabase(BrowserType.MicrosoftEdge);

            // A fresh service with skipCache reads the file itself. This shows that Chrome's
            // counts survived the Edge service's later write.
            var byDomain = new CookieStatisticsService(tree.Folder.Log, storage).GetCookieDeletionCountByDomain(BrowserType.GoogleChrome, skipCache: true);
            Assert.Equal(new Dictionary<string, int> { ["track.net"] = 2, ["example.co.uk"] = 1 }, byDomain);
            var byDate = statistics.GetCookieDeletionCountByDate(BrowserType.GoogleChrome);
            Assert.Equal(3, byDate[CookieStatisticsService.ConvertDateTimeToString(System.DateTime.Now)]);
        }

        [Fact]
        public void RecommendationsAreStored()
        {
            using var folder = new TempFolder();
            var storage = new StorageEndpoint<RecommendationStorage>(folder.Log, folder.Path, "recommendations.json");
            var service = new RecommendationService(folder.Log, storage);
            // The value is flipped from the default, so reading the default back cannot pass by
            // accident.
            bool flipped = !service.GetDefaultBoolRecommendation(SettingType.SavePasswords);

            service.SetBoolRecommendation(SettingType.SavePasswords, flipped);
            service.SetCleaningRecommendation(CleaningDataType.Cookies, false);

            // A new service on the same storage, so the values must come from the file.
            var reloaded = new RecommendationService(folder.Log, storage);
            Assert.Equal(flipped, reloaded.GetBoolRecommendation(SettingType.SavePasswords, skipCache: true));
            Assert.False(reloaded.GetCleaningRecommendation(CleaningDataType.Cookies));
        }
    }
}
