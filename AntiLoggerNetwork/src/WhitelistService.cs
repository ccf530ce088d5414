/*
 * Downloads the whitelist JSON with WebClient and turns it into a list of strings for
 * NetworkController. It returns null when offline, when the request fails with a WebException, or
 * when the body is blank. Other exceptions, including parse errors, are left to the caller.
 */
using AbCommons.Helper;

using AbLog.Commons.Interfaces;

using System.Collections.Generic;
using System.Net;

namespace AntiLoggerNetwork
{
    internal class WhitelistService
    {
        private const string _filename = "whitelist.json";

        private const string _whitelistUrl = "https://whitelist-api.example/whitelist.json";
        private readonly IAbLog _log;

        internal WhitelistService(IAbLog log)
        {
            _log = log;
        }

        internal List<string> GetWhitelist()
        {
            if (!InternetHelper.IsOnline)
            {
                _log?.Warn("No internet connection available. Download of AntiLogger Whitelist is not possible.");
                return null;
            }

            List<string> result = null;
            string downloadString = null;
            try
            {
                using (var webClient = new WebClient())
                {
                    // The request is sent with the current user's default credentials and the
                    // system default proxy.
                    webClient.Credentials = CredentialCache.DefaultCredentials;
                    webClient.Proxy = WebRequest.DefaultWebProxy;
                    downloadString = webClient.DownloadString(WhitelistServerSetting.Resolve(_whitelistUrl));
                }
            }
            catch (WebException ex)
            {
                // Only a ProtocolError carries an HTTP response, and its status code is logged
                // when that response is an HttpWebResponse. Other statuses, such as timeouts or
                // name resolution failures, have no code to report.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        _log?.Error("Could not download AntiLogger Whitelist!", ex);
                        _log?.Error("HTTP Status Code: " + (int)response.StatusCode);
                    }
                    else
                    {
                        _log?.Error("No HTTP Status Code Available");
                        _log?.Error("Could not download AntiLogger Whitelist!", ex);
                    }
                }
                else
                {
                    _log?.Error("No HTTP Status Code Available");
                    _log?.Error("Could not download AntiLogger Whitelist!" + ex);
                }
                // Every WebException ends in null, which NetworkController treats the same as an
                // empty download.
                return null;
            }

            // A whitespace-only body is never deserialized. The JSON must be an array of strings,
            // and a parse exception propagates to the caller.
            if (!string.IsNullOrWhiteSpace(downloadString))
            {
                result = SerializationHelper.JsonDeserializeFromString<List<string>>(downloadString);
            }
            else
            {
                _log?.Error("whitelist is null or empty");
            }
            return result;
        }
    }
}
