/*
 * Supplies the application with a whitelist of process names and sends proposals for new names to
 * a server. GetWhitelist loads the locally stored list through WhitelistHelper and keeps it if it
 * is under ten hours old. Otherwise it asks WhitelistService for a fresh download and falls back
 * to the local copy when the download is empty or throws. Outcomes the user should see are raised
 * through the WhitelistStatusNotification delegate. Their titles and texts are looked up from the
 * WPF application resources, so a subscriber must be attached before GetWhitelist runs to receive
 * them.
 */
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;

using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;

namespace AntiLoggerNetwork
{
    public delegate void WhitelistNotification(Notification notification);

    public class NetworkController
    {
        #region Fields

        /// <summary>
        /// Proposal endpoint. It is not used directly but is passed through
        /// WhitelistServerSetting.Resolve before each post.
        /// </summary>
        private const string _whitelistProposalUrl = "https://whitelist-api.example/ping.php";
        private readonly IAbLog _log;
        private readonly AppInformation _appInfo;
        private readonly WhitelistService _whitelistService;

        /// <summary>
        /// A public delegate field rather than an event. Each invocation uses a null-conditional
        /// call, so nothing is raised while no handler is assigned. Building a notification reads
        /// Application.Current, which needs a running WPF application.
        /// </summary>
        public WhitelistNotification WhitelistStatusNotification;
        #endregion Fields
        #region Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NetworkController" /> class.
        /// </summary>
        /// <param name="appInfo">For retrieving data for the user agent and path.</param>
        /// <param name="log">IAbLog instance to log logs.</param>
        public NetworkController(AppInformation appInfo, IAbLog log)
        {
            _log = log;
            _appInfo = appInfo;
            _whitelistService = new WhitelistService(log);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        ///     Gets the whitelist, using the local one while it is recent and downloading the current one otherwise.
        /// </summary>
        /// <returns>Returns the whitelist. If the download yields no entries, the local whitelist is returned, which may be null.</returns>
        public Whitelist GetWhitelist()
        {
            Whitelist localWhitelist = null;
            try
            {
                // Any exception while loading is treated as a corrupt file. It leaves
                // localWhitelist null, so the method goes on to download.
                localWhitelist = WhitelistHelper.LoadLocalWhitelist(_appInfo, _log);
            }
            catch (Exception ex)
            {
                _log?.Error("Local whitelist seems to be corrupt and cannot be deserialized. Proceed by downloading the current one.", ex);
            }

            if (localWhitelist != null)
            {
                // Ten-hour freshness window. A list updated six hours ago is returned here without
                // any network access, while one updated eleven hours ago falls through to a
                // download.
                if ((DateTime.Now - localWhitelist.LastUpdate).TotalHours < 10d)
                {
                    _log?.Info("Local Whitelist is up-to-date.");
                    return localWhitelist;
                }
            }

            // LastUpdate is stamped before the download starts, so a returned downloaded list
            // counts as fresh for the following ten hours.
            var downloadedWhitelist = new Whitelist { LastUpdate = DateTime.Now };
            try
            {
                downloadedWhitelist.Entries = _whitelistService.GetWhitelist();

                // The download is null or empty and there is no local list. The 'Unknown'
                // notification is raised and null is returned to the caller.
                if (downloadedWhitelist.Entries == null || downloadedWhitelist.Entries.Count == 0)
                {
                    if (localWhitelist == null)
                    {
                        _log?.Info("Whitelist could not be updated!");
                        WhitelistStatusNotification?.Invoke(new Notification { Id = Guid.NewGuid(), Title = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Download.Unknown.Title"), Description = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Download.Unknown.Description"), Date = DateTime.Now, IsRead = false });
                        _log?.Info("Downloaded Whitelist has no content. Local Whitelist will be used instead.");
                        return localWhitelist;
                    }
                }

                // This block is reached with an empty download only when a local list exists,
                // because the previous block already returned for the no-local case. The 'Failed'
                // notification is raised and the older local list is kept.
                if (downloadedWhitelist.Entries == null || downloadedWhitelist.Entries.Count == 0)
                {
                    if (localWhitelist != null)
                    {
                        _log?.Info("Whitelist could not be updated!");
                        WhitelistStatusNotification?.Invoke(new Notification { Id = Guid.NewGuid(), Title = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Download.Failed.Title"), Description = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Download.Failed.Description"), Date = DateTime.Now, IsRead = false });
                        _log?.Info("Downloaded Whitelist has no content. Local Whitelist will be used instead.");
                        return localWhitelist;
                    }
                }

                // By this point the download has entries. Change is judged by entry count alone: a
                // local list of 120 and a download of 125 raise the 'Update' notification, while
                // equal counts raise nothing but still return the downloaded list.
                if (localWhitelist != null && downloadedWhitelist.Entries != null && localWhitelist.Entries.Count != downloadedWhitelist.Entries.Count)
                {
                    _log?.Info("Whitelist has been updated!");
                    WhitelistStatusNotification?.Invoke(new Notification { Id = Guid.NewGuid(), Title = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Update.Title"), Description = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Update.Description"), Date = DateTime.Now, IsRead = false });
                }
                else if (localWhitelist == null && downloadedWhitelist.Entries != null && downloadedWhitelist.Entries.Count > 0)
                {
                    _log?.Info("Whitelist has been downloaded!");
                    WhitelistStatusNotification?.Invoke(new Notification { Id = Guid.NewGuid(), Title = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Download.Title"), Description = (string)Application.Current.FindResource("AntiLoggerNetwork.Whitelist.Notification.Download.Description"), Date = DateTime.Now, IsRead = false });
                }

                return downloadedWhitelist;
            }
            catch (Exception ex)
            {
                // Exceptions from the service, from deserialization or from resource lookups land
                // here. The local file is then loaded a second time, outside any try block.
                _log?.Error("Not able to download Whitelist.", ex);
                return WhitelistHelper.LoadLocalWhitelist(_appInfo, _log);
            }
        }

        /// <summary>
        /// Posts one process name under the form key "file", and is skipped with a warning when
        /// offline. Because it is async void, callers cannot await it. Only WebException is caught
        /// and logged, and the server reply is written to the log and nowhere else.
        /// </summary>
        public async void ProposeWhitelistEntry(string processName)
        {
            if (InternetHelper.IsOnline)
            {
                Dictionary<string, string> postData = new Dictionary<string, string> { { "file", processName } };
                try
                {
                    // 15000 is handed to PostRequest as its third argument. The URL is resolved
                    // through WhitelistServerSetting, the same way as on the download path.
                    var response = await InternetHelper.PostRequest(WhitelistServerSetting.Resolve(_whitelistProposalUrl), postData, 15000);
                    _log?.Info(processName + " was successfully proposed to the whitelist");
                    _log?.Info("Server Response: " + response);
                }
                catch (WebException wex)
                {
                    _log?.Error("Not able to propose whitelistentry.", wex);
                }
            }
            else
            {
                _log?.Warn("Not able to propose " + processName + " for the whitelist, because no internet connection is available.");
            }
        }

        #endregion Public Methods
    }
}
