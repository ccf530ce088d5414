/*
 * Stores cookie deletion counts per browser, once keyed by domain and once keyed by a date string;
 * the constructor sets both outer dictionaries to empty ones so they are not null.
 */
using TorroVia.Core.Enums;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TorroVia.Core.Models.Storage
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Purpose is Json deserialization")]
    public class CookieStatisticsStorage
    {
        public Dictionary<BrowserType, Dictionary<string, int>> CookieDeletionCountByDomain { get; set; }
        public Dictionary<BrowserType, Dictionary<string, int>> CookieDeletionCountByDate { get; set; }

        public CookieStatisticsStorage()
        {
            CookieDeletionCountByDomain = new Dictionary<BrowserType, Dictionary<string, int>>();
            CookieDeletionCountByDate = new Dictionary<BrowserType, Dictionary<string, int>>();
        }
    }
}
