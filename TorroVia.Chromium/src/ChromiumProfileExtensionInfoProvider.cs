/*
 * Answers extension queries for one Chromium profile by reading its Preferences JSON.
 * Per-extension lookups read under extensions.settings, or under extensions.opsettings when the
 * Opera flag is set. Listing installed extensions enumerates the opsettings keys on the Opera path
 * and reads extensions.install_signature.ids otherwise.
 */
using TorroVia.Chromium.Models.Settings;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Extensions;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace TorroVia.Chromium.Models
{
    class ChromiumProfileExtensionInfoProvider : IExtensionInfoProvider
    {
        protected const string _preferenceFileName = "Preferences";

        private readonly IAbLog _log;
        private readonly bool _operaSettings;
        /// <summary>
        /// Created once in the constructor, and every query reads through this wrapper.
        /// </summary>
        private readonly ISettingFile _prefs;

        private readonly BrowserType _browserType;

        public ChromiumProfileExtensionInfoProvider(string profilePath, BrowserType browserType, IAbLog log, bool operaSettings)
        {
            _browserType = browserType;
            _log = log;
            _operaSettings = operaSettings;

            string preferencesFilePath = Path.Combine(profilePath, _preferenceFileName);
            _prefs = new ChromiumSettingFile(preferencesFilePath, _log);
        }

        public BrowserType GetBrowserType()
        {
            return _browserType;
        }

        public string GetExtensionName(string extensionId)
        {
            // Returns null when the extension has no manifest name under the chosen settings
            // branch.
            return _prefs.ReadStringSetting($"extensions.{(_operaSettings ? "opsettings" : "settings")}.{extensionId}.manifest.name", null);
        }

        public IEnumerable<string> GetInstalledExtensions()
        {
            // In this branch, null means one of these: no file path, empty content, opsettings
            // missing or not an object, or any exception while parsing.
            if (_operaSettings)
            {
                if (string.IsNullOrWhiteSpace(_prefs.FullPath)) return null;

                try
                {
                    string jsonContent = _prefs.LoadContent();
                    if (string.IsNullOrWhiteSpace(jsonContent)) return null;

                    using System.Text.Json.JsonDocument prefsDocument = System.Text.Json.JsonDocument.Parse(jsonContent);
                    System.Text.Json.JsonElement? opsettingsEl = Core.Helper.JsonHelper.SelectToken(prefsDocument.RootElement, "extensions.opsettings");
                    if (opsettingsEl == null || opsettingsEl.Value.ValueKind != System.Text.Json.JsonValueKind.Object) return null;

                    List<string> extensions = new();
                    foreach (System.Text.Json.JsonProperty extensionProperty in opsettingsEl.Value.EnumerateObject())
                    {
                        // 1 indicates blacklisted
                        System.Text.Json.JsonElement? blacklistStateEl = Core.Helper.JsonHelper.SelectToken(extensionProperty.Value, "blacklist_state");
                        // An entry without blacklist_state is kept. A value that does not
                        // deserialize as an integer throws, and the catch then makes the whole
                        // list null.
                        if (blacklistStateEl == null || System.Text.Json.JsonSerializer.Deserialize<int>(blacklistStateEl.Value) != 1)
                        {
                            extensions.Add(extensionProperty.Name);
                        }
                    }

                    return extensions;
                }
                catch (System.Exception ex)
                {
                    _log.Error($"Error while getting installed extensions for Opera", ex);
                    return null;
                }
            }

            // Outside Opera, the list is the install_signature ids array, with null as the
            // default.
            return _prefs.ReadValuesFromArray("extensions.install_signature.ids", null);
        }

        public bool IsExtensionActive(string extensionId)
        {
            // A missing state defaults to 1, so unknown extensions report active; a state of zero
            // (disabled) or less counts as inactive.
            return _prefs.ReadIntSetting($"extensions.{(_operaSettings ? "opsettings" : "settings")}.{extensionId}.state", 1) > 0;
        }

        public bool IsExtensionInstalled(string extensionId)
        {
            // A missing first_install_time falls back to an empty string, so that extension counts
            // as not installed.
            return !string.IsNullOrWhiteSpace(
                _prefs.ReadStringSetting($"extensions.{(_operaSettings ? "opsettings" : "settings")}.{extensionId}.first_install_time", string.Empty)
                );
        }
    }
}
