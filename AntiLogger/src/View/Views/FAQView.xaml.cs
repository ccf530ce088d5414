/*
 * Code-behind for the FAQ page, which animates itself in and out and uses the mediator singleton
 * to move the title panel and return to the previous view. On load, InitialAnimation asks for the
 * title panel to come down and slides the page up. The back button starts the SlideToNormal
 * storyboard. When that storyboard completes, SlideToNormalCompleted hides the content and
 * requests the last view, passing along the view model's threat when there is one.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AntiLogger.View.Views
{
    /// <summary>
    /// Interaction logic for FAQView.xaml
    /// </summary>
    public partial class FAQView : System.Windows.Controls.UserControl
    {
        public FAQView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// FetchDownTitlePanel is handled in MainWindow.FetchDownPanel, which starts the
        /// ExtendTitleForItem storyboard.
        /// </summary>
        private void InitialAnimation(object sender, RoutedEventArgs e)
        {
            AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.FetchDownTitlePanel);
            ((Storyboard)Resources["FAQ_SlideToTop"]).Begin();
        }

        private void SlideToNormalCompleted(object sender, EventArgs e)
        {
            ((Storyboard)Resources["SlideToNormal"]).Remove(this.BackButton);
            // Margin 100 and opacity 0 are set as local values after the storyboard is removed, so
            // the content is invisible while the view changes.
            this.content.Margin = new Thickness(100);
            this.content.Opacity = 0;
            // With a threat, it travels with ChangeToLastView so the page being returned to can be
            // rebuilt for that entry.
            if (((AntiLogger.ViewModel.ViewModels.FAQViewModel)this.DataContext).Threat == null)
            {
                AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.ChangeToLastView);
            }
            else
            {
                AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.ChangeToLastView, ((AntiLogger.ViewModel.ViewModels.FAQViewModel)this.DataContext).Threat);
            }
        }

        private void BackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((Storyboard)Resources["SlideToNormal"]).Begin();
            // The title panel is reset only when the page has no threat; with a threat it stays
            // pulled down.
            if (((AntiLogger.ViewModel.ViewModels.FAQViewModel)this.DataContext).Threat == null)
            {
                AntiLogger.Model.Mediator.Mediator.Instance.NotifyColleagues(AntiLogger.Model.Mediator.MediatorToken.ResetTitlePanel);
            }
          
        }
    }
}
