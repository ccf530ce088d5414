using System.Collections.Generic;
using System.Linq;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;

namespace TorroVia.Core.Service
{
    /// <summary>
    /// Answers whether helper extensions of a type are installed, per browser or on all known
    /// browsers.
    /// </summary>
    public class ExtensionService
    {
        private List<IExtension> _extensions;

        private List<IBrowser> _browsers;

        public ExtensionService(List<IExtension> extensions, List<IBrowser> browsers)
        {
            _extensions = extensions;
            _browsers = browsers;
        }

        public bool IsExtensionInstalled(ExtensionType extensionType, BrowserType browserType)
        {
            // First throws when no extension is registered for this browser and type combination.
            return _extensions.Where(e => e.GetBrowserType().Equals(browserType) && e.GetExtensionType().Equals(extensionType)).First().IsInstalled();
        }

        /// <summary>
        /// True only when every known browser has the extension; an empty browser list gives true.
        /// </summary>
        public bool IsExtensionInstalled(ExtensionType extensionType)
        {
            // for each browser
            foreach (var browser in _browsers)
            {
                // if the extension is not installed on one browser then return false.
                if (!IsExtensionInstalled(extensionType, browser.BrowserType))
                {
                    return false;
                }
            }

            // theoretically now all extensions with given extensionType is installed on all browsers, hence return true
            return true;
        }
    }
}
