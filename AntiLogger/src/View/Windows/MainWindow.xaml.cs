/*
 * Hosts the main window; after InitializeComponent the constructor registers handlers for mediator
 * tokens on the Mediator singleton, hooks MainViewModel.ViewChanged, shows the threat list page
 * and queues the loading animation. Other views reach the window through mediator tokens, and most
 * handlers here either start a storyboard from the window resources or forward another token. The
 * two notification popups get a Notification data context whose RelayCommands send close tokens
 * that come back into handlers registered here. Page changes build a new UserControl and view
 * model, carrying over the threat of the page being left. Once loaded, the window may enable blur
 * and then starts a threat scan.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbDefault;
using AntiLogger.Helper;
using AntiLogger.ViewModel.ViewModels;
using AntiLoggerGlobal.Models;
using LottieSharp;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace AntiLogger.View.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// P/Invoke into user32; the data structure passed by reference points at an unmanaged
        /// accent policy block built in EnableBlur.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref BlurSettings.WindowCompositionAttributeData data);

        /// <summary>
        /// Copies a blur-behind AccentPolicy into unmanaged memory, wraps the pointer in a
        /// WCA_ACCENT_POLICY attribute record and applies it to this window's HWND; called from
        /// Window_Loaded, where the window handle already exists.
        /// </summary>
        internal void EnableBlur()
        {
            WindowInteropHelper windowHelper = new WindowInteropHelper(this);

            BlurSettings.AccentPolicy accent = new BlurSettings.AccentPolicy()
            {
                AccentState = BlurSettings.AccentState.ACCENT_ENABLE_BLURBEHIND,
            };

            // The marshalled size is used both for the allocation and as SizeOfData, so the two
            // always agree.
            int accentStructSize = Marshal.SizeOf(accent);

            IntPtr accentPtr = Marshal.AllocHGlobal(accentStructSize);
            // fDeleteOld is false because the freshly allocated block holds no earlier structure
            // to release.
            Marshal.StructureToPtr(accent, accentPtr, false);

            BlurSettings.WindowCompositionAttributeData data = new BlurSettings.WindowCompositionAttributeData()
            {
                Attribute = BlurSettings.WindowCompositionAttribute.WCA_ACCENT_POLICY,
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            SetWindowCompositionAttribute(windowHelper.Handle, ref data);
            // The block is allocated anew on each call and released as soon as the call returns.
            Marshal.FreeHGlobal(accentPtr);
        }

        private AntiLogger.Model.Mediator.IMediator mediator;

        public MainWindow()
        {
            InitializeComponent();
            this.mediator = AntiLogger.Model.Mediator.Mediator.Instance;
            // Turns on LottieSharp trace logging before the loading animation is played.
            LottieLog.TraceEnabled = true;

            ((Storyboard)FindResource("ToggleHintAnimation")).Completed += ChangeHint;
            ((Storyboard)FindResource("ToggleHintAnimation")).Begin();

            // Each token maps to a handler taking two object arguments; FAQView's
            // FetchDownTitlePanel and ResetTitlePanel messages, for example, end up in
            // FetchDownPanel and ResetTitlePanel below.
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.ShowApp, ShowApp);
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.ExpandNotificationBarControl, ExpandNotificationPanel);
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.MinimizeNotificationBarControl, MinimizeNotificationPanel);
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.FetchDownTitlePanel, FetchDownPanel);
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.ResetTitlePanel, ResetTitlePanel);

            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.ShowSafetyQuery, ShowSafetyQuery);
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.CloseSafetyQuery, CloseSafetyQuery);

            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.ShowExtendedNotification, ShowExtendedNotification);
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.CloseExtendedNotification, CloseExtendedNotification);

            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.StopLoadingAnimation, StopLoadingAnimation);

            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.ShowDeleteAllNotificationsPopup, ShowDeleteAllNotificationsPopup);
            // The popup commands send CloseDeleteAllNotificationsPopup and
            // CloseExtendedNotification through the mediator, and the handlers registered here are
            // what actually play the closing storyboards.
            AntiLogger.Model.Mediator.Mediator.Instance.Register(AntiLogger.Model.Mediator.MediatorToken.CloseDeleteAllNotificationsPopup, CloseDeleteAllNotifications);


            ((MainViewModel)this.DataContext).ViewChanged += MainViewModel_ViewChanged;
            // The first page is shown directly, without going through ViewChanged, so it gets
            // whatever data context ThreatlistView sets up itself.
            PageSwitcher.ShowPage(new Views.ThreatlistView());

            StartLoadingAnimation();
        }

        /// <summary>
        /// Work is queued with BeginInvoke, so it runs on the dispatcher after the constructor has
        /// returned; any running animation is paused before the file name is swapped and playback
        /// starts.
        /// </summary>
        public void StartLoadingAnimation()
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                LoadingAnimation.PauseAnimation();

                // The radar animation is loaded from the Assets folder under the application path
                // returned by ApplicationPathHelper.
                LoadingAnimation.FileName = Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets/Animations/1666-radar.json");
                LoadingAnimation.PlayAnimation();
            }));
        }

        /// <summary>
        /// Runs whenever the StopLoadingAnimation token is sent; the work is queued onto the
        /// dispatcher so the control is touched on its own thread. The animation control is
        /// disposed rather than paused, which ends the loading screen.
        /// </summary>
        public void StopLoadingAnimation(object arg1, object arg2)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                LoadingAnimation.CancelAnimation();
                LoadingAnimation.Dispose();

                LoadingPanel.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// A new Notification is built for each opening, with translated title and description and
        /// commands bound to close and delete-all.
        /// </summary>
        private void ShowDeleteAllNotificationsPopup(object arg1, object arg2)
        {
            Notification notification = new Notification()
            {
                Title = AbstractApplication.Language.GetTranslation("AntiLogger.Notifications.RemoveAll.Title"),
                Description = AbstractApplication.Language.GetTranslation("AntiLogger.Notifications.RemoveAll.Description"),
            };
            notification.ActionCommand = new RelayCommand(CloseDeleteAllNotificationsPopup);
            // DeleteAllNotifications casts its command parameter to Notification, while the close
            // command ignores its parameter and sends the popup's DataContext instead.
            notification.DeleteCommand = new RelayCommand(DeleteAllNotifications);
            this.DeleteAllNotificationsPopup.DataContext = notification;

            ((Storyboard)Application.Current.MainWindow.Resources["ShowDeleteAllNotificationsPopup"]).Begin();
        }

        private void CloseDeleteAllNotificationsPopup(object obj)
        {
            // Closing is routed through the mediator, so CloseDeleteAllNotifications and any other
            // colleague registered for the token all see it.
            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.CloseDeleteAllNotificationsPopup, this.DeleteAllNotificationsPopup.DataContext);
        }

        private void CloseDeleteAllNotifications(object arg1, object arg2)
        {
            ((Storyboard)Application.Current.MainWindow.Resources["CloseDeleteAllNotificationsPopup"]).Begin();
        }

        /// <summary>
        /// remove all notifications from App
        /// </summary>
        private void DeleteAllNotifications(object obj)
        {
            // Stored notifications are removed first; then the popup is closed, colleagues clear
            // their lists, the counter is refreshed and the notification bar minimized, in that
            // order. A non-Notification parameter throws InvalidCastException at the cast below.
            NotificationHelper helper = new NotificationHelper(AbstractApplication.Log, AbstractApplication.AppInformation);
            helper.RemoveAllNotifications();

            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.CloseDeleteAllNotificationsPopup, (Notification)obj);

            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.RemoveAllNotifications);

            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.UpdateNotificationCounter);
            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.MinimizeNotificationBar);
        }

        private void ShowExtendedNotification(object arg1, object arg2)
        {
            // The check uses exact type equality, so subclasses of Notification are rejected as
            // well.
            if (arg1.GetType() != typeof(Notification))
            {
                throw new ArgumentNullException("SafetyQuery is not set");
            }
            Notification notification = (Notification)arg1;
            // The commands of the passed notification are replaced, so the object itself becomes
            // the popup's data context.
            notification.ActionCommand = new RelayCommand(CloseExtendedNotificationPopup);
            notification.DeleteCommand = new RelayCommand(DeleteNotification);
            this.ExtendedNotificationPopup.DataContext = notification;

            ((Storyboard)Application.Current.MainWindow.Resources["ShowExtendedNotification"]).Begin();
        }

        private void CloseExtendedNotificationPopup(object obj)
        {
            // The handler for this token casts arg1 to Notification, so the popup's DataContext
            // has to be one.
            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.CloseExtendedNotification, this.ExtendedNotificationPopup.DataContext);
        }

        /// <summary>
        /// Deleting also sends CloseExtendedNotification with the same object, so
        /// UnmarkNotification fires for it before RemoveNotification.
        /// </summary>
        private void DeleteNotification(object obj)
        {
            NotificationHelper helper = new NotificationHelper(AbstractApplication.Log, AbstractApplication.AppInformation);
            helper.RemoveNotification((Notification)obj);

            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.CloseExtendedNotification, obj);

            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.RemoveNotification, obj);
        }

        private void CloseExtendedNotification(object arg1, object arg2)
        {
            // Colleagues are told to unmark the notification before the closing storyboard starts.
            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.UnmarkNotification, (Notification)arg1);
            ((Storyboard)Application.Current.MainWindow.Resources["CloseExtendedNotification"]).Begin();
        }

        /// <summary>
        /// Completed handler of ToggleHintAnimation: each run advances the hint and restarts the
        /// same storyboard, so hints rotate until ShowApp stops it.
        /// </summary>
        private void ChangeHint(object sender, EventArgs e)
        {
            ((MainViewModel)this.DataContext).ChangeHint();
            ((Storyboard)FindResource("ToggleHintAnimation")).Begin();
        }

        private void ShowSafetyQuery(object arg1, object arg2)
        {
            // As with notifications, only an exact SafetyQueryObject is accepted; the query is
            // stored on the view model before the storyboard shows it.
            if (arg1.GetType() != typeof(AntiLogger.Model.SafetyQueryObject))
            {
                throw new ArgumentNullException("SafetyQuery is not set");
            }

            ((MainViewModel)this.DataContext).SafetyQuery = (AntiLogger.Model.SafetyQueryObject)arg1;
            ((Storyboard)Application.Current.MainWindow.Resources["ShowSafetyQuery"]).Begin();
        }

        /// <summary>
        /// Only the closing storyboard runs; the view model's SafetyQuery is left as it is.
        /// </summary>
        private void CloseSafetyQuery(object arg1, object arg2)
        {
            ((Storyboard)Application.Current.MainWindow.Resources["CloseSafetyQuery"]).Begin();
        }

        private void ResetTitlePanel(object obj, object obj2)
        {
            ((Storyboard)Application.Current.MainWindow.Resources["ResetTitlePanel"]).Begin();
        }

        /// <summary>
        /// Paired with ResetTitlePanel; FAQView sends the token for this one on load and the reset
        /// token when leaving without a threat.
        /// </summary>
        private void FetchDownPanel(object obj, object obj2)
        {
            ((Storyboard)Application.Current.MainWindow.Resources["ExtendTitleForItem"]).Begin();
        }

        /// <summary>
        /// Builds the page for the requested view and its view model, then hands it to
        /// PageSwitcher. A view not listed in the switch, or a ThreatItem request without a usable
        /// entry, leaves newView null, and it is passed on as is.
        /// </summary>
        private void MainViewModel_ViewChanged(AntiLogger.Model.Mediator.MediatorView view, object parameter)
        {
            UserControl newView = null;

            switch (view)
            {
                case AntiLogger.Model.Mediator.MediatorView.Threatlist:
                    newView = new Views.ThreatlistView();
                    break;

                case AntiLogger.Model.Mediator.MediatorView.Blocklist:
                    newView = new Views.BlockedThreatListView();
                    break;

                case AntiLogger.Model.Mediator.MediatorView.Ignorelist:
                    newView = new Views.IgnoredThreatlistView();
                    break;

                case AntiLogger.Model.Mediator.MediatorView.FAQ:
                    newView = new Views.FAQView();
                    // Source of the threat, in priority order: the ThreatItemView being left, the
                    // SettingsView being left, a ThreatEntry parameter, or none. For example,
                    // opening FAQ from a ThreatItem page showing entry X gives FAQViewModel(X)
                    // whatever the parameter is.
                    if (PageSwitcher.ActualPage.GetType() == typeof(Views.ThreatItemView))
                    {
                        var threat = (((ThreatItemViewModel)((Views.ThreatItemView)this.PageSwitcher.ActualPage).DataContext).Entry);
                        newView.DataContext = new FAQViewModel(threat);
                    }
                    else if (PageSwitcher.ActualPage.GetType() == typeof(Views.SettingsView))
                    {
                        var threat = (((SettingsViewModel)((Views.SettingsView)this.PageSwitcher.ActualPage).DataContext).Threat);
                        newView.DataContext = new FAQViewModel(threat);
                    }
                    else if (parameter != null && parameter.GetType() == typeof(ThreatEntry))
                    {
                        newView.DataContext = new FAQViewModel((ThreatEntry)parameter);
                    }
                    else
                    {
                        newView.DataContext = new FAQViewModel();
                    }
                    break;

                case AntiLogger.Model.Mediator.MediatorView.ThreatItem:
                    // Both ThreatEntry and BlockedEntry are accepted, and each is wrapped by
                    // ThreatItemViewModel. Going back without one (GoBackCommand) takes the threat
                    // the Settings or FAQ page being left was opened with.
                    parameter ??= (PageSwitcher.ActualPage.DataContext as SettingsViewModel)?.Threat ?? (PageSwitcher.ActualPage.DataContext as FAQViewModel)?.Threat;
                    // The fallback above applies only when parameter is null; a non-null parameter
                    // of another type is kept and falls through to the error branch.
                    if (parameter != null && parameter.GetType() == typeof(ThreatEntry))
                    {
                        newView = new Views.ThreatItemView();
                        newView.DataContext = new ThreatItemViewModel((ThreatEntry)parameter);
                    }
                    else if (parameter != null && parameter.GetType() == typeof(BlockedEntry))
                    {
                        newView = new Views.ThreatItemView();
                        newView.DataContext = new ThreatItemViewModel((BlockedEntry)parameter);
                    }
                    else
                    {
                        // The null-conditional call skips logging when no log is set; either way
                        // no new page is created here.
                        AbstractApplication.Log?.Error("No Threatentry is given as parameter.");
                    }
                    break;

                case AntiLogger.Model.Mediator.MediatorView.Settings:
                    newView = new Views.SettingsView();
                    // Mirrors the FAQ case with the roles swapped: the threat comes from the
                    // ThreatItemView or FAQView being left before the parameter is considered.
                    if (PageSwitcher.ActualPage.GetType() == typeof(Views.ThreatItemView))
                    {
                        var threat = (((ThreatItemViewModel)((Views.ThreatItemView)this.PageSwitcher.ActualPage).DataContext).Entry);
                        newView.DataContext = new SettingsViewModel(threat);
                    }
                    else if (PageSwitcher.ActualPage.GetType() == typeof(Views.FAQView))
                    {
                        var threat = (((FAQViewModel)((Views.FAQView)this.PageSwitcher.ActualPage).DataContext).Threat);
                        newView.DataContext = new SettingsViewModel(threat);
                    }
                    else if (parameter != null && parameter.GetType() == typeof(ThreatEntry))
                    {
                        newView.DataContext = new SettingsViewModel((ThreatEntry)parameter);
                    }
                    else
                    {
                        newView.DataContext = new SettingsViewModel();
                    }
                    break;
            }

            PageSwitcher.ShowPage(newView);
        }


        /// <summary>
        /// Storyboards are looked up on Application.Current.MainWindow, so they must be resources
        /// of the main window.
        /// </summary>
        private void MinimizeNotificationPanel(object obj, object obj2)
        {            
            ((Storyboard)Application.Current.MainWindow.Resources["MinimizeAppAnimation"]).Begin();
        }

        private void ExpandNotificationPanel(object obj, object obj2)
        {
            ((Storyboard)Application.Current.MainWindow.Resources["ExtendAppAnimation"]).Begin();
        }

        /// <summary>
        /// The hint loop is stopped first so it no longer restarts once the app is shown.
        /// </summary>
        private void ShowApp(object obj, object obj2)
        {
            ((Storyboard)FindResource("ToggleHintAnimation")).Stop();
            ((Storyboard)Application.Current.MainWindow.Resources["ShowAppAnimation"]).Begin();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Blur is applied only when WindowsVersionHelper reports Windows 11 or Windows 8; the
            // threat scan starts afterwards on every version.
            if (WindowsVersionHelper.Version == WindowsVersion.Windows_11 || WindowsVersionHelper.Version == WindowsVersion.Windows_8)
            {
                EnableBlur();
            }
            ((MainViewModel)this.DataContext).ScanThreats();
        }
    }
}
