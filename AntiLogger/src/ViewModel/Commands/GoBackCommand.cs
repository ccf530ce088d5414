/*
 * Asks the mediator to switch back to the previously shown view, then raises CanExecuteChanged so
 * bound controls requery, even though CanExecute always returns true.
 */
using AntiLogger.Model.Mediator;
using System;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    public class GoBackCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.ChangeToLastView);

            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler CanExecuteChanged;

    }
}
