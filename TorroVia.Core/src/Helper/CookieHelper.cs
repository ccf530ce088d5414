/*
 * Turns cookie host names into domains cut to a chosen number of labels, and builds a SQL filter
 * that leaves chosen domains out. GetDistinctDomains feeds a provider's hosts through
 * GetDomainsFromHosts, whose output can in turn be passed to BuildWhereClauseFromExcludedDomains.
 */
using System;
using System.Collections.Generic;
using TorroVia.Core.Interfaces;
using System.Linq;

namespace TorroVia.Core.Helper
{
    public static class CookieHelper
    {
        /// <summary>
        /// These endings are matched against the last three characters of a host; a match means one
        /// more label is kept in the domain.
        /// </summary>
        private static string[] _knownCcSLDs = { ".at", ".au", ".br", ".es", ".fr", ".hu", ".il", ".in", ".jp", ".kr", ".lk", ".nz", ".pk", ".ru", ".th", ".tr", ".tt", ".ua", ".uk", ".us", ".za", ".zm" };
		public static IEnumerable<string> GetDistinctDomains(this ICookieInformationProvider cookieProvider, int level = 1)
		{
			return GetDomainsFromHosts(cookieProvider.GetDistinctHosts(), true, level);
		}
		public static IEnumerable<string> GetDomainsFromHosts(IEnumerable<string> hosts, bool distinctResults = true, int level = 1)
		{
			List<string> result = new List<string>();
			foreach (string hostColumnValue in hosts.Where(h => !String.IsNullOrWhiteSpace(h)))
			{
				// For example, "shop.example.co.uk" ends in ".uk", so with level 1 LastIndexOfNth
				// is asked for count 3 instead of 2.
				var subLevelCount = _knownCcSLDs.Contains(StringHelper.Right(hostColumnValue, 3)) ? 2 : 1;
				var lastDotPos = StringHelper.LastIndexOfNth(hostColumnValue, '.', level + subLevelCount);
				var domain = lastDotPos >= 0 ? hostColumnValue.Substring(lastDotPos + 1) : hostColumnValue;
				// Trimming dots drops the leading dot of cookie hosts such as ".example.com" when
				// the whole host is kept.
				domain = domain.Trim('.');
				
				if (!String.IsNullOrWhiteSpace(domain))
				{
                    result.Add(domain);    
                }
			}

			if (distinctResults)
			{
				// Distinct results are also sorted alphabetically; otherwise duplicates and input
				// order stay.
				return result.Distinct().OrderBy(x => x);
			}
			return result;
		}

		public static string BuildWhereClauseFromExcludedDomains(IEnumerable<string> excludedDomains, string hostColumnName)
		{
			if (excludedDomains != null && excludedDomains.Any())
			{
				var regexedDomains = excludedDomains.Select(domain => "\\b(?<!-)" + domain.Replace(".", "\\.") + "$");
				// Double quotes are doubled because the pattern sits inside a double-quoted SQL
				// string literal.
				var regex = string.Join("|", regexedDomains).Replace("\"", "\"\"");
				return $"{hostColumnName} NOT REGEXP \"{regex}\"";
			}
			// Null or empty input yields null, meaning no filter at all.
			return null;
		}
	}
}
