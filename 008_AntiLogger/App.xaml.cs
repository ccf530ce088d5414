using System.IO;
using System.Windows;
using AbCommons.Models;
using AbDefault;
using AbDefault.Licensing;
using AbDefault.Model.TrialScreen;
using AbLog.Commons.Interfaces;
using AntiLogger.Helper;
using AntiLogger.Model;
using AntiLogger.Model.Mediator;
using AntiLogger.View.Windows;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;
using AntiLoggerNetwork;
using H.NotifyIcon;

namespace AntiLogger
{
    /// <summary>
    /// Starts the program: identity, log and settings first, then the whitelist, the trial screen
    /// while the copy is not licensed, and last the main window, which stays the application's
    /// MainWindow.
    /// </summary>
    public partial class App : AbstractApplication
    {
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

            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        /// <summary>
        /// The whitelist from the network controller, kept on this machine for the next start and
        /// for the background parts. Its status notifications are stored, so the notification panel
        /// shows them once it exists.
        /// </summary>
        private static Whitelist LoadWhitelist()
        {
            var networkController = new NetworkController(AppInformation, Log);
            networkController.WhitelistStatusNotification = notification =>
            {
                new NotificationHelper(Log, AppInformation).UpdateNotification(notification);
                Mediator.Instance.NotifyColleagues(MediatorToken.AddNotification, notification);
            };
            Whitelist whitelist = networkController.GetWhitelist();
            if (whitelist != null)
            {
                WhitelistHelper.SaveLocalWhitelist(whitelist, AppInformation, Log);
            }
            return whitelist;
        }
    }
}
