using AntiLogger.Model.Mediator;
using System;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    /// <summary>
    /// Cancels the running scan; the main view model then finishes it with what was found so far.
    /// </summary>
    public class CancelScanCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.CancelScan);

            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler CanExecuteChanged;
    }
}
