using AntiLogger.Model.Mediator;
using System;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    /// <summary>
    /// Cancels the running scan. A cancelled scan reports no finish, so this also closes the
    /// loading panel and shows the lists as they are.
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
            Mediator.Instance.NotifyColleagues(MediatorToken.StopLoadingAnimation);
            Mediator.Instance.NotifyColleagues(MediatorToken.ShowApp);

            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler CanExecuteChanged;
    }
}
