/*
 * Deletes rows from each profile's Network\Cookies cookies table. GetCookieWhereClause builds the
 * where clause from the comma-separated ProtectedCookieDomains setting, so the host_key values of
 * those domains are excluded.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Cleaning;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;

namespace TorroVia.Chromium.Models.Cleaning
{
    public class ChromiumCookieCleaningStrategy : TableCleaningStrategy
    {
        /// <summary>
        /// This field is static so the static where-clause provider can read it, and each
        /// construction overwrites it.
        /// </summary>
        private static IAppSettings _appSettings;

        private static readonly CleaningTable[] _profileCookieTables = {
            new (file:@"Network\Cookies", table: "cookies", whereClauseProvider: GetCookieWhereClause)
        };

        public ChromiumCookieCleaningStrategy(ChromiumBrowserBase browser, IAbLog log, IAppSettings appSettings) : base(browser, CleaningDataType.Cookies, _profileCookieTables, log)
        {
            _appSettings = appSettings;
        }

        private static string GetCookieWhereClause()
        {
            // When no settings are set, null is passed to the helper as the domain list.
            IEnumerable<string> protectedDomains = _appSettings?.ProtectedCookieDomains.Split(',');
            return CookieHelper.BuildWhereClauseFromExcludedDomains(protectedDomains, "host_key");
        }
    }
}
