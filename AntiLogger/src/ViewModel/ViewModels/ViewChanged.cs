/*
 * Declares a callback type taking a MediatorView and an untyped parameter.
 */
namespace AntiLogger.ViewModel.ViewModels
{
    using AntiLogger.Model.Mediator;

    public delegate void ViewChanged(MediatorView view, object parameter);
}
