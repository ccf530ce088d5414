/*
 * Hides the main window, then either keeps the app running in the tray or shuts it down. Which one
 * happens depends on whether a tray icon exists and whether the background scanner is enabled in
 * the settings.
 */
using AbDefault;
using AntiLogger.Model.Mediator;
using System;
using System.Windows;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    /// <summary>
    /// Behaviour for hiding the application to the tray
    /// </summary>
    public class HideApplicationCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Hide the Application to tray
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.Hide();

            // Both conditions must hold for the app to stay alive. If either fails, the window is
            // already hidden and the app is shut down instead.
            if (App.TrayIcon != null && App.Settings.ActivatedBackgroundScanner)
            {
                App.TrayIcon.Visibility = Visibility.Visible;
            }
            else
            {
                AbstractApplication.Log?.Info("Backgroundscanner is deactivated, therefore the app will be closed");
                // The shutdown uses exit code 2, and Log may be null, so the message above is
                // optional.
                Application.Current.Shutdown(2);
            }

            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
