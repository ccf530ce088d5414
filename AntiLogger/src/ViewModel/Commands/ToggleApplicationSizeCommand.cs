using System;
using System.Windows;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    /// <summary>
    /// Behaviour for toggling the application between maximized and normal size
    /// </summary>
    public class ToggleApplicationSizeCommand : ICommand
    {
        /// <summary>
        /// Maximize the Application, or restore it to normal size if it is already maximized
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // Any state other than Maximized, including Minimized, becomes Maximized; only
            // Maximized goes back to Normal.
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

            if (this.CanExecuteChanged != null)
            {
                // CanExecute is constant, so this event never changes whether the button is
                // enabled.
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
