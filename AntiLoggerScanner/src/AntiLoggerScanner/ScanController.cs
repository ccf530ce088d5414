using TorroVia.Chrome.Models;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Service;
using TorroVia.Edge.Models;
using TorroVia.Opera.Models;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerDatabase;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static AntiLoggerScanner.Delegates.ScanDelegates;

namespace AntiLoggerScanner
{
    /// <summary>
    /// Controller class for controlling scan processes
    /// </summary>
    public class ScanController
    {
        /// <summary>
        /// Delegate to pass the percentage of the progress bar to subscriptions
        /// </summary>
        public ProgressUpdate UpdateProgress;
        /// <summary>
        /// Delegate to pass the finished-action to subscriptions of the full scan process
        /// </summary>
        public ScanFinished FinishScan;
        /// <summary>
        /// Delegate to pass the finished-action to subscriptions of the scan process of a single process
        /// </summary>
        public ScanFinished FinishSingleScan;
        /// <summary>
        /// Delegate to mock the finding of an entry
        /// </summary>
        public EntryFound FoundEntry;

        /// <summary>
        /// Interface for logging
        /// </summary>
        private readonly IAbLog _log;
        /// <summary>
        /// Class for processing the database
        /// </summary>
        private readonly DatabaseManager _dbManager;
        /// <summary>
        /// Service class for scanning processes
        /// </summary>
        private readonly ScanService _scanService;
        /// <summary>
        /// Service for searching browser extensions
        /// </summary>
        private readonly BrowserExtensionService _browserExtensionService;
        /// <summary>
        /// Cancellation Token source for the scan
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Task for the background
        /// </summary>
        private Task _bgTask;
        /// <summary>
        /// Progress value for the ProcessScanService
        /// </summary>
        private int _scanServiceProgress;
        /// <summary>
        /// Progress value for the BrowserExtensionService
        /// </summary>
        private int _browserExtensionServiceProgress;
        /// <summary>
        /// Value if the ProcessScanService is done
        /// </summary>
        private bool _scanServiceScanning;
        /// <summary>
        /// Value if the BrowserExtensionService is done
        /// </summary>
        private bool _browserExtensionServiceScanning;

        /// <summary>
        /// Value if there is currently a scan in process
        /// </summary>
        public bool IsScanning { get; private set; }
        /// <summary>
        /// List of supported browsers
        /// </summary>
        public IEnumerable<IBrowser> SupportedBrowsers { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log">Interface for logging for this and other classes</param>
        /// <param name="appInfo">Application Information</param>
        /// <param name="whitelist">Whitelist of user</param>
        public ScanController(AppInformation appInfo, IAbLog log, Whitelist whitelist)
        {
            _log = log;
            
            _log?.Info("AppPath: " + ApplicationPathHelper.GetApplicationPath());
            _dbManager = new DatabaseManager(ApplicationPathHelper.GetApplicationPath(), log);
            #region initialize services
            // Both services report to the same callbacks, and each passes its ServiceType so
            // progress and completion can be kept apart.
            _scanService = new ScanService(appInfo, log, whitelist)
            {
                UpdateProgress = this.NotifyProgress,
                FoundEntry = this.NotifyThreat,
                FinishScan = this.FinishedScan,
                FinishSingleScan = this.FinishedSingleScan,
            };
            // Must run before the extension service is built, because SupportedBrowsers is passed
            // into it.
            InitSupportedBrowsers();
            _browserExtensionService = new BrowserExtensionService(log, this.SupportedBrowsers)
            {
                UpdateProgress = this.NotifyProgress,
                FoundEntry = this.NotifyThreat,
                FinishScan = this.FinishedScan
            };
            #endregion
        }

        /// <summary>
        /// Constructor
        /// For testing only, methods with Processes will throw an Exception
        /// </summary>
        /// <param name="log"></param>
        public ScanController(IAbLog log)
        {
            // No services are created here, so only the database lookups work with this
            // constructor.
            _log = log;

            _log?.Info("AppPath:" + ApplicationPathHelper.GetApplicationPath());
            _dbManager = new DatabaseManager(ApplicationPathHelper.GetApplicationPath(), log);
        }

        #region public methods

        /// <summary>
        /// Scan the process list for dangerous processes
        /// </summary>
        /// <param name="scanKeylogger">Scan for keylogger</param>
        /// <param name="scanClipboard">Scan for clipboard tracker</param>
        /// <param name="scanCertificates">Scan for certificate stealer</param>
        public void GetThreats(bool scanKeylogger, bool scanClipboard, bool scanCertificates)
        {
            try
            {
                //if a scan should be called, while one service still waits for their finish-confirmation - just return as we are not done
                if (_scanServiceScanning || _browserExtensionServiceScanning || IsScanning)
                {
                    return;
                }

                IsScanning = true;
                _scanServiceScanning = true;
                _browserExtensionServiceScanning = true;

                _cts = new CancellationTokenSource();
                // The async lambda becomes an async void Action, so _bgTask completes at the first
                // await and does not track the scans themselves. The process scan is awaited fully
                // before the extension scan starts.
                _bgTask = new Task(async () =>
                   {
                       await this._scanService.ScanProcesses(_cts.Token, scanKeylogger, scanClipboard, scanCertificates);
                       // The scan-type flags are not passed on, so the extension scan always uses
                       // its defaults.
                       await this._browserExtensionService.ScanForExtensions(_cts.Token);

                   });
                _bgTask.Start(); 
            }
            catch (Exception ex)
            {
                _log.Error("Error while scanning processes or scanning for extensions", ex);
            }
        }

        /// <summary>
        /// Scan just a single process
        /// </summary>
        /// <param name="process">Process</param>
        /// <param name="scanKeylogger">Scan for Keylogger</param>
        /// <param name="scanClipboard">Scan for clipboard tracker</param>
        /// <param name="scanCertificates">Scan for certificate stealer</param>
        public async Task GetThreat(Process process, bool scanKeylogger, bool scanClipboard, bool scanCertificates)
        {
            await this._scanService.ScanProcess(process, scanKeylogger, scanClipboard, scanCertificates);
        }

        /// <summary>
        /// Cancel the scan from extern
        /// </summary>
        public void CancelScan()
        {
            if (IsScanning)
            {
                try
                {
                    _cts?.Cancel();
                    // Dispose is called on a task that may still be running.
                    _bgTask?.Dispose();
                }
                catch(Exception ex)
                {
                    _log.Error("Error while cancelling the scan", ex);
                }
                finally
                {
                    // Only IsScanning is reset here. The two per-service flags are cleared only
                    // when the services report finishing.
                    IsScanning = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes all supported browsers
        /// </summary>
        private void InitSupportedBrowsers()
        {
            SupportedBrowsers = new List<IBrowser>()
            {
                new ChromeBrowser(this._log),
                new EdgeBrowser(this._log),
                new OperaBrowser(this._log)
            };
        }

        #region delegates
        /// <summary>
        /// A service class notifies, that it's scan method is ready
        /// </summary>
        /// <param name="serviceType">Service</param>
        private void FinishedScan(ServiceType serviceType)
        {
            switch (serviceType)
            {
                //after each service has been finished, set their value in condition variables
                case ServiceType.ProcessScan:
                    // Each service clears its own flag. The overall finish below waits until both
                    // are clear.
                    _scanServiceScanning = false;
                    break;

                case ServiceType.BrowserExtension:
                    _browserExtensionServiceScanning = false;
                    break;
            }

            //if both services are done, then notify the main window that the scan is finished
            if (!_browserExtensionServiceScanning && !_scanServiceScanning)
            {
                IsScanning = false;

                //check if the scan has been cancelled.
                //if it has, just do cleanup and return
                if (_cts.IsCancellationRequested)
                {
                    _cts.Dispose();
                    _log.Info("Scan has been canceled.");
                    return;
                }

                _cts.Dispose();
                FinishScan?.Invoke();
                _log.Info("Scan has been finished.");
            }
        }

        /// <summary>
        /// A service class notifies, that it's scan method is ready
        /// </summary>
        /// <param name="serviceType">Service</param>
        private void FinishedSingleScan(ServiceType serviceType)
        {
            FinishSingleScan?.Invoke();
        }

        /// <summary>
        /// The NotifyThread method from the ScanDelegates.
        /// Is being called when the services find a threat.
        /// </summary>
        /// <param name="entry">ThreatEntry which has been found</param>
        private void NotifyThreat(ThreatEntry entry)
        {
            entry = GetThreatInformation(entry);
            FoundEntry?.Invoke(entry);
        }

        /// <summary>
        /// Method to find information about a given ThreatEntry.
        /// Looks at the local Database.
        /// </summary>
        /// <param name="entry">Entry to get information for</param>
        /// <returns></returns>
        public ThreatEntry GetThreatInformation(ThreatEntry entry)
        {
            if(entry == null)
            {
                return null;
            }

            List<DbServiceInfo> dbInfos = new List<DbServiceInfo>();
            try
            {
                // Extensions are looked up by their id, which is stored in Origin. Processes are
                // looked up by file name plus the directory part of Origin.
                if (entry.Type == ThreatType.Extension)
                    dbInfos = _dbManager.GetServiceFromDatabase(entry.Origin);
                else
                    dbInfos = _dbManager.GetServiceFromDatabase(Path.GetFileName(entry.Path), Path.GetDirectoryName(entry.Origin));

                //copy db infos to the our threat entry
                entry.DbInfos = dbInfos;
            }
            catch (Exception ex)
            {
                // If the lookup throws, dbInfos stays empty and the entry falls back to the
                // no-database path below.
                _log.Error("Not able to access Database!", ex);
            }

            // initialize threat with information from database
            if (dbInfos == null || dbInfos.Count == 0 || dbInfos[0] == null)
            {
                entry = GetThreatInformationWithoutDatabase(entry);
            }
            else if (dbInfos.Count == 1)
            {
                entry = EnrichThreatWithDBInfos(dbInfos[0], entry);
            }
            //leave for the case that we have more than one found instances
            else
            {
                // With several matches, the one whose DefaultPath equals the entry path, ignoring
                // case, is chosen. If none match, the fallback is used.
                DbServiceInfo info = GetValidDbInfo(dbInfos, entry);
                if (info == null)
                {
                    entry = GetThreatInformationWithoutDatabase(entry);
                }
                else
                {
                    entry = EnrichThreatWithDBInfos(info, entry);
                }
            }

            return entry;
        }

        /// <summary>
        /// Notify about progress
        /// </summary>
        /// <param name="serviceType">Service</param>
        /// <param name="percent">Value with the progress</param>
        private void NotifyProgress(ServiceType serviceType, int percent)
        {
            switch (serviceType)
            {
                case ServiceType.ProcessScan:
                    _scanServiceProgress = percent;
                    break;

                case ServiceType.BrowserExtension:
                    _browserExtensionServiceProgress = percent;
                    break;
            }

            // Each service reports 0–100, so the sum is halved. Example: processes 80 and
            // extensions 40 give (80+40)/2 = 60.
            int overallPercent = _scanServiceProgress + _browserExtensionServiceProgress;

            UpdateProgress?.Invoke(overallPercent == 0 ? 0 : overallPercent / 2);
        }

        /// <summary>
        /// Checks if the given found entry is equal to one of the provided database entries.
        /// </summary>
        /// <param name="dbInfos">List of database entries</param>
        /// <param name="entry">ThreatEntry</param>
        /// <returns></returns>
        private DbServiceInfo GetValidDbInfo(List<DbServiceInfo> dbInfos, ThreatEntry entry)
        {
            try
            {
                if (dbInfos.Any(x => String.Equals(x.DefaultPath, entry.Path, StringComparison.OrdinalIgnoreCase)))
                    return dbInfos.First(x => String.Equals(x.DefaultPath, entry.Path, StringComparison.OrdinalIgnoreCase));
                else
                    return null;
            }
            catch (ArgumentNullException ex)
            {
                _log.Warn(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Enriches the ThreatEntry with more information from the Database entry
        /// </summary>
        /// <param name="dbInfo">DbInfo</param>
        /// <param name="entry">ThreatEntry</param>
        private ThreatEntry EnrichThreatWithDBInfos(DbServiceInfo dbInfo, ThreatEntry entry)
        {
            if (!String.IsNullOrWhiteSpace(dbInfo.DescriptionName))
            {
                entry.Name = dbInfo.DescriptionName;
            }

            if (!String.IsNullOrWhiteSpace(dbInfo.Origin))
            {
                // The resource string is used as a format string with the database origin as
                // argument {0}.
                entry.Origin = String.Format((string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Origin"), dbInfo.Origin);
            }

            // The comparison is exact and case-sensitive. Any other value leaves the
            // classification and recommendation as they were.
            if (dbInfo.Classification.Equals("low") || dbInfo.Classification.Equals("none"))
            {
                entry.Classification = ThreatClassification.Safe;
                entry.Recommendation = (string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Ignore");
            }
            else if (dbInfo.Classification.Equals("medium"))
            {
                entry.Classification = ThreatClassification.Block;
                entry.Recommendation = (string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Block");
            }
            else if (dbInfo.Classification.Equals("high"))
            {
                entry.Classification = ThreatClassification.Terminate;
                // High uses the same Block recommendation text as medium. Only the classification
                // differs.
                entry.Recommendation = (string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Block");
            }

            entry.DbInfoSet = true;

            return entry;
        }

        /// <summary>
        /// Method to get dat about a given ThreatEntry that has not been found in our Database
        /// </summary>
        /// <param name="entry">ThreatEntry to locate</param>
        /// <returns></returns>
        private ThreatEntry GetThreatInformationWithoutDatabase(ThreatEntry entry)
        {
            if (entry.Process != null)
            {
                entry.Name = entry.Process.ProcessName;

                // Reading MainModule throws for processes that cannot be accessed; the entry then
                // keeps its description and origin.
                try
                {
                    if (entry.Process.MainModule != null)
                    {
                        entry.Description = entry.Process.MainModule.FileVersionInfo.FileDescription;
                        entry.Origin = entry.Process.MainModule.FileVersionInfo.CompanyName;
                    }
                }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
                {
                    _log?.Info($"Can't read the main module of {entry.Name}: {ex.Message}");
                }
            }

            // An extension reaches this point only because its id is on the local list, so it
            // stays Block even without a database entry.
            if(entry.Type == ThreatType.Extension)
            {
                entry.Classification = ThreatClassification.Block;
                entry.Recommendation = (string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Remove");
            }
            else
            {
                entry.Classification = ThreatClassification.Unknown;
                entry.Recommendation = (string)App.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Unknown");
            }

            entry.DbInfoSet = false;

            return entry;
        }
        #endregion
    }
}
