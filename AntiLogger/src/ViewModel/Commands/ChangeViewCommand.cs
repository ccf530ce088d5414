using AntiLogger.Model.Mediator;
using System;
using System.Windows.Input;

namespace AntiLogger.ViewModel.Commands
{
    /// <summary>Shows the page that the command parameter, a MediatorView, names.</summary>
    public class ChangeViewCommand : ICommand
    {
        /// <summary>
        /// Anything but a MediatorView disables the command, null included.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return parameter is MediatorView;
        }

        public void Execute(object parameter)
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.ChangeView, parameter);

            // Raised after each run so bound controls query CanExecute again.
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler CanExecuteChanged;
    }
}
