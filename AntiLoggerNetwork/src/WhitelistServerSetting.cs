using System;

namespace AntiLoggerNetwork
{
    /// <summary>
    /// The setting ANTILOGGER_WHITELIST_SERVER (a base address) points the whitelist addresses at
    /// another server; without it the fixed addresses are used.
    /// </summary>
    internal static class WhitelistServerSetting
    {
        internal const string VariableName = "ANTILOGGER_WHITELIST_SERVER";

        /// <summary>The address's file name on the set server, or the address itself.</summary>
        internal static string Resolve(string defaultUrl)
        {
            string server = Environment.GetEnvironmentVariable(VariableName);
            if (string.IsNullOrWhiteSpace(server))
            {
                return defaultUrl;
            }
            return new Uri(new Uri(server.TrimEnd('/') + "/"), new Uri(defaultUrl).Segments[^1]).ToString();
        }
    }
}
