using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AbCommons.Helper;
using LottieSharp;

namespace AntiLogger.View.Views
{
    /// <summary>
    /// Interaction logic for IgnoredThreatlistView.xaml
    /// </summary>
    public partial class IgnoredThreatlistView : UserControl
    {
        public IgnoredThreatlistView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The animation plays while the empty-list panel is visible and stops when it is hidden.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                StartAnimation();
            } else {
                StopAnimation();
            }
        }

        public void StartAnimation()
        {
            // Queued on the dispatcher so the reload runs after this handler returns. Pausing
            // first keeps the old animation from running while FileName changes.
            App.Current.Dispatcher.BeginInvoke(new Action(() => {
                EmptyListAnimation.PauseAnimation();
                EmptyListAnimation.FileName = Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets/Animations/empty_list_animation.json");
                EmptyListAnimation.PlayAnimation();
            }));
        
        }

        private void StopAnimation()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                EmptyListAnimation.CancelAnimation();
            }));
        }

        /// <summary>
        /// Every selection change is undone at once, so rows never stay selected.
        /// </summary>
        private void preventSelection(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            tlist.UnselectAll(); // Deselect any items selected by the mouse scroll wheel
        }

        private void BlockButton_Checked(object sender, RoutedEventArgs e)
        {
            // WPF bug: Button remains Visually checked if IgnoreChecked click event is called, this removes the check state again
            ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = false;
        }
    }
}
