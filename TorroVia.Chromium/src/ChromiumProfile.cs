/*
 * Represents one profile that ChromiumBrowserBase.GetProfiles builds through
 * GetChromiumProfileFromJson, and answers that profile's extension queries. The constructor
 * creates a cookie provider and an extension provider from the folder path. Each extension method
 * then forwards unchanged to that extension provider, so null or default results come straight
 * from it. The operaSettings flag is only passed through, to select the Opera key layout.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Cookies;
using TorroVia.Core.Models.Extensions;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;

namespace TorroVia.Chromium.Models
{
    /// <summary>
    /// A single browser profile; cookie and extension queries are delegated to providers built from
    /// its folder path.
    /// </summary>
    public class ChromiumProfile : IProfile, IExtensionInfoProvider
    {
        public readonly BrowserType _browserType;

        public string Name { get; set; }
        public string FullPath { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// Chromium profile paths are always absolute, so this starts false.
        /// </summary>
        public bool IsRelative { get; set; }

        public ICookieInformationProvider CookieProvider { get; }
        public IExtensionInfoProvider ExtensionInfoProvider { get; }

        public ChromiumProfile(string name, string fullPath, BrowserType browserType, bool isDefault, IAbLog log, bool operaSettings)
        {
            _browserType = browserType;
            Name = name;
            FullPath = fullPath;
            IsDefault = isDefault;
            IsRelative = false;
            // Both providers are bound to the fullPath argument once. FullPath has a public
            // setter, but changing it later does not redirect these get-only providers.
            CookieProvider = new ChromiumProfileCookieProvider(fullPath, log);
            ExtensionInfoProvider = new ChromiumProfileExtensionInfoProvider(fullPath, _browserType, log, operaSettings);
        }

        public BrowserType GetBrowserType()
        {
            return _browserType;
        }

        public IEnumerable<string> GetInstalledExtensions()
        {
            return ExtensionInfoProvider.GetInstalledExtensions();
        }

        /// <summary>
        /// These explicit implementations are reachable only through an IExtensionInfoProvider
        /// reference, while GetInstalledExtensions is public on the class.
        /// </summary>
        string IExtensionInfoProvider.GetExtensionName(string extensionId)
        {
            return ExtensionInfoProvider.GetExtensionName(extensionId);
        }

        bool IExtensionInfoProvider.IsExtensionInstalled(string extensionId)
        {
            return ExtensionInfoProvider.IsExtensionInstalled(extensionId);
        }

        bool IExtensionInfoProvider.IsExtensionActive(string extensionId)
        {
            return ExtensionInfoProvider.IsExtensionActive(extensionId);
        }
    }
}
