using AntiLogger.Model.Mediator;
using System;
using System.Windows;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    /// <summary>
    /// Behaviour for minimizing the application
    /// </summary>
    public class MinimizeApplicationCommand : ICommand
    {
        /// <summary>
        /// Minimize the Application, but not to tray.
        /// Just minimize
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // Only the window state changes; the window stays in the taskbar and the tray icon is
            // not touched.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;

            // Requerying after minimizing lets bound controls disable themselves, since
            // CanExecute is now false.
            CommandManager.InvalidateRequerySuggested();
        }
        public bool CanExecute(object parameter)
        {
            // False while minimized; WPF rechecks this whenever it requeries commands, as it does
            // when the restored window is activated.
            return Application.Current.MainWindow.WindowState != WindowState.Minimized;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
