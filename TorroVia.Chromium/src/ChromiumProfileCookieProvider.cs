/*
 * Points the shared SQLite cookie reader at a profile's Network\Cookies database, reading the
 * cookies table with host_key as its host column.
 */
using TorroVia.Core.Models.Cookies;
using AbLog.Commons.Interfaces;
using System.IO;

namespace TorroVia.Chromium.Models
{
    public class ChromiumProfileCookieProvider : SqliteBasedProfileCookieProvider
    {
        public ChromiumProfileCookieProvider(string profilePath, IAbLog log) :
            base(
                Path.Combine(profilePath, @"Network\Cookies"),
                "cookies",
                new ColumnNames
                {
                    Host = "host_key"
                },
                 log)
        { }
    }
}
