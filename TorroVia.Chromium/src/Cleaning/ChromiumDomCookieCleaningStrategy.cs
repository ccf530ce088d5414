using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Models.Cleaning;
using AbLog.Commons.Interfaces;

namespace TorroVia.Chromium.Models.Cleaning
{
    /// <summary>
    /// Clears each profile's Local Storage folder.
    /// </summary>
    public class ChromiumDomCookieCleaningStrategy : FolderCleaningStrategy
    {
        #region File/ Folder Data

        // The DomCookies are "both session and persistent client-side Storages typically designed to store larger amounts of session data. Added in Chrome 4.0."
        // https://en.wikipedia.org/wiki/Document_Object_Model#Page_loading
        private static readonly FolderStrategy[] _folders = {
                    new (name: "Local Storage")
            };

        #endregion File/ Folder Data

        public ChromiumDomCookieCleaningStrategy(ChromiumBrowserBase browser, IAbLog log) :
            base(browser, CleaningDataType.DomCookie, _folders, log)
        { }
    }
}
