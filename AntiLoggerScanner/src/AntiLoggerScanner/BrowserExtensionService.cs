using TorroVia.Core.Interfaces;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static AntiLoggerScanner.Delegates.ScanDelegates;

namespace AntiLoggerScanner
{
    /// <summary>
    /// Class for finding browser extensions
    /// </summary>
    internal class BrowserExtensionService
    {
        /// <summary>
        /// Type of this ServiceType
        /// </summary>
        private const ServiceType _serviceType = ServiceType.BrowserExtension;
        /// <summary>
        /// Name of the file containing the information about browser extensions
        /// </summary>
        private const string _extensionFileName = "Extensions.json";
        /// <summary>
        /// AbLog interface
        /// </summary>
        private readonly IAbLog _log;
        /// <summary>
        /// Dispatcher to call methods on the main-thread
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Supported browsers
        /// </summary>
        private readonly IEnumerable<IBrowser> _supportedBrowsers;
        /// <summary>
        /// List of extension ids
        /// </summary>
        private readonly IEnumerable<string> _extensionIds;
        /// <summary>
        /// Delegate to notify the controller whether a given extension is threat
        /// </summary>
        public ProgressUpdateInternally UpdateProgress;
        /// <summary>
        /// Delegate to notify the controller whether the search for browser extensions has finished
        /// </summary>
        public ScanFinishedInternally FinishScan;
        /// <summary>
        /// Delegate to mock the finding of an entry
        /// </summary>
        public EntryFound FoundEntry;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log">The log class</param>
        /// <param name="supportedBrowsers">The supported browsers</param>
        internal BrowserExtensionService(IAbLog log, IEnumerable<IBrowser> supportedBrowsers)
        {
            // The browsers are kept as given. Only the installed ones are picked per scan.
            _log = log;
            _supportedBrowsers = supportedBrowsers;
            // Captures the dispatcher of the constructing thread, so this service must be built on
            // the UI thread for FoundEntry to run there.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // Loaded once at construction. If loading fails this is null and no extension is ever
            // reported.
            _extensionIds = InitExtensionIDs();
        }

        /// <summary>
        /// Scans all installed browsers for extensions.
        /// </summary>
        /// <param name="scanKeylogger">Scan for keylogger extensions</param>
        /// <param name="scanClipboard">Scan for clipboard trackers extensions</param>
        /// <param name="scanCertificates">Scan for certificate stealer extensions</param>
        /// <param name="token">Cancellation Token</param>
        internal async Task ScanForExtensions(CancellationToken token, bool scanKeylogger = true, bool scanClipboard = true, bool scanCertificates = true)
        {
            // Set once the scan has reported finishing, so an error after that is not reported
            // again.
            bool finished = false;
            void Finish()
            {
                finished = true;
                FinishScan(_serviceType);
            }

            try
            {
                // The scan runs on a pool thread. Exceptions from inside it are caught below,
                // logged and reported as a finished scan rather than rethrown.
                await Task.Run(() =>
                    {
                        _log?.Info("Start scanning for extensions...");

                        List<ThreatEntry> entries = new List<ThreatEntry>();

                        // This is a lazy query, so each later Count() re-runs IsInstalled on every
                        // browser.
                        IEnumerable<IBrowser> browsers = _supportedBrowsers.Where(x => x.IsInstalled());
                        int i = 0;

                        //iterate through all installed browsers to check for extensions installed
                        foreach (IBrowser browser in browsers)
                        {
                            // Counted before the cancel check, so i is the 1-based index of the
                            // browser being scanned and is used for the progress below.
                            i++;

                            if (token.IsCancellationRequested)
                            {
                                // A cancelled scan reports finishing too, so the controller's
                                // "extension scan running" flag is cleared.
                                Finish();
                                return;
                            }

                            //iterate through all installed profiles on a browser
                            foreach (IProfile profile in browser.GetProfiles())
                            {
                                if (token.IsCancellationRequested)
                                {
                                    Finish();
                                    return;
                                }

                                //check for installed extensions for threats
                                IEnumerable<string> exts = profile.ExtensionInfoProvider.GetInstalledExtensions();
                                // A null list from a profile is treated as no extensions.
                                if (exts != null)
                                {
                                    foreach (string threat in exts.Where(x => IsMaliciousExtension(x)))
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            Finish();
                                            return;
                                        }

                                        ThreatEntry entry = new ThreatEntry()
                                        {
                                            Type = ThreatType.Extension,
                                            Name = profile.ExtensionInfoProvider.GetExtensionName(threat),
                                            Path = profile.FullPath,
                                            Origin = threat,
                                            BrowserType = browser.BrowserType,
                                            Classification = ThreatClassification.Block,
                                            Recommendation = (string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Remove"),
                                            Status = ThreatStatus.New
                                        };
                                        entries.Add(entry);

                                        // Blocks until the UI thread has handled the entry, so
                                        // entries reach the listener in the order they are found.
                                        _dispatcher.Invoke(() =>
                                            {
                                                FoundEntry?.Invoke(entry);
                                            });
                                    }
                                }
                            }

                            if (UpdateProgress != null && !token.IsCancellationRequested)
                            {
                                // Progress after each browser. Example: with 3 installed browsers,
                                // after the 2nd it is (100/3)*2 = 66.67, floored to 66.
                                double percent = (100.0 / browsers.Count()) * i;
                                UpdateProgress(_serviceType, (int)Math.Floor(percent));
                            }
                        }

                        //call finish method from delegate
                        Finish();
                    });
            }
            catch(Exception ex)
            {
                // A scan that fails before it reports finishing reports it here, so the controller
                // does not wait for it.
                _log?.Error("Error while scanning extensions", ex);
                if (!finished)
                {
                    FinishScan(_serviceType);
                }
            }
        }

        /// <summary>
        /// Loads all malicious extension ids from the resource file
        /// </summary>
        /// <returns>List of string</returns>
        private IEnumerable<string> InitExtensionIDs()
        {
            try
            {
                _log?.Info("Initializing Extension IDs");
                // Expects a JSON array of extension id strings in Assets under the application
                // path.
                return SerializationHelper.JsonDeserializeFromFile<IEnumerable<string>>(Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets", _extensionFileName));
            }
            catch (Exception ex)
            {
                _log?.Error("Error while initializing Extension IDs", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns whether a given id is a known threat
        /// </summary>
        /// <param name="extensionID">Extension Id</param>
        /// <returns></returns>
        private bool IsMaliciousExtension(string extensionID)
        {
            // The match is exact and case-sensitive.
            return this._extensionIds != null && this._extensionIds.Contains(extensionID);
        }
    }
}
