/*
 * Sends the mediator a ChangeView request for the Settings view, then raises CanExecuteChanged.
 * The parameter is ignored and the command is always executable.
 */
using AntiLogger.Model.Mediator;
using System;
using System.Windows;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    public class OpenSettingsCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.ChangeView, MediatorView.Settings);
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler CanExecuteChanged;
    }
}
