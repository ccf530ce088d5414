/*
 * Tells the mediator to display the FAQ view, then raises CanExecuteChanged. The parameter is
 * ignored and CanExecute always returns true.
 */
using AntiLogger.Model.Mediator;
using System;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    public class OpenFAQCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.ChangeView, MediatorView.FAQ);

            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler CanExecuteChanged;
    }
}
