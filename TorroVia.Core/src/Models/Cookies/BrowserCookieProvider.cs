/*
 * Merges the distinct cookie hosts of all browser profiles into one list, asking each profile's
 * own provider. A profile whose provider throws is logged and skipped, so the result holds
 * whatever the other profiles returned. Cookies itself always yields an empty sequence.
 */
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroVia.Core.Models.Cookies
{
    public class BrowserCookieProvider : ICookieInformationProvider
    {
        private readonly IBrowser _browser;
        private readonly IAbLog _log;

        public BrowserCookieProvider(IBrowser browser, IAbLog log)
        {
            _browser = browser;
            _log = log;
        }

        public IEnumerable<ICookieInformation> Cookies => Array.Empty<ICookieInformation>();

        public IEnumerable<string> GetDistinctHosts()
        {
            var domains = new List<string>();
            foreach (var profile in _browser.GetProfiles())
            {
                IEnumerable<string> profileDomains = Array.Empty<string>();
                try
                {
                    // The Where filter is lazy and is checked against domains each time Any and
                    // AddRange enumerate it, so a host already collected from an earlier profile
                    // is not added again.
                    profileDomains = profile.CookieProvider.GetDistinctHosts().Where(s => !domains.Contains(s));
                    if (profileDomains.Any())
                    {
                        domains.AddRange(profileDomains);
                    }
                }
                catch (Exception e)
                {
                    _log?.Error($"Error accessing cookie domains for {_browser.BrowserType}-profile '{profile.Name}'", e);
                }
            }
            return domains;
        }
    }
}
