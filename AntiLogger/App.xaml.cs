using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AbCommons.Models;
using AbDefault;
using AbDefault.Licensing;
using AbDefault.Model.TrialScreen;
using AbLog.Commons.Interfaces;
using AntiLogger.Helper;
using AntiLogger.Model;
using AntiLogger.Model.Mediator;
using AntiLogger.View.Views;
using AntiLogger.View.Windows;
using AntiLogger.ViewModel.Commands;
using AntiLogger.ViewModel.ViewModels;
using AntiLoggerBackgroundScanner;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;
using AntiLoggerNetwork;
using H.NotifyIcon;

namespace AntiLogger
{
    /// <summary>
    /// Starts the program: identity, log and settings first, then the whitelist, the trial screen
    /// while the copy is not licensed, and last the main window, which stays the application's
    /// MainWindow. It also runs the tray icon with the background scanner and the tracing of
    /// started processes while the background scanner is switched on.
    /// </summary>
    public partial class App : AbstractApplication
    {
        private static readonly TimeSpan BackgroundScanInterval = TimeSpan.FromMinutes(30);
        private const int BalloonTimeout = 8000;

        /// <summary>The open threats of the main window, as it last sent them, and those shown in a balloon since.</summary>
        private List<ThreatEntry> _openThreats = new List<ThreatEntry>();
        private BackgroundScanController _backgroundScanController;
        private ProcessTraceService _processTraceService;

        public static Settings Settings { get; private set; }

        public static TaskbarIcon TrayIcon { get; private set; }

        public static Whitelist Whitelist { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppInformation = new AppInformation { AppId = "AntiLogger", AppName = "AntiLogger", CompanyName = "AntiLogger" };
            Log = new FileLog(Path.Combine(StorageHelper.GetStorageFolder(AppInformation), "antilogger.log"));
            Settings = Settings.Load(AppInformation, Log);
            Whitelist = LoadWhitelist();

            if (!LicenseService.IsLicensed(AppInformation))
            {
                new TrialWindow(new TrialScreenParameter
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Feature1Key = "AntiLogger.Trial.Feature1",
                    Feature2Key = "AntiLogger.Trial.Feature2",
                    Feature3Key = "AntiLogger.Trial.Feature3",
                    Feature4Key = "AntiLogger.Trial.Feature4",
                    Feature5Key = "AntiLogger.Trial.Feature5"
                }).ShowDialog();
            }

            RegisterBackgroundParts();
            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            if (Settings.ActivatedBackgroundScanner)
            {
                Mediator.Instance.NotifyColleagues(MediatorToken.StartTrayApp);
                Mediator.Instance.NotifyColleagues(MediatorToken.StartTracing);
            }
            // Started by the autostart entry, the program stays in the tray.
            if (!(Settings.ActivatedBackgroundScanner && e.Args.Contains("-autorun")))
            {
                MainWindow.Show();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            StopTrayApp(null, null);
            StopTracing(null, null);
            base.OnExit(e);
        }

        /// <summary>
        /// The whitelist from the network controller, kept on this machine for the next start and
        /// for the background parts. Its status notifications are stored, so the notification panel
        /// shows them once it exists.
        /// </summary>
        private static Whitelist LoadWhitelist()
        {
            var networkController = new NetworkController(AppInformation, Log);
            networkController.WhitelistStatusNotification = SendNotification;
            Whitelist whitelist = networkController.GetWhitelist();
            if (whitelist != null)
            {
                WhitelistHelper.SaveLocalWhitelist(whitelist, AppInformation, Log);
            }
            return whitelist;
        }

        private static void SendNotification(Notification notification)
        {
            new NotificationHelper(Log, AppInformation).UpdateNotification(notification);
            Mediator.Instance.NotifyColleagues(MediatorToken.AddNotification, notification);
        }

        private void RegisterBackgroundParts()
        {
            Mediator.Instance.Register(MediatorToken.StartTrayApp, StartTrayApp);
            Mediator.Instance.Register(MediatorToken.StopTrayApp, StopTrayApp);
            Mediator.Instance.Register(MediatorToken.RestartTray, (arg1, arg2) =>
            {
                StopTrayApp(arg1, arg2);
                StartTrayApp(arg1, arg2);
            });
            Mediator.Instance.Register(MediatorToken.StartTracing, StartTracing);
            Mediator.Instance.Register(MediatorToken.StopTracing, StopTracing);
            Mediator.Instance.Register(MediatorToken.SyncListToTray, (threats, arg2) => _openThreats = (List<ThreatEntry>)threats);
            Mediator.Instance.Register(MediatorToken.ShowExternalThreatsBalloon, ShowThreatsBalloon);
        }

        /// <summary>The tray icon, which opens the window, and the periodic background scan.</summary>
        private void StartTrayApp(object arg1, object arg2)
        {
            if (TrayIcon != null)
            {
                return;
            }
            TrayIcon = new TaskbarIcon
            {
                ToolTipText = (string)FindResource("AntiLogger.Title"),
                IconSource = new GeneratedIconSource { Text = "AL", Foreground = Brushes.White, Background = (Brush)FindResource("AccentBrush") },
                LeftClickCommand = new OpenAppCommand(),
                NoLeftClickDelay = true
            };
            TrayIcon.ForceCreate(false);

            _backgroundScanController = new BackgroundScanController(AppInformation, Log, new BackgroundScanConfiguration
            {
                Whitelist = Whitelist,
                ScanInterval = BackgroundScanInterval,
                IncludeLoggers = true,
                IncludeClipboard = true,
                IncludeCertificates = true
            })
            {
                BackgroundScanFinished = BackgroundScanFinished
            };
        }

        private void StopTrayApp(object arg1, object arg2)
        {
            _backgroundScanController?.StopTimer();
            _backgroundScanController = null;
            TrayIcon?.Dispose();
            TrayIcon = null;
        }

        /// <summary>
        /// Threats that are neither ignored, blocked nor already open go to the main window's list
        /// and into the balloon.
        /// </summary>
        private void BackgroundScanFinished(List<ThreatEntry> entries)
        {
            var ignored = new IgnorelistHelper(AppInformation, Log).GetList();
            var blocked = new BlocklistHelper(AppInformation, Log).GetBlockedEntries();
            var known = ignored.Concat(blocked).Concat(_openThreats).Select(x => x.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var newThreats = entries.Where(x => !known.Contains(x.Path)).GroupBy(x => x.Path, StringComparer.OrdinalIgnoreCase).Select(x => x.First()).ToList();
            if (newThreats.Count == 0)
            {
                return;
            }
            newThreats.ForEach(threat => Mediator.Instance.NotifyColleagues(MediatorToken.ReceiveThreat, threat));
            _openThreats.AddRange(newThreats);
            Mediator.Instance.NotifyColleagues(MediatorToken.ShowExternalThreatsBalloon, newThreats);
        }

        private void ShowThreatsBalloon(object threats, object arg2)
        {
            Dispatcher.Invoke(() => TrayIcon?.ShowCustomBalloon(
                new ThreatsBalloonView { DataContext = new ThreatsBalloonViewModel((List<ThreatEntry>)threats) }, PopupAnimation.Slide, BalloonTimeout));
        }

        /// <summary>
        /// Traces started processes: each one goes to the main window to be checked, threats the
        /// trace finds go to its list, and processes that keep restarting become notifications.
        /// </summary>
        private void StartTracing(object arg1, object arg2)
        {
            if (_processTraceService != null)
            {
                return;
            }
            _processTraceService = new ProcessTraceService(Log, AppInformation, ProcessStarted, (sender, e) => { })
            {
                ProcessThreatFound = threat => Mediator.Instance.NotifyColleagues(MediatorToken.ReceiveThreat, threat),
                RaiseProcessBehaviorAwareness = (processName, reason) => SendNotification(new Notification
                {
                    Id = Guid.NewGuid(),
                    Title = processName,
                    Description = reason,
                    Date = DateTime.Now
                })
            };
            _processTraceService.StartTracing();
        }

        private void StopTracing(object arg1, object arg2)
        {
            _processTraceService?.StopTracing();
            _processTraceService = null;
        }

        private static void ProcessStarted(object sender, EventArrivedEventArgs e)
        {
            var process = ProcessHelper.GetProcess(Convert.ToInt32(e.NewEvent.Properties["ProcessID"].Value), Log);
            Mediator.Instance.NotifyColleagues(MediatorToken.ReceiveProcess, process);
        }
    }
}
