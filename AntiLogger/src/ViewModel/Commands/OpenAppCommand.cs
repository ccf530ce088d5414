/*
 * Restores the main window from hidden or minimized and brings it to the front. It then tries to
 * dismiss the tray balloon, logging any failure instead of letting it propagate.
 */
using AbDefault;
using AntiLogger.Model.Mediator;
using System;
using System.Windows;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    public class OpenAppCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The order matters: Show undoes a Hide, resetting WindowState undoes minimizing, and
            // Activate then focuses the window once it is visible.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.Activate();
            try
            {
                // maybe will fail if no balloon tooltip is visible
                App.TrayIcon.CloseBalloon();
            }
            catch (Exception e)
            {
                // Any exception is only logged here, including one from a null TrayIcon.
                AbstractApplication.Log?.Error(e.Message);
            }

            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
