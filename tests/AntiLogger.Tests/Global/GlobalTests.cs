using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using AntiLoggerDatabase;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;
using AntiLoggerThreatOperation;
using Xunit;

namespace AntiLogger.Tests.Global
{
    public class GlobalTests
    {
        /// <summary>
        /// The stored text columns have leading spaces that lookup must trim, and the name is found
        /// in another case.
        /// </summary>
        [Fact]
        public void DatabaseFindsAProcessWithoutItsStoredLeadingSpacesAndGivesNullForAnUnknownName()
        {
            using var folder = new TempFolder();
            using (var connection = new SQLiteConnection($"Data Source={folder.Combine("resources.db")}"))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE processes (id INTEGER PRIMARY KEY, name TEXT, description_name TEXT, origin TEXT, default_path TEXT, classification TEXT);" +
                    "INSERT INTO processes VALUES (1, 'KeyLog.exe', ' Keyboard Logger', ' Acme', 'C:\\Tools\\keylog.exe', ' high');", connection).ExecuteNonQuery();
            }
            var database = new DatabaseManager(folder.Path, folder.Log);

            var info = Assert.Single(database.GetServiceFromDatabase("keylog.exe"));
            Assert.Equal("KeyLog.exe", info.Name);
            Assert.Equal("Keyboard Logger", info.DescriptionName);
            Assert.Equal("Acme", info.Origin);
            Assert.Equal("high", info.Classification);
            // An unknown name gives null, not an empty list.
            Assert.Null(database.GetServiceFromDatabase("unknown.exe"));
            // Pooled connections keep the database file open; clearing them lets the temp folder
            // be deleted.
            SQLiteConnection.ClearAllPools();
        }

        [Fact]
        public void WhitelistIsSavedAndLoadedAndMissingOneIsNull()
        {
            using var appData = new TestAppData();
            // Before anything is saved, the missing file gives null rather than an empty
            // whitelist.
            Assert.Null(WhitelistHelper.LoadLocalWhitelist(appData.AppInfo, null));

            var saved = new Whitelist { LastUpdate = new DateTime(2026, 12, 1, 8, 0, 0), Entries = new List<string> { "notepad.exe", "code.exe" } };
            Assert.True(WhitelistHelper.SaveLocalWhitelist(saved, appData.AppInfo, null));

            var loaded = WhitelistHelper.LoadLocalWhitelist(appData.AppInfo, null);
            Assert.Equal(saved.LastUpdate, loaded.LastUpdate);
            Assert.Equal(saved.Entries, loaded.Entries);
        }

        /// <summary>
        /// The name is looked up in another case, and each read uses a new helper, so the count
        /// must come from storage.
        /// </summary>
        [Fact]
        public void ProcessViolationsPersistAcrossHelpers()
        {
            using var appData = new TestAppData();
            new ProcessHelper(appData.AppInfo, null).AddPeriodicProcessViolation("restarter.exe");

            var helper = new ProcessHelper(appData.AppInfo, null);
            var entry = helper.GetPeriodicProcessViolation("RESTARTER.exe");
            entry.BlacklistingCount = 3;
            helper.UpdatePeriodicProcessViolation(entry);

            var stored = Assert.Single(new ProcessHelper(appData.AppInfo, null).GetPeriodicProcessViolations());
            Assert.Equal(3, stored.BlacklistingCount);
            // An unknown name gives null.
            Assert.Null(helper.GetPeriodicProcessViolation("other.exe"));
        }

        [Fact]
        public void BlockingKillsTheProcessAndRenamesItsFileAndRestoringRenamesItBack()
        {
            using var folder = new TempFolder();
            string image = folder.Combine("fakelogger");
            // Copies a long-running system program, so the test owns an image it may kill and
            // rename.
            File.Copy(OperatingSystem.IsWindows() ? Path.Combine(Environment.SystemDirectory, "ping.exe") : "/bin/sleep", image);
            if (!OperatingSystem.IsWindows())
            {
                // Makes sure the copy can be executed before it is started.
                File.SetUnixFileMode(image, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            // Both command lines run for about 60 seconds, long enough for the process to still be
            // alive when Block runs.
            using var process = Process.Start(image, OperatingSystem.IsWindows() ? "-n 60 127.0.0.1" : "60");
            var entry = new ThreatEntry { Type = ThreatType.KeyLogger, Path = image, Process = process };

            // Blocking must end the process and rename the file by appending
            // ".antilogger.blocked".
            Assert.True(ThreatOperation.Block(entry, folder.Log));

            Assert.True(process.HasExited);
            Assert.False(File.Exists(image));
            Assert.True(File.Exists(image + ".antilogger.blocked"));

            // Restore takes the renamed file from BlockedFilename and moves it back to Path.
            Assert.True(ThreatOperation.Restore(new BlockedEntry(entry) { BlockedFilename = image + ".antilogger.blocked" }, folder.Log));
            Assert.True(File.Exists(image));
            Assert.False(File.Exists(image + ".antilogger.blocked"));
        }
    }
}
