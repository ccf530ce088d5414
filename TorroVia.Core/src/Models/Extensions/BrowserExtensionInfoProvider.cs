/*
 * Answers extension questions for a whole browser by asking each of its profiles that implements
 * IExtensionInfoProvider; profiles that do not implement it are ignored.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;

namespace TorroVia.Core.Models.Extensions
{
    public class BrowserExtensionInfoProvider : IBrowserExtensionInfoProvider
    {
        private readonly IBrowser _browser;

        public BrowserType BrowserType => _browser.BrowserType;

        public BrowserExtensionInfoProvider(IBrowser browser)
        {
            _browser = browser;
        }


        /// <summary>
        /// With checkForAllProfiles true, every capable profile must report the extension active;
        /// with false, one capable profile is enough. If no profile is capable, the result is false
        /// in both modes; for example, with A active and B not, the result is false when every
        /// profile is required and true otherwise.
        /// </summary>
        public bool IsExtensionActive(string extensionId, bool checkForAllProfiles)
        {
            var active = false;
            foreach (var profile in _browser.GetProfiles())
            {
                if (profile is IExtensionInfoProvider extensionInfoProvider)
                {
                    if (!extensionInfoProvider.IsExtensionActive(extensionId))
                    {
                        // In all-profiles mode, the first negative answer ends the loop at once.
                        if (checkForAllProfiles)
                        {
                            return false;
                        }
                        continue;
                    }

                    active = true;
                }
            }

            return active;
        }

        /// <summary>
        /// Same rule as IsExtensionActive but for installation: with profile A installed and B not,
        /// all-profiles mode gives false and any-profile mode gives true.
        /// </summary>
        public bool IsExtensionInstalled(string extensionId, bool checkForAllProfiles)
        {
            var installed = false;
            foreach (var profile in _browser.GetProfiles())
            {
                if (profile is IExtensionInfoProvider extensionInfoProvider)
                {
                    if (!extensionInfoProvider.IsExtensionInstalled(extensionId))
                    {
                        if (checkForAllProfiles)
                        {
                            return false;
                        }
                        continue;
                    }

                    installed = true;
                }
            }

            return installed;
        }
    }
}
