using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace AntiLogger.Tests.TorroVia
{
    /// <summary>
    /// Lays out browser installs and profiles under a temp folder and points %ProgramFiles%,
    /// %LOCALAPPDATA% and %APPDATA% at it. A copy of a managed dll with a file version stands in
    /// for each browser executable. The folder names keep the Windows separators the browser
    /// classes use, which are plain characters here.
    /// </summary>
    public sealed class BrowserTree : IDisposable
    {
        /// <summary>
        /// ProgramFiles(x86) is included, so it can be cleared and restored with the others.
        /// </summary>
        private static readonly string[] Variables = { "ProgramFiles", "ProgramFiles(x86)", "LOCALAPPDATA", "APPDATA" };
        private readonly Dictionary<string, string> _saved = new();

        public BrowserTree()
        {
            foreach (var variable in Variables)
            {
                // A variable that was unset is saved as null, and restoring null removes it again.
                _saved[variable] = Environment.GetEnvironmentVariable(variable);
            }
            Environment.SetEnvironmentVariable("ProgramFiles", Folder.Combine("pf"));
            // Cleared, so that only the temp ProgramFiles can yield an install.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Folder.Combine("local"));
            Environment.SetEnvironmentVariable("APPDATA", Folder.Combine("roaming"));
        }

        /// <summary>
        /// The property initializer runs before the constructor body, so Folder already exists when
        /// the variables are set.
        /// </summary>
        public TempFolder Folder { get; } = new TempFolder();

        public string ChromeUserData => Folder.Combine("local", @"Google\Chrome\User Data");

        public string OperaProfile => Folder.Combine("roaming", @"Opera Software\Opera Stable");

        /// <summary>Chrome with the given profiles, each with the extensions (id, name) in its Preferences.</summary>
        public void InstallChrome(params (string Profile, (string Id, string Name)[] Extensions)[] profiles)
        {
            CopyExecutable(Folder.Combine("pf", @"Google\Chrome", "Application", "chrome.exe"));
            // info_cache gets one entry per profile, keyed by folder name.
            var cache = string.Join(",", Array.ConvertAll(profiles, p => $"\"{p.Profile}\": {{ \"name\": \"{p.Profile}\" }}"));
            // The first profile becomes last_used. Calling this with no profiles throws here.
            Folder.Write(Path.Combine(ChromeUserData, "Local State"), $"{{ \"profile\": {{ \"last_used\": \"{profiles[0].Profile}\", \"info_cache\": {{ {cache} }} }} }}");
            foreach (var profile in profiles)
            {
                var ids = string.Join(",", Array.ConvertAll(profile.Extensions, e => $"\"{e.Id}\""));
                var settings = string.Join(",", Array.ConvertAll(profile.Extensions, e => $"\"{e.Id}\": {{ \"manifest\": {{ \"name\": \"{e.Name}\" }} }}"));
                Folder.Write(Path.Combine(ChromeUserData, profile.Profile, "Preferences"),
                    $"{{ \"extensions\": {{ \"install_signature\": {{ \"ids\": [ {ids} ] }}, \"settings\": {{ {settings} }} }} }}");
            }
        }

        /// <summary>Opera with the opsettings entries given as raw JSON.</summary>
        public void InstallOpera(string opsettings)
        {
            CopyExecutable(Folder.Combine("local", @"Programs\Opera", "opera.exe"));
            Folder.Write(Path.Combine(OperaProfile, "Local State"), "{}");
            Folder.Write(Path.Combine(OperaProfile, "Preferences"), $"{{ \"extensions\": {{ \"opsettings\": {opsettings} }} }}");
        }

        /// <summary>A Chromium cookies database in the profile with one row per host.</summary>
        public string WriteCookies(string profile, params string[] hosts)
        {
            string path = Path.Combine(ChromeUserData, profile, @"Network\Cookies");
            // CREATE TABLE has no IF NOT EXISTS, so the same profile can be written only once per
            // tree.
            using var connection = new SQLiteConnection($"Data Source={path}");
            connection.Open();
            using var create = new SQLiteCommand("CREATE TABLE cookies (host_key TEXT, name TEXT)", connection);
            create.ExecuteNonQuery();
            foreach (var host in hosts)
            {
                using var insert = new SQLiteCommand("INSERT INTO cookies (host_key, name) VALUES (@host, 'c')", connection);
                insert.Parameters.AddWithValue("@host", host);
                insert.ExecuteNonQuery();
            }
            return path;
        }

        public static List<string> ReadHosts(string database)
        {
            var hosts = new List<string>();
            // FailIfMissing makes a deleted database throw, instead of silently creating an empty
            // one that returns no hosts.
            using var connection = new SQLiteConnection($"Data Source={database};FailIfMissing=True");
            connection.Open();
            using var command = new SQLiteCommand("SELECT host_key FROM cookies ORDER BY host_key", connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                hosts.Add(reader.GetString(0));
            }
            return hosts;
        }

        private static void CopyExecutable(string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // The core library has a file version, which lets it stand in for the executable.
            // File.Copy throws if the target exists, so each browser can be installed only once
            // per tree.
            File.Copy(typeof(object).Assembly.Location, target);
        }

        public void Dispose()
        {
            // Variables are restored before the folder goes, so later tests see the real
            // locations.
            foreach (var pair in _saved)
            {
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }
            // Pooled SQLite connections keep the database files open, and that would make the
            // folder delete fail.
            SQLiteConnection.ClearAllPools();
            Folder.Dispose();
        }
    }
}
