// Stand-in for the maker's commons library (AbCommons): connectivity and HTTP posts over HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace AbCommons.Helper
{
    public static class InternetHelper
    {
        /// <summary>True while a network interface other than loopback is up.</summary>
        public static bool IsOnline => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>Posts the form fields and returns the response body; any failure is thrown as a WebException.</summary>
        public static async Task<string> PostRequest(string url, Dictionary<string, string> postData, int timeoutMs)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeoutMs) })
                using (var content = new FormUrlEncodedContent(postData))
                using (var response = await client.PostAsync(url, content))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new WebException(e.Message, e);
            }
        }
    }
}
